/*
 * A modal settings dialog for the text color, background color and font size of the main window's
 * receive text box. It starts from the owner's current font size and colors, and shows each change
 * in the preview box. OK stores the preview box in value and sets OK to true before closing;
 * Cancel closes with OK still false. The caller then reads value's colors and font, and cmb_idx,
 * back into the main window.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace LanviVia
{
    class Console_color : Form
    {
        /// <summary>
        /// Owner form that supplies the starting colors, the size index and the font size table.
        /// </summary>
        Form1 f1;
        private const int def_SPACE = 6;
        private const int def_FONT_SIZE_X = 40;
        private const int def_FONT_SIZE_Y = def_SPACE; //6;
        private const int def_FONT_SIZE_WIDTH = 50;
        private const int def_FONT_SIZE_HEIGHT = 23;
        private ComboBox cmb_font_size;

        private const int def_BACK_COLOR_X = def_SPACE; //6;
        private const int def_BACK_COLOR_Y = 35;
        private const int def_BACK_COLOR_WIDTH = 60;
        private const int def_BACK_COLOR_HEIGHT = 23;
        private Button btn_back_color;

        /// <summary>
        /// Places the text color button one gap to the right of the background button: 6 + 60 + 6 =
        /// 72.
        /// </summary>
        private const int def_FORE_COLOR_X = def_BACK_COLOR_X + def_BACK_COLOR_WIDTH + def_SPACE; //72;
        private const int def_FORE_COLOR_Y = def_BACK_COLOR_Y; //35;
        private const int def_FORE_COLOR_WIDTH = 60;
        private const int def_FORE_COLOR_HEIGHT = 23;
        private Button btn_text_color;

        private const int def_OK_X = def_SPACE; //6;
        private const int def_OK_Y = 159;
        private const int def_OK_WIDTH = 60;
        private const int def_OK_HEIGHT = 23;
        private Button btn_ok;

        private const int def_CANCEL_X = def_FORE_COLOR_X; //72;
        private const int def_CANCEL_Y = def_OK_Y; //159;
        private const int def_CANCEL_WIDTH = def_OK_WIDTH;
        private const int def_CANCEL_HEIGHT = def_OK_HEIGHT;
        private Button btn_cancel;

        private const int def_DEFAULT_X = def_SPACE; //6;
        private const int def_DEFAULT_Y = 130;
        private const int def_DEFAULT_WIDTH = 126;
        private const int def_DEFAULT_HEIGHT = 23;
        private Button btn_default;

        private const int def_SAMPLE_TEXT_X = def_SPACE; //6;
        private const int def_SAMPLE_TEXT_Y = 64;
        private const int def_SAMPLE_TEXT_WIDTH = 126;
        private const int def_SAMPLE_TEXT_HEIGHT = 60;
        private TextBox sample_text;

        /// <summary>
        /// Client width from the preview box plus gaps and a frame margin: 6 + 126 + 6 + 16 = 154;
        /// the height is 159 + 23 + 50 = 232.
        /// </summary>
        private const int def_DIALOG_WIDTH = def_SAMPLE_TEXT_X + def_SAMPLE_TEXT_WIDTH + def_SPACE + 16;
        private const int def_DIALOG_HEIGHT = def_OK_Y + def_OK_HEIGHT + 50;

        private float font_size;

        public TextBox value { get; set; }
        public bool OK { get; set; }

        /// <summary>
        /// Selected size index, kept for the caller to apply to the owner's size list after OK.
        /// </summary>
        public int cmb_idx { get; set; }

        /// <summary>
        /// The owner's size combo must already have a selection, because its index is used to read
        /// f1.font_size_tbl.
        /// </summary>
        public Console_color(Form1 f)
        {
            f1 = f;
            OK = false;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.Text = "色の設定";
            this.MaximizeBox = false; //ウィンドウ最大化ボタンを無効化する
            this.MinimizeBox = false; //ウィンドウ最小化ボタンを無効化する
            this.ShowInTaskbar = false;//タスクバーにフォーム表示しない
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog; //固定ダイアログ
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent; //親ウィンドウの中央に表示する
            this.Size = new Size(def_DIALOG_WIDTH, def_DIALOG_HEIGHT);
            this.Font = new Font("Yu Gothic UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));

            cmb_font_size = new ComboBox();
            btn_back_color = new Button();
            btn_text_color = new Button();
            btn_ok = new Button();
            btn_cancel = new Button();
            btn_default = new Button();
            sample_text = new TextBox();

            //cmb_font_size
            cmb_font_size.DropDownStyle = ComboBoxStyle.DropDownList;
            cmb_font_size.Font = new Font("Yu Gothic UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
            cmb_font_size.FormattingEnabled = true;
            cmb_font_size.Items.AddRange(new object[] { " 8pt", " 9pt", "10pt", "11pt", "12pt", "14pt", "16pt", "18pt", "20pt" });
            cmb_font_size.Location = new System.Drawing.Point(def_FONT_SIZE_X, def_FONT_SIZE_Y);
            cmb_font_size.Name = "cmb_font_size";
            cmb_font_size.Size = new System.Drawing.Size(def_FONT_SIZE_WIDTH, def_FONT_SIZE_HEIGHT);
            cmb_font_size.SelectedIndex = f1.cmb_font_size.SelectedIndex;
            this.font_size = f1.font_size_tbl[cmb_font_size.SelectedIndex];
            cmb_idx = cmb_font_size.SelectedIndex;
            cmb_font_size.TabIndex = 50;
            cmb_font_size.SelectedIndexChanged += new EventHandler(cmb_font_size_selected_index_changed);

            //btn_back_color
            btn_back_color.Location = new System.Drawing.Point(def_BACK_COLOR_X, def_BACK_COLOR_Y);
            btn_back_color.Name = "btn_back_color";
            btn_back_color.Size = new System.Drawing.Size(def_BACK_COLOR_WIDTH, def_BACK_COLOR_HEIGHT);
            btn_back_color.TabIndex = 1;
            btn_back_color.Text = "背景色";
            btn_back_color.UseVisualStyleBackColor = true;
            btn_back_color.Click += new System.EventHandler(this.btn_back_color_Click);

            //btn_text_color
            btn_text_color.Location = new System.Drawing.Point(def_FORE_COLOR_X , def_FORE_COLOR_Y);
            btn_text_color.Name = "btn_text_color";
            btn_text_color.Size = new System.Drawing.Size(def_FORE_COLOR_WIDTH, def_FORE_COLOR_HEIGHT);
            btn_text_color.TabIndex = 1;
            btn_text_color.Text = "文字色";
            btn_text_color.UseVisualStyleBackColor = true;
            btn_text_color.Click += new System.EventHandler(this.btn_text_color_Click);

            //sample_text
            sample_text.Dock = DockStyle.None; //ドッキング解除
            sample_text.Multiline = true;
            sample_text.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            sample_text.Location = new System.Drawing.Point(def_SAMPLE_TEXT_X, def_SAMPLE_TEXT_Y);
            sample_text.Name = "textBox_sample";
            sample_text.Size = new System.Drawing.Size(def_SAMPLE_TEXT_WIDTH, def_SAMPLE_TEXT_HEIGHT);
            sample_text.BackColor = f1.richTextBox_rcv_asc.BackColor;
            sample_text.ForeColor = f1.richTextBox_rcv_asc.ForeColor;
            sample_text.Font = new Font("ＭＳ ゴシック", font_size); //固定ピッチフォント
            sample_text.TextAlign = HorizontalAlignment.Center;
            sample_text.Text = "sample";

            //btn_default
            btn_default.Location = new System.Drawing.Point(def_DEFAULT_X, def_DEFAULT_Y);
            btn_default.Name = "btn_default";
            btn_default.Size = new System.Drawing.Size(def_DEFAULT_WIDTH, def_DEFAULT_HEIGHT);
            btn_default.TabIndex = 1;
            btn_default.Text = "既定値に戻す";
            btn_default.UseVisualStyleBackColor = true;
            btn_default.Click += new System.EventHandler(this.btn_default_Click);

            //btn_ok
            btn_ok.Location = new System.Drawing.Point(def_OK_X, def_OK_Y);
            btn_ok.Name = "btn_ok";
            btn_ok.Size = new System.Drawing.Size(def_OK_WIDTH, def_OK_HEIGHT);
            btn_ok.TabIndex = 1;
            btn_ok.Text = "OK";
            btn_ok.UseVisualStyleBackColor = true;
            btn_ok.Click += new System.EventHandler(this.btn_ok_Click);

            //btn_cancel
            btn_cancel.Location = new System.Drawing.Point(def_CANCEL_X, def_CANCEL_Y);
            btn_cancel.Name = "btn_cancel";
            btn_cancel.Size = new System.Drawing.Size(def_CANCEL_WIDTH, def_CANCEL_HEIGHT);
            btn_cancel.TabIndex = 1;
            btn_cancel.Text = "Cancel";
            btn_cancel.UseVisualStyleBackColor = true;
            btn_cancel.Click += new System.EventHandler(this.btn_cancel_Click);

            Controls.Add(cmb_font_size);
            Controls.Add(btn_back_color);
            Controls.Add(btn_text_color);
            Controls.Add(btn_default);
            Controls.Add(btn_ok);
            Controls.Add(btn_cancel);
            Controls.Add(sample_text);
        }

        private void font_size_change()
        {
            // f1.font_size_tbl is indexed by the same position as the nine size items, so the
            // table must line up with that list.
            font_size = f1.font_size_tbl[cmb_font_size.SelectedIndex];
            cmb_idx = cmb_font_size.SelectedIndex;
            // The old font is disposed only after the new one is assigned, so the preview never
            // holds a disposed font.
            Font old_font = sample_text.Font;
            sample_text.Font = new Font("ＭＳ ゴシック", font_size);
            old_font.Dispose();
        }

        private void cmb_font_size_selected_index_changed(Object sender, EventArgs e)
        {
            // Every change of the size, from the list or from the keyboard, updates the preview.
            font_size_change();
        }

        private void btn_default_Click(Object sender, EventArgs e)
        {
            sample_text.ForeColor = Color.Black;
            sample_text.BackColor = Color.White;
            // Restores the preview text only when the user has cleared it; other edited text
            // stays.
            if (sample_text.TextLength == 0)
            {
                sample_text.Text = "sample";
            }
            // Index 1 is the " 9pt" entry; if it is already selected no change event fires, so the
            // next call refreshes the preview anyway.
            cmb_font_size.SelectedIndex = 1;
            font_size_change();
        }

        private void btn_ok_Click(Object sender, EventArgs e)
        {
            // Hands over the preview box itself, so the caller reads its BackColor, ForeColor and
            // Font.
            value = sample_text;
            OK = true;
            this.Close(); //閉じる
        }
        private void btn_cancel_Click(object sender, EventArgs e)
        {
            //キャンセルボタンが押されたときの処理
            this.Close(); //閉じる
        }

        private void btn_back_color_Click(object sender, System.EventArgs e)
        {
            ColorDialog cd = new ColorDialog();
            // The picker starts from the main window's color, not from the preview's, so a second
            // pick starts again from the applied color.
            cd.Color = f1.richTextBox_rcv_asc.BackColor;
            cd.AllowFullOpen = true; //ユーザー定義カスタムカラーの定義を許可する
            cd.SolidColorOnly = false; //ソリッドカラー表示

            cd.CustomColors = new int[] { 51, 102, 153, 204, 0x3300, 0x3333, 0x3366, 0x3399, 0x33cc,
                                              0x6600, 0x6633, 0x6666, 0x6699, 0x66cc, 0x9900, 0x9933 };


            //ダイアログを表示する
            if (cd.ShowDialog() == DialogResult.OK)
            {
                // Only the preview changes here; nothing reaches the owner until OK.
                sample_text.BackColor = cd.Color;
            }
        }

        private void btn_text_color_Click(object sender, System.EventArgs e)
        {
            ColorDialog cd = new ColorDialog();
            cd.Color = f1.richTextBox_rcv_asc.ForeColor;
            cd.AllowFullOpen = true; //ユーザー定義カスタムカラーの定義を許可する
            cd.SolidColorOnly = false; //ソリッドカラー表示

            cd.CustomColors = new int[] { 51, 102, 153, 204, 0x3300, 0x3333, 0x3366, 0x3399, 0x33cc,
                                              0x6600, 0x6633, 0x6666, 0x6699, 0x66cc, 0x9900, 0x9933 };

            //ダイアログを表示する
            if (cd.ShowDialog() == DialogResult.OK)
            {
                // A canceled picker leaves the preview's text color as it was.
                sample_text.ForeColor = cd.Color;
            }
        }
    }
}
