using System.Collections.Generic;
using System.Globalization;

namespace Library
{
    /// <summary>Gives the user-facing text of an IDS_ key.</summary>
    public interface ITextProvider
    {
        string get(string id);
    }

    /// <summary>A named set of key/value pairs.</summary>
    public class Config
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();
        public Config(string name) { Name = name; }
        public string Name { get; }
        public void Add(string key, string value) { values[key] = value; }
        public string this[string key] { get { return values[key]; } }
    }

    public static class UIS_String
    {
        /// <summary>The number with a fixed count of decimals and the given decimal separator: Rtos(2.5, ".", 4) is "2.5000".</summary>
        public static string Rtos(double value, string separator, int decimals)
        {
            NumberFormatInfo format = new NumberFormatInfo { NumberDecimalSeparator = separator };
            return value.ToString("F" + decimals, format);
        }
    }
}
