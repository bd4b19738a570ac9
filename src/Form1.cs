/*
 * Serial terminal main window. InitializeComponent builds the controls and an 8-bit, no-parity,
 * one-stop-bit SerialPort using Shift-JIS. The connect button opens or closes that port and starts
 * or stops a 50 ms receive timer. Each receive tick reads what has arrived, appends it to the
 * read-only pane, writes it to the log stream while saving is on, and passes it to the condition
 * matcher. The send button opens a Write_status window and starts a 100 ms send timer. Sends then
 * happen on the interval, or when a received line begins with the condition string, until the
 * count is reached or command_write_fin ends the run.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Windows.Forms;

namespace LanviVia
{
    /// <summary>
    /// Main window: the port, the command to send, the buttons that open the setting dialogs and
    /// the receive pane. The dialogs read and write the public fields below.
    /// </summary>
    public class Form1 : Form
    {
        // 定数
        private const int def_SPACE = 6;
        // ポート グループ
        private const int def_PORT_GROUP_X = def_SPACE;
        private const int def_PORT_GROUP_Y = def_SPACE;
        // ポート名
        private const int def_PORT_NAME_X      = 10;
        private const int def_PORT_NAME_Y      = 20;
        private const int def_PORT_NAME_WIDTH  = 150;
        private const int def_PORT_NAME_HEIGHT = 23;
        // ボーレート
        private const int def_BAUD_RATE_X      = def_PORT_NAME_X + def_PORT_NAME_WIDTH + def_SPACE; //166
        private const int def_BAUD_RATE_Y      = def_PORT_NAME_Y;
        private const int def_BAUD_RATE_WIDTH  = 70;
        private const int def_BAUD_RATE_HEIGHT = 23;
        // 接続/切断ボタン
        private const int def_CONNECT_X      = def_BAUD_RATE_X + def_BAUD_RATE_WIDTH + def_SPACE; //242
        private const int def_CONNECT_Y      = def_PORT_NAME_Y - 1;
        private const int def_CONNECT_WIDTH  = 70;
        private const int def_CONNECT_HEIGHT = 23;
        /// <summary>
        /// The group closes 10 px to the right of its last button: 242 + 70 + 10 = 322.
        /// </summary>
        private const int def_PORT_GROUP_WIDTH  = def_CONNECT_X + def_CONNECT_WIDTH + 10; //322
        private const int def_PORT_GROUP_HEIGHT = 52;
        // コマンド グループ
        private const int def_COMMAND_GROUP_X = def_PORT_GROUP_X + def_PORT_GROUP_WIDTH + def_SPACE; //334
        private const int def_COMMAND_GROUP_Y = def_PORT_GROUP_Y;
        // コマンド入力
        private const int def_COMMAND_X      = 10;
        private const int def_COMMAND_Y      = 20;
        private const int def_COMMAND_WIDTH  = 220;
        private const int def_COMMAND_HEIGHT = 23;
        // 送信ボタン
        private const int def_SEND_X      = def_COMMAND_X + def_COMMAND_WIDTH + def_SPACE; //236
        private const int def_SEND_Y      = def_COMMAND_Y - 1;
        private const int def_SEND_WIDTH  = 70;
        private const int def_SEND_HEIGHT = 23;
        private const int def_COMMAND_GROUP_WIDTH  = def_SEND_X + def_SEND_WIDTH + 10; //316
        private const int def_COMMAND_GROUP_HEIGHT = def_PORT_GROUP_HEIGHT;
        // 設定 グループ
        private const int def_SETTING_GROUP_X      = def_SPACE;
        private const int def_SETTING_GROUP_Y      = def_PORT_GROUP_Y + def_PORT_GROUP_HEIGHT + def_SPACE; //64
        /// <summary>
        /// The setting group runs from the left margin to the command group's right edge (334 + 316
        /// - 6 = 644), so it spans both top groups.
        /// </summary>
        private const int def_SETTING_GROUP_WIDTH  = def_COMMAND_GROUP_X + def_COMMAND_GROUP_WIDTH - def_SPACE; //644
        private const int def_SETTING_GROUP_HEIGHT = def_PORT_GROUP_HEIGHT;
        // 文字サイズ
        private const int def_FONT_SIZE_X      = 10;
        private const int def_FONT_SIZE_Y      = 20;
        private const int def_FONT_SIZE_WIDTH  = 60;
        private const int def_FONT_SIZE_HEIGHT = 23;
        // 色の設定・繰り返し設定・受信Log設定ボタン（横に並べる）
        private const int def_DIALOG_BUTTON_X      = def_FONT_SIZE_X + def_FONT_SIZE_WIDTH + def_SPACE; //76
        private const int def_DIALOG_BUTTON_Y      = def_FONT_SIZE_Y - 1;
        private const int def_DIALOG_BUTTON_WIDTH  = 90;
        private const int def_DIALOG_BUTTON_HEIGHT = 23;
        // 受信表示
        private const int def_RCV_X      = def_SPACE;
        private const int def_RCV_Y      = def_SETTING_GROUP_Y + def_SETTING_GROUP_HEIGHT + def_SPACE; //122
        private const int def_RCV_WIDTH  = def_SETTING_GROUP_WIDTH;
        private const int def_RCV_HEIGHT = 320;
        // このウィンドウのサイズ
        private const int def_WINDOW_WIDTH  = def_RCV_X + def_RCV_WIDTH + def_SPACE; //656
        /// <summary>
        /// Window height is 122 + 320 + 6 = 448, which leaves a 6 px margin under the pane.
        /// </summary>
        private const int def_WINDOW_HEIGHT = def_RCV_Y + def_RCV_HEIGHT + def_SPACE; //448
        // 受信を見に行く間隔(ms)。Mono は DataReceived を起こさないのでタイマーで読む
        private const int def_RCV_POLL_MS  = 50;
        /// <summary>
        /// Period of the send timer. With repeat_interval_sec 0, this is also the shortest gap
        /// between sends.
        /// </summary>
        private const int def_SEND_TICK_MS = 100;

        // 受信表示の文字サイズ。cmb_font_size の項目と一対一
        public float[] font_size_tbl = { 8, 9, 10, 11, 12, 14, 16, 18, 20 };
        // 受信Log (SaveSetting が開閉する)
        public long file_size_max = 10 * 1024 * 1024;
        public bool log_time_stamp = true;
        public bool log_save = false;
        public SaveFileDialog save_file;
        public string save_path = "";
        public string app_exe_name = Path.GetFileName(Application.ExecutablePath);
        /// <summary>
        /// Must be open whenever log_save is true, because log_write writes to it and closes it on
        /// reaching file_size_max, which is in bytes.
        /// </summary>
        public StreamWriter log_stream;
        // 繰り返し設定 (Repeat_setting の OK で更新)
        public int repeat_count = 1;
        public int repeat_interval_sec = 1;
        public bool repeat_condition_ena = false;
        public string repeat_condition_str = "";

        // Windowコントロール
        private GroupBoxEx group_port;
        private ComboBox cmb_port_name;
        private ComboBox cmb_baud_rate;
        private Button btn_connect;
        private GroupBoxEx group_command;
        private TextBox text_command;
        private Button btn_send;
        private GroupBoxEx group_setting;
        public ComboBox cmb_font_size;
        private Button btn_color;
        private Button btn_repeat;
        private Button btn_log;
        public RichTextBox richTextBox_rcv_asc;
        private Timer timer_rcv;
        private Timer timer_send;

        /// <summary>
        /// Created once and reused: each connect changes only PortName and BaudRate before Open.
        /// </summary>
        private SerialPort serial_port;
        // 受信Log: 次の文字が行頭か（タイムスタンプを付ける位置）
        private bool log_line_top = true;
        // 発動条件: 受信中の行
        private string rcv_line = "";
        // 繰り返し送信
        private Write_status write_status;
        /// <summary>
        /// Number of sends in the current run; reset on each 送信 click.
        /// </summary>
        private int send_done;
        /// <summary>
        /// Time of the last send, or of the run's start. Both the interval check and the countdown
        /// are measured from it.
        /// </summary>
        private DateTime send_time;

        public Form1()
        {
            // Builds every control, the port and both timers without starting either timer:
            // timer_rcv starts on connect and timer_send on 送信. The font combo's handler is
            // attached only after its index is set to 1, so the pane's initial 9 pt font is
            // assigned directly. The loop places the three dialog buttons at x = 76, 172 and 268
            // with TabIndex 7, 8 and 9.
            InitializeComponent();
        }
        //--------------------------------------------------------------------------------
        // 
        // メイン画面の初期化
        //  
        private void InitializeComponent()
        {
            this.Text = "LanviVia";
            this.ClientSize = new Size(def_WINDOW_WIDTH, def_WINDOW_HEIGHT);
            this.Font = new Font("Yu Gothic UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
            this.FormClosed += new FormClosedEventHandler(Form1_FormClosed);

            group_port = new GroupBoxEx();
            cmb_port_name = new ComboBox();
            cmb_baud_rate = new ComboBox();
            btn_connect = new Button();
            group_command = new GroupBoxEx();
            text_command = new TextBox();
            btn_send = new Button();
            group_setting = new GroupBoxEx();
            cmb_font_size = new ComboBox();
            btn_color = new Button();
            btn_repeat = new Button();
            btn_log = new Button();
            richTextBox_rcv_asc = new RichTextBox();
            timer_rcv = new Timer();
            timer_send = new Timer();

            // シリアルポート 8bit パリティ無し ストップビット1
            serial_port = new SerialPort();
            serial_port.DataBits = 8;
            serial_port.Parity = Parity.None;
            serial_port.StopBits = StopBits.One;
            serial_port.Encoding = Encoding.GetEncoding("shift_jis");

            // ポート グループ
            group_port.Location = new Point(def_PORT_GROUP_X, def_PORT_GROUP_Y);
            group_port.Size = new Size(def_PORT_GROUP_WIDTH, def_PORT_GROUP_HEIGHT);
            group_port.Name = "group_port";
            group_port.Text = "ポート";
            group_port.BorderColor = Color.SteelBlue;
            // ポート名：一覧から選ぶか、パスを入力する
            cmb_port_name.DropDownStyle = ComboBoxStyle.DropDown;
            cmb_port_name.Items.AddRange(SerialPort.GetPortNames());
            if (cmb_port_name.Items.Count > 0) {
                cmb_port_name.SelectedIndex = 0;
            }
            cmb_port_name.Location = new Point(def_PORT_NAME_X, def_PORT_NAME_Y);
            cmb_port_name.Name = "cmb_port_name";
            cmb_port_name.Size = new Size(def_PORT_NAME_WIDTH, def_PORT_NAME_HEIGHT);
            cmb_port_name.TabIndex = 1;
            // ボーレート
            cmb_baud_rate.DropDownStyle = ComboBoxStyle.DropDownList;
            cmb_baud_rate.Items.AddRange(new object[] { "9600", "19200", "38400", "57600", "115200" });
            cmb_baud_rate.SelectedIndex = 0;
            cmb_baud_rate.Location = new Point(def_BAUD_RATE_X, def_BAUD_RATE_Y);
            cmb_baud_rate.Name = "cmb_baud_rate";
            cmb_baud_rate.Size = new Size(def_BAUD_RATE_WIDTH, def_BAUD_RATE_HEIGHT);
            cmb_baud_rate.TabIndex = 2;
            // 接続/切断ボタン
            btn_connect.Location = new Point(def_CONNECT_X, def_CONNECT_Y);
            btn_connect.Name = "btn_connect";
            btn_connect.Size = new Size(def_CONNECT_WIDTH, def_CONNECT_HEIGHT);
            btn_connect.TabIndex = 3;
            btn_connect.Text = "接続";
            btn_connect.UseVisualStyleBackColor = true;
            btn_connect.Click += new EventHandler(btn_connect_Click);
            group_port.Controls.Add(cmb_port_name);
            group_port.Controls.Add(cmb_baud_rate);
            group_port.Controls.Add(btn_connect);

            // コマンド グループ
            group_command.Location = new Point(def_COMMAND_GROUP_X, def_COMMAND_GROUP_Y);
            group_command.Size = new Size(def_COMMAND_GROUP_WIDTH, def_COMMAND_GROUP_HEIGHT);
            group_command.Name = "group_command";
            group_command.Text = "コマンド";
            group_command.BorderColor = Color.SteelBlue;
            // コマンド入力
            text_command.Location = new Point(def_COMMAND_X, def_COMMAND_Y);
            text_command.Name = "text_command";
            text_command.Size = new Size(def_COMMAND_WIDTH, def_COMMAND_HEIGHT);
            text_command.TabIndex = 4;
            // 送信ボタン
            btn_send.Location = new Point(def_SEND_X, def_SEND_Y);
            btn_send.Name = "btn_send";
            btn_send.Size = new Size(def_SEND_WIDTH, def_SEND_HEIGHT);
            btn_send.TabIndex = 5;
            btn_send.Text = "送信";
            btn_send.UseVisualStyleBackColor = true;
            btn_send.Click += new EventHandler(btn_send_Click);
            group_command.Controls.Add(text_command);
            group_command.Controls.Add(btn_send);

            // 設定 グループ
            group_setting.Location = new Point(def_SETTING_GROUP_X, def_SETTING_GROUP_Y);
            group_setting.Size = new Size(def_SETTING_GROUP_WIDTH, def_SETTING_GROUP_HEIGHT);
            group_setting.Name = "group_setting";
            group_setting.Text = "設定";
            group_setting.BorderColor = Color.SteelBlue;
            // 文字サイズ (Console_color と同じ項目)
            cmb_font_size.DropDownStyle = ComboBoxStyle.DropDownList;
            cmb_font_size.Items.AddRange(new object[] { " 8pt", " 9pt", "10pt", "11pt", "12pt", "14pt", "16pt", "18pt", "20pt" });
            cmb_font_size.SelectedIndex = 1;
            cmb_font_size.Location = new Point(def_FONT_SIZE_X, def_FONT_SIZE_Y);
            cmb_font_size.Name = "cmb_font_size";
            cmb_font_size.Size = new Size(def_FONT_SIZE_WIDTH, def_FONT_SIZE_HEIGHT);
            cmb_font_size.TabIndex = 6;
            cmb_font_size.SelectedIndexChanged += new EventHandler(cmb_font_size_SelectedIndexChanged);
            // 色の設定・繰り返し設定・受信Log設定ボタン
            Button[] dialog_buttons = { btn_color, btn_repeat, btn_log };
            string[] dialog_names = { "btn_color", "btn_repeat", "btn_log" };
            string[] dialog_texts = { "色の設定", "繰り返し設定", "受信Log設定" };
            for (int i = 0; i < dialog_buttons.Length; i++) {
                dialog_buttons[i].Location = new Point(def_DIALOG_BUTTON_X + (def_DIALOG_BUTTON_WIDTH + def_SPACE) * i, def_DIALOG_BUTTON_Y);
                dialog_buttons[i].Name = dialog_names[i];
                dialog_buttons[i].Size = new Size(def_DIALOG_BUTTON_WIDTH, def_DIALOG_BUTTON_HEIGHT);
                dialog_buttons[i].TabIndex = 7 + i;
                dialog_buttons[i].Text = dialog_texts[i];
                dialog_buttons[i].UseVisualStyleBackColor = true;
                group_setting.Controls.Add(dialog_buttons[i]);
            }
            btn_color.Click += new EventHandler(btn_color_Click);
            btn_repeat.Click += new EventHandler(btn_repeat_Click);
            btn_log.Click += new EventHandler(btn_log_Click);
            group_setting.Controls.Add(cmb_font_size);

            // 受信表示
            richTextBox_rcv_asc.Location = new Point(def_RCV_X, def_RCV_Y);
            richTextBox_rcv_asc.Name = "richTextBox_rcv_asc";
            richTextBox_rcv_asc.Size = new Size(def_RCV_WIDTH, def_RCV_HEIGHT);
            richTextBox_rcv_asc.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            richTextBox_rcv_asc.ReadOnly = true;
            richTextBox_rcv_asc.BackColor = Color.White;
            richTextBox_rcv_asc.ForeColor = Color.Black;
            richTextBox_rcv_asc.Font = new Font("ＭＳ ゴシック", font_size_tbl[cmb_font_size.SelectedIndex]); //固定ピッチフォント

            // タイマー
            timer_rcv.Interval = def_RCV_POLL_MS;
            timer_rcv.Tick += new EventHandler(timer_rcv_Tick);
            timer_send.Interval = def_SEND_TICK_MS;
            timer_send.Tick += new EventHandler(timer_send_Tick);

            this.Controls.Add(group_port);
            this.Controls.Add(group_command);
            this.Controls.Add(group_setting);
            this.Controls.Add(richTextBox_rcv_asc);
        }
        //--------------------------------------------------------------------------------
        // 
        //  文字サイズ
        //  
        private void cmb_font_size_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The old font is disposed only after the pane holds the new one. The index maps into
            // font_size_tbl, so index 4 gives 12 pt.
            Font old_font = richTextBox_rcv_asc.Font;
            richTextBox_rcv_asc.Font = new Font("ＭＳ ゴシック", font_size_tbl[cmb_font_size.SelectedIndex]);
            old_font.Dispose();
        }
        //--------------------------------------------------------------------------------
        // 
        //  設定ダイアログ
        //  
        private void btn_color_Click(object sender, EventArgs e)
        {
            // The dialog is built from this form and disposed when the block ends. Only an OK
            // result is copied back.
            using (Console_color dlg = new Console_color(this)) {
                dlg.ShowDialog(this);
                if (dlg.OK) {
                    // Setting the index fires cmb_font_size_SelectedIndexChanged, which builds an
                    // ＭＳ ゴシック font of that size. The dialog's font then replaces that font, and
                    // the intermediate one is disposed below.
                    cmb_font_size.SelectedIndex = dlg.cmb_idx;
                    richTextBox_rcv_asc.BackColor = dlg.value.BackColor;
                    richTextBox_rcv_asc.ForeColor = dlg.value.ForeColor;
                    Font old_font = richTextBox_rcv_asc.Font;
                    richTextBox_rcv_asc.Font = dlg.value.Font;
                    old_font.Dispose();
                }
            }
        }

        private void btn_repeat_Click(object sender, EventArgs e)
        {
            // The fields change only on OK. send_once, the send tick and condition_check read them
            // on their next use, so a run in progress picks up the new values.
            using (Repeat_setting dlg = new Repeat_setting(this)) {
                dlg.ShowDialog(this);
                if (dlg.OK) {
                    repeat_count = dlg.count;
                    repeat_interval_sec = dlg.interval_sec;
                    repeat_condition_ena = dlg.condition_ena;
                    repeat_condition_str = dlg.str_condition;
                }
            }
        }

        private void btn_log_Click(object sender, EventArgs e)
        {
            using (SaveSetting dlg = new SaveSetting(this)) {
                // There is no OK check, so the limit is copied back however the dialog closes.
                // Multiplying with 1024L keeps the math in long: 4096 MB gives 4,294,967,296
                // bytes, which is beyond int range.
                dlg.ShowDialog(this);
                // ダイアログは MB で持つ
                file_size_max = dlg.file_size_max * 1024L * 1024;
            }
        }
        //--------------------------------------------------------------------------------
        // 
        //  接続/切断
        //  
        private void btn_connect_Click(object sender, EventArgs e)
        {
            // On disconnect, a running send is ended first because send_once writes to this port.
            // The receive timer stops before Close so that no tick reads a closed port.
            if (serial_port.IsOpen) {
                if (send_running()) {
                    command_write_fin();
                }
                timer_rcv.Stop();
                serial_port.Close();
            } else {
                try {
                    // The port name comes from the editable combo text, so a typed path works as
                    // well as a listed name. The baud combo is a DropDownList, so Parse always
                    // sees one of the five listed rates.
                    serial_port.PortName = cmb_port_name.Text;
                    serial_port.BaudRate = int.Parse(cmb_baud_rate.Text);
                    serial_port.Open();
                } catch (Exception ex) {
                    // On any failure, such as a missing or busy port, the message is shown and the
                    // method returns before the labels below change. The button keeps 接続 and the
                    // combos stay enabled.
                    MessageBox.Show(this, ex.Message, "接続できません");
                    return;
                }
                timer_rcv.Start();
            }
            // The labels follow the port's actual state: 切断 while open, with the port and baud
            // combos locked until it closes.
            btn_connect.Text = serial_port.IsOpen ? "切断" : "接続";
            cmb_port_name.Enabled = !serial_port.IsOpen;
            cmb_baud_rate.Enabled = !serial_port.IsOpen;
        }
        //--------------------------------------------------------------------------------
        // 
        //  受信：届いている分を読んで表示、Log、発動条件
        //  
        private void timer_rcv_Tick(object sender, EventArgs e)
        {
            // Empty polls are skipped, so nothing is appended, logged or matched when no bytes
            // came.
            if (serial_port.BytesToRead == 0) {
                return;
            }
            // ReadExisting decodes the bytes with the Shift-JIS encoding set in
            // InitializeComponent.
            string rcv_str = serial_port.ReadExisting();
            richTextBox_rcv_asc.AppendText(rcv_str);
            // Moving the caret to the end before ScrollToCaret keeps the newest text in view.
            richTextBox_rcv_asc.SelectionStart = richTextBox_rcv_asc.TextLength;
            richTextBox_rcv_asc.ScrollToCaret();
            // The same chunk goes to the log and then to the matcher. Both keep line state across
            // calls (log_line_top, rcv_line), so a line split over two ticks is handled as one
            // line.
            log_write(rcv_str);
            condition_check(rcv_str);
        }

        private void log_write(string rcv_str)
        {
            if (!log_save) {
                // 次に保存を始めたときは行頭から
                log_line_top = true;
                return;
            }
            // One timestamp is made per chunk, so every line that starts within this chunk gets
            // the same time.
            string stamp = DateTime.Now.ToString("[yyyy/MM/dd HH:mm:ss.fff] ");
            StringBuilder log_str = new StringBuilder();
            foreach (char c in rcv_str) {
                // A stamp goes before the first character of each line, and log_line_top carries
                // over between calls. For example, "一行目\r\n二" followed by "行目\r\n" stamps only 一
                // and 二. With log_time_stamp off, line tracking continues, so turning it back on
                // stamps from the next line start.
                if (log_time_stamp && log_line_top) {
                    log_str.Append(stamp);
                }
                log_str.Append(c);
                log_line_top = (c == '\n');
            }
            log_stream.Write(log_str.ToString());
            // Flushing before the size check makes BaseStream.Length include this chunk.
            log_stream.Flush();
            // 最大ファイルサイズに達したら自動的にファイル保存を停止
            if (log_stream.BaseStream.Length >= file_size_max) {
                // The check runs after writing, so the file may pass the limit by up to one chunk.
                // With a 40-byte limit, a 38-byte stamped line stays open and the second line (76
                // bytes in total) stops saving.
                log_stream.Close();
                log_save = false;
            }
        }

        /// <summary>
        /// A line triggers a send once, as soon as its start matches repeat_condition_str (an
        /// empty condition matches any line with something on it).
        /// </summary>
        private void condition_check(string rcv_str)
        {
            // Only the first condition_len characters of a line are kept. With READY, "NOT READY"
            // keeps "NOT R" and does not match; "READY>" keeps "READY" and matches.
            int condition_len = Math.Max(repeat_condition_str.Length, 1);
            foreach (char c in rcv_str) {
                // Either CR or LF starts a new line, so CRLF simply resets twice.
                if (c == '\r' || c == '\n') {
                    rcv_line = "";
                    continue;
                }
                // 行頭の判定が済んだ行は貯めない
                if (rcv_line.Length >= condition_len) {
                    continue;
                }
                rcv_line += c;
                // Requiring the length to equal condition_len makes the test happen once per line,
                // on the character that completes the prefix. rcv_line survives between ticks, so
                // a prefix split across reads still matches.
                if (send_running() && repeat_condition_ena && rcv_line.Length == condition_len
                    && rcv_line.StartsWith(repeat_condition_str, StringComparison.Ordinal)) {
                    send_once();
                }
            }
        }
        //--------------------------------------------------------------------------------
        // 
        //  送信
        //  
        private void btn_send_Click(object sender, EventArgs e)
        {
            // A disconnected send is refused before any window or timer is created, so
            // write_status keeps its previous value.
            if (!serial_port.IsOpen) {
                MessageBox.Show(this, "ポートが接続されていません", "送信");
                return;
            }
            // Both the count and the interval restart from the click.
            send_done = 0;
            send_time = DateTime.Now;
            btn_send.Enabled = false;
            // Each run gets a new status window. It is shown before the first send because
            // send_once may end the run at once (count 1), and command_write_fin closes the
            // window.
            write_status = new Write_status(this);
            write_status.Show(this);
            timer_send.Start();
            // 無条件なら1回目はすぐに送る
            if (!repeat_condition_ena) {
                send_once();
            }
            // Refreshes the labels now instead of waiting for the first tick. It does nothing if
            // the run has already ended.
            write_status_update();
        }

        private bool send_running()
        {
            // A run is live from 送信 until command_write_fin sets Stop. write_status is null only
            // before the first run.
            return write_status != null && !write_status.Stop;
        }

        private void send_once()
        {
            // CRLF is appended to every command, and the text is encoded with the port's Shift-JIS
            // setting.
            serial_port.Write(text_command.Text + "\r\n");
            // With repeat_count 3, the third send makes send_done 3 and ends the run.
            send_done++;
            send_time = DateTime.Now;
            // 回数 0 は中断されるまで繰り返す
            if (repeat_count != 0 && send_done >= repeat_count) {
                command_write_fin();
            }
        }

        private void timer_send_Tick(object sender, EventArgs e)
        {
            // With a condition set, sends come only from condition_check and ticks just refresh
            // the display. With an interval of 0, the check passes on every 100 ms tick.
            if (!repeat_condition_ena && (DateTime.Now - send_time).TotalSeconds >= repeat_interval_sec) {
                send_once();
            }
            write_status_update();
        }

        private void write_status_update()
        {
            if (!send_running()) {
                return;
            }
            // The interval is computed in long ms and clamped to int for the progress bar: 9999999
            // s gives 9,999,999,000 ms, which is held at 2,147,483,647.
            int interval_ms = (int)Math.Min(repeat_interval_sec * 1000L, int.MaxValue);
            // Elapsed time is capped at the interval, so the bar's Value never passes its Maximum.
            int elapsed_ms = (int)Math.Min((DateTime.Now - send_time).TotalMilliseconds, interval_ms);
            write_status.label_rpt_cnt.Text = send_done + " / " + (repeat_count == 0 ? "∞" : repeat_count.ToString()) + " 回";
            if (repeat_condition_ena) {
                write_status.label_exe.Text = "条件待ち : " + repeat_condition_str;
                write_status.label_interval.Text = "";
            } else {
                write_status.label_exe.Text = "実行中";
                // Max with 1 keeps Maximum positive when the interval is 0.
                write_status.progressBar_interval.Maximum = Math.Max(interval_ms, 1);
                write_status.progressBar_interval.Value = elapsed_ms;
                // Countdown in seconds: an interval of 1 with 400 ms elapsed shows "次の送信まで 0.6 秒".
                write_status.label_interval.Text = "次の送信まで " + (repeat_interval_sec - elapsed_ms / 1000.0).ToString("0.0") + " 秒";
            }
        }

        /// <summary>
        /// Ends a send run: when the count is reached, or from Write_status's 送信処理中断.
        /// </summary>
        public void command_write_fin()
        {
            // Stop is set before Close, so send_running is false from here on. The write_status
            // reference is kept, so later checks see a stopped, disposed window.
            timer_send.Stop();
            write_status.Stop = true;
            write_status.Close();
            btn_send.Enabled = true;
        }
        //--------------------------------------------------------------------------------
        // 
        //  終了：ポートとLogを閉じる
        //  
        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Shuts down in the same order as disconnect, then closes the log file if one is open
            // for saving.
            if (send_running()) {
                command_write_fin();
            }
            timer_rcv.Stop();
            serial_port.Close();
            if (log_save) {
                log_stream.Close();
                log_save = false;
            }
        }
    }
}
