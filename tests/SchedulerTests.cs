/*
 * Tests the Modbus scheduler without a port. ScriptedLine overrides Send to record each outgoing
 * frame and Receive to hand out preset reply bytes, while SilentLine instead sleeps out every
 * read. Each test runs Transaction, then checks the sent frame, the decoded data, the result and
 * the exception code. It then reads the error counters through CollectErrorStatistic, which moves
 * the counted errors into the ErrStatInfo it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace ModbusSpecialUtility.Tests
{
    /// <summary>The scheduler over a line whose replies the test writes byte by byte.</summary>
    internal class ScriptedLine : Scheduler
    {
        public readonly List<byte[]> Sent = new List<byte[]>();
        private readonly Queue<byte> reply = new Queue<byte>();

        public ScriptedLine(bool ascii, params byte[] reply) : base(null, ascii)
        {
            // A short reply timeout keeps failing cases fast, since Receive returns 0 at once when
            // its queue is empty rather than waiting.
            this.ReplyTimeout = 50;
            foreach (byte b in reply)
            {
                this.reply.Enqueue(b);
            }
        }

        protected override void Send(byte[] frame)
        {
            this.Sent.Add(frame);
        }

        protected override int Receive(byte[] buffer, int offset, int count, int timeout)
        {
            int n = 0;
            // Hands out at most count bytes in queue order, so one reply can be consumed over
            // several reads.
            while (n < count && this.reply.Count > 0)
            {
                buffer[offset + n++] = this.reply.Dequeue();
            }
            return n;
        }
    }

    /// <summary>A line on which the device says nothing: each read waits out its timeout.</summary>
    internal class SilentLine : ScriptedLine
    {
        public SilentLine() : base(false)
        {
        }

        protected override int Receive(byte[] buffer, int offset, int count, int timeout)
        {
            System.Threading.Thread.Sleep(timeout);
            return 0;
        }
    }

    public class SchedulerTests
    {
        /// <summary>
        /// Turns each pair of hex digits into one byte; an odd trailing digit is dropped by the
        /// integer division.
        /// </summary>
        private static byte[] Hex(string hex)
        {
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
        }

        [Fact]
        public void RtuReadSendsCrcFrameAndDecodesRegisters()
        {
            // The reply is slave 1, function 4, byte count 8, then registers 03E9 0002 0001 0005,
            // that is 1001, 2, 1, 5, then two CRC bytes. The request is slave 1, function 4, start
            // 0, quantity 4, plus its CRC.
            ScriptedLine line = new ScriptedLine(false, Hex("01040803e9000200010005f4d5"));
            ushort[] data = new ushort[4];
            byte errCode;
            Assert.Equal(RegOperationResult.Success, line.Transaction(1, TypeOperation.ReadInputRegisters, 0, 4, data, out errCode));
            Assert.Equal(Hex("010400000004f1c9"), line.Sent[0]);
            Assert.Equal(new ushort[] { 1001, 2, 1, 5 }, data);
        }

        [Fact]
        public void AsciiWriteSendsLrcFrameAndAcceptsEcho()
        {
            // A single-register write is answered by an echo of the request. The LRC is the two's
            // complement of the byte sum: 01+06+50+05+00+03 = 5Fh and 100h - 5Fh = A1h, sent as
            // text between ':' and CR LF.
            ScriptedLine line = new ScriptedLine(true, System.Text.Encoding.ASCII.GetBytes(":010650050003A1\r\n"));
            byte errCode;
            Assert.Equal(RegOperationResult.Success, line.Transaction(1, TypeOperation.WriteSingleRegister, 0x5005, 1, new ushort[] { 3 }, out errCode));
            Assert.Equal(":010650050003A1\r\n", System.Text.Encoding.ASCII.GetString(line.Sent[0]));
        }

        [Fact]
        public void CoilsAreWrittenAndReadAsBits()
        {
            // Coils 1, 0, 1 pack into one byte with the first coil in bit 0, giving byte count 01
            // and value 05; Take(8) leaves out the CRC. Reading back the byte 05 unpacks to the
            // same three values.
            ScriptedLine line = new ScriptedLine(false, Scheduler.AppendCrc(Hex("010f00000003")));
            byte errCode;
            line.Transaction(1, TypeOperation.WriteMultiplyCoils, 0, 3, new ushort[] { 1, 0, 1 }, out errCode);
            Assert.Equal(Hex("010f000000030105"), line.Sent[0].Take(8));
            line = new ScriptedLine(false, Scheduler.AppendCrc(Hex("01010105")));
            ushort[] bits = new ushort[3];
            Assert.Equal(RegOperationResult.Success, line.Transaction(1, TypeOperation.ReadCoils, 0, 3, bits, out errCode));
            Assert.Equal(new ushort[] { 1, 0, 1 }, bits);
        }

        /// <summary>Each faulty reply counts under its own counter and under no other.</summary>
        [Theory]
        [InlineData("", "NO_RESPONSE", RegOperationResult.NoResponse, 0)]
        [InlineData("bad-crc", "CHKSUM", RegOperationResult.NoResponse, 0)]
        [InlineData("01030200", "RC_SIZE", RegOperationResult.NoResponse, 0)]
        [InlineData("0203020021", "RC_INCOR", RegOperationResult.NoResponse, 0)]
        [InlineData("0104020021", "RC_INCOR", RegOperationResult.NoResponse, 0)]
        [InlineData("01110100", "NO_CMD", RegOperationResult.NoResponse, 0)]
        [InlineData("010304000000ff", "ALLOC", RegOperationResult.NoResponse, 0)]
        [InlineData("018301", "ILLEGAL_FUNCTION", RegOperationResult.ErrorCode, 1)]
        [InlineData("018302", "ILLEGAL_DATA_ADDRESS", RegOperationResult.ErrorCode, 2)]
        [InlineData("018303", "ILLEGAL_DATA_VALUE", RegOperationResult.ErrorCode, 3)]
        [InlineData("018304", "SERVER_DEVICE_FAILURE", RegOperationResult.ErrorCode, 4)]
        [InlineData("018306", "SLAVE_BUSY", RegOperationResult.ErrorCode, 6)]
        [InlineData("01830b", "UNKNOWN", RegOperationResult.ErrorCode, 11)]
        public void FaultyReplyCountsItsError(string reply, string counter, RegOperationResult expected, byte expectedCode)
        {
            // Each case reads one register with function 3. The replies are: none at all; a valid
            // body with a zero CRC; byte count 2 with one data byte; a reply from slave 2; a reply
            // with function 4; function 11h; and byte count 4 for one register. The rest are
            // exception replies 83h with codes 1 to 4 and 6, while code 0Bh goes to UNKNOWN.
            byte[] frame = reply == "" ? new byte[0] : reply == "bad-crc" ? Hex("0103020021" + "0000") : Scheduler.AppendCrc(Hex(reply));
            ScriptedLine line = new ScriptedLine(false, frame);
            byte errCode;
            Assert.Equal(expected, line.Transaction(1, TypeOperation.ReadHoldingRegisters, 0x5023, 1, new ushort[1], out errCode));
            Assert.Equal(expectedCode, errCode);
            ErrStatInfo stat = new ErrStatInfo();
            line.CollectErrorStatistic(stat);
            // Only the named counter becomes 1, and the sum over all public fields is 1. A second
            // collection leaves the sum at 1, so an error is handed over once and not counted
            // again.
            Assert.Equal(1L, Convert.ToInt64(typeof(ErrStatInfo).GetField(counter).GetValue(stat)));
            Assert.Equal(1L, typeof(ErrStatInfo).GetFields().Sum(f => Convert.ToInt64(f.GetValue(stat))));
            line.CollectErrorStatistic(stat);
            Assert.Equal(1L, typeof(ErrStatInfo).GetFields().Sum(f => Convert.ToInt64(f.GetValue(stat))));
        }

        [Fact]
        public void CollectingTheCountersDoesNotWaitForAReply()
        {
            // The silent line keeps the transaction waiting 1.5 s on another thread. Collecting
            // 200 ms in must finish within 500 ms, so collection does not wait for the
            // transaction, and after the join the missing reply counts as NO_RESPONSE.
            SilentLine line = new SilentLine { ReplyTimeout = 1500 };
            byte errCode;
            System.Threading.Thread poll = new System.Threading.Thread(() => line.Transaction(1, TypeOperation.ReadHoldingRegisters, 0x5023, 1, new ushort[1], out errCode));
            poll.Start();
            System.Threading.Thread.Sleep(200);
            ErrStatInfo stat = new ErrStatInfo();
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            line.CollectErrorStatistic(stat);
            Assert.True(watch.ElapsedMilliseconds < 500, watch.ElapsedMilliseconds + " ms");
            poll.Join();
            line.CollectErrorStatistic(stat);
            Assert.Equal(1u, stat.NO_RESPONSE);
        }

        [Fact]
        public void AsciiFrameWithBadLrcCountsChecksum()
        {
            // The LRC of 01 03 02 00 21 is 100h - 27h = D9h, so the given D8 fails and counts
            // under CHKSUM.
            ScriptedLine line = new ScriptedLine(true, System.Text.Encoding.ASCII.GetBytes(":0103020021D8\r\n"));
            byte errCode;
            Assert.Equal(RegOperationResult.NoResponse, line.Transaction(1, TypeOperation.ReadHoldingRegisters, 0x5023, 1, new ushort[1], out errCode));
            ErrStatInfo stat = new ErrStatInfo();
            line.CollectErrorStatistic(stat);
            Assert.Equal(1, stat.CHKSUM);
        }
    }
}
