/*
 * Drives MainForm through its connect dialog against the device process that Device starts, then
 * checks status labels, colours, menu items and the saved settings. Each test holds its Device and
 * MainForm in using blocks, so the process is killed and its port file removed even when an
 * assertion fails. The last test needs no device: it calls the dialog's button1_Click by
 * reflection to see its refusals in turn.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ModbusSpecialUtility.Tests
{
    public unsafe class ConnectionTests
    {
        [Theory]
        [InlineData("", 1, 1)]
        [InlineData("--ascii", 2, 1)]
        public void ConnectIdentifyDisconnectAndConnectAgain(string mode, int protocol, int framing)
        {
            using (Device device = new Device("--ir 0=1001,2,1,5 " + mode))
            using (MainForm form = StartTests.NewMainForm())
            {
                form.Show();
                // Two rounds on one port only pass if disconnecting restores the state that the
                // first connect started from.
                for (int round = 0; round < 2; round++)
                {
                    Device.Connect(form, device.Port, 1, protocol, framing);
                    // The model text appears only after the form has read the device, so this
                    // pumps messages and polls for up to 5000 ms instead of asserting at once.
                    Device.Assert(() => form.toolStripStatusLabel2.Text == "RS Stock No: 434544 hw.ver. 2 fw.ver.1.5", 5000);
                    Assert.Equal(device.Port + " connected to ", form.toolStripStatusLabel1.Text);
                    Assert.Equal(Color.LimeGreen, form.toolStripStatusLabel1.BackColor);
                    Assert.True(Harness.Get<ToolStripMenuItem>(form, "SaveParametersToolStripMenuItem").Enabled);
                    Assert.False(form.подключитьToolStripMenuItem.Enabled);
                    form.отключитьToolStripMenuItem_Click(null, EventArgs.Empty);
                    Assert.Equal("COM-port not connected", form.toolStripStatusLabel1.Text);
                    Assert.True(form.подключитьToolStripMenuItem.Enabled);
                }
                // Device's constructor pointed ConnectForm.ConfigPath at a per-process temp file,
                // so this reads back what the dialog saved, one item per line: port, address,
                // protocol index, a fixed 7 after "19200" was picked, and framing index.
                Assert.Equal(new[] { device.Port, "1", protocol.ToString(), "7", framing.ToString() }, System.IO.File.ReadAllLines(ConnectForm.ConfigPath));
            }
        }

        [Fact]
        public void UnknownModelIsConnectedInYellow()
        {
            using (Device device = new Device("--ir 0=1234,2,1,5"))
            using (MainForm form = StartTests.NewMainForm())
            {
                form.Show();
                Device.Connect(form, device.Port, 1, 1, 1);
                Device.Assert(() => form.toolStripStatusLabel1.BackColor == Color.Yellow, 5000);
                Assert.Equal(device.Port + " connected", form.toolStripStatusLabel1.Text);
                Assert.False(Harness.Get<ToolStripMenuItem>(form, "SaveParametersToolStripMenuItem").Enabled);
                // Device.Dispose disconnects only the form stored by Device.Open, so a form made
                // here has to be disconnected by the test itself.
                form.отключитьToolStripMenuItem_Click(null, EventArgs.Empty);
            }
        }

        [Fact]
        public void WrongAddressGetsNoIdentityAndCountsNoResponse()
        {
            using (Device device = new Device("--ir 0=1001,2,1,5"))
            using (MainForm form = StartTests.NewMainForm())
            {
                form.Show();
                Device.Connect(form, device.Port, 2, 1, 1);
                // Address 2 gets no replies: at least two NO_RESPONSE counts, an empty model
                // label, and a navigation list that keeps only "Info" and "Log". Device.Open waits
                // for this list to grow past two entries.
                Device.Assert(() => form.errStat.NO_RESPONSE >= 2, 5000);
                Assert.Equal("", form.toolStripStatusLabel2.Text);
                Assert.Equal(new[] { "Info", "Log" }, Harness.Get<ListBox>(form, "listBox1").Items.Cast<string>());
                form.отключитьToolStripMenuItem_Click(null, EventArgs.Empty);
            }
        }

        [Fact]
        public void DialogRefusesPlaceholdersAndAPortThatWillNotOpen()
        {
            using (MainForm form = StartTests.NewMainForm())
            using (ConnectForm dialog = new ConnectForm { parentForm = form })
            {
                Harness.Call(dialog, "UpdateDevList");
                ListBox ports = Harness.Get<ListBox>(dialog, "listBox1");
                // A path that cannot exist goes into comDevInfoArray slot 0 and list row 0
                // together, so the selected row and its entry match.
                dialog.comDevInfoArray[0] = new ComDevInfo { PortName = "/nonexistent/ttyUSB" };
                ports.Items.Insert(0, "/nonexistent/ttyUSB");
                ports.SelectedIndex = 0;
                // The combo boxes are untouched, so the first refusal names the controller
                // address. Choosing address, protocol and baud then leaves framing as the only
                // unset field, and once it is set the check reaches the port itself.
                string[] said = Device.WithMessageBoxes(() => Harness.Call(dialog, "button1_Click", null, EventArgs.Empty));
                Assert.Contains("address of the controller", said[0]);
                Harness.Get<ComboBox>(dialog, "comboBox1").SelectedIndex = 1;
                Harness.Get<ComboBox>(dialog, "comboBox2").SelectedIndex = 1;
                Harness.Get<ComboBox>(dialog, "comboBox3").SelectedIndex = 5;
                said = Device.WithMessageBoxes(() => Harness.Call(dialog, "button1_Click", null, EventArgs.Empty));
                Assert.Contains("communication parameters", said[0]);
                Harness.Get<ComboBox>(dialog, "comboBox4").SelectedIndex = 1;
                said = Device.WithMessageBoxes(() => Harness.Call(dialog, "button1_Click", null, EventArgs.Empty));
                Assert.Contains("cannot be opened", said[0]);
                // DialogResult stays None, so the dialog stays open, and hScheduler stays null, so
                // no polling started.
                Assert.Equal(DialogResult.None, dialog.DialogResult);
                Assert.True(form.hScheduler == null);
            }
        }
    }
}
