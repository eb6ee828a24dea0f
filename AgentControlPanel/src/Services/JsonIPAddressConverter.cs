/*
 * Converts IPAddress values to and from JSON strings for Newtonsoft.Json: writing emits the
 * address's text form, reading parses that text back, and CanConvert limits the converter to the
 * IPAddress type.
 */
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
            // A null value gives a null address; Parse throws FormatException on malformed text.
            var text = serializer.Deserialize<string>(reader);
            return text == null ? null : IPAddress.Parse(text);
        }

        public override bool CanConvert(Type objectType)
        {
            // Exact type comparison, so types derived from IPAddress are not matched.
            return objectType == typeof(IPAddress);
        }
    }
}
