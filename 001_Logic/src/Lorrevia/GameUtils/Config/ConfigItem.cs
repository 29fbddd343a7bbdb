/*
 * Contracts for named settings that read and write XML elements, reset to defaults and apply, plus
 * typed parsers that read a value with a fallback.
 */
using System.Xml.Linq;

namespace Lorrevia.GameUtils.Config
{
    public interface IConfigItem
    {
        string Name { get; }

        void FromXml(XElement xe);
        void ToXml(XElement xe);

        void SetDefaults();

        void Apply();
    }

    public interface IValueParser<T>
    {
        T Parse(XElement element, T defaultValue);
        void ToXml(XElement element, T value);
    }
}
