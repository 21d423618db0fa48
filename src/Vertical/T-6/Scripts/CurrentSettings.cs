/*
 * Picks the configuration from the first non-null source: drawing XData, then
 * ZWTrafficDefaults.ini in the configs folder, then built-in defaults.
 */
using ZWLibrary;
using ZWTraffic.Base;

namespace ZWTraffic.Vertical
{
    public class CurrentSettings : Settings
    {
        public CurrentSettings()
        {
            _config = new DrawingSettingsReader().Settings;
            if (_config != null) return; //DWG overrides ini file settings
            string inifile = ZWTraffic_App.ConfigsPath + @"\ZWTrafficDefaults.ini";
            _config = new FileSettingsReader(inifile).Settings;
            if (_config != null) return;
            _config = new DefaultSettings().Settings;
        }
    }
}
