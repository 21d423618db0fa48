using System.Globalization;
using System.IO;
using Library;

namespace ZWTraffic.Base
{
    /// <summary>The settings of a drawing; a subclass chooses where <c>_config</c> comes from.</summary>
    public class Settings
    {
        protected Config _config;
        public double DWGScale { get { return double.Parse(_config["DWGScale"], CultureInfo.InvariantCulture); } }
    }

    /// <summary>Reads the key=value lines of a settings file; null when the file is missing.</summary>
    public class FileSettingsReader
    {
        readonly string path;
        public FileSettingsReader(string path) { this.path = path; }

        public Config Settings
        {
            get
            {
                if (!File.Exists(path)) return null;
                Config cfg = new Config("Settings");
                foreach (string line in File.ReadAllLines(path))
                {
                    string[] pair = line.Split('=');
                    if (pair.Length == 2) cfg.Add(pair[0].Trim(), pair[1].Trim());
                }
                return cfg;
            }
        }
    }

    public class DefaultSettings
    {
        public Config Settings
        {
            get
            {
                Config cfg = new Config("Settings");
                cfg.Add("DWGScale", "1");
                return cfg;
            }
        }
    }
}
