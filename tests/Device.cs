using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace ModbusSpecialUtility.Tests
{
    /// <summary>Runs the device stand-in of stubs/ on a port of its own for one test.</summary>
    internal sealed class Device : IDisposable
    {
        private static int next;
        public readonly string Port = "/dev/ttyUSB" + Process.GetCurrentProcess().Id + "_" + Interlocked.Increment(ref next);
        private readonly Process process;
        private readonly StringBuilder output = new StringBuilder();
        private MainForm form;

        public Device(string args)
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }
            ConnectForm.ConfigPath = Path.Combine(Path.GetTempPath(), "msu-test-" + Process.GetCurrentProcess().Id + ".cfg");
            File.Delete(this.Port);
            this.process = Process.Start(new ProcessStartInfo("python3", "-u " + root + "/stubs/modbus_device.py --port " + this.Port + " " + args) { UseShellExecute = false, RedirectStandardOutput = true });
            this.process.OutputDataReceived += (s, e) => { lock (this.output) this.output.AppendLine(e.Data); };
            this.process.BeginOutputReadLine();
            Assert(() => File.Exists(this.Port), 5000);
        }

        public string Output
        {
            get { lock (this.output) return this.output.ToString(); }
        }

        /// <summary>
        /// Counts the stand-in's output lines that hold every one of the parts given, once the lines it
        /// printed before its last reply have had time to arrive.
        /// </summary>
        public int Lines(params string[] parts)
        {
            Pump(100);
            return this.Output.Split('\n').Count(line => parts.All(line.Contains));
        }

        public unsafe void Dispose()
        {
            if (this.form != null && this.form.hScheduler != null)
            {
                this.form.отключитьToolStripMenuItem_Click(null, EventArgs.Empty);
            }
            this.process.Kill();
            this.process.WaitForExit();
            File.Delete(this.Port);
        }

        /// <summary>A main window connected to this stand-in at address 1, RTU 8E1, once the device is identified.</summary>
        public MainForm Open()
        {
            MainForm form = this.form = StartTests.NewMainForm();
            form.Show();
            Connect(form, this.Port, 1, 1, 1);
            ListBox list = Harness.Get<ListBox>(form, "listBox1");
            Assert(() => list.Items.Count > 2, 5000);
            return form;
        }

        /// <summary>Chooses an entry of the navigation list; returns the table's address cells.</summary>
        public static string[] Choose(MainForm form, string entry)
        {
            Harness.Get<ListBox>(form, "listBox1").SelectedItem = entry;
            return Harness.Get<DataGridView>(form, "dataGridView1").Rows.Cast<DataGridViewRow>().Select(r => (string) r.Cells[0].Value).ToArray();
        }

        /// <summary>Runs the form's messages until the condition holds; fails after timeout ms.</summary>
        public static void Assert(Func<bool> condition, int timeout)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Xunit.Assert.True(watch.ElapsedMilliseconds < timeout, "timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>Lets the form's messages run for ms.</summary>
        public static void Pump(int ms)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Connection → Connect... as a user fills the dialog: the port, the address, the protocol
        /// (1 RTU, 2 ASCII), 19200 baud and the framing.
        /// </summary>
        public static void Connect(MainForm form, string port, int address, int protocol, int framing)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                ConnectForm dialog = Application.OpenForms.OfType<ConnectForm>().FirstOrDefault();
                if (dialog == null || !dialog.Visible)
                {
                    return;
                }
                timer.Stop();
                Harness.Get<ListBox>(dialog, "listBox1").SelectedItem = port;
                Harness.Get<ComboBox>(dialog, "comboBox1").SelectedIndex = address;
                Harness.Get<ComboBox>(dialog, "comboBox2").SelectedIndex = protocol;
                Harness.Get<ComboBox>(dialog, "comboBox3").SelectedItem = "19200";
                Harness.Get<ComboBox>(dialog, "comboBox4").SelectedIndex = framing;
                Harness.Call(dialog, "button1_Click", null, EventArgs.Empty);
            };
            timer.Start();
            Harness.Call(form, "подключитьToolStripMenuItem_Click", null, EventArgs.Empty);
            timer.Dispose();
        }

        /// <summary>Runs action while closing every message box it opens; returns their texts.</summary>
        public static string[] WithMessageBoxes(Action action)
        {
            System.Collections.Generic.List<string> texts = new System.Collections.Generic.List<string>();
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox")).ToArray())
                {
                    texts.Add((string) box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(box));
                    box.Close();
                }
            };
            timer.Start();
            action();
            timer.Dispose();
            return texts.ToArray();
        }
    }
}
