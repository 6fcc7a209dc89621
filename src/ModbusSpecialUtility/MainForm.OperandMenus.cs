/*
 * Drives the editor's insert menus and status-bar error hint for a small register instruction
 * language. Instruction menu items hand a mnemonic to InstrMenuClick when clicked and hand a
 * syntax text to ShowAddInstructionHint when hovered. Operand menu items show balloon tips, and
 * the first operand menu's register items insert a register name into textBox1 at the caret. Every
 * operand tip shares the single field hint, so each hover first runs a leave handler to hide and
 * dispose the previous tip before it creates a new one. The status label uses its own field,
 * hintErr, and turns the bits of errCodeGlobal into a tooltip whose lines depend on hwMajorGlobal.
 */
using System;
using System.ComponentModel;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;
using System.IO.Ports;
using System.Security.Principal;
using System.Security;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Resources;

namespace ModbusSpecialUtility
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        #region add menu

        /// <summary>
        /// Leaving an instruction item goes to toolStripMenuItem2_MouseLeave, as does every other
        /// instruction item in this region, so whatever that handler does on leave applies to all
        /// of them alike.
        /// </summary>
        private void dADDToolStripMenuItem_MouseLeave ( object sender, EventArgs e )
        {
            toolStripMenuItem2_MouseLeave ( sender, e );
        }
        /// <summary>
        /// The mnemonic passed to InstrMenuClick ends in a space, so an operand inserted or typed
        /// next is already separated from it; the register inserts further down add no leading
        /// space of their own.
        /// </summary>
        private void dSUBToolStripMenuItem_Click ( object sender, EventArgs e )
        {
            InstrMenuClick ( "DSUB " );
        }

        private void dSUBToolStripMenuItem_MouseHover ( object sender, EventArgs e )
        {
            // The hint text follows one layout: the syntax line first, then a one-line
            // description, then one example per line, each naming the operand kinds and the
            // resulting destination.
            string strTemp = "DSUB [Destination], [Source]\r\nSubtracting two operands the result is placed in the destination. Options:\r\nSystem Register - Constant->System Register (DSUB HR [500bh], 10000)\r\nSystem Register - Constant->System Register (DSUB AX, 10000)\r\nModbus register - System register->Modbus register (DSUB HR [500bh] CX)\r\nSystem Register - System register->System Register (DSUB AX, BX)\r\nSystem register - Modbus register->System register (DSUB BX, IR [3007h]).";
            // D-prefixed items pass their own menu item Width to ShowAddInstructionHint, while the
            // unprefixed AND, OR, XOR, NOT, SHR and SHL items pass 0; keep the same pattern when
            // adding an item, because the helper receives this value as its last argument.
            ShowAddInstructionHint ( sender, e, strTemp, dSUBToolStripMenuItem.Width );
        }

        /// <summary>
        /// Same shared leave handler as the other instruction items.
        /// </summary>
        private void dSUBToolStripMenuItem_MouseLeave ( object sender, EventArgs e )
        {
            toolStripMenuItem2_MouseLeave ( sender, e );
        }
        /// <summary>
        /// Inserts the DDIV mnemonic the same way as the other instruction items.
        /// </summary>
        private void dDIVToolStripMenuItem_Click ( object sender, EventArgs e )
        {
            InstrMenuClick ( "DDIV " );
        }

        private void dDIVToolStripMenuItem_MouseHover ( object sender, EventArgs e )
        {
            // Same hint layout as DSUB, with "/" marking the operation between source and
            // destination.
            string strTemp = "DDIV [Destination], [Source]\r\nDividing two operands the result is placed in the destination. Options:\r\nSystem Register / Constant->System Register (DDIV HR [500bh], 10000)\r\nSystem Register / Constant->System Register (DDIV AX, 10000)\r\nModbus register / System register->Modbus register (DDIV HR [500bh], CX)\r\nSystem Register / System register->System Register (DDIV AX, BX)\r\nSystem register / Modbus register->System register (DDIV BX, IR [3007h]).";
            ShowAddInstructionHint ( sender, e, strTemp, dDIVToolStripMenuItem.Width );
        }

        private void dDIVToolStripMenuItem_MouseLeave ( object sender, EventArgs e )
        {
            toolStripMenuItem2_MouseLeave ( sender, e );
        }

        /// <summary>
        /// Inserts the DMUL mnemonic through the shared InstrMenuClick path.
        /// </summary>
        private void dMULToolStripMenuItem_Click ( object sender, EventArgs e )
        {
            InstrMenuClick ( "DMUL " );
        }

        private void dMULToolStripMenuItem_MouseHover ( object sender, EventArgs e )
        {
            // Same hint layout, with "*" marking the operation.
            string strTemp = "DMUL [Destination], [Source]\r\nMultiplication two operands the result is placed in the destination. Options:\r\nSystem Register * Constant->System Register (DMUL HR [500bh], 10000)\r\nSystem Register * Constant->System Register (DMUL AX, 10000)\r\nModbus register * System register->Modbus register (DMUL HR [500bh], CX)\r\nSystem Register * System register->System Register (DMUL AX, BX)\r\nSystem register * Modbus register->System register (DMUL BX, IR [3007h]).";
            ShowAddInstructionHint ( sender, e, strTemp, dMULToolStripMenuItem.Width );
        }

        private void dMULToolStripMenuItem_MouseLeave ( object sender, EventArgs e )
        {
            toolStripMenuItem2_MouseLeave ( sender, e );
        }

        /// <summary>
        /// AND is one of the unprefixed mnemonics; on click it follows the same path as the
        /// D-prefixed ones.
        /// </summary>
        private void aNDToolStripMenuItem_Click ( object sender, EventArgs e )
        {
            InstrMenuClick ( "AND " );
        }

        private void aNDToolStripMenuItem_MouseHover ( object sender, EventArgs e )
        {
            // The AND hint lists four operand combinations, one fewer than the arithmetic hints,
            // because it has no system-register-to-system-register example.
            string strTemp = "AND [Destination], [Source]\r\nThe operation of a bitwise AND two operands the result is placed in the destination. Options:\r\nSystem Register & Constant->System Register (AND HR [500bh], 10000)\r\nSystem Register & Constant->System Register (AND AX, 10000)\r\nModbus register & System register->Modbus register (AND HR [500bh] CX)\r\nSystem register & Modbus register->System register (AND BX, IR [3007h]).";
            // Unlike the D-prefixed items, this passes 0 instead of the item's Width.
            ShowAddInstructionHint ( sender, e, strTemp, 0 );
        }

        private void aNDToolStripMenuItem_MouseLeave ( object sender, EventArgs e )
        {
            toolStripMenuItem2_MouseLeave ( sender, e );
        }

        /// <summary>
        /// Inserts the OR mnemonic through InstrMenuClick.
        /// </summary>
        private void oRToolStripMenuItem_Click ( object sender, EventArgs e )
        {
            InstrMenuClick ( "OR " );
        }

        private void oRToolStripMenuItem_MouseHover ( object sender, EventArgs e )
        {
            // The OR hint uses "|" for the operation and has the same four example lines as AND.
            string strTemp = "OR [Destination], [Source]\r\nOperation of bitwise OR two operands the result is placed in the destination. Options:\r\nSystem Register | Constant->System Register (OR HR [500bh], 10000)\r\nSystem Register | Constant->System Register (OR AX, 10000)\r\nModbus register | System register->Modbus register (OR HR [500bh], CX)\r\nSystem register | Modbus register->System register (OR BX, IR [3007h]).";
            // Passes 0 as the last argument, like the other unprefixed mnemonics.
            ShowAddInstructionHint ( sender, e, strTemp, 0 );
        }

        private void oRToolStripMenuItem_MouseLeave ( object sender, EventArgs e )
        {
            toolStripMenuItem2_MouseLeave ( sender, e );
        }

        /// <summary>
        /// Inserts the XOR mnemonic through InstrMenuClick.
        /// </summary>
        private void xORToolStripMenuItem_Click ( object sender, EventArgs e )
        {
            InstrMenuClick ( "XOR " );
        }

        private void xORToolStripMenuItem_MouseHover ( object sender, EventArgs e )
        {
            // The XOR hint uses "^" for the operation and has the same four example lines as AND
            // and OR.
            string strTemp = "XOR [Destination], [Source]\r\nOperation of bitwise XOR two operands the result is placed in the destination. Options:\r\nSystem Register ^ Constant->System Register (XOR HR [500bh], 10000)\r\nSystem Register ^ Constant->System Register (XOR AX, 10000)\r\nModbus register ^ System register->Modbus register (XOR HR [500bh], CX)\r\nSystem register ^ Modbus register->System register (XOR BX, IR [3007h]).";
            ShowAddInstructionHint ( sender, e, strTemp, 0 );
        }

        private void xORToolStripMenuItem_MouseLeave ( object sender, EventArgs e )
        {
            toolStripMenuItem2_MouseLeave ( sender, e );
        }

        /// <summary>
        /// NOT takes a single operand; the trailing space still separates the mnemonic from it.
        /// </summary>
        private void nOTToolStripMenuItem_Click ( object sender, EventArgs e )
        {
            InstrMenuClick ( "NOT " );
        }

        private void nOTToolStripMenuItem_MouseHover ( object sender, EventArgs e )
        {
            // The hint shows the one-operand form: a Modbus register or a system register is
            // inverted in place.
            string strTemp = "NOT [Operand]\r\nThe operation of bitwise inversion of the operand. Options:\r\n~Modbus register -> Modbus register (NOT HR [500bh])\r\n~System register -> System register (NOT BX).";
            ShowAddInstructionHint ( sender, e, strTemp, 0 );
        }

        private void nOTToolStripMenuItem_MouseLeave ( object sender, EventArgs e )
        {
            toolStripMenuItem2_MouseLeave ( sender, e );
        }

        /// <summary>
        /// DAND is the D-prefixed counterpart of AND and differs only in the mnemonic and the width
        /// argument.
        /// </summary>
        private void dANDToolStripMenuItem_Click ( object sender, EventArgs e )
        {
            InstrMenuClick ( "DAND " );
        }

        private void dANDToolStripMenuItem_MouseHover ( object sender, EventArgs e )
        {
            string strTemp = "DAND [Destination], [Source]\r\nThe operation of a bitwise AND two operands the result is placed in the destination. Options:\r\nSystem Register & Constant->System Register (DAND HR [500bh], 10000)\r\nSystem Register & Constant->System Register (DAND AX, 10000)\r\nModbus register & System register->Modbus register (DAND HR [500bh] CX)\r\nSystem register & Modbus register->System register (DAND BX, IR [3007h]).";
            // Passes the item's Width, unlike the AND item, which passes 0.
            ShowAddInstructionHint ( sender, e, strTemp, dANDToolStripMenuItem.Width );
        }

        private void dANDToolStripMenuItem_MouseLeave ( object sender, EventArgs e )
        {
            toolStripMenuItem2_MouseLeave ( sender, e );
        }

        /// <summary>
        /// DOR is the D-prefixed counterpart of OR.
        /// </summary>
        private void dORToolStripMenuItem_Click ( object sender, EventArgs e )
        {
            InstrMenuClick ( "DOR " );
        }

        private void dORToolStripMenuItem_MouseHover ( object sender, EventArgs e )
        {
            string strTemp = "DOR [Destination], [Source]\r\nOperation of bitwise OR two operands the result is placed in the destination. Options:\r\nSystem Register | Constant->System Register (DOR HR [500bh], 10000)\r\nSystem Register | Constant->System Register (DOR AX, 10000)\r\nModbus register | System register->Modbus register (DOR HR [500bh], CX)\r\nSystem register | Modbus register->System register (DOR BX, IR [3007h]).";
            ShowAddInstructionHint ( sender, e, strTemp, dORToolStripMenuItem.Width );
        }

        private void dORToolStripMenuItem_MouseLeave ( object sender, EventArgs e )
        {
            toolStripMenuItem2_MouseLeave ( sender, e );
        }

        /// <summary>
        /// DXOR is the D-prefixed counterpart of XOR.
        /// </summary>
        private void dXORToolStripMenuItem_Click ( object sender, EventArgs e )
        {
            InstrMenuClick ( "DXOR " );
        }

        private void dXORToolStripMenuItem_MouseHover ( object sender, EventArgs e )
        {
            string strTemp = "DXOR [Destination], [Source]\r\nOperation of bitwise XOR two operands the result is placed in the destination. Options:\r\nSystem Register ^ Constant->System Register (DXOR HR [500bh], 10000)\r\nSystem Register ^ Constant->System Register (DXOR AX, 10000)\r\nModbus register ^ System register->Modbus register (DXOR HR [500bh], CX)\r\nSystem register ^ Modbus register->System register (DXOR BX, IR [3007h]).";
            ShowAddInstructionHint ( sender, e, strTemp, dXORToolStripMenuItem.Width );
        }

        private void dXORToolStripMenuItem_MouseLeave ( object sender, EventArgs e )
        {
            toolStripMenuItem2_MouseLeave ( sender, e );
        }

        /// <summary>
        /// DNOT is the one-operand D-prefixed counterpart of NOT.
        /// </summary>
        private void dNOTToolStripMenuItem_Click ( object sender, EventArgs e )
        {
            InstrMenuClick ( "DNOT " );
        }

        private void dNOTToolStripMenuItem_MouseHover ( object sender, EventArgs e )
        {
            string strTemp = "DNOT [Operand]\r\nThe operation of bitwise inversion of the operand. Options:\r\n~Modbus register -> Modbus register (DNOT HR [500bh])\r\n~System register -> System register (DNOT BX).";
            // Passes its own Width, like the other D-prefixed items.
            ShowAddInstructionHint ( sender, e, strTemp, dNOTToolStripMenuItem.Width );
        }

        private void dNOTToolStripMenuItem_MouseLeave ( object sender, EventArgs e )
        {
            toolStripMenuItem2_MouseLeave ( sender, e );
        }

        /// <summary>
        /// SHR takes an operand and a shift count; the example shift count in the hint is a
        /// constant.
        /// </summary>
        private void sHRToolStripMenuItem_Click ( object sender, EventArgs e )
        {
            InstrMenuClick ( "SHR " );
        }

        private void sHRToolStripMenuItem_MouseHover ( object sender, EventArgs e )
        {
            // The shift hints end with a trailing line break, which the other instruction hints do
            // not have.
            string strTemp = "SHR [Operand], [Shift]\r\nBit shift operation to the right. Options:\r\nSystem Register << Constant->System Register (SHR HR [500bh], 2)\r\nSystem Register << Constant->System Register (SHR AX, 2)\r\n";
            ShowAddInstructionHint ( sender, e, strTemp, 0 );
        }

        private void sHRToolStripMenuItem_MouseLeave ( object sender, EventArgs e )
        {
            toolStripMenuItem2_MouseLeave ( sender, e );
        }

        /// <summary>
        /// SHL is inserted through InstrMenuClick like every other mnemonic.
        /// </summary>
        private void sHLToolStripMenuItem_Click ( object sender, EventArgs e )
        {
            InstrMenuClick ( "SHL " );
        }

        private void sHLToolStripMenuItem_MouseHover ( object sender, EventArgs e )
        {
            string strTemp = "SHL [Operand], [Shift]\r\nBit shift left operation. Options:\r\nSystem Register << Constant->System Register (SHL HR [500bh], 2)\r\nSystem Register << Constant->System Register (SHL AX, 2)\r\n";
            ShowAddInstructionHint ( sender, e, strTemp, 0 );
        }

        private void sHLToolStripMenuItem_MouseLeave ( object sender, EventArgs e )
        {
            toolStripMenuItem2_MouseLeave ( sender, e );
        }

        /// <summary>
        /// DSHR is the D-prefixed counterpart of SHR.
        /// </summary>
        private void dSHRToolStripMenuItem_Click ( object sender, EventArgs e )
        {
            InstrMenuClick ( "DSHR " );
        }

        private void dSHRToolStripMenuItem_MouseHover ( object sender, EventArgs e )
        {
            string strTemp = "DSHR [Operand], [Shift]\r\nBit shift operation to the right. Options:\r\nSystem Register >> Constant->System Register (DSHR HR [500bh], 2)\r\nSystem Register >> Constant->System Register (DSHR AX, 2)\r\n";
            // Passes its own Width, like the other D-prefixed items.
            ShowAddInstructionHint ( sender, e, strTemp, dSHRToolStripMenuItem.Width );
        }

        private void dSHRToolStripMenuItem_MouseLeave ( object sender, EventArgs e )
        {
            toolStripMenuItem2_MouseLeave ( sender, e );
        }

        /// <summary>
        /// DSHL is the D-prefixed counterpart of SHL.
        /// </summary>
        private void dSHLToolStripMenuItem_Click ( object sender, EventArgs e )
        {
            InstrMenuClick ( "DSHL " );
        }

        private void dSHLToolStripMenuItem_MouseHover ( object sender, EventArgs e )
        {
            string strTemp = "DSHL [Operand], [Shift]\r\nBit shift left operation. Options:\r\nSystem Register << Constant->System Register (DSHL HR [500bh], 2)\r\nSystem Register << Constant->System Register (DSHL AX, 2)\r\n";
            ShowAddInstructionHint ( sender, e, strTemp, dSHLToolStripMenuItem.Width );
        }

        private void dSHLToolStripMenuItem_MouseLeave ( object sender, EventArgs e )
        {
            toolStripMenuItem2_MouseLeave ( sender, e );
        }
        /// <summary>
        /// Runs each time the second-operand menu is about to open, so the visibility follows the
        /// current value of bNoConst rather than the value it had when the menu was built.
        /// </summary>
        private void contextMenuStripAddArg2_Opening ( object sender, System.ComponentModel.CancelEventArgs e )
        {
            // When bNoConst is true, this line and the ones below it hide the constant item, both
            // separators, the DI, CL, IR and HR items and the two text boxes; when it is false,
            // they all show again. No item is left out, so a later call reverses an earlier one
            // completely.
            cONSTToolStripMenuItem1.Visible = !bNoConst;
            toolStripSeparator5.Visible = !bNoConst;
            toolStripSeparator4.Visible = !bNoConst;
            dIToolStripMenuItem.Visible = !bNoConst;
            cLToolStripMenuItem1.Visible = !bNoConst;
            iRToolStripMenuItem.Visible = !bNoConst;
            hRToolStripMenuItem1.Visible = !bNoConst;
            toolStripTextBox3.Visible = !bNoConst;
            toolStripTextBox4.Visible = !bNoConst;
        }
        #endregion

        #region Add second additive menu

        /// <summary>
        /// Operand hover tips for the second-operand menu all follow the same steps: clear any
        /// existing tip, build a new balloon ToolTip, place it at the cursor and show the text.
        /// </summary>
        private void aXToolStripMenuItem1_MouseHover ( object sender, EventArgs e )
        {
            // Removes any tip still stored in hint. Without this, the field would be overwritten
            // and the old ToolTip would stay on screen undisposed.
            aXToolStripMenuItem1_MouseLeave ( sender, e );

            this.hint = new ToolTip ();
            this.hint.IsBalloon = true;
            this.hint.ToolTipIcon = ToolTipIcon.Info;
            // Cursor.Position is in screen coordinates; PointToClient converts it to this form's
            // client coordinates, which is what Show expects with the form as its window.
            Point position = Cursor.Position;
            Point p = this.PointToClient ( position );
            // An empty Show comes before the real one at the same control and point; the second
            // call is the one that carries the message. Keep the two calls together and in this
            // order.
            this.hint.Show ( String.Empty, this, p );
            this.hint.Show ( "System register. AX ... JX write modbus\r\nconstants and registers is available.", this, p );
        }

        /// <summary>
        /// Shared teardown for the second-operand tips, and the first step of each hover handler in
        /// that menu.
        /// </summary>
        private void aXToolStripMenuItem1_MouseLeave ( object sender, EventArgs e )
        {
            // The null check lets this run on a leave without any earlier hover, and setting the
            // field to null afterwards makes a second call do nothing.
            if ( this.hint != null )
            {
                // Hiding before Dispose takes the balloon off the form before its resources are
                // released.
                this.hint.Hide ( this );
                this.hint.Dispose ();
                this.hint = null;
            }

        }

        /// <summary>
        /// Shows the DI operand tip; it first clears the shared hint field through the second
        /// menu's leave handler.
        /// </summary>
        private void dIToolStripMenuItem_MouseHover ( object sender, EventArgs e )
        {
            aXToolStripMenuItem1_MouseLeave ( sender, e );

            this.hint = new ToolTip ();
            this.hint.IsBalloon = true;
            this.hint.ToolTipIcon = ToolTipIcon.Info;
            Point position = Cursor.Position;
            Point p = this.PointToClient ( position );
            this.hint.Show ( String.Empty, this, p );
            this.hint.Show ( "Discrete Inputs / DI[Address]\r\nReading the value of a discrete input.\r\nThe value in square brackets is the \r\naddress of the Modbus object.", this, p );
        }

        /// <summary>
        /// Shows the CL operand tip with the same clear-then-create steps.
        /// </summary>
        private void cLToolStripMenuItem1_MouseHover ( object sender, EventArgs e )
        {
            aXToolStripMenuItem1_MouseLeave ( sender, e );

            this.hint = new ToolTip ();
            this.hint.IsBalloon = true;
            this.hint.ToolTipIcon = ToolTipIcon.Info;
            Point position = Cursor.Position;
            Point p = this.PointToClient ( position );
            this.hint.Show ( String.Empty, this, p );
            this.hint.Show ( "Coils / CL[Address]\r\nRead discrete output value.\r\n.\r\nThe value in square brackets is the \r\naddress of the Modbus object.", this, p );
        }

        /// <summary>
        /// Shows the IR operand tip with the same clear-then-create steps.
        /// </summary>
        private void iRToolStripMenuItem_MouseHover ( object sender, EventArgs e )
        {
            aXToolStripMenuItem1_MouseLeave ( sender, e );

            this.hint = new ToolTip ();
            this.hint.IsBalloon = true;
            this.hint.ToolTipIcon = ToolTipIcon.Info;
            Point position = Cursor.Position;
            Point p = this.PointToClient ( position );
            this.hint.Show ( String.Empty, this, p );
            this.hint.Show ( "Input Registers / IR[Address]\r\nReading the value of the input register.\r\nThe value in square brackets is the \r\naddress of the Modbus object.", this, p );
        }

        /// <summary>
        /// Shows the HR operand tip with the same clear-then-create steps.
        /// </summary>
        private void hRToolStripMenuItem1_MouseHover ( object sender, EventArgs e )
        {
            aXToolStripMenuItem1_MouseLeave ( sender, e );

            this.hint = new ToolTip ();
            this.hint.IsBalloon = true;
            this.hint.ToolTipIcon = ToolTipIcon.Info;
            Point position = Cursor.Position;
            Point p = this.PointToClient ( position );
            this.hint.Show ( String.Empty, this, p );
            this.hint.Show ( "Holding Registers / HR[Address]\r\nRead the value of the output register.\r\nThe value in square brackets is the \r\naddress of the Modbus object.", this, p );
        }

        #endregion

        #region Add first additive menu

        /// <summary>
        /// The first-operand menu uses its own leave handler for clearing, but it writes to the
        /// same hint field as the second menu, so a tip from either menu is removed by whichever
        /// hover comes next.
        /// </summary>
        private void aXToolStripMenuItem_MouseHover ( object sender, System.EventArgs e )
        {
            // Clears the previous tip so only one ToolTip instance is ever alive in hint.
            aXToolStripMenuItem_MouseLeave ( sender, e );

            this.hint = new ToolTip ();
            this.hint.IsBalloon = true;
            this.hint.ToolTipIcon = ToolTipIcon.Info;
            Point position = Cursor.Position;
            Point p = this.PointToClient ( position );
            // Same empty-then-real Show pair as the second-operand tips.
            this.hint.Show ( String.Empty, this, p );
            this.hint.Show ( "System register. AX ... GX write modbus\r\nconstants and registers is available.", this, p );
        }

        /// <summary>
        /// Same teardown as aXToolStripMenuItem1_MouseLeave; both act on the one shared hint field.
        /// </summary>
        private void aXToolStripMenuItem_MouseLeave ( object sender, EventArgs e )
        {
            if ( this.hint != null )
            {
                this.hint.Hide ( this );
                this.hint.Dispose ();
                this.hint = null;
            }
        }

        /// <summary>
        /// Shows the CL tip for the first-operand menu.
        /// </summary>
        private void cLToolStripMenuItem_MouseHover ( object sender, EventArgs e )
        {
            aXToolStripMenuItem_MouseLeave ( sender, e );

            this.hint = new ToolTip ();
            this.hint.IsBalloon = true;
            this.hint.ToolTipIcon = ToolTipIcon.Info;
            Point position = Cursor.Position;
            Point p = this.PointToClient ( position );
            this.hint.Show ( String.Empty, this, p );
            this.hint.Show ( "Coils / CL[Address]\r\nReading the value of a discrete output.\r\nThe value in square brackets is the \r\naddress of the Modbus object.", this, p );
        }

        /// <summary>
        /// Shows the HR tip for the first-operand menu.
        /// </summary>
        private void hRToolStripMenuItem_MouseHover ( object sender, EventArgs e )
        {
            aXToolStripMenuItem_MouseLeave ( sender, e );

            this.hint = new ToolTip ();
            this.hint.IsBalloon = true;
            this.hint.ToolTipIcon = ToolTipIcon.Info;
            Point position = Cursor.Position;
            Point p = this.PointToClient ( position );
            this.hint.Show ( String.Empty, this, p );
            this.hint.Show ( "Holding Registers / HR[Address]\r\nRead the value of the output register.\r\nThe value in square brackets is the \r\naddress of the Modbus object.", this, p );
        }

        #endregion

        #region Отображение причин ошибки

        /// <summary>
        /// Builds the error/warning tooltip for the status label. It always removes any previous
        /// one first, then fills it from errCodeGlobal using the bit list that matches
        /// hwMajorGlobal.
        /// </summary>
        private void toolStripStatusLabel4_MouseHover ( object sender, EventArgs e )
        {
            // A null sender makes the leave handler skip its "cursor still inside" check, so the
            // old hintErr is always disposed here before a new one is made.
            toolStripStatusLabel4_MouseLeave ( null, e );
            // A hidden label gets no cursor change and no tooltip.
            if ( toolStripStatusLabel4.Visible )
            {
                this.Cursor = Cursors.Hand;
                this.hintErr = new System.Windows.Forms.ToolTip ();
                // Any bit in the low twelve (mask 0x0FFF) makes the tip an Error; only bits 12 to
                // 15 make it a Warning. Example: 0x1000 & 0x0FFF = 0, so the title is Warning;
                // 0x1001 & 0x0FFF = 1, so the title is Error.
                if ( ( errCodeGlobal & 0x0FFF ) != 0 )
                {
                    this.hintErr.ToolTipTitle = "Error";
                    this.hintErr.ToolTipIcon = ToolTipIcon.Error;
                }
                else
                {
                    this.hintErr.ToolTipTitle = "Warning";
                    this.hintErr.ToolTipIcon = ToolTipIcon.Warning;
                }

                    // This point is used only as a starting value; the branches below replace it
                    // with HintErrPoint before showing.
                    Point position = Cursor.Position;
                Point p = this.statusStrip1.PointToClient ( position );

                // hwMajorGlobal selects the bit list. For any value other than 1000, 1001 and
                // 1002, nothing is shown, but the hand cursor and the unshown hintErr stay until
                // the next leave.
                switch ( hwMajorGlobal )
                {
                    case 1000:

                        // Starting from null is fine because C# string concatenation treats null
                        // as empty. Each set bit appends its own line in ascending bit order.
                        // Example: 0x0021 gives the bit 0 line, then the bit 5 line.
                        string strErrTemp = null;
                        if ( ( errCodeGlobal & 0x0001 ) != 0 )
                        {
                            strErrTemp += "0 bit [0001h] -  out of the supply voltage range\r\n";
                        }
                        if ( ( errCodeGlobal & 0x0002 ) != 0 )
                        {
                            strErrTemp += "1 bit [0002h] - short circuit of the motor windings\r\n";
                        }
                        if ( ( errCodeGlobal & 0x0004 ) != 0 )
                        {
                            strErrTemp += "2 bit [0004h] - overheating of the brake circuit\r\n";
                        }
                        if ( ( errCodeGlobal & 0x0008 ) != 0 )
                        {
                            strErrTemp += "3 bit [0008h] - overheating of the power circuit\r\n";
                        }
                        if ( ( errCodeGlobal & 0x0010 ) != 0 )
                        {
                            strErrTemp += "4 bit [0010h] - Hall sensors connecting error\r\n";
                        }
                        if ( ( errCodeGlobal & 0x0020 ) != 0 )
                        {
                            strErrTemp += "5 bit [0020h] - emergency stop\r\n";
                        }
                        if ( ( errCodeGlobal & 0x0040 ) != 0 )
                        {
                            strErrTemp += "6 bit [0040h] - MCU overheating\r\n";
                        }
                        if ( ( errCodeGlobal & 0x0080 ) != 0 )
                        {
                            strErrTemp += "7 bit [0080h] - test control program\r\n";
                        }
                        if ( ( errCodeGlobal & 0x0100 ) != 0 )
                        {
                            strErrTemp += "8 bit [0100h] - user program execution error\r\n";
                        }
                        if ( ( errCodeGlobal & 0x0200 ) != 0 )
                        {
                            strErrTemp += "9 bit [0200h] - error reading or writing settings\r\n";
                        }
                        if ( ( errCodeGlobal & 0x0400 ) != 0 )
                        {
                            strErrTemp += "10 bit [0400h] -  error in the operation of the output transistor switches\r\n";
                        }
                        // This list goes straight from bit 10 to bit 12 and stops at bit 14; bits
                        // 11 and 15 add no line for this hardware value.
                        if ( ( errCodeGlobal & 0x1000 ) != 0 )
                        {
                            strErrTemp += "12 bit [1000h] - warning about the impossibility of calculating the stopping point\r\n";
                        }
                        if ( ( errCodeGlobal & 0x2000 ) != 0 )
                        {
                            strErrTemp += "13 bit [2000h] - warning about an attempt to write to the register a value that is out of range\r\n";
                        }
                        if ( ( errCodeGlobal & 0x4000 ) != 0 )
                        {
                            strErrTemp += "14 bit [4000h] - RS-485 transmitting parity error\r\n";
                        }

                        // The tip is shown only when some bit is set. Because the bit 0 to 15
                        // flags, with gaps, are tested separately, a code whose set bits all lack
                        // a line still shows just the reset line.
                        if ( errCodeGlobal != 0 )
                        {
                            strErrTemp += "\r\nClick the left mouse button to reset.";
                            // The position is computed from the final text so the tip's measured
                            // size includes every line and the reset note.
                            p = this.HintErrPoint ( strErrTemp );
                            // Same empty-then-real Show pair as the operand tips, here with
                            // statusStrip1 as the window.
                            this.hintErr.Show ( String.Empty, this.statusStrip1, p );
                            this.hintErr.Show ( strErrTemp, this.statusStrip1, p );
                        }
                        break;

                    // 1001 and 1002 share one list, which covers all sixteen bits, 0 through 15.
                    case 1001:
                    case 1002:

                        // The variable is reused from the 1000 case and must be reset to null here
                        // so no earlier text carries over.
                        strErrTemp = null;
                        if ( ( errCodeGlobal & 0x0001 ) != 0 )
                        {
                            strErrTemp += "0 bit [0001h] -  out of the supply voltage range\r\n";
                        }
                        if ( ( errCodeGlobal & 0x0002 ) != 0 )
                        {
                            strErrTemp += "1 bit [0002h] - short circuit of the motor windings\r\n";
                        }
                        if ( ( errCodeGlobal & 0x0004 ) != 0 )
                        {
                            strErrTemp += "2 bit [0004h] - overheating of the brake circuit\r\n";
                        }
                        if ( ( errCodeGlobal & 0x0008 ) != 0 )
                        {
                            strErrTemp += "3 bit [0008h] - overheating of the power circuit\r\n";
                        }
                        if ( ( errCodeGlobal & 0x0010 ) != 0 )
                        {
                            strErrTemp += "4 bit [0010h] - Hall sensors connecting error\r\n";
                        }
                        if ( ( errCodeGlobal & 0x0020 ) != 0 )
                        {
                            strErrTemp += "5 bit [0020h] - emergency stop\r\n";
                        }
                        if ( ( errCodeGlobal & 0x0040 ) != 0 )
                        {
                            strErrTemp += "6 bit [0040h] - MCU overheating\r\n";
                        }
                        if ( ( errCodeGlobal & 0x0080 ) != 0 )
                        {
                            strErrTemp += "7 bit [0080h] - test control program\r\n";
                        }
                        if ( ( errCodeGlobal & 0x0100 ) != 0 )
                        {
                            strErrTemp += "8 bit [0100h] - user program execution error\r\n";
                        }
                        if ( ( errCodeGlobal & 0x0200 ) != 0 )
                        {
                            strErrTemp += "9 bit [0200h] - error reading or writing settings\r\n";
                        }
                        if ( ( errCodeGlobal & 0x0400 ) != 0 )
                        {
                            strErrTemp += "10 bit [0400h] - error in the operation of the output transistor switches\r\n";
                        }
                        if ( ( errCodeGlobal & 0x0800 ) != 0 )
                        {
                            strErrTemp += "11 bit [0800h] - consumption current limit is exceeded\r\n";
                        }
                        if ( ( errCodeGlobal & 0x1000 ) != 0 )
                        {
                            strErrTemp += "12 bit [1000h] - warning about the impossibility of calculating the stopping point\r\n";
                        }
                        if ( ( errCodeGlobal & 0x2000 ) != 0 )
                        {
                            strErrTemp += "13 bit [2000h] - warning about an attempt to write to the register a value that is out of range\r\n";
                        }
                        if ( ( errCodeGlobal & 0x4000 ) != 0 )
                        {
                            strErrTemp += "14 bit [4000h] - RS-485 transmitting parity error\r\n";
                        }
                        if ( ( errCodeGlobal & 0x8000 ) != 0 )
                        {
                            strErrTemp += "15 bit [8000h] - using positioning mode with less than two Hall sensors\r\n";
                        }
                        // Same show condition and placement as the 1000 case.
                        if ( errCodeGlobal != 0 )
                        {
                            strErrTemp += "\r\nClick the left mouse button to reset.";
                            p = this.HintErrPoint ( strErrTemp );
                            this.hintErr.Show ( string.Empty, this.statusStrip1, p );
                            this.hintErr.Show ( strErrTemp, this.statusStrip1, p );
                        }
                       break;
                }
            }
        }

        /// <summary>
        /// Removes the error tooltip and restores the default cursor, unless a real leave event
        /// arrives while the pointer is still over the label.
        /// </summary>
        private void toolStripStatusLabel4_MouseLeave ( object sender, EventArgs e )
        {
            // ToolStripItem.Bounds is in the strip's client coordinates, so the cursor is
            // converted with statusStrip1.PointToClient before the test. A null sender (the call
            // from the hover handler) skips this check.
            if ( sender != null && this.toolStripStatusLabel4.Bounds.Contains ( this.statusStrip1.PointToClient ( Cursor.Position ) ) )
            {
                return;
            }
            // The null check and the reset to null make repeated leaves harmless and allow the
            // hover handler to call this every time.
            if ( this.hintErr != null )
            {
                this.hintErr.Hide ( this.statusStrip1 );
                this.hintErr.Dispose ();
                this.hintErr = null;
            }
            // Runs even when there was no tooltip, so the hand cursor set on hover is always
            // undone here.
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Where the error hint is shown: above the status strip at its right end, so that it covers
        /// neither the indicator nor runs off the window; its size comes from a cancelled popup.
        /// </summary>
        private Point HintErrPoint ( string text )
        {
            // Stays Empty until the Popup handler writes to it; the lambda captures this local so
            // it can hand the measured size back.
            Size size = Size.Empty;
            // Cancelling the popup stops the text from being displayed, while ToolTipSize still
            // reports how large it would have been. The code relies on Popup being raised within
            // the Show call below.
            PopupEventHandler measure = ( s, a ) => { size = a.ToolTipSize; a.Cancel = true; };
            // Requires hintErr to exist already; the hover handler creates it before calling here.
            this.hintErr.Popup += measure;
            this.hintErr.Show ( text, this.statusStrip1, Point.Empty );
            // Detached straight away so the later real Show calls are neither measured nor
            // cancelled.
            this.hintErr.Popup -= measure;
            // Example: a strip 800 wide and a tip 300 by 120 give (500, -120), which places the
            // tip above the strip and flush with its right edge. A tip 900 wide gives x = 800 -
            // 900 = -100, clamped to 0.
            return new Point ( Math.Max ( 0, this.statusStrip1.Width - size.Width ), -size.Height );
        }

        #endregion

        #region первый дополнительный 

        /// <summary>
        /// Inserts a register name at the caret in textBox1. When namberOfArg is 2 it adds ", "
        /// after the name so the second operand can follow. Any selected text is left in place, not
        /// replaced.
        /// </summary>
        private void aXToolStripMenuItem_Click ( object sender, System.EventArgs e )
        {
            // The caret is read before Text is reassigned, because setting Text resets the
            // selection.
            int firstChar = this.textBox1.SelectionStart;
            if ( this.namberOfArg == 2 )
            {
                // Example: Text "DSUB " with the caret at 5 becomes "DSUB AX, ", and the caret
                // moves to 9, just after the comma and space.
                this.textBox1.Text = this.textBox1.Text.Insert ( firstChar, "AX, " );
                // 4 is the length of "AX, "; change it together with the inserted text.
                this.textBox1.SelectionStart = ( firstChar + 4 );
            }
            else
            {
                this.textBox1.Text = this.textBox1.Text.Insert ( firstChar, "AX" );
                // 2 is the length of "AX" without the separator.
                this.textBox1.SelectionStart = ( firstChar + 2 );
            }
            // A zero-length selection leaves a plain caret, so the next insert or keystroke does
            // not overwrite anything.
            this.textBox1.SelectionLength = 0;
            // Scrolls so the moved caret stays visible in a long program text.
            this.textBox1.ScrollToCaret ();
        }

        /// <summary>
        /// Same insert logic as the AX item, with "BX"; the offsets 4 and 2 hold because every
        /// register name here is two characters.
        /// </summary>
        private void bXToolStripMenuItem_Click ( object sender, EventArgs e )
        {
            int firstChar = this.textBox1.SelectionStart;
            if ( this.namberOfArg == 2 )
            {
                this.textBox1.Text = this.textBox1.Text.Insert ( firstChar, "BX, " );
                this.textBox1.SelectionStart = ( firstChar + 4 );
            }
            else
            {
                this.textBox1.Text = this.textBox1.Text.Insert ( firstChar, "BX" );
                this.textBox1.SelectionStart = ( firstChar + 2 );
            }
            this.textBox1.SelectionLength = 0;
            this.textBox1.ScrollToCaret ();
        }

        /// <summary>
        /// Same insert logic with "CX".
        /// </summary>
        private void cXToolStripMenuItem_Click ( object sender, EventArgs e )
        {
            int firstChar = this.textBox1.SelectionStart;
            if ( this.namberOfArg == 2 )
            {
                this.textBox1.Text = this.textBox1.Text.Insert ( firstChar, "CX, " );
                this.textBox1.SelectionStart = ( firstChar + 4 );
            }
            else
            {
                this.textBox1.Text = this.textBox1.Text.Insert ( firstChar, "CX" );
                this.textBox1.SelectionStart = ( firstChar + 2 );
            }
            this.textBox1.SelectionLength = 0;
            this.textBox1.ScrollToCaret ();
        }

        /// <summary>
        /// Same insert logic with "DX".
        /// </summary>
        private void dXToolStripMenuItem_Click ( object sender, EventArgs e )
        {
            int firstChar = this.textBox1.SelectionStart;
            if ( this.namberOfArg == 2 )
            {
                this.textBox1.Text = this.textBox1.Text.Insert ( firstChar, "DX, " );
                this.textBox1.SelectionStart = ( firstChar + 4 );
            }
            else
            {
                this.textBox1.Text = this.textBox1.Text.Insert ( firstChar, "DX" );
                this.textBox1.SelectionStart = ( firstChar + 2 );
            }
            this.textBox1.SelectionLength = 0;
            this.textBox1.ScrollToCaret ();
        }

        /// <summary>
        /// Same insert logic with "EX".
        /// </summary>
        private void eXToolStripMenuItem_Click ( object sender, EventArgs e )
        {
            int firstChar = this.textBox1.SelectionStart;
            if ( this.namberOfArg == 2 )
            {
                this.textBox1.Text = this.textBox1.Text.Insert ( firstChar, "EX, " );
                this.textBox1.SelectionStart = ( firstChar + 4 );
            }
            else
            {
                this.textBox1.Text = this.textBox1.Text.Insert ( firstChar, "EX" );
                this.textBox1.SelectionStart = ( firstChar + 2 );
            }
            this.textBox1.SelectionLength = 0;
            this.textBox1.ScrollToCaret ();
        }

        /// <summary>
        /// Same insert logic with "FX".
        /// </summary>
        private void fXToolStripMenuItem_Click ( object sender, EventArgs e )
        {
            int firstChar = this.textBox1.SelectionStart;
            if ( this.namberOfArg == 2 )
            {
                this.textBox1.Text = this.textBox1.Text.Insert ( firstChar, "FX, " );
                this.textBox1.SelectionStart = ( firstChar + 4 );
            }
            else
            {
                this.textBox1.Text = this.textBox1.Text.Insert ( firstChar, "FX" );
                this.textBox1.SelectionStart = ( firstChar + 2 );
            }
            this.textBox1.SelectionLength = 0;
            this.textBox1.ScrollToCaret ();
        }

        /// <summary>
        /// Same insert logic with "GX", the last register name offered in this menu.
        /// </summary>
        private void gXToolStripMenuItem_Click ( object sender, EventArgs e )
        {
            int firstChar = this.textBox1.SelectionStart;
            if ( this.namberOfArg == 2 )
            {
                this.textBox1.Text = this.textBox1.Text.Insert ( firstChar, "GX, " );
                this.textBox1.SelectionStart = ( firstChar + 4 );
            }
            else
            {
                this.textBox1.Text = this.textBox1.Text.Insert ( firstChar, "GX" );
                this.textBox1.SelectionStart = ( firstChar + 2 );
            }
            this.textBox1.SelectionLength = 0;
            this.textBox1.ScrollToCaret ();
        }
        #endregion
    }
}
