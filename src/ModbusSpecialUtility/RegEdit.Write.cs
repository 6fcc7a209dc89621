/*
 * Ties the register editor to one register item in the shared table. The constructor copies the
 * item's fields into the editor's properties, and the setters write enable and period back into
 * the item. SetValue parses typed text into a number and passes it to WriteValue, which picks the
 * Modbus write function, sends it through the shared scheduler and waits for the reply. WriteValue
 * then logs the operation and stores the value in the item only when the write succeeded.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

namespace ModbusSpecialUtility
{
    public partial class RegEdit
    {
        /// <summary>
        /// Indexed by function code, so codes 1 to 4 get a name and index 0 is blank.
        /// </summary>
        private static readonly string[] TypeNames = { "", "Coil", "Discrete input", "Holding register", "Input register" };

        /// <summary>
        /// Edits the register item at ptrItem for the main form given.
        /// </summary>
        public unsafe RegEdit(IntPtr ptrItem, Form form)
        {
            qItem_new* item = (qItem_new*) ptrItem.ToPointer();
            this.__ptrItem = ptrItem;
            this.__form = form;
            this.ADDRESS = item->address;
            // Write codes such as 5 or 16 are past the list and show as blank.
            this.TYPE = item->function < TypeNames.Length ? TypeNames[item->function] : "";
            this.ENABLE = item->enabled != 0;
            this.PERIOD = (PeriodEnum) item->period;
            this.TYPEREG = (TypeRegEnum) item->typeReg;
        }

        private unsafe void SetEnableQueue(bool enable)
        {
            qItem_new* item = (qItem_new*) this.__ptrItem.ToPointer();
            // Sets the item's own flag and also tells the form.
            item->enabled = (byte) (enable ? 1 : 0);
            ((MainForm) this.__form).Set_pqItem_New_Enabled(item, enable);
        }

        private unsafe void SetPeriodQueue(uint period)
        {
            qItem_new* item = (qItem_new*) this.__ptrItem.ToPointer();
            item->period = period;
            // Zero is always in the past for the polling thread, so the new period takes effect on
            // its next scan.
            item->nextPoll = 0;
        }

        private void SetValueB(bool value)
        {
            this.WriteValue(value ? 1 : 0);
        }

        /// <summary>
        /// Parses the text by the data type and writes it.
        /// </summary>
        private unsafe void SetValue(string text)
        {
            qItem_new* item = (qItem_new*) this.__ptrItem.ToPointer();
            long value;
            float real;
            bool parsed;
            switch (this.TYPEREG)
            {
                case TypeRegEnum.INT_DEC:
                    parsed = long.TryParse(text, out value);
                    break;
                case TypeRegEnum.UINT_DEC:
                    parsed = long.TryParse(text, out value) && value >= 0;
                    break;
                case TypeRegEnum.UINT_HEX:
                    parsed = long.TryParse(text, NumberStyles.AllowHexSpecifier, null, out value);
                    break;
                case TypeRegEnum.FLOAT:
                    parsed = float.TryParse(text, out real);
                    // The float's IEEE bits are taken as an unsigned 32-bit value, so 1.0f becomes
                    // 0x3F800000.
                    value = BitConverter.ToInt32(BitConverter.GetBytes(real), 0) & 0xFFFFFFFFL;
                    // A float needs two registers; any other count is rejected as the wrong type.
                    if (parsed && item->count != 2)
                    {
                        this.inform_message_incorrect_data_type();
                        return;
                    }
                    break;
                default:
                    parsed = false;
                    value = 0;
                    break;
            }
            // One register accepts -32768 to 65535, two accept the int and uint ranges together.
            // For example, "-1" in one register passes and is written as 0xFFFF.
            if (!parsed || value < (item->count == 1 ? short.MinValue : int.MinValue) || value > (item->count == 1 ? ushort.MaxValue : uint.MaxValue))
            {
                this.inform_message_incorrect_data_input();
                return;
            }
            this.WriteValue((int) value);
        }

        /// <summary>
        /// Writes with the function that fits the item: a coil 5, one holding register 6, two 16.
        /// </summary>
        internal unsafe void WriteValue(int value)
        {
            qItem_new* item = (qItem_new*) this.__ptrItem.ToPointer();
            MainForm form = (MainForm) this.__form;
            string addr = this.ADDRESS.ToString("X");
            TypeOperation function;
            // A coil item is written with function 5 as 0 or 1. A holding item uses 6 for one
            // register and 16 otherwise. Every other item is read-only.
            switch ((TypeOperation) item->function)
            {
                case TypeOperation.ReadCoils:
                    function = TypeOperation.WriteSingleCoil;
                    value = value != 0 ? 1 : 0;
                    break;
                case TypeOperation.ReadHoldingRegisters:
                    function = item->count == 1 ? TypeOperation.WriteSingleRegister : TypeOperation.WriteMultipleRegisters;
                    break;
                default:
                    this.inform_message_read_only(addr);
                    return;
            }
            // With no open port, the failure is reported and nothing is sent.
            if (form.hScheduler == null)
            {
                this.process_operation_result(false, addr, 0);
                return;
            }
            // Low word first, so 0x12345 becomes 0x2345, then 0x0001 at the next address.
            ushort[] data = { (ushort) value, (ushort) (value >> 16) };
            ushort count = function == TypeOperation.WriteMultipleRegisters ? item->count : (ushort) 1;
            byte errCode;
            RegOperationResult result = Module1.Transaction(form.hScheduler, form.NodeID, function, item->address, count, data, out errCode);
            if (result == RegOperationResult.Success)
            {
                // Only a successful write updates the item. With one register the value is kept as
                // 16 bits without sign.
                item->value = count == 1 ? (ushort) value : value;
            }
            form.LogOperation(result, item->address, count, function, errCode, MainForm.DataString(data, count));
            // An exception reply still counts as answered; only NoResponse counts as failure.
            this.process_operation_result(result != RegOperationResult.NoResponse, addr, errCode);
        }
    }
}
