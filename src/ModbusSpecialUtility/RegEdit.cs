/*
 * Shows one register of a connected Modbus device in a property grid and reports write outcomes on
 * the main form's status bar. Values are read from a native item through __ptrItem at fixed byte
 * offsets: register kind at 20, register count at 28, raw value at 52 and display format code at
 * 152. The setters for enable, period and data type store the managed field first, then pass the
 * value on through the matching queue method. SetTypeRegQueue writes the format code that GetValue
 * later switches on. process_operation_result picks one inform_message helper, and each helper
 * recolors and retexts toolStripStatusLabel3.
 */
#pragma warning disable 1591

namespace ModbusSpecialUtility
{
    using System;
    using System.Drawing;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Windows.Forms;
    using System.ComponentModel;

    public partial class RegEdit : FilterablePropertyBase, IDisposable
    {
        // Methods
        private unsafe void SetTypeRegQueue (int TypeReg)
        {
            if (this.__ptrItem != IntPtr.Zero)
            {
                *((int*) ((byte*) this.__ptrItem.ToPointer() + 152)) = TypeReg;
            }
        }

        /// <summary>
        /// Renders the raw value at offset 52 according to the format code at offset 152. A zero
        /// __ptrItem yields an empty string. Format codes other than 0, 1, 2, 3 and 5 yield "Data
        /// type error".
        /// </summary>
        private unsafe string GetValue ()
        {
            byte* item = (byte*) this.__ptrItem.ToPointer();
            if (item != null)
            {
                int size;
                // size is the value width in bytes, derived from the register kind. Kinds 1 and 2
                // give 1, kinds 3, 4 and 23 give two bytes per register, and any other kind gives
                // 4. Example: kind 3 with a count of 2 gives 4.
                switch (*((int*) (item + 20)))
                {
                    case 1:
                    case 2:
                    {
                        size = 1;
                        break;
                    }

                    case 3:
                    case 4:
                    case 23:
                    {
                        size = *((ushort*) (item + 28)) * 2;
                        break;
                    }

                    default:
                    {
                        size = 4;
                        break;
                    }
                }
                // Only format code 1 uses size; the other codes read the stored 4 bytes whatever
                // the kind.
                switch (*((int*) (item + 152)))
                {
                    case 0:
                    {
                        string text;
                        if (*((int*) (item + 52)) != 0)
                        {
                            text = "True";
                        }
                        else
                        {
                            text = "False";
                        }
                        return text;
                    }

                    case 1:
                    {
                        // A 2-byte value is read as a short, so its sign comes from bit 15. A
                        // stored 0x0000FFFF reads as -1 with one register, but as 65535 with two
                        // registers (size 4).
                        if (size == 2)
                        {
                            short shortValue = *((short*) (item + 52));
                            return shortValue.ToString();
                        }
                        int intValue = *((int*) (item + 52));
                        return intValue.ToString();
                    }

                    case 2:
                    {
                        // The same 4 bytes read as unsigned, so a stored -1 shows as 4294967295.
                        uint uintValue = (uint) (*((int*) (item + 52)));
                        return uintValue.ToString();
                    }

                    case 3:
                    {
                        uint hexValue = (uint) (*((int*) (item + 52)));
                        // Produces uppercase hex with no prefix or padding: 255 gives FF and -1
                        // gives FFFFFFFF.
                        return hexValue.ToString("X");
                    }

                    case 5:
                    {
                        // The 4 bytes are reinterpreted as a single-precision float, not converted
                        // from an integer. The result is formatted with the current culture.
                        float floatValue = *((float*) (item + 52));
                        return floatValue.ToString();
                    }
                }
                return "Data type error";
            }
            return "";
        }

        private unsafe bool GetValueB ()
        {
            // Backs the bool editor. Any nonzero stored int means true, the same test format code
            // 0 uses, and a zero __ptrItem gives false.
            byte* item = (byte*) this.__ptrItem.ToPointer();
            if (item != null)
            {
                return (*((int*) (item + 52)) != 0);
            }
            return false;
        }

        private void inform_message_successfull (string reg_addr_str)
        {
            // Every status helper casts __form to MainForm, so __form must be a MainForm or the
            // cast throws. reg_addr_str should come without a suffix, since these messages append
            // the h.
            ((MainForm) this.__form).toolStripStatusLabel3.BackColor = Color.Aqua;
            ((MainForm) this.__form).toolStripStatusLabel3.Text = (reg_addr_str + "h changed successfully");
        }

        private void inform_message_error (string reg_addr_str, string error_code)

        {
            ((MainForm) this.__form).toolStripStatusLabel3.BackColor = Color.Orange;
            ((MainForm) this.__form).toolStripStatusLabel3.Text = string.Concat(new object[] {reg_addr_str, "h write error, code ", error_code, "h"});
        }

        private void inform_message_no_response (string reg_addr_str)

        {
            ((MainForm) this.__form).toolStripStatusLabel3.BackColor = Color.Red;
            ((MainForm) this.__form).toolStripStatusLabel3.Text = (reg_addr_str + "h not changed, device did not respond");
        }

        private void inform_message_read_only (string reg_addr_str)

        {
            ((MainForm) this.__form).toolStripStatusLabel3.BackColor = Color.OrangeRed;
            ((MainForm) this.__form).toolStripStatusLabel3.Text = (reg_addr_str + "h does not support writing");
        }

        private void inform_message_incorrect_data_type ()
        {
            ((MainForm) this.__form).toolStripStatusLabel3.BackColor = Color.Red;
            ((MainForm) this.__form).toolStripStatusLabel3.Text = "Incorrect data type";
        }

        private void inform_message_incorrect_data_input ()

        {
            ((MainForm) this.__form).toolStripStatusLabel3.BackColor = Color.Red;
            ((MainForm) this.__form).toolStripStatusLabel3.Text = "Incorrect entry in the \"Value\" field";
        }

        /// <summary>
        /// A false operation_result means the device gave no reply, and in that case _errCode is
        /// ignored. Otherwise a nonzero _errCode is shown in hex and zero means success. Example:
        /// true with 0x0B shows "…h write error, code Bh".
        /// </summary>
        private void process_operation_result (bool operation_result, string reg_addr_str, byte _errCode)
        {
            if (operation_result == false)
            {
                this.inform_message_no_response(reg_addr_str);
            }
            else
            {
                if (_errCode != 0)
                {
                    this.inform_message_error(reg_addr_str, _errCode.ToString("X"));
                }
                else
                {
                    this.inform_message_successfull(reg_addr_str);
                }
            }
        }

        private unsafe int GetCountReg ()

        {
            byte* item = (byte*) this.__ptrItem.ToPointer();
            if (item != null)
            {
                // Only kinds 1, 2, 3, 4 and 23 report the count stored at offset 28. Any other
                // kind, or a zero __ptrItem, gives 0.
                int dataKind = *((int*) (item + 20));
                switch (dataKind)
                {
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 23:
                    {
                        return *((ushort*) (item + 28));
                    }
                }
                return 0;
            }
            return 0;
        }

        protected virtual void Dispose (bool disposing)

        {
        }

        public void Dispose ()

        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }


        // Properties
        [Category("Register"), ReadOnly(true), Description("Modbus register address of the connected device"), DisplayName("Address")]
        public string addr
        {
            get
            {
                // Example: ADDRESS 26 shows as "1Ah", the same h convention the status messages
                // use.
                uint address = this.ADDRESS;
                return (address.ToString("X") + "h");
            }
        }

        [DisplayName("Type"), Description("Register type determines rewritability and dimension"), Category("Register"), ReadOnly(true)]
        public string type
        {
            get { return this.TYPE; }
        }

        [Category("Updating"), DisplayName("Enabled"), TypeConverter(typeof(BooleanTypeConverter)), Description("Enable register update with specified period")]
        public bool enable
        {
            get { return this.ENABLE; }
            set
            {
                // The field is stored before queueing, so the getter, which reads only ENABLE,
                // shows the new value at once.
                this.ENABLE = value;
                this.SetEnableQueue(value);
            }
        }

        [DisplayName("Period"), Description("Reading register requests frequency"), Category("Updating"), TypeConverter(typeof(EnumPeriodConverter))]
        public PeriodEnum period
        {
            get { return this.PERIOD; }
            set
            {
                this.PERIOD = value;
                this.SetPeriodQueue((uint) value);
            }
        }

        [DisplayName("Data type"), TypeConverter(typeof(EnumTypeRegConverter)), Description("Type of register value display/write"), Category("Register")]
        public TypeRegEnum typereg
        {
            get { return this.TYPEREG; }
            set
            {
                this.TYPEREG = value;
                // The new format code goes into the native item, so the next dValue read renders
                // with it. bValue and dValue name this property in their DynamicPropertyFilter
                // attributes.
                this.SetTypeRegQueue((int) value);
            }
        }

        [DynamicPropertyFilter("typereg", "BOOL"), Category("Register"), DisplayName("Value"), TypeConverter(typeof(BooleanConverter)), Description("Register value")]
        public bool bValue

        {
            // Unlike dValue, this read ignores the format code and reflects only zero versus
            // nonzero.
            get { return this.GetValueB(); }
            set
            {
                this.SetValueB(value);
            }
        }

        [Category("Register"), DisplayName("Value"), Description("Register value"), DynamicPropertyFilter("typereg", "INT_DEC, UINT_DEC, UINT_HEX, FLOAT")]
        public string dValue
        {
            get
            {
                return this.GetValue();
            }
            set
            {
                this.SetValue(value);
            }
        }

        [DisplayName("Registers"), Description("Number of registers allocated for a variable"), Category("Register"), ReadOnly(true)]
        public int regCount
        {
            get { return this.GetCountReg(); }
        }


        // Fields
        private IntPtr __ptrItem;
        private Form __form;
        public int ActiveFormIndex;
        public int ActiveTabIndex;
        public uint ADDRESS;
        public string TYPE;
        public bool ENABLE;
        public PeriodEnum PERIOD;
        public TypeRegEnum TYPEREG;
    }
}

#pragma warning restore 1591
