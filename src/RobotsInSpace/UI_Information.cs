/*
 * Draws the in-game overlay: a round clock, laser statistics, per-team crystal ownership and a
 * stun notice, all inside the one SpriteBatch Begin/End pair that Draw opens. Draw also keeps
 * time. Each call subtracts the frame's elapsed milliseconds from the remaining round time and
 * adds them to m_dt, which StunNotice spends in chunks of just over half a second to count the
 * stun down. Laser values and energy are read from m_parent.Parent each frame, and team crystals
 * from m_parent.CrystalScores. LoadTextures must run before the first Draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using LineBatch;
using RobotsInSpace;

namespace RobotsInSpace
{
    class UI_Information
    {
        /// <summary>
        /// The remaining stun in milliseconds. It is public, and only StunNotice counts it down.
        /// </summary>
        public int m_stunTime;
        /// <summary>
        /// The remaining round time in milliseconds, clamped at zero by Draw.
        /// </summary>
        int m_roundTime;
        int m_numTeams;
        /// <summary>
        /// Milliseconds gathered since the last reset. It is reset once it exceeds 500, either by
        /// StunNotice after spending it or by Draw.
        /// </summary>
        int m_dt;

        public bool isStunned { get { return m_stunTime > 0; } }

        public int PlayTime { get { return m_roundTime; } }

        Texture2D[] m_teamDesignation;
        Texture2D m_crystalDesignation;
        Texture2D m_crystalBG;
        UI_Manager m_parent;

        public UI_Information(UI_Manager parent, int numTeams)
        {
            m_numTeams = numTeams;
            m_dt = 0;
            m_stunTime = 0;
            m_parent = parent;

            // The parent's round length is multiplied by 1000 because every count in this class is
            // in milliseconds.
            m_roundTime = m_parent.Parent.m_roundTime*1000;
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            int delta = gameTime.ElapsedGameTime.Milliseconds;
            m_roundTime = Math.Max(0, m_roundTime-gameTime.ElapsedGameTime.Milliseconds);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            StunNotice(spriteBatch);

            CrystalInfo(spriteBatch);
            RoundTime(spriteBatch);

            DrawGameInfo(spriteBatch);

            spriteBatch.End();

            // StunNotice has already run this frame, so while a stun is active it spends and
            // clears m_dt first; otherwise this reset applies. The frame's delta is added after
            // the reset, so it counts toward the next check.
            if (m_dt > 500)
                m_dt = 0;

            m_dt += delta;
        }

        private void DrawGameInfo(SpriteBatch spriteBatch)
        {
            Color c = new Color(170, 170, 170);
            // Positions are fixed pixels, and each label is drawn a few pixels above its bar
            // because DrawTextBar places the text at vec, not inside rec.
            Rectangle rec = new Rectangle(960, 20, 144, 8);

            DrawTextBar(rec, new Vector2(rec.X, rec.Y - 8), c, "Laser Information", spriteBatch);

            rec = new Rectangle(927, 40, 130, 18);
            Vector2 vec = new Vector2(rec.X, rec.Y - 5);
            DrawTextBar(rec, vec, c, "LoadTime/10 Pts", spriteBatch);

            rec = new Rectangle(1080, 40, 60, 18);
            vec = new Vector2(rec.X, rec.Y - 5);
            // Values above 1000 print as seconds and values up to 1000 as milliseconds, so exactly
            // 1000 shows as "1000 ms".
            String str = (m_parent.Parent.m_chargeTime > 1000) ? String.Format("{0} s", m_parent.Parent.m_chargeTime / 1000) : String.Format("{0} ms", m_parent.Parent.m_chargeTime);
            DrawTextBar(rec, vec, c, str, spriteBatch);

            rec = new Rectangle(927, 70, 130, 18);
            vec = new Vector2(rec.X, rec.Y - 5);
            DrawTextBar(rec, vec, c, "Active Time", spriteBatch);
            
            
            
            rec = new Rectangle(1080, 70, 60, 18);
            vec = new Vector2(rec.X, rec.Y - 5);
            str = (m_parent.Parent.m_shootTime > 1000) ? String.Format("{0} s", m_parent.Parent.m_shootTime / 1000) : String.Format("{0} ms", m_parent.Parent.m_shootTime);
            DrawTextBar(rec, vec, c, str, spriteBatch);


            rec = new Rectangle(927, 100, 130, 18);
            vec = new Vector2(rec.X, rec.Y - 5);
            DrawTextBar(rec, vec, c, "Stun Time", spriteBatch);

            rec = new Rectangle(1080, 100, 60, 18);
            vec = new Vector2(rec.X, rec.Y - 5);
            str = (m_parent.Parent.m_stunTime > 1000) ? String.Format("{0} s", m_parent.Parent.m_stunTime / 1000) : String.Format("{0} ms", m_parent.Parent.m_stunTime);
            DrawTextBar(rec, vec, c, str, spriteBatch);

            rec = new Rectangle(927, 130, 130, 18);
            vec = new Vector2(rec.X, rec.Y - 5);
            DrawTextBar(rec, vec, c, "Laser Points", spriteBatch);

            rec = new Rectangle(1080, 130, 60, 18);
            vec = new Vector2(rec.X, rec.Y - 5);
            str = string.Format("{0}/100", Math.Min(100, m_parent.Parent.m_energy));
            DrawTextBar(rec, vec, c, str, spriteBatch);
        }

        private void DrawTextBar(Rectangle rec, Vector2 vec, Color color, string str, SpriteBatch spriteBatch)
        {
            DrawUIElement(spriteBatch, rec);
            spriteBatch.DrawString(m_parent.Font_ComicSans_12, str, vec, color);

        }
        public void CrystalInfo(SpriteBatch spriteBatch)
        {
            // For Drawing Team Panels
            for (int team = 0; team < m_numTeams; team++)
            {
                // Each team gets a row 30 pixels below the previous one. m_numTeams must not
                // exceed 4, because m_teamDesignation holds four textures.
                Rectangle rec = new Rectangle(20, 40 + (team * 30), 25, 18);
                DrawUIElement(spriteBatch, rec);
                
                spriteBatch.Draw(m_teamDesignation[team], new Vector2(rec.X - 3, rec.Y - 5), null, Microsoft.Xna.Framework.Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
                // Draw Text Bar
                rec = new Rectangle(70, 40 + (team * 30), 320, 18);
                DrawUIElement(spriteBatch, rec);
            }


            // Drawing Crystal Ownership
            foreach (List<Tuple<Vector2, Color>> crystal_team in m_parent.CrystalScores)
            {
                // The spacing shrinks to fit 320 pixels but stays between 10 and 20: 16 crystals
                // give 20, and 40 crystals give 8, which is raised to 10. An empty list gives 21,
                // clamped to 20, but then nothing is drawn.
                int interval = Math.Min(20, Math.Max(((crystal_team.Count > 0) ? 320 / crystal_team.Count : 21), 10));
                // At most 31 icons are drawn. Above 30 crystals, the last drawn icon also carries
                // the total; for 45 crystals, "45" appears on the icon at index 30.
                int max_draw = Math.Min(31, crystal_team.Count);
                for (int i = 0; i < max_draw; i++)
                {
                    Tuple<Vector2, Color> each_crystal = crystal_team[i];

                    // The position comes from the tuple's Vector2, not from i: X is multiplied by
                    // the spacing, and Y picks the team row, 30 pixels apart to match the panels
                    // above.
                    spriteBatch.Draw(m_crystalBG, new Vector2(65 + each_crystal.Item1.X * (interval-0.2f), 33 + each_crystal.Item1.Y * 30), null, new Microsoft.Xna.Framework.Color((int)each_crystal.Item2.R, (int)each_crystal.Item2.G, (int)each_crystal.Item2.B, 200), 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);

                    spriteBatch.Draw(m_crystalDesignation, new Vector2(65 + each_crystal.Item1.X * (interval-0.2f), 33 + each_crystal.Item1.Y * 30), null, Microsoft.Xna.Framework.Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
                    if (i == max_draw-1 && crystal_team.Count > 30)
                        spriteBatch.DrawString(m_parent.Font_ComicSans_12, crystal_team.Count.ToString(), new Vector2(65 + each_crystal.Item1.X * interval, 36 + each_crystal.Item1.Y * 30), new Microsoft.Xna.Framework.Color(30, 30, 30));
                }
            }
        }

        private void DrawUIElement(SpriteBatch spriteBatch, Rectangle rec)
        {
            // The borders are stacked black, then light grey, then dark grey. Later calls draw
            // over earlier ones, so reordering them changes which shade shows.
            spriteBatch.DrawBorder(rec, Microsoft.Xna.Framework.Color.Black, 8, 5);
            spriteBatch.DrawBorder(rec, new Color(160, 160, 160), 6, 5);
            spriteBatch.DrawBorder(rec, new Color(90, 90, 90), 5, 5);
        }

        public void StunNotice(SpriteBatch spriteBatch)
        {
            if (m_stunTime > 0)
            {
                // The stun counts down in chunks: with 16 ms frames, m_dt reaches 512 after 32
                // frames, so 512 ms is subtracted at once and m_dt restarts at 0.
                if (m_dt > 500)
                {
                    m_stunTime = Math.Max(0, m_stunTime - m_dt);
                    m_dt = 0; 
                }
                    
            }

            // The notice shows only while round time remains, but the stun still counts down after
            // the round ends.
            if (PlayTime > 0)
            {
                if (isStunned)
                {
                    string str1 = "Stunned!";
                    string str2 = String.Format("Time remaining: {0} ms.", m_stunTime);
                    Vector2 vec1 = m_parent.Font_Kristen_16.MeasureString(str1);
                    Vector2 vec2 = m_parent.Font_Kristen_16.MeasureString(str2);
                    // This covers the window rectangle with black at 0.7 alpha before the text is
                    // drawn over it.
                    spriteBatch.DrawBorder(m_parent.m_windowSize, new Color(0, 0, 0, 0.7f), 1, 1);

                    // The text is centred on the screen width using its measured size, and placed
                    // 50 and 25 pixels above the window's vertical centre.
                    spriteBatch.DrawString(m_parent.Font_Kristen_16, str1, new Vector2(m_parent.Parent.m_screenSize.X / 2 - vec1.X / 2, (m_parent.m_windowSize.Height / 2) + m_parent.m_windowSize.Y - 50), new Color(170, 170, 170));
                    spriteBatch.DrawString(m_parent.Font_Kristen_16, str2, new Vector2(m_parent.Parent.m_screenSize.X / 2 - vec2.X / 2, (m_parent.m_windowSize.Height / 2) + m_parent.m_windowSize.Y - 25), new Color(170, 170, 170));
                }
            }
        }

        public void RoundTime(SpriteBatch spriteBatch)
        {
            Rectangle rec = new Rectangle(580, 20, 120, 18);
            DrawUIElement(spriteBatch, rec);
            // Formats milliseconds as hh:mm:ss; 125000 gives 0 hours, 125000 / 60000 = 2 minutes
            // and 125 % 60 = 5 seconds, printed as 00:02:05.
            String time = String.Format("{0}:{1}:{2}",
                Math.Max(m_roundTime / 3600000, 0).ToString().PadLeft(2, '0'),
                Math.Max(m_roundTime / 60000 % 60, 0).ToString().PadLeft(2, '0'),
                Math.Max(m_roundTime / 1000 % 60, 0).ToString().PadLeft(2, '0')
                );
            Vector2 vec = m_parent.Font_ComicSans_12.MeasureString(time);
            spriteBatch.DrawString(m_parent.Font_ComicSans_12, time, new Vector2((rec.X + rec.Width/2) - vec.X/2, rec.Y - 3), new Color(170, 170, 170));
        }

        public void LoadTextures()
        {
            // The index order is blue, green, purple, red, matching the team number that
            // CrystalInfo uses to pick each team's texture.
            m_teamDesignation = new Texture2D[4];

            m_teamDesignation[0] = m_parent.Parent.Content.Load<Texture2D>(@"UI/Global_Information/team_blue");
            m_teamDesignation[1] = m_parent.Parent.Content.Load<Texture2D>(@"UI/Global_Information/team_green");
            m_teamDesignation[2] = m_parent.Parent.Content.Load<Texture2D>(@"UI/Global_Information/team_purple");
            m_teamDesignation[3] = m_parent.Parent.Content.Load<Texture2D>(@"UI/Global_Information/team_red");

            m_crystalDesignation = m_parent.Parent.Content.Load<Texture2D>(@"UI/Global_Information/crystal");
            m_crystalBG = m_parent.Parent.Content.Load<Texture2D>(@"UI/Global_Information/crystal_BG");
        }
    }
}
