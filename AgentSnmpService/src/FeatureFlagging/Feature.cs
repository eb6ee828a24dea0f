using System;

namespace Agent.SnmpService.FeatureFlagging
{
    /// <summary>
    /// A named flag with an optional value. Two features are equal when their names are, so a
    /// profile finds a valued feature by its plain name.
    /// </summary>
    public class Feature : IEquatable<Feature>
    {
        public Feature(string name, string value = null)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public string Value { get; }

        public bool Equals(Feature other)
        {
            return other != null && string.Equals(Name, other.Name, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Feature);
        }

        public override int GetHashCode()
        {
            return Name?.GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            return Value == null ? Name : Name + "=" + Value;
        }
    }
}
