/*
 * The property grid's display texts for the Enabled flag, the polling period and the data type.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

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
/// Shows each enum value by a display text and takes that text back.
/// </summary>
public class DisplayEnumConverter : EnumConverter
{
    private readonly Func<object, string> text;

    public DisplayEnumConverter(Type type, Func<object, string> text) : base(type)
    {
        this.text = text;
    }

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
    {
        if (destType == typeof(string) && value != null && value.GetType() == this.EnumType)
        {
            return this.text(value);
        }
        return base.ConvertTo(context, culture, value, destType);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        string str = value as string;
        if (str != null)
        {
            object found = Enum.GetValues(this.EnumType).Cast<object>().FirstOrDefault(v => this.text(v) == str);
            if (found != null)
            {
                return found;
            }
        }
        return base.ConvertFrom(context, culture, value);
    }
}

public class EnumPeriodConverter : DisplayEnumConverter
{
    public EnumPeriodConverter() : base(typeof(PeriodEnum), v => PeriodText((PeriodEnum) v))
    {
    }

    public static string PeriodText(PeriodEnum period)
    {
        int ms = (int) period * 10;
        return period == PeriodEnum._Минимальный ? "Minimal" : ms < 1000 ? ms + " ms" : ms / 1000 + " s";
    }
}

public class EnumTypeRegConverter : EnumConverter
{
    public EnumTypeRegConverter() : base(typeof(TypeRegEnum))
    {
    }
}
