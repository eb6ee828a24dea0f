// Stand-in for Nini.Config (not served): keeps named sections of key/value settings in a .NET
// config XML file (<configuration><Section><add key="" value=""/></Section></configuration>).
// Only the members the agent calls, written for this project.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Nini.Config
{
    /// <summary>
    /// The Nini IConfig also has members such as GetKeys, GetValues and GetLong; this stub
    /// interface keeps only the ones listed here.
    /// </summary>
    public interface IConfig
    {
        bool Contains(string key);
        string GetString(string key);
        string GetString(string key, string defaultValue);
        int GetInt(string key);
        int GetInt(string key, int defaultValue);
        bool GetBoolean(string key);
        bool GetBoolean(string key, bool defaultValue);
        void Set(string key, object value);
        void Remove(string key);
    }

    public class ConfigCollection
    {
        private readonly List<KeyValueConfig> _configs = new List<KeyValueConfig>();

        /// <summary>Null when no section has the name.</summary>
        public IConfig this[string name] => _configs.FirstOrDefault(c => c.Name == name);

        internal void Add(KeyValueConfig config) => _configs.Add(config);

        internal IEnumerable<KeyValueConfig> All => _configs;
    }

    public class DotNetConfigSource
    {
        public DotNetConfigSource()
        {
        }

        /// <summary>
        /// Reads every section of the file's configuration element, except configSections.
        /// </summary>
        public DotNetConfigSource(string path)
        {
            foreach (var section in XDocument.Load(path).Root.Elements().Where(e => e.Name.LocalName != "configSections"))
            {
                var config = AddConfig(section.Name.LocalName);
                foreach (var add in section.Elements("add"))
                    config.Set((string)add.Attribute("key"), (string)add.Attribute("value"));
            }
        }

        public ConfigCollection Configs { get; } = new ConfigCollection();

        public IConfig AddConfig(string name)
        {
            var config = new KeyValueConfig(name);
            Configs.Add(config);
            return config;
        }

        /// <summary>
        /// This stub writes a new document built from its sections alone, so comments and any other
        /// content of a loaded file are lost, whereas Nini's DotNetConfigSource saves the XML
        /// document it loaded.
        /// </summary>
        public void Save(string path)
        {
            var sections = Configs.All.Select(c => new XElement("section", new XAttribute("name", c.Name),
                new XAttribute("type", "System.Configuration.NameValueSectionHandler")));
            var root = new XElement("configuration", new XElement("configSections", sections),
                Configs.All.Select(c => new XElement(c.Name, c.Values.Select(v =>
                    new XElement("add", new XAttribute("key", v.Key), new XAttribute("value", v.Value))))));
            new XDocument(root).Save(path);
        }
    }

    internal class KeyValueConfig : IConfig
    {
        internal readonly SortedDictionary<string, string> Values = new SortedDictionary<string, string>(StringComparer.Ordinal);

        public KeyValueConfig(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool Contains(string key) => Values.ContainsKey(key);

        public string GetString(string key) => GetString(key, null);

        public string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var value) ? value : defaultValue;

        public int GetInt(string key) => int.Parse(Required(key), CultureInfo.InvariantCulture);

        public int GetInt(string key, int defaultValue) => Contains(key) ? GetInt(key) : defaultValue;

        public bool GetBoolean(string key) => ParseBoolean(Required(key));

        public bool GetBoolean(string key, bool defaultValue) => Contains(key) ? GetBoolean(key) : defaultValue;

        public void Set(string key, object value) => Values[key] = Convert.ToString(value, CultureInfo.InvariantCulture);

        public void Remove(string key) => Values.Remove(key);

        private string Required(string key)
        {
            if (!Values.TryGetValue(key, out var value))
                throw new ArgumentException("Value not found: " + key);
            return value;
        }

        private static bool ParseBoolean(string value)
        {
            switch (value.Trim().ToLowerInvariant())
            {
                case "true": case "1": case "yes": case "on": return true;
                case "false": case "0": case "no": case "off": return false;
                default: throw new ArgumentException("Not a boolean: " + value);
            }
        }
    }
}
