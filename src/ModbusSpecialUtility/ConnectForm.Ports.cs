using System;
using System.IO;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ModbusSpecialUtility
{
    public unsafe partial class ConnectForm
    {
        /// <summary>The file that keeps the last good connection choice.</summary>
        public static string ConfigPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ModbusSpecialUtility", "connect.cfg");

        /// <summary>
        /// Lists the serial ports, each through a TCOMPort_Device record turned into a ComDevInfo.
        /// </summary>
        public void UpdateDevList()
        {
            string selected = this.listBox1.SelectedItem as string;
            string[] names = SerialPort.GetPortNames();
            Array.Sort(names);
            this.listBox1.Items.Clear();
            this.propertyGrid1.SelectedObject = null;
            this.button1.Enabled = false;
            for (int i = 0; i < names.Length && i < this.comDevInfoArray.Length; i++)
            {
                TCOMPort_Device* pDev = (TCOMPort_Device*) Marshal.AllocHGlobal(sizeof(TCOMPort_Device));
                *pDev = new TCOMPort_Device();
                SetDevProperty(pDev, 0, ComDevInfo.FriendlyNameId, names[i]);
                SetDevProperty(pDev, 1, ComDevInfo.DeviceDescId, "Serial port");
                this.comDevInfoArray[i] = new ComDevInfo();
                this.InitDevInfoClass(this.comDevInfoArray[i], pDev);
                Marshal.FreeHGlobal((IntPtr) pDev);
                this.listBox1.Items.Add(names[i]);
            }
            this.listBox1.SelectedItem = selected;
        }

        private static void SetDevProperty(TCOMPort_Device* pDev, int k, uint id, string value)
        {
            byte* property = (byte*) pDev + 0x20 + k * 0x4bc;
            *(Guid*) (property - 16) = ComDevInfo.FriendlyNameKey;
            *(uint*) property = id;
            char* text = (char*) (property + 0x2ac);
            for (int i = 0; i < value.Length && i < 255; i++)
            {
                text[i] = value[i];
            }
            text[Math.Min(value.Length, 255)] = '\0';
            pDev->propertyCount = k + 1;
        }

        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            int index = this.listBox1.SelectedIndex;
            this.propertyGrid1.SelectedObject = index >= 0 ? this.comDevInfoArray[index] : null;
            this.button1.Enabled = index >= 0;
        }

        /// <summary>
        /// Opens the chosen port with the chosen parameters and hands it to the main form; a
        /// drop-down still on its placeholder, or a port that will not open, keeps the dialog open.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            ComboBox[] boxes = { this.comboBox1, this.comboBox2, this.comboBox3, this.comboBox4 };
            foreach (ComboBox box in boxes)
            {
                if (box.SelectedIndex <= 0)
                {
                    MessageBox.Show("Choose the " + ((string) box.Items[0]).Trim('-', ' ').ToLower(), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }
            bool ascii = this.comboBox2.SelectedIndex == 2;
            Parity[] parities = { Parity.Even, Parity.Odd, Parity.None };
            int framing = this.comboBox4.SelectedIndex - 1;
            string portName = this.comDevInfoArray[this.listBox1.SelectedIndex].PortName;
            MainForm main = (MainForm) this.parentForm;
            try
            {
                main.hScheduler = Module1.OpenComPort(portName, int.Parse(this.comboBox3.Text), parities[framing], ascii ? 7 : 8, framing == 2 ? StopBits.Two : StopBits.One, ascii, main.disconnectComPort);
            }
            catch (Exception ex)
            {
                MessageBox.Show("The port " + portName + " cannot be opened: " + ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            main.NodeID = (byte) this.comboBox1.SelectedIndex;
            main.comPortStr = portName;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
                File.WriteAllLines(ConfigPath, new[] { portName, this.comboBox1.SelectedIndex.ToString(), this.comboBox2.SelectedIndex.ToString(), this.comboBox3.SelectedIndex.ToString(), this.comboBox4.SelectedIndex.ToString() });
            }
            catch (IOException)
            {
            }
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Restores the last good choice, if one was stored.
        /// </summary>
        private void LoadLastConfig()
        {
            if (!File.Exists(ConfigPath))
            {
                return;
            }
            string[] lines = File.ReadAllLines(ConfigPath);
            if (lines.Length < 5)
            {
                return;
            }
            this.listBox1.SelectedItem = lines[0];
            ComboBox[] boxes = { this.comboBox1, this.comboBox2, this.comboBox3, this.comboBox4 };
            for (int i = 0; i < boxes.Length; i++)
            {
                int index;
                if (int.TryParse(lines[i + 1], out index) && index < boxes[i].Items.Count)
                {
                    boxes[i].SelectedIndex = index;
                }
            }
        }
    }
}
