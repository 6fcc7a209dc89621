/*
 * The module's globals and functions: event and thread handles, the serial port scheduler that runs
 * one Modbus RTU or ASCII transaction at a time and counts its errors, the spotting thread that
 * identifies the device, the polling thread of the register tables and the port list watcher.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace ModbusSpecialUtility
{
    /// <summary>
    /// Objects cross this module as GCHandle pointers turned into void*, while events are small
    /// integer ids kept in a table. WaitForSingleObject accepts both kinds: it tries the event
    /// table first and otherwise treats the pointer as a thread handle.
    /// </summary>
    public static unsafe class Module1
    {
        public static int shownPanelIndex = -1;
        public static ushort lastHwMajor;
        public static ushort lastHwMinor;
        public static ushort lastFwMajor;
        public static ushort lastFwMinor;
        /// <summary>Held while the register tables are built, polled or freed.</summary>
        public static readonly object tablesLock = new object();
        /// <summary>
        /// Creating the watcher starts its one-second timer when this type is first used, and the
        /// handle keeps the watcher reachable for as long as the handle exists.
        /// </summary>
        public static void* tk = ToHandle(new PortWatcher());

        /// <summary>
        /// Ids come from a counter that starts at 0 and is pre-incremented, so the first id is 1,
        /// ids are never reused, and no event ever has id 0.
        /// </summary>
        private static readonly Dictionary<int, AutoResetEvent> events = new Dictionary<int, AutoResetEvent>();
        private static int lastEvent;
        /// <summary>
        /// Milliseconds counts from the moment this type is first used, so an item's nextPoll of 0
        /// always lies in the past and is due at once.
        /// </summary>
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        public static void* ToHandle(object target)
        {
            // The handle is a normal, not pinned, GCHandle: the object stays alive until the
            // handle is freed, and FromHandle turns the pointer back into the same object.
            return GCHandle.ToIntPtr(GCHandle.Alloc(target)).ToPointer();
        }

        public static object FromHandle(void* handle)
        {
            return GCHandle.FromIntPtr(new IntPtr(handle)).Target;
        }

        public static long Milliseconds()
        {
            return clock.ElapsedMilliseconds;
        }

        public static int CreateEvent()
        {
            lock (events)
            {
                // Auto-reset and created unsignalled, so each Set releases one wait, or is kept
                // for the next wait if nobody is waiting.
                events[++lastEvent] = new AutoResetEvent(false);
                return lastEvent;
            }
        }

        public static void CloseEvent(int hEvent)
        {
            lock (events)
            {
                // Only the table entry goes away. After this, SetEvent with the id does nothing.
                events.Remove(hEvent);
            }
        }

        public static void SetEvent(int hEvent)
        {
            AutoResetEvent ev;
            lock (events)
            {
                // The event is looked up under the lock but Set outside it. An unknown id is
                // ignored.
                events.TryGetValue(hEvent, out ev);
            }
            if (ev != null)
            {
                ev.Set();
            }
        }

        /// <summary>
        /// Waits for an event handle, or joins a thread handle; uint.MaxValue waits for ever.
        /// </summary>
        public static bool WaitForSingleObject(void* handle, uint milliseconds)
        {
            // uint.MaxValue maps to Timeout.Infinite (-1). Any other value is cast as it is, so
            // 1000 waits one second.
            int timeout = milliseconds == uint.MaxValue ? Timeout.Infinite : (int) milliseconds;
            AutoResetEvent ev;
            lock (events)
            {
                // An event id travels as the pointer's value, so (void*)5 is looked up as id 5.
                events.TryGetValue((int) (long) handle, out ev);
            }
            // Returns true when the event was signalled or the thread ended within the timeout.
            return ev != null ? ev.WaitOne(timeout) : ((Thread) FromHandle(handle)).Join(timeout);
        }

        public static void* StartThread(ThreadStart start)
        {
            Thread thread = new Thread(start);
            // A background thread does not keep the process alive when the forms close.
            thread.IsBackground = true;
            thread.Start();
            return ToHandle(thread);
        }

        /// <summary>
        /// Opens the port and returns the scheduler's handle; throws when the port cannot be opened.
        /// </summary>
        public static void* OpenComPort(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits, bool ascii, void* disconnectHandler)
        {
            SerialPort port = new SerialPort(portName, baudRate, parity, dataBits, stopBits);
            port.Handshake = Handshake.None;
            // Open throws before any scheduler or handle exists, so a failed open leaves nothing
            // to free.
            port.Open();
            Scheduler scheduler = new Scheduler(port, ascii);
            if (disconnectHandler != null)
            {
                // The handler arrives as a GCHandle to a Disconnect_Click delegate. With null, a
                // port failure notifies nobody.
                scheduler.disconnect = (Disconnect_Click) FromHandle(disconnectHandler);
            }
            return ToHandle(scheduler);
        }

        public static void CloseComPort(void* hScheduler)
        {
            GCHandle handle = GCHandle.FromIntPtr(new IntPtr(hScheduler));
            ((Scheduler) handle.Target).Close();
            // Close runs first, under the scheduler's lock. After Free the pointer must not be
            // used again.
            handle.Free();
        }

        public static RegOperationResult Transaction(void* hScheduler, byte node, TypeOperation function, ushort address, ushort count, ushort[] data, out byte errCode)
        {
            // The scheduler's lock serialises calls from the spotting thread, the polling thread
            // and the editor.
            return ((Scheduler) FromHandle(hScheduler)).Transaction(node, function, address, count, data, out errCode);
        }

        /// <summary>
        /// Adds the scheduler's error counters since the last call to errStat.
        /// </summary>
        public static void CollectErrorStatistic(void* hScheduler, ErrStatInfo errStat)
        {
            ((Scheduler) FromHandle(hScheduler)).CollectErrorStatistic(errStat);
        }

        /// <summary>
        /// Until a form is set, the watcher only records the port names and posts nothing.
        /// </summary>
        public static void ChangeHardwareConfigEvent_SetHandlerAddr(void* tk, void* pForm)
        {
            ((PortWatcher) FromHandle(tk)).form = (ConnectForm) FromHandle(pForm);
        }

        /// <summary>
        /// Reads the identity registers about once a second while cyclic polling is enabled, and the
        /// error code register with them; hands the results to the form on its thread.
        /// </summary>
        public static void SpotThreadProc(MainForm form)
        {
            // q is one shared unmanaged record. Each cycle overwrites it and posts its pointer to
            // the form, which reads it later on the UI thread.
            TQueueItem* q = form.pSpotQueueItem;
            void* hScheduler = form.hScheduler;
            // Holds the previous identity. Null makes the first successful read rebuild the
            // tables.
            ushort[] last = null;
            // The stop flag is checked once per cycle, so stopping can take up to a transaction
            // plus one second, unless hEventSpot is set.
            while (!form.bTerminateSpotThread)
            {
                if (q->cyclicPolling)
                {
                    ushort[] data = new ushort[4];
                    byte errCode;
                    // Reads four input registers from address 0 of the form's node.
                    RegOperationResult result = Transaction(hScheduler, form.NodeID, TypeOperation.ReadInputRegisters, 0, 4, data, out errCode);
                    q->function = (int) TypeOperation.ReadInputRegisters;
                    q->count = 4;
                    q->result = (int) result;
                    q->errCode = errCode;
                    for (int i = 0; i < 4; i++)
                    {
                        q->data[i] = data[i];
                    }
                    form.BeginInvoke(new ShowResFromQueue(form.ShowResFromQueueItem), new IntPtr(q));
                    if (result == RegOperationResult.Success)
                    {
                        form.BeginInvoke(new DeviceSpotedID(form.DeviceIdSpoted), data[0], data[1], data[2], data[3]);
                        // data is a new array each cycle, so keeping it in last does not alias the
                        // next read. For example, a first success reading 7,1,2,3 calls
                        // InitRegistersArray_New(7,1,2,3); a later identical read only reports the
                        // id again.
                        if (last == null || last[0] != data[0] || last[1] != data[1] || last[2] != data[2] || last[3] != data[3])
                        {
                            last = data;
                            form.BeginInvoke(new InitRegistersArray(form.InitRegistersArray_New), (int) data[0], data[1], data[2], data[3]);
                        }
                    }
                    // The tables may be rebuilt or freed under tablesLock, so the pointer is
                    // checked and used only while the lock is held.
                    lock (tablesLock)
                    {
                        if (form.bxsd_registers_new != null && form.bxsd_registers_new->pErrorCode != null)
                        {
                            PollItem(form, hScheduler, form.bxsd_registers_new->pErrorCode);
                        }
                    }
                }
                // Wakes after 1000 ms or when hEventSpot is set. With cyclic polling off, the loop
                // only waits.
                WaitForSingleObject((void*) q->hEventSpot, 1000);
            }
        }

        /// <summary>
        /// Reads each active item of the tables when its period (PeriodEnum x 10 ms) is due.
        /// </summary>
        public static void PollThreadProc(MainForm form, ThreadContainer_new* container)
        {
            void* hScheduler = form.hScheduler;
            // Setting this event wakes the thread before its computed wait ends.
            int hEvent = form.pSpotQueueItem->hEventPoll;
            while (container->bTerminate == 0)
            {
                // The wait is capped at 100 ms, so newly activated items and the stop flag are
                // seen within about that time even without the event.
                long wait = 100;
                lock (tablesLock)
                {
                    qItem_new* item = form.bxsd_registers_new != null ? form.bxsd_registers_new->pAll : null;
                    for (int i = 0; item != null && i < form.countAllReg && container->bTerminate == 0; i++, item++)
                    {
                        // An item whose result still waits to be shown is skipped until pending is
                        // cleared, which keeps polling no faster than the form shows results.
                        if (item->active == 0 || item->pending != 0)
                        {
                            continue;
                        }
                        // A due value of 0 or less means overdue. For example, nextPoll 0 as set
                        // by RegEdit gives a negative value and polls at once.
                        long due = item->nextPoll - Milliseconds();
                        if (due > 0)
                        {
                            wait = Math.Min(wait, due);
                            continue;
                        }
                        // The next time counts from now, not from the old nextPoll, so a slow
                        // reply pushes the schedule back instead of bunching polls. For example,
                        // period 50 gives 500 ms.
                        item->nextPoll = Milliseconds() + item->period * 10;
                        PollItem(form, hScheduler, item);
                        // After any poll, the table is scanned again at once without waiting.
                        wait = 0;
                    }
                }
                if (wait > 0)
                {
                    // With the nearest item due in 30 ms, the thread waits 30 ms or until
                    // hEventPoll is set.
                    WaitForSingleObject((void*) hEvent, (uint) wait);
                }
            }
        }

        private static void PollItem(MainForm form, void* hScheduler, qItem_new* item)
        {
            // At least two words, so that building value can read data[1]. Count 1 gives 2 words;
            // count 4 gives 4.
            ushort[] data = new ushort[Math.Max(item->count, (ushort) 2)];
            byte errCode;
            RegOperationResult result = Transaction(hScheduler, form.NodeID, (TypeOperation) item->function, item->address, item->count, data, out errCode);
            item->result = (int) result;
            item->errCode = errCode;
            if (result == RegOperationResult.Success)
            {
                // The first word is the low half and the second the high half. For example, 0x1234
                // and 0x0001 with count 2 give 0x00011234. With count 1 the value is 0x1234, and
                // words after the second are not kept.
                item->value = data[0] | (item->count > 1 ? data[1] << 16 : 0);
            }
            // Set on every result, failures included, so the item is not polled again until the
            // form has shown it.
            item->pending = 1;
            // Both callers hold tablesLock here, but the form reads the item later through the
            // posted pointer.
            form.BeginInvoke(new ShowResFromQueue(form.ShowResFromQueueItem), new IntPtr(item));
        }

        /// <summary>
        /// Tells the registered connection dialog, on its thread, when serial ports come or go.
        /// </summary>
        private class PortWatcher
        {
            /// <summary>
            /// Written from the UI thread. Check copies it once into a local, so it tests and uses
            /// the same form.
            /// </summary>
            public ConnectForm form;
            private string lastNames;
            private readonly System.Threading.Timer timer;

            public PortWatcher()
            {
                // First tick after one second, then every second, on a thread-pool thread.
                this.timer = new System.Threading.Timer(this.Check, null, 1000, 1000);
            }

            private void Check(object state)
            {
                // Names are joined in the order returned, so any change in the set or in its order
                // counts as a change.
                string names = string.Join("\n", SerialPort.GetPortNames());
                ConnectForm target = this.form;
                // On the first tick lastNames is null, so that tick only records. BeginInvoke
                // needs a live form with a handle.
                if (this.lastNames != null && names != this.lastNames && target != null && !target.IsDisposed && target.IsHandleCreated)
                {
                    target.BeginInvoke(new DelegateUpdateDevList(target.UpdateDevList));
                }
                // Updated even when nothing was posted, so a change made while no form is
                // registered is not reported later.
                this.lastNames = names;
            }
        }
    }

    /// <summary>
    /// One open port: one Modbus transaction at a time, RTU (CRC-16, silence between frames) or
    /// ASCII (LRC, CR LF), a reply timeout and the error counters of TErrorStatistic.
    /// </summary>
    internal unsafe class Scheduler
    {
        /// <summary>
        /// Milliseconds allowed for the first byte of a reply.
        /// </summary>
        public int ReplyTimeout = 500;
        public Disconnect_Click disconnect;
        private readonly SerialPort port;
        private readonly bool ascii;
        /// <summary>
        /// The counters live in unmanaged memory so ErrStatInfo.AddValues can take them by pointer.
        /// </summary>
        private readonly TErrorStatistic* stat;
        /// <summary>
        /// Once set, by an I/O failure or by Close, each transaction returns NoResponse without
        /// touching the port.
        /// </summary>
        private bool failed;
        /// <summary>Guards the counters alone, so that collecting them does not wait for a reply.</summary>
        private readonly object counters = new object();

        public Scheduler(SerialPort port, bool ascii)
        {
            this.port = port;
            this.ascii = ascii;
            // AllocHGlobal does not zero memory, so the next line clears the counters.
            this.stat = (TErrorStatistic*) Marshal.AllocHGlobal(sizeof(TErrorStatistic));
            *this.stat = new TErrorStatistic();
        }

        public void Close()
        {
            // Takes the transaction lock, so a transaction in progress finishes before the port
            // closes and the counters are freed.
            lock (this)
            {
                if (this.port != null)
                {
                    this.port.Close();
                }
                this.failed = true;
                Marshal.FreeHGlobal((IntPtr) this.stat);
            }
        }

        public void CollectErrorStatistic(ErrStatInfo errStat)
        {
            // Adding and resetting under one lock means each error is counted once. Taking
            // counters rather than this avoids waiting for a reply in progress.
            lock (this.counters)
            {
                errStat.AddValues(this.stat);
                *this.stat = new TErrorStatistic();
            }
        }

        protected virtual void Send(byte[] frame)
        {
            if (!this.ascii)
            {
                // The RTU silence between frames: 38500/baud is about 3.5 characters of 11 bits,
                // in ms. 9600 baud gives 4 ms; 115200 gives 0, raised to 2 ms.
                Thread.Sleep(Math.Max(2, 38500 / this.port.BaudRate));
            }
            // Drops stale bytes, so a late reply to an earlier request is not read as this one.
            this.port.DiscardInBuffer();
            this.port.Write(frame, 0, frame.Length);
        }

        /// <summary>
        /// Reads what has come, up to count bytes; 0 when nothing came within timeout ms.
        /// </summary>
        protected virtual int Receive(byte[] buffer, int offset, int count, int timeout)
        {
            this.port.ReadTimeout = Math.Max(1, timeout);
            try
            {
                // Returns as soon as any byte is available, so it may return fewer than count
                // bytes. A timeout becomes 0.
                return this.port.Read(buffer, offset, count);
            }
            catch (TimeoutException)
            {
                return 0;
            }
        }

        public RegOperationResult Transaction(byte node, TypeOperation function, ushort address, ushort count, ushort[] data, out byte errCode)
        {
            errCode = 0;
            // Every request starts with node, function and the address high byte first. For
            // example, address 0x0102 gives 01 02.
            List<byte> pdu = new List<byte> { node, (byte) function, (byte) (address >> 8), (byte) address };
            switch (function)
            {
                case TypeOperation.WriteSingleCoil:
                    // Coil ON is sent as FF 00 and OFF as 00 00.
                    pdu.AddRange(new byte[] { (byte) (data[0] != 0 ? 0xFF : 0), 0 });
                    break;
                case TypeOperation.WriteSingleRegister:
                    pdu.AddRange(new byte[] { (byte) (data[0] >> 8), (byte) data[0] });
                    break;
                case TypeOperation.WriteMultiplyCoils:
                case TypeOperation.WriteMultipleRegisters:
                    bool bits = function == TypeOperation.WriteMultiplyCoils;
                    // Quantity, then the byte count. Ten coils give 2 bytes; two registers give 4.
                    pdu.AddRange(new byte[] { (byte) (count >> 8), (byte) count, (byte) (bits ? (count + 7) / 8 : count * 2) });
                    for (int i = 0; i < (bits ? (count + 7) / 8 : count); i++)
                    {
                        if (bits)
                        {
                            byte b = 0;
                            for (int k = 0; k < 8 && i * 8 + k < count; k++)
                            {
                                // Coils are packed least significant bit first: coil i*8+k becomes
                                // bit k of byte i.
                                b |= (byte) (data[i * 8 + k] != 0 ? 1 << k : 0);
                            }
                            pdu.Add(b);
                        }
                        else
                        {
                            pdu.AddRange(new byte[] { (byte) (data[i] >> 8), (byte) data[i] });
                        }
                    }
                    break;
                default:
                    // Other functions send only the quantity, giving node, function, address and
                    // quantity.
                    pdu.AddRange(new byte[] { (byte) (count >> 8), (byte) count });
                    break;
            }
            lock (this)
            {
                if (this.failed)
                {
                    return RegOperationResult.NoResponse;
                }
                byte[] reply;
                try
                {
                    // RTU appends the CRC; ASCII sends the PDU as hex with its LRC.
                    this.Send(this.ascii ? EncodeAscii(pdu.ToArray()) : AppendCrc(pdu.ToArray()));
                    reply = this.ascii ? this.ReceiveAscii() : this.ReceiveRtu();
                }
                catch (Exception ex) when (ex is System.IO.IOException || ex is InvalidOperationException || ex is UnauthorizedAccessException)
                {
                    this.failed = true;
                    lock (this.counters)
                    {
                        this.stat->NO_RESPONSE++;
                    }
                    Disconnect_Click handler = this.disconnect;
                    // Only a delegate whose target is a Control is posted, since BeginInvoke needs
                    // that control's thread.
                    if (handler != null && handler.Target is Control)
                    {
                        ((Control) handler.Target).BeginInvoke(handler, null, EventArgs.Empty);
                    }
                    return RegOperationResult.NoResponse;
                }
                lock (this.counters)
                {
                    // Checked under the counters lock, so counting and collecting do not
                    // interleave.
                    return this.CheckReply(reply, node, function, count, data, out errCode);
                }
            }
        }

        private RegOperationResult CheckReply(byte[] reply, byte node, TypeOperation function, ushort count, ushort[] data, out byte errCode)
        {
            errCode = 0;
            if (reply == null || reply.Length == 0)
            {
                this.stat->NO_RESPONSE++;
                return RegOperationResult.NoResponse;
            }
            // Length without the checksum: 2 CRC bytes for RTU, 1 LRC byte for ASCII.
            int length = reply.Length - (this.ascii ? 1 : 2);
            // Fewer than node, function and one more byte. The one-byte frame that ReceiveAscii
            // returns for bad text ends here as RC_SIZE.
            if (length < 3)
            {
                this.stat->RC_SIZE++;
                return RegOperationResult.NoResponse;
            }
            // The RTU CRC is compared low byte first, as AppendCrc writes it.
            if (this.ascii ? Lrc(reply, length) != reply[length] : Crc(reply, length) != (reply[length] | reply[length + 1] << 8))
            {
                this.stat->CHKSUM++;
                return RegOperationResult.NoResponse;
            }
            // The exception bit is masked off, so 0x83 is checked as function 3.
            int fn = reply[1] & 0x7F;
            if (Array.IndexOf(new[] { 1, 2, 3, 4, 5, 6, 15, 16, 22, 23 }, fn) < 0)
            {
                this.stat->NO_CMD++;
                return RegOperationResult.NoResponse;
            }
            if (reply[0] != node || fn != (int) function)
            {
                this.stat->RC_INCOR++;
                return RegOperationResult.NoResponse;
            }
            // An exception reply carries its code in byte 2. The caller gets ErrorCode and
            // errCode; codes not listed count as UNKNOWN.
            if ((reply[1] & 0x80) != 0)
            {
                errCode = reply[2];
                switch (errCode)
                {
                    case 1: this.stat->ILLEGAL_FUNCTION++; break;
                    case 2: this.stat->ILLEGAL_DATA_ADDRESS++; break;
                    case 3: this.stat->ILLEGAL_DATA_VALUE++; break;
                    case 4: this.stat->SERVER_DEVICE_FAILURE++; break;
                    case 6: this.stat->SLAVE_BUSY++; break;
                    default: this.stat->UNKNOWN++; break;
                }
                return RegOperationResult.ErrorCode;
            }
            bool read = fn <= 4;
            // A read reply is node, function, byte count and data, so its length is 3 plus the
            // count. For example, 2 registers give count 4 and length 7. A write reply echoes 6
            // bytes.
            if (read ? length != 3 + reply[2] : length != 6)
            {
                this.stat->RC_SIZE++;
                return RegOperationResult.NoResponse;
            }
            if (!read)
            {
                return RegOperationResult.Success;
            }
            bool bits = fn <= 2;
            // The byte count must match the request. Ten coils need 2 bytes and three registers
            // need 6; a mismatch counts as ALLOC.
            if (reply[2] != (bits ? (count + 7) / 8 : count * 2))
            {
                this.stat->ALLOC++;
                return RegOperationResult.NoResponse;
            }
            for (int i = 0; i < count && i < data.Length; i++)
            {
                // Coils are unpacked least significant bit first; registers are read high byte
                // first.
                data[i] = bits ? (ushort) ((reply[3 + i / 8] >> (i % 8)) & 1) : (ushort) (reply[3 + 2 * i] << 8 | reply[4 + 2 * i]);
            }
            return RegOperationResult.Success;
        }

        /// <summary>
        /// Reads a reply frame: as many bytes as its header announces, or up to a silence.
        /// </summary>
        private byte[] ReceiveRtu()
        {
            List<byte> frame = new List<byte>();
            // 300 bytes is more than the largest RTU frame.
            byte[] buffer = new byte[300];
            long deadline = Module1.Milliseconds() + this.ReplyTimeout;
            while (true)
            {
                int need = 300;
                if (frame.Count >= 2)
                {
                    int fn = frame[1];
                    // Total frame length, CRC included. An exception reply is 5. A read needs 3
                    // bytes until its byte count arrives, then 5 plus that count: reading 2
                    // registers needs 9. Write replies 5, 6, 15 and 16 are 8. Anything else reads
                    // until silence.
                    need = (fn & 0x80) != 0 ? 5 : fn <= 4 ? (frame.Count >= 3 ? 5 + frame[2] : 3) : fn <= 16 ? 8 : 300;
                }
                if (frame.Count >= need)
                {
                    return frame.ToArray();
                }
                // The first byte may take until the deadline; after that a 50 ms gap ends the
                // frame.
                int timeout = frame.Count == 0 ? (int) (deadline - Module1.Milliseconds()) : 50;
                // Asks only for the bytes still missing, so bytes of a following frame are not
                // taken.
                int n = timeout > 0 ? this.Receive(buffer, 0, need - frame.Count, timeout) : 0;
                if (n == 0)
                {
                    // Returns whatever came. Empty counts as no response, and a short frame fails
                    // the size or checksum checks.
                    return frame.ToArray();
                }
                frame.AddRange(new ArraySegment<byte>(buffer, 0, n));
            }
        }

        /// <summary>
        /// Reads ":" hex digits CR LF and returns the decoded bytes, the LRC last.
        /// </summary>
        private byte[] ReceiveAscii()
        {
            List<byte> text = new List<byte>();
            // One byte at a time, so reading stops exactly at the line feed.
            byte[] buffer = new byte[1];
            long deadline = Module1.Milliseconds() + this.ReplyTimeout;
            while (!text.Contains((byte) '\n'))
            {
                // The first character may take until the deadline; after that a 100 ms gap ends
                // the read.
                int timeout = text.Count == 0 ? (int) (deadline - Module1.Milliseconds()) : 100;
                if (timeout <= 0 || this.Receive(buffer, 0, 1, timeout) == 0)
                {
                    break;
                }
                // A colon restarts the frame, so bytes received before it are dropped.
                if (buffer[0] == ':')
                {
                    text.Clear();
                }
                text.Add(buffer[0]);
            }
            if (text.Count == 0)
            {
                return null;
            }
            string s = System.Text.Encoding.ASCII.GetString(text.ToArray()).TrimEnd('\r', '\n');
            // A colon plus an even number of hex digits gives an odd length. For example,
            // ":010300" has 7 characters and decodes to 3 bytes.
            if (!s.StartsWith(":") || s.Length % 2 == 0)
            {
                return new byte[1];
            }
            byte[] frame = new byte[(s.Length - 1) / 2];
            for (int i = 0; i < frame.Length; i++)
            {
                frame[i] = Convert.ToByte(s.Substring(1 + 2 * i, 2), 16);
            }
            return frame;
        }

        public static int Crc(byte[] frame, int length)
        {
            int crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= frame[i];
                for (int k = 0; k < 8; k++)
                {
                    // The reflected CRC-16 of Modbus: start value 0xFFFF, polynomial 0xA001,
                    // shifted right one bit at a time.
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
                }
            }
            return crc;
        }

        public static byte Lrc(byte[] frame, int length)
        {
            int sum = 0;
            for (int i = 0; i < length; i++)
            {
                sum += frame[i];
            }
            // The negated byte sum, so the frame bytes plus the LRC add up to 0 mod 256. For
            // example, 01 03 sums to 4, giving 0xFC.
            return (byte) -sum;
        }

        public static byte[] AppendCrc(byte[] pdu)
        {
            int crc = Crc(pdu, pdu.Length);
            byte[] frame = new byte[pdu.Length + 2];
            pdu.CopyTo(frame, 0);
            // The CRC goes low byte first.
            frame[pdu.Length] = (byte) crc;
            frame[pdu.Length + 1] = (byte) (crc >> 8);
            return frame;
        }

        public static byte[] EncodeAscii(byte[] pdu)
        {
            // BitConverter gives uppercase pairs such as "01-03", and the dashes are removed. For
            // example, 01 03 00 00 00 04 (sum 8) gives ":010300000004F8" followed by CR LF.
            string hex = BitConverter.ToString(pdu).Replace("-", "") + Lrc(pdu, pdu.Length).ToString("X2");
            return System.Text.Encoding.ASCII.GetBytes(":" + hex + "\r\n");
        }
    }
}
