using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Net.Sockets;

namespace Agent.ControlPanel.ViewModels
{
    public class IPAddressAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            var ip = value as IPAddress;
            if(ip == null)
            {
                return false;
            }
            return ip.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ip) && !IPAddress.Broadcast.Equals(ip) && !IPAddress.Any.Equals(ip);
        }
    }
}
