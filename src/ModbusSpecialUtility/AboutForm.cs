/*
 * Shows the program's name and version, with a button that closes the dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ModbusSpecialUtility
{
    public class AboutForm : Form
    {
        private Label label1;
        private Button button1;

        public AboutForm()
        {
            this.InitializeComponent();
            this.label1.Text = "Modbus Special Utility\r\nVersion " + typeof(AboutForm).Assembly.GetName().Version;
            this.button1.Text = "OK";
            this.Text = "About";
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.button1 = new Button();
            base.SuspendLayout();
            Point point1 = new Point(12, 12);
            this.label1.Location = point1;
            this.label1.Name = "label1";
            Size size1 = new Size(300, 60);
            this.label1.Size = size1;
            this.label1.TabIndex = 0;
            this.label1.TextAlign = ContentAlignment.MiddleCenter;
            this.button1.DialogResult = DialogResult.OK;
            Point point2 = new Point(118, 84);
            this.button1.Location = point2;
            this.button1.Name = "button1";
            Size size2 = new Size(90, 28);
            this.button1.Size = size2;
            this.button1.TabIndex = 1;
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            base.AcceptButton = this.button1;
            Size size3 = new Size(324, 124);
            base.ClientSize = size3;
            base.Controls.Add(this.label1);
            base.Controls.Add(this.button1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            base.ResumeLayout(false);
        }

        private void button1_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
