/*
 * Drives the device side of the main window. It sets English captions, identifies the connected
 * controller from its hardware and firmware version numbers, and fills the program editor's
 * instruction menus. It also fills the register table from native records, logs each Modbus
 * request and its outcome as coloured rows, and tears down the connection. Identification flows
 * DeviceIdSpoted → the_same_device → GetModelNameByHW → UpdateDeviceServiceValues →
 * UpdateInterfaceFunctions, all sharing Device_descr and the last-seen version numbers in Module1.
 * The log relies on logColor being set by the string builders before a row is added, because the
 * RowsAdded handler paints the new row with whatever logColor holds then.
 */
namespace ModbusSpecialUtility
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    public partial class MainForm : Form
    {
        /// <summary>
        /// Sets every menu, label, column header and dialog caption to English text. It also
        /// appends the four English tab pages to tabControl1, so those pages exist only after this
        /// method has run. The save-log dialog filters on .txt files, while the program open/save
        /// dialogs filter on .msuprog files.
        /// </summary>
        private void InitializeLocale()
        {
            подключениеToolStripMenuItem.Text = "Connection";
            подключитьToolStripMenuItem.Text = "Connect...";
            отключитьToolStripMenuItem.Text = "Disconnect";
            выходToolStripMenuItem.Text = "Exit";
            поддержкаToolStripMenuItem.Text = "Support";
            оПрограммеToolStripMenuItem.Text = "About";
            SaveParametersToolStripMenuItem.Text = "Save parameters";
            ResetToolStripMenuItem.Text = "Reset";
            сервисToolStripMenuItem.Text = "Service";
            активацияToolStripMenuItem.Text = "Activation";
            конфигурацияДляТестированияToolStripMenuItem.Text = "Testing configuration";
            стартToolStripMenuItem.Text = "Start bit";
            стопToolStripMenuItem.Text = "Stop bit";
            хардСтопToolStripMenuItem.Text = "Hard stop bit";
            сбросToolStripMenuItem.Text = "CLR bit";
            toolStripStatusLabel1.Text = "COM port not connected";
            groupBox1.Text = "Navigation panel";
            // Called between the group box captions so the navigation list is set up with all
            // flags false before the rest of the layout text is filled in.
            UpdateMenuListItems(0, false, false, false, false, false, false, false, false);
            groupBox2.Text = "Register information";
            Column4.HeaderText = "Request";
            Column5.HeaderText = "Response";
            очиститьЛогToolStripMenuItem.Text = "Clear the log";
            остановитьЛогированиеToolStripMenuItem.Text = "Stop logging";
            button1.Text = "Reset";
            button_save_log.Text = "Save to file";
            TabPage_ModeDevice_1_en.Text = "Modbus mode";
            tabControl1.TabPages.Add(TabPage_ModeDevice_1_en);
            TabPage_ModeDevice_2_en.Text = "Manual mode";
            tabControl1.TabPages.Add(TabPage_ModeDevice_2_en);
            TabPage_ExternalInputs_en.Text = "Extern inputs mode";
            tabControl1.TabPages.Add(TabPage_ExternalInputs_en);
            TabPage_InputsFilter_en.Text = "Contact bounce suppression";
            tabControl1.TabPages.Add(TabPage_InputsFilter_en);
            файлToolStripMenuItem.Text = "File";
            новыйToolStripMenuItem.Text = "New";
            открытьToolStripMenuItem.Text = "Open";
            сохранитьToolStripMenuItem.Text = "Save";
            сохранитьКакToolStripMenuItem.Text = "Save as...";
            программаToolStripMenuItem.Text = "Program";
            toolStripMenuItem3.Text = "Read (Controller storage - > Controller buffer)";
            скачатьКонтроллерПКToolStripMenuItem.Text = "Download (Controller buffer - > PC)";
            загрузитьПККонтроллерToolStripMenuItem.Text = "Upload (PC -> Controller buffer)";
            toolStripMenuItem1.Text = "Write (Controller buffer -> Controller storage)";
            подсказкаСинтаксисаToolStripMenuItem.Text = "Syntax options";
            Column1.HeaderText = "Address (HEX)";
            Column2.HeaderText = "Name";
            Column3.HeaderText = "Value";
            saveFileDialog_Log.Filter = "Modbus Special Utility files|*.txt|All files|*.*";
            saveFileDialog1.Filter = "Modbus Special Utility files|*.msuprog|All files|*.*";
            openFileDialog1.Filter = "Modbus Special Utility files|*.msuprog|All files|*.*";
            chbxCyclicPolling.Text = "Stop polling";
            chbxCyclicPolling2.Text = "Stop polling";
        }

        /// <summary>
        /// Decides whether the connected hardware gets program-instruction menus at all. It returns
        /// true only when hw_Mj is 0x3e8, 0x3e9, 0x3ea or 0x7d2, and false for every other value,
        /// including 6 and 0x7d1.
        /// </summary>
        private bool NeedLoadInstrLists(ushort hw_Mj, ushort hw_Mn)
        {
            int num = hw_Mj;
            // Values up to 0x3ea go through the switch; above it only 0x7d2 passes. For example,
            // 0x7d1 fails the else-if test and returns false.
            if (num <= 0x3ea)
            {
                switch (num)
                {
                    case 0x3ea:
                        break;

                    case 0x3e8:
                        break;
                    case 0x3e9:
                        break;
                    default:
                        return false;
                }
            }
            else if (num != 0x7d2)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fills the add-instruction and first-argument context menus with a set that depends on
        /// the firmware version in fwMajorGlobal/fwMinorGlobal. It does nothing when
        /// NeedLoadInstrLists rejects the hardware. It only adds items and never removes them, so
        /// it expects empty menus; InitializeComponentDependVersion clears them first.
        /// </summary>
        private void DoLoadInstrLists()
        {
            if (NeedLoadInstrLists(hwMajorGlobal, hwMinorGlobal))
            {
                // Firmware major 2 or above gets the full set. That set adds separators, the
                // arithmetic and bitwise instructions, D-variant submenus under MOV and the
                // conditional jumps, and the extra argument registers from gX to jX. It also
                // enables toolStripMenuItem9 and toolStripMenuItem10.
                if (fwMajorGlobal >= 2)
                {
                    this.contextMenuStripAddInstruction.Items.AddRange(new ToolStripItem[] { this.toolStripMenuItem2, this.mOVToolStripMenuItem, this.dELAYToolStripMenuItem, this.toolStripSeparator7, this.jMPToolStripMenuItem, this.rJMPToolStripMenuItem, this.jEToolStripMenuItem, this.rJEToolStripMenuItem, this.jNEToolStripMenuItem, this.rJNEToolStripMenuItem, this.jGToolStripMenuItem, this.rJGToolStripMenuItem, this.jLToolStripMenuItem, this.rJLToolStripMenuItem, this.toolStripSeparator8, this.cALLToolStripMenuItem, this.rETToolStripMenuItem, this.fORToolStripMenuItem, this.toolStripSeparator9, this.aDDToolStripMenuItem, this.sUBToolStripMenuItem, this.dIVToolStripMenuItem, this.mULToolStripMenuItem, this.aNDToolStripMenuItem, this.oRToolStripMenuItem, this.xORToolStripMenuItem, this.nOTToolStripMenuItem, this.sHRToolStripMenuItem, this.sHLToolStripMenuItem, this.toolStripSeparator10, this.eNDToolStripMenuItem });
                    this.mOVToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.dMOVToolStripMenuItem });
                    this.jEToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.dJEToolStripMenuItem });
                    this.rJEToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.dRJEToolStripMenuItem });
                    this.jNEToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.dJNEToolStripMenuItem });
                    this.rJNEToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.dRJNEToolStripMenuItem });
                    this.jGToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.dJGToolStripMenuItem });
                    this.rJGToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.dRJGToolStripMenuItem });
                    this.jLToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.dJLToolStripMenuItem });
                    this.rJLToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.dRJLToolStripMenuItem });
                    this.eNDToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.eNDHToolStripMenuItem });
                    this.contextMenuStripAddArg1.Items.AddRange(new ToolStripItem[] { this.aXToolStripMenuItem, this.bXToolStripMenuItem, this.cXToolStripMenuItem, this.dXToolStripMenuItem, this.eXToolStripMenuItem, this.fXToolStripMenuItem, this.gXToolStripMenuItem, this.hXToolStripMenuItem, this.iXToolStripMenuItem, this.jXToolStripMenuItem, this.toolStripSeparator3, this.cLToolStripMenuItem, this.hRToolStripMenuItem });
                    this.toolStripMenuItem9.Enabled = true;
                    this.toolStripMenuItem10.Enabled = true;
                }
                else if ((fwMajorGlobal >= 1) && (fwMinorGlobal >= 4))
                {
                    this.contextMenuStripAddInstruction.Items.AddRange(new ToolStripItem[] { this.toolStripMenuItem2, this.mOVToolStripMenuItem, this.dELAYToolStripMenuItem, this.jMPToolStripMenuItem, this.rJMPToolStripMenuItem, this.jEToolStripMenuItem, this.rJEToolStripMenuItem, this.jNEToolStripMenuItem, this.rJNEToolStripMenuItem, this.jGToolStripMenuItem, this.rJGToolStripMenuItem, this.jLToolStripMenuItem, this.rJLToolStripMenuItem, this.cALLToolStripMenuItem, this.rETToolStripMenuItem, this.fORToolStripMenuItem, this.eNDToolStripMenuItem });
                    this.eNDToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.eNDHToolStripMenuItem });
                    this.contextMenuStripAddArg1.Items.AddRange(new ToolStripItem[] { this.aXToolStripMenuItem, this.bXToolStripMenuItem, this.cXToolStripMenuItem, this.dXToolStripMenuItem, this.eXToolStripMenuItem, this.fXToolStripMenuItem, this.toolStripSeparator3, this.cLToolStripMenuItem, this.hRToolStripMenuItem });
                    this.toolStripMenuItem9.Enabled = true;
                    this.toolStripMenuItem10.Enabled = true;
                }
                else
                {
                    // Oldest firmware gets the same basic instruction and argument lists, but no
                    // ENDH submenu. It also leaves toolStripMenuItem9 and toolStripMenuItem10
                    // untouched.
                    this.contextMenuStripAddInstruction.Items.AddRange(new ToolStripItem[] { this.toolStripMenuItem2, this.mOVToolStripMenuItem, this.dELAYToolStripMenuItem, this.jMPToolStripMenuItem, this.rJMPToolStripMenuItem, this.jEToolStripMenuItem, this.rJEToolStripMenuItem, this.jNEToolStripMenuItem, this.rJNEToolStripMenuItem, this.jGToolStripMenuItem, this.rJGToolStripMenuItem, this.jLToolStripMenuItem, this.rJLToolStripMenuItem, this.cALLToolStripMenuItem, this.rETToolStripMenuItem, this.fORToolStripMenuItem, this.eNDToolStripMenuItem });
                    this.contextMenuStripAddArg1.Items.AddRange(new ToolStripItem[] { this.aXToolStripMenuItem, this.bXToolStripMenuItem, this.cXToolStripMenuItem, this.dXToolStripMenuItem, this.eXToolStripMenuItem, this.fXToolStripMenuItem, this.toolStripSeparator3, this.cLToolStripMenuItem, this.hRToolStripMenuItem });
                }
            }
        }

        /// <summary>
        /// Rebuilds the instruction menus for the current firmware. Every submenu and context-menu
        /// collection that DoLoadInstrLists fills is emptied first. That way items a newer-firmware
        /// tier added (for example the D-variant submenus or gX to jX) do not linger when a device
        /// with older firmware is identified.
        /// </summary>
        private void InitializeComponentDependVersion()
        {
            this.mOVToolStripMenuItem.DropDownItems.Clear();
            this.jEToolStripMenuItem.DropDownItems.Clear();
            this.rJEToolStripMenuItem.DropDownItems.Clear();
            this.jNEToolStripMenuItem.DropDownItems.Clear();
            this.rJNEToolStripMenuItem.DropDownItems.Clear();
            this.jGToolStripMenuItem.DropDownItems.Clear();
            this.rJGToolStripMenuItem.DropDownItems.Clear();
            this.jLToolStripMenuItem.DropDownItems.Clear();
            this.rJLToolStripMenuItem.DropDownItems.Clear();
            this.eNDToolStripMenuItem.DropDownItems.Clear();
            this.contextMenuStripAddInstruction.Items.Clear();
            this.contextMenuStripAddArg1.Items.Clear();
            this.DoLoadInstrLists();
        }

        /// <summary>
        /// Returns the device description to its unidentified state. It names the model "Unknown",
        /// zeroes all service register addresses and values, and clears the service and
        /// programmable flags. It also disables the three service-related menu items.
        /// </summary>
        public void reset_device_description()
        {
            Device_descr.ModelName = "Unknown";
            Device_descr.reset_register_addres = 0;
            Device_descr.reset_value = 0;
            Device_descr.save_parameters_register_addres = 0;
            Device_descr.save_parameters_value = 0;
            Device_descr.reset_error_register_address = 0;
            Device_descr.reset_error_value = 0;
            Device_descr.service_menu_active = false;
            Device_descr.device_is_programmable = false;
            // Zeroes the remembered version numbers, so the next DeviceIdSpoted call with any
            // non-zero version is treated as a new device and fully reprocessed.
            this.reset_the_same_device();
            this.SaveParametersToolStripMenuItem.Enabled = false;
            this.ResetToolStripMenuItem.Enabled = false;
            this.сервисToolStripMenuItem.Enabled = false;
        }

        public bool GetCyclePollingEnabled()
        {
            return this.FCyclePollingEnabled;
        }

        /// <summary>
        /// Stores the polling flag and mirrors it into the bool at byte offset 0x30 of the item
        /// pSpotQueueItem points to. The mirroring happens only when that pointer is non-null.
        /// </summary>
        public unsafe void SetCyclePollingEnabled(bool _enable_value)
        {
            this.FCyclePollingEnabled = _enable_value;
            TQueueItem* queueItem = this.pSpotQueueItem;
            if (queueItem != null)
            {
                *((bool*)((byte*)queueItem + 0x30)) = _enable_value;
            }
            // When polling stops, the form's objects are switched off with mode 0 and every row's
            // value cell (column index 2) is greyed to Silver. The grid is then invalidated so the
            // change repaints at once.
            if (!_enable_value)
            {
                this.SwitchOffEnabeAllObject(0);
                int count = this.dataGridView1.Rows.Count;
                int index = 0;
                while (index < count)
                {
                    this.dataGridView1.Rows[index].Cells[2].Style.BackColor = Color.Silver;
                    index++;
                }
                this.dataGridView1.Invalidate();
            }
            else
            {
                // When polling resumes, oldIndex is reset to -1 before the list box selection
                // handler is called directly with null arguments.
                this.oldIndex = -1;
                this.listBox1_SelectedIndexChanged(null, null);
            }
        }

        private void оПрограммеToolStripMenuItem_Click(object sender, EventArgs e)
        {
            new AboutForm().ShowDialog();
        }

        /// <summary>
        /// Shows one of four stacked panels and hides the rest. Id 0 to 3 map to panel3 to panel6.
        /// The shown panel is docked Fill and the others Dock None, so only one occupies the client
        /// area. The id is cached in Module1.shownPanelIndex, so asking again for the shown panel
        /// does nothing. An id outside 0 to 3 is still cached but changes no panel.
        /// </summary>
        private void ShowPanel(int idPanel)
        {
            if (Module1.shownPanelIndex != idPanel)
            {
                Module1.shownPanelIndex = idPanel;
                switch (idPanel)
                {
                    case 0:
                        this.panel3.Dock = DockStyle.Fill;
                        this.panel3.Visible = true;
                        this.panel4.Dock = DockStyle.None;
                        this.panel4.Visible = false;
                        this.panel5.Dock = DockStyle.None;
                        this.panel5.Visible = false;
                        this.panel6.Dock = DockStyle.None;
                        this.panel6.Visible = false;
                        break;

                    case 1:
                        this.panel4.Dock = DockStyle.Fill;
                        this.panel4.Visible = true;
                        this.panel3.Dock = DockStyle.None;
                        this.panel3.Visible = false;
                        this.panel5.Dock = DockStyle.None;
                        this.panel5.Visible = false;
                        this.panel6.Dock = DockStyle.None;
                        this.panel6.Visible = false;
                        break;

                    case 2:
                        this.panel5.Dock = DockStyle.Fill;
                        this.panel5.Visible = true;
                        this.panel4.Dock = DockStyle.None;
                        this.panel4.Visible = false;
                        this.panel3.Dock = DockStyle.None;
                        this.panel3.Visible = false;
                        this.panel6.Dock = DockStyle.None;
                        this.panel6.Visible = false;
                        break;

                    case 3:
                        this.panel6.Dock = DockStyle.Fill;
                        this.panel6.Visible = true;
                        this.panel4.Dock = DockStyle.None;
                        this.panel4.Visible = false;
                        this.panel3.Dock = DockStyle.None;
                        this.panel3.Visible = false;
                        this.panel5.Dock = DockStyle.None;
                        this.panel5.Visible = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Switches to the panel for TableIndex, switches the form's objects off with mode 1 and
        /// empties the register table, ready for UpdateRegistersTable to refill it.
        /// </summary>
        private void ClearTables(int TableIndex)
        {
            this.ShowPanel(TableIndex);
            this.SwitchOffEnabeAllObject(1);
            this.dataGridView1.Rows.Clear();
        }

        /// <summary>
        /// Adds one register-table row per native record in an array of 160-byte records starting
        /// at _pqItem. It does nothing if the pointer is null, the count is zero or negative, or
        /// the form is not connected.
        /// </summary>
        private unsafe void UpdateRegistersTable(int CountRegisters, qItem_new* _pqItem)
        {
            if ((_pqItem != null) && (CountRegisters != 0) && this.bConnect && (0 < CountRegisters))
            {
                byte* item = (byte*)_pqItem;
                int num = CountRegisters;
                do
                {
                    // A non-zero byte at offset 156 marks a record that should appear; records
                    // with zero there are skipped but still stepped over.
                    if (*(item + 156) != 0)
                    {
                        // The register address is the ushort at offset 26 and is shown as
                        // upper-case hex without padding, so 0x1A reads "1A".
                        ushort regAddr = *((ushort*)(item + 26));
                        sbyte* name = (sbyte*)(item + 56);
                        // The name starts at offset 56. When the uint at offset 76 is 16 or more,
                        // the text lives elsewhere and offset 56 holds a pointer to it; otherwise
                        // the characters are stored in place. The string is read up to its null
                        // terminator.
                        if (*((uint*)(item + 76)) >= 16)
                        {
                            name = *((sbyte**)(item + 56));
                        }
                        this.dataGridView1.Rows.Add(new object[] { regAddr.ToString("X"), new string(name), "" });
                        // The byte at offset 9 of the same record decides the enabled state passed
                        // on for it.
                        Set_pqItem_New_Enabled((qItem_new*)item, *(item + 9) != 0);
                    }
                    // Advances to the next record. With CountRegisters 3 the records read start at
                    // byte offsets 0, 160 and 320.
                    item += 160;
                    num--;
                }
                while (num > 0);
            }
        }

        /// <summary>
        /// Maps each operation kind to its display text; any value not listed yields an empty
        /// string.
        /// </summary>
        private string RegisterOperationName(TypeOperation _TypeOperation)
        {
            switch (_TypeOperation)
            {
                case TypeOperation.ReadCoils:
                    return "ReadCoils";

                case TypeOperation.ReadDiscreteInputs:
                    return "ReadDiscreteInputs";

                case TypeOperation.ReadHoldingRegisters:
                    return "ReadHoldingRegisters";

                case TypeOperation.ReadInputRegisters:
                    return "ReadInputRegisters";

                case TypeOperation.WriteSingleCoil:
                    return "WriteSingleCoil";

                case TypeOperation.WriteSingleRegister:
                    return "WriteSingleRegister";

                case TypeOperation.WriteMultiplyCoils:
                    return "WriteMultiplyCoils";

                case TypeOperation.WriteMultipleRegisters:
                    return "WriteMultipleRegisters";

                case TypeOperation.MaskWriteRegister:
                    return "MaskWriteRegister";

                case TypeOperation.WriteReadMultipleRegisters:
                    return "WriteReadMultipleRegisters";
            }
            return "";
        }

        /// <summary>
        /// Builds the response text for a log row and sets logColor to match the outcome. The
        /// colour must be set here because the row's colour is taken from logColor when the row is
        /// added.
        /// </summary>
        private string GetLogString_OperationResult(RegOperationResult operation_result, TypeOperation _TypeOperation, byte error_code, string data_string)
        {
            switch (operation_result)
            {
                case RegOperationResult.Success:
                {
                    // On success, reads show the returned data on the window background colour,
                    // while the four write kinds show "Successful" in yellow-green.
                    // MaskWriteRegister and WriteReadMultipleRegisters return null and leave
                    // logColor as it was.
                    switch (_TypeOperation)
                    {
                        case TypeOperation.ReadCoils:
                        case TypeOperation.ReadDiscreteInputs:
                        case TypeOperation.ReadHoldingRegisters:
                        case TypeOperation.ReadInputRegisters:
                            this.logColor = SystemColors.Window;
                            return string.Format("Data =  {0}", data_string);


                        case TypeOperation.WriteSingleCoil:
                        case TypeOperation.WriteSingleRegister:
                        case TypeOperation.WriteMultiplyCoils:
                        case TypeOperation.WriteMultipleRegisters:
                            this.logColor = Color.YellowGreen;
                            return "Successful";
                    }
                    return null;
                }
                case RegOperationResult.ErrorCode:
                    this.logColor = Color.Yellow;
                    // The error code is printed as two upper-case hex digits, so code 2 becomes
                    // "The device responded with an error 0x02".
                    return string.Format("The device responded with an error 0x{0:X2}", error_code);

                case RegOperationResult.NoResponse:
                {
                    this.logColor = Color.Red;
                    return "No response from the device";
                }
            }
            return null;
        }

        /// <summary>
        /// Builds the request text for a log row. For example, ReadHoldingRegisters with devAddr 1,
        /// RegAddr 0x10 and countRegs 2 gives "ReadHoldingRegisters;  Dev.addr.=0x01;
        /// Reg.addr.=0x0010; Q-ty=2". Operation kinds outside the eight listed return null.
        /// </summary>
        private string GetLogString_OperationRequest(ushort RegAddr, byte devAddr, ushort countRegs, TypeOperation _TypeOperation, string data_string)
        {
            string operationName = this.RegisterOperationName(_TypeOperation);
            switch (_TypeOperation)
            {
                case TypeOperation.ReadCoils:
                case TypeOperation.ReadDiscreteInputs:
                case TypeOperation.ReadHoldingRegisters:
                case TypeOperation.ReadInputRegisters:
                    return string.Format("{0};  Dev.addr.=0x{1:X2}; Reg.addr.=0x{2:X4}; Q-ty={3}", new object[] { operationName, devAddr, RegAddr, countRegs });
                   

                case TypeOperation.WriteSingleCoil:
                case TypeOperation.WriteSingleRegister:
                case TypeOperation.WriteMultiplyCoils:
                case TypeOperation.WriteMultipleRegisters:
                    this.logColor = Color.YellowGreen;
                    // Writes append the data inside literal braces; the doubled braces in the
                    // format string produce "{" and "}". This branch also sets logColor, but
                    // PrintLog_OperationResult builds the response afterwards, whose colour
                    // normally replaces it.
                    return string.Format("{0};  Dev.addr.=0x{1:X2}; Reg.addr.=0x{2:X4}; Q-ty={3}; Data={{ {4}}}", new object[] { operationName, devAddr, RegAddr, countRegs, data_string });
            }
            return null;
        }

        /// <summary>
        /// Adds one log row holding the request and response texts. Both strings are built before
        /// Rows.Add, so logColor already holds the outcome colour when dataGridView2_RowsAdded
        /// paints the row. If the response builder returns null without setting a colour, the
        /// request builder's or an earlier colour is used.
        /// </summary>
        private void PrintLog_OperationResult(RegOperationResult operation_result, ushort RegAddr, byte devAddr, ushort countRegs, TypeOperation _TypeOperation, byte error_code, string data_string)
        {
            string request = this.GetLogString_OperationRequest(RegAddr, devAddr, countRegs, _TypeOperation, data_string);
            string response = this.GetLogString_OperationResult(operation_result, _TypeOperation, error_code, data_string);
            this.dataGridView2.Rows.Add(new object[] { request, response });
        }

        private void выходToolStripMenuItem_Click(object sender, EventArgs e)
        {
            base.Close();
        }

        /// <summary>
        /// Disconnects only when a scheduler handle exists, and ends by nulling it, so a second
        /// call does nothing. Order matters: the UI is cleared and the objects destroyed first.
        /// Then the terminate flag is raised, the two event handles stored at offsets 0x28 and 0x2c
        /// of the queue item are signalled, and the thread handle is waited on. Only after that is
        /// the port closed.
        /// </summary>
        public unsafe void отключитьToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.hScheduler != null)
            {
                this.dataGridView1.Rows.Clear();
                this.SwitchOffEnabeAllObject(0);
                this.DestroyAllObject();
                // Set before the events are signalled so the flag is already true when those waits
                // are released.
                this.bTerminateSpotThread = true;
                Module1.SetEvent(*((int*)((byte*)this.pSpotQueueItem + 0x28)));
                Module1.SetEvent(*((int*)((byte*)this.pSpotQueueItem + 0x2c)));
                // uint.MaxValue is passed as the timeout, so this waits on hSpotThread until it is
                // signalled, with no time limit.
                Module1.WaitForSingleObject(this.hSpotThread, uint.MaxValue);
                // Cleared again once the thread has been waited on, so the next connection does
                // not start with the stop flag already raised.
                this.bTerminateSpotThread = false;
                Module1.CloseComPort(this.hScheduler);
                this.hScheduler = null;
                this.подключитьToolStripMenuItem.Enabled = true;
                this.отключитьToolStripMenuItem.Enabled = false;
                this.toolStripStatusLabel1.BackColor = Color.Red;
                this.toolStripStatusLabel1.Text = "COM-port not connected";
                this.toolStripStatusLabel2.BackColor = SystemColors.Control;
                this.toolStripStatusLabel2.Text = "";
                this.toolStripStatusLabel3.Text = "";
                this.bConnect = false;
                // Clearing the remembered version numbers makes a reconnect to the same device go
                // through full identification again.
                this.reset_the_same_device();
                this.reset_device_description();
                // Together with clearing the property grid's selection, this drops any register
                // selection from the old connection.
                this.oldIndex = -1;
                this.propertyGrid1.SelectedObject = null;
            }
        }

        /// <summary>
        /// Resets the error statistics and refreshes propertyGrid2 so it shows the zeroed values.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            this.errStat.ResetValues();
            this.propertyGrid2.Refresh();
        }

        /// <summary>
        /// Paints each new log row with the current logColor and scrolls to it. It also makes the
        /// row's first cell current, which raises SelectionChanged.
        /// </summary>
        private void dataGridView2_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            this.dataGridView2.Rows[e.RowIndex].DefaultCellStyle.BackColor = this.logColor;
            this.dataGridView2.FirstDisplayedScrollingRowIndex = e.RowIndex;
            this.dataGridView2.CurrentCell = this.dataGridView2.Rows[e.RowIndex].Cells[0];
        }

        /// <summary>
        /// Removes the highlight from whichever log row is current, so row colours set from
        /// logColor stay visible instead of the selection colour.
        /// </summary>
        private void dataGridView2_SelectionChanged(object sender, EventArgs e)
        {
            if (this.dataGridView2.CurrentRow != null)
            {
                this.dataGridView2.Rows[this.dataGridView2.CurrentRow.Index].Selected = false;
            }
        }

        /// <summary>
        /// Runs each tick and flips toolStripStatusLabel4 between red and yellow, so it blinks.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (this.toolStripStatusLabel4.BackColor == Color.Red)
            {
                this.toolStripStatusLabel4.BackColor = Color.Yellow;
            }
            else
            {
                this.toolStripStatusLabel4.BackColor = Color.Red;
            }
            // While panel6 is shown, logging is not disabled and polling is on, the selection
            // handler is re-run every tick to refresh its data.
            if (this.panel6.Visible && (!this.LogDisable && this.GetCyclePollingEnabled()))
            {
                this.listBox1_SelectedIndexChanged(null, null);
            }
            // clearToolStrip counts ticks down; when it reaches 0 the status text is cleared and
            // the progress bar hidden. For example, a value of 3 keeps them for three more ticks
            // and clears them on the fourth.
            if (this.clearToolStrip == 0)
            {
                this.toolStripStatusLabel3.Text = "";
                this.toolStripProgressBar1.Visible = false;
            }
            else
            {
                this.clearToolStrip--;
            }
        }

        private void очиститьЛогToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.dataGridView2.Rows.Clear();
        }

        /// <summary>
        /// Maps the hardware major version to a model string. Known values are 0x3e8, 0x3e9 and
        /// 0x3ea with specific stock numbers, and 6, 0x7d1 and 0x7d2 with a "?" placeholder.
        /// Anything else stays "Unknown", which DeviceIdSpoted treats as an unrecognised device.
        /// </summary>
        public string GetModelNameByHW(ushort hw_major)
        {
            string modelName = "Unknown";
            int num = hw_major;
            if (num <= 0x3ea)
            {
                switch (num)
                {
                    case 0x3ea:
                        modelName = "RS Stock No: 434546";
                        break;

                    case 6:
                        modelName = "RS Stock No: ?";
                        break;

                    case 0x3e8:
                        modelName = "RS Stock No: 206417";
                        break;

                    case 0x3e9:
                        modelName = "RS Stock No: 434544";
                        break;
                }
            }
            else if (num != 0x7d1)
            {
                if (num == 0x7d2)
                {
                    modelName = "RS Stock No: ?";
                }
            }
            else
            {
                modelName = "RS Stock No: ?";
            }
            return modelName;
        }

        /// <summary>
        /// Fills the service register addresses and values in Device_descr for the given hardware.
        /// A hardware major matching no case leaves the fields unchanged, as
        /// reset_device_description set them (all zero for an unknown model). Cases 6 and 0x7d1
        /// leave some value fields untouched.
        /// </summary>
        public void UpdateDeviceServiceValues(ushort hw_major, ushort hw_minor, ushort fw_major, ushort fw_minor)
        {
            switch (hw_major)
            {
                case 0x3ea:
                case 0x3e8:
                case 0x3e9:
                    this.Device_descr.reset_register_addres = 20518;
                    this.Device_descr.reset_value = 38319;
                    this.Device_descr.save_parameters_register_addres = 20516;
                    this.Device_descr.save_parameters_value = 14330;
                    this.Device_descr.reset_error_register_address = 20515;
                    this.Device_descr.reset_error_value = 0;
                    // The service menu is active for these models only if service_menu_allowed was
                    // already set.
                    this.Device_descr.service_menu_active = this.Device_descr.service_menu_allowed;
                    this.Device_descr.device_is_programmable = true;
                    // Older firmware on these models uses addresses two lower. Firmware 1.4 gets
                    // reset 20516, save 20514 and error reset 20513. Firmware 1.5, and any major
                    // above 1 such as 2.0, keep 20518, 20516 and 20515.
                    if ((fw_major <= 1) && (fw_minor < 5))
                    {
                        this.Device_descr.reset_register_addres = 20516;
                        this.Device_descr.save_parameters_register_addres = 20514;
                        this.Device_descr.reset_error_register_address = 20513;
                    }
                    break;

                // Zero addresses make UpdateInterfaceFunctions hide the Save parameters and Reset
                // items for this model.
                case 6:
                    this.Device_descr.reset_register_addres = 0;
                    this.Device_descr.save_parameters_register_addres = 0;
                    this.Device_descr.reset_error_register_address = 0;
                    this.Device_descr.service_menu_active = false;
                    this.Device_descr.device_is_programmable = false;
                    break;

                case 0x7d1:
                    this.Device_descr.reset_register_addres = 20491;
                    this.Device_descr.reset_value = 1;
                    this.Device_descr.save_parameters_register_addres = 20490;
                    this.Device_descr.save_parameters_value = 1;
                    this.Device_descr.reset_error_register_address = 0;
                    this.Device_descr.service_menu_active = false;
                    this.Device_descr.device_is_programmable = false;
                    break;

                case 0x7d2:
                    this.Device_descr.reset_register_addres = 20518;
                    this.Device_descr.reset_value = 38319;
                    this.Device_descr.save_parameters_register_addres = 20516;
                    this.Device_descr.save_parameters_value = 14330;
                    this.Device_descr.reset_error_register_address = 20515;
                    this.Device_descr.reset_error_value = 0;
                    this.Device_descr.service_menu_active = false;
                    this.Device_descr.device_is_programmable = true;
                    break;
            }
        }

        /// <summary>
        /// Shows and enables the Save parameters and Reset items only when the matching register
        /// address is non-zero, and hides them otherwise. The service menu is visible and enabled
        /// only when it is both active and allowed.
        /// </summary>
        public void UpdateInterfaceFunctions()
        {
            if (this.Device_descr.save_parameters_register_addres != 0)
            {
                this.SaveParametersToolStripMenuItem.Visible = true;
                this.SaveParametersToolStripMenuItem.Enabled = true;
            }
            else
            {
                this.SaveParametersToolStripMenuItem.Visible = false;
                this.SaveParametersToolStripMenuItem.Enabled = false;
            }
            if (this.Device_descr.reset_register_addres != 0)
            {
                this.ResetToolStripMenuItem.Enabled = true;
                this.ResetToolStripMenuItem.Visible = true;
            }
            else
            {
                this.ResetToolStripMenuItem.Enabled = false;
                this.ResetToolStripMenuItem.Visible = false;
            }
            if (this.Device_descr.service_menu_active)
            {
                this.сервисToolStripMenuItem.Enabled = this.Device_descr.service_menu_allowed;
                this.сервисToolStripMenuItem.Visible = this.Device_descr.service_menu_allowed && this.Device_descr.service_menu_active;
            }
            else
            {
                this.сервисToolStripMenuItem.Enabled = false;
                this.сервисToolStripMenuItem.Visible = false;
            }
        }

        public void reset_the_same_device()
        {
            this.the_same_device(0, 0, 0, 0);
        }

        /// <summary>
        /// Compares the four version numbers with the last ones stored in Module1. A match returns
        /// true and changes nothing. Any difference stores the new numbers and returns false, so
        /// only the first call after a change reports a new device. reset_the_same_device uses this
        /// with zeros to force the next real identification to count as new.
        /// </summary>
        public bool the_same_device(ushort hw_major, ushort hw_minor, ushort fw_major, ushort fw_minor)
        {
            if ((((hw_major == Module1.lastHwMajor) && (hw_minor == Module1.lastHwMinor)) && (fw_major == Module1.lastFwMajor)) && (fw_minor == Module1.lastFwMinor))
            {
                return true;
            }
            Module1.lastHwMajor = hw_major;
            Module1.lastHwMinor = hw_minor;
            Module1.lastFwMajor = fw_major;
            Module1.lastFwMinor = fw_minor;
            return false;
        }

        /// <summary>
        /// Handles a reported device identity while a port is open. Identical versions to the last
        /// call are ignored. Otherwise it looks up the model, sets service addresses and menus, and
        /// colours both status labels: lime green for a known model, yellow for an unknown one.
        /// </summary>
        public unsafe void DeviceIdSpoted(ushort hw_major, ushort hw_minor, ushort fw_major, ushort fw_minor)
        {
            Color statusColor = Color.Silver;
            if ((this.hScheduler != null) && !this.the_same_device(hw_major, hw_minor, fw_major, fw_minor))
            {
                this.Device_descr.ModelName = this.GetModelNameByHW(hw_major);
                if (this.Device_descr.ModelName == "Unknown")
                {
                    statusColor = Color.Yellow;
                    // For an unknown model this also zeroes the stored versions through
                    // reset_the_same_device. As a result, every later report from the same unknown
                    // device fails the same-device check and is processed again.
                    this.reset_device_description();
                }
                else
                {
                    statusColor = Color.LimeGreen;
                }
                this.UpdateDeviceServiceValues(hw_major, hw_minor, fw_major, fw_minor);
                this.UpdateInterfaceFunctions();
                this.toolStripStatusLabel1.BackColor = statusColor;
                this.toolStripStatusLabel2.BackColor = statusColor;
                if (this.Device_descr.ModelName != "Unknown")
                {
                    this.toolStripStatusLabel1.Text = this.comPortStr + " connected to ";
                    // For example, hw_minor 2 with firmware 1.4 produces the model string followed
                    // by " hw.ver. 2 fw.ver.1.4"; the hardware major itself is not shown.
                    this.toolStripStatusLabel2.Text = this.Device_descr.ModelName + " hw.ver. " + hw_minor.ToString() + " fw.ver." + fw_major.ToString() + "." + fw_minor.ToString();
                }
                else
                {
                    this.toolStripStatusLabel2.Text = "";
                    this.toolStripStatusLabel1.Text = this.comPortStr + " connected";
                }
            }
        }
    }
}
