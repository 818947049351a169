/*
 * Checks that HSL_Mod converts RGB to HSL and back without loss, wraps hue and clamps lightness.
 */
using System.Drawing;
using HSL_ColorModel;
using Xunit;

namespace RobotsInSpace.Tests
{
    public class HslTests
    {
        [Fact]
        public void RgbToHslAndBackKeepsTheColour()
        {
            // For (200, 100, 50) the largest channel is 200 and the smallest 50, so L = 250 / 510
            // ≈ 0.49, S = 150 / 250 = 0.6 and H = 60 × (100 − 50) / 150 = 20 degrees.
            var c = Color.FromArgb(200, 100, 50);
            HSL hsl = HSL_Mod.RGB_to_HSL(c);
            Assert.Equal(20, hsl.H, 2);
            Assert.Equal(0.6, hsl.S, 2);
            Assert.Equal(0.49, hsl.L, 2);

            // Seed 7 makes the 2000 colours repeatable; each must survive the round trip, and
            // setting its own lightness must change nothing.
            var random = new System.Random(7);
            for (int i = 0; i < 2000; i++)
            {
                var colour = Color.FromArgb(random.Next(256), random.Next(256), random.Next(256));
                Assert.Equal(colour, HSL_Mod.HSL_to_RGB(HSL_Mod.RGB_to_HSL(colour)));
                Assert.Equal(colour, HSL_Mod.SetLightness(colour, HSL_Mod.RGB_to_HSL(colour).L));
            }
        }

        [Fact]
        public void HueWrapsIntoZeroTo360()
        {
            // Pure red sits at hue 0, so −120 must wrap to 240, which is pure blue.
            Assert.Equal(Color.FromArgb(0, 0, 255), HSL_Mod.SetHue(Color.FromArgb(255, 0, 0), -120));
        }

        [Fact]
        public void GreyHasNoSaturationAndClampsItsSettings()
        {
            var grey = Color.FromArgb(128, 128, 128);
            // Equal channels leave no spread between largest and smallest, so saturation is 0 and
            // a hue change has nothing to act on.
            Assert.Equal(0, HSL_Mod.RGB_to_HSL(grey).S);
            Assert.Equal(grey, HSL_Mod.SetHue(grey, 90));
            // Lightness above 1 or below 0 is clamped, giving white or black.
            Assert.Equal(Color.FromArgb(255, 255, 255), HSL_Mod.SetLightness(grey, 1.5f));
            Assert.Equal(Color.FromArgb(0, 0, 0), HSL_Mod.SetLightness(grey, -1));
        }
    }
}
