/*
 * Changes one HSL component of a System.Drawing.Color. Each Set method converts the colour to HSL,
 * assigns the component through the HSL setter so it is wrapped or clamped, and converts back.
 * RGB_to_HSL takes hue from Color.GetHue and derives lightness and saturation from the channel
 * minimum and maximum. HSL_to_RGB rebuilds the channels from chroma, a sector value and an offset,
 * so the input's alpha is not carried through.
 */
using System;

namespace HSL_ColorModel
{
    public static class HSL_Mod
    {
        public static System.Drawing.Color SetLightness(System.Drawing.Color color, float lightness)
        {
            var tmp = RGB_to_HSL(color);
            tmp.L = lightness;
            return HSL_to_RGB(tmp);
        }

        public static System.Drawing.Color SetSaturation(System.Drawing.Color color, float saturation)
        {
            var tmp = RGB_to_HSL(color);
            tmp.S = saturation;
            return HSL_to_RGB(tmp);
        }

        public static System.Drawing.Color SetHue(System.Drawing.Color color, float hue)
        {
            var tmp = RGB_to_HSL(color);
            tmp.H = hue;
            return HSL_to_RGB(tmp);
        }

        public static HSL RGB_to_HSL(System.Drawing.Color color)
        {
            // This scales each byte channel to 0..1.
            float red = color.R / 255f, green = color.G / 255f, blue = color.B / 255f;
            var min = Get_Min(red, Get_Min(green, blue));
            var max = Get_Max(red, Get_Max(green, blue));
            var difference = max - min;
            var h = color.GetHue();
            // For pure red (255,0,0), min is 0 and max is 1, so l is 0.5 and s is 1/(1-0), which
            // is 1.
            var l = 0.5f * (min + max);
            // A grey has a difference of 0 and takes s = 0. The guard also covers black and white,
            // where 1-|2l-1| is 0 and the division would be by zero.
            var s = difference == 0 ? 0 : difference / (1 - Math.Abs(2 * l - 1));
            return new HSL(h, s, l);
        }

        public static System.Drawing.Color HSL_to_RGB(HSL color)
        {
            // For H=120, S=1 and L=0.5, chroma is 1, h' is 2, x is 0 and m is 0. This picks the
            // h'<3 sector and gives (0,255,0).
            float chroma = (1 - Math.Abs(2 * color.L - 1)) * color.S;
            var h_prime = color.H / 60.0f;
            var x = chroma * (1 - (Math.Abs((h_prime % 2) - 1)));
            // The 0.5 literal is a double, so m is a double.
            var m = color.L - 0.5 * chroma;
            chroma *= 255;
            x *= 255;
            m *= 255;

            // The sector is picked by h'. Each channel is rounded, and alpha is always 255.
            if (h_prime < 1) return System.Drawing.Color.FromArgb((int)Math.Round(chroma + m), (int)Math.Round(x + m), (int)Math.Round(0 + m));
            if (h_prime < 2) return System.Drawing.Color.FromArgb((int)Math.Round(x + m), (int)Math.Round(chroma + m), (int)Math.Round(0 + m));
            if (h_prime < 3) return System.Drawing.Color.FromArgb((int)Math.Round(0 + m), (int)Math.Round(chroma + m), (int)Math.Round(x + m));
            if (h_prime < 4) return System.Drawing.Color.FromArgb((int)Math.Round(0 + m), (int)Math.Round(x + m), (int)Math.Round(chroma + m));
            if (h_prime < 5) return System.Drawing.Color.FromArgb((int)Math.Round(x + m), (int)Math.Round(0 + m), (int)Math.Round(chroma + m));
            if (h_prime < 6) return System.Drawing.Color.FromArgb((int)Math.Round(chroma + m), (int)Math.Round(0 + m), (int)Math.Round(x + m));
            // This is reached only when h' is 6 or more, or NaN.
            return System.Drawing.Color.Black;
        }

        private static float Get_Min(float a, float b)
        {
            return b < a ? b : a;
        }

        private static float Get_Max(float a, float b)
        {
            return b > a ? b : a;
        }
    }
}
