using System.IO;

namespace ZWTraffic.Base
{
    /// <summary>The plug-in's folders: Configs and Templates beside its DLL.</summary>
    public static class ZWTraffic_App
    {
        static readonly string dir = Path.GetDirectoryName(typeof(ZWTraffic_App).Assembly.Location);
        public static string ConfigsPath { get { return Path.Combine(dir, "Configs"); } }
        public static string TemplatesPath { get { return Path.Combine(dir, "Templates"); } }
    }
}
