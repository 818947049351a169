using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LineBatch
{
    /// <summary>
    /// SpriteBatch helpers that draw with a 1x1 white texture made from GraphicsDevice, which must
    /// be set before the first call.
    /// </summary>
    public static class SpriteBatchEx
    {
        public static GraphicsDevice GraphicsDevice;

        private static Texture2D m_pixel;

        /// <summary>
        /// Fills the rectangle grown by border pixels on every side with the colour, its corners
        /// rounded by radius pixels.
        /// </summary>
        public static void DrawBorder(this SpriteBatch spriteBatch, Rectangle rectangle, Color color, int border, int radius)
        {
            if (m_pixel == null || m_pixel.GraphicsDevice != GraphicsDevice)
            {
                m_pixel = new Texture2D(GraphicsDevice, 1, 1);
                m_pixel.SetData(new[] { Color.White });
            }

            Rectangle outer = rectangle;
            outer.Inflate(border, border);
            int r = Math.Min(radius, Math.Min(outer.Width, outer.Height) / 2);

            spriteBatch.Draw(m_pixel, new Rectangle(outer.X, outer.Y + r, outer.Width, outer.Height - 2 * r), color);
            // Each corner row is inset by how far the quarter circle leaves the edge there.
            for (int row = 0; row < r; row++)
            {
                double dy = r - row - 0.5;
                int inset = (int)Math.Round(r - Math.Sqrt(r * r - dy * dy));
                spriteBatch.Draw(m_pixel, new Rectangle(outer.X + inset, outer.Y + row, outer.Width - 2 * inset, 1), color);
                spriteBatch.Draw(m_pixel, new Rectangle(outer.X + inset, outer.Bottom - 1 - row, outer.Width - 2 * inset, 1), color);
            }
        }
    }
}
