/*
 * The records that the forms read through pointers at fixed byte offsets. They live in unmanaged
 * memory (Marshal.AllocHGlobal, zeroed) and are freed on disconnect.
 */
using System.Runtime.InteropServices;

namespace ModbusSpecialUtility
{
    /// <summary>
    /// The Modbus function codes.
    /// </summary>
    public enum TypeOperation
    {
        ReadCoils = 1,
        ReadDiscreteInputs = 2,
        ReadHoldingRegisters = 3,
        ReadInputRegisters = 4,
        WriteSingleCoil = 5,
        WriteSingleRegister = 6,
        WriteMultiplyCoils = 15,
        WriteMultipleRegisters = 16,
        MaskWriteRegister = 22,
        WriteReadMultipleRegisters = 23,
    }

    public enum RegOperationResult
    {
        Success,
        ErrorCode,
        NoResponse,
    }

    /// <summary>
    /// One register of the map. The name at +56 is held inline while shorter than 16 bytes with its
    /// terminator; otherwise +56 points to it and the capacity at +76 is 16 or more.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 160)]
    public unsafe struct qItem_new
    {
        [FieldOffset(8)] public byte active;
        [FieldOffset(9)] public byte enabled;
        /// <summary>Set while a result waits to be shown, so polling goes no faster than the form.</summary>
        [FieldOffset(10)] public byte pending;
        [FieldOffset(12)] public uint period;
        [FieldOffset(16)] public int result;
        [FieldOffset(20)] public int function;
        [FieldOffset(24)] public byte errCode;
        [FieldOffset(26)] public ushort address;
        [FieldOffset(28)] public ushort count;
        [FieldOffset(32)] public long nextPoll;
        [FieldOffset(52)] public int value;
        [FieldOffset(56)] public fixed byte name[16];
        [FieldOffset(56)] public byte* pName;
        [FieldOffset(72)] public int nameSize;
        [FieldOffset(76)] public int nameCapacity;
        [FieldOffset(152)] public int typeReg;
        [FieldOffset(156)] public byte shown;
    }

    /// <summary>
    /// The spotting request: the identity registers and the events that wake its thread.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 0x34)]
    public unsafe struct TQueueItem
    {
        [FieldOffset(0)] public int function;
        [FieldOffset(4)] public ushort address;
        [FieldOffset(6)] public ushort count;
        [FieldOffset(8)] public int result;
        [FieldOffset(12)] public byte errCode;
        [FieldOffset(16)] public fixed ushort data[8];
        [FieldOffset(0x28)] public int hEventSpot;
        [FieldOffset(0x2c)] public int hEventPoll;
        [FieldOffset(0x30)] public bool cyclicPolling;
    }

    [StructLayout(LayoutKind.Explicit, Size = 48)]
    public struct TErrorStatistic
    {
        [FieldOffset(0)] public int ALLOC;
        [FieldOffset(4)] public int CHKSUM;
        [FieldOffset(8)] public int RC_SIZE;
        [FieldOffset(12)] public int RC_INCOR;
        [FieldOffset(16)] public int NO_CMD;
        [FieldOffset(20)] public int ILLEGAL_FUNCTION;
        [FieldOffset(24)] public int ILLEGAL_DATA_ADDRESS;
        [FieldOffset(28)] public int ILLEGAL_DATA_VALUE;
        [FieldOffset(32)] public int SERVER_DEVICE_FAILURE;
        [FieldOffset(36)] public int SLAVE_BUSY;
        [FieldOffset(40)] public int UNKNOWN;
        [FieldOffset(44)] public int NO_RESPONSE;
    }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    public unsafe struct _GUID
    {
        public uint Data1;
        public ushort Data2;
        public ushort Data3;
        public fixed byte Data4[8];
    }

    /// <summary>
    /// One serial port: property k at 0x20 + k*0x4BC, its key's GUID 16 bytes before it, the key's id
    /// at it and the value as UTF-16 chars at +0x2AC. Room for two properties.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 0x20 + 2 * 0x4BC)]
    public struct TCOMPort_Device
    {
        [FieldOffset(12)] public int propertyCount;
    }

    /// <summary>
    /// The register tables of the identified model, each a run of items in one block.
    /// </summary>
    public unsafe struct BxSDreg_new
    {
        public qItem_new* pAll;
        public qItem_new* pInputSignal;
        public qItem_new* pControlSignal;
        public qItem_new* pStatus;
        public qItem_new* pControl;
        public qItem_new* pSystem;
        public qItem_new* pUserProgramm;
        public qItem_new* pCombined;
        public qItem_new* pErrorCode;
    }

    /// <summary>
    /// The polling thread and its stop flag.
    /// </summary>
    public unsafe struct ThreadContainer_new
    {
        public void* hPollThread;
        public int bTerminate;
    }
}
