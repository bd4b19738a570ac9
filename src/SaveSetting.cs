/*
 * Shows a fixed dialog for the received-data log and works directly on fields of the Form1 it is
 * given. The select button toggles logging. When logging is off, it opens a save dialog, appends
 * to the chosen file through a Shift_JIS StreamWriter stored on Form1, and sets Form1's logging
 * flag. When logging is on, it closes that writer. The timestamp checkbox writes to Form1 as soon
 * as it changes, while the maximum size in MB is kept in this dialog's own property and
 * re-validated on every key release.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Text;

namespace LanviVia
{
    class SaveSetting : Form {
        // 定数
        private const int def_SPACE = 6;
        // Save
        private const int def_SAVE_X      = 10;
        private const int def_SAVE_Y      = 10;
        private const int def_SAVE_WIDTH  = 200;
        private const int def_SAVE_HEIGHT = 23;
        // Save File Name
        private const int def_FILE_NAME_X      = def_SAVE_X;
        /// <summary>
        /// Each row sits below the one above plus the gap: 10 + 23 + 6 = 39.
        /// </summary>
        private const int def_FILE_NAME_Y      = def_SAVE_Y + def_SAVE_HEIGHT + def_SPACE;
        private const int def_FILE_NAME_WIDTH  = def_SAVE_WIDTH;
        private const int def_FILE_NAME_HEIGHT = 23;
        // Save File Size
        private const int def_FILE_SIZE_X      = def_SAVE_X;
        /// <summary>
        /// Placed straight under the name label with no gap: 39 + 23 = 62.
        /// </summary>
        private const int def_FILE_SIZE_Y      = def_FILE_NAME_Y + def_FILE_NAME_HEIGHT;
        private const int def_FILE_SIZE_WIDTH  = def_SAVE_WIDTH;
        private const int def_FILE_SIZE_HEIGHT = 23;
        // time stamp チェックボックス
        const int def_TIMESTAMP_X = def_SAVE_X;
        /// <summary>
        /// 62 + 23 + 6 = 91.
        /// </summary>
        const int def_TIMESTAMP_Y = def_FILE_SIZE_Y + def_FILE_SIZE_HEIGHT + def_SPACE;
        const int def_TIMESTAMP_WIDTH = 40;
        const int def_TIMESTAMP_HEIGHT = 23;
        // 最大ファイルサイズ（ラベル）
        const int def_LABEL_FILE_X      = def_SAVE_X;
        /// <summary>
        /// 91 + 23 + 6 = 120.
        /// </summary>
        const int def_LABEL_FILE_Y      = def_TIMESTAMP_Y + def_TIMESTAMP_HEIGHT + def_SPACE;
        const int def_LABEL_FILE_WIDTH  = 40;
        const int def_LABEL_FILE_HEIGHT = 23;
        // 最大ファイルサイズ（テキスト）
        const int def_FILE_MAX_X      = 110;
        /// <summary>
        /// Five pixels above the label row, so 115.
        /// </summary>
        const int def_FILE_MAX_Y      = def_LABEL_FILE_Y - 5;
        const int def_FILE_MAX_WIDTH  = 40;
        const int def_FILE_MAX_HEIGHT = 23;
        // MB（ラベル）
        const int def_LABEL_FILE_UNIT_X      = def_FILE_MAX_X + def_FILE_MAX_WIDTH + def_SPACE;
        const int def_LABEL_FILE_UNIT_Y      = def_LABEL_FILE_Y;
        const int def_LABEL_FILE_UNIT_WIDTH  = 40;
        const int def_LABEL_FILE_UNIT_HEIGHT = 23;
        // Closeボタン
        const int def_CLOSE_X      = 150;
        /// <summary>
        /// 120 + 23 + 1 = 144.
        /// </summary>
        const int def_CLOSE_Y      = def_LABEL_FILE_UNIT_Y + def_LABEL_FILE_UNIT_HEIGHT + 1;
        const int def_CLOSE_WIDTH  = 60;
        const int def_CLOSE_HEIGHT = 23;
        // このダイアログのサイズ
        const int def_DIALOG_WIDTH  = def_CLOSE_X+def_CLOSE_WIDTH+def_SPACE*5;
        const int def_DIALOG_HEIGHT = def_CLOSE_Y+def_CLOSE_HEIGHT+50;

        /// <summary>
        /// The owning form, whose logging fields this dialog reads and changes directly.
        /// </summary>
        private Form1 f1 = null;
        // Windowコントロール
        private System.ComponentModel.IContainer components;
        private CheckBox checkBox_time_stamp;
        private Button btn_save;
        private Button btn_close;
        private Label label_file_name;
        private Label label_file_size;
        private Label label_file_max;
        private Label label_file_unit;
        private TextBox text_file_max;
        private ToolTip toolTip1;

        public bool OK { get; set; }
        /// <summary>
        /// Maximum log size in whole MB, rewritten from the text box on every key release.
        /// </summary>
        public int file_size_max {get; set;}
        public SaveSetting(Form1 f) {
            // Must be set before InitializeComponent, which reads f1.log_save to pick the select
            // button's colour.
            f1 = f;
            OK = false;
            InitializeComponent();
            // ファイル最大サイズ表示の更新
            file_size_max = (int)(f1.file_size_max/1024/1024);
            this.text_file_max.Text = file_size_max.ToString();
            // タイムスタンプのチェックボックスの初期化
            this.checkBox_time_stamp.Checked = f1.log_time_stamp;
            // 選択ファイル名表示、右寄せ
            string loc_log_name = "";
            // The file name is read only while logging is active; otherwise the empty string makes
            // the info labels show the placeholder.
            if(f1.log_save) {
                loc_log_name = f1.save_file.FileName;
            }
            file_name_size_update(loc_log_name);
        }
        //--------------------------------------------------------------------------------
        // 
        // 受信Log設定画面の初期化
        //  
          private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.Text = "受信Log設定";
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Size = new System.Drawing.Size(def_DIALOG_WIDTH , def_DIALOG_HEIGHT);
            this.Font = new System.Drawing.Font("Yu Gothic UI", 9, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));

            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);

            this.checkBox_time_stamp = new System.Windows.Forms.CheckBox();
            this.btn_save = new Button();
            this.btn_close = new System.Windows.Forms.Button();
            this.label_file_name = new System.Windows.Forms.Label();
            this.label_file_size = new System.Windows.Forms.Label();
            this.label_file_max = new System.Windows.Forms.Label();
            this.label_file_unit = new System.Windows.Forms.Label();
            this.text_file_max = new System.Windows.Forms.TextBox();

            // ファイル名ラベル
            this.label_file_name.AutoSize = false;
            this.label_file_name.Location = new System.Drawing.Point(def_FILE_NAME_X, def_FILE_NAME_Y);
            this.label_file_name.Name = "label_file_name";
            this.label_file_name.Size = new System.Drawing.Size(def_FILE_NAME_WIDTH, def_FILE_NAME_HEIGHT);
            this.label_file_name.TabIndex = 3;
            this.label_file_name.TextAlign = ContentAlignment.MiddleRight;
            this.label_file_name.Text = "";
            // ファイルサイズラベル
            this.label_file_size.AutoSize = false;
            this.label_file_size.Location = new System.Drawing.Point(def_FILE_SIZE_X, def_FILE_SIZE_Y);
            this.label_file_size.Name = "label_file_size";
            this.label_file_size.Size = new System.Drawing.Size(def_FILE_SIZE_WIDTH, def_FILE_SIZE_HEIGHT);
            this.label_file_size.TabIndex = 3;
            this.label_file_size.TextAlign = ContentAlignment.MiddleRight;
            this.label_file_size.Text = "";
            //ファイル最大サイズ ラベル&入力ボックス
            // ウィンドウ位置的にはここだがタブ順は後ろに持ってくる
            this.label_file_max.AutoSize = true;
            this.label_file_max.Location = new System.Drawing.Point(def_LABEL_FILE_X, def_LABEL_FILE_Y);
            this.label_file_max.Name = "label_file_max";
            this.label_file_max.Size = new System.Drawing.Size(def_LABEL_FILE_WIDTH, def_LABEL_FILE_HEIGHT );
            this.label_file_max.TabIndex = 3;
            this.label_file_max.Text = "最大ファイルサイズ";

            this.toolTip1.SetToolTip(this.label_file_max, "自動的にファイル保存を停止します");

            this.label_file_unit.AutoSize = true;
            this.label_file_unit.Location = new System.Drawing.Point(def_LABEL_FILE_UNIT_X, def_LABEL_FILE_UNIT_Y);
            this.label_file_unit.Name = "label_file_unit";
            this.label_file_unit.Size = new System.Drawing.Size(def_LABEL_FILE_UNIT_WIDTH, def_LABEL_FILE_UNIT_HEIGHT);
            this.label_file_unit.TabIndex = 3;
            this.label_file_unit.Text = "MB";

            this.toolTip1.SetToolTip(this.label_file_unit, "自動的にファイル保存を停止します");

            this.text_file_max.Dock = DockStyle.None;
            this.text_file_max.Location = new System.Drawing.Point(def_FILE_MAX_X, def_FILE_MAX_Y);
            this.text_file_max.Name = "textBox_file_size";
            this.text_file_max.Size = new System.Drawing.Size(def_FILE_MAX_WIDTH, def_FILE_MAX_HEIGHT);
            this.text_file_max.TextAlign = HorizontalAlignment.Right;
            this.text_file_max.TabIndex = 40;

            this.toolTip1.SetToolTip(this.text_file_max, "自動的にファイル保存を停止します");

            this.text_file_max.KeyUp += new KeyEventHandler(file_max_keyup);
            // タイムスタンプ チェックボックス
            this.checkBox_time_stamp.AutoSize = true;
            this.checkBox_time_stamp.CheckState = CheckState.Checked;
            this.checkBox_time_stamp.Location = new System.Drawing.Point(def_TIMESTAMP_X, def_TIMESTAMP_Y);
            this.checkBox_time_stamp.Name = "checkBox_time_stamp";
            this.checkBox_time_stamp.Size = new System.Drawing.Size(def_TIMESTAMP_WIDTH, def_TIMESTAMP_HEIGHT);
            this.checkBox_time_stamp.TabIndex = 43;
            this.checkBox_time_stamp.Text = "ログにタイムスタンプを付加";
            this.checkBox_time_stamp.UseVisualStyleBackColor = true;
            this.checkBox_time_stamp.CheckedChanged += new System.EventHandler(CheckedChanged_timestamp);
            // ファイルオープンボタン
            this.btn_save.Location = new System.Drawing.Point(def_SAVE_X, def_SAVE_Y);
            this.btn_save.Name = "save";
            this.btn_save.Size = new System.Drawing.Size(def_SAVE_WIDTH, def_SAVE_HEIGHT);
            this.btn_save.TabIndex = 1;
            this.btn_save.Text = "保存するファイルを選択";
            this.btn_save.UseVisualStyleBackColor = true;

            this.toolTip1.SetToolTip(this.btn_save, "既存ファイルには追記します");

            this.btn_save.Click += new System.EventHandler(this.btn_save_Click);

            if(f1.log_save) {
                this.btn_save.BackColor = Color.Pink;
            }else{
                this.btn_save.BackColor = Color.LightGray;
            }
            // Closeボタン
            this.btn_close.Location = new System.Drawing.Point(def_CLOSE_X , def_CLOSE_Y);
            this.btn_close.Name = "btn_close";
            this.btn_close.Size = new System.Drawing.Size(def_CLOSE_WIDTH , def_CLOSE_HEIGHT);
            this.btn_close.TabIndex = 1;
            this.btn_close.Text = "Close";
            this.btn_close.UseVisualStyleBackColor = true;
            this.btn_close.Click += new System.EventHandler(this.btn_close_Click);
            // ウィンドウに追加
            this.Controls.Add(this.label_file_name);
            this.Controls.Add(this.label_file_size);
            this.Controls.Add(this.label_file_max);
            this.Controls.Add(this.label_file_unit);
            this.Controls.Add(this.text_file_max);

            this.Controls.Add(this.checkBox_time_stamp);
            this.Controls.Add(this.btn_save);
            this.Controls.Add(this.btn_close);
        }
        //--------------------------------------------------------------------------------
        // 
        // ファイル情報更新
        // 
        public void file_name_size_update(string full_file_name) {
            // File.Exists is false for an empty or missing path, which is how callers ask for the
            // placeholder text.
            if(System.IO.File.Exists(full_file_name)) {
                this.label_file_name.Text = Path.GetFileName(full_file_name);
                FileInfo fi = new FileInfo(full_file_name);
                // "#,0" groups thousands, so 1234567 is shown as "1,234,567 Byte".
                this.label_file_size.Text = fi.Length.ToString("#,0") + " Byte";
            }else{
                this.label_file_name.Text = "ファイルを選択してください";
                this.label_file_size.Text = "--- Byte";
            }
        }
        //--------------------------------------------------------------------------------
        // 
        //  ファイル保存ボタン
        //  
        private void btn_save_Click(object sender, EventArgs e) {

            // The button toggles: with logging off it picks and opens a file, and with logging on
            // it closes the current one.
            if(f1.log_save == false)
            {
                // The dialog is stored on Form1 because its FileName is read again later, for
                // example by this constructor, to show the active file.
                f1.save_file = new SaveFileDialog();
                // 「ファイルの種類」に表示される選択肢を指定する
                // "" = ファイル名
                // "*" = 拡張子 *(すべて)
                f1.save_file.Filter = "Text Files(*.txt)|*.txt|All Files(*.*)|*.*";
                // "Text Fiels(*.txt)" が指定 (何番目に指定したものか)
                f1.save_file.FilterIndex = 1;
                // 初期表示するディレクトリ
                if( Directory.Exists(f1.save_path) ) {
                    // 最後に開いたディレクトリが存在するならそのディレクトリにする
                    f1.save_file.InitialDirectory = f1.save_path;
                }else{
                    // 実行ディレクトリにする
                    f1.save_file.InitialDirectory = Application.ExecutablePath.Replace(f1.app_exe_name,"");
                }
                // ダイアログのタイトルを指定する
                f1.save_file.Title = "名前を付けて保存 (既存ファイルには追記)";
                // デフォルトのファイル名(タイトル。これで保存としても使える)
                f1.save_file.FileName = "log" + DateTime.Now.ToString("_yyyyMMdd_HHmmss");
                // ダイアログを閉じる際にカレントディレクトリを復元しない
                f1.save_file.RestoreDirectory = false;
                // すでに存在するファイル名が指定されても上書き確認しない（追記する）
                f1.save_file.OverwritePrompt = false;

                // ダイアログの表示
                if (f1.save_file.ShowDialog() == DialogResult.OK) {
                    // ログファイルオープン
                    try {
                        // The second argument appends, so an existing file keeps its content and
                        // the new log is added at the end.
                        f1.log_stream = new StreamWriter(f1.save_file.FileName , true , Encoding.GetEncoding("shift_jis"));
                    }catch{
                        // If opening fails, log_save stays false and the early return skips the
                        // colour update below, leaving the button gray to show the failure.
                        f1.save_file.Dispose();
                        this.btn_save.BackColor = Color.Gray;
                        return;
                    }
                    // ファイル情報更新：ファイル名とサイズ
                    file_name_size_update(f1.save_file.FileName);
                    // 保存先ディレクトリを記録
                    f1.save_path = Path.GetDirectoryName(f1.save_file.FileName);
                    // オペレーションフラグ　保存開始
                    f1.log_save = true;
                }else {
                    // Cancelled: log_save is still false, so the code below greys the button and
                    // clears the file info.
                    f1.save_file.Dispose();
                }
            }else {
                // The writer is closed before the flag drops.
                f1.log_stream.Close();
                // オペレーションフラグ　保存終了
                f1.log_save = false;
            }
            // ボタンカラー更新
            if(f1.log_save == true) {
                // Pink marks an active log.
                this.btn_save.BackColor = Color.Pink;
            }else {
                // After a stop or a cancel, the labels go back to the placeholder.
                this.btn_save.BackColor = Color.LightGray;
                // ファイル情報更新：ファイル名とサイズ
                file_name_size_update("");
            }
        }
        //--------------------------------------------------------------------------------
        // 
        //  ----------------------
        //   テキストボックスの掃除       
        //  --> 設置、変更があったらこのタイミングで入力正当性をチェックする。
        //  ------------------------
        private TextBox textbox_cleanup(TextBox src_textbox) {
            // Unlike the repeat dialog, the default here is "1". Empty text, a non-digit or a number
            // too big for an int gives "1".
            int     text_len = src_textbox.TextLength;
            int     i;
            byte    ascii_chr;
            // The bytes are compared one by one with '0'..'9' below, indexed up to TextLength.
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
            // Digits that overflow an int, such as 99999999999, are rejected here.
            if(!abnormal_flag && !Int32.TryParse(src_textbox.Text, out _)) {
                abnormal_flag = true;
            }
            if(abnormal_flag) {
                // 規定値に設定
                src_textbox.Text = "1";
                // Assigning Text moves the caret to the start, so it is put back at the end to let
                // typing go on.
                src_textbox.SelectionStart = src_textbox.Text.Length;
            }else{
                // Only one leading zero is removed per call: "007" becomes "07" here and "7" on
                // the next key release.
                if(text_len >= 2) {
                    // 先頭が「0」だったら削る
                    if(chr_array[0] == (byte)'0') {
                        src_textbox.Text = src_textbox.Text.Remove(0,1);
                        src_textbox.SelectionStart = src_textbox.Text.Length;
                    }
                }
            }
            // Zero is not a valid size here: "0", and also "00" after trimming, both end as "1".
            if(src_textbox.Text == "0") {
                src_textbox.Text = "1";
                src_textbox.SelectionStart = src_textbox.Text.Length;
            }
            // The text now always parses as an int of at least 1, which the KeyUp handler relies
            // on when it calls Int32.Parse.
            return src_textbox;
        }
        // KeyUp
        private void file_max_keyup( object sender , KeyEventArgs e) {
            // テキストボックス清掃
            this.text_file_max = textbox_cleanup(this.text_file_max);
            // ファイル最大サイズ
            this.file_size_max = Int32.Parse(this.text_file_max.Text);
        }
        //--------------------------------------------------------------------------------
        // 
        //  ボタン　「受信データにタイムスタンプを付加」
        //  
        private void CheckedChanged_timestamp(object sender, EventArgs e) {
            // This writes straight to Form1 on each change, so closing the dialog has nothing left
            // to apply for it.
            f1.log_time_stamp = checkBox_time_stamp.Checked;
        }
        //--------------------------------------------------------------------------------
        // 
        //  ファイル保存ダイアログ閉じる
        //  
        private void btn_close_Click(object sender, EventArgs e) {
            // There is no cancel path: logging and timestamp changes are already on Form1, and
            // file_size_max stays on this object.
            Close();
        }
    }
}
