/*
 * Turns a conditions-list operator into display text. And gives the "ALL" sentence, and any other
 * operator value gives the "ANY" sentence. Null or a value of another type gives null, and
 * ConvertBack always returns null, so the binding works one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using SellaNex.Presentation.Model.Conditions.List;

namespace InteractivityPanel.Plugin.Composer.Converters
{
  public class OperatorToStringConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value != null && value is ConditionsListOperator)
      {
        if ((ConditionsListOperator)value == ConditionsListOperator.And)
          return "ALL conditions must be true";
        else
          return "ANY condition must be true";
      }

      return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return null;
    }
  }
}
