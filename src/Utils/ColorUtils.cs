/*
 * Builds a fully opaque solid brush from red, green and blue byte values.
 */
using System.Windows.Media;

namespace DorveDex.Utils
{
    class ColorUtils
    {
        public static SolidColorBrush getColorFromRGB(byte r, byte g, byte b)
        {
            var sl = new SolidColorBrush();
            sl.Color = new Color() { A = 255, R = r, G = g, B = b };

            return sl;
        }
    }
}
