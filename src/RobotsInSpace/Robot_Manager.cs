using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RidR;
using System;

namespace RobotsInSpace
{
    /// <summary>
    /// Draws every robot in UI_Manager.VisibleRobots with a team-coloured texture chosen by state,
    /// a name sign beneath it and the local player's sight border.
    /// </summary>
    class Robot_Manager
    {
        private UI_Manager m_parent;

        /// <summary>
        /// Each team array holds three textures indexed by state: 0 idle, 1 firing, 2 stunned.
        /// LoadTextures must run before Draw or the entries are null.
        /// </summary>
        private Texture2D[] m_playerTex_Blue; // Texture for the normal robots

        private Texture2D[] m_playerTex_Green; // Texture for the normal robots

        private Texture2D[] m_playerTex_Purple; // Texture for the normal robots

        private Texture2D[] m_playerTex_Red; // Texture for the normal robots

        public Robot_Manager(UI_Manager parent)
        {
            m_parent = parent;
            m_playerTex_Blue = new Texture2D[3];
            m_playerTex_Green = new Texture2D[3];
            m_playerTex_Purple = new Texture2D[3];
            m_playerTex_Red = new Texture2D[3];
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (m_parent.VisibleRobots != null)
            {
                foreach (RobotInfo info in m_parent.VisibleRobots)
                {
                    // Stun is only known for the local user, so it applies to every robot on the
                    // local team. Any non-harvester on any team is drawn as firing.
                    int fireState = 0; // 0 = normal, 1 = firing, 2 = stun
                    if (info.Team == m_parent.Parent.m_myTeamNumber && m_parent.m_UserInformation.isStunned)
                        fireState = 2;
                    else if (info.TeamRole != TeamRole.Harvester)
                        fireState = 1;

                    // Team 0 and any team number outside 1 to 3 fall back to the blue textures.
                    Texture2D texture = m_playerTex_Blue[fireState]; // The texture to draw
                    switch (info.Team)
                    {
                        case 1: // Green team
                            texture = m_playerTex_Green[fireState];
                            break;
                        case 2: // Purple team
                            texture = m_playerTex_Purple[fireState];
                            break;
                        case 3: // Red team
                            texture = m_playerTex_Red[fireState];
                            break;
                    }

                    int tileSize = m_parent.TileSize;
                    // The rectangle's X,Y is the tile centre because the rotation origin below is
                    // the texture centre. With tileSize 32 and tile (2,3) the centre is (80,112).
                    Rectangle playerPos = new Rectangle( // The position to draw the texture at
                        info.Position.X * tileSize + tileSize / 2, info.Position.Y * tileSize + tileSize / 2, // X,Y
                        tileSize, tileSize // Width, Height
                    );

                    // Orientation is cast to int and multiplied by pi/2, so each step of the enum
                    // turns the sprite a quarter turn.
                    spriteBatch.Draw(texture, playerPos, null, Color.White,
                        (int)info.Orientation * (float)Math.PI / 2, new Vector2(tileSize / 2, tileSize / 2),
                        SpriteEffects.None, 0);

                    NameSign(spriteBatch, info);
                }

                // The faint local-player box is drawn once a frame, however many robots are shown.
                SightRadius(spriteBatch, m_parent.TileSize);
            }
        }

        private void NameSign(SpriteBatch spriteBatch, RobotInfo info)
        {
            Position pos = info.Position;
            int tileSize = m_parent.TileSize;

            string line1 = CreateTitle(info.TeamRole, info.Team); // Title of the player
            Vector2 line1Size = m_parent.Font_ComicSans_9.MeasureString(line1);

            // The sign is 10 pixels high whatever the font height, and 5 pixels wider than the
            // text on each side.
            int width = (int)line1Size.X + 10; // Width of rectangle
            int height = 10; // Height of rectangle

            // X is the tile centre and is shifted left by half the width below, which centres the
            // sign. Y sits 30 pixels below the centre.
            Rectangle signPos = new Rectangle( // The position to draw the sign at
                pos.X * tileSize + tileSize / 2, pos.Y * tileSize + tileSize / 2 + 30, // X,Y
                width, height // Width, Height
            );

            Rectangle signBorder = new Rectangle( // Position and size for the sign text border
                signPos.X - width / 2, signPos.Y, signPos.Width, signPos.Height// Width, Height
            );

            LineBatch.SpriteBatchEx.DrawBorder(spriteBatch, signBorder, new Color(0, 0, 0, 70), 1, 3);

            Vector2 line1Loc = new Vector2( // Position for the sign text
                signPos.X - line1Size.X / 2, signPos.Y - line1Size.Y / 2 + 5
            );

            spriteBatch.DrawString(m_parent.Font_ComicSans_9, line1, line1Loc, new Color(210, 210, 210));
        }

        /// <summary>
        /// Capturer and Guardian share one title. A role not listed gives an empty title, and a
        /// team outside 0 to 3 always returns the fixed unknown label.
        /// </summary>
        private string CreateTitle(TeamRole role,int teamNr)
        {
            string title = "";
            switch (role)
            {
                case TeamRole.Capturer: // Get the capturers title
                case TeamRole.Guardian:
                    title = "Guardian of";
                    break;
                case TeamRole.Harvester: // And now for the sassy harvesters
                    title = "Herald of";
                    break;
            }

            switch (teamNr) // Finish it off with a team color
            {
                case 0:
                    return title + " Blue";
                case 1:
                    return title + " Green";
                case 2:
                    return title + " Purple";
                case 3:
                    return title + " Red";
                default:
                    return "Herald of Unknown";
            }
        }

        private void SightRadius(SpriteBatch spriteBatch, int tileSize)
        {
            int sightRange = m_parent.Parent.m_sightRadius; // Get how far the player can see
            Position pos = m_parent.Parent.m_myPosition; // Get the players position
            // The box spans 2*sightRange+1 tiles, so the player's own tile is the centre. With
            // range 3 and the player at (5,5) it covers tiles 2 to 8.
            Rectangle drawBox = new Rectangle(
                (pos.X - sightRange) * tileSize, (pos.Y - sightRange) * tileSize, // X,Y
                (sightRange * 2 + 1) * tileSize, (sightRange * 2 + 1) * tileSize // Width, Height
            );

            // Draw a border around the area that the player can see
            LineBatch.SpriteBatchEx.DrawBorder(spriteBatch, drawBox, new Color(0, 0, 0, 10), 2, 5);
        }

        public void LoadTextures()
        {
            // Load the player idle/normal textures
            m_playerTex_Blue[0] = m_parent.Parent.Content.Load<Texture2D>("UI/Player/Blue/P_blue_idle");
            m_playerTex_Blue[1] = m_parent.Parent.Content.Load<Texture2D>("UI/Player/Blue/P_blue_firing");
            m_playerTex_Blue[2] = m_parent.Parent.Content.Load<Texture2D>("UI/Player/Blue/P_blue_stun");
            m_playerTex_Green[0] = m_parent.Parent.Content.Load<Texture2D>("UI/Player/green/P_green_idle");
            m_playerTex_Green[1] = m_parent.Parent.Content.Load<Texture2D>("UI/Player/green/P_green_firing");
            m_playerTex_Green[2] = m_parent.Parent.Content.Load<Texture2D>("UI/Player/green/P_green_stun");
            m_playerTex_Purple[0] = m_parent.Parent.Content.Load<Texture2D>("UI/Player/purple/P_purple_idle");
            m_playerTex_Purple[1] = m_parent.Parent.Content.Load<Texture2D>("UI/Player/purple/P_purple_firing");
            m_playerTex_Purple[2] = m_parent.Parent.Content.Load<Texture2D>("UI/Player/purple/P_purple_stun");
            m_playerTex_Red[0] = m_parent.Parent.Content.Load<Texture2D>("UI/Player/red/P_red_idle");
            m_playerTex_Red[1] = m_parent.Parent.Content.Load<Texture2D>("UI/Player/red/P_red_firing");
            m_playerTex_Red[2] = m_parent.Parent.Content.Load<Texture2D>("UI/Player/red/P_red_stun");
        }
    }
}
