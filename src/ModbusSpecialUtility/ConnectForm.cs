/*
 * Builds a dialog where the user picks a COM device from a list box beside a property grid, then
 * sets the controller address, protocol, baud rate and framing in four drop-down lists, each with
 * a placeholder at index 0. The constructor fills these lists and registers a GCHandle pointer to
 * the form with Module1. Showing the form loads the device list and then the last configuration.
 * Choosing a protocol rebuilds the framing list, and InitDevInfoClass walks a native device record
 * to fill a ComDevInfo.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ModbusSpecialUtility
{
    public unsafe partial class ConnectForm : Form
    {
        /// <summary>
        /// Raw form of a GCHandle to this form, created in the constructor and handed to Module1.
        /// </summary>
        private unsafe void* pConnectForm;
        private FlowLayoutPanel flowLayoutPanel1;
        private GroupBox groupBox1;
        private GroupBox groupBox2;
        private Panel panel1;
        private ListBox listBox1;
        private FlowLayoutPanel flowLayoutPanel2;
        private ComboBox comboBox1;
        private ComboBox comboBox2;
        private ComboBox comboBox3;
        private ComboBox comboBox4;
        private Button button1;
        private PropertyGrid propertyGrid1;
        private Container components;
        public Form parentForm;
        /// <summary>
        /// Thirty-two slots are allocated before InitializeComponent; the constructor fills none of
        /// them.
        /// </summary>
        public ComDevInfo[] comDevInfoArray;

        public ConnectForm()
        {
            comDevInfoArray = new ComDevInfo[32];
            this.InitializeComponent();
            int num;
            // GCHandle.Alloc gives a handle to the form whose IntPtr is converted to void* and
            // stored before it is passed to Module1.
            this.pConnectForm = GCHandle.ToIntPtr(GCHandle.Alloc(this)).ToPointer();
            Module1.ChangeHardwareConfigEvent_SetHandlerAddr(Module1.tk, this.pConnectForm);
            this.groupBox1.Text = "Select COM Port";
            this.groupBox2.Text = "Controller connection parameters via RS-485";
            this.button1.Text = "Connect";
            this.Text = "Connection type";
            // Because the placeholder sits at index 0, every later index equals the address it
            // shows.
            this.comboBox1.Items.Add("- Address of the controller -");
            num = 1;
            do
            {
                // Addresses run from 1 to 0xF7 (247) and are shown as two-digit hex plus
                // zero-padded decimal, so 26 becomes "0x1A - 026".
                this.comboBox1.Items.Add($"0x{num, 2:X2} - {num, 3:000}");
                num = num + 1;
            }
            while (num <= 0xf7);
            this.comboBox1.SelectedIndex = 0;
            this.comboBox2.Items.Add("- Controller communication protocol -");
            this.comboBox2.Items.Add("Modbus RTU");
            this.comboBox2.Items.Add("Modbus ASCII");
            this.comboBox2.SelectedIndex = 0;
            this.comboBox3.Items.Add("- Baud rate -");
            this.comboBox3.Items.Add("600");
            this.comboBox3.Items.Add("1200");
            this.comboBox3.Items.Add("2400");
            this.comboBox3.Items.Add("4800");
            this.comboBox3.Items.Add("9600");
            this.comboBox3.Items.Add("14400");
            this.comboBox3.Items.Add("19200");
            this.comboBox3.Items.Add("38400");
            this.comboBox3.Items.Add("57600");
            this.comboBox3.Items.Add("115200");
            this.comboBox3.Items.Add("128000");
            this.comboBox3.SelectedIndex = 0;
            this.comboBox4.Items.Clear();
            this.comboBox4.Items.Add("- Communication parameters -");
            this.comboBox4.Items.Add("< protocol type not selected >");
            this.comboBox4.SelectedIndex = 0;
        }

        /// <summary>
        /// When disposing, DisposeComponents runs inside try so base.Dispose(true) still runs if it
        /// throws; the finalizer path only calls the base.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.DisposeComponents();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }

        /// <summary>
        /// A null container means there is nothing to release.
        /// </summary>
        private void DisposeComponents()
        {
            if (this.components != null)
            {
                this.components.Dispose();
            }
        }

        /// <summary>
        /// Lays out the port group (list box docked left, property grid filling the rest), the four
        /// drop-downs top-down, and the Connect button, which starts disabled.
        /// </summary>
        private void InitializeComponent()
        {
            this.flowLayoutPanel1 = new FlowLayoutPanel();
            this.groupBox1 = new GroupBox();
            this.propertyGrid1 = new PropertyGrid();
            this.listBox1 = new ListBox();
            this.groupBox2 = new GroupBox();
            this.flowLayoutPanel2 = new FlowLayoutPanel();
            this.comboBox1 = new ComboBox();
            this.comboBox2 = new ComboBox();
            this.comboBox3 = new ComboBox();
            this.comboBox4 = new ComboBox();
            this.panel1 = new Panel();
            this.button1 = new Button();
            this.flowLayoutPanel1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this.panel1.SuspendLayout();
            base.SuspendLayout();
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.Controls.Add(this.groupBox1);
            this.flowLayoutPanel1.Controls.Add(this.groupBox2);
            this.flowLayoutPanel1.Controls.Add(this.panel1);
            this.flowLayoutPanel1.Dock = DockStyle.Fill;
            this.flowLayoutPanel1.FlowDirection = FlowDirection.TopDown;
            Point point1 = new Point(0, 0);
            this.flowLayoutPanel1.Location = point1;
            Padding padding1 = new Padding(4);
            this.flowLayoutPanel1.Margin = padding1;
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            Padding padding2 = new Padding(9);
            this.flowLayoutPanel1.Padding = padding2;
            Size size1 = new Size(0x25f, 0x359);
            this.flowLayoutPanel1.Size = size1;
            this.flowLayoutPanel1.TabIndex = 0;
            this.flowLayoutPanel1.WrapContents = false;
            this.groupBox1.Anchor =  AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
            this.groupBox1.Controls.Add(this.propertyGrid1);
            this.groupBox1.Controls.Add(this.listBox1);
            Point point2 = new Point(13, 13);
            this.groupBox1.Location = point2;
            Padding padding3 = new Padding(4);
            this.groupBox1.Margin = padding3;
            this.groupBox1.Name = "groupBox1";
            Padding padding4 = new Padding(9);
            this.groupBox1.Padding = padding4;
            Size size2 = new Size(0x245, 500);
            this.groupBox1.Size = size2;
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.propertyGrid1.Dock = DockStyle.Fill;
            this.propertyGrid1.HelpVisible = false;
            Point point3 = new Point(0x9c, 0x1f);
            this.propertyGrid1.Location = point3;
            Padding padding5 = new Padding(6);
            this.propertyGrid1.Margin = padding5;
            this.propertyGrid1.Name = "propertyGrid1";
            Size size3 = new Size(0x1a0, 0x1cc);
            this.propertyGrid1.Size = size3;
            this.propertyGrid1.TabIndex = 1;
            this.listBox1.Dock = DockStyle.Left;
            this.listBox1.FormattingEnabled = true;
            this.listBox1.HorizontalScrollbar = true;
            this.listBox1.IntegralHeight = false;
            this.listBox1.ItemHeight = 24;
            Point point4 = new Point(9, 0x1f);
            this.listBox1.Location = point4;
            Padding padding6 = new Padding(4);
            this.listBox1.Margin = padding6;
            this.listBox1.Name = "listBox1";
            Size size4 = new Size(0x93, 460);
            this.listBox1.Size = size4;
            this.listBox1.TabIndex = 0;
            this.listBox1.SelectedIndexChanged += new EventHandler(this.listBox1_SelectedIndexChanged);
            this.groupBox2.AutoSize = true;
            this.groupBox2.Controls.Add(this.flowLayoutPanel2);
            this.groupBox2.Dock = DockStyle.Top;
            Point point5 = new Point(13, 0x209);
            this.groupBox2.Location = point5;
            Padding padding7 = new Padding(4);
            this.groupBox2.Margin = padding7;
            this.groupBox2.Name = "groupBox2";
            Padding padding8 = new Padding(4);
            this.groupBox2.Padding = padding8;
            Size size5 = new Size(0x245, 0xd0);
            this.groupBox2.Size = size5;
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.flowLayoutPanel2.AutoSize = true;
            this.flowLayoutPanel2.Controls.Add(this.comboBox1);
            this.flowLayoutPanel2.Controls.Add(this.comboBox2);
            this.flowLayoutPanel2.Controls.Add(this.comboBox3);
            this.flowLayoutPanel2.Controls.Add(this.comboBox4);
            this.flowLayoutPanel2.Dock = DockStyle.Fill;
            this.flowLayoutPanel2.FlowDirection = FlowDirection.TopDown;
            Point point6 = new Point(4, 0x1a);
            this.flowLayoutPanel2.Location = point6;
            Padding padding9 = new Padding(4);
            this.flowLayoutPanel2.Margin = padding9;
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            Padding padding10 = new Padding(9);
            this.flowLayoutPanel2.Padding = padding10;
            Size size6 = new Size(0x23d, 0xb2);
            this.flowLayoutPanel2.Size = size6;
            this.flowLayoutPanel2.TabIndex = 0;
            this.comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBox1.FormattingEnabled = true;
            Point point7 = new Point(13, 13);
            this.comboBox1.Location = point7;
            Padding padding11 = new Padding(4);
            this.comboBox1.Margin = padding11;
            Size size7 = new Size(0x223, 0);
            this.comboBox1.MinimumSize = size7;
            this.comboBox1.Name = "comboBox1";
            Size size8 = new Size(0x223, 0x20);
            this.comboBox1.Size = size8;
            this.comboBox1.TabIndex = 2;
            this.comboBox2.Dock = DockStyle.Top;
            this.comboBox2.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBox2.FormattingEnabled = true;
            Point point8 = new Point(13, 0x35);
            this.comboBox2.Location = point8;
            Padding padding12 = new Padding(4);
            this.comboBox2.Margin = padding12;
            this.comboBox2.Name = "comboBox2";
            Size size9 = new Size(0x223, 0x20);
            this.comboBox2.Size = size9;
            this.comboBox2.TabIndex = 3;
            this.comboBox2.SelectedIndexChanged += new EventHandler(this.comboBox2_SelectedIndexChanged);
            this.comboBox3.Dock = DockStyle.Top;
            this.comboBox3.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBox3.FormattingEnabled = true;
            Point point9 = new Point(13, 0x5d);
            this.comboBox3.Location = point9;
            Padding padding13 = new Padding(4);
            this.comboBox3.Margin = padding13;
            this.comboBox3.Name = "comboBox3";
            Size size10 = new Size(0x223, 0x20);
            this.comboBox3.Size = size10;
            this.comboBox3.TabIndex = 4;
            this.comboBox4.Dock = DockStyle.Top;
            this.comboBox4.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBox4.FormattingEnabled = true;
            Point point10 = new Point(13, 0x85);
            this.comboBox4.Location = point10;
            Padding padding14 = new Padding(4);
            this.comboBox4.Margin = padding14;
            this.comboBox4.Name = "comboBox4";
            Size size11 = new Size(0x223, 0x20);
            this.comboBox4.Size = size11;
            this.comboBox4.TabIndex = 5;
            this.panel1.Controls.Add(this.button1);
            this.panel1.Dock = DockStyle.Top;
            Point point11 = new Point(13, 0x2e1);
            this.panel1.Location = point11;
            Padding padding15 = new Padding(4);
            this.panel1.Margin = padding15;
            this.panel1.Name = "panel1";
            Padding padding16 = new Padding(0xf2, 4, 15, 4);
            this.panel1.Padding = padding16;
            Size size12 = new Size(0x245, 0x4c);
            this.panel1.Size = size12;
            this.panel1.TabIndex = 2;
            this.button1.Dock = DockStyle.Right;
            this.button1.Enabled = false;
            Point point12 = new Point(0x191, 15);
            this.button1.Location = point12;
            Padding padding17 = new Padding(4);
            this.button1.Margin = padding17;
            this.button1.Name = "button1";
            Size size13 = new Size(0xa5, 0x2e);
            this.button1.Size = size13;
            this.button1.TabIndex = 0;
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            SizeF ef1 = new SizeF(11f, 24f);
            base.AutoScaleDimensions = ef1;
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            Size size14 = new Size(0x25f, 0x359);
            base.ClientSize = size14;
            base.Controls.Add(this.flowLayoutPanel1);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            Padding padding18 = new Padding(4);
            this.Margin = padding18;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConnectForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Shown += new EventHandler(this.ConnectForm_Shown);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.flowLayoutPanel2.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        /// <summary>
        /// Reads an entry count as an int at offset 12 of the record, then walks entries from
        /// offset 0x20 in steps of 0x4BC bytes. For each entry it passes a GUID 16 bytes before the
        /// entry, a uint at the entry and chars 0x2AC bytes into it. With a count of 2, entries sit
        /// at 0x20 and 0x4DC. A count of zero skips the loop, because the check comes before the
        /// do-while.
        /// </summary>
        public unsafe void InitDevInfoClass(ComDevInfo pClass, TCOMPort_Device* pDev)
        {
            byte* property;
            uint num = 0;
            if (num < (uint) *(int*) ((byte*) pDev + 12))
            {
                property = (byte*) pDev + 0x20;
                do
                {
                    pClass.InitProperty((_GUID*) (property - 16), (uint*) property, (char*) (property + 0x2ac));
                    num = num + 1;
                    property += 0x4bc;
                }
                while (num < (uint) *(int*) ((byte*) pDev + 12));
            }
        }

        /// <summary>
        /// UpdateDevList always runs before LoadLastConfig.
        /// </summary>
        private void ConnectForm_Shown(object sender, EventArgs e)
        {
            this.UpdateDevList();
            this.LoadLastConfig();
        }

        /// <summary>
        /// RTU (index 1) offers three 8-bit framings, ASCII (index 2) offers two 7-bit ones, and
        /// any other index falls back to the not-selected text. Every branch reselects the
        /// placeholder, so a framing must be picked again after the protocol changes.
        /// </summary>
        private void comboBox2_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.comboBox2.SelectedIndex == 1)
            {
                this.comboBox4.Items.Clear();
                this.comboBox4.Items.Add("- Communication parameters -");
                this.comboBox4.Items.Add("8-bit / EVEN / 1 STOP");
                this.comboBox4.Items.Add("8-bit / ODD / 1 STOP");
                this.comboBox4.Items.Add("8-bit / NONE / 2 STOP");
                this.comboBox4.SelectedIndex = 0;
            }
            else if (this.comboBox2.SelectedIndex == 2)
            {
                this.comboBox4.Items.Clear();
                this.comboBox4.Items.Add("- Communication parameters -");
                this.comboBox4.Items.Add("7-bit / EVEN / 1 STOP");
                this.comboBox4.Items.Add("7-bit / ODD / 1 STOP");
                this.comboBox4.SelectedIndex = 0;
            }
            else
            {
                this.comboBox4.Items.Clear();
                this.comboBox4.Items.Add("- Communication parameters -");
                this.comboBox4.Items.Add("< protocol type not selected >");
                this.comboBox4.SelectedIndex = 0;
            }
        }
    }
}
