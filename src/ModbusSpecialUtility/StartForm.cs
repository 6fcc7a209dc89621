/*
 * Shows a borderless 640x360 splash, centered on screen, that closes itself on the first timer
 * tick. The timer starts on Load with 0x9C4 ms (2500). The first time the mouse enters the form or
 * a panel, the interval grows by 0x1388 to 7500. Later entries leave it unchanged, since it is no
 * longer below 5000.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace ModbusSpecialUtility
{
    public class StartForm : Form
    {
        private Timer timer1;
        private Panel panelRU;
        private Button buttonRU;
        private Panel panelEN;
        private Button buttonEN;
        private IContainer components;

        /// <summary>
        /// Both branded panels start hidden and undocked.
        /// </summary>
        public StartForm()
        {
            this.InitializeComponent();
            this.panelRU.Visible = false;
            this.panelRU.Dock = DockStyle.None;
            this.panelEN.Visible = false;
            this.panelEN.Dock = DockStyle.None;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(StartForm));
            this.timer1 = new Timer(this.components);
            this.panelRU = new Panel();
            this.buttonRU = new Button();
            this.panelEN = new Panel();
            this.buttonEN = new Button();
            this.panelRU.SuspendLayout();
            this.panelEN.SuspendLayout();
            base.SuspendLayout();
            this.timer1.Interval = 0x9c4;
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            this.panelRU.BackgroundImage = (Image) resources.GetObject("panelRU.BackgroundImage");
            this.panelRU.BackgroundImageLayout = ImageLayout.Stretch;
            this.panelRU.Controls.Add(this.buttonRU);
            Point point1 = new Point(0, 0xb8);
            this.panelRU.Location = point1;
            this.panelRU.Name = "panelRU";
            Size size2 = new Size(640, 0xb0);
            this.panelRU.Size = size2;
            this.panelRU.TabIndex = 0;
            this.panelRU.Visible = false;
            this.panelRU.MouseEnter += new EventHandler(this.Form_MouseEnter);
            Color color1 = Color.FromArgb(0x72, 5, 3);
            this.buttonRU.BackColor = color1;
            this.buttonRU.Cursor = Cursors.Hand;
            Color color2 = Color.FromArgb(0x72, 5, 3);
            this.buttonRU.FlatAppearance.BorderColor = color2;
            this.buttonRU.FlatAppearance.BorderSize = 0;
            Color color3 = Color.FromArgb(0x72, 5, 3);
            this.buttonRU.FlatAppearance.MouseDownBackColor = color3;
            Color color4 = Color.FromArgb(140, 5, 3);
            this.buttonRU.FlatAppearance.MouseOverBackColor = color4;
            this.buttonRU.FlatStyle = FlatStyle.Flat;
            this.buttonRU.Font = new Font("Verdana", 8f, FontStyle.Bold, GraphicsUnit.Point, 0xcc);
            this.buttonRU.ForeColor = SystemColors.HighlightText;
            Point point2 = new Point(0x54, 0x113);
            this.buttonRU.Location = point2;
            this.buttonRU.Name = "buttonRU";
            Size size3 = new Size(110, 30);
            this.buttonRU.Size = size3;
            this.buttonRU.TabIndex = 1;
            this.buttonRU.Text = "наш сайт  >";
            this.buttonRU.UseVisualStyleBackColor = false;
            this.buttonRU.Click += new EventHandler(this.buttonRU_Click);
            this.panelEN.BackgroundImage = (Image) resources.GetObject("panelEN.BackgroundImage");
            this.panelEN.BackgroundImageLayout = ImageLayout.Stretch;
            this.panelEN.Controls.Add(this.buttonEN);
            Point point3 = new Point(0, 0);
            this.panelEN.Location = point3;
            this.panelEN.Name = "panelEN";
            Size size4 = new Size(640, 0xb2);
            this.panelEN.Size = size4;
            this.panelEN.TabIndex = 2;
            this.panelEN.Visible = false;
            this.panelEN.MouseEnter += new EventHandler(this.Form_MouseEnter);
            Color color5 = Color.FromArgb(40, 0x39, 0x63);
            this.buttonEN.BackColor = color5;
            this.buttonEN.Cursor = Cursors.Hand;
            Color color6 = Color.FromArgb(40, 0x39, 0x63);
            this.buttonEN.FlatAppearance.BorderColor = color6;
            this.buttonEN.FlatAppearance.BorderSize = 0;
            Color color7 = Color.FromArgb(40, 0x39, 0x63);
            this.buttonEN.FlatAppearance.MouseDownBackColor = color7;
            Color color8 = Color.FromArgb(60, 0x4c, 0x7d);
            this.buttonEN.FlatAppearance.MouseOverBackColor = color8;
            this.buttonEN.FlatStyle = FlatStyle.Flat;
            this.buttonEN.Font = new Font("Verdana", 8f, FontStyle.Bold, GraphicsUnit.Point, 0xcc);
            this.buttonEN.ForeColor = SystemColors.HighlightText;
            Point point4 = new Point(0x55, 260);
            this.buttonEN.Location = point4;
            this.buttonEN.Name = "buttonEN";
            Size size5 = new Size(110, 30);
            this.buttonEN.Size = size5;
            this.buttonEN.TabIndex = 1;
            this.buttonEN.Text = "our website  >";
            this.buttonEN.UseVisualStyleBackColor = false;
            this.buttonEN.Click += new EventHandler(this.buttonEN_Click);
            SizeF ef1 = new SizeF(96f, 96f);
            base.AutoScaleDimensions = ef1;
            this.AutoScaleMode = AutoScaleMode.Dpi;
            Size size6 = new Size(640, 360);
            base.ClientSize = size6;
            this.ControlBox = false;
            base.Controls.Add(this.panelRU);
            base.Controls.Add(this.panelEN);
            this.Cursor = Cursors.Default;
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "StartForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "StartForm";
            this.Load += new EventHandler(this.StartForm_Load);
            this.MouseEnter += new EventHandler(this.Form_MouseEnter);
            this.panelRU.ResumeLayout(false);
            this.panelEN.ResumeLayout(false);
            base.ResumeLayout(false);
        }

        private void StartForm_Load(object sender, EventArgs e)
        {
            this.timer1.Enabled = true;
        }

        /// <summary>
        /// Disabling the timer before closing keeps it to a single tick.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            this.timer1.Enabled = false;
            this.Close();
        }

        private void Form_MouseEnter(object sender, EventArgs e)
        {
            if (this.timer1.Interval < 0x1388)
            {
                this.timer1.Interval = this.timer1.Interval + 0x1388;
            }
        }


        /// <summary>
        /// Opens the vendor site through the shell.
        /// </summary>
        private void buttonEN_Click(object sender, EventArgs e)
        {
            Process.Start("www.vendor-intl.example");
        }

        private void buttonRU_Click(object sender, EventArgs e)
        {
            Process.Start("www.vendor-ru.example");
        }
    }
}
