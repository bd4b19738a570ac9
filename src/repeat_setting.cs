/*
 * A fixed dialog for repeat settings: repeat count, interval in seconds, and an optional
 * prefix-match condition string. The constructor copies Form1's current values into public
 * properties, and the controls are filled from those properties. OK validates both number boxes
 * again, writes all four values back into the properties, sets OK, and closes. Cancel closes with
 * OK still false. Enter or Escape released in any text box acts like OK or Cancel. The dialog
 * itself never writes to Form1.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Ports;
using System.Text;
using System.Windows.Forms;

namespace LanviVia
{
    class Repeat_setting : Form
    {
        // 定数
        private const int def_SPACE = 10;
        // ラベル 回数表示
        private const int def_LABEL_COUNT_X         = def_SPACE;
        private const int def_LABEL_COUNT_Y         = 20;
        private const int def_LABEL_COUNT_WIDTH     = 40;
        private const int def_LABEL_COUNT_HEIGHT    = 23;
        // テキスト 回数表示
        private const int def_TEXT_COUNT_X          = def_SPACE*7;
        /// <summary>
        /// Two pixels above the label row, so 18; the interval box is likewise at 53 - 2 = 51.
        /// </summary>
        private const int def_TEXT_COUNT_Y          = def_LABEL_COUNT_Y-2;
        private const int def_TEXT_COUNT_WIDTH      = 50;
        private const int def_TEXT_COUNT_HEIGHT     = 23;
        // ラベル 間隔表示
        private const int def_LABEL_INTERVAL_X         = def_SPACE;
        private const int def_LABEL_INTERVAL_Y         = 53;
        private const int def_LABEL_INTERVAL_WIDTH     = 40;
        private const int def_LABEL_INTERVAL_HEIGHT    = 23;
        // テキスト 間隔表示
        private const int def_TEXT_INTERVAL_X          = def_SPACE*7;
        private const int def_TEXT_INTERVAL_Y          = def_LABEL_INTERVAL_Y-2;
        private const int def_TEXT_INTERVAL_WIDTH      = 50;
        private const int def_TEXT_INTERVAL_HEIGHT     = 23;
        // 条件発動 チェックボックス
        private const int def_CB_COND_X         = def_SPACE;
        private const int def_CB_COND_Y         = 86;
        private const int def_CB_COND_WIDTH     = 40;
        private const int def_CB_COND_HEIGHT    = 23;
        // 条件発動 テキストボックス
        private const int def_TEXT_COND_X       = def_SPACE*3;
        private const int def_TEXT_COND_Y       = 109;
        private const int def_TEXT_COND_WIDTH   = 90;
        private const int def_TEXT_COND_HEIGHT  = 23;
        // OKボタン
        private const int def_OK_X          = def_SPACE;
        /// <summary>
        /// 109 + 33 = 142, shared with the Cancel button.
        /// </summary>
        private const int def_OK_Y          = def_TEXT_COND_Y+33;
        private const int def_OK_WIDTH      = def_SPACE*4;
        private const int def_OK_HEIGHT     = 23;
        // CANCELボタン
        private const int def_CANCEL_X      = def_SPACE*6;
        private const int def_CANCEL_Y      = def_OK_Y;
        private const int def_CANCEL_WIDTH  = def_SPACE*6;
        private const int def_CANCEL_HEIGHT = 23;
        // このダイアログのサイズ
        private const int def_DIALOG_WIDTH  = def_CANCEL_X+def_CANCEL_WIDTH+def_SPACE*4;
        private const int def_DIALOG_HEIGHT = def_CANCEL_Y+def_CANCEL_HEIGHT+def_SPACE + 40;

        private Form1 f1 = null;
        // Windowコントロール
        private Button btn_ok = null;
        private Button btn_cancel = null;
        private Label  label_count = null;
        private Label  label_interval = null;
        private Label  label_condition = null;
        private TextBox text_count = null;
        private TextBox text_interval = null;
        private TextBox text_condition = null;
        private CheckBox cb_condition_ena = null;

        /// <summary>
        /// False until the OK button runs; Cancel, Escape and closing the window all leave it
        /// false.
        /// </summary>
        public bool OK { get; set; }
        public int count { get; set; }
        public int interval_sec { get; set; }
        public bool condition_ena {get; set;}
        public string str_condition { get; set; }
        public Repeat_setting(Form1 f)
        {
            f1 = f;
            OK = false;
            // These must be filled before InitializeComponent, which sets the boxes' text and the
            // checkbox state from them.
            count = f1.repeat_count;
            interval_sec = f1.repeat_interval_sec;
            condition_ena = f1.repeat_condition_ena;
            str_condition = f1.repeat_condition_str;
            InitializeComponent();
        }
        //--------------------------------------------------------------------------------
        // 
        // 繰り返し設定画面の初期化
        //  
        private void InitializeComponent()
        {
            this.Text = "繰り返し設定";
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Size = new System.Drawing.Size(def_DIALOG_WIDTH , def_DIALOG_HEIGHT);
            this.Font = new System.Drawing.Font("Yu Gothic UI", 9, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            // 部品生成
            this.btn_ok = new Button();
            this.btn_cancel = new Button();
            this.label_count = new Label();
            this.label_interval = new Label();
            this.label_condition = new Label();
            this.text_count = new TextBox();
            this.text_interval = new TextBox();
            this.text_condition = new TextBox();
            this.cb_condition_ena = new CheckBox();

            // ラベル
            label_count.AutoSize    = true;
            label_count.Location    = new System.Drawing.Point(def_LABEL_COUNT_X , def_LABEL_COUNT_Y);
            label_count.Size        = new System.Drawing.Size(def_LABEL_COUNT_WIDTH, def_LABEL_COUNT_HEIGHT);
            label_count.Text        = "回数";
            label_interval.AutoSize = true;
            label_interval.Location = new System.Drawing.Point(def_LABEL_INTERVAL_X , def_LABEL_INTERVAL_Y);
            label_interval.Size    = new System.Drawing.Size(def_LABEL_INTERVAL_WIDTH, def_LABEL_INTERVAL_HEIGHT);
            label_interval.Text    = "間隔(秒)";
            // テキストボックス
            // 回数
            text_count.Dock = DockStyle.None;
            text_count.Multiline = false;
            text_count.ScrollBars = ScrollBars.None;
            text_count.Location = new System.Drawing.Point(def_TEXT_COUNT_X , def_TEXT_COUNT_Y);
            text_count.Size     = new System.Drawing.Size(def_TEXT_COUNT_WIDTH , def_TEXT_COUNT_HEIGHT);
            text_count.BackColor = System.Drawing.Color.White;
            text_count.ForeColor = System.Drawing.Color.Black;
            text_count.Font      = new System.Drawing.Font("Yu Gothic UI", 9);
            text_count.TextAlign = HorizontalAlignment.Right;
            text_count.Text      = count.ToString("D");
            text_count.ImeMode   = ImeMode.Disable;
            text_count.KeyUp += new KeyEventHandler(count_key_up);
            // 間隔
            text_interval.Dock = DockStyle.None;
            text_interval.Multiline = false;
            text_interval.ScrollBars = ScrollBars.None;
            text_interval.Location = new System.Drawing.Point(def_TEXT_INTERVAL_X , def_TEXT_INTERVAL_Y);
            text_interval.Size     = new System.Drawing.Size(def_TEXT_INTERVAL_WIDTH , def_TEXT_INTERVAL_HEIGHT);
            text_interval.BackColor = System.Drawing.Color.White;
            text_interval.ForeColor = System.Drawing.Color.Black;
            text_interval.Font      = new System.Drawing.Font("Yu Gothic UI", 9);
            text_interval.TextAlign = HorizontalAlignment.Right;
            text_interval.Text      = interval_sec.ToString("D");
            text_interval.ImeMode   = ImeMode.Disable;
            text_interval.KeyUp += new KeyEventHandler(interval_key_up);
            // 任意条件発動 チェックボックス
            cb_condition_ena.AutoSize   = true;
            cb_condition_ena.Checked    = condition_ena;
            cb_condition_ena.Location   = new System.Drawing.Point(def_CB_COND_X , def_CB_COND_Y);
            cb_condition_ena.Size       = new System.Drawing.Size(def_CB_COND_WIDTH , def_CB_COND_HEIGHT);
            cb_condition_ena.Text       = "発動条件(前方一致)";
            cb_condition_ena.UseVisualStyleBackColor = true;
            cb_condition_ena.CheckedChanged += new System.EventHandler(CheckedChanged_condition);

            // 任意条件発動 テキストボックス
            text_condition.Dock = DockStyle.None;
            text_condition.Multiline = false;
            text_condition.ScrollBars = ScrollBars.None;
            text_condition.Location = new System.Drawing.Point(def_TEXT_COND_X , def_TEXT_COND_Y);
            text_condition.Size     = new System.Drawing.Size(def_TEXT_COND_WIDTH , def_TEXT_COND_HEIGHT);
            text_condition.BackColor = System.Drawing.Color.White;
            text_condition.ForeColor = System.Drawing.Color.Black;
            text_condition.Font      = new System.Drawing.Font("Yu Gothic UI", 9);
            text_condition.TextAlign = HorizontalAlignment.Left;
            text_condition.Text      = str_condition;
            text_condition.ImeMode   = ImeMode.Disable;
            text_condition.Enabled  = cb_condition_ena.Checked;
            text_condition.KeyUp += new KeyEventHandler(condition_key_up);

            // 任意条件発動 ラベル
            label_condition.AutoSize    = false;
            label_condition.Location    = new System.Drawing.Point(def_CB_COND_X+21 , def_CB_COND_Y+26 );
            label_condition.Size        = new System.Drawing.Size(def_SPACE*10 - 12 , 17);
            label_condition.Text        = "無条件";
            label_condition.Visible     = !text_condition.Enabled;

            // OK・Cancelボタン
            this.btn_ok.Location = new System.Drawing.Point(def_OK_X, def_OK_Y);
            this.btn_ok.Name = "btn_ok";
            this.btn_ok.Size = new System.Drawing.Size(def_OK_WIDTH, def_OK_HEIGHT);
            this.btn_ok.TabIndex = 1;
            this.btn_ok.Text = "OK";
            this.btn_ok.UseVisualStyleBackColor = true;
            this.btn_ok.Click += new System.EventHandler(this.btn_ok_Click);
            //
            this.btn_cancel.Location = new System.Drawing.Point(def_CANCEL_X , def_CANCEL_Y);
            this.btn_cancel.Name = "btn_cancel";
            this.btn_cancel.Size = new System.Drawing.Size(def_CANCEL_WIDTH, def_CANCEL_HEIGHT);
            this.btn_cancel.TabIndex = 1;
            this.btn_cancel.Text = "Cancel";
            this.btn_cancel.UseVisualStyleBackColor = true;
            this.btn_cancel.Click += new System.EventHandler(this.btn_cancel_Click);
            // ウィンドウに追加
            this.Controls.Add(this.text_count);
            this.Controls.Add(this.text_interval);
            this.Controls.Add(this.cb_condition_ena);
            this.Controls.Add(this.label_condition);
            this.Controls.Add(this.text_condition);
            this.Controls.Add(this.label_count);
            this.Controls.Add(this.label_interval);
            this.Controls.Add(this.btn_ok);
            this.Controls.Add(this.btn_cancel);
        }
        //--------------------------------------------------------------------------------
        // 
        // 
        //  ----------------------
        //   テキストボックスの掃除       
        //  --> 設置、変更があったらこのタイミングで入力正当性をチェックする。
        //  ------------------------
        private TextBox textbox_cleanup(TextBox src_textbox) {
            // This returns the same TextBox it was given, so callers just reassign their own
            // field. Empty text, any character outside '0'..'9', or a number too big for an int,
            // resets the box to "0".
            // Non-ASCII characters become '?' when encoded and so also fail.
            int     text_len = src_textbox.TextLength;
            int     i;
            byte    ascii_chr;
            // The digit check below walks this array up to TextLength.
            byte[]  chr_array = System.Text.Encoding.ASCII.GetBytes(src_textbox.Text);
            bool    abnormal_flag = false;
            //
            if(text_len < 1) {
                abnormal_flag = true;
            }
            // 設定値正常性チェック
            for(i = 0 ; i < (text_len) ; i++) {
                ascii_chr = chr_array[i];
                if((ascii_chr < (byte)'0') || (ascii_chr > (byte)'9')) {
                    abnormal_flag = true;
                    break;
                }
            }
            // An all-digit string can still be too large, e.g. 99999999999, and is reset too.
            if(!abnormal_flag && !int.TryParse(src_textbox.Text, out _)) {
                abnormal_flag = true;
            }
            if(abnormal_flag) {
                // 規定値に設定
                src_textbox.Text = "0";
                src_textbox.SelectionStart = src_textbox.Text.Length;
            }else{
                // One leading zero goes per call, so "007" becomes "07" and "00" becomes "0"; zero
                // is kept as a valid value here.
                if(text_len >= 2) {
                    // 先頭が「0」だったら削る
                    if(chr_array[0] == (byte)'0') {
                        src_textbox.Text = src_textbox.Text.Remove(0,1);
                        src_textbox.SelectionStart = src_textbox.Text.Length;
                    }
                }
            }
            // After this, the text always parses with int.Parse, which btn_ok_Click relies on.
            return src_textbox;
        }
        // KeyUp
        private void count_key_up( object sender , KeyEventArgs e) {
            // This runs on every key release, and OK runs it once more before parsing.
            text_count = textbox_cleanup(text_count);
            // Keyの取り回し
            repeat_key_up(e);
        }
        /// <summary>
        /// Same order as for the count: clean up first, then handle Enter or Escape.
        /// </summary>
        private void interval_key_up( object sender , KeyEventArgs e) {
            text_interval = textbox_cleanup(text_interval);
            // Keyの取り回し
            repeat_key_up(e);
        }
        //--------------------------------------------------------------------------------
        // 
        //  任意条件チェックボックス
        //  
        private void CheckedChanged_condition(object sender, EventArgs e) {
            // 条件テキストボックスの使用可否
            this.text_condition.Enabled = this.cb_condition_ena.Checked;
            // 条件無しラベルの表示/非表示
            this.label_condition.Visible = !this.text_condition.Enabled;
        }
        /// <summary>
        /// The condition text is not validated; any string is kept as typed.
        /// </summary>
        private void condition_key_up( object sender , KeyEventArgs e) {
            // Keyの取り回し
            repeat_key_up(e);
        }
        /// <summary>
        /// Because this runs on key release and after any cleanup, OK sees cleaned-up text even
        /// when Enter triggers it.
        /// </summary>
        private void repeat_key_up(KeyEventArgs e) {
            switch (e.KeyCode) {
                case Keys.Return:
                    this.btn_ok.PerformClick();
                    break;
                case Keys.Escape:
                    this.btn_cancel.PerformClick();
                    break;
                default:
                    break;
            }
        }

        //--------------------------------------------------------------------------------
        // 
        //  OK ボタン
        //  
        private void btn_ok_Click(object sender, EventArgs e) {
            // The cleanups below make both int.Parse calls unable to throw.
            this.OK = true;
            // Text pasted with the mouse raises no KeyUp, so it is cleaned up here too.
            text_count = textbox_cleanup(text_count);
            text_interval = textbox_cleanup(text_interval);
            this.count = int.Parse(text_count.Text);
            this.interval_sec = int.Parse(text_interval.Text);
            this.condition_ena = cb_condition_ena.Checked;
            // The condition text is stored even when the checkbox is off; condition_ena tells
            // which applies.
            this.str_condition = text_condition.Text;
            Close();
        }
        //--------------------------------------------------------------------------------
        // 
        //  Cancel ボタン
        //  
        private void btn_cancel_Click(object sender, EventArgs e) {
            // The properties keep the values copied from Form1 in the constructor, and OK stays
            // false.
            Close();
        }
    }
}
