using System;
using System.Net;
using Newtonsoft.Json;

namespace Agent.ControlPanel.Services
{
    public class JsonIPAddressConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            IPAddress ip = (IPAddress)value;
            writer.WriteValue(ip.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Parse throws FormatException on malformed text.
            return IPAddress.Parse(serializer.Deserialize<string>(reader));
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(IPAddress);
        }
    }
}
