/*
 * Checks MainForm's static assembler and disassembler, then program transfers to and from a
 * device, and the outcome each program item reports. Assemble fills an array of MainForm.ProgSlots
 * instructions and expects null, the success result; errors start with "Line n:". Connected waits
 * until hwMajorGlobal holds 1001 from the first input register. Run calls a handler and then joins
 * progThread, so the transfer has ended before anything is checked.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ModbusSpecialUtility.Tests
{
    public unsafe class ProgramTransferTests
    {
        /// <summary>
        /// Source mixes a comment, lowercase, a space before a bracket, h-suffixed hex and a second
        /// block at @ 40h after END. Decimal is its disassembly: 10h becomes 16, 500bh becomes
        /// 20491, 3007h becomes 12295 and 40h becomes 64, and the comments and blank line are gone.
        /// </summary>
        private const string Source = "; start\r\n@ 10h\r\nMOV AX, 100 ; note\r\nmov HR [500bh], cx\r\nMOV BX, IR[3007h]\r\n"
            + "DELAY 1000\r\nRJMP -3\r\nFOR 2, 5\r\nCALL 40h\r\nADD AX, DI[1]\r\nSUB CX, CL[2]\r\nNOT HR[7]\r\nSHR AX, 2\r\n"
            + "DMOV GX, 100000\r\nDADD HX, -1\r\nEND\r\n\r\n@ 40h\r\nRET";
        private const string Decimal = "@ 16\r\nMOV AX, 100\r\nMOV HR[20491], CX\r\nMOV BX, IR[12295]\r\n"
            + "DELAY 1000\r\nRJMP -3\r\nFOR 2, 5\r\nCALL 64\r\nADD AX, DI[1]\r\nSUB CX, CL[2]\r\nNOT HR[7]\r\nSHR AX, 2\r\n"
            + "DMOV GX, 100000\r\nDADD HX, -1\r\nEND\r\n@ 64\r\nRET";

        private static ProgInstruction[] Assemble(string text)
        {
            ProgInstruction[] prog = new ProgInstruction[MainForm.ProgSlots];
            Assert.Null(MainForm.AssembleProgram(text, prog));
            return prog;
        }

        /// <summary>
        /// Registers go into an operand as an index (AX 0, BX 1, CX 2, GX 6, JX 9), and bracketed
        /// memory goes in as its address. Negative numbers are stored in two's complement: -5 as
        /// 0xFFFFFFFB in arg2, and -50 as 0xFFCE in the 16-bit arg1.
        /// </summary>
        [Theory]
        [InlineData("MOV AX, 100", 0x2101, 0, 100L)]
        [InlineData("MOV HR [500bh], CX", 0x1601, 0x500B, 2L)]
        [InlineData("mov bx, IR[3007h]", 0x5101, 1, 0x3007L)]
        [InlineData("ADD JX, DI[3]", 0x3110, 9, 3L)]
        [InlineData("NOT CL[2]", 0x0417, 2, 0L)]
        [InlineData("MOV AX, -5", 0x2101, 0, 0xFFFFFFFBL)]
        [InlineData("RJMP -50", 0x0204, 0xFFCE, 0L)]
        [InlineData("FOR 2, 5", 0x220F, 2, 5L)]
        [InlineData("RET", 0x000E, 0, 0L)]
        [InlineData("SHL HR[1], 0Fh", 0x2619, 1, 15L)]
        [InlineData("DMOV GX, 100000", 0x211C, 6, 100000L)]
        [InlineData("DAND AX, 0FFFFFFFFh", 0x2129, 0, 0xFFFFFFFFL)]
        [InlineData("DRJL -1", 0x0224, 0xFFFF, 0L)]
        public void AssemblesEachOperandKind(string line, int code, int arg1, long arg2)
        {
            ProgInstruction ins = Assemble(line)[0];
            Assert.Equal((code, arg1, (uint) arg2), (ins.code, ins.arg1, ins.arg2));
        }

        [Theory]
        [InlineData("MOVE AX, 1", 3)]
        [InlineData("MOV AX", 3)]
        [InlineData("MOV AX, 1, 2", 3)]
        [InlineData("MOV AX, 65536", 3)]
        [InlineData("ADD AX, -32769", 3)]
        [InlineData("DMOV AX, 100000000h", 3)]
        [InlineData("MOV HR[1], 5", 3)]
        [InlineData("MOV HR[1], IR[2]", 3)]
        [InlineData("MOV IR[1], AX", 3)]
        [InlineData("MOV KX, 1", 3)]
        [InlineData("NOT HR[10000h]", 3)]
        [InlineData("SHL AX, BX", 3)]
        [InlineData("DELAY AX", 3)]
        [InlineData("JMP 1024", 3)]
        [InlineData("RJMP -1024", 3)]
        [InlineData("RET 1", 3)]
        [InlineData("@ 400h", 3)]
        [InlineData("@ 1023\r\nEND\r\nEND", 5)]
        public void RefusesWithItsLineNumber(string bad, int line)
        {
            string error = MainForm.AssembleProgram("; head\r\nEND\r\n" + bad + "\r\nEND", new ProgInstruction[MainForm.ProgSlots]);
            Assert.StartsWith("Line " + line + ":", error);
        }

        [Fact]
        public void DisassemblyGivesTheProgramBackInDecimal()
        {
            ProgInstruction[] prog = Assemble(Source);
            string text = MainForm.DisassembleProgram(prog);
            Assert.Equal(Decimal, text);
            // Reassembling the decimal text has to give equal instructions, so dropping comments
            // and converting hex lose nothing.
            Assert.Equal(prog, Assemble(text));
        }

        private static MainForm Connected(Device device)
        {
            MainForm form = StartTests.NewMainForm();
            form.Show();
            Device.Connect(form, device.Port, 1, 1, 1);
            Device.Assert(() => form.hwMajorGlobal == 1001, 5000);
            return form;
        }

        private static void Run(MainForm form, string handler)
        {
            Harness.Call(form, handler, null, EventArgs.Empty);
            // progThread is null when a handler starts no thread; ?. then skips the join.
            Harness.Get<Thread>(form, "progThread")?.Join();
            Application.DoEvents();
        }

        [Fact]
        public void UploadThenDownloadGivesTheProgramBack()
        {
            using (Device device = new Device("--ir 0=1001,2,2,0"))
            using (MainForm form = Connected(device))
            {
                TextBox text = Harness.Get<TextBox>(form, "textBox1");
                text.Text = Source;
                Run(form, "загрузитьПККонтроллерToolStripMenuItem_Click");
                // The upload sends 35 write-multiple requests. In the request at 0x8000, 64 zeros
                // fill the 16 empty slots before @ 16, at 4 registers each. Then MOV AX, 100
                // follows as 8449, 0, 100, 0: code 0x2101, arg1, and arg2 low word first.
                Assert.Equal(35, device.Lines("rx fc=16", "qty="));
                Assert.Equal(1, device.Lines("rx fc=16 addr=0x8000 qty=120 values=" + string.Concat(Enumerable.Repeat("0,", 64)) + "8449,0,100,0,"));
                text.Text = "";
                Run(form, "скачатьКонтроллерПКToolStripMenuItem_Click");
                Assert.Equal(Decimal, text.Text);
                // The upload item is enabled again once the thread has ended.
                Assert.True(Harness.Get<ToolStripMenuItem>(form, "загрузитьПККонтроллерToolStripMenuItem").Enabled);
                form.отключитьToolStripMenuItem_Click(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Rows: an assembler error stops the upload before any write; a refused read range fails
        /// the download with code 0x02; toolStripMenuItem3 writes 1 to 0x7000; toolStripMenuItem1
        /// writes 2 there.
        /// </summary>
        [Theory]
        [InlineData("", "END\r\nMOV AX", "загрузитьПККонтроллерToolStripMenuItem_Click", "Upload stopped: Line 2:", "rx fc=16", 0)]
        [InlineData("--absent hr:0x8000-0x8FFF", "", "скачатьКонтроллерПКToolStripMenuItem_Click", "Download failed: the device responded with an error 0x02", "rx fc=3 addr=0x8000", 1)]
        [InlineData("", "", "toolStripMenuItem3_Click", "Read (storage -> buffer) done", "rx fc=6 addr=0x7000 value=1", 1)]
        [InlineData("", "", "toolStripMenuItem1_Click", "Write (buffer -> storage) done", "rx fc=6 addr=0x7000 value=2", 1)]
        public void TransfersReportTheirOutcome(string args, string program, string handler, string said, string request, int count)
        {
            using (Device device = new Device("--ir 0=1001,2,2,0 " + args))
            using (MainForm form = Connected(device))
            {
                Harness.Get<TextBox>(form, "textBox1").Text = program;
                Run(form, handler);
                Assert.StartsWith(said, form.toolStripStatusLabel3.Text);
                Assert.Equal(count, device.Lines(request));
                // toolStripMenuItem1 is enabled again after every outcome, failures included.
                Assert.True(Harness.Get<ToolStripMenuItem>(form, "toolStripMenuItem1").Enabled);
                form.отключитьToolStripMenuItem_Click(null, EventArgs.Empty);
            }
        }

        [Theory]
        [InlineData("toolStripMenuItem3_Click")]
        [InlineData("скачатьКонтроллерПКToolStripMenuItem_Click")]
        [InlineData("загрузитьПККонтроллерToolStripMenuItem_Click")]
        [InlineData("toolStripMenuItem1_Click")]
        public void ItemsRefuseWithoutAProgrammableController(string handler)
        {
            using (MainForm form = StartTests.NewMainForm())
            {
                // Without a connection, each item shows exactly one message box and starts no
                // thread.
                string[] said = Device.WithMessageBoxes(() => Harness.Call(form, handler, null, EventArgs.Empty));
                Assert.Single(said);
                Assert.Null(Harness.Get<Thread>(form, "progThread"));
            }
        }
    }
}
