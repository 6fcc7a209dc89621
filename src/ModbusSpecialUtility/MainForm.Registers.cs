/*
 * Builds the register tables for the identified controller model and routes every polling or spot
 * result to the log, the grid and the error indicator. Connecting creates the spot queue item with
 * its two events and starts the spot thread. InitRegistersArray_New then rebuilds the tables in
 * unmanaged memory from RegisterMap and starts a polling thread that shares them; DestroyAllObject
 * must run before any rebuild. Table pointers and counts change together under Module1.tablesLock.
 * The shown and active flags on each item tie the list selection, the grid rows and
 * Set_pqItem_New_Enabled together.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ModbusSpecialUtility
{
    public unsafe partial class MainForm
    {
        /// <summary>
        /// Table indexes serve both as RegisterDef.Table and as indexes into the counts and tables
        /// arrays, which are sized CombinedTable + 1 (7), so CombinedTable must stay the largest.
        /// </summary>
        private const int InputSignalTable = 0, ControlSignalTable = 1, StatusTable = 2, ControlTable = 3, SystemTable = 4, UserProgramTable = 5, CombinedTable = 6;
        /// <summary>Addresses below zero are taken from Device_descr; a register whose address is 0 there is left out.</summary>
        private const int ErrorCodeAddress = -1, SaveParametersAddress = -2, ResetAddress = -3;

        /// <summary>
        /// One entry of the register map, copied and adjusted into a qItem_new when the tables are
        /// built.
        /// </summary>
        private struct RegisterDef
        {
            public int Table;
            public TypeOperation Function;
            /// <summary>
            /// A negative value is one of the placeholder constants, replaced with the matching
            /// Device_descr address when the tables are built.
            /// </summary>
            public int Address;
            public ushort Count;
            public TypeRegEnum Type;
            public string Name;

            public RegisterDef(int table, TypeOperation function, int address, ushort count, TypeRegEnum type, string name)
            {
                this.Table = table;
                this.Function = function;
                this.Address = address;
                this.Count = count;
                this.Type = type;
                this.Name = name;
            }
        }

        /// <summary>
        /// The register map: the programmable models' tables, then the Combined table of the others.
        /// </summary>
        private static readonly RegisterDef[] RegisterMap =
        {
            new RegisterDef(InputSignalTable, TypeOperation.ReadDiscreteInputs, 0, 1, TypeRegEnum.BOOL, "IN1"),
            new RegisterDef(InputSignalTable, TypeOperation.ReadDiscreteInputs, 1, 1, TypeRegEnum.BOOL, "IN2"),
            new RegisterDef(InputSignalTable, TypeOperation.ReadDiscreteInputs, 2, 1, TypeRegEnum.BOOL, "IN3"),
            new RegisterDef(InputSignalTable, TypeOperation.ReadDiscreteInputs, 3, 1, TypeRegEnum.BOOL, "IN4"),
            new RegisterDef(ControlSignalTable, TypeOperation.ReadCoils, 0, 1, TypeRegEnum.BOOL, "OUT1"),
            new RegisterDef(ControlSignalTable, TypeOperation.ReadCoils, 1, 1, TypeRegEnum.BOOL, "OUT2"),
            new RegisterDef(ControlSignalTable, TypeOperation.ReadCoils, 2, 1, TypeRegEnum.BOOL, "OUT3"),
            new RegisterDef(ControlSignalTable, TypeOperation.ReadCoils, 3, 1, TypeRegEnum.BOOL, "OUT4"),
            new RegisterDef(StatusTable, TypeOperation.ReadInputRegisters, 0, 1, TypeRegEnum.UINT_DEC, "HW_MAJOR"),
            new RegisterDef(StatusTable, TypeOperation.ReadInputRegisters, 1, 1, TypeRegEnum.UINT_DEC, "HW_MINOR"),
            new RegisterDef(StatusTable, TypeOperation.ReadInputRegisters, 2, 1, TypeRegEnum.UINT_DEC, "FW_MAJOR"),
            new RegisterDef(StatusTable, TypeOperation.ReadInputRegisters, 3, 1, TypeRegEnum.UINT_DEC, "FW_MINOR"),
            new RegisterDef(StatusTable, TypeOperation.ReadHoldingRegisters, ErrorCodeAddress, 1, TypeRegEnum.UINT_HEX, "ERROR_CODE"),
            new RegisterDef(ControlTable, TypeOperation.ReadHoldingRegisters, 0x5005, 1, TypeRegEnum.UINT_DEC, "MODE_USER_PROGRAM"),
            new RegisterDef(SystemTable, TypeOperation.ReadHoldingRegisters, SaveParametersAddress, 1, TypeRegEnum.UINT_DEC, "SAVE_PARAMETERS"),
            new RegisterDef(SystemTable, TypeOperation.ReadHoldingRegisters, ResetAddress, 1, TypeRegEnum.UINT_DEC, "RESET"),
            new RegisterDef(UserProgramTable, TypeOperation.ReadHoldingRegisters, 0x7006, 1, TypeRegEnum.UINT_DEC, "PC"),
            new RegisterDef(CombinedTable, TypeOperation.ReadInputRegisters, 0, 1, TypeRegEnum.UINT_DEC, "HW_MAJOR"),
            new RegisterDef(CombinedTable, TypeOperation.ReadInputRegisters, 1, 1, TypeRegEnum.UINT_DEC, "HW_MINOR"),
            new RegisterDef(CombinedTable, TypeOperation.ReadInputRegisters, 2, 1, TypeRegEnum.UINT_DEC, "FW_MAJOR"),
            new RegisterDef(CombinedTable, TypeOperation.ReadInputRegisters, 3, 1, TypeRegEnum.UINT_DEC, "FW_MINOR"),
            new RegisterDef(CombinedTable, TypeOperation.ReadHoldingRegisters, SaveParametersAddress, 1, TypeRegEnum.UINT_DEC, "SAVE_PARAMETERS"),
            new RegisterDef(CombinedTable, TypeOperation.ReadHoldingRegisters, ResetAddress, 1, TypeRegEnum.UINT_DEC, "RESET"),
        };

        /// <summary>
        /// The disconnect handle is made once and reused on later connects; a cancelled dialog or a
        /// missing scheduler leaves everything as it was.
        /// </summary>
        private void подключитьToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.disconnectComPort == null)
            {
                this.disconnectComPort = Module1.ToHandle(new Disconnect_Click(this.отключитьToolStripMenuItem_Click));
            }
            using (ConnectForm form = new ConnectForm())
            {
                form.parentForm = this;
                if (form.ShowDialog(this) != DialogResult.OK || this.hScheduler == null)
                {
                    return;
                }
            }
            // On a reconnect, the previous spot item's events and memory are released before a new
            // item takes its place.
            if (this.pSpotQueueItem != null)
            {
                Module1.CloseEvent(this.pSpotQueueItem->hEventSpot);
                Module1.CloseEvent(this.pSpotQueueItem->hEventPoll);
                Marshal.FreeHGlobal((IntPtr) this.pSpotQueueItem);
            }
            // AllocHGlobal memory is not initialised, so the struct is zeroed before its events
            // and flag are set.
            this.pSpotQueueItem = (TQueueItem*) Marshal.AllocHGlobal(sizeof(TQueueItem));
            *this.pSpotQueueItem = new TQueueItem();
            this.pSpotQueueItem->hEventSpot = Module1.CreateEvent();
            this.pSpotQueueItem->hEventPoll = Module1.CreateEvent();
            // The cyclic polling setting is copied into the spot item only here, at connect time.
            this.pSpotQueueItem->cyclicPolling = this.FCyclePollingEnabled;
            this.bConnect = true;
            this.hSpotThread = Module1.StartThread(() => Module1.SpotThreadProc(this));
            this.toolStripStatusLabel1.BackColor = SystemColors.Control;
            this.toolStripStatusLabel1.Text = this.comPortStr + " connected";
            this.подключитьToolStripMenuItem.Enabled = false;
            this.отключитьToolStripMenuItem.Enabled = true;
        }

        /// <summary>
        /// Builds the tables of the identified model and starts their polling thread.
        /// </summary>
        public void InitRegistersArray_New(int devID, ushort hwMinor, ushort fwMajor, ushort fwMinor)
        {
            // Without a scheduler there is no connection, and no tables are built.
            if (this.hScheduler == null)
            {
                return;
            }
            // Stops the previous poll thread and frees the old tables first, so this method can
            // run again for a new identification.
            this.DestroyAllObject();
            this.hwMajorGlobal = (ushort) devID;
            this.hwMinorGlobal = hwMinor;
            this.fwMajorGlobal = fwMajor;
            this.fwMinorGlobal = fwMinor;
            this.InitializeComponentDependVersion();
            bool programmable = this.ControllerModelIsProgrammable(devID);
            // Only devID 2001 or 6 gets the Combined table; a model can get both the Combined
            // table and the programmable tables.
            this.ShowCombinedTable = devID == 2001 || devID == 6;
            List<RegisterDef> defs = new List<RegisterDef>();
            foreach (RegisterDef entry in RegisterMap)
            {
                RegisterDef def = entry;
                // Placeholders take their device-specific address; for example, ERROR_CODE (-1)
                // becomes Device_descr.reset_error_register_address.
                def.Address = def.Address == ErrorCodeAddress ? this.Device_descr.reset_error_register_address : def.Address == SaveParametersAddress ? this.Device_descr.save_parameters_register_addres : def.Address == ResetAddress ? this.Device_descr.reset_register_addres : def.Address;
                // A placeholder whose device address is 0 is dropped, while a genuine address 0
                // such as IN1 or HW_MAJOR is kept because its map address is not negative.
                // Combined entries need ShowCombinedTable; all other entries need a programmable
                // model.
                if ((def.Address != 0 || entry.Address >= 0) && (def.Table == CombinedTable ? this.ShowCombinedTable : programmable))
                {
                    defs.Add(def);
                }
            }
            // Per table, the number of items and a pointer to its first item.
            int[] counts = new int[CombinedTable + 1];
            qItem_new*[] tables = new qItem_new*[CombinedTable + 1];
            BxSDreg_new* bxsd = (BxSDreg_new*) Marshal.AllocHGlobal(sizeof(BxSDreg_new));
            *bxsd = new BxSDreg_new();
            // At least one item is allocated even when no entry passes the filter; in that case
            // every table pointer stays null and every count stays 0.
            bxsd->pAll = (qItem_new*) Marshal.AllocHGlobal(Math.Max(1, defs.Count) * sizeof(qItem_new));
            for (int i = 0; i < defs.Count; i++)
            {
                // Items are contiguous in map order, so each table is the run that starts at its
                // first item. This holds only while RegisterMap keeps each table's entries
                // together.
                qItem_new* item = bxsd->pAll + i;
                *item = new qItem_new();
                item->function = (int) defs[i].Function;
                // Device addresses are cut to 16 bits here.
                item->address = (ushort) defs[i].Address;
                item->count = defs[i].Count;
                item->typeReg = (int) defs[i].Type;
                item->enabled = 1;
                item->period = (uint) PeriodEnum._1с;
                SetItemName(item, defs[i].Name);
                // The post-increment is 0 only for the first item of a table, which becomes that
                // table's start pointer.
                if (counts[defs[i].Table]++ == 0)
                {
                    tables[defs[i].Table] = item;
                }
                // This pointer lets ShowResFromQueueItem recognise the error-code result and
                // update the status indicator.
                if (defs[i].Name == "ERROR_CODE")
                {
                    bxsd->pErrorCode = item;
                }
            }
            bxsd->pInputSignal = tables[InputSignalTable];
            bxsd->pControlSignal = tables[ControlSignalTable];
            bxsd->pStatus = tables[StatusTable];
            bxsd->pControl = tables[ControlTable];
            bxsd->pSystem = tables[SystemTable];
            bxsd->pUserProgramm = tables[UserProgramTable];
            bxsd->pCombined = tables[CombinedTable];
            // Counts and the new table pointer are published together under the lock, so a reader
            // holding the lock never pairs a new pointer with old counts.
            lock (Module1.tablesLock)
            {
                this.countInputSignalReg = counts[InputSignalTable];
                this.countControlSignalReg = counts[ControlSignalTable];
                this.countStatusReg = counts[StatusTable];
                this.countControlReg = counts[ControlTable];
                this.countSystemReg = counts[SystemTable];
                this.countUserProgrammReg = counts[UserProgramTable];
                this.countCombinedRegisters = counts[CombinedTable];
                this.countAllReg = defs.Count;
                this.bxsd_registers_new = bxsd;
            }
            // Only bTerminate is set before the thread starts; DestroyAllObject later sets it to 1
            // to end the thread.
            ThreadContainer_new* container = (ThreadContainer_new*) Marshal.AllocHGlobal(sizeof(ThreadContainer_new));
            container->bTerminate = 0;
            container->hPollThread = Module1.StartThread(() => Module1.PollThreadProc(this, container));
            this.thrCont_new = container;
            // Every programmable-only table is listed or hidden together; PID is never listed
            // here.
            this.UpdateMenuListItems(0, programmable, programmable, programmable, programmable, programmable, false, programmable, this.ShowCombinedTable);
        }

        /// <summary>
        /// Names under 16 characters go into the inline name buffer. Longer ones get their own
        /// block of length + 1 bytes, and nameCapacity records its size for DestroyAllObject. For
        /// example, "SAVE_PARAMETERS" (15 characters) stays inline, while "MODE_USER_PROGRAM" (17)
        /// gets 18 bytes. Each char is stored as its low byte.
        /// </summary>
        private static void SetItemName(qItem_new* item, string name)
        {
            byte* text = item->name;
            if (name.Length >= 16)
            {
                text = item->pName = (byte*) Marshal.AllocHGlobal(name.Length + 1);
                item->nameCapacity = name.Length + 1;
            }
            for (int i = 0; i < name.Length; i++)
            {
                text[i] = (byte) name[i];
            }
            // The terminating zero is written but not counted in nameSize.
            text[name.Length] = 0;
            item->nameSize = name.Length;
        }

        /// <summary>
        /// Ends the polling thread, frees the tables and leaves Info and Log in the list.
        /// </summary>
        public void DestroyAllObject()
        {
            // The poll thread is woken through the spot item's poll event, so pSpotQueueItem must
            // still exist whenever a poll thread does. The thread is then awaited with no timeout
            // before its handle and container are freed.
            if (this.thrCont_new != null)
            {
                this.thrCont_new->bTerminate = 1;
                Module1.SetEvent(this.pSpotQueueItem->hEventPoll);
                Module1.WaitForSingleObject(this.thrCont_new->hPollThread, uint.MaxValue);
                // hPollThread is a GCHandle pointer; it is released only after the thread has
                // ended.
                GCHandle.FromIntPtr((IntPtr) this.thrCont_new->hPollThread).Free();
                Marshal.FreeHGlobal((IntPtr) this.thrCont_new);
                this.thrCont_new = null;
            }
            // Freeing and nulling under the lock keeps readers that take the lock from seeing
            // freed tables.
            lock (Module1.tablesLock)
            {
                if (this.bxsd_registers_new != null)
                {
                    for (int i = 0; i < this.countAllReg; i++)
                    {
                        // Only SetItemName's heap names have a capacity of 16 or more (at least
                        // 17). Inline names leave it at zero, because the items were zeroed.
                        if (this.bxsd_registers_new->pAll[i].nameCapacity >= 16)
                        {
                            Marshal.FreeHGlobal((IntPtr) this.bxsd_registers_new->pAll[i].pName);
                        }
                    }
                    Marshal.FreeHGlobal((IntPtr) this.bxsd_registers_new->pAll);
                    Marshal.FreeHGlobal((IntPtr) this.bxsd_registers_new);
                    this.bxsd_registers_new = null;
                }
                this.countAllReg = 0;
            }
            this.regEdit = null;
            this.propertyGrid1.SelectedObject = null;
            this.dataGridView1.Rows.Clear();
            this.errCodeGlobal = 0;
            this.toolStripStatusLabel4.Visible = false;
            // With every table hidden, the list holds only Info and Log.
            this.UpdateMenuListItems(0, false, false, false, false, false, false, false, false);
        }

        /// <summary>
        /// Stops the polling of every item; a non-zero resetShown also takes them out of the shown table.
        /// </summary>
        public void SwitchOffEnabeAllObject(int resetShown)
        {
            // The null check is part of the loop condition, so nothing happens when no tables
            // exist.
            for (int i = 0; this.bxsd_registers_new != null && i < this.countAllReg; i++)
            {
                this.bxsd_registers_new->pAll[i].active = 0;
                if (resetShown != 0)
                {
                    this.bxsd_registers_new->pAll[i].shown = 0;
                }
            }
        }

        /// <summary>
        /// Polls a shown item while it is enabled and cyclic polling is on.
        /// </summary>
        public void Set_pqItem_New_Enabled(qItem_new* item, bool enabled)
        {
            // An item is active only when it is enabled, shown and cyclic polling is on; for
            // example, an enabled item in a table that is not displayed stays inactive. Resetting
            // nextPoll and signalling the poll event apply the change at once.
            item->active = (byte) (enabled && item->shown != 0 && this.FCyclePollingEnabled ? 1 : 0);
            item->nextPoll = 0;
            if (this.pSpotQueueItem != null)
            {
                Module1.SetEvent(this.pSpotQueueItem->hEventPoll);
            }
        }

        /// <summary>
        /// Fills the navigation list with the given tables, then Info and Log, and selects selectIndex.
        /// </summary>
        public void UpdateMenuListItems(int selectIndex, bool inputSignal, bool controlSignal, bool status, bool control, bool system, bool pid, bool userProgram, bool combined)
        {
            // Items.Add returns each entry's index, and an absent table gets -1, which
            // SelectedIndex never equals. For example, with Combined and the programmable tables
            // listed, Info is 7 and Log is 8.
            this.listBox1.Items.Clear();
            this.IndexCombinedTable = combined ? this.listBox1.Items.Add("Combined") : -1;
            this.IndexInputSignalTable = inputSignal ? this.listBox1.Items.Add("Input signals") : -1;
            this.IndexControlSignalTable = controlSignal ? this.listBox1.Items.Add("Control signals") : -1;
            this.IndexStatusTable = status ? this.listBox1.Items.Add("Status") : -1;
            this.IndexControlTable = control ? this.listBox1.Items.Add("Control") : -1;
            this.IndexSystemTable = system ? this.listBox1.Items.Add("System") : -1;
            this.IndexUserProgramTable = userProgram ? this.listBox1.Items.Add("User program") : -1;
            this.IndexPIDTable = pid ? this.listBox1.Items.Add("PID") : -1;
            this.IndexInfoTable = this.listBox1.Items.Add("Info");
            this.IndexLogTable = this.listBox1.Items.Add("Log");
            // Resetting oldIndex makes the selection below count as new, even when it is the same
            // index, and lets the handler recompute every item's active flag.
            this.oldIndex = -1;
            // Setting SelectedIndex raises listBox1_SelectedIndexChanged, which shows the chosen
            // panel.
            this.listBox1.SelectedIndex = selectIndex;
        }

        /// <summary>
        /// Shows the chosen entry's panel; a table's items are shown and polled, the previous ones stop.
        /// </summary>
        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            int index = this.listBox1.SelectedIndex;
            // On the first selection after the list is rebuilt, each item's active flag is
            // recomputed from its own enabled flag.
            if (this.oldIndex == -1 && this.FCyclePollingEnabled)
            {
                for (int i = 0; this.bxsd_registers_new != null && i < this.countAllReg; i++)
                {
                    this.Set_pqItem_New_Enabled(this.bxsd_registers_new->pAll + i, this.bxsd_registers_new->pAll[i].enabled != 0);
                }
            }
            // Log is handled before the same-index check, so choosing Log again still refreshes
            // the error statistics.
            if (index == this.IndexLogTable)
            {
                this.ShowPanel(3);
                this.CollectErrStat();
                this.propertyGrid2.Refresh();
                this.oldIndex = index;
                return;
            }
            if (index == this.oldIndex || index < 0)
            {
                return;
            }
            this.oldIndex = index;
            if (index == this.IndexInfoTable)
            {
                this.ShowPanel(1);
                return;
            }
            BxSDreg_new* bxsd = this.bxsd_registers_new;
            if (bxsd == null)
            {
                return;
            }
            // Any other index falls through to the Combined table; Info and Log have already
            // returned.
            qItem_new* table = index == this.IndexInputSignalTable ? bxsd->pInputSignal : index == this.IndexControlSignalTable ? bxsd->pControlSignal : index == this.IndexStatusTable ? bxsd->pStatus : index == this.IndexControlTable ? bxsd->pControl : index == this.IndexSystemTable ? bxsd->pSystem : index == this.IndexUserProgramTable ? bxsd->pUserProgramm : bxsd->pCombined;
            int count = index == this.IndexInputSignalTable ? this.countInputSignalReg : index == this.IndexControlSignalTable ? this.countControlSignalReg : index == this.IndexStatusTable ? this.countStatusReg : index == this.IndexControlTable ? this.countControlReg : index == this.IndexSystemTable ? this.countSystemReg : index == this.IndexUserProgramTable ? this.countUserProgrammReg : this.countCombinedRegisters;
            this.regEdit = null;
            this.propertyGrid1.SelectedObject = null;
            this.ClearTables(index == this.IndexUserProgramTable ? 2 : 0);
            for (int i = 0; i < count; i++)
            {
                // Grid rows follow the order of shown items in pAll. ShowResFromQueueItem and
                // dataGridView1_SelectionChanged both rely on this to map rows back to items.
                table[i].shown = 1;
            }
            this.UpdateRegistersTable(count, table);
        }

        /// <summary>
        /// Shows one result of the polling or spotting thread: its log row, its table cell, the
        /// error indicator and the register being edited.
        /// </summary>
        public void ShowResFromQueueItem(IntPtr ptrItem)
        {
            if (this.hScheduler == null)
            {
                return;
            }
            // A spot result is recognised by its pointer alone; four data words are copied, and
            // DataString prints only as many as the count says.
            if (ptrItem == (IntPtr) this.pSpotQueueItem)
            {
                TQueueItem* q = this.pSpotQueueItem;
                ushort[] data = { q->data[0], q->data[1], q->data[2], q->data[3] };
                this.LogOperation((RegOperationResult) q->result, q->address, q->count, (TypeOperation) q->function, q->errCode, DataString(data, q->count));
                return;
            }
            BxSDreg_new* bxsd = this.bxsd_registers_new;
            qItem_new* item = (qItem_new*) ptrItem;
            // Pointers outside the current tables are ignored, such as results that arrive after
            // the tables were rebuilt or freed.
            if (bxsd == null || item < bxsd->pAll || item >= bxsd->pAll + this.countAllReg)
            {
                return;
            }
            item->pending = 0;
            RegOperationResult result = (RegOperationResult) item->result;
            // The 32-bit value is split low word first; for example, 0x00010002 becomes {0x0002,
            // 0x0001}, and a count of 1 logs only 0x0002.
            ushort[] value = { (ushort) item->value, (ushort) (item->value >> 16) };
            this.LogOperation(result, item->address, item->count, (TypeOperation) item->function, item->errCode, result == RegOperationResult.Success ? DataString(value, item->count) : "");
            if (result != RegOperationResult.Success)
            {
                return;
            }
            if (item == bxsd->pErrorCode)
            {
                this.errCodeGlobal = (ushort) item->value;
                this.toolStripStatusLabel4.Visible = this.errCodeGlobal != 0;
            }
            if (item->shown != 0)
            {
                // The row is the number of shown items before this one; for example, with items 3,
                // 4 and 5 shown, item 5 is row 2.
                int row = 0;
                for (qItem_new* p = bxsd->pAll; p < item; p++)
                {
                    row += p->shown;
                }
                if (row < this.dataGridView1.Rows.Count)
                {
                    this.dataGridView1.Rows[row].Cells[2].Value = new RegEdit(ptrItem, this).dValue;
                }
                // The editor grid is refreshed only for the address being edited, and only while
                // it is not in use.
                if (this.regEdit != null && this.regEdit.ADDRESS == item->address && !this.propertyActive)
                {
                    this.propertyGrid1.Refresh();
                }
            }
        }

        /// <summary>
        /// Each word becomes "0x" and four hex digits with a trailing space; for example, {0x12,
        /// 0xABCD} with count 2 gives "0x0012 0xABCD ". The count is capped at the array length.
        /// </summary>
        public static string DataString(ushort[] data, int count)
        {
            string text = "";
            for (int i = 0; i < count && i < data.Length; i++)
            {
                text += string.Format("0x{0:X4} ", data[i]);
            }
            return text;
        }

        /// <summary>
        /// Logs one request and its outcome unless logging is stopped, and takes the error counters.
        /// </summary>
        public void LogOperation(RegOperationResult result, ushort address, ushort count, TypeOperation function, byte errCode, string data)
        {
            if (!this.LogDisable)
            {
                this.PrintLog_OperationResult(result, address, this.NodeID, count, function, errCode, data);
            }
            // The error statistics are gathered even when logging is disabled.
            this.CollectErrStat();
        }

        private void CollectErrStat()
        {
            if (this.hScheduler != null)
            {
                Module1.CollectErrorStatistic(this.hScheduler, this.errStat);
            }
        }

        private void dataGridView1_SelectionChanged(object sender, EventArgs e)
        {
            BxSDreg_new* bxsd = this.bxsd_registers_new;
            if (this.dataGridView1.CurrentRow == null || bxsd == null)
            {
                return;
            }
            int row = this.dataGridView1.CurrentRow.Index;
            // Finds the row-th shown item by counting down on each shown one; for example, row 1
            // selects the second shown item.
            for (int i = 0; i < this.countAllReg; i++)
            {
                if (bxsd->pAll[i].shown != 0 && row-- == 0)
                {
                    this.regEdit = new RegEdit((IntPtr) (bxsd->pAll + i), this);
                    this.propertyGrid1.SelectedObject = this.regEdit;
                    return;
                }
            }
        }

        /// <summary>
        /// Writes one holding register and reports it as the register editor does.
        /// </summary>
        private void WriteServiceRegister(ushort address, ushort value)
        {
            // The item lives on this method's stack, so the pointer passed to RegEdit is valid
            // only during this call.
            qItem_new item = new qItem_new();
            item.function = (int) TypeOperation.ReadHoldingRegisters;
            item.address = address;
            item.count = 1;
            new RegEdit(new IntPtr(&item), this).WriteValue(value);
        }

        private void SaveParametersToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.WriteServiceRegister(this.Device_descr.save_parameters_register_addres, this.Device_descr.save_parameters_value);
        }

        private void ResetToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.WriteServiceRegister(this.Device_descr.reset_register_addres, this.Device_descr.reset_value);
        }

        private void toolStripStatusLabel4_MouseDown(object sender, MouseEventArgs e)
        {
            // A zero address means the device has no error-reset register, the same rule the
            // tables use to leave it out.
            if (e.Button == MouseButtons.Left && this.Device_descr.reset_error_register_address != 0)
            {
                this.WriteServiceRegister(this.Device_descr.reset_error_register_address, this.Device_descr.reset_error_value);
            }
        }

        private void button_save_log_Click(object sender, EventArgs e)
        {
            if (this.saveFileDialog_Log.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }
            // Only I/O and access errors are reported; any other exception propagates.
            try
            {
                this.SaveLog(this.saveFileDialog_Log.FileName);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                MessageBox.Show(this, ex.Message, "Save to file", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Writes one line per log row: the request, a tab, the response.
        /// </summary>
        private void SaveLog(string path)
        {
            using (StreamWriter writer = new StreamWriter(path))
            {
                foreach (DataGridViewRow row in this.dataGridView2.Rows)
                {
                    // An empty cell adds nothing between the tab and the line end.
                    writer.WriteLine(row.Cells[0].Value + "\t" + row.Cells[1].Value);
                }
            }
        }
    }
}
