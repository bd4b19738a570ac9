/*
 * Serial-port tests: Form1 is connected to Ui.tty_program while the test reads and writes the
 * other end through device. They cover connecting, receiving Shift-JIS text, stamped logging and
 * its size limit, closing, and repeat sends by count, interval, condition and cancel. Each test
 * gets new instances of both from the field initializers, and Dispose closes them. connect, send,
 * pane_shows and device_gets are the shared steps the tests combine.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace LanviVia.Tests
{
    /// <summary>
    /// Form1 on one end of the stand-in (stubs/device.sh), the test as the device on the other.
    /// </summary>
    public class PortTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test starts with its own window and device
        /// port.
        /// </summary>
        Form1 f1 = Ui.show();
        SerialPort device = Ui.device();
        string from_program = "";

        public void Dispose()
        {
            f1.Close();
            device.Close();
        }

        /// <summary>
        /// The port combo is editable, so any name can be typed into it before connecting.
        /// </summary>
        void connect(string port_name)
        {
            Ui.get<ComboBox>(f1, "cmb_port_name").Text = port_name;
            Ui.get<Button>(f1, "btn_connect").PerformClick();
        }

        void send(string command)
        {
            connect(Ui.tty_program);
            Ui.get<TextBox>(f1, "text_command").Text = command;
            Ui.get<Button>(f1, "btn_send").PerformClick();
        }

        bool pane_shows(string text)
        {
            return Ui.wait(() => f1.richTextBox_rcv_asc.Text.Contains(text));
        }

        /// <summary>
        /// Everything read is kept in from_program across calls and compared whole, so a later
        /// expectation repeats earlier text, for example "GO\r\nGO\r\n".
        /// </summary>
        bool device_gets(string text, int ms = 5000)
        {
            return Ui.wait(() => {
                if (device.BytesToRead > 0) {
                    from_program += device.ReadExisting();
                }
                return from_program == text;
            }, ms);
        }

        string log_to(string path)
        {
            // as SaveSetting's file button opens it
            f1.log_stream = new StreamWriter(path, true, Ui.sjis);
            f1.log_save = true;
            return path;
        }

        static string read_shared(string path)
        {
            // FileShare.ReadWrite is needed because log_stream can still hold the file open for
            // writing.
            using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Ui.sjis)) {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void shift_jis_text_from_device_shows_in_pane()
        {
            connect(Ui.tty_program);
            Assert.Equal("切断", Ui.get<Button>(f1, "btn_connect").Text);
            // The pane must show the multibyte text decoded with the port's Shift-JIS encoding.
            device.Write("温度 25.0℃\r\n");
            Assert.True(pane_shows("温度 25.0℃"));
        }

        [Fact]
        public void port_that_cannot_be_opened_is_reported_and_stays_closed()
        {
            string caption = null;
            Ui.on_dialog(d => { caption = d.Text; d.Close(); });
            // The "-missing" suffix names a port that Open rejects.
            connect(Ui.tty_program + "-missing");
            Assert.Equal("接続できません", caption);
            Assert.False(Ui.get<SerialPort>(f1, "serial_port").IsOpen);
            Assert.Equal("接続", Ui.get<Button>(f1, "btn_connect").Text);
        }

        [Fact]
        public void log_stamps_each_line_while_the_box_is_checked()
        {
            string path = log_to(Path.GetTempFileName());
            connect(Ui.tty_program);
            device.Write("一行目\r\n二");
            // The first write ends in the middle of a line. Waiting for it before writing the rest
            // lets the regex show that "行目" continues without a new stamp.
            Assert.True(pane_shows("二"));
            device.Write("行目\r\n");
            Assert.True(pane_shows("二行目\r\n"));
            // Turning stamps off affects only lines that start afterwards.
            f1.log_time_stamp = false;
            device.Write("三行目\r\n");
            Assert.True(pane_shows("三行目"));
            string stamp = @"\[\d{4}/\d\d/\d\d \d\d:\d\d:\d\d\.\d{3}\] ";
            Assert.Matches("^" + stamp + "一行目\r\n" + stamp + "二行目\r\n三行目\r\n$", read_shared(path));
        }

        [Fact]
        public void log_stops_by_itself_at_the_size_limit()
        {
            // a stamped line is 26 + 12 bytes: the second one passes the limit
            f1.file_size_max = 40;
            string path = log_to(Path.GetTempFileName());
            connect(Ui.tty_program);
            device.Write("0123456789\r\n");
            Assert.True(pane_shows("9"));
            Assert.True(f1.log_save);
            device.Write("0123456789\r\n");
            Assert.True(Ui.wait(() => !f1.log_save));
            // A null BaseStream shows that log_write closed the writer.
            Assert.Null(f1.log_stream.BaseStream);
        }

        [Fact]
        public void closing_main_window_closes_port_and_log()
        {
            log_to(Path.GetTempFileName());
            connect(Ui.tty_program);
            f1.Close();
            Assert.False(Ui.get<SerialPort>(f1, "serial_port").IsOpen);
            Assert.False(f1.log_save);
            Assert.Null(f1.log_stream.BaseStream);
        }

        [Fact]
        public void send_with_port_closed_is_refused()
        {
            string caption = null;
            Ui.on_dialog(d => { caption = d.Text; d.Close(); });
            Ui.get<Button>(f1, "btn_send").PerformClick();
            Assert.Equal("送信", caption);
            // The refused send never creates a status window.
            Assert.Null(Ui.get<Write_status>(f1, "write_status"));
        }

        [Fact]
        public void count_3_interval_0_sends_three_lines_and_closes_status()
        {
            f1.repeat_count = 3;
            // With interval 0, each 100 ms tick sends until the count of 3 is reached.
            f1.repeat_interval_sec = 0;
            send("測定");
            Assert.True(device_gets("測定\r\n測定\r\n測定\r\n"));
            Write_status status = Ui.get<Write_status>(f1, "write_status");
            Assert.True(status.Stop);
            // Reaching the count closes the window and re-enables 送信.
            Assert.True(status.IsDisposed);
            Assert.True(Ui.get<Button>(f1, "btn_send").Enabled);
        }

        [Fact]
        public void condition_sends_once_per_line_that_begins_with_it()
        {
            f1.repeat_count = 2;
            f1.repeat_condition_ena = true;
            f1.repeat_condition_str = "READY";
            send("GO");
            Assert.StartsWith("条件待ち", Ui.get<Write_status>(f1, "write_status").label_exe.Text);
            device.Write("NOT READY\r\n");
            Assert.True(pane_shows("NOT READY"));
            // "NOT READY" keeps only "NOT R", so nothing is sent within the shorter 500 ms wait.
            Assert.False(device_gets("GO\r\n", 500));
            device.Write("READY>\r\n");
            Assert.True(device_gets("GO\r\n"));
            device.Write("READY\r\n");
            // The second matching line reaches the count of 2 and ends the run.
            Assert.True(device_gets("GO\r\nGO\r\n"));
            Assert.True(Ui.get<Write_status>(f1, "write_status").Stop);
        }

        [Fact]
        public void cancel_in_write_status_ends_an_endless_run()
        {
            // A count of 0 repeats until the run is cancelled.
            f1.repeat_count = 0;
            send("PING");
            Assert.True(device_gets("PING\r\nPING\r\n"));
            Write_status status = Ui.get<Write_status>(f1, "write_status");
            Assert.StartsWith("2 / ", status.label_rpt_cnt.Text);
            Assert.False(Ui.get<Button>(f1, "btn_send").Enabled);
            status.btn_Cancel.PerformClick();
            Assert.True(status.Stop);
            Assert.True(status.IsDisposed);
            Assert.True(Ui.get<Button>(f1, "btn_send").Enabled);

            // more than 24.8 days in milliseconds overflows an int
            f1.repeat_interval_sec = 9999999;
            Ui.get<Button>(f1, "btn_send").PerformClick();
            // The interval in ms is clamped to int, and the countdown is computed from the seconds
            // value directly.
            Assert.StartsWith("次の送信まで 999999", Ui.get<Write_status>(f1, "write_status").label_interval.Text);
        }
    }
}
