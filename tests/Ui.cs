using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The port tests share the stand-in's one pair of pseudo-terminals.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanviVia.Tests
{
    /// <summary>
    /// Drives the real windows from a test: shows a form, runs the message loop while waiting,
    /// answers the next modal dialog, and reaches the dialogs' private controls by field name.
    /// </summary>
    static class Ui
    {
        public static readonly Encoding sjis = Encoding.GetEncoding("shift_jis");
        // stubs/device.sh links these; tests run in tests/bin/Debug/net48/
        public static readonly string tty_program = stub_path("ttyV0");
        public static readonly string tty_device = stub_path("ttyV1");

        static string stub_path(string name)
        {
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs", name));
        }

        public static Form1 show()
        {
            Form1 f1 = new Form1();
            f1.Show();
            Application.DoEvents();
            return f1;
        }

        /// <summary>
        /// Runs the message loop until done() or the time is up; returns done().
        /// </summary>
        public static bool wait(Func<bool> done, int ms = 5000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!done()) {
                if (sw.ElapsedMilliseconds > ms) {
                    return false;
                }
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>
        /// Hands the next modal dialog to act once it is open. Call before the click that opens it.
        /// </summary>
        public static void on_dialog(Action<Form> act)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            timer.Tick += (s, e) => {
                foreach (Form f in Application.OpenForms) {
                    if (f.Modal && f.Visible) {
                        timer.Dispose();
                        act(f);
                        return;
                    }
                }
            };
            timer.Start();
        }

        public static T get<T>(object owner, string field)
        {
            return (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Raises KeyUp on a text box, as releasing a digit key does.
        /// </summary>
        public static void key_up(Control box)
        {
            typeof(Control).GetMethod("OnKeyUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new KeyEventArgs(Keys.D0) });
        }

        /// <summary>
        /// The device's end of the stand-in, emptied of what earlier tests left in it.
        /// </summary>
        public static SerialPort device()
        {
            SerialPort port = new SerialPort(tty_device, 9600, Parity.None, 8, StopBits.One);
            port.Encoding = sjis;
            port.Open();
            port.DiscardInBuffer();
            return port;
        }
    }
}
