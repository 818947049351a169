/*
 * Sets up one robot of a three-robot team, including its network links, before the game loop
 * starts. The constructor ranks the three ports to choose a role, then builds TCP links. The
 * leader accepts both guards. Guard1 connects to the leader and waits for Guard2. Guard2 connects
 * to the leader and to Guard1. Every link, plus the server link, goes into a fixed slot of
 * m_streams so a peer can be reached by index. Once all links exist, InitializeProcedure runs, and
 * the Update and Draw hooks pass work to the UI manager only when drawing is enabled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using RidR;
using RidR.Protocol;

namespace RobotsInSpace
{
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {

        // Communication
        public bool m_moveCodeValid;
        private int m_myPort;
        private int m_buddy1;
        private int m_buddy2;
        private string m_serverAddress;
        /// <summary>
        /// Slots by peer: 0 leader, 1 Guard1, 2 Guard2, 3 server. A robot's own slot stays null, so
        /// the leader never fills slot 0.
        /// </summary>
        private Tuple<StreamWriter, StreamReader>[] m_streams = new Tuple<StreamWriter, StreamReader>[4];
        public bool m_gameEnded = true;

        // Server Parameters
        public int m_roundTime;
        public int m_sightRadius;
        public float m_energy;
        public int m_chargeTime;
        public int m_shootTime;
        public int m_stunTime;
        private int m_moveCode;

        // Team Info
        public int m_myTeamNumber;
        public string TeamName;
        public string myRobotCode;
        public TeamRole myRole;

        // Positional Members
        private TileType[,] m_map;
        private Orientation m_myOrientation;
        public Position m_myStartPosition;
        public Position m_myPosition;
        public StartPositionSet m_teamStartPos;

        // Pathfinding Members
        private bool m_findNewPath;
        private Pathfinder m_pathFinder;
        private Stack<Position> m_path;

        // Leader Members
        private bool m_findNewTarget;
        private HashSet<Position> m_crystalsCollected;
        private Position m_targetPos;

        // Guard Members
        private Position? m_crystalSpot;
        private Position? m_guard1Spot;
        private bool m_crystalSpotChanged;
        private bool m_spotReached;
        private bool m_rotationCompleted;

        // Draw & Rendering
        private UI_Manager m_uiManager;
        private bool m_draw;
        private int m_delay;
        public Vector2 m_screenSize;

        // Graphics Setup
        private GraphicsDeviceManager graphics;

        // Sockets
        private TcpClient m_serverSocket;
        private TcpClient m_leaderSocket;
        private TcpListener m_leaderListener;

        // Threads
        private Thread m_AIJob;
        private Thread m_leaderHandler;
        private Thread m_guard1Handler;
        private Thread m_guard2Handler;

        // AI Operational Structures
        private HashSet<Position> m_takenSpots;
        private IList<RidR.RobotInfo> m_visibleRobots;
        private IList<RidR.LaserRange> m_lasers;
        private List<Position> m_crystalPositions;
        private IList<RidR.ScoreEvent> m_scoreEvents;
        private Dictionary<Position, HashSet<int>> m_crystalsTakenEnemy;
        private DateTime timeStamp;
        private int m_numTeams;
        private int m_myTimeout;

        /// <summary>
        /// Blocks until every teammate link and the server link are up. The guards must be started
        /// with the leader's port and each other's ports as buddy1 and buddy2.
        /// </summary>
        public Game1(int myPort, int buddy1, int buddy2, string serverAddress, string name, bool draw, int delay)
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            IsMouseVisible = true;

            m_screenSize = new Vector2(1280, 720);

            graphics.PreferredBackBufferWidth = (int)m_screenSize.X;
            graphics.PreferredBackBufferHeight = (int)m_screenSize.Y;

            m_delay = delay;
            m_draw = draw;
            TeamName = name;
            m_myPort = myPort;
            m_buddy1 = buddy1;
            m_buddy2 = buddy2;
            m_serverAddress = serverAddress;

            // Roles come from port order: lowest is Leader, middle is Guard1, highest is Guard2.
            // For ports 5000, 5001 and 5002, the robot on 5000 leads. The robot on 5001 is below
            // 5002 only, so secondPort is true and it becomes Guard1. The robot on 5002 is below
            // neither, so it becomes Guard2.
            bool leading = myPort < buddy1 && myPort < buddy2;
            bool secondPort = !leading && (myPort < buddy1 || myPort < buddy2);
            myRole = leading ? TeamRole.Leader :
                    (secondPort) ? TeamRole.Guard1 : TeamRole.Guard2;

            if (myRole == TeamRole.Leader)
            {
                Console.Title = "Leader";
                Window.Title = "Leader";
                // Listens on all interfaces, but the guards reach it on localhost at the lowest of
                // the three ports.
                m_leaderListener = new TcpListener(IPAddress.Any, myPort);
                m_leaderListener.Start();

                // Accept the two guards; each announces its role, which selects its stream slot.
                while (m_streams[1] == null || m_streams[2] == null)
                {
                    // Blocks until a guard connects. The loop keeps accepting until both guard
                    // slots are filled.
                    var client = m_leaderListener.AcceptTcpClient();

                    var stream = new Tuple<StreamWriter, StreamReader>(new StreamWriter(client.GetStream()),
                                                                       new StreamReader(client.GetStream()));
                    // AutoFlush sends each WriteLine at once; the peer reads line by line and
                    // would otherwise wait on buffered data.
                    stream.Item1.AutoFlush = true;

                    int role;
                    string announced;
                    try
                    {
                        // A guard's first line must be its role number. A read failure is handled
                        // like a bad announcement.
                        announced = stream.Item2.ReadLine();
                    }
                    catch (IOException)
                    {
                        announced = null;
                    }

                    // Accepts only 1 or 2, and only once each. A duplicate, unparsable or
                    // unreadable announcement closes that connection and the loop waits for
                    // another, so the first guard to claim a role keeps it.
                    if (int.TryParse(announced, out role) && (role == 1 || role == 2) && m_streams[role] == null)
                        m_streams[role] = stream;
                    else
                        client.Close();
                }
            }
            else
            {
                // Connecting to Leader
                Console.Title = "Guard";
                Window.Title = "Guard";
                // The leader owns the lowest port, so it is the smaller of this guard's two buddy
                // ports.
                m_leaderSocket = new TcpClient("localhost", Math.Min(buddy1, buddy2));
                m_streams[0] = new Tuple<StreamWriter, StreamReader>
                    (new StreamWriter(m_leaderSocket.GetStream()),
                    new StreamReader(m_leaderSocket.GetStream()));

                m_streams[0].Item1.AutoFlush = true;
                // The leader stores this stream under the slot given by this number, so the value
                // must match what the leader expects for this role.
                m_streams[0].Item1.WriteLine((int)myRole);

                if (myRole == TeamRole.Guard1)
                {
                    // Guard1 accepts exactly one connection, the one from Guard2, then stops
                    // listening on its port.
                    TcpListener guard2Listener = new TcpListener(IPAddress.Any, myPort);
                    guard2Listener.Start();
                    var client = guard2Listener.AcceptTcpClient();
                    guard2Listener.Stop();

                    m_streams[2] = new Tuple<StreamWriter, StreamReader>(new StreamWriter(client.GetStream()),
                                                                         new StreamReader(client.GetStream()));
                    m_streams[2].Item1.AutoFlush = true;
                }
                else
                {
                    // Connecting to Guard1
                    var client = new TcpClient("localhost", Math.Max(buddy1, buddy2));
                    m_streams[1] = new Tuple<StreamWriter, StreamReader>(new StreamWriter(client.GetStream()), new StreamReader(client.GetStream()));
                    m_streams[1].Item1.AutoFlush = true;
                }
            }

            // Connecting too server
            m_serverSocket = Connect();

            // Setting up server stream
            m_streams[3] = new Tuple<StreamWriter, StreamReader>(new StreamWriter(m_serverSocket.GetStream()), new StreamReader(m_serverSocket.GetStream()));
            // Slot 3 is the server for every role, filled after the teammate links are in place.
            m_streams[3].Item1.AutoFlush = true;

            // First send message to server
            InitializeProcedure();
        }

        // Connect to server
        protected TcpClient Connect()
        {
            // Retries once a second with no limit. Any exception is caught, including a malformed
            // address without a ':' or a non-numeric port, so a bad address loops forever rather
            // than failing.
            while (true)
            {
                try
                {
                    // m_serverAddress is expected as "host:port": the host comes before the colon
                    // and the port number after it.
                    return new TcpClient(m_serverAddress.Split(':')[0], int.Parse(m_serverAddress.Split(':')[1]));
                }
                catch
                {
                    Console.WriteLine("Server not found. Retrying...");
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // With drawing off, no textures or fonts load and the UI manager is never touched.
            if (m_draw)
                m_uiManager.LoadTexturesAndFonts();
        }

        /// <summary>
        /// Update method runs on every tick of gametime.
        /// </summary>
        /// <param name="gameTime">Provides snapshot of gametime.</param>
        protected override void Update(GameTime gameTime)
        {
            // Game logic does not run here; this only advances the UI when drawing is enabled.
            if (m_draw)
                m_uiManager.Update(gameTime);

            base.Update(gameTime);
        }

        /// <summary>
        /// Draw method redraws everything on the screen.
        /// </summary>
        /// <param name="gameTime">Provides snapshot of gametime.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Clears to a fixed grey every frame, so a window with drawing disabled still shows a
            // blank background.
            GraphicsDevice.Clear(new Color(108, 108, 108));

            if (m_draw)
                m_uiManager.Draw(gameTime);

            base.Draw(gameTime);
        }
    }
}
