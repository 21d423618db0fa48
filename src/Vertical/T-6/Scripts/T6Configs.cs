/*
 * Looks up a road group's width, fillet radius and offset in the comma-separated lines of T-6.ini;
 * the first line whose first field equals the group wins.
 */
using System.Globalization;
using System.IO;
using ZWTraffic.Base;

namespace ZWTraffic.Vertical.T6
{
    internal class T6_cfgs
    {
        public static T6_cfg Get(string group)
        {
            string[] plik = wczytajPlik();

            foreach (string l in plik)
            {
                string[] linia = l.Split(',');

                if (linia[0] == group)
                {
                    // Invariant culture parsing means "[MainRoad],0.5,2,1" gives width 0.5, fillet
                    // 2, offset 1; a matching line needs at least four fields.
                    return new T6_cfg
                    {
                        szerokosc = double.Parse(linia[1], CultureInfo.InvariantCulture),
                        zaokraglenie = double.Parse(linia[2], CultureInfo.InvariantCulture),
                        odsuniecie = double.Parse(linia[3], CultureInfo.InvariantCulture)
                    };
                }
            }
            // No matching line yields default(T6_cfg).
            return default(T6_cfg);
        }

        private static string[] wczytajPlik()
        {
            return File.ReadAllLines(ZWTraffic_App.ConfigsPath + @"\T-6.ini");
        }
    }
}
