// Makers' framework: one named value of a config file.
using System.Globalization;
using System.Xml.Linq;

namespace Lorrevia.GameUtils.Config
{
    /// <summary>
    /// A named value kept as the text of its own element; a missing or unreadable element gives
    /// the default value.
    /// </summary>
    public class ConfigParameter<T> : IConfigItem
    {
        private readonly string name;
        private readonly T defaultValue;
        private readonly IValueParser<T> parser;

        public ConfigParameter(string name, T defaultValue, IValueParser<T> parser)
        {
            this.name = name;
            this.defaultValue = defaultValue;
            this.parser = parser;
            // Starts at the default, so a parameter never read from a file still has a value.
            Value = defaultValue;
        }

        public string Name
        {
            get { return name; }
        }

        public T Value { get; set; }

        /// <summary>
        /// The parser decides the fallback: every parser here except the string one returns
        /// defaultValue for unreadable text.
        /// </summary>
        public void FromXml(XElement xe)
        {
            Value = parser.Parse(xe, defaultValue);
        }

        public void ToXml(XElement xe)
        {
            parser.ToXml(xe, Value);
        }

        public void SetDefaults()
        {
            Value = defaultValue;
        }

        /// <summary>
        /// A plain value has nothing to apply; its section reads it when applying.
        /// </summary>
        public void Apply()
        {
        }
    }

    /// <summary>
    /// Creates parameters of the common types, written without culture.
    /// </summary>
    public static class ConfigParameter
    {
        public static ConfigParameter<bool> CreateBoolParameter(string name, bool defaultValue)
        {
            return new ConfigParameter<bool>(name, defaultValue, new BoolParser());
        }

        public static ConfigParameter<int> CreateIntParameter(string name, int defaultValue)
        {
            return new ConfigParameter<int>(name, defaultValue, new IntParser());
        }

        public static ConfigParameter<float> CreateFloatParameter(string name, float defaultValue)
        {
            return new ConfigParameter<float>(name, defaultValue, new FloatParser());
        }

        public static ConfigParameter<string> CreateStringParameter(string name, string defaultValue)
        {
            return new ConfigParameter<string>(name, defaultValue, new StringParser());
        }

        private sealed class BoolParser : IValueParser<bool>
        {
            public bool Parse(XElement element, bool defaultValue)
            {
                bool value;
                // Trimmed first so whitespace around the text still parses; bool.TryParse ignores
                // case, so "True" also reads.
                return bool.TryParse(element.Value.Trim(), out value) ? value : defaultValue;
            }

            public void ToXml(XElement element, bool value)
            {
                // Always lowercase, which bool.TryParse reads back.
                element.Value = value ? "true" : "false";
            }
        }

        private sealed class IntParser : IValueParser<int>
        {
            public int Parse(XElement element, int defaultValue)
            {
                int value;
                return int.TryParse(element.Value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
            }

            public void ToXml(XElement element, int value)
            {
                element.Value = value.ToString(CultureInfo.InvariantCulture);
            }
        }

        private sealed class FloatParser : IValueParser<float>
        {
            public float Parse(XElement element, float defaultValue)
            {
                float value;
                return float.TryParse(element.Value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
            }

            public void ToXml(XElement element, float value)
            {
                // "R" writes enough digits that parsing the text gives back the same float, e.g.
                // 0.1f as "0.1".
                element.Value = value.ToString("R", CultureInfo.InvariantCulture);
            }
        }

        private sealed class StringParser : IValueParser<string>
        {
            /// <summary>
            /// Returns the element text as it is, untrimmed, and never the default: an empty
            /// element gives an empty string.
            /// </summary>
            public string Parse(XElement element, string defaultValue)
            {
                return element.Value;
            }

            public void ToXml(XElement element, string value)
            {
                // A null value is written as an empty element, so it reads back as an empty
                // string, not null.
                element.Value = value ?? string.Empty;
            }
        }
    }
}
