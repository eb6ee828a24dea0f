/*
 * Binding converter between a Uri and its text. Anything that is not a Uri shows as empty text,
 * and empty or unparseable text converts back to null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Agent.ControlPanel.ViewModels
{
    public class UriToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var uri = value as Uri;
            if (uri == null)
            {
                return string.Empty;
            }

            return uri.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var input = value as string;

            if (string.IsNullOrEmpty(input))
            {
                return null;
            }

            Uri result;

            // RelativeOrAbsolute accepts text without a scheme as a relative Uri instead of
            // rejecting it.
            if (Uri.TryCreate(input, UriKind.RelativeOrAbsolute, out result))
            {
                return result;
            }

            return null;
        }
    }
}
