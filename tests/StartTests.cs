/*
 * Checks the main window with no device attached: its start state, the panel shown for each list
 * entry, the value property RegEdit offers for each data type, and the English texts of the type
 * converters. NewMainForm resets the shared static state in Module1 before each form is built, so
 * forms created in different tests start alike.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;

namespace ModbusSpecialUtility.Tests
{
    public class StartTests
    {
        internal static MainForm NewMainForm()
        {
            // Module1 fields are static and outlive a form, so a form built after another test
            // would otherwise start from that test's panel index and versions.
            Module1.shownPanelIndex = -1;
            Module1.lastHwMajor = Module1.lastHwMinor = Module1.lastFwMajor = Module1.lastFwMinor = 0;
            return new MainForm();
        }

        [Fact]
        public void MainWindowStartsDisconnectedWithInfoAndLog()
        {
            using (MainForm form = NewMainForm())
            {
                Assert.Equal("COM port not connected", form.toolStripStatusLabel1.Text);
                Assert.Equal(new[] { "Info", "Log" }, Harness.Get<ListBox>(form, "listBox1").Items.Cast<string>());
                // While disconnected, only Info and Log are listed and panel4 is shown. Save and
                // disconnect stay disabled, and the statistics grid shows form.errStat.
                Assert.True(Harness.Get<Panel>(form, "panel4").Visible || Harness.Get<Panel>(form, "panel4").Dock == DockStyle.Fill);
                Assert.False(Harness.Get<ToolStripMenuItem>(form, "SaveParametersToolStripMenuItem").Enabled);
                Assert.False(Harness.Get<ToolStripMenuItem>(form, "отключитьToolStripMenuItem").Enabled);
                Assert.Same(form.errStat, Harness.Get<PropertyGrid>(form, "propertyGrid2").SelectedObject);
                Assert.IsType<CustomTextBox>(Harness.Get<TextBox>(form, "textBox1"));
                Assert.True(Harness.Get<Timer>(form, "timer1").Enabled);
            }
        }

        [Theory]
        [InlineData(1, "panel6")]
        [InlineData(0, "panel4")]
        public void NavigationShowsEachEntrysPanel(int index, string panel)
        {
            using (MainForm form = NewMainForm())
            {
                // Selecting the other entry first makes the second assignment an actual change, so
                // the selection handler runs. Afterwards exactly the entry's panel is docked to
                // fill: panel4 for Info and panel6 for Log.
                Harness.Get<ListBox>(form, "listBox1").SelectedIndex = 1 - index;
                Harness.Get<ListBox>(form, "listBox1").SelectedIndex = index;
                foreach (string name in new[] { "panel3", "panel4", "panel5", "panel6" })
                {
                    Assert.Equal(name == panel, Harness.Get<Panel>(form, name).Dock == DockStyle.Fill);
                }
            }
        }

        [Theory]
        [InlineData(TypeRegEnum.BOOL, "bValue")]
        [InlineData(TypeRegEnum.UINT_HEX, "dValue")]
        [InlineData(TypeRegEnum.FLOAT, "dValue")]
        public unsafe void PropertyGridShowsTheValueEditorOfTheDataType(TypeRegEnum type, string shown)
        {
            qItem_new item = new qItem_new();
            item.function = (int) TypeOperation.ReadHoldingRegisters;
            item.count = 1;
            RegEdit edit = new RegEdit(new IntPtr(&item), null);
            // Both the editor's TYPEREG and the item's typeReg are set before the properties are
            // read. BOOL offers bValue without dValue, the other types the reverse, and typereg is
            // listed in each case.
            edit.TYPEREG = type;
            item.typeReg = (int) type;
            string[] names = TypeDescriptor.GetProperties(edit).Cast<PropertyDescriptor>().Select(p => p.Name).ToArray();
            Assert.Contains(shown, names);
            Assert.DoesNotContain(shown == "bValue" ? "dValue" : "bValue", names);
            Assert.Contains("typereg", names);
        }

        [Fact]
        public void ConvertersShowEnglishTextsAndTakeThemBack()
        {
            // Period values convert to English display text and back, with ten standard values.
            // The Boolean converter uses Yes and No, and TypeRegEnum converts from its member
            // name.
            TypeConverter period = TypeDescriptor.GetConverter(typeof(PeriodEnum));
            Assert.Equal("Minimal", period.ConvertToString(PeriodEnum._Минимальный));
            Assert.Equal("500 ms", period.ConvertToString(PeriodEnum._500мс));
            Assert.Equal(PeriodEnum._2с, period.ConvertFromString("2 s"));
            Assert.Equal(10, period.GetStandardValues().Count);
            BooleanTypeConverter boolean = new BooleanTypeConverter();
            Assert.Equal("Yes", boolean.ConvertToString(true));
            Assert.Equal(false, boolean.ConvertFromString("No"));
            Assert.Equal(TypeRegEnum.UINT_HEX, TypeDescriptor.GetConverter(typeof(TypeRegEnum)).ConvertFromString("UINT_HEX"));
        }
    }
}
