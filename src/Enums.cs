/*
 * Enums that carry TypeConverter attributes for display. Each enum member keeps an explicit
 * integer value.
 */
using System.ComponentModel;

[TypeConverter(typeof(EnumPeriodConverter))]
public enum PeriodEnum
{
    _Минимальный = 0,
    _10мс = 1,
    _20мс = 2,
    _50мс = 5,
    _100мс = 10,
    _250мс = 25,
    _500мс = 50,
    _1с = 100,
    _2с = 200,
    _5с = 500,
}

[TypeConverter(typeof(EnumTypeRegConverter))]
public enum TypeRegEnum
{
    BOOL = 0,
    INT_DEC = 1,
    UINT_DEC = 2,
    UINT_HEX = 3,
    /// <summary>
    /// FLOAT is 5 and no member has 4, so casting an arbitrary int to TypeRegEnum can give a value
    /// that is not a named member.
    /// </summary>
    FLOAT = 5,
}
