/*
 * Stores key-value settings in one "Configuration" section of a .NET-style config file that is
 * read and written through Nini. The constructor loads the file if it exists and otherwise starts
 * an empty in-memory section. Set, Remove and the typed Get methods work on that section in
 * memory, and nothing reaches disk until Save is called. Typed reads are dispatched through a
 * static table that maps the requested type to an accessor, so int, bool, string and Version are
 * the only types supported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Nini.Config;
using System.IO;

namespace Agent.SnmpService.Manager
{
    public class NiniKeyValueConfiguration : IKeyValueConfiguration
    {
        private readonly string _configurationFileName;
        private readonly DotNetConfigSource _configSource;
        private readonly IConfig _config;

        public NiniKeyValueConfiguration(string configurationFileName)
        {
            _configurationFileName = configurationFileName;

            var directory = Path.GetDirectoryName(configurationFileName);

            // The directory is created up front so that a later Save can write the file into it. A
            // bare file name has no directory part and stays in the current one.
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // With no file yet, the source starts empty and the section is added by hand so that
            // the lookup below finds it; with a file, the section is taken from what the file
            // contains.
            if (!File.Exists(configurationFileName))
            {
                _configSource = new DotNetConfigSource();
                _configSource.AddConfig("Configuration");
            }
            else
            {
                _configSource = new DotNetConfigSource(configurationFileName);
            }

            _config = _configSource.Configs["Configuration"];
        }

        /// <summary>
        /// The value is only set in the in-memory section; Save has to be called to persist it.
        /// </summary>
        public void Set<TValueType>(string key, TValueType value)
        {
            _config.Set(key, value);
        }

        public string Get(string key)
        {
            // The untyped Get goes through the same accessor table as a string read.
            return Get<string>(key);
        }
        
        /// <summary>
        /// Each accessor reads one setting type and boxes the result; the overload with a default
        /// returns that default when the key is absent.
        /// </summary>
        private interface ISettingAccessor
        {
            object Read(IConfig config, string key);
            object Read(IConfig config, string key, object defaultValue);
        }

        private class Int32SettingAccessor : ISettingAccessor
        {
            public object Read(IConfig config, string key)
            {
                return config.GetInt(key);
            }

            public object Read(IConfig config, string key, object defaultValue)
            {
                return config.GetInt(key, (int)defaultValue);
            }
        }

        private class BoolSettingAccessor : ISettingAccessor
        {
            public object Read(IConfig config, string key)
            {
                return config.GetBoolean(key);
            }

            public object Read(IConfig config, string key, object defaultValue)
            {
                return config.GetBoolean(key, (bool)defaultValue);
            }
        }

        private class StringSettingAccessor : ISettingAccessor
        {
            public object Read(IConfig config, string key)
            {
                return config.GetString(key);
            }

            public object Read(IConfig config, string key, object defaultValue)
            {
                return config.GetString(key, (string)defaultValue);
            }
        }

        private class VersionSettingAccessor : ISettingAccessor
        {
            public object Read(IConfig config, string key)
            {
                // Versions are stored as text and parsed with Version.Parse, so "1.2.3" gives
                // Version 1.2.3; a missing key yields null, and text that is not a version makes
                // Parse throw.
                return !config.Contains(key) ? null : Version.Parse(config.GetString(key));
            }

            public object Read(IConfig config, string key, object defaultValue)
            {
                return !config.Contains(key) ? defaultValue : Version.Parse(config.GetString(key));
            }
        }

        /// <summary>
        /// The lookup is by exact type, so a request for int? or a derived type finds no entry.
        /// </summary>
        private static readonly Dictionary<Type, ISettingAccessor> SettingAccessors =
            new Dictionary<Type, ISettingAccessor>
            {
                { typeof(int), new Int32SettingAccessor() },
                { typeof(bool), new BoolSettingAccessor() },
                { typeof(string), new StringSettingAccessor() },
                { typeof(Version), new VersionSettingAccessor() },
            };

        /// <summary>
        /// An unsupported type fails here with InvalidOperationException, before anything is read.
        /// </summary>
        private ISettingAccessor AccessorFor<TValueType>()
        {
            ISettingAccessor accessor;

            if (!SettingAccessors.TryGetValue(typeof (TValueType), out accessor))
            {
                throw new InvalidOperationException(
                    string.Format("Accessing configuration value of type {0} is not supported.", typeof (TValueType)));
            }

            return accessor;
        }

        /// <summary>
        /// The boxed value returned by the accessor is cast back to TValueType.
        /// </summary>
        public TValueType Get<TValueType>(string key)
        {
            return (TValueType) AccessorFor<TValueType>().Read(_config, key);
        }

        /// <summary>
        /// The default is boxed on the way in and cast back by the accessor, which has the same
        /// type because the accessor was chosen by TValueType.
        /// </summary>
        public TValueType Get<TValueType>(string key, TValueType defaultValue)
        {
            return (TValueType) AccessorFor<TValueType>().Read(_config, key, defaultValue);
        }

        public void Remove(string key)
        {
            _config.Remove(key);
        }

        /// <summary>
        /// The whole source is written to the file name given at construction, whose directory the
        /// constructor has already created.
        /// </summary>
        public void Save()
        {
            _configSource.Save(_configurationFileName);
        }

        public override string ToString()
        {
            return string.Format("NiniKeyValueConfiguration({0})", _configurationFileName);
        }
    }
}
