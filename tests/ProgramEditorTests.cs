/*
 * Tests MainForm's program editor with no device. It covers the line and address columns beside
 * the text, the menu chosen for the caret, the menu items that insert instruction text, constants
 * typed into menu boxes, and saving and reopening a program file. ProgMenuAtCaret returns the menu
 * for the caret and sets namberOfArg, bConstComma, bSpase and bNoConst, and the theory checks
 * those flags alongside the menu.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace ModbusSpecialUtility.Tests
{
    public class ProgramEditorTests
    {
        private static TextBox Box(MainForm form, string name = "textBox1")
        {
            return Harness.Get<TextBox>(form, name);
        }

        [Fact]
        public void ColumnsNumberTheLinesAndShowEachInstructionsAddress()
        {
            using (MainForm form = new MainForm())
            {
                // Only instruction lines get an address. "@ 10" sets the address without taking
                // one, so MOV is at 10, the comment and blank lines get none, DELAY is at 11, and
                // "@ 0FFh" puts END at 255.
                Box(form).Text = "@ 10\r\nMOV AX, 100\r\n; note\r\n\r\nDELAY 1000 ; wait\r\n@ 0FFh\r\nEND";
                Assert.Equal(new[] { "1", "2", "3", "4", "5", "6", "7" }, Box(form, "textBox3").Lines);
                Assert.Equal(new[] { "", "10", "", "", "11", "", "255" }, Box(form, "textBox4").Lines);
                // The hex item rewrites the column, so 10, 11 and 255 become 0Ah, 0Bh and 0FFh.
                Harness.Call(form, "hEXToolStripMenuItem_Click", null, EventArgs.Empty);
                Assert.Equal(new[] { "", "0Ah", "", "", "0Bh", "", "0FFh" }, Box(form, "textBox4").Lines);
                // Changing the text enables Save; opening a saved file disables it again.
                Assert.True(Harness.Get<ToolStripMenuItem>(form, "сохранитьToolStripMenuItem").Enabled);
            }
        }

        /// <summary>
        /// Each row puts the caret at the end of before, with "\r\nEND" after it. Whitespace after
        /// END gets the instruction menu. A known mnemonic and a space get the first-operand menu
        /// with its operand count: MOV and DSHL 2, lowercase not 1. DELAY without a space gets the
        /// constant menu with bSpase set, and "FOR " gets it with bConstComma set. HR[...] as first
        /// operand gives the second-operand menu with bNoConst set. An unfinished operand, a
        /// complete line, RET or an unknown word gets no menu.
        /// </summary>
        [Theory]
        [InlineData("", "contextMenuStripAddInstruction", 0, false, false, false)]
        [InlineData("END\r\n  ", "contextMenuStripAddInstruction", 0, false, false, false)]
        [InlineData("MOV ", "contextMenuStripAddArg1", 2, false, false, false)]
        [InlineData("not ", "contextMenuStripAddArg1", 1, false, false, false)]
        [InlineData("DSHL ", "contextMenuStripAddArg1", 2, false, false, false)]
        [InlineData("DELAY", "contextMenuStripAddConst", 0, false, true, false)]
        [InlineData("FOR ", "contextMenuStripAddConst", 0, true, false, false)]
        [InlineData("MOV AX, ", "contextMenuStripAddArg2", 0, false, false, false)]
        [InlineData("DADD HR[500bh],", "contextMenuStripAddArg2", 0, false, true, true)]
        [InlineData("FOR 2, ", "contextMenuStripAddConst", 0, false, false, false)]
        [InlineData("SHR CX,", "contextMenuStripAddConst", 0, false, true, false)]
        [InlineData("MOV AX", null, 0, false, false, false)]
        [InlineData("MOV AX, 1", null, 0, false, false, false)]
        [InlineData("RET ", null, 0, false, false, false)]
        [InlineData("MOVE ", null, 0, false, false, false)]
        public void RightClickOpensTheMenuThatFitsTheCaret(string before, string menu, int args, bool comma, bool space, bool noConst)
        {
            using (MainForm form = new MainForm())
            {
                Box(form).Text = before + "\r\nEND";
                Box(form).SelectionStart = before.Length;
                ContextMenuStrip shown = form.ProgMenuAtCaret();
                Assert.Same(menu == null ? null : Harness.Get<ContextMenuStrip>(form, menu), shown);
                Assert.Equal((args, comma, space, noConst), (form.namberOfArg, form.bConstComma, form.bSpase, form.bNoConst));
            }
        }

        [Fact]
        public void RightClickPutsTheCaretWhereItIsMadeAndOpensItsMenu()
        {
            using (MainForm form = new MainForm())
            {
                form.Show();
                TextBox box = Box(form);
                box.Text = "MOV AX, 1\r\nMOV ";
                Point end = box.GetPositionFromCharIndex(box.TextLength);
                // A right click 40 px past the end of the last line moves the caret to the end of
                // the text, so the menu that opens is the one for "MOV ".
                Harness.Call(form, "textBox1_MouseDown", box, new MouseEventArgs(MouseButtons.Right, 1, end.X + 40, end.Y + 2, 0));
                Assert.Equal(box.TextLength, box.SelectionStart);
                ContextMenuStrip menu = Harness.Get<ContextMenuStrip>(form, "contextMenuStripAddArg1");
                Assert.True(menu.Visible);
                menu.Close();
            }
        }

        [Fact]
        public void ConstantsTypedInAMenuBoxFollowEachOtherAndTheEditorGetsItsKeysBack()
        {
            using (MainForm form = new MainForm())
            {
                form.Show();
                Harness.Call(form, "ShowPanel", 2);
                TextBox box = Box(form);
                ToolStripTextBox dec = Harness.Get<ToolStripTextBox>(form, "toolStripTextBox1");
                box.Text = "FOR ";
                foreach (string typed in new[] { "2", "5" })
                {
                    Point end = box.GetPositionFromCharIndex(box.TextLength);
                    Harness.Call(form, "textBox1_MouseDown", box, new MouseEventArgs(MouseButtons.Right, 1, end.X + 40, end.Y + 2, 0));
                    dec.Focus();
                    dec.Text += typed;
                    Harness.Call(form, "toolStripTextBox1_KeyDown", null, new KeyEventArgs(Keys.Return));
                    Device.Pump(100);
                }
                Assert.Equal("FOR 2, 5", box.Text);
                // After inserting, focus returns to the editor and the box shows "dec" again.
                Assert.True(box.Focused && dec.Text == "dec");
                // Application's non-public KeyboardCapture being null shows that no menu is left
                // holding the keyboard.
                Assert.Null(typeof(Application).GetProperty("KeyboardCapture", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
            }
        }

        [Fact]
        public void MenusBuildTheLinesTheyFit()
        {
            using (MainForm form = new MainForm())
            {
                TextBox box = Box(form);
                // Each item is clicked after the caret's menu has been checked, as a right click
                // would come first. The HR item leaves the caret between the brackets, where the
                // address is typed.
                Harness.Call(form, "mOVToolStripMenuItem_Click", null, EventArgs.Empty);
                Assert.Same(Harness.Get<ContextMenuStrip>(form, "contextMenuStripAddArg1"), form.ProgMenuAtCaret());
                Harness.Call(form, "hRToolStripMenuItem_Click", null, EventArgs.Empty);
                box.SelectedText = "500bh";
                box.SelectionStart = box.TextLength;
                Assert.Same(Harness.Get<ContextMenuStrip>(form, "contextMenuStripAddArg2"), form.ProgMenuAtCaret());
                Harness.Call(form, "cXToolStripMenuItem1_Click", null, EventArgs.Empty);
                box.AppendText("\r\nDELAY ");
                box.SelectionStart = box.TextLength;
                Assert.Same(Harness.Get<ContextMenuStrip>(form, "contextMenuStripAddConst"), form.ProgMenuAtCaret());
                // toolStripTextBox2 takes hex, so "1F" is inserted as 1Fh.
                Harness.Get<ToolStripTextBox>(form, "toolStripTextBox2").Text = "1F";
                Harness.Call(form, "toolStripTextBox2_KeyDown", null, new KeyEventArgs(Keys.Return));
                Assert.Equal("MOV HR[500bh], CX\r\nDELAY 1Fh", box.Text);
            }
        }

        [Fact]
        public void SavedProgramOpensUnchanged()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".msuprog");
            // The non-ASCII character and the blank line check that saving and opening keep the
            // text unchanged.
            const string text = "MOV AX, 1 ; 25 °C\r\n\r\nEND";
            try
            {
                using (MainForm form = new MainForm())
                {
                    Box(form).Text = text;
                    Assert.True(form.SaveProgFile(path));
                    Box(form).Text = "";
                    Assert.True(form.OpenProgFile(path));
                    Assert.Equal(text, Box(form).Text);
                    // Opening sets progPath and puts the file name in the window title.
                    Assert.Equal((path, "Modbus Special Utility - " + Path.GetFileName(path)), (form.progPath, form.Text));
                    Assert.False(Harness.Get<ToolStripMenuItem>(form, "сохранитьToolStripMenuItem").Enabled);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
