/*
 * Shows the status of a send operation through labels and a progress bar, exposed as public fields
 * for outside code to set, while the cancel button hands control back to the Form1 instance passed
 * to the constructor.
 */
using System;
using System.Windows.Forms;

namespace LanviVia
{
    public class Write_status : Form
    {
        public Button btn_Cancel;
        public Label label_status;
        public Label label_rpt_cnt;
        public Label label_interval;
        public ProgressBar progressBar_interval;
        public  Label label_exe;
        Form1 f1;

        public bool Stop { get; set; }

        public Write_status(Form1 f)
        {
            // Kept so that the cancel click can call command_write_fin on that form.
            f1 = f;
            this.InitializeComponent();
            this.Stop = false;
        }

        private void InitializeComponent()
        {
            this.btn_Cancel = new Button();
            this.label_status = new Label();
            this.label_rpt_cnt = new Label();
            this.label_interval = new Label();
            this.progressBar_interval = new ProgressBar();
            this.label_exe = new Label();
            this.SuspendLayout();

            this.btn_Cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btn_Cancel.Font = new System.Drawing.Font("Yu Gothic UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.btn_Cancel.Location = new System.Drawing.Point(74, 122);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(91, 23);
            this.btn_Cancel.TabIndex = 40;
            this.btn_Cancel.Text = "送信処理中断";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);

            this.label_status.AutoSize = true;
            this.label_status.Font = new System.Drawing.Font("Yu Gothic UI", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label_status.Location = new System.Drawing.Point(12, 20);
            this.label_status.Name = "label_status";
            this.label_status.Size = new System.Drawing.Size(69, 25);
            this.label_status.TabIndex = 50;
            this.label_status.Text = "送信中";
            this.label_status.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            this.label_rpt_cnt.Font = new System.Drawing.Font("Yu Gothic UI", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label_rpt_cnt.Location = new System.Drawing.Point(87, 45);
            this.label_rpt_cnt.Name = "label_rpt_cnt";
            this.label_rpt_cnt.Size = new System.Drawing.Size(139, 25);
            this.label_rpt_cnt.TabIndex = 51;
            this.label_rpt_cnt.Text = "rpt_cnt";
            this.label_rpt_cnt.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            this.label_interval.Font = new System.Drawing.Font("Yu Gothic UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label_interval.Location = new System.Drawing.Point(12, 104);
            this.label_interval.Name = "label_interval";
            this.label_interval.Size = new System.Drawing.Size(209, 15);
            this.label_interval.TabIndex = 51;
            this.label_interval.Text = "interval";
            this.label_interval.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            this.progressBar_interval.BackColor = System.Drawing.Color.Gray;
            this.progressBar_interval.Location = new System.Drawing.Point(12, 91);
            this.progressBar_interval.MarqueeAnimationSpeed = 0;
            this.progressBar_interval.Name = "progressBar_interval";
            this.progressBar_interval.Size = new System.Drawing.Size(209, 10);
            this.progressBar_interval.TabIndex = 52;

            this.label_exe.AutoSize = true;
            this.label_exe.Font = new System.Drawing.Font("Yu Gothic UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label_exe.Location = new System.Drawing.Point(17, 73);
            this.label_exe.Name = "label_exe";
            this.label_exe.Size = new System.Drawing.Size(43, 15);
            this.label_exe.TabIndex = 51;
            this.label_exe.Text = "実行中";
            this.label_exe.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            this.ClientSize = new System.Drawing.Size(238, 154);
            this.ControlBox = false;
            this.Controls.Add(this.progressBar_interval);
            this.Controls.Add(this.label_exe);
            this.Controls.Add(this.label_interval);
            this.Controls.Add(this.label_rpt_cnt);
            this.Controls.Add(this.label_status);
            this.Controls.Add(this.btn_Cancel);
            this.Font = new System.Drawing.Font("Yu Gothic UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.Name = "Write_status";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Write Status";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        public void btn_cancel_ena(bool ena)
        {
            this.btn_Cancel.Enabled = ena;
        }

        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            f1.command_write_fin();
        }
    }
}
