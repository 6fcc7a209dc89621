/*
 * Drives the main window against a simulated device built from option text: --ir and --hr preload
 * input and holding registers as address=values, and --absent removes a register. Each test opens
 * the form through the device, reads named controls through Harness, and waits with Device.Assert
 * or Device.Pump. It checks traffic by counting matching lines with device.Lines, and disconnects
 * through the menu handler before the using blocks dispose form and device.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ModbusSpecialUtility.Tests
{
    public unsafe class RegisterTableTests
    {
        /// <summary>
        /// The four input registers from address 0 decide both the table list and each table's
        /// addresses. The second and third cases differ only in the fourth value, 4 instead of 5,
        /// and System then holds 5022 5024 instead of 5024 5026. The result of Device.Choose, which
        /// selects the named table, is compared with the expected addresses.
        /// </summary>
        [Theory]
        [InlineData("1001,2,1,5", "Input signals,Control signals,Status,Control,System,User program,Info,Log", "System", "5024 5026")]
        [InlineData("1001,2,1,4", "Input signals,Control signals,Status,Control,System,User program,Info,Log", "Status", "0 1 2 3 5021")]
        [InlineData("1001,2,1,4", "Input signals,Control signals,Status,Control,System,User program,Info,Log", "System", "5022 5024")]
        [InlineData("2001,1,1,0", "Combined,Info,Log", "Combined", "0 1 2 3 500A 500B")]
        [InlineData("6,1,1,0", "Combined,Info,Log", "Combined", "0 1 2 3")]
        public void ModelAndFirmwareGiveTheirTables(string identity, string list, string table, string addresses)
        {
            using (Device device = new Device("--ir 0=" + identity))
            using (MainForm form = device.Open())
            {
                Assert.Equal(list.Split(','), Harness.Get<ListBox>(form, "listBox1").Items.Cast<string>());
                Assert.Equal(addresses.Split(' '), Device.Choose(form, table));
                form.отключитьToolStripMenuItem_Click(null, EventArgs.Empty);
            }
        }

        [Theory]
        [InlineData(TypeRegEnum.BOOL, 1, 1, "True")]
        [InlineData(TypeRegEnum.INT_DEC, 1, 0xFFFF, "-1")]
        [InlineData(TypeRegEnum.INT_DEC, 2, 0xFFFF, "65535")]
        [InlineData(TypeRegEnum.UINT_DEC, 1, 0x5005, "20485")]
        [InlineData(TypeRegEnum.UINT_HEX, 1, 0x21, "21")]
        [InlineData(TypeRegEnum.FLOAT, 2, 0x3FC00000, "1.5")]
        public void ValueIsRenderedByItsDataType(TypeRegEnum type, ushort count, int value, string shown)
        {
            qItem_new item = new qItem_new { function = (int) TypeOperation.ReadHoldingRegisters, count = count, value = value, typeReg = (int) type };
            // RegEdit reads the item through its address, so the item stays on the stack and is
            // passed as a pointer. Swapping a comma for a point lets decimal output match under
            // cultures with a comma separator. With count 1, 0xFFFF reads as a signed 16-bit -1,
            // but with count 2 the same bits give 65535. 0x3FC00000 is the IEEE 754 single for
            // 1.5, and UINT_HEX shows 0x21 as 21 with no prefix.
            Assert.Equal(shown, new RegEdit(new IntPtr(&item), null).dValue.Replace(',', '.'));
        }

        [Fact]
        public void TableIsPolledWithItsValuesAndStopPollingStopsIt()
        {
            using (Device device = new Device("--ir 0=1001,2,1,5 --hr 0x5005=3"))
            using (MainForm form = device.Open())
            {
                Device.Choose(form, "Control");
                DataGridView grid = Harness.Get<DataGridView>(form, "dataGridView1");
                // At least two reads of 0x5005 with function 3 show the table is read repeatedly,
                // and the third cell of the first row shows the preloaded 3.
                Device.Assert(() => "3".Equals(grid.Rows[0].Cells[2].Value) && device.Lines("fc=3 addr=0x5005") >= 2, 4000);
                // Checking chbxCyclicPolling greys the value cells to Silver. After 300 ms for a
                // read already under way, the reply count must stay the same for 1.5 s.
                Harness.Get<CheckBox>(form, "chbxCyclicPolling").Checked = true;
                Assert.Equal(Color.Silver, grid.Rows[0].Cells[2].Style.BackColor);
                Device.Pump(300);
                int reads = device.Lines("rx fc=");
                Device.Pump(1500);
                Assert.Equal(reads, device.Lines("rx fc="));
                // Clearing chbxCyclicPolling2 must bring at least two more replies within 3 s.
                Harness.Get<CheckBox>(form, "chbxCyclicPolling2").Checked = false;
                Device.Assert(() => device.Lines("rx fc=") > reads + 1, 3000);
                form.отключитьToolStripMenuItem_Click(null, EventArgs.Empty);
            }
        }

        [Fact]
        public void ErrorIndicatorShowsTheDeviceErrorAndAClickClearsIt()
        {
            using (Device device = new Device("--ir 0=1001,2,1,5 --hr 0x5023=0x21"))
            using (MainForm form = device.Open())
            {
                // The 0x21 preloaded into holding register 0x5023 becomes the device error code
                // and shows the status-bar indicator.
                Device.Assert(() => form.toolStripStatusLabel4.Visible && form.errCodeGlobal == 0x21, 3000);
                // A fixed window size gives the status strip a known layout, and the cursor goes
                // to the indicator's centre before the hover handler runs. The hint must then lie
                // inside the form without covering the indicator.
                form.Bounds = new Rectangle(0, 0, 600, 460);
                Device.Pump(300);
                Rectangle indicator = Harness.Get<StatusStrip>(form, "statusStrip1").RectangleToScreen(form.toolStripStatusLabel4.Bounds);
                Cursor.Position = new Point(indicator.X + indicator.Width / 2, indicator.Y + indicator.Height / 2);
                Harness.Call(form, "toolStripStatusLabel4_MouseHover", null, EventArgs.Empty);
                Rectangle hint = Harness.Get<Control>(form.hintErr, "tooltip_window").Bounds;
                Assert.True(form.Bounds.Contains(hint) && !hint.IntersectsWith(indicator), hint + " over " + indicator);
                // A left click writes 0 to 0x5023 with function 6, reports it in the status text,
                // and the indicator then hides.
                Harness.Call(form, "toolStripStatusLabel4_MouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                Assert.Equal("5023h changed successfully", form.toolStripStatusLabel3.Text);
                Assert.Equal(1, device.Lines("rx fc=6 addr=0x5023 value=0"));
                Device.Assert(() => !form.toolStripStatusLabel4.Visible, 3000);
                form.отключитьToolStripMenuItem_Click(null, EventArgs.Empty);
            }
        }

        [Fact]
        public void AbsentRegisterShowsTheDeviceErrorInLogAndStatistics()
        {
            // Reading the removed register draws Modbus exception 0x02. It must show in a log row
            // naming 0x5005 and raise the illegal-data-address counter.
            using (Device device = new Device("--ir 0=1001,2,1,5 --absent hr:0x5005"))
            using (MainForm form = device.Open())
            {
                Device.Choose(form, "Control");
                DataGridView log = Harness.Get<DataGridView>(form, "dataGridView2");
                Device.Assert(() => log.Rows.Cast<DataGridViewRow>().Any(r => "The device responded with an error 0x02".Equals(r.Cells[1].Value) && ((string) r.Cells[0].Value).Contains("Reg.addr.=0x5005")), 4000);
                Assert.True(form.errStat.ILLEGAL_DATA_ADDRESS > 0);
                form.отключитьToolStripMenuItem_Click(null, EventArgs.Empty);
            }
        }
    }
}
