/*
 * Editing helpers and glue for the main form's program editor and status strip. Menu handlers
 * insert operand tokens into textBox1 at the caret and then restore the caret, because assigning
 * Text resets the selection. The DEC/HEX items and the resize handler rerun textBox1_TextChanged
 * with null sender and args, so that handler must tolerate nulls. textBox1's vertical scroll
 * position is copied to textBox3 and textBox4 through Win32 calls, which keeps the three boxes
 * aligned line for line. Other handlers show status text and progress, toggle logging, manage one
 * shared balloon hint, mirror two cyclic-polling checkboxes and release components.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


namespace ModbusSpecialUtility
{
    /*Utilites*/
    partial class MainForm
    {
        private void hXToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The caret is read before Text is replaced, because that assignment moves the
            // selection; the saved index then places the caret just after the inserted token.
            int iCur = this.textBox1.SelectionStart;
            // When namberOfArg is 2 a ", " separator is appended as well. For example, with the
            // caret at 5, "HX, " is inserted and the caret lands at 9, ready for the next operand.
            if (this.namberOfArg != 2)
            {
                this.textBox1.Text = this.textBox1.Text.Insert(iCur, "HX");
                this.textBox1.SelectionStart = iCur + 2;
            }
            else
            {
                this.textBox1.Text = this.textBox1.Text.Insert(iCur, "HX, ");
                this.textBox1.SelectionStart = iCur + 4;
            }

            // A zero length leaves a bare caret with nothing selected, and ScrollToCaret keeps the
            // insertion point visible in long programs.
            this.textBox1.SelectionLength = 0;
            this.textBox1.ScrollToCaret();
        }

        private void iXToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int iCur = this.textBox1.SelectionStart;
            if (this.namberOfArg != 2)
            {
                this.textBox1.Text = this.textBox1.Text.Insert(iCur, "IX");
                this.textBox1.SelectionStart = iCur + 2;
            }
            else
            {
                this.textBox1.Text = this.textBox1.Text.Insert(iCur, "IX, ");
                this.textBox1.SelectionStart = iCur + 4;
            }

            this.textBox1.SelectionLength = 0;
            this.textBox1.ScrollToCaret();
        }

        private void jXToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int iCur = this.textBox1.SelectionStart;
            if (this.namberOfArg != 2)
            {
                this.textBox1.Text = this.textBox1.Text.Insert(iCur, "JX");
                this.textBox1.SelectionStart = iCur + 2;
            }
            else
            {
                this.textBox1.Text = this.textBox1.Text.Insert(iCur, "JX, ");
                this.textBox1.SelectionStart = iCur + 4;
            }

            this.textBox1.SelectionLength = 0;
            this.textBox1.ScrollToCaret();
        }
        private void cLToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int iCur = this.textBox1.SelectionStart;
            // The caret goes to iCur + 3 in both branches, so it sits between the brackets. For
            // example, inserting "CL[], " at 0 leaves the caret at 3, inside "[]", not after the
            // separator.
            if (this.namberOfArg != 2)
            {
                this.textBox1.Text = this.textBox1.Text.Insert(iCur, "CL[]");
                this.textBox1.SelectionStart = iCur + 3;
            }
            else
            {
                this.textBox1.Text = this.textBox1.Text.Insert(iCur, "CL[], ");
                this.textBox1.SelectionStart = iCur + 3;
            }

            this.textBox1.SelectionLength = 0;
            this.textBox1.ScrollToCaret();
        }
        private void hRToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int iCur = this.textBox1.SelectionStart;
            if (this.namberOfArg != 2)
            {
                this.textBox1.Text = this.textBox1.Text.Insert(iCur, "HR[]");
                this.textBox1.SelectionStart = iCur + 3;
            }
            else
            {
                this.textBox1.Text = this.textBox1.Text.Insert(iCur, "HR[], ");
                this.textBox1.SelectionStart = iCur + 3;
            }

            this.textBox1.SelectionLength = 0;
            this.textBox1.ScrollToCaret();
        }


        /*Read*/

        private void aXToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // None of the read-menu handlers check namberOfArg. Each inserts only the bare token,
            // with no separator.
            int iCur = this.textBox1.SelectionStart;
            this.textBox1.Text = this.textBox1.Text.Insert(iCur, "AX");
            this.textBox1.SelectionStart = iCur + 2;
            this.textBox1.SelectionLength = 0;
            this.textBox1.ScrollToCaret();
        }
        private void bXToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            int iCur = this.textBox1.SelectionStart;
            this.textBox1.Text = this.textBox1.Text.Insert(iCur, "BX");
            this.textBox1.SelectionStart = iCur + 2;
            this.textBox1.SelectionLength = 0;
            this.textBox1.ScrollToCaret();
        }
        private void cXToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            int iCur = this.textBox1.SelectionStart;
            this.textBox1.Text = this.textBox1.Text.Insert(iCur, "CX");
            this.textBox1.SelectionStart = iCur + 2;
            this.textBox1.SelectionLength = 0;
            this.textBox1.ScrollToCaret();
        }
        private void dXToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            int iCur = this.textBox1.SelectionStart;
            this.textBox1.Text = this.textBox1.Text.Insert(iCur, "DX");
            this.textBox1.SelectionStart = iCur + 2;
            this.textBox1.SelectionLength = 0;
            this.textBox1.ScrollToCaret();
        }
        private void eXToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            int iCur = this.textBox1.SelectionStart;
            this.textBox1.Text = this.textBox1.Text.Insert(iCur, "EX");
            this.textBox1.SelectionStart = iCur + 2;
            this.textBox1.SelectionLength = 0;
            this.textBox1.ScrollToCaret();
        }
        private void fXToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            int iCur = this.textBox1.SelectionStart;
            this.textBox1.Text = this.textBox1.Text.Insert(iCur, "FX");
            this.textBox1.SelectionStart = iCur + 2;
            this.textBox1.SelectionLength = 0;
            this.textBox1.ScrollToCaret();
        }
        private void gXToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            int iCur = this.textBox1.SelectionStart;
            this.textBox1.Text = this.textBox1.Text.Insert(iCur, "GX");
            this.textBox1.SelectionStart = iCur + 2;
            this.textBox1.SelectionLength = 0;
            this.textBox1.ScrollToCaret();
        }
        private void hXToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            int iCur = this.textBox1.SelectionStart;
            this.textBox1.Text = this.textBox1.Text.Insert(iCur, "HX");
            this.textBox1.SelectionStart = iCur + 2;
            this.textBox1.SelectionLength = 0;
            this.textBox1.ScrollToCaret();
        }
        private void iXToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            int iCur = this.textBox1.SelectionStart;
            this.textBox1.Text = this.textBox1.Text.Insert(iCur, "IX");
            this.textBox1.SelectionStart = iCur + 2;
            this.textBox1.SelectionLength = 0;
            this.textBox1.ScrollToCaret();
        }
        private void jXToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            int iCur = this.textBox1.SelectionStart;
            this.textBox1.Text = this.textBox1.Text.Insert(iCur, "JX");
            this.textBox1.SelectionStart = iCur + 2;
            this.textBox1.SelectionLength = 0;
            this.textBox1.ScrollToCaret();
        }
        private void dIToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Bracketed tokens put the caret inside the brackets so an index can be typed straight
            // away. For example, "DI[]" inserted at 10 leaves the caret at 13.
            int iCur = this.textBox1.SelectionStart;
            this.textBox1.Text = this.textBox1.Text.Insert(iCur, "DI[]");
            this.textBox1.SelectionStart = iCur + 3;
            this.textBox1.SelectionLength = 0;
            this.textBox1.ScrollToCaret();
        }
        private void cLToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            int iCur = this.textBox1.SelectionStart;
            this.textBox1.Text = this.textBox1.Text.Insert(iCur, "CL[]");
            this.textBox1.SelectionStart = iCur + 3;
            this.textBox1.SelectionLength = 0;
            this.textBox1.ScrollToCaret();
        }
        private void iRToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int iCur = this.textBox1.SelectionStart;
            this.textBox1.Text = this.textBox1.Text.Insert(iCur, "IR[]");
            this.textBox1.SelectionStart = iCur + 3;
            this.textBox1.SelectionLength = 0;
            this.textBox1.ScrollToCaret();
        }
        private void hRToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            int iCur = this.textBox1.SelectionStart;
            this.textBox1.Text = this.textBox1.Text.Insert(iCur, "HR[]");
            this.textBox1.SelectionStart = iCur + 3;
            this.textBox1.SelectionLength = 0;
            this.textBox1.ScrollToCaret();
        }

        private void новыйToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The confirmation appears only when a path is set or the editor holds text, because
            // && short-circuits. Answering No returns with nothing changed, and an empty editor
            // with no path is reset without asking.
            if (
                ((((this.progPath != null) && (this.progPath != "")) || (this.textBox1.Text != ""))
                  &&
                (DialogResult.No == (MessageBox.Show("The current program will be closed. Continue?", "Attention",
                                     MessageBoxButtons.YesNo, MessageBoxIcon.Question)))
                )
                )
            { return; }

            this.textBox1.Clear();
            // The save item is disabled and progPath is set to "", so the new program has no file
            // behind it until it is saved elsewhere.
            this.сохранитьToolStripMenuItem.Enabled = false;
            this.progPath = "";
            this.Text = "Modbus Special Utility";
        }


        private void toolStripStatusLabel3_TextChanged(object sender, EventArgs e)
        {
            // Each change to the status label text reloads clearToolStrip with 20 and hides the
            // progress bar.
            clearToolStrip = 20;
            this.toolStripProgressBar1.Visible = false;
        }

        /*Tools.Update at another thread OR Callback*/

        public void StripTextPos(string str, int position, bool unlockCtrl, Color color)
        {
            // A position of -1 hides the bar. Any other value is written to Value, which WinForms
            // rejects with an exception if it lies outside the bar's Minimum..Maximum. The bar
            // takes the label's height so it fits the strip.
            if (position != -1)
            {
                this.toolStripProgressBar1.Height = this.toolStripStatusLabel3.Height;
                this.toolStripProgressBar1.Visible = true;
                this.toolStripProgressBar1.Value = position;
            }
            else
            {
                this.toolStripProgressBar1.Visible = false;
            }

            // A null str leaves the label text and colour unchanged, so a caller can update only
            // the progress.
            if (str != null)
            {
                this.toolStripStatusLabel3.BackColor = color;

                this.toolStripStatusLabel3.Text = str;
            }
            // unlockCtrl can only enable the four menu items; passing false never disables them.
            if (unlockCtrl)
            {
                this.toolStripMenuItem3.Enabled = true;
                this.скачатьКонтроллерПКToolStripMenuItem.Enabled = true;
                this.загрузитьПККонтроллерToolStripMenuItem.Enabled = true;
                this.toolStripMenuItem1.Enabled = true;
            }
        }

        public void ShowProgText(string strProg)
        {
            // Replaces the whole program text instead of inserting into it; the signature matches
            // the SetProgText delegate.
            this.textBox1.Text = strProg;
        }

        /*This a work controller?*/

        public bool ControllerModelIsProgrammable(int _devID)
        {
            // Returns true only for the device IDs 1000, 1001, 1002 and 2002; every other value,
            // including 0 and negatives, gives false.
            switch (_devID)
            {
                case 1000:
                case 1001:
                case 1002:
                case 2002:
                    return true;
            }

            return false;
        }
        private void propertyGrid1_Enter(object sender, EventArgs e)
        {
            // propertyActive is true while the property grid has focus and is cleared again by the
            // Leave handler.
            this.propertyActive = true;
        }

        private void propertyGrid1_Leave(object sender, EventArgs e)
        {
            this.propertyActive = false;
        }

        private void propertyGrid1_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            /*Must Refresh*/
            propertyGrid1.Refresh();
        }

        private void остановитьЛогированиеToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The menu text always names the action the next click will take: "Continue logging"
            // while logging is disabled.
            if (this.LogDisable == false)
            {
                this.LogDisable = true;
                this.остановитьЛогированиеToolStripMenuItem.Text = "Continue logging";
            }
            else
            {
                this.LogDisable = false;
                this.остановитьЛогированиеToolStripMenuItem.Text = "Stop logging";
            }
        }


        private void textBox3_MouseHover(object sender, EventArgs e)
        {
            // Any hint still open is disposed first. this.hint is shared with the textBox4
            // handlers, so only one balloon exists at a time.
            textBox3_MouseLeave(sender, e);

            ToolTip hint = new ToolTip();
            this.hint = hint;
            hint.IsBalloon = true;
            hint.ToolTipIcon = ToolTipIcon.Info;
            Point pt = Cursor.Position;
            // Cursor.Position is in screen coordinates; it is converted to textBox3 client
            // coordinates so the balloon appears under the pointer.
            Point ptPanel = textBox3.PointToClient(pt);
            hint.Show("", textBox3, ptPanel);
            hint.Show("Line numbering in the program", textBox3, ptPanel);
        }

        private void textBox3_MouseLeave(object sender, EventArgs e)
        {
            // The null check lets Leave run more than once, or before any hover, without error.
            // Disposing and nulling the field stops a later hover from reusing a disposed ToolTip.
            if (this.hint != null)
            {
                this.hint.Hide(textBox3);
                this.hint.Dispose();
                this.hint = null;
            }
        }


        private void textBox4_MouseHover(object sender, EventArgs e)
        {
            // Hovering textBox4 also disposes a hint left from textBox3, because both handlers use
            // the same field.
            textBox4_MouseLeave(sender, e);

            ToolTip hint = new ToolTip();
            this.hint = hint;
            hint.IsBalloon = true;
            hint.ToolTipIcon = ToolTipIcon.Info;
            Point pt = Cursor.Position;
            Point ptPanel = textBox4.PointToClient(pt);
            hint.Show("", textBox4, ptPanel);
            hint.Show("Program address space.\r\n\r\n right-click to display\r\n additional functionality", textBox4, ptPanel);
        }

        private void textBox4_MouseLeave(object sender, EventArgs e)
        {
            if (this.hint != null)
            {
                this.hint.Hide(textBox4);
                this.hint.Dispose();
                this.hint = null;
            }
        }
        private void dECToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Setting the flag and keeping the two check marks exclusive is not enough on its own.
            // The program view is rebuilt by calling textBox1_TextChanged directly with null
            // arguments.
            this.bHEXprogAddr = false;
            this.dECToolStripMenuItem.Checked = true;
            this.hEXToolStripMenuItem.Checked = false;
            textBox1_TextChanged(null, null);
        }

        private void hEXToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.bHEXprogAddr = true;
            this.dECToolStripMenuItem.Checked = false;
            this.hEXToolStripMenuItem.Checked = true;
            textBox1_TextChanged(null, null);
        }

        private void MainForm_Resize(object sender, EventArgs e)
        {
            // The view is rebuilt on resize only while listBox1 has index 5 selected; other
            // selections skip the work.
            if (listBox1.SelectedIndex == 5)
            {
                textBox1_TextChanged(null, null);
            }
        }

        private unsafe void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // If hScheduler is still set when the form closes, the disconnect menu handler runs
            // with null sender and args before closing continues.
            if (hScheduler != null)
            {
                /*We do not expect this... НЕ ожилаем этого возможно повтор-ED!*/
                отключитьToolStripMenuItem_Click(null, null);
            }
        }

        private void textBox1_Scrolling(object sender, EventArgs e)
        {
            // nBar 1 is SB_VERT, the vertical bar. The position read from textBox1 is applied to
            // both side boxes.
            int pos = Win32.GetScrollPos(this.textBox1.Handle, 1);

            // SetScrollPos moves only the scroll bar thumb. Posting message 277 (WM_VSCROLL) with
            // SB_THUMBPOSITION (4) in the low word and the position in the high word makes the box
            // scroll its text as well. For example, pos 10 gives wParam 10*65536+4 = 655364.
            Win32.SetScrollPos(this.textBox3.Handle, 1, pos, true);
            Win32.PostMessageA(this.textBox3.Handle, 277, (pos * 65536) + 4, 0);

            Win32.SetScrollPos(this.textBox4.Handle, 1, pos, true);
            Win32.PostMessageA(this.textBox4.Handle, 277, (pos * 65536) + 4, 0);
        }

        private void textBox1_MouseCaptureChanged(object sender, EventArgs e)
        {
            // Releasing mouse capture, for example after dragging textBox1's scroll thumb,
            // triggers a resync.
            textBox1_Scrolling(null, null);
        }

        private void textBox1_MouseWheel(object sender, MouseEventArgs e)
        {
            textBox1_Scrolling(null, null);
        }
        /// <summary>
        /// Same resync for a wheel event routed through a differently named handler.
        /// </summary>
        private void OnMouseWheel(object sender, MouseEventArgs e)
        {
            textBox1_Scrolling(null, null);
        }


        private void chbxCyclicPolling_CheckedChanged(object sender, EventArgs e)
        {
            // Setting the other box's Checked raises its handler, which writes back the same
            // value. CheckedChanged fires only when the value actually changes, so the exchange
            // stops after one bounce. SetCyclePollingEnabled then receives the same inverted state
            // from both handlers.
            chbxCyclicPolling2.Checked = chbxCyclicPolling.Checked;
            SetCyclePollingEnabled(!chbxCyclicPolling.Checked);
        }

        private void chbxCyclicPolling2_CheckedChanged(object sender, EventArgs e)
        {
            chbxCyclicPolling.Checked = chbxCyclicPolling2.Checked;
            SetCyclePollingEnabled(!chbxCyclicPolling.Checked);
        }


        protected override void Dispose(bool disposing)
        {
            // Components are disposed only on the disposing path. base.Dispose sits in finally, so
            // it still runs if components.Dispose throws.
            if (disposing)
            {
                try
                {
                    if (components != null)
                    {
                        components.Dispose();
                    }
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
            else
            {
                base.Dispose(disposing);
            }
        }
    }
}
