/*
 * Tests RegEdit, the object the property grid edits for a chosen table row. Setting a value writes
 * to the device with the function that fits the register and reports on toolStripStatusLabel3.
 * Type, enable and period change how values are parsed and how often they are read. Edit picks a
 * table and row as a user does and takes the grid's SelectedObject.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ModbusSpecialUtility.Tests
{
    public unsafe class RegEditTests
    {
        /// <summary>Chooses a table and its row as a user does; returns the register editor shown.</summary>
        private static RegEdit Edit(MainForm form, string table, int row)
        {
            Device.Choose(form, table);
            DataGridView grid = Harness.Get<DataGridView>(form, "dataGridView1");
            grid.CurrentCell = grid.Rows[row].Cells[0];
            return (RegEdit) Harness.Get<PropertyGrid>(form, "propertyGrid1").SelectedObject;
        }

        [Fact]
        public void WritesUseTheFunctionThatFitsTheRegister()
        {
            using (Device device = new Device("--ir 0=1001,2,1,5"))
            using (MainForm form = device.Open())
            {
                RegEdit edit = Edit(form, "Control", 0);
                // Setting dValue writes at once: "3" goes to register 0x5005 as function 6.
                edit.dValue = "3";
                Assert.Equal("5005h changed successfully", form.toolStripStatusLabel3.Text);
                Assert.Equal(Color.Aqua, form.toolStripStatusLabel3.BackColor);
                Assert.Equal(1, device.Lines("rx fc=6 addr=0x5005 value=3"));
                // The table shows 3 only after a later read, so this polls for it.
                Device.Assert(() => "3".Equals(Harness.Get<DataGridView>(form, "dataGridView1").Rows[0].Cells[2].Value), 3000);
                edit.typereg = TypeRegEnum.UINT_HEX;
                // With UINT_HEX the text is parsed as hex, so "1F" is written as 31.
                edit.dValue = "1F";
                Assert.Equal(1, device.Lines("rx fc=6 addr=0x5005 value=31"));
                // A row of the Control signals table is written with function 5.
                Edit(form, "Control signals", 0).bValue = true;
                Assert.Equal(1, device.Lines("rx fc=5 addr=0x0"));
                qItem_new pair = new qItem_new { function = (int) TypeOperation.ReadHoldingRegisters, address = 0x6000, count = 2, typeReg = (int) TypeRegEnum.UINT_DEC };
                // A RegEdit built over a local pair of registers at 0x6000 takes 65537, which is
                // 0x00010001, so function 16 writes 1,1. The log then holds a Successful row.
                new RegEdit(new IntPtr(&pair), form).dValue = "65537";
                Assert.Equal(1, device.Lines("rx fc=16 addr=0x6000", "values=1,1"));
                Assert.Contains(Harness.Get<DataGridView>(form, "dataGridView2").Rows.Cast<DataGridViewRow>(), r => "Successful".Equals(r.Cells[1].Value));
                form.отключитьToolStripMenuItem_Click(null, EventArgs.Empty);
            }
        }

        [Fact]
        public void RefusedWritesSayWhy()
        {
            using (Device device = new Device("--ir 0=1001,2,1,5 --absent hr:0x5005"))
            using (MainForm form = device.Open())
            {
                // Address 0h of the Status table refuses the write.
                Edit(form, "Status", 0).dValue = "5";
                Assert.Equal("0h does not support writing", form.toolStripStatusLabel3.Text);
                RegEdit edit = Edit(form, "Control", 0);
                edit.dValue = "abc";
                Assert.Equal("Incorrect entry in the \"Value\" field", form.toolStripStatusLabel3.Text);
                // 70000 is above 65535, the largest value one register holds, so it is refused
                // like non-numeric text.
                edit.dValue = "70000";
                Assert.Equal("Incorrect entry in the \"Value\" field", form.toolStripStatusLabel3.Text);
                // FLOAT is refused on this single-register row as an incorrect data type.
                edit.typereg = TypeRegEnum.FLOAT;
                edit.dValue = "1.5";
                Assert.Equal("Incorrect data type", form.toolStripStatusLabel3.Text);
                edit.typereg = TypeRegEnum.UINT_DEC;
                // --absent hr:0x5005 makes the device answer with exception code 2, shown as 2h.
                edit.dValue = "1";
                Assert.Equal("5005h write error, code 2h", form.toolStripStatusLabel3.Text);
                // NodeID 9 sends requests to a different address, so the write gets no reply.
                form.NodeID = 9;
                edit.dValue = "1";
                Assert.Equal("5005h not changed, device did not respond", form.toolStripStatusLabel3.Text);
                // No write of 5 was sent, so the Status refusal happened before sending.
                Assert.Equal(0, device.Lines("rx fc=6", "value=5"));
                form.отключитьToolStripMenuItem_Click(null, EventArgs.Empty);
            }
        }

        [Fact]
        public void EnabledAndPeriodChangeHowOftenTheRegisterIsRead()
        {
            using (Device device = new Device("--ir 0=1001,2,1,5"))
            using (MainForm form = device.Open())
            {
                RegEdit edit = Edit(form, "Control", 0);
                // With reading disabled, 300 ms lets any pending read finish; after that the count
                // has to stay the same over 1.5 s.
                edit.enable = false;
                Device.Pump(300);
                int reads = device.Lines("rx fc=3 addr=0x5005");
                Device.Pump(1500);
                Assert.Equal(reads, device.Lines("rx fc=3 addr=0x5005"));
                // The _Минимальный period with reading enabled again has to give more than ten
                // further reads within 2 s.
                edit.period = PeriodEnum._Минимальный;
                edit.enable = true;
                Device.Assert(() => device.Lines("rx fc=3 addr=0x5005") > reads + 10, 2000);
                form.отключитьToolStripMenuItem_Click(null, EventArgs.Empty);
            }
        }

        [Fact]
        public void SaveParametersAndResetWriteTheirValues()
        {
            using (Device device = new Device("--ir 0=1001,2,1,5"))
            using (MainForm form = device.Open())
            {
                Harness.Call(form, "SaveParametersToolStripMenuItem_Click", null, EventArgs.Empty);
                Assert.Equal("5024h changed successfully", form.toolStripStatusLabel3.Text);
                Harness.Call(form, "ResetToolStripMenuItem_Click", null, EventArgs.Empty);
                // Across both items, exactly one 14330 reaches 0x5024 and one 38319 reaches
                // 0x5026.
                Assert.Equal(1, device.Lines("rx fc=6 addr=0x5024 value=14330"));
                Assert.Equal(1, device.Lines("rx fc=6 addr=0x5026 value=38319"));
                form.отключитьToolStripMenuItem_Click(null, EventArgs.Empty);
            }
        }
    }
}
