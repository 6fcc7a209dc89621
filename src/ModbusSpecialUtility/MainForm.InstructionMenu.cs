/*
 * Makes the instruction context menu a typing aid for the program text in textBox1. Hovering an
 * item shows a balloon hint for that instruction, clicking an item inserts its mnemonic at the
 * caret, and four small text boxes insert typed constants. Every hover handler goes through
 * ShowAddInstructionHint and every leave handler goes through toolStripMenuItem2_MouseLeave, so
 * each hint made here is hidden and disposed before the next one is created. Each insertion
 * rebuilds textBox1.Text, puts the caret back just past the new text and closes the menu it came
 * from. The constant boxes add a hex suffix, a comma or a leading space, depending on the
 * bConstComma and bSpase flags, before inserting.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ModbusSpecialUtility {
    public partial class MainForm : Form {

        /// <summary>
        /// Shows HintStr as a balloon beside the instruction menu, at the cursor's height.
        /// width_offset moves the balloon further right. Callers pass 0 for most items, and the
        /// item's own Width for ENDH and the D-prefixed items.
        /// </summary>
        private void ShowAddInstructionHint(object sender, EventArgs e, string HintStr, int width_offset) {
            // Clears any balloon left from the item hovered before. Without this call, the hint
            // field would be overwritten and the old ToolTip would never be hidden or disposed by
            // this code.
            this.toolStripMenuItem2_MouseLeave(sender, e);
            Point point;

            // A new ToolTip is made on each hover instead of being reused, because the call above
            // disposes the previous one and sets the field to null.
            this.hint = new ToolTip();
            this.hint.IsBalloon = true;
            this.hint.ToolTipIcon = ToolTipIcon.Info;
            // The cursor position is in screen coordinates. Converting it to the menu's client
            // space keeps its Y, so the balloon lines up with the row under the mouse.
            Point Location = System.Windows.Forms.Cursor.Position;
            point = contextMenuStripAddInstruction.PointToClient(Location);
            // Only X is replaced. With offset 0 and a menu 150 pixels wide, X becomes 153, three
            // pixels past the menu's width. With a 120-pixel item Width as the offset, X becomes
            // 273.
            point.X = width_offset + contextMenuStripAddInstruction.Width + 3;
            // Show places the balloon relative to the window passed to it. The point therefore
            // goes from menu client space to screen space, and then to this form's client space.
            point = this.PointToClient(contextMenuStripAddInstruction.PointToScreen(point));
            // The empty-text call comes first, on the same ToolTip and at the same point. The
            // second call sets the text that stays on screen.
            this.hint.Show("", this, point);
            this.hint.Show(HintStr, this, point);
        }

        /// <summary>
        /// Inserts instruction at textBox1's caret and closes the instruction menu. Every
        /// instruction Click handler and the @ item call this method.
        /// </summary>
        private void InstrMenuClick(string instruction) {
            // If text is selected, SelectionStart is where the selection begins. The insert goes
            // in front of the selected text, which is kept rather than replaced.
            int selptr = textBox1.SelectionStart;
            // Assigning Text resets the caret, so the position is saved before this line and
            // restored after it. For example, Text "AB" with the caret at 1 and instruction "MOV "
            // gives "AMOV B".
            textBox1.Text = textBox1.Text.Insert(selptr, instruction);
            // The caret goes just after the inserted text. In the example that is 1 + 4 = 5, so
            // the operand can be typed straight away.
            textBox1.SelectionStart = instruction.Length + selptr;
            textBox1.SelectionLength = 0;
            // Brings the restored caret into view, since the whole text was replaced.
            textBox1.ScrollToCaret();
            // Closing the menu returns the user to the editor once the mnemonic is in place.
            contextMenuStripAddInstruction.Close();

        }

        /// <summary>
        /// Hint for the @ item. Its click inserts a bare "@" with no trailing space.
        /// </summary>
        private void toolStripMenuItem2_MouseHover(object sender, EventArgs e) {
            this.ShowAddInstructionHint(sender, e, "@[Address]\r\nSets the address of the location of subsequent commands in the device memory.\r\nExample: @ 128 - means that all subsequent commands will be\r\nwritten sequentially, starting from address 128.", 0);
        }

        /// <summary>
        /// The shared leave handler. Every other item's MouseLeave forwards here, and
        /// ShowAddInstructionHint calls it before making a new balloon. The null check makes extra
        /// calls harmless, for example a leave after the hint is already gone.
        /// </summary>
        private void toolStripMenuItem2_MouseLeave(object sender, EventArgs e) {
            if (this.hint != null) {
                // Hides the balloon before disposing its ToolTip. Setting the field to null
                // afterwards tells the next call that no hint is showing.
                this.hint.Hide(this);
                this.hint.Dispose();
                this.hint = null;
            }
        }

        /// <summary>
        /// Offset 0 puts the balloon three pixels past the menu's width, level with the cursor.
        /// </summary>
        private void mOVToolStripMenuItem_MouseHover(object sender, EventArgs e) {
            this.ShowAddInstructionHint(sender, e, "MOV [Destination], [Source]\r\nCopies data from source to destination. Options:\r\nConstant->System Register (MOV AX, 10000)\r\nSystem register->Modbus register (MOV HR [500bh], CX)\r\nModbus register->System register (MOV BX, IR [3007h])\r\n", 0);
        }

        /// <summary>
        /// Like every leave handler here, it only forwards to the shared cleanup, so all items
        /// remove the balloon the same way.
        /// </summary>
        private void mOVToolStripMenuItem_MouseLeave(object sender, EventArgs e) {
            this.toolStripMenuItem2_MouseLeave(sender, e);
        }

        /// <summary>
        /// The trailing space in "MOV " leaves the caret ready for the destination operand.
        /// </summary>
        private void mOVToolStripMenuItem_Click(object sender, EventArgs e) {
            this.InstrMenuClick("MOV ");
        }
        /// <summary>
        /// DELAY follows the same pattern as MOV: hover shows the text, leave clears it, and click
        /// inserts the mnemonic followed by a space.
        /// </summary>
        private void dELAYToolStripMenuItem_MouseHover(object sender, EventArgs e) {
            this.ShowAddInstructionHint(sender, e,
"DELAY [time, ms]\r\nSets the pause time of the program execution in milliseconds.\r\nExample: DELAY 1000 - pause for 1 second.", 0);
        }
        private void dELAYToolStripMenuItem_MouseLeave(object sender, EventArgs e) {
            this.toolStripMenuItem2_MouseLeave(sender, e);
        }

        private void dELAYToolStripMenuItem_Click(object sender, EventArgs e) {
            this.InstrMenuClick("DELAY ");
        }

        /// <summary>
        /// JMP and RJMP form an absolute and relative pair. Their handlers differ only in the hint
        /// text and in the mnemonic inserted.
        /// </summary>
        private void jMPToolStripMenuItem_MouseHover(object sender, EventArgs e) {
            this.ShowAddInstructionHint(sender, e,
"JMP [Address]\r\nUnconditional absolute jump to the specified address of the\r\nprogram being executed. Example: JMP 50 - jump to address 50.", 0);
        }
        private void jMPToolStripMenuItem_MouseLeave(object sender, EventArgs e) {
            this.toolStripMenuItem2_MouseLeave(sender, e);
        }
        private void jMPToolStripMenuItem_Click(object sender, EventArgs e) {
            this.InstrMenuClick("JMP ");
        }

        private void rJMPToolStripMenuItem_MouseHover(object sender, EventArgs e) {
            this.ShowAddInstructionHint(sender, e,
"RJMP [Address]\r\nUnconditional relative jump from the current address of the\r\nprogram being executed. Example: RJMP -50 - jump to 50 addresses\r\nbefore the current address.", 0);
        }
        private void rJMPToolStripMenuItem_MouseLeave(object sender, EventArgs e) {
            this.toolStripMenuItem2_MouseLeave(sender, e);
        }
        private void rJMPToolStripMenuItem_Click(object sender, EventArgs e) {
            this.InstrMenuClick("RJMP ");
        }

        /// <summary>
        /// The conditional jumps come in pairs, a plain form and an R-prefixed form. Each pair's
        /// three handlers differ only in their strings.
        /// </summary>
        private void jEToolStripMenuItem_MouseHover(object sender, EventArgs e) {
            this.ShowAddInstructionHint(sender, e,
"JE [Address]\r\nA conditional absolute jump to the specified address of the \r\nexecuting program. Transition condition: values in the system\r\nregisters AX and BX are equal.\r\nExample: JE 100 - jump to address 100 if AX is equal to BX.", 0);
        }

        private void jEToolStripMenuItem_MouseLeave(object sender, EventArgs e) {
            this.toolStripMenuItem2_MouseLeave(sender, e);
        }
        private void jEToolStripMenuItem_Click(object sender, EventArgs e) {
            this.InstrMenuClick("JE ");
        }
        private void rJEToolStripMenuItem_MouseHover(object sender, EventArgs e) {
            this.ShowAddInstructionHint(sender, e,
"RJE [Address]\r\nConditional relative jump from the current address of the \r\nexecuting program. Transition condition: values in the system\r\nregisters AX and BX are equal.\r\nExample: RJE 100 - jump down to 100 addresses if AX is equal to BX.", 0);
        }
        private void rJEToolStripMenuItem_MouseLeave(object sender, EventArgs e) {
            this.toolStripMenuItem2_MouseLeave(sender, e);
        }

        private void rJEToolStripMenuItem_Click(object sender, EventArgs e) {
            this.InstrMenuClick("RJE ");
        }

        private void jNEToolStripMenuItem_MouseHover(object sender, EventArgs e) {
            this.ShowAddInstructionHint(sender, e,
"JNE [Address]\r\nA conditional absolute jump to the specified address of the\r\nexecuting program. Transition condition: values in the\r\nsystem registers AX and BX are not equal.\r\nExample: JE 150 - jump to address 150 if AX is not equal to BX.", 0);
        }

        private void jNEToolStripMenuItem_MouseLeave(object sender, EventArgs e) {
            this.toolStripMenuItem2_MouseLeave(sender, e);
        }

        private void jNEToolStripMenuItem_Click(object sender, EventArgs e) {
            this.InstrMenuClick("JNE ");
        }
        private void rJNEToolStripMenuItem_MouseHover(object sender, EventArgs e) {
            this.ShowAddInstructionHint(sender, e,
"RJNE [Address]\r\nConditional relative jump from the current address of the\r\nexecuting program. Transition condition: values in the\r\nsystem registers AX and BX are not equal.\r\nExample: RJE -150 - jump 150 addresses before the current\r\naddress if AX is not equal to BX.", 0);
        }

        private void rJNEToolStripMenuItem_MouseLeave(object sender, EventArgs e) {
            this.toolStripMenuItem2_MouseLeave(sender, e);
        }

        private void rJNEToolStripMenuItem_Click(object sender, EventArgs e) {
            this.InstrMenuClick("RJNE ");
        }

        private void jGToolStripMenuItem_MouseHover(object sender, EventArgs e) {
            this.ShowAddInstructionHint(sender, e,
"JG [Address]\r\nA conditional absolute jump to the specified address of the\r\nexecuting program. Transition condition: the value of the\r\nsystem register AX is greater than the value of BX.\r\nExample: JG 30 - jump to address 30 if AX is greater than BX.", 0);
        }

        private void jGToolStripMenuItem_MouseLeave(object sender, EventArgs e) {
            this.toolStripMenuItem2_MouseLeave(sender, e);
        }

        private void jGToolStripMenuItem_Click(object sender, EventArgs e) {
            this.InstrMenuClick("JG ");
        }

        private void rJGToolStripMenuItem_MouseHover(object sender, EventArgs e) {
            this.ShowAddInstructionHint(sender, e,
"RJG [Address]\r\nConditional relative jump from the current address of the\r\nexecuting program. Transition condition: the value of the\r\nsystem register AX is greater than the value of BX.\r\nExample: RJG -30 - jump 30 addresses before the current\r\naddress if AX is greater than BX.", 0);
        }
        private void rJGToolStripMenuItem_MouseLeave(object sender, EventArgs e) {
            this.toolStripMenuItem2_MouseLeave(sender, e);
        }

        private void rJGToolStripMenuItem_Click(object sender, EventArgs e) {
            this.InstrMenuClick("RJG ");
        }

        private void jLToolStripMenuItem_MouseHover(object sender, EventArgs e) {
            this.ShowAddInstructionHint(sender, e,
"JL [Address]\r\nA conditional absolute jump to the specified address of the\r\nexecuting program. Transition condition: the value of the\r\nsystem register AX is less than the value of BX.\r\nExample: JL 10 - jump to address 10 if AX is less than BX.", 0);
        }
        private void jLToolStripMenuItem_MouseLeave(object sender, EventArgs e) {
            this.toolStripMenuItem2_MouseLeave(sender, e);
        }

        private void jLToolStripMenuItem_Click(object sender, EventArgs e) {
            this.InstrMenuClick("JL ");
        }

        private void rJLToolStripMenuItem_MouseHover(object sender, EventArgs e) {
            this.ShowAddInstructionHint(sender, e,
"RJL [Address]\r\nConditional relative jump from the current address of the\r\nexecuting program.Transition condition : the value of the\r\nsystem register AX is less than the value of BX.\r\nExample: RJG 10 - jump down to 10 addresses if AX is less than BX.", 0);
        }
        private void rJLToolStripMenuItem_MouseLeave(object sender, EventArgs e) {
            this.toolStripMenuItem2_MouseLeave(sender, e);
        }

        private void rJLToolStripMenuItem_Click(object sender, EventArgs e) {
            this.InstrMenuClick("RJL ");
        }

        /// <summary>
        /// CALL takes an address operand, so its inserted text ends with a space like the jumps.
        /// </summary>
        private void cALLToolStripMenuItem_MouseHover(object sender, EventArgs e) {
            this.ShowAddInstructionHint(sender, e,
"CALL [Address]\r\nCalling a subroutine at the specified address.\r\nExample: CALL 800 - subroutine call at address 800.", 0);
        }
        private void cALLToolStripMenuItem_MouseLeave(object sender, EventArgs e) {
            this.toolStripMenuItem2_MouseLeave(sender, e);
        }

        private void cALLToolStripMenuItem_Click(object sender, EventArgs e) {
            this.InstrMenuClick("CALL ");
        }

        /// <summary>
        /// Each \r\n in the hint string starts a new line in the balloon, so the multi-line example
        /// shows as separate lines.
        /// </summary>
        private void rETToolStripMenuItem_MouseHover(object sender, EventArgs e) {
            this.ShowAddInstructionHint(sender, e,
"RET\r\nReturn from a subroutine called by a CALL instruction.\r\nExample:\r\n...\r\nCALL 40h\r\n;Return point after RET\r\nEND\r\n...\r\n@40h\r\n...\r\nRET ;exit from subroutine\r\n...", 0);

        }

        private void rETToolStripMenuItem_MouseLeave(object sender, EventArgs e) {
            this.toolStripMenuItem2_MouseLeave(sender, e);
        }
        private void rETToolStripMenuItem_Click(object sender, EventArgs e) {
            // RET takes no operand, so no space is added after it. END and ENDH are inserted the
            // same way.
            this.InstrMenuClick("RET");
        }

        /// <summary>
        /// FOR is inserted as "FOR " and both of its operands are typed after the caret. The
        /// balloon keeps the line breaks of its multi-line example.
        /// </summary>
        private void fORToolStripMenuItem_MouseHover(object sender, EventArgs e) {
            this.ShowAddInstructionHint(sender, e,
"FOR [Loop length], [number of  repetitions]\r\nCyclic execution of a sequence of commands, the number of \r\ncommands in the loop is determined by the loop length parameter.\r\nThe number of  repetitions determines the number of times\r\nthe loop is repeated. Example: \r\nFOR 2, 5 ;the two instructions below will be executed five times\r\nMOV AX, 100h\r\nDELAY 100", 0);

        }
        private void fORToolStripMenuItem_MouseLeave(object sender, EventArgs e) {
            this.toolStripMenuItem2_MouseLeave(sender, e);
        }

        private void fORToolStripMenuItem_Click(object sender, EventArgs e) {
            this.InstrMenuClick("FOR ");
        }

        private void eNDToolStripMenuItem_MouseHover(object sender, EventArgs e) {
            this.ShowAddInstructionHint(sender, e,
"END\r\nForced termination of the user program and stop\r\nof the motor.  The next program start is specified by\r\nthe register MODE_USER_PROGRAM [5005h] and will start\r\nfrom the zero address of the user program.", 0);
        }
        private void eNDToolStripMenuItem_MouseLeave(object sender, EventArgs e) {
            this.toolStripMenuItem2_MouseLeave(sender, e);
        }

        private void eNDToolStripMenuItem_Click(object sender, EventArgs e) {
            // No trailing space here, since END is used on its own.
            this.InstrMenuClick("END");
        }


        private void eNDHToolStripMenuItem_Click(object sender, EventArgs e) {
            // Inserted with no trailing space, like END and RET.
            this.InstrMenuClick("ENDH");
        }

        /// <summary>
        /// ENDH passes its own Width as the offset. Its balloon therefore sits further right than
        /// those of offset-0 items, by that width.
        /// </summary>
        private void eNDHToolStripMenuItem_MouseHover(object sender, EventArgs e) {
            this.ShowAddInstructionHint(sender, e,
"ENDH\r\nSuspending the user program. Resumption is possible\r\nby changing the value of the pointer register of\r\nthe current executing instruction PC[7006h].", this.eNDHToolStripMenuItem.Width);
        }

        /// <summary>
        /// Forwards to the shared cleanup like the other leave handlers.
        /// </summary>
        private void eNDHToolStripMenuItem_MouseLeave(object sender, EventArgs e) {
            this.toolStripMenuItem2_MouseLeave(sender, e);
        }

        //Edit constant
        private void ToolStripTextBox1_LostFocus(object sender, EventArgs e) {
            // When the decimal box loses focus, it shows the gray placeholder "dec" again,
            // replacing whatever text was left in it.
            toolStripTextBox1.Text = "dec";
            toolStripTextBox1.ForeColor = SystemColors.GrayText;
        }

        private void ToolStripTextBox1_GotFocus(object sender, EventArgs e) {
            // Gaining focus clears the box whether or not it held the placeholder. The normal text
            // color is restored so typed digits don't look like placeholder text.
            toolStripTextBox1.Text = "";
            toolStripTextBox1.ForeColor = SystemColors.WindowText;
        }

        private void toolStripTextBox1_KeyDown(object sender, KeyEventArgs e) {
            // Only Return commits the constant. Any other key is handled by the box as normal
            // typing.
            if (e.KeyCode == Keys.Return) {
                // textBox1's caret is read before anything changes. This is the decimal box, so
                // the constant is used as typed, with no suffix.
                int selptr = textBox1.SelectionStart;
                // The comma is added before the space. With both flags set, "10" becomes " 10, ",
                // and each flag also works on its own.
                if (bConstComma) toolStripTextBox1.Text += ", ";
                if (bSpase) toolStripTextBox1.Text = " " + toolStripTextBox1.Text;
                // The decorated text is written back into the box and then inserted. That way the
                // caret step below measures exactly what was inserted.
                textBox1.Text = textBox1.Text.Insert(selptr, toolStripTextBox1.Text);
                // For example, a caret at 4 and " 10, " (5 characters) leave the caret at 9.
                textBox1.SelectionStart = toolStripTextBox1.Text.Length + selptr;
                textBox1.SelectionLength = 0;
                textBox1.ScrollToCaret();
                // Closes the constant menu, then passes this menu's CONST item to
                // ProgEditorTakesKeysBack. The second-argument boxes pass cONSTToolStripMenuItem1
                // instead.
                contextMenuStripAddConst.Close();
                this.ProgEditorTakesKeysBack(cONSTToolStripMenuItem);
            }
        }
        //Edit constant
        private void ToolStripTextBox2_LostFocus(object sender, EventArgs e) {
            // The hex box shows "hex" as its gray placeholder once focus leaves.
            toolStripTextBox2.Text = "hex";
            toolStripTextBox2.ForeColor = SystemColors.GrayText;
        }

        private void ToolStripTextBox2_GotFocus(object sender, EventArgs e) {
            // Clearing on focus works the same way as in the decimal box.
            toolStripTextBox2.Text = "";
            toolStripTextBox2.ForeColor = SystemColors.WindowText;
        }

        private void toolStripTextBox2_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Return) {
                int selptr = textBox1.SelectionStart;
                // The "h" suffix is added first, so it follows the digits and comes before any
                // comma. With both flags set, "1F" becomes " 1Fh, ".
                toolStripTextBox2.Text += "h";
                if (bConstComma) toolStripTextBox2.Text += ", ";
                if (bSpase) toolStripTextBox2.Text = " " + toolStripTextBox2.Text;
                textBox1.Text = textBox1.Text.Insert(selptr, toolStripTextBox2.Text);
                // The caret lands after the whole decorated text. A caret at 0 plus the 6
                // characters of " 1Fh, " gives 6.
                textBox1.SelectionStart = toolStripTextBox2.Text.Length + selptr;
                textBox1.SelectionLength = 0;
                textBox1.ScrollToCaret();
                // The hex box closes the same menu and passes the same item as the decimal box,
                // since both first-argument boxes belong to contextMenuStripAddConst.
                contextMenuStripAddConst.Close();
                this.ProgEditorTakesKeysBack(cONSTToolStripMenuItem);
            }
        }
        //Edit constant2
        private void ToolStripTextBox3_LostFocus(object sender, EventArgs e) {
            // The second-argument pair mirrors the first, with the same "dec" and "hex"
            // placeholders.
            toolStripTextBox3.Text = "dec";
            toolStripTextBox3.ForeColor = SystemColors.GrayText;
        }

        private void ToolStripTextBox3_GotFocus(object sender, EventArgs e) {
            toolStripTextBox3.Text = "";
            toolStripTextBox3.ForeColor = SystemColors.WindowText;
        }

        private void toolStripTextBox3_KeyDown(object sender, KeyEventArgs e) {
            // Builds and inserts the text exactly as the first decimal box does. Only the menu it
            // closes and the item it passes on are different.
            if (e.KeyCode == Keys.Return) {
                int selptr = textBox1.SelectionStart;
                if (bConstComma) toolStripTextBox3.Text += ", ";
                if (bSpase) toolStripTextBox3.Text = " " + toolStripTextBox3.Text;
                textBox1.Text = textBox1.Text.Insert(selptr, toolStripTextBox3.Text);
                textBox1.SelectionStart = toolStripTextBox3.Text.Length + selptr;
                textBox1.SelectionLength = 0;
                textBox1.ScrollToCaret();
                // Closes contextMenuStripAddArg2, the menu these two boxes belong to.
                contextMenuStripAddArg2.Close();
                this.ProgEditorTakesKeysBack(cONSTToolStripMenuItem1);
            }
        }
        //Edit constant2
        private void ToolStripTextBox4_LostFocus(object sender, EventArgs e) {
            toolStripTextBox4.Text = "hex";
            toolStripTextBox4.ForeColor = SystemColors.GrayText;
        }

        private void ToolStripTextBox4_GotFocus(object sender, EventArgs e) {
            toolStripTextBox4.Text = "";
            toolStripTextBox4.ForeColor = SystemColors.WindowText;
        }

        private void toolStripTextBox4_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Return) {
                int selptr = textBox1.SelectionStart;
                // Uses the same order as the first hex box: suffix, then comma, then space.
                toolStripTextBox4.Text += "h";
                if (bConstComma) toolStripTextBox4.Text += ", ";
                if (bSpase) toolStripTextBox4.Text = " " + toolStripTextBox4.Text;
                textBox1.Text = textBox1.Text.Insert(selptr, toolStripTextBox4.Text);
                textBox1.SelectionStart = toolStripTextBox4.Text.Length + selptr;
                textBox1.SelectionLength = 0;
                textBox1.ScrollToCaret();
                contextMenuStripAddArg2.Close();
                // Passes cONSTToolStripMenuItem1, the item shared by both second-argument boxes.
                this.ProgEditorTakesKeysBack(cONSTToolStripMenuItem1);
            }
        }

        private void toolStripMenuItem2_Click(object sender, EventArgs e) {
            // Inserts only "@", so the address can be typed right after it.
            this.InstrMenuClick("@");
        }

        private void aDDToolStripMenuItem_Click(object sender, EventArgs e) {
            // The arithmetic items ADD, SUB, DIV and MUL insert their mnemonic with a trailing
            // space, ready for the destination operand.
            this.InstrMenuClick("ADD ");
        }

        private void aDDToolStripMenuItem_MouseHover(object sender, EventArgs e) {
            // The arithmetic hints use offset 0 like the basic items. Each \r\n puts one operand
            // option on its own line.
            this.ShowAddInstructionHint(sender, e,
"ADD [Destination], [Source]\r\nAdding two operands the result is placed in the destination. Options:\r\nSystem Register + Constant->System Register (ADD HR [500bh], 10000)\r\nSystem Register + Constant->System Register (ADD AX, 10000)\r\nModbus register + System register->Modbus register (ADD HR [500bh], CX)\r\nSystem register + Modbus register->System register (ADD BX, IR [3007h]).", 0);
        }

        private void aDDToolStripMenuItem_MouseLeave(object sender, EventArgs e) {
            this.toolStripMenuItem2_MouseLeave(sender, e);
        }

        private void sUBToolStripMenuItem_Click(object sender, EventArgs e) {
            this.InstrMenuClick("SUB ");
        }

        private void sUBToolStripMenuItem_MouseHover(object sender, EventArgs e) {
            this.ShowAddInstructionHint(sender, e,
"SUB [Destination], [Source]\r\nSubtracting two operands the result is placed in the destination. Options:\r\nSystem Register - Constant->System Register (SUB HR [500bh], 10000)\r\nSystem Register - Constant->System Register (SUB AX, 10000)\r\nModbus register - System register->Modbus register (SUB HR [500bh], CX)\r\nSystem Register - System register->System Register (SUB AX, BX)\r\nSystem register - Modbus register->System register (SUB BX, IR [3007h]).", 0);
        }

        private void sUBToolStripMenuItem_MouseLeave(object sender, EventArgs e) {
            this.toolStripMenuItem2_MouseLeave(sender, e);
        }
        private void dIVToolStripMenuItem_Click(object sender, EventArgs e) {
            this.InstrMenuClick("DIV ");
        }

        private void dIVToolStripMenuItem_MouseHover(object sender, EventArgs e) {
            this.ShowAddInstructionHint(sender, e,
"DIV [Destination], [Source]\r\nDividing two operands the result is placed in the destination. Options:\r\nSystem Register / Constant->System Register (DIV HR [500bh], 10000)\r\nSystem Register / Constant->System Register (DIV AX, 10000)\r\nModbus register / System register->Modbus register (DIV HR [500bh], CX)\r\nSystem Register / System register->System Register (DIV AX, BX)\r\nSystem register / Modbus register->System register (DIV BX, IR [3007h]).", 0);
        }

        private void dIVToolStripMenuItem_MouseLeave(object sender, EventArgs e) {
            this.toolStripMenuItem2_MouseLeave(sender, e);
        }

        private void mULToolStripMenuItem_Click(object sender, EventArgs e) {
            this.InstrMenuClick("MUL ");
        }

        private void mULToolStripMenuItem_MouseHover(object sender, EventArgs e) {
            this.ShowAddInstructionHint(sender, e,
"MUL [Destination], [Source]\r\nMultiplication two operands the result is placed in the destination. Options:\r\nSystem Register * Constant->System Register (MUL HR [500bh], 10000)\r\nSystem Register * Constant->System Register (MUL AX, 10000)\r\nModbus register * System register->Modbus register (MUL HR [500bh], CX)\r\nSystem Register * System register->System Register (MUL AX, BX)\r\nSystem register * Modbus register->System register (MUL BX, IR [3007h]).", 0);
        }
        private void mULToolStripMenuItem_MouseLeave(object sender, EventArgs e) {
            this.toolStripMenuItem2_MouseLeave(sender, e);
        }

        private void dMOVToolStripMenuItem_Click(object sender, EventArgs e) {
            // DMOV is inserted with a trailing space like MOV.
            this.InstrMenuClick("DMOV ");
        }

        private void dMOVToolStripMenuItem_MouseHover(object sender, EventArgs e) {
            // DMOV and the D-prefixed items after it pass their own Width as the offset, as ENDH
            // does. Their balloons are moved right by that width.
            this.ShowAddInstructionHint(sender, e,
"DMOV [Destination], [Source]\r\nCopies data from source to destination. Options:\r\nConstant->System Register (MOV AX, 10000)\r\nSystem register->Modbus register (MOV HR [5015h], CX)\r\nModbus register->System register (MOV BX, IR [3007h]).", dMOVToolStripMenuItem.Width);
        }
        private void dMOVToolStripMenuItem_MouseLeave(object sender, EventArgs e) {
            this.toolStripMenuItem2_MouseLeave(sender, e);
        }

        private void dJEToolStripMenuItem_Click(object sender, EventArgs e) {
            // Each D-prefixed jump inserts its mnemonic followed by a space for the address
            // operand.
            this.InstrMenuClick("DJE ");
        }

        private void dJEToolStripMenuItem_MouseHover(object sender, EventArgs e) {
            // Same hint placement as DMOV: the item's Width is added to the menu width plus 3.
            this.ShowAddInstructionHint(sender, e,
"DJE [Address]\r\nA conditional absolute jump to the specified address of the \r\nexecuting program. Transition condition: values in the system\r\nregisters GX|HX and IX|JX are equal.\r\nExample: DJE 100 - jump to address 100 if GX|HX is equal to IX|JX.", dJEToolStripMenuItem.Width);
        }

        /// <summary>
        /// Forwards to the shared cleanup, which hides and disposes the balloon.
        /// </summary>
        private void dJEToolStripMenuItem_MouseLeave(object sender, EventArgs e) {
            this.toolStripMenuItem2_MouseLeave(sender, e);
        }

        private void dRJEToolStripMenuItem_Click(object sender, EventArgs e) {
            this.InstrMenuClick("DRJE ");
        }

        private void dRJEToolStripMenuItem_MouseHover(object sender, EventArgs e) {
            this.ShowAddInstructionHint(sender, e,
"DRJE [Address]\r\nConditional relative jump from the current address of the \r\nexecuting program. Transition condition: values in the system\r\nregisters GX|HX and IX|JX are equal.\r\nExample: DRJE 100 - jump down to 100 addresses if GX|HX is equal to IX|JX.", dRJEToolStripMenuItem.Width);
        }

        private void dRJEToolStripMenuItem_MouseLeave(object sender, EventArgs e) {
            this.toolStripMenuItem2_MouseLeave(sender, e);
        }

        private void dJNEToolStripMenuItem_Click(object sender, EventArgs e) {
            this.InstrMenuClick("DJNE ");
        }

        private void dJNEToolStripMenuItem_MouseHover(object sender, EventArgs e) {
            this.ShowAddInstructionHint(sender, e,
"DJNE [Address]\r\nA conditional absolute jump to the specified address of the\r\nexecuting program. Transition condition: values in the\r\nsystem registers GX|HX and IX|JX are not equal.\r\nExample: DJNE 150 - jump to address 150 if GX|HX is not equal to IX|JX.", dJNEToolStripMenuItem.Width);
        }

        private void dJNEToolStripMenuItem_MouseLeave(object sender, EventArgs e) {
            this.toolStripMenuItem2_MouseLeave(sender, e);
        }

        private void dRJNEToolStripMenuItem_Click(object sender, EventArgs e) {
            this.InstrMenuClick("DRJNE ");
        }

        private void dRJNEToolStripMenuItem_MouseHover(object sender, EventArgs e) {
            // The R-prefixed D jumps use the same offset as the others, so every balloon in this
            // group lines up at the same X when the items are equally wide.
            this.ShowAddInstructionHint(sender, e,
"DRJNE [Address]\r\nConditional relative jump from the current address of the\r\nexecuting program. Transition condition: values in the\r\nsystem registers GX|HX and IX|JX are not equal.\r\nExample: DRJNE -150 - jump 150 addresses before the current\r\naddress if GX|HX is not equal to IX|JX.", dRJNEToolStripMenuItem.Width);
        }

        private void dRJNEToolStripMenuItem_MouseLeave(object sender, EventArgs e) {
            this.toolStripMenuItem2_MouseLeave(sender, e);
        }

        private void dJGToolStripMenuItem_Click(object sender, EventArgs e) {
            this.InstrMenuClick("DJG ");
        }

        private void dJGToolStripMenuItem_MouseHover(object sender, EventArgs e) {
            this.ShowAddInstructionHint(sender, e,
"DJG [Address]\r\nA conditional absolute jump to the specified address of the\r\nexecuting program. Transition condition: the value of the\r\nsystem register GX|HX is greater than the value of IX|JX.\r\nExample: DJG 30 - jump to address 30 if GX|HX is greater than IX|JX.", dJGToolStripMenuItem.Width);
        }
        private void dJGToolStripMenuItem_MouseLeave(object sender, EventArgs e) {
            this.toolStripMenuItem2_MouseLeave(sender, e);
        }

        private void dRJGToolStripMenuItem_Click(object sender, EventArgs e) {
            this.InstrMenuClick("DRJG ");
        }

        private void dRJGToolStripMenuItem_MouseHover(object sender, EventArgs e) {
            this.ShowAddInstructionHint(sender, e,
"DRJG [Address]\r\nConditional relative jump from the current address of the\r\nexecuting program. Transition condition: the value of the\r\nsystem register GX|HX is greater than the value of IX|JX.\r\nExample: DRJG -30 - jump 30 addresses before the current\r\naddress if GX|HX is greater than IX|JX.", dRJGToolStripMenuItem.Width);
        }

        private void dRJGToolStripMenuItem_MouseLeave(object sender, EventArgs e) {
            this.toolStripMenuItem2_MouseLeave(sender, e);
        }
        private void dJLToolStripMenuItem_Click(object sender, EventArgs e) {
            this.InstrMenuClick("DJL ");
        }

        private void dJLToolStripMenuItem_MouseHover(object sender, EventArgs e) {
            // DJL's hint is placed the same way as the other D-prefixed items.
            this.ShowAddInstructionHint(sender, e,
"DJL [Address]\r\nA conditional absolute jump to the specified address of the\r\nexecuting program. Transition condition: the value of the\r\nsystem register GX|HX is less than the value of IX|JX.\r\nExample: DJL 10 - jump to address 10 if GX|HX is less than IX|JX.", dJLToolStripMenuItem.Width);
        }

        private void dJLToolStripMenuItem_MouseLeave(object sender, EventArgs e) {
            this.toolStripMenuItem2_MouseLeave(sender, e);
        }

        private void dRJLToolStripMenuItem_Click(object sender, EventArgs e) {
            // Like every jump, DRJL is inserted with a space so the address can follow.
            this.InstrMenuClick("DRJL ");
        }

        private void dRJLToolStripMenuItem_MouseHover(object sender, EventArgs e) {
            this.ShowAddInstructionHint(sender, e,
"DRJL [Address]\r\nConditional relative jump from the current address of the\r\nexecuting program.Transition condition : the value of the\r\nsystem register GX|HX is less than the value of IX|JX.\r\nExample: DRJL 10 - jump down to 10 addresses if GX|HX is less than IX|JX.", dRJLToolStripMenuItem.Width);
        }

        private void dRJLToolStripMenuItem_MouseLeave(object sender, EventArgs e) {
            this.toolStripMenuItem2_MouseLeave(sender, e);
        }

        private void dADDToolStripMenuItem_Click(object sender, EventArgs e) {
            // DADD is inserted with a trailing space, like the other arithmetic mnemonics.
            this.InstrMenuClick("DADD ");
        }

        private void dADDToolStripMenuItem_MouseHover(object sender, EventArgs e) {
            // The offset is this item's Width, as for the other D-prefixed items. The hint lists
            // the operand options one per line.
            this.ShowAddInstructionHint(sender, e,
"DADD [Destination], [Source]\r\nAdding two operands the result is placed in the destination. Options:\r\nSystem Register + Constant->System Register (DADD HR [500Bh], 10000)\r\nSystem Register + Constant->System Register (DADD AX, 10000)\r\nModbus register + System register->Modbus register (DADD HR [500bh], CX)\r\nSystem register + Modbus register->System register (DADD BX, IR [3007h]).", dADDToolStripMenuItem.Width);
        }


    }
}
