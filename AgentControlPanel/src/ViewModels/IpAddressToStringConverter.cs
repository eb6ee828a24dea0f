/*
 * Converts between IPAddress values and text for WPF bindings. A null or non-address value shows
 * as empty text, and typed text is written back only when it parses as an address.
 */
using System;
using System.Globalization;
using System.Net;
using System.Windows.Data;

namespace Agent.ControlPanel.ViewModels
{
    public class IpAddressToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var address = value as IPAddress;
            if(address == null)
            {
                return string.Empty;
            }
            return address.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var s = value as string;
            // Empty text does not clear the bound address; the source keeps its previous value.
            if(string.IsNullOrEmpty(s))
            {
                return Binding.DoNothing;
            }
            IPAddress address;
            // TryParse also accepts short IPv4 forms, so "10.1" becomes 10.0.0.1.
            if(IPAddress.TryParse(s, out address))
            {
                return address;
            }
            // Unparseable text also returns Binding.DoNothing, so the source keeps its last valid
            // address while the user types.
            return Binding.DoNothing;
        }
    }
}
