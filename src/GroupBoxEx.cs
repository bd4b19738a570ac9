/*
 * Draws a group box with a settable frame colour and its caption over the frame's upper edge; user
 * painting sends all drawing through OnPaint.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LanviVia {
  class GroupBoxEx : GroupBox{
    private Color _borderColor = Color.Black;

    public GroupBoxEx() { 
      SetStyle(ControlStyles.DoubleBuffer, true); 
      SetStyle(ControlStyles.UserPaint, true); 
    }
    public Color BorderColor {
       get { return _borderColor; }
       set { _borderColor = value; }
    }
    protected override void OnPaint(PaintEventArgs e) { 
      // 文字
      Size textSize = TextRenderer.MeasureText(Text, Font);
      // Draw border 
      Rectangle borderArea = ClientRectangle; 
      // Starting half a caption height down makes the top line cross the caption's middle; the
      // height shrinks by the same amount so the bottom edge stays put.
      borderArea.Y += textSize.Height / 2;
      borderArea.Height -= (textSize.Height / 2);
      // 四角
      ControlPaint.DrawBorder(e.Graphics, borderArea, _borderColor,ButtonBorderStyle.Solid);  
      // テキスト背景
      Rectangle textRect = ClientRectangle;
      textRect.X += 6;
      textRect.Width = textSize.Width;
      textRect.Height = textSize.Height;
      // This fill erases the frame line under the caption, so it must come after the border and
      // before the text.
      using (SolidBrush back_brush = new SolidBrush(this.BackColor)) {
        e.Graphics.FillRectangle(back_brush, textRect);
      }
      // テキスト 
      using (SolidBrush text_brush = new SolidBrush(ForeColor)) {
        e.Graphics.DrawString(Text, Font, text_brush, textRect);
      }
    } 
  } 
} 
