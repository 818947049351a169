/*
 * Renders a grid of tile types as textured squares and gives each crystal tile its own random
 * tint. The constructor scans the map once for crystal cells and stores a colour per cell, keyed
 * by the same Vector2(x, y) that DrawTile later looks up. Draw finds the block of tiles that the
 * camera and window cover, padded by two tiles, and passes each one to DrawTile. DrawTile layers a
 * floor, the tile's own texture and the start-position markers. LoadMapTextures has to run before
 * Draw, since all drawing uses the textures it loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using RidR;
using HSL_ColorModel;



namespace RobotsInSpace
{
    class TileMap
    {
        /// <summary>
        /// The tint for each crystal tile, keyed by its (column, row). It is filled once in the
        /// constructor and only read afterwards.
        /// </summary>
        public Dictionary<Vector2, Color> m_crystalColors;

        /// <summary>
        /// The visible tile range from the latest Draw call. The minimums are inclusive, the
        /// maximums exclusive, and all are clamped to the map.
        /// </summary>
        int yMin;
        int yMax;
        int xMin;
        int xMax;

        Vector2 m_mapSize;
        TileType[,] m_map;

        UI_Manager m_parent;

        IList<StartPositionSet> m_startPositions;

        Texture2D m_floor;
        Texture2D m_rift;
        Texture2D m_crystal;
        Texture2D m_wall;
        Texture2D m_myBeginPos;
        Texture2D m_theirBeginPos;

        public TileMap(UI_Manager parent, TileType[,] map, Vector2 mapSize, IList<StartPositionSet> startPositions)
        {
            // One HSL value is reused for every crystal, and each pass overwrites H, S and L, so
            // starting from red only sets its initial state.
            HSL_ColorModel.HSL color = HSL_Mod.RGB_to_HSL(Get_System_Drawing_Color(Microsoft.Xna.Framework.Color.Red));
            Random r = new Random();

            m_startPositions = startPositions;

            m_parent = parent;
            m_map = map;
            m_mapSize = mapSize;

            m_crystalColors = new Dictionary<Vector2, Color>();

            // Only the keys of this dictionary are used below; its White values are never read.
            Dictionary<Vector2, Color> crystals = new Dictionary<Vector2, Color>();

            for (int i = 0; i < m_mapSize.X; i++)
            {
                for (int j = 0; j < m_mapSize.Y; j++)
                {
                    if (m_map[i, j] == TileType.Crystal)
                        crystals.Add(new Vector2(i, j), Microsoft.Xna.Framework.Color.White);
                }
            }

            foreach (KeyValuePair<Vector2, Color> c in crystals)
            {
                // NextDouble in [0, 1) times 720 wraps to a hue in [0, 360); for example, 0.75
                // gives 540, which wraps to 180.
                color.H = ((float)r.NextDouble() * 2 * 360) % 360;
                color.S = ((float)r.NextDouble() * 2) + 0.2f;
                // Subtracting and then re-adding 0.5 leaves the lightness equal to the raw draw,
                // in [0, 1).
                color.L = (float)(r.NextDouble() - 0.5) + 0.5f;
                // HSL_Mod works with System.Drawing colours, so the result goes back through
                // Get_XNA_Color before it is stored.
                Color newC = Get_XNA_Color(HSL_Mod.HSL_to_RGB(color));
                m_crystalColors.Add(c.Key, newC);

            }



        }

        public void Draw(SpriteBatch spriteBatch)
        {
			int tilesLeft = (int)(m_parent.m_camera.m_CameraOffset.X / m_parent.m_camera.TileSize);
			int topTile = (int)(m_parent.m_camera.m_CameraOffset.Y / m_parent.m_camera.TileSize);

            // The viewport's screen origin in tiles: added to the tiles scrolled past, it gives the
            // first tile the viewport shows.
            int windowLeftTiles = (int)Math.Floor((float)m_parent.m_windowSize.X / (float)m_parent.m_camera.TileSize);
            int windowTopTiles = (int)Math.Floor((float)m_parent.m_windowSize.Y / (float)m_parent.m_camera.TileSize);

            // Draw only on-screen tiles, plus some extra so plenty to warrant the effort.
            int extra = 2;

			// Ranges of tiles to be drawn.

            yMin = Math.Max((windowTopTiles + topTile) - extra, 0);
            // The count starts from the clamped minimum: with extra = 2 and 20 visible rows
            // starting at row 10, rows 8 through 32 are covered (25 rows), unless the map ends
            // sooner.
            yMax = Math.Min((yMin + m_parent.m_camera.NumVerTiles) + extra * 2 + 1, (int)m_mapSize.Y);

            xMin = Math.Max((windowLeftTiles + tilesLeft) - extra, 0);
            xMax = Math.Min((xMin + m_parent.m_camera.NumHorzTiles) + extra * 2 + 1, (int)m_mapSize.X);

            // Draw only on-screen tiles.
			for (int i = xMin; i < xMax; ++i)
			{
				for (int j = yMin; j < yMax; ++j)
				{
                    DrawTile(spriteBatch, i, j, m_map[i, j]);
				}
			}
        }


        /// <summary>
        /// Draw calls are issued floor first, then the tile's texture, then every start marker.
        /// </summary>
        private void DrawTile(SpriteBatch spriteBatch, int x, int y, TileType type)
        {
            Texture2D texture = m_floor;
            int tileSize = m_parent.TileSize;

            switch (type)
            {
                case TileType.Wall:
                    DrawFloor(tileSize, x, y, spriteBatch);
                    texture = m_wall;  // Walls are huge, just draw a floor tile under them.
                    break;

                case TileType.Rift:
                    DrawFloor(tileSize, x, y, spriteBatch);
                    texture = m_rift;
                    break;

                case TileType.Crystal:
                    DrawFloor(tileSize, x, y, spriteBatch);
                    // This throws KeyNotFoundException for any cell that was not Crystal when the
                    // constructor ran, because colours exist only for those cells.
                    Color c = m_crystalColors[new Vector2(x, y)];
                    // texture still holds m_floor here, so this lays a second floor copy, tinted
                    // with the crystal colour at alpha 70, under the crystal sprite drawn after
                    // the switch.
                    spriteBatch.Draw(texture, new Rectangle(x*tileSize, y*tileSize, tileSize, tileSize), new Microsoft.Xna.Framework.Color((int)c.R, (int)c.G, (int)c.B, 70));
                    texture = m_crystal;
                    break;

                default:
                    texture = m_floor;
                    break;
            }
            spriteBatch.Draw(texture, new Rectangle(x * tileSize, y * tileSize, tileSize, tileSize), Microsoft.Xna.Framework.Color.White);

            // Draw position start if there
            foreach (StartPositionSet position in m_startPositions)
            {

                // Markers are placed at each set's own P1 to P3 coordinates, not at (x, y), so
                // every DrawTile call draws all of them again.
                spriteBatch.Draw(m_theirBeginPos, new Rectangle(position.P1.X * tileSize, position.P1.Y * tileSize, tileSize, tileSize), Microsoft.Xna.Framework.Color.White);
                spriteBatch.Draw(m_theirBeginPos, new Rectangle(position.P2.X * tileSize, position.P2.Y * tileSize, tileSize, tileSize), Microsoft.Xna.Framework.Color.White);
                spriteBatch.Draw(m_theirBeginPos, new Rectangle(position.P3.X * tileSize, position.P3.Y * tileSize, tileSize, tileSize), Microsoft.Xna.Framework.Color.White);
            }

            // Draw my start position
            spriteBatch.Draw(m_myBeginPos, new Rectangle(m_parent.Parent.m_myStartPosition.X * tileSize, m_parent.Parent.m_myStartPosition.Y * tileSize, tileSize, tileSize), Microsoft.Xna.Framework.Color.White);
        }

        private void DrawFloor(int tileSize, int x, int y, SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(m_floor, new Rectangle(x * tileSize, y * tileSize, tileSize, tileSize), Microsoft.Xna.Framework.Color.White);
        }


        /// <summary>
        /// Load tile map textures for drawing map
        /// </summary>
        public void LoadMapTextures()
        {
            // This must run before the first Draw, because every draw call in this class uses
            // these textures.
            m_floor = m_parent.Parent.Content.Load<Texture2D>(@"UI/TileType/T_type_floor");
            m_rift = m_parent.Parent.Content.Load<Texture2D>(@"UI/TileType/T_type_rift");
            m_wall = m_parent.Parent.Content.Load<Texture2D>(@"UI/TileType/T_type_wall");
            m_crystal = m_parent.Parent.Content.Load<Texture2D>(@"UI/TileType/T_type_crystal");
            m_myBeginPos = m_parent.Parent.Content.Load<Texture2D>(@"UI/TileType/T_type_myBegin");
            m_theirBeginPos = m_parent.Parent.Content.Load<Texture2D>(@"UI/TileType/T_type_theirBegin");
        }



        #region Helper Methods


        private System.Drawing.Color Get_System_Drawing_Color(Microsoft.Xna.Framework.Color color)
        {
            // Alpha is dropped, so FromArgb yields an opaque colour; the HSL conversion only uses
            // R, G and B.
            return System.Drawing.Color.FromArgb(color.R, color.G, color.B);
        }



        private Microsoft.Xna.Framework.Color Get_XNA_Color(System.Drawing.Color color)
        {
            return new Microsoft.Xna.Framework.Color(color.R, color.G, color.B);
        }
        #endregion
    }
}
