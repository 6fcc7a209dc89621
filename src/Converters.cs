/*
 * The property grid's display texts for the Enabled flag, the polling period and the data type.
 */
using System;
using System.ComponentModel;
using System.Globalization;

public class BooleanTypeConverter : BooleanConverter
{
    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
    {
        if (destType == typeof(string) && value is bool)
        {
            return (bool) value ? "Yes" : "No";
        }
        return base.ConvertTo(context, culture, value, destType);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        string text = value as string;
        return text != null ? (object) (text == "Yes") : base.ConvertFrom(context, culture, value);
    }
}

/// <summary>
/// Shows each polling period by its English text and takes that text back.
/// </summary>
public class EnumPeriodConverter : EnumConverter
{
    public EnumPeriodConverter() : base(typeof(PeriodEnum))
    {
    }

    public static string PeriodText(PeriodEnum period)
    {
        int ms = (int) period * 10;
        return period == PeriodEnum._Минимальный ? "Minimal" : ms < 1000 ? ms + " ms" : ms / 1000 + " s";
    }

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
    {
        if (destType == typeof(string) && value is PeriodEnum)
        {
            return PeriodText((PeriodEnum) value);
        }
        return base.ConvertTo(context, culture, value, destType);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        string text = value as string;
        foreach (PeriodEnum period in Enum.GetValues(typeof(PeriodEnum)))
        {
            if (PeriodText(period) == text)
            {
                return period;
            }
        }
        return base.ConvertFrom(context, culture, value);
    }
}

public class EnumTypeRegConverter : EnumConverter
{
    public EnumTypeRegConverter() : base(typeof(TypeRegEnum))
    {
    }
}
