/*
 * Converts an enum value into a list of IconifiedEnumValue entries, one for each member that is
 * not hidden by its composer attribute. The list is built on the first call with a non-null value
 * and kept in a field, so each later call returns that same list. Conversion is one-way only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;

using SellaNex.Composer.Common;
using SellaNex.Attributes;

namespace PropertyInspector.Plugin.Composer.Converters
{
    /// <summary>
    /// Represents a value converter which converts any enumeration values to a list of icons and types.
    /// </summary>
    public class EnumTypeConverter : IValueConverter
    {
        #region Private members

        /// <summary>
        /// Filled once and never rebuilt, so a later value of another enum type still gets this
        /// list.
        /// </summary>
        List<IconifiedEnumValue> values;

        #endregion
        
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {            
            if (value != null)
            {
                Type type = value.GetType();

                if (values == null)
                {
                    values = new List<IconifiedEnumValue>();

                    foreach (Enum en in Enum.GetValues(type))
                    {
                        // Looks up IFWComposerAttribute on the enum field named by the value's
                        // ToString, ignoring inherited attributes.
                        ArrayList attributes = new ArrayList((type.GetMember(en.ToString())[0].GetCustomAttributes(typeof(IFWComposerAttribute), false)));
                        if (attributes != null && attributes.Count > 0)
                        {
                            // Only the first matching attribute is consulted; IsBrowsable false
                            // drops the member, while a member with no attribute is always kept.
                            IFWComposerAttribute att = (IFWComposerAttribute)attributes[0];
                            if (att.IsBrowsable)
                            {
                                values.Add(new IconifiedEnumValue(en));
                            }
                        }
                        else
                        {
                            values.Add(new IconifiedEnumValue(en));
                        }
                    }

                    return values;
                }
                else
                    return values;
            }
            else
            {
                // A null value before any enum has been seen caches an empty list, which later
                // non-null values then also receive.
                if (values == null)
                    values = new List<IconifiedEnumValue>();
                
                return values;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
