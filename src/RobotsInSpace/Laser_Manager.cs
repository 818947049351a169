/*
 * Draws each visible laser beam as a line of tile-sized sprites, picking one of four colour sets
 * by the laser's team id. The constructor only allocates the three-slot texture arrays, so
 * LoadTextures must run before Draw. Draw reads the lasers and tile size that the parent
 * UI_Manager holds, and the parent calls it inside its camera-transformed sprite batch, so
 * positions here are in unscaled map pixels.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using RidR;
using System;
using System.Linq;

namespace RobotsInSpace
{
    class Laser_Manager
    {
        private UI_Manager m_parent;

        /// <summary>
        /// Each colour array holds the start sprite in slot 0, the middle sprite in slot 1 and the
        /// end sprite in slot 2, and stays empty until LoadTextures fills it.
        /// </summary>
        Texture2D[] m_laserTex_Blue;
        Texture2D[] m_laserTex_Green;
        Texture2D[] m_laserTex_Purple;
        Texture2D[] m_laserTex_Red;

        public Laser_Manager(UI_Manager parent)
        {
            m_parent = parent;
            m_laserTex_Blue = new Texture2D[3];
            m_laserTex_Green = new Texture2D[3];
            m_laserTex_Purple = new Texture2D[3];
            m_laserTex_Red = new Texture2D[3];
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // The parent's laser list stays null until its first SetData call, so nothing is drawn
            // before then.
            if (m_parent.VisibleLasers != null)
                foreach (var laser in m_parent.VisibleLasers)
                {
                    // Team 0 and any id other than 1, 2 or 3 keep the blue set.
                    Texture2D[] laserTex = m_laserTex_Blue;
                    switch (laser.TeamId)
                    {
                        case 1:
                            laserTex = m_laserTex_Green;
                            break;
                        case 2:
                            laserTex = m_laserTex_Purple;
                            break;
                        case 3:
                            laserTex = m_laserTex_Red;
                            break;
                    }

                    int t_size = m_parent.TileSize;
                    // One angle, from start to end, is shared by the middle and cap sprites of
                    // this beam.
                    float rotation = getRotation(new Vector2(laser.StartPoint.X, laser.StartPoint.Y),new Vector2(laser.EndPoint.X, laser.EndPoint.Y));

                    // The loops visit every tile of the inclusive rectangle spanned by the two
                    // ends, so a beam from (2,5) to (6,5) visits x 2 to 6 on row 5.
                    int minX = Math.Min(laser.StartPoint.X, laser.EndPoint.X);
                    int maxX = Math.Max(laser.StartPoint.X, laser.EndPoint.X);

                    int minY = Math.Min(laser.StartPoint.Y, laser.EndPoint.Y);
                    int maxY = Math.Max(laser.StartPoint.Y, laser.EndPoint.Y);

                    for(int x = minX; x <= maxX; x++)
                    {
                        for (int y = minY; y <= maxY; y++)
                        {
                            // Both end tiles are skipped here because they get the start and end
                            // caps below.
                            if (laser.EndPoint == new Position(x, y) || laser.StartPoint == new Position(x, y))
                                continue;

                            // The rectangle's corner is moved half a tile into the tile because
                            // the rotation origin is at the sprite's centre, so the sprite turns
                            // about the tile centre. With t_size 50, tile (3,2) gives X 175 and Y
                            // 125.
                            var drawLocation = new Rectangle(x * t_size + t_size / 2, y * t_size + t_size / 2, t_size, t_size);
                            spriteBatch.Draw(laserTex[1], drawLocation, null, Color.White, rotation,
                                new Vector2(t_size/2, t_size/2), SpriteEffects.None, 0);
                                
                        }
                    }

                    var drawLocationBegin = new Rectangle(laser.StartPoint.X * t_size + t_size / 2, laser.StartPoint.Y * t_size + t_size / 2, t_size, t_size);
                    var drawLocationEnd = new Rectangle(laser.EndPoint.X * t_size + t_size / 2, laser.EndPoint.Y * t_size + t_size / 2, t_size, t_size);

                    spriteBatch.Draw(laserTex[0], drawLocationBegin, null, Color.White, rotation,
                        new Vector2(t_size / 2, t_size / 2), SpriteEffects.None, 0);
                    spriteBatch.Draw(laserTex[2], drawLocationEnd, null, Color.White, rotation,
                        new Vector2(t_size / 2, t_size / 2), SpriteEffects.None, 0);
                }
        }

        public void LoadTextures()
        {
            m_laserTex_Blue[0] = m_parent.Parent.Content.Load<Texture2D>("UI/Laser/Blue/L_blue_begin");
            m_laserTex_Blue[1] = m_parent.Parent.Content.Load<Texture2D>("UI/Laser/Blue/L_blue_mid");
            m_laserTex_Blue[2] = m_parent.Parent.Content.Load<Texture2D>("UI/Laser/Blue/L_blue_end");

            m_laserTex_Green[0] = m_parent.Parent.Content.Load<Texture2D>("UI/Laser/Green/L_green_begin");
            m_laserTex_Green[1] = m_parent.Parent.Content.Load<Texture2D>("UI/Laser/Green/L_green_mid");
            m_laserTex_Green[2] = m_parent.Parent.Content.Load<Texture2D>("UI/Laser/Green/L_green_end");

            m_laserTex_Red[0] = m_parent.Parent.Content.Load<Texture2D>("UI/Laser/Red/L_red_begin");
            m_laserTex_Red[1] = m_parent.Parent.Content.Load<Texture2D>("UI/Laser/Red/L_red_mid");
            m_laserTex_Red[2] = m_parent.Parent.Content.Load<Texture2D>("UI/Laser/Red/L_red_end");

            m_laserTex_Purple[0] = m_parent.Parent.Content.Load<Texture2D>("UI/Laser/Purple/L_purple_begin");
            m_laserTex_Purple[1] = m_parent.Parent.Content.Load<Texture2D>("UI/Laser/Purple/L_purple_mid");
            m_laserTex_Purple[2] = m_parent.Parent.Content.Load<Texture2D>("UI/Laser/Purple/L_purple_end");
        }

        /// <summary>
        /// The angle of the vector from end to start, minus a quarter turn. For a beam from (0,0)
        /// to (5,0), the direction is (-1,0), Atan2 gives π, and the result is π/2.
        /// </summary>
        private float getRotation(Vector2 begin, Vector2 end)
        {
            Vector2 direction = begin - end;
            direction.Normalize();
            return ((float)Math.Atan2(direction.Y, direction.X)) - ((float)Math.PI / 2);
        }
    }
}
