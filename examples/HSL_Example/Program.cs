/*
 * Reads an RGB colour and optional hue, saturation and lightness from the command line, prints the
 * colour's H, S and L from HSL_Mod.RGB_to_HSL, then prints the RGB result of each HSL_Mod setter.
 * Each setter is applied to the original colour, so the three results are independent and not
 * chained.
 */
using System;
using System.Globalization;
using HSL_ColorModel;

namespace HSL_Example
{
    /// <summary>
    /// Usage: r g b [hue saturation lightness]. Prints the colour's H, S and L, then what
    /// SetHue, SetSaturation and SetLightness give for it.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: r g b [hue saturation lightness]");
                return;
            }

            // The components are parsed with the current culture, and Color.FromArgb throws an
            // ArgumentException for any value outside 0 to 255.
            var color = System.Drawing.Color.FromArgb(int.Parse(args[0]), int.Parse(args[1]), int.Parse(args[2]));
            // The invariant culture makes "0.5" parse the same in every locale; a missing argument
            // falls back to hue 240, saturation 0.5 and lightness 0.5.
            float hue = args.Length > 3 ? float.Parse(args[3], CultureInfo.InvariantCulture) : 240;
            float saturation = args.Length > 4 ? float.Parse(args[4], CultureInfo.InvariantCulture) : 0.5f;
            float lightness = args.Length > 5 ? float.Parse(args[5], CultureInfo.InvariantCulture) : 0.5f;

            HSL hsl = HSL_Mod.RGB_to_HSL(color);
            // Invariant formatting keeps '.' as the decimal point, and "0.##" prints at most two
            // decimals, so 0.5 prints as 0.5 and 120 prints as 120.
            Console.WriteLine(FormattableString.Invariant($"RGB {color.R},{color.G},{color.B}: H {hsl.H:0.##}, S {hsl.S:0.##}, L {hsl.L:0.##}"));
            Print("SetHue", hue, HSL_Mod.SetHue(color, hue));
            Print("SetSaturation", saturation, HSL_Mod.SetSaturation(color, saturation));
            Print("SetLightness", lightness, HSL_Mod.SetLightness(color, lightness));
        }

        static void Print(string call, float value, System.Drawing.Color result)
        {
            Console.WriteLine(FormattableString.Invariant($"{call}({value}): {result.R},{result.G},{result.B}"));
        }
    }
}
