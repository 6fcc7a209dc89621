/*
 * The user program: its instruction record, the assembler and disassembler of the program text, and
 * the transfers between the PC, the controller's program buffer (holding registers 0x8000-0x8FFF)
 * and its storage (commands to register 0x7000), each on its own thread.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace ModbusSpecialUtility
{
    /// <summary>
    /// One instruction, four words: opcode | kind1 &lt;&lt; 8 | kind2 &lt;&lt; 12, operand 1, operand 2 low and high word.
    /// Operand kinds: 0 none, 1 system register AX..JX, 2 constant, 3 DI, 4 CL, 5 IR, 6 HR (value = address).
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 8)]
    public struct ProgInstruction
    {
        /// <summary>
        /// The explicit 8-byte layout puts each record on four consecutive 16-bit words (code,
        /// arg1, then arg2 low and high word on a little-endian machine). ProgTransferBuffer relies
        /// on this by viewing the record block as a plain word array. code keeps the opcode in bits
        /// 0-7, the first operand's kind in bits 8-11 and the second's in bits 12-15.
        /// </summary>
        [FieldOffset(0)] public ushort code;
        [FieldOffset(2)] public ushort arg1;
        [FieldOffset(4)] public uint arg2;
    }

    public unsafe partial class MainForm
    {
        /// <summary>
        /// 1024 records of 8 bytes make 8192 bytes, or 4096 words. That is exactly the 0x1000
        /// registers from 0x8000 to 0x8FFF.
        /// </summary>
        internal const int ProgSlots = 1024;
        private const ushort ProgBufferAddress = 0x8000, ProgCommandRegister = 0x7000;
        /// <summary>
        /// Words per Modbus transaction. 120 stays under the standard limits of 123 registers per
        /// write and 125 per read. The 4096-word buffer therefore takes 34 full chunks plus a last
        /// one of 16 words, 35 transactions in all.
        /// </summary>
        private const int ProgChunk = 120;

        /// <summary>Opcode = index + 1.</summary>
        internal static readonly string[] ProgMnemonics =
        {
            "MOV", "DELAY", "JMP", "RJMP", "JE", "RJE", "JNE", "RJNE", "JG", "RJG", "JL", "RJL", "CALL", "RET", "FOR",
            "ADD", "SUB", "DIV", "MUL", "AND", "OR", "XOR", "NOT", "SHR", "SHL", "END", "ENDH",
            "DMOV", "DJE", "DRJE", "DJNE", "DRJNE", "DJG", "DRJG", "DJL", "DRJL",
            "DADD", "DSUB", "DDIV", "DMUL", "DAND", "DOR", "DXOR", "DNOT", "DSHR", "DSHL",
        };

        /// <summary>
        /// Operands of each mnemonic: B destination (register, CL or HR) and source (after a register: register,
        /// object or constant; after an object: register), U one destination, S destination and constant shift,
        /// T time constant, A absolute address, R relative address, F two constants, N none.
        /// </summary>
        internal const string ProgForms = "BTARARARARARANFBBBBBBBUSSNNBARARARARBBBBBBBUSS";
        /// <summary>
        /// Index of "DMOV" in ProgMnemonics. Mnemonics at or after it get 32-bit constant ranges in
        /// AssembleProgLine.
        /// </summary>
        private const int FirstDForm = 27;

        /// <summary>
        /// A register operand (kind 1) stores its index here, 0 for AX to 9 for JX. An object's
        /// index in ProgObjects plus 3 gives kinds 3 to 6.
        /// </summary>
        private static readonly string[] ProgRegisters = { "AX", "BX", "CX", "DX", "EX", "FX", "GX", "HX", "IX", "JX" };
        private static readonly string[] ProgObjects = { "DI", "CL", "IR", "HR" };

        /// <summary>
        /// The running transfer's thread. FreeProgramm joins it before releasing the record block
        /// the thread uses.
        /// </summary>
        private Thread progThread;
        /// <summary>The transfer's own handle of the scheduler, valid until the transfer ends even if the port is closed.</summary>
        private void* progScheduler;

        /// <summary>
        /// Listing "\r\n" before "\n" makes a CRLF one line break rather than leaving a stray '\r'.
        /// Any lone '\r' left in a line is removed later by Trim in ProgLineKind.
        /// </summary>
        internal static string[] ProgLines(string text)
        {
            return text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
        }

        /// <summary>
        /// 0 for a blank or comment line, 1 for "@ n" (at = n, or -1 when n is no address), 2 for an
        /// instruction (code = the line without comment and outer blanks).
        /// </summary>
        internal static int ProgLineKind(string line, out int at, out string code)
        {
            // Everything from the first ';' on is comment. For example, "  MOV AX, 5 ; init" gives
            // code "MOV AX, 5".
            int semicolon = line.IndexOf(';');
            code = (semicolon < 0 ? line : line.Substring(0, semicolon)).Trim();
            at = -1;
            if (code.Length == 0)
            {
                return 0;
            }
            if (code[0] != '@')
            {
                return 2;
            }
            long value;
            // For example, "@ 10h" gives at = 16. "@ 1024" or "@ x" still returns 1 but leaves at
            // = -1, and AssembleProgram turns that into an error.
            if (ParseProgNumber(code.Substring(1), out value) && value >= 0 && value < ProgSlots)
            {
                at = (int) value;
            }
            return 1;
        }

        /// <summary>Decimal, or hex with an h suffix; an optional minus sign.</summary>
        private static bool ParseProgNumber(string s, out long value)
        {
            // Worked case: "-1Fh" drops the sign, then the 'h', then parses "1F" as hex 31, giving
            // -31. NumberStyles.None rejects inner signs, blanks and a "0x" prefix, so "--5" and
            // "0x10" fail. The 12-character limit keeps the value well inside a long.
            s = s.Trim();
            value = 0;
            bool negative = s.StartsWith("-");
            if (negative)
            {
                s = s.Substring(1);
            }
            bool hex = s.EndsWith("h", StringComparison.OrdinalIgnoreCase);
            if (hex)
            {
                s = s.Substring(0, s.Length - 1);
            }
            if (s.Length == 0 || s.Length > 12
                || !long.TryParse(s, hex ? NumberStyles.AllowHexSpecifier : NumberStyles.None, CultureInfo.InvariantCulture, out value))
            {
                return false;
            }
            value = negative ? -value : value;
            return true;
        }

        /// <summary>How many operands a mnemonic of this form takes.</summary>
        private static int ProgOperandCount(char form)
        {
            // N takes none, B, S and F take two, and every other form takes one.
            return form == 'N' ? 0 : "BSF".IndexOf(form) >= 0 ? 2 : 1;
        }

        /// <summary>
        /// Returns null on success with kind and value set: kind 1 with a register index, kind 3-6
        /// with an object address from 0 to 65535, or kind 2 with a constant. Registers are tried
        /// first. bracket &gt; 0 requires a name before '[', so "[5]" falls through to the constant
        /// parse and fails. An unknown name such as "XY[5]" gives IndexOf -1, hence kind 2, and is
        /// rejected.
        /// </summary>
        private static string ParseProgOperand(string s, out int kind, out long value)
        {
            s = s.Trim();
            value = Array.IndexOf(ProgRegisters, s.ToUpperInvariant());
            kind = 1;
            if (value >= 0)
            {
                return null;
            }
            int bracket = s.IndexOf('[');
            if (bracket > 0 && s.EndsWith("]"))
            {
                kind = Array.IndexOf(ProgObjects, s.Substring(0, bracket).Trim().ToUpperInvariant()) + 3;
                if (kind < 3 || !ParseProgNumber(s.Substring(bracket + 1, s.Length - bracket - 2), out value))
                {
                    return "wrong operand \"" + s + "\"";
                }
                return value < 0 || value > 0xFFFF ? "object address out of range \"" + s + "\"" : null;
            }
            kind = 2;
            return ParseProgNumber(s, out value) ? null : "wrong operand \"" + s + "\"";
        }

        /// <summary>Assembles one instruction (no comment, no "@"); returns null or what is wrong.</summary>
        internal static string AssembleProgLine(string code, out ProgInstruction ins)
        {
            ins = new ProgInstruction();
            int n = 0;
            // The mnemonic runs up to the first blank. Everything after it is split on commas, so
            // the comma count decides the operand count.
            while (n < code.Length && !char.IsWhiteSpace(code[n]))
            {
                n++;
            }
            string mnemonic = code.Substring(0, n);
            string rest = code.Substring(n).Trim();
            int op = Array.IndexOf(ProgMnemonics, mnemonic.ToUpperInvariant());
            if (op < 0)
            {
                return "unknown instruction \"" + mnemonic + "\"";
            }
            char form = ProgForms[op];
            int count = ProgOperandCount(form);
            string[] args = rest.Length == 0 ? new string[0] : rest.Split(',');
            if (args.Length != count)
            {
                return ProgMnemonics[op] + " takes " + count + " operand" + (count == 1 ? "" : "s");
            }
            int[] kinds = new int[2];
            long[] values = new long[2];
            for (int i = 0; i < count; i++)
            {
                string error = ParseProgOperand(args[i], out kinds[i], out values[i]);
                if (error != null)
                {
                    return error;
                }
                // The first operand of B, U and S forms is a destination: a register, CL or HR. A
                // B-form source must be a register whenever the destination is not one, which
                // rules out object-to-object moves. Every operand of the other forms must be a
                // constant.
                bool dest = i == 0 && "BUS".IndexOf(form) >= 0;
                bool ok = dest ? kinds[i] == 1 || kinds[i] == 4 || kinds[i] == 6
                    : form == 'B' ? kinds[0] == 1 || kinds[i] == 1
                    : kinds[i] == 2;
                if (!ok)
                {
                    return "wrong operand \"" + args[i].Trim() + "\"";
                }
                if (kinds[i] != 2)
                {
                    continue;
                }
                // Only constants are range-checked. T and F allow 0..65535, A allows 0..1023 and R
                // allows -1023..1023. A B or S constant allows -32768..65535, or
                // int.MinValue..uint.MaxValue for D mnemonics, so both signed and unsigned
                // spellings fit.
                long min = 0, max = 0xFFFF;
                if (form == 'A')
                {
                    max = ProgSlots - 1;
                }
                else if (form == 'R')
                {
                    min = 1 - ProgSlots;
                    max = ProgSlots - 1;
                }
                else if (form == 'B' || form == 'S')
                {
                    min = op >= FirstDForm ? int.MinValue : short.MinValue;
                    max = op >= FirstDForm ? uint.MaxValue : ushort.MaxValue;
                }
                if (values[i] < min || values[i] > max)
                {
                    return "number out of range \"" + args[i].Trim() + "\"";
                }
            }
            // Negative values wrap when cast. Worked case: "RJMP -2" gives code 4 | 2 << 8 =
            // 0x0204, arg1 0xFFFE and arg2 0. "MOV AX, 5" gives code 0x2101, arg1 0 and arg2 5.
            // One-operand instructions leave kind2 and arg2 zero.
            ins.code = (ushort) ((op + 1) | kinds[0] << 8 | kinds[1] << 12);
            ins.arg1 = unchecked((ushort) values[0]);
            ins.arg2 = unchecked((uint) values[1]);
            return null;
        }

        /// <summary>
        /// Assembles the text into prog (ProgSlots records, empty ones zero); returns null or
        /// "Line n: what is wrong".
        /// </summary>
        internal static string AssembleProgram(string text, ProgInstruction[] prog)
        {
            // Unlisted slots stay all zero, and code 0 is never an opcode because opcodes start at
            // 1. The address starts at 0, each instruction advances it and "@" moves it. A later
            // line aimed at an already filled slot replaces it.
            Array.Clear(prog, 0, prog.Length);
            string[] lines = ProgLines(text);
            int address = 0;
            for (int i = 0; i < lines.Length; i++)
            {
                int at;
                string code;
                int kind = ProgLineKind(lines[i], out at, out code);
                string error = null;
                if (kind == 1)
                {
                    address = at;
                    error = at < 0 ? "@ needs an address from 0 to " + (ProgSlots - 1) : null;
                }
                else if (kind == 2)
                {
                    error = address >= ProgSlots ? "address " + address + " is beyond the program memory"
                        : AssembleProgLine(code, out prog[address++]);
                }
                if (error != null)
                {
                    return "Line " + (i + 1) + ": " + error;
                }
            }
            return null;
        }

        /// <summary>
        /// An unknown kind, or a register index of 10 or more, prints "?". The reassembly check in
        /// DisassembleProgInstruction then rejects such text.
        /// </summary>
        private static string ProgOperandText(int kind, long value)
        {
            if (kind == 1)
            {
                return value < ProgRegisters.Length ? ProgRegisters[value] : "?";
            }
            if (kind >= 3 && kind <= 6)
            {
                return ProgObjects[kind - 3] + "[" + value + "]";
            }
            return kind == 2 ? value.ToString(CultureInfo.InvariantCulture) : "?";
        }

        /// <summary>The instruction's text, or null when its words are no instruction this assembler makes.</summary>
        internal static string DisassembleProgInstruction(ProgInstruction ins)
        {
            // The opcode is the low byte minus one, so code 0 or an opcode past the table yields
            // null. R-form offsets are shown sign-extended from 16 bits and second-operand
            // constants from 32 bits, so negative values print as they were written.
            int op = (ins.code & 0xFF) - 1;
            if (op < 0 || op >= ProgMnemonics.Length)
            {
                return null;
            }
            char form = ProgForms[op];
            int count = ProgOperandCount(form);
            string text = ProgMnemonics[op];
            if (count > 0)
            {
                text += " " + ProgOperandText((ins.code >> 8) & 15, form == 'R' ? (short) ins.arg1 : ins.arg1);
            }
            if (count > 1)
            {
                int kind = ins.code >> 12;
                text += ", " + ProgOperandText(kind, kind == 2 ? (int) ins.arg2 : ins.arg2);
            }
            ProgInstruction check;
            // The text is reassembled and every word compared, so only records this assembler
            // could have produced come back as text. Example: a 16-bit MOV whose arg2 holds 70000
            // fails the range check and yields null. Words with stray kind bits are also caught,
            // because the rebuilt code differs.
            return AssembleProgLine(text, out check) == null && check.code == ins.code && check.arg1 == ins.arg1
                && check.arg2 == ins.arg2 ? text : null;
        }

        /// <summary>The program's text: numbers decimal, "@ n" wherever the addresses jump.</summary>
        internal static string DisassembleProgram(ProgInstruction[] prog)
        {
            StringBuilder text = new StringBuilder();
            // next is the address a following instruction would get without "@". It starts at 0,
            // so a program from slot 0 needs no "@". It becomes -1 after an undecodable record,
            // because the comment line emitted for that record takes no slot when reassembled. For
            // example, slots 0, 1 and 5 filled give two lines, then "@ 5".
            int next = 0;
            for (int address = 0; address < prog.Length; address++)
            {
                // Records with code 0 count as empty and are dropped, even if their operand words
                // are not zero.
                if (prog[address].code == 0)
                {
                    continue;
                }
                if (address != next)
                {
                    text.Append("@ ").Append(address).Append("\r\n");
                }
                string line = DisassembleProgInstruction(prog[address]);
                next = line == null ? -1 : address + 1;
                text.Append(line ?? string.Format("; ? {0:X4}h {1:X4}h {2:X8}h", prog[address].code, prog[address].arg1, prog[address].arg2)).Append("\r\n");
            }
            return text.ToString().TrimEnd('\r', '\n');
        }

        /// <summary>The four transfer items refuse while no programmable controller is connected.</summary>
        private bool ProgTransferAllowed()
        {
            // Both a scheduler handle and a programmable model reported in hwMajorGlobal are
            // needed.
            if (this.hScheduler != null && this.ControllerModelIsProgrammable(this.hwMajorGlobal))
            {
                return true;
            }
            MessageBox.Show(this, "No programmable controller is connected.", "Attention", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }

        private void AllocProgramm()
        {
            if (this.programm == null)
            {
                // 8192 bytes of unmanaged memory, allocated once and reused by every later upload
                // and download. AllocHGlobal does not zero it. An upload fills every slot before
                // sending, and a download overwrites the block as it reads.
                this.programm = (ProgInstruction*) Marshal.AllocHGlobal(ProgSlots * sizeof(ProgInstruction));
                this.Disposed += this.FreeProgramm;
            }
        }

        private void FreeProgramm(object sender, EventArgs e)
        {
            if (this.progThread != null)
            {
                // Waits up to five seconds for a running transfer before the block is released.
                this.progThread.Join(5000);
            }
            Marshal.FreeHGlobal((IntPtr) this.programm);
            this.programm = null;
        }

        /// <summary>Disables the four items and runs work on a thread; StripTextPos(..., true, ...) enables them.</summary>
        private void StartProgTransfer(ThreadStart work)
        {
            // All four items stay disabled until the final report, so only one transfer at a time
            // uses progThread, progScheduler and programm.
            this.toolStripMenuItem3.Enabled = false;
            this.скачатьКонтроллерПКToolStripMenuItem.Enabled = false;
            this.загрузитьПККонтроллерToolStripMenuItem.Enabled = false;
            this.toolStripMenuItem1.Enabled = false;
            // The thread gets its own handle. The finally block frees it with GCHandle.Free
            // whether the work ends normally or throws.
            this.progScheduler = Module1.ToHandle(Module1.FromHandle(this.hScheduler));
            this.progThread = new Thread(() =>
            {
                try
                {
                    work();
                }
                finally
                {
                    GCHandle.FromIntPtr((IntPtr) this.progScheduler).Free();
                }
            });
            // A background thread does not keep the process alive after the form closes.
            this.progThread.IsBackground = true;
            this.progThread.Start();
        }

        /// <summary>Runs a report on the UI thread; none once the form is closed.</summary>
        private void ProgInvoke(Delegate method, params object[] args)
        {
            try
            {
                // BeginInvoke only posts the call and does not wait. Once the form's handle is
                // gone it throws InvalidOperationException, and the report is dropped.
                this.BeginInvoke(method, args);
            }
            catch (InvalidOperationException)
            {
            }
        }

        private void ProgReport(string text, int position, bool done, Color color)
        {
            this.ProgInvoke(new StripText(this.StripTextPos), text, position, done, color);
        }

        /// <summary>One transaction through the transfer's handle; null or the failure's text.</summary>
        private string ProgTransaction(TypeOperation function, ushort address, ushort[] data)
        {
            byte errCode;
            // The register count is data.Length, and data is passed as the buffer. An ErrorCode
            // result reports the device's exception code in hex, and any other failure counts as
            // no response.
            RegOperationResult result = Module1.Transaction(this.progScheduler, this.NodeID, function, address, (ushort) data.Length, data, out errCode);
            return result == RegOperationResult.Success ? null
                : result == RegOperationResult.ErrorCode ? string.Format("the device responded with an error 0x{0:X2}", errCode)
                : "no response from the device";
        }

        /// <summary>Writes (function 16) or reads (function 3) the whole buffer in chunks, moving the progress bar.</summary>
        private string ProgTransferBuffer(TypeOperation function)
        {
            // Each chunk is copied from the record block into a managed array, sent or read, and
            // copied back. After a read, the block therefore holds the controller's words.
            ushort* words = (ushort*) this.programm;
            int total = ProgSlots * sizeof(ProgInstruction) / 2;
            for (int done = 0; done < total; done += ProgChunk)
            {
                ushort[] data = new ushort[Math.Min(ProgChunk, total - done)];
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = words[done + i];
                }
                // The last chunk starts at 0x8000 + 4080 = 0x8FF0 and covers 16 words up to
                // 0x8FFF. A failed chunk ends the loop, and chunks already written stay in the
                // controller.
                string error = this.ProgTransaction(function, (ushort) (ProgBufferAddress + done), data);
                if (error != null)
                {
                    return error;
                }
                for (int i = 0; i < data.Length; i++)
                {
                    words[done + i] = data[i];
                }
                this.clearToolStrip = 20;
                // Progress is in whole percent. After the first chunk it is 120 * 100 / 4096 = 2,
                // and after the last it is 100.
                this.ProgReport(null, (done + data.Length) * 100 / total, false, SystemColors.Control);
            }
            return null;
        }

        private void ProgUploadWork()
        {
            this.ProgReport("Upload: writing the controller buffer...", 0, false, SystemColors.Control);
            string error = this.ProgTransferBuffer(TypeOperation.WriteMultipleRegisters);
            // The final report passes done = true, which re-enables the four items.
            this.ProgReport(error == null ? "Upload done: the program is in the controller buffer" : "Upload failed: " + error,
                -1, true, error == null ? Color.YellowGreen : Color.Red);
        }

        private void ProgDownloadWork()
        {
            this.ProgReport("Download: reading the controller buffer...", 0, false, SystemColors.Control);
            string error = this.ProgTransferBuffer(TypeOperation.ReadHoldingRegisters);
            if (error == null)
            {
                // The records are copied out of the unmanaged block and disassembled on the worker
                // thread. Only the finished text goes to the UI thread through ShowProgText.
                ProgInstruction[] prog = new ProgInstruction[ProgSlots];
                for (int i = 0; i < ProgSlots; i++)
                {
                    prog[i] = this.programm[i];
                }
                this.ProgInvoke(new SetProgText(this.ShowProgText), DisassembleProgram(prog));
            }
            this.ProgReport(error == null ? "Download done: the program is read from the controller buffer" : "Download failed: " + error,
                -1, true, error == null ? Color.YellowGreen : Color.Red);
        }

        private void ProgCommandWork(ushort command, string name)
        {
            // One Function 6 write to register 0x7000. The callers pass 1 for storage to buffer
            // and 2 for buffer to storage.
            string error = this.ProgTransaction(TypeOperation.WriteSingleRegister, ProgCommandRegister, new[] { command });
            this.ProgReport(name + (error == null ? " done" : " failed: " + error), -1, true, error == null ? Color.YellowGreen : Color.Red);
        }

        /// <summary>Upload: PC -> controller buffer. A line that does not assemble stops it before anything is written.</summary>
        private void загрузитьПККонтроллерToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!this.ProgTransferAllowed())
            {
                return;
            }
            ProgInstruction[] prog = new ProgInstruction[ProgSlots];
            // Assembly runs on the UI thread before anything is allocated or sent. On error the
            // items were never disabled, so the report passes done = false.
            string error = AssembleProgram(this.textBox1.Text, prog);
            if (error != null)
            {
                this.StripTextPos("Upload stopped: " + error, -1, false, Color.Red);
                return;
            }
            this.AllocProgramm();
            // The block must be filled before the thread starts, because ProgUploadWork reads it
            // from that thread.
            for (int i = 0; i < ProgSlots; i++)
            {
                this.programm[i] = prog[i];
            }
            this.StartProgTransfer(this.ProgUploadWork);
        }

        /// <summary>Download: controller buffer -> PC.</summary>
        private void скачатьКонтроллерПКToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.ProgTransferAllowed())
            {
                // Only the two buffer transfers need the record block. The storage commands send a
                // single register and allocate nothing.
                this.AllocProgramm();
                this.StartProgTransfer(this.ProgDownloadWork);
            }
        }

        /// <summary>Read: controller storage -> controller buffer.</summary>
        private void toolStripMenuItem3_Click(object sender, EventArgs e)
        {
            if (this.ProgTransferAllowed())
            {
                this.StartProgTransfer(() => this.ProgCommandWork(1, "Read (storage -> buffer)"));
            }
        }

        /// <summary>Write: controller buffer -> controller storage.</summary>
        private void toolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (this.ProgTransferAllowed())
            {
                this.StartProgTransfer(() => this.ProgCommandWork(2, "Write (buffer -> storage)"));
            }
        }
    }
}
