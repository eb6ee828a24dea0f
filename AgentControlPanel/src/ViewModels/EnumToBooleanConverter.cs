/*
 * Converts between a bound value and a boolean. Convert is true when the value equals the
 * converter parameter, and ConvertBack returns that parameter when the target becomes true.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Agent.ControlPanel.ViewModels
{
    public class EnumToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only true writes back. False or anything else returns Binding.DoNothing, so the
            // source keeps its current value.
            if(!value.Equals(true))
            {
                return Binding.DoNothing;
            }
            return parameter;
        }
    }
}
