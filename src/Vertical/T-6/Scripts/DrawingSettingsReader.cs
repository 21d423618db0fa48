/*
 * Reads key=value settings stored as XData under the application name "Drogi" on model space, and
 * returns null when the drawing has none so CurrentSettings falls back to the ini file.
 */
using System;
using Library;
using ZwSoft.ZwCAD.DatabaseServices;
using ZWLibrary;

namespace ZWTraffic.Vertical
{
    internal class DrawingSettingsReader
    {
        public Config Settings
        {
            get
            {
                Config cfg = new Config("Settings");
                Blocks blocks = new Blocks();
                var modelSpace = blocks.ModelSpace();
                ResultBuffer data = XData.Get(modelSpace, "Drogi"); //poszukujemy danych dwg
                if (data == null) return null;
                foreach (TypedValue tmp in data.AsArray())
                {
                    string[] pair = tmp.Value.ToString().Split("=".ToCharArray());
                    // Values without exactly one '=', such as "a=b=c" or "a", are skipped.
                    if (pair.Length != 2) continue;
                    cfg.Add(pair[0], pair[1]);
                }
                return cfg;
            }
        }

    }
}
