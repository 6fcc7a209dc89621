/*
 * A property grid object whose properties marked with DynamicPropertyFilter are shown only while
 * the property they name has one of the listed values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ModbusSpecialUtility
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class DynamicPropertyFilterAttribute : Attribute
    {
        public DynamicPropertyFilterAttribute(string propertyName, string showOn)
        {
            this.PropertyName = propertyName;
            this.ShowOn = showOn;
        }

        public string PropertyName { get; private set; }

        /// <summary>The values, separated by commas, for which the property is shown.</summary>
        public string ShowOn { get; private set; }
    }

    public class FilterablePropertyBase : CustomTypeDescriptor
    {
        public override PropertyDescriptorCollection GetProperties()
        {
            return this.GetProperties(null);
        }

        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            PropertyDescriptorCollection all = TypeDescriptor.GetProperties(this, attributes, true);
            List<PropertyDescriptor> shown = new List<PropertyDescriptor>();
            foreach (PropertyDescriptor property in all)
            {
                DynamicPropertyFilterAttribute filter = (DynamicPropertyFilterAttribute) property.Attributes[typeof(DynamicPropertyFilterAttribute)];
                if (filter != null)
                {
                    object value = all[filter.PropertyName].GetValue(this);
                    if (!filter.ShowOn.Split(',').Select(s => s.Trim()).Contains(value.ToString()))
                    {
                        continue;
                    }
                }
                shown.Add(property);
            }
            return new PropertyDescriptorCollection(shown.ToArray());
        }

        public override object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }
    }
}
