// Stand-in for the ZWTraffic licence server, which can't be had here. It always refuses: it grants no licence to any command.
namespace Licensing
{
    public static class LicenseServer
    {
        /// <summary>Asks the licence server for a licence to run the command; this stand-in never grants one.</summary>
        public static bool RequestLicense(string command) { return false; }
    }
}
