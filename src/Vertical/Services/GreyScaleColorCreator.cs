using ZwSoft.ZwCAD.Colors;

namespace ZWTraffic.Vertical.Services
{
    class GreyScaleColorCreator
    {
        // Implement Greyscale conversion using formula (0.299 * Red + 0.587 * Green + 0.114 * Blue). 
        public static Color Get(Color zwColor)
        {
            int grey = Luminance(zwColor.Red, zwColor.Green, zwColor.Blue);
            return Color.FromRgb((byte)grey, (byte)grey, (byte)grey);
        }

        // Compute Grey Shade 
        public static int Luminance(int r, int g, int b)
        {
            // The weights sum to 1, so byte inputs give 0..255; the cast truncates, e.g. pure red
            // (255,0,0) gives 76.
            return (int)(0.299 * r + 0.587 * g + 0.114 * b);
        }

        // Determines the Contrasting Color for Plain white/ Black with respect to Color passed
        public static Color ContrastColor(Color c)
        {
            // Luminance 128 or below counts as dark and gets white; pure red (76) gets white.
            return Luminance(c.Red, c.Green, c.Blue) <= 128 ? Color.FromRgb(255, 255, 255) : Color.FromRgb(0, 0, 0);
        }
        }
}
