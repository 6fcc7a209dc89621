/*
 * Keeps running totals of Modbus communication error counters and shows them, read-only, in a
 * property grid. AddValues reads twelve 4-byte counters from a native TErrorStatistic block and
 * adds each one to the matching public field. Repeated calls therefore accumulate until
 * ResetValues zeroes everything. Each getter returns one field unchanged, and its attributes set
 * the grid label, tooltip and group. The groups separate program-side counters from device-side
 * ones.
 */
#pragma warning disable 1591

namespace ModbusSpecialUtility
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    public class ErrStatInfo : IDisposable

    {
        // Methods
        public ErrStatInfo()
        { 
        }

        /// <summary>
        /// Precondition: pErrStat must be non-null and point to at least 48 readable bytes. Those
        /// bytes hold twelve consecutive 4-byte counters at offsets 0 through 44. The block is only
        /// read, never kept, so it need stay valid just for this call.
        /// </summary>
        public unsafe void AddValues (TErrorStatistic* pErrStat)

        {
            // Going through a byte pointer lets each counter be fetched by its byte offset instead
            // of by a struct member.
            byte* stat = (byte*) pErrStat;
            // The raw int is converted to uint, so in an unchecked context a source value of -1
            // becomes 4294967295. Adding that to a total of 5 wraps to 4.
            this.ALLOC = this.ALLOC + (uint) *((int*) stat);
            // These are plain int additions, so in the default unchecked context a total that
            // passes 2147483647 wraps to a negative number.
            this.CHKSUM = this.CHKSUM + *((int*) (stat + 4));
            this.ILLEGAL_DATA_ADDRESS = this.ILLEGAL_DATA_ADDRESS + *((int*) (stat + 24));
            this.ILLEGAL_DATA_VALUE = this.ILLEGAL_DATA_VALUE + *((int*) (stat + 28));
            this.ILLEGAL_FUNCTION = this.ILLEGAL_FUNCTION + *((int*) (stat + 20));
            this.NO_CMD = this.NO_CMD + *((int*) (stat + 16));
            // NO_RESPONSE comes from the last offset, 44, and gets the same int-to-uint conversion
            // as ALLOC.
            this.NO_RESPONSE = this.NO_RESPONSE + (uint) *((int*) (stat + 44));
            this.RC_INCOR = this.RC_INCOR + *((int*) (stat + 12));
            this.RC_SIZE = this.RC_SIZE + *((int*) (stat + 8));
            this.SERVER_DEVICE_FAILURE = this.SERVER_DEVICE_FAILURE + *((int*) (stat + 32));
            this.SLAVE_BUSY = this.SLAVE_BUSY + *((int*) (stat + 36));
            this.UNKNOWN = this.UNKNOWN + *((int*) (stat + 40));
        }

        /// <summary>
        /// Clears exactly the twelve totals that AddValues adds to, so later AddValues calls count
        /// from zero again.
        /// </summary>
        public void ResetValues ()

        {
            this.ALLOC = 0;
            this.CHKSUM = 0;
            this.ILLEGAL_DATA_ADDRESS = 0;
            this.ILLEGAL_DATA_VALUE = 0;
            this.ILLEGAL_FUNCTION = 0;
            this.NO_CMD = 0;
            this.NO_RESPONSE = 0;
            this.RC_INCOR = 0;
            this.RC_SIZE = 0;
            this.SERVER_DEVICE_FAILURE = 0;
            this.SLAVE_BUSY = 0;
            this.UNKNOWN = 0;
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
        [DisplayName("Checksum error"), Description("This error occurs when the checksum does not match the received frame."), Category("Program errors")]
        public int chksum_error
        {
            // Every getter below just returns its field. Only the attributes differ, and they
            // choose the label, the tooltip text and the Program errors or Device errors group.
            get { return this.CHKSUM; }
        }

        [Category("Program errors"), Description("This error occurs when receiving a frame with an unsupported function code. An invalid request function was specified in the response frame."), DisplayName("Unsupported operation")]
        public int no_cmd_error
        {
            get { return this.NO_CMD; }
        }

        [DisplayName("Unsupported operation"), Description("This error occurs if the target device does not support the request function."), Category("Device errors")]
        public int illegal_function_error
        {
            // Shares the label "Unsupported operation" with no_cmd_error. The two stay
            // distinguishable only because they sit in different categories.
            get { return this.ILLEGAL_FUNCTION; }
        }

        [Description("This error occurs when accessing a device object (register or discrete element) at a non-existent address."), Category("Device errors"), DisplayName("Incorrect register address")]
        public int illegal_data_address_error
        {
            get { return this.ILLEGAL_DATA_ADDRESS; }
        }

        [Description("This error occurs when an attempt is made to write incorrect data to an object (register or discrete element) whose value has been restricted."), DisplayName("Incorrect register data"), Category("Device errors")]
        public int illegal_data_value_error
        {
            get { return this.ILLEGAL_DATA_VALUE; }
        }

        [DisplayName("General device error"), Description("This error occurs when there is a general malfunction of the device at the time of transmission of the response."), Category("Device errors")]
        public int server_device_failure_error
        {
            get { return this.SERVER_DEVICE_FAILURE; }
        }

        [Category("Device errors"), DisplayName("Slave is busy"), Description("This error occurs when the slave device is busy processing data or performing any operations.")]
        public int slave_busy_error
        {
            get { return this.SLAVE_BUSY; }
        }

        [Description("This error occurs when the device responds to the request with an unrecognized error code."), Category("Device errors"), DisplayName("Unknown error type")]
        public int unknown_error
        {
            get { return this.UNKNOWN; }
        }

        [Category("Program errors"), Description("This error occurs when memory is allocated for the contents of the received frame. The number of registers / discrete elements in the frame may be incorrectly specified."), DisplayName("Memory error")]
        public uint alloc_error

        {
            // ALLOC and NO_RESPONSE are exposed as uint to match their fields, while the other
            // counters are int.
            get { return this.ALLOC; }
        }

        [Description("This error occurs when the size of the frame specified in the signature does not match the actual size."), Category("Program errors"), DisplayName("Invalid frame size")]
        public int rc_size_error
        {
            get { return this.RC_SIZE; }
        }

        [Category("Program errors"), Description("This error occurs if the signature fields are missing or their size is incorrect."), DisplayName("Invalid frame signature")]
        public int rc_icor_error
        {
            get { return this.RC_INCOR; }
        }

        [Description("This error occurs when there is no response from the device within the specified timeout."), DisplayName("No response"), Category("Device errors")]
        public uint no_response_error
        {
            get { return this.NO_RESPONSE; }
        }


        // Fields
        public uint ALLOC;
        /// <summary>
        /// Starting with ALLOC, the counter fields are declared in the same order as their offsets
        /// in the native block: ALLOC at 0, CHKSUM at 4, and so on up to NO_RESPONSE at 44.
        /// </summary>
        public int CHKSUM;
        public int RC_SIZE;
        public int RC_INCOR;
        public int NO_CMD;
        public uint NO_RESPONSE;
        public int ILLEGAL_FUNCTION;
        public int ILLEGAL_DATA_ADDRESS;
        public int ILLEGAL_DATA_VALUE;
        public int SERVER_DEVICE_FAILURE;
        public int SLAVE_BUSY;
        public int UNKNOWN;
    }

}

#pragma warning restore 1591
