/*
 * Turns the game state into a scrollable, zoomable map view inside a fixed window rectangle.
 * UI_Manager owns the map, robot, laser and info drawers and a Camera. SetData stores each tick's
 * visible robots, lasers and score events under a lock, and Draw reads them under the same lock,
 * drawing map, lasers and robots through the camera matrix, clipped to the window. Camera keeps a
 * pixel offset and a zoom factor no larger than 1, clamped so the map fills the window, and Update
 * polls the keyboard to pan and zoom it. The constructor must run first, then
 * LoadTexturesAndFonts, which creates the sprite batch, before any Draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using RidR;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RobotsInSpace
{
    class Camera
    {
        /// <summary>
        /// Per Update call while a key is held: PANSPEED pixels of pan per arrow key and SCALESIZE
        /// of zoom per modifier key.
        /// </summary>
        private const int PANSPEED = 5;
        private const float SCALESIZE = 0.02f;
        private int m_tileSize;
        private float m_scale;
        /// <summary>
        /// Offset in scaled pixels, subtracted by the view matrix. Code that writes this public
        /// field directly should call MakeCameraOffsetValid afterwards.
        /// </summary>
        public Vector2 m_CameraOffset;

        private Microsoft.Xna.Framework.Rectangle m_windowSize;
        private Matrix m_viewMatrix;
        /// <summary>
        /// Map size in unscaled pixels: tile count times tile size, as UI_Manager passes it.
        /// </summary>
        private Vector2 m_mapSize;
        private UI_Manager m_parent;

        public int NumHorzTiles
        {
            get
            {
                // Whole tiles that fit across the window at the current zoom: 1000 px / 50 gives
                // 20, and at scale 0.5 it gives 1000 / 25 = 40.
                return (int)Math.Floor((float)m_windowSize.Width / (float)this.TileSize);
            }
        }

        public int NumVerTiles
        {
            get
            {
                return (int)Math.Floor((float)m_windowSize.Height / (float)this.TileSize);
            }
        }

        public float Scalar { get { return m_scale; } }

        public Vector2 MapSize
        {
            get
            {
                return m_mapSize * m_scale;
            }
        }

        public int TileSize
        {
            // Truncated to an int, so scale 0.98 gives 49, not 49.0.
            get { return (int) (m_tileSize * m_scale); }
        }

        public Matrix ViewMatrix
        {
            get
            {
                // Rebuilt on each read so it reflects the current offset and scale. Because the
                // scale matrix is the left operand, it is applied first and the translation
                // second, which is why the offset is in scaled pixels.
                m_viewMatrix = Matrix.CreateTranslation(-m_CameraOffset.X, -m_CameraOffset.Y, 0);
                m_viewMatrix = Matrix.Multiply(Matrix.CreateScale(m_scale), m_viewMatrix);
                return m_viewMatrix;
            }
        }

        /// <summary>
        /// parent.Parent must already hold the robot's position, because Recentre reads it here.
        /// </summary>
        public Camera(Vector2 mapSize, Rectangle windowSize, int tileSize, UI_Manager parent)
        {
            m_parent = parent;
            m_tileSize = tileSize;
            m_scale = 1;
            m_mapSize = mapSize;
            m_windowSize = windowSize;
            Recentre();
            m_viewMatrix = Matrix.CreateTranslation(-m_CameraOffset.X, -m_CameraOffset.Y, 0);
        }

        /// <summary>
        /// Centres the own robot in the window, using the tile size at the view's own scale so it
        /// stays correct at any zoom. The window's screen origin is subtracted because the window
        /// does not start at screen 0,0.
        /// </summary>
        public void Recentre()
        {
            // With the robot at tile (10,4), scale 1 and the window at (140,200,1000,500), this
            // gives X = 500 - 500 - 140 = -140 and Y = 200 - 250 - 200 = -250, which the clamp
            // then raises to -200.
            m_CameraOffset = new Vector2(
                (m_parent.Parent.m_myPosition.X * m_tileSize * m_scale) - (m_windowSize.Width * 0.5f) - m_windowSize.X,
                (m_parent.Parent.m_myPosition.Y * m_tileSize * m_scale) - (m_windowSize.Height * 0.5f) - m_windowSize.Y);

            MakeCameraOffsetValid();
        }

        public Vector2 GetLeftVisibleCorner()
        {
            return new Vector2(Math.Abs(m_CameraOffset.X), Math.Abs(m_CameraOffset.Y));
        }

        /// <summary>
        /// The lower bound -window.X puts world 0 at the window's left edge, and the upper bound
        /// puts the map's far edge at its right edge. For a 2000 px wide map the X range is -140 to
        /// 860. The upper checks come last, so if the map is smaller than the window they win.
        /// </summary>
        public void MakeCameraOffsetValid()
        {
            if (m_CameraOffset.X < -m_windowSize.X)
                m_CameraOffset.X = -m_windowSize.X;

            if (m_CameraOffset.Y < -m_windowSize.Y)
                m_CameraOffset.Y = -m_windowSize.Y;

            if (m_CameraOffset.X > MapSize.X - m_windowSize.Width - m_windowSize.X)
                m_CameraOffset.X = MapSize.X - m_windowSize.Width - m_windowSize.X; 

            if (m_CameraOffset.Y > MapSize.Y - m_windowSize.Height - m_windowSize.Y)
                m_CameraOffset.Y = MapSize.Y - m_windowSize.Height - m_windowSize.Y; 
        }

        public void MoveX(int distance)
        {
            m_CameraOffset.X += distance;
            MakeCameraOffsetValid();
        }

        public void MoveY(int distance)
        {
            m_CameraOffset.Y += distance;
            MakeCameraOffsetValid();
        }

        /// <summary>
        /// The argument is a change to the scale, not a new value. Zooming past 1 snaps to 1.
        /// Otherwise the change applies only if the scaled map is still at least the window's size
        /// on both axes, and it is undone if more than 75 tiles would then fit either way. For a
        /// 40×20 tile map and a 1000×500 window, this stops zoom-out near 0.5. MoveX(0) and
        /// MoveY(0) re-clamp the offset to the new MapSize.
        /// </summary>
        public void Scale(float scale)
        {
            if (scale + m_scale > 1)
            {
                m_scale = 1;
                MoveX(0);
                MoveY(0);
            }
            else
            {
                if (!(((m_scale + scale) * m_mapSize).X < m_windowSize.Width))
                    if (!(((m_scale + scale) * m_mapSize).Y < m_windowSize.Height))
                    {
                            float lastScalar = m_scale;
                            m_scale += scale;

                            int maxVisibleTiles = 75;
                            if (NumHorzTiles > maxVisibleTiles || NumVerTiles > maxVisibleTiles)
                                m_scale = lastScalar;
                         

                        MoveX(0);
                        MoveY(0);
                    }
            }
        }

        /// <summary>
        /// Control zooms out and Shift zooms in. Both are checked, so holding both applies both
        /// steps in one call.
        /// </summary>
        public void Scaling()
        {
            var ks = Keyboard.GetState();
            if (ks.IsKeyDown(Keys.LeftControl) || ks.IsKeyDown(Keys.RightControl))
                Scale(-SCALESIZE);
            if (ks.IsKeyDown(Keys.LeftShift) || ks.IsKeyDown(Keys.RightShift))
                Scale(SCALESIZE);
        }

        /// <summary>
        /// Enter recentres first, and arrow keys held in the same call still move the view after
        /// that.
        /// </summary>
        public void Panning()
        {
            var ks = Keyboard.GetState();
            if (ks.IsKeyDown(Keys.Enter))
                Recentre();
            if (ks.IsKeyDown(Keys.Left))
                MoveX(-PANSPEED);
            if (ks.IsKeyDown(Keys.Right))
                MoveX(PANSPEED);
            if (ks.IsKeyDown(Keys.Up))
                MoveY(-PANSPEED);
            if (ks.IsKeyDown(Keys.Down))
                MoveY(PANSPEED);

        }
    }
    class UI_Manager
    {
        /// <summary>
        /// Unscaled tile size in pixels. The camera applies the zoom on top of it.
        /// </summary>
        public const int TILESIZE = 50;

        public TileMap m_map;
        public Camera m_camera;
        public Rectangle m_windowSize;
        public UI_Information m_UserInformation;

        private Game1 m_parent;
        private Robot_Manager m_robots;
        private Laser_Manager m_lasers;

        private SpriteBatch m_spriteBatch;
        /// <summary>
        /// Both lists are replaced wholesale by SetData and stay null until it is first called.
        /// </summary>
        private IList<RobotInfo> m_visibleRobots;
        private IList<LaserRange> m_visibleLasers;
        /// <summary>
        /// Indexed by team id. Each entry pairs (index in its list, team id) with the crystal's
        /// colour.
        /// </summary>
        private List<Tuple<Vector2,Color>>[] m_crystalsPerTeam;
        /// <summary>
        /// Guards the visible lists and crystal lists between SetData and Draw.
        /// </summary>
        private Object m_lock = new Object();

        public IList<RobotInfo> VisibleRobots
        {
            get
            {
                return m_visibleRobots;
            }
        }
        public IList<LaserRange> VisibleLasers
        {
            get
            {
                return m_visibleLasers;
            }
        }
        public List<Tuple<Vector2,Color>>[] CrystalScores
        {
            get
            {
                return m_crystalsPerTeam;
            }
        }

        /// <summary>
        /// Returns the unscaled size, because drawers work in map pixels and the camera matrix does
        /// the scaling.
        /// </summary>
        public int TileSize
        {
            get { return TILESIZE; }
        }

        public Game1 Parent
        {
            get
            {
                return m_parent;
            }
        }

        SpriteFont m_font_Kristen_16;
        SpriteFont m_font_ComicSans_12;
        SpriteFont m_font_ComicSans_9;

        public SpriteFont Font_ComicSans_12
        {
            get
            {
                return m_font_ComicSans_12;
            }
        }

        public SpriteFont Font_Kristen_16
        {
            get
            {
                return m_font_Kristen_16;
            }
        }

        public SpriteFont Font_ComicSans_9
        {
            get
            {
                return m_font_ComicSans_9;
            }
        }
        
        /// <summary>
        /// numTeams sizes the crystal lists, so any team id later passed to SetData must be below
        /// it. m_parent is set first because the Camera constructor reaches it through Recentre.
        /// </summary>
        public UI_Manager(Game1 parent, TileType[,] map, IList<StartPositionSet> startPositions, int numTeams)
        {
            m_parent = parent;

            m_crystalsPerTeam = new List<Tuple<Vector2,Color>>[numTeams];
            for(int i=0;i<numTeams;i++)
                m_crystalsPerTeam[i] = new List<Tuple<Vector2,Color>>();

            m_UserInformation = new UI_Information(this, numTeams);

            m_windowSize = new Rectangle(140,200, 1000, 500);

            // Map width and height in tiles. The camera gets them multiplied by TILESIZE, so a
            // 40×20 map becomes 2000×1000 px.
            Vector2 mapSize = new Vector2(map.GetLength(0), map.GetLength(1));

            m_map = new TileMap(this, map, mapSize, startPositions);
            m_camera = new Camera(mapSize * TILESIZE, m_windowSize, TILESIZE,this);
            m_robots = new Robot_Manager(this);
            m_lasers = new Laser_Manager(this);
        }

        /// <summary>
        /// Stores the given lists themselves, not copies. Score events accumulate across calls,
        /// while robots, lasers and stun time are overwritten.
        /// </summary>
        public void SetData(IList<RobotInfo> visibleRobots, IList<LaserRange> visibleLasers, IList<ScoreEvent> scores, int timeout)
        {
            lock (m_lock)
            {
                m_visibleRobots = visibleRobots;
                m_visibleLasers = visibleLasers;

                m_UserInformation.m_stunTime = timeout;
                if(scores != null)
                    foreach(var s in scores)
                    {
                        // X holds the entry's index within its team list and Y holds the team id.
                        // The colour is looked up by the crystal's map position, and a crystal
                        // already in the list, known by its colour, is not added again.
                        var newScoreEvent = new Tuple<Vector2, Color>(new Vector2(m_crystalsPerTeam[s.TeamId].Count,s.TeamId), m_map.m_crystalColors[new Vector2(s.Position.X,s.Position.Y)]);

                        // A crystal counts as a duplicate when its colour matches, whatever its
                        // position.
                        if (!m_crystalsPerTeam[s.TeamId].Exists(c => c.Item2 == newScoreEvent.Item2))
                            m_crystalsPerTeam[s.TeamId].Add(newScoreEvent);
                    }
            }
        }

        public void Update(GameTime gameTime)
        {
            // Panning runs before zooming, so zooming re-clamps an offset that has already been
            // moved.
            m_camera.Panning();
            m_camera.Scaling();
        }

        public void Draw(GameTime gameTime)
        {
            m_spriteBatch.Begin();
            // A thick black frame with a thin white one over it, drawn in screen space without the
            // camera.
            LineBatch.SpriteBatchEx.DrawBorder(m_spriteBatch, m_windowSize, Color.Black, 8, 5);
            LineBatch.SpriteBatchEx.DrawBorder(m_spriteBatch, m_windowSize, Color.White, 2, 1);
            m_spriteBatch.End();

            lock (m_lock)
            {
                // The scissor rasterizer clips map, lasers and robots to the window rectangle.
                // Deferred mode keeps call order, so robots paint over lasers, and lasers over the
                // map.
                m_spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, new RasterizerState() { ScissorTestEnable = true }, null, m_camera.ViewMatrix);
                m_spriteBatch.GraphicsDevice.ScissorRectangle = m_windowSize;

                // Draw map
                m_map.Draw(m_spriteBatch);

                // Draw lasers and robots
                m_lasers.Draw(m_spriteBatch);
                m_robots.Draw(m_spriteBatch);

                m_spriteBatch.End();
            }
            // Draw User Information
            m_UserInformation.Draw(gameTime, m_spriteBatch);
            m_spriteBatch.Begin();
            // Shown once play time runs out or the game reports that it has ended, on top of
            // everything drawn before.
            if (m_UserInformation.PlayTime <= 0 || m_parent.m_gameEnded)
                GameOverScreen(m_spriteBatch);
            m_spriteBatch.End();
        }

        private void GameOverScreen(SpriteBatch spriteBatch)
        {
            String text = "Game Over!";
            Vector2 textSize = Font_Kristen_16.MeasureString(text);
            // Semi-transparent full-screen dimming. The text is then centred across the screen
            // and placed vertically in the viewport's middle.
            LineBatch.SpriteBatchEx.DrawBorder(spriteBatch, new Rectangle(0, 0, (int)Parent.m_screenSize.X, (int)Parent.m_screenSize.Y), new Color(0,0,0,0.7f), 1, 1);
            // With the 500 px high window at Y 200, the text's top sits at 250 + 200 - 50 = 400.
            spriteBatch.DrawString(Font_Kristen_16, text, new Vector2(Parent.m_screenSize.X / 2 - textSize.X / 2, m_windowSize.Height/2+m_windowSize.Y - TILESIZE), new Color(170,170,170));

        }

        public void LoadTexturesAndFonts()
        {
            // The border helper's shared graphics device must be set before any Draw, which uses
            // DrawBorder.
            LineBatch.SpriteBatchEx.GraphicsDevice = Parent.GraphicsDevice;
            // The sprite batch exists only after this call, so Draw must not run earlier.
            m_spriteBatch = new SpriteBatch(m_parent.GraphicsDevice);

            m_font_Kristen_16 = Parent.Content.Load<SpriteFont>("UI/Fonts/Kristen_16");
            m_font_ComicSans_12 = Parent.Content.Load<SpriteFont>("UI/Fonts/ComicSans_12");
            m_font_ComicSans_9 = Parent.Content.Load<SpriteFont>("UI/Fonts/ComicSans_9");

            m_map.LoadMapTextures();
            m_robots.LoadTextures();
            m_lasers.LoadTextures();
            m_UserInformation.LoadTextures();

            // The constructor centred on the robot before textures existed. This recentres once
            // everything is loaded.
            m_camera.Recentre();
        }
    }
}
