/*
 * Checks the Log page of a window that Device.Open has already connected and identified. Rows fill
 * from polling, the view follows the newest row, saving writes tab-separated lines, and the stop
 * and clear handlers halt the log and empty it. The second test checks that failed reads are
 * counted and that button1_Click zeroes the counter.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace ModbusSpecialUtility.Tests
{
    public class LogTests
    {
        [Fact]
        public void LogFillsSavesClearsAndStops()
        {
            using (Device device = new Device("--ir 0=1001,2,1,5"))
            using (MainForm form = device.Open())
            {
                DataGridView log = Harness.Get<DataGridView>(form, "dataGridView2");
                Device.Choose(form, "Log");
                // At 700 by 300 pixels, 16 rows overflow the grid, so a vertical scrollbar has to
                // show.
                form.Bounds = new System.Drawing.Rectangle(0, 0, 700, 300);
                Device.Assert(() => log.Rows.Count >= 16, 6000);
                Device.Pump(200);
                ScrollBar bar = (ScrollBar) typeof(DataGridView).GetProperty("VerticalScrollBar", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(log);
                // Value + LargeChange past Maximum means the last rows are in view.
                Assert.True(bar.Visible && bar.Value > 0 && bar.Value + bar.LargeChange > bar.Maximum, bar.Value + " + " + bar.LargeChange + " of " + bar.Maximum);
                // The value 1001 from the first input register shows as 0x03E9 in the logged data.
                Assert.Contains(log.Rows.Cast<DataGridViewRow>(), r => ((string) r.Cells[0].Value).StartsWith("ReadInputRegisters;  Dev.addr.=0x01; Reg.addr.=0x0000; Q-ty=4") && "Data =  0x03E9 0x0002 0x0001 0x0005 ".Equals(r.Cells[1].Value));
                string path = Path.GetTempFileName();
                Harness.Call(form, "SaveLog", path);
                // Only as many file lines as the grid has rows are compared.
                Assert.Equal(log.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value + "\t" + r.Cells[1].Value), File.ReadAllLines(path).Take(log.Rows.Count));
                Harness.Call(form, "остановитьЛогированиеToolStripMenuItem_Click", null, EventArgs.Empty);
                Harness.Call(form, "очиститьЛогToolStripMenuItem_Click", null, EventArgs.Empty);
                // Once stopped and cleared, the log has to stay empty through 2.5 s of pumped
                // messages.
                Device.Pump(2500);
                Assert.Equal(0, log.Rows.Count);
                Harness.Call(form, "dataGridView2_SelectionChanged", log, EventArgs.Empty);
                // Calling the stop handler a second time resumes logging, which the new rows show.
                Harness.Call(form, "остановитьЛогированиеToolStripMenuItem_Click", null, EventArgs.Empty);
                Device.Assert(() => log.Rows.Count > 0, 3000);
                form.отключитьToolStripMenuItem_Click(null, EventArgs.Empty);
            }
        }

        [Fact]
        public void StatisticsAddUpAndReset()
        {
            using (Device device = new Device("--ir 0=1001,2,1,5 --absent hr:0x5023"))
            using (MainForm form = device.Open())
            {
                Device.Choose(form, "Log");
                // --absent hr:0x5023 makes reads of that register fail with ILLEGAL_DATA_ADDRESS.
                // After the reset the counter starts from zero and reaches 1 on the next failed
                // read.
                Device.Assert(() => form.errStat.ILLEGAL_DATA_ADDRESS >= 2, 4000);
                Harness.Call(form, "button1_Click", null, EventArgs.Empty);
                Assert.Equal(0, form.errStat.ILLEGAL_DATA_ADDRESS);
                Device.Assert(() => form.errStat.ILLEGAL_DATA_ADDRESS == 1, 3000);
                form.отключитьToolStripMenuItem_Click(null, EventArgs.Empty);
            }
        }
    }
}
