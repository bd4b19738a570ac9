/*
 * An empty user control: it only creates a component container and uses font-based scaling, and
 * Dispose frees that container before the base Dispose runs.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LanviVia
{
    public class UserControl1 : UserControl
    {
        private System.ComponentModel.IContainer components;
        public UserControl1() {
            InitializeComponent();
        }
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
         private void InitializeComponent() {
            components = new System.ComponentModel.Container();
            AutoScaleMode = AutoScaleMode.Font;
        }
    }
}
