/*
 * xUnit tests drive Form1 and its setting dialogs through their controls, as a user would. They
 * check the start-up layout, the GroupBoxEx frames, and that each dialog's values reach the form's
 * fields. The color, repeat and log tests each click a form button, and the lambda passed just
 * before acts on the dialog that opens. Each test stores its window in f1, which Dispose closes
 * afterwards.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace LanviVia.Tests
{
    /// <summary>
    /// xUnit calls Dispose after each test, so a window left open by one test does not carry into
    /// the next.
    /// </summary>
    public class MainWindowTests : IDisposable
    {
        Form1 f1;

        public void Dispose()
        {
            // Some tests never set f1, and closing a window that a test already closed is skipped.
            if (f1 != null && !f1.IsDisposed) {
                f1.Close();
            }
        }

        /// <summary>
        /// Joins the Text of every descendant control depth first, with '|' between items, so a
        /// test can search one string for any caption.
        /// </summary>
        static string texts(Control parent)
        {
            return string.Join("|", parent.Controls.Cast<Control>().Select(c => c.Text + "|" + texts(c)));
        }

        [Fact]
        public void program_start_opens_main_window_with_its_controls()
        {
            // Stays null unless the Tick handler finds a visible Form1, so the NotNull assertion
            // fails when no main window appeared.
            string seen = null;
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += (s, e) => {
                foreach (Form f in Application.OpenForms) {
                    Form1 main = f as Form1;
                    if (main != null && main.Visible) {
                        // The timer is disposed before closing the window, so it does not fire
                        // again.
                        timer.Dispose();
                        seen = texts(main) + "|" + main.richTextBox_rcv_asc.ReadOnly + "|" + main.richTextBox_rcv_asc.Font.Size;
                        main.Close();
                        return;
                    }
                }
            };
            timer.Start();
            typeof(Form1).Assembly.EntryPoint.Invoke(null, null);
            Assert.NotNull(seen);
            // "True|9" is the pane's ReadOnly flag followed by its font size; 9 comes from the
            // font combo's initial index 1.
            foreach (string text in new[] { " 9pt", "接続", "9600", "送信", "色の設定", "繰り返し設定", "受信Log設定", "True|9" }) {
                Assert.Contains(text, seen);
            }
        }

        [Fact]
        public void groups_are_framed_by_group_box_ex_with_border_colour()
        {
            f1 = Ui.show();
            GroupBoxEx[] groups = f1.Controls.OfType<GroupBoxEx>().ToArray();
            // The three groups appear in the order they were added (port, command, setting), which
            // is what the index checks below rely on.
            Assert.Equal(3, groups.Length);
            Assert.All(groups, g => Assert.NotEqual(Color.Black, g.BorderColor));
            Assert.Contains(Ui.get<Button>(f1, "btn_connect"), groups[0].Controls.Cast<Control>());
            Assert.Contains(Ui.get<Button>(f1, "btn_send"), groups[1].Controls.Cast<Control>());
            Assert.Contains(f1.cmb_font_size, groups[2].Controls.Cast<Control>());
        }

        [Fact]
        public void group_frame_follows_the_box_when_only_part_is_repainted()
        {
            using (GroupBoxEx group = new GroupBoxEx())
            using (Bitmap bitmap = new Bitmap(100, 60))
            using (Graphics graphics = Graphics.FromImage(bitmap)) {
                group.Size = bitmap.Size;
                group.BorderColor = Color.Red;
                typeof(Control).GetMethod("OnPaint", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(group, new object[] { new PaintEventArgs(graphics, new Rectangle(40, 20, 20, 30)) });
                // A pixel on the left edge, outside the clip, is still red, so the frame is placed
                // by the box's bounds rather than the repainted area. A pixel inside the box stays
                // uncolored.
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(0, 40).ToArgb());
                Assert.NotEqual(Color.Red.ToArgb(), bitmap.GetPixel(40, 40).ToArgb());
            }
        }

        [Fact]
        public void colour_dialog_ok_reaches_pane_and_size_box_and_cancel_does_not()
        {
            f1 = Ui.show();
            RichTextBox pane = f1.richTextBox_rcv_asc;
            // Index 4 maps to 12 pt in font_size_tbl.
            f1.cmb_font_size.SelectedIndex = 4;
            Assert.Equal(12f, pane.Font.Size);
            Button btn_color = Ui.get<Button>(f1, "btn_color");

            Ui.on_dialog(d => {
                Ui.get<TextBox>(d, "sample_text").BackColor = Color.Navy;
                Ui.get<Button>(d, "btn_cancel").PerformClick();
            });
            btn_color.PerformClick();
            // After Cancel, neither the color nor the size index reaches the form.
            Assert.Equal(Color.White, pane.BackColor);
            Assert.Equal(4, f1.cmb_font_size.SelectedIndex);

            float default_size = 0;
            Ui.on_dialog(d => {
                Ui.get<Button>(d, "btn_default").PerformClick();
                default_size = Ui.get<TextBox>(d, "sample_text").Font.Size;
                // as the arrow keys change it, with the list closed
                Ui.get<ComboBox>(d, "cmb_font_size").SelectedIndex = 6;
                Ui.get<TextBox>(d, "sample_text").BackColor = Color.Navy;
                Ui.get<TextBox>(d, "sample_text").ForeColor = Color.Yellow;
                Ui.get<Button>(d, "btn_ok").PerformClick();
            });
            btn_color.PerformClick();
            // The default button gives 9 pt, the same size as the form's initial index 1.
            Assert.Equal(9f, default_size);
            Assert.Equal(Color.Navy, pane.BackColor);
            Assert.Equal(Color.Yellow, pane.ForeColor);
            // Index 6 gives 16 pt in the pane, and the form's own combo is moved to the same
            // index.
            Assert.Equal(16f, pane.Font.Size);
            Assert.Equal(6, f1.cmb_font_size.SelectedIndex);
        }

        [Fact]
        public void repeat_dialog_ok_reaches_repeat_fields_after_digit_cleanup()
        {
            f1 = Ui.show();
            string count_after_letter = null, count_after_overflow = null, interval_after_zero = null;
            Ui.on_dialog(d => {
                TextBox count = Ui.get<TextBox>(d, "text_count");
                count.Text = "12a";
                Ui.key_up(count);
                count_after_letter = count.Text;
                count.Text = "99999999999";
                Ui.key_up(count);
                count_after_overflow = count.Text;
                count.Text = "5";
                TextBox interval = Ui.get<TextBox>(d, "text_interval");
                interval.Text = "07";
                Ui.key_up(interval);
                interval_after_zero = interval.Text;
                Ui.get<CheckBox>(d, "cb_condition_ena").Checked = true;
                Ui.get<TextBox>(d, "text_condition").Text = "OK>";
                Ui.get<Button>(d, "btn_ok").PerformClick();
            });
            Button btn_repeat = Ui.get<Button>(f1, "btn_repeat");
            btn_repeat.PerformClick();
            // Both a letter and a value too large for the field turn the count into "0", and a
            // leading zero is dropped from "07".
            Assert.Equal("0", count_after_letter);
            Assert.Equal("0", count_after_overflow);
            Assert.Equal("7", interval_after_zero);
            Assert.Equal(5, f1.repeat_count);
            Assert.Equal(7, f1.repeat_interval_sec);
            Assert.True(f1.repeat_condition_ena);
            Assert.Equal("OK>", f1.repeat_condition_str);

            // pasted with the mouse: no KeyUp before OK
            Ui.on_dialog(d => {
                Ui.get<TextBox>(d, "text_count").Text = "3x";
                Ui.get<Button>(d, "btn_ok").PerformClick();
            });
            btn_repeat.PerformClick();
            // Without a KeyUp, "3x" still ends up as 0 after OK. The interval stays 7 because this
            // OK did not change it.
            Assert.Equal(0, f1.repeat_count);
            Assert.Equal(7, f1.repeat_interval_sec);
        }

        [Fact]
        public void log_dialog_limit_never_goes_below_1_mb_and_reaches_form_in_bytes()
        {
            f1 = Ui.show();
            string limit_after_zero = null, limit_after_overflow = null;
            Ui.on_dialog(d => {
                TextBox limit = Ui.get<TextBox>(d, "text_file_max");
                limit.Text = "0";
                Ui.key_up(limit);
                limit_after_zero = limit.Text;
                limit.Text = "99999999999";
                Ui.key_up(limit);
                limit_after_overflow = limit.Text;
                limit.Text = "4096";
                Ui.key_up(limit);
                // The dialog is closed with btn_close rather than OK, and the limit still reaches
                // the form.
                Ui.get<Button>(d, "btn_close").PerformClick();
            });
            Ui.get<Button>(f1, "btn_log").PerformClick();
            Assert.Equal("1", limit_after_zero);
            Assert.Equal("1", limit_after_overflow);
            // The 4096 MB limit reaches the form as 4,294,967,296 bytes.
            Assert.Equal(4096L * 1024 * 1024, f1.file_size_max);
        }
    }
}
