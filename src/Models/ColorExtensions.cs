/*
 * Converts WPF Colors to and from hex strings. ToHex drops alpha, while FromHex reads six or eight
 * digits and returns null on any bad input.
 */
using System;
using System.Windows.Media;

namespace Rando.Models
{
    public static class ColorExtensions
    {
        public static string ToHex(this Color color)
        {
            // Alpha is not written, so a half-transparent colour comes back opaque after a round
            // trip.
            return $"#{color.R:X2}{color.G:X2}{color.B:X2}";
        }
        
        public static Color? FromHex(string hex)
        {
            try
            {
                // Null input makes TrimStart throw, and the catch turns that into null.
                hex = hex.TrimStart('#').Trim();
                if (hex.Length != 6 && hex.Length != 8) return null;
                
                byte r = System.Convert.ToByte(hex.Substring(0, 2), 16);
                byte g = System.Convert.ToByte(hex.Substring(2, 2), 16);
                byte b = System.Convert.ToByte(hex.Substring(4, 2), 16);
                // In eight-digit input the alpha is taken from the last two digits, so 80FF0000
                // gives red 80, green FF, blue 00 and alpha 00.
                byte a = hex.Length == 8 ? System.Convert.ToByte(hex.Substring(6, 2), 16) : (byte)255;
                
                return Color.FromArgb(a, r, g, b);
            }
            catch
            {
                return null;
            }
        }
    }
}
