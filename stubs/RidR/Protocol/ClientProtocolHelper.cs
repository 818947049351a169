// Stand-in for the game's client library: parses the server's lines and formats the client's
// commands of the game's text protocol.
using System;
using System.Collections.Generic;
using System.IO;

namespace RidR.Protocol
{
    public enum ServerMessageType { Ok, Error, Team, Info, Map, Startpos, Start, GameState, RedWins, BlueWins, NextRound, KeepAlive, Help }

    public static class ClientProtocolHelper
    {
        /// <summary>
        /// The first word names the message, matched ignoring case; the other words are its
        /// arguments. An unknown word, or no line at all, throws.
        /// </summary>
        public static ServerMessageType GetMessageType(string line, out string[] arguments, out bool hasMore)
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            arguments = new string[Math.Max(0, words.Length - 1)];
            Array.Copy(words, 1, arguments, 0, arguments.Length);
            hasMore = arguments.Length > 0;
            return (ServerMessageType)Enum.Parse(typeof(ServerMessageType), words[0], true);
        }

        public static void ReadTeamCommand(string[] arguments, out int numTeams, out int teamId)
        {
            numTeams = int.Parse(arguments[0]);
            teamId = int.Parse(arguments[1]);
        }

        public static void ReadInfoCommand(string[] arguments, out int roundTime, out int sightRadius, out int chargeTime, out int shootTime, out int stunTime)
        {
            roundTime = int.Parse(arguments[0]);
            sightRadius = int.Parse(arguments[1]);
            chargeTime = int.Parse(arguments[2]);
            shootTime = int.Parse(arguments[3]);
            stunTime = int.Parse(arguments[4]);
        }

        /// <summary>
        /// Reads height lines of width characters; the map is indexed [x, y].
        /// </summary>
        public static void ReadMapCommand(string[] arguments, StreamReader reader, out TileType[,] map)
        {
            int width = int.Parse(arguments[0]), height = int.Parse(arguments[1]);
            map = new TileType[width, height];
            for (int y = 0; y < height; y++)
            {
                string row = reader.ReadLine();
                for (int x = 0; x < width; x++)
                    map[x, y] = ToTileType(row[x]);
            }
        }

        private static TileType ToTileType(char c)
        {
            switch (c)
            {
                case '#': return TileType.Wall;
                case 'C': return TileType.Crystal;
                case 'R': return TileType.Rift;
                case 'S': return TileType.Spawn;
                case '.': return TileType.Floor;
                default: throw new FormatException("Unknown tile: " + c);
            }
        }

        public static void ReadStartPosCommand(string[] arguments, StreamReader reader, out IList<StartPositionSet> positions)
        {
            int count = int.Parse(arguments[0]);
            positions = new List<StartPositionSet>();
            for (int i = 0; i < count; i++)
            {
                int[] v = Numbers(reader.ReadLine());
                positions.Add(new StartPositionSet
                {
                    PositionID = v[0],
                    P1 = new Position(v[1], v[2]),
                    P2 = new Position(v[3], v[4]),
                    P3 = new Position(v[5], v[6])
                });
            }
        }

        public static void ReadStartCommand(string[] arguments, out int moveCode)
        {
            moveCode = int.Parse(arguments[0]);
        }

        /// <summary>
        /// Arguments: moveCode timeout robots lasers scores; then that many robot, laser and score
        /// lines follow on the reader.
        /// </summary>
        public static void ReadGameStateCommand(string[] arguments, StreamReader reader, out int moveCode, out IList<RobotInfo> robots, out IList<LaserRange> lasers, out IList<ScoreEvent> scores, out int timeout)
        {
            moveCode = int.Parse(arguments[0]);
            timeout = int.Parse(arguments[1]);
            robots = new List<RobotInfo>();
            lasers = new List<LaserRange>();
            scores = new List<ScoreEvent>();

            for (int i = int.Parse(arguments[2]); i > 0; i--)
            {
                string[] w = reader.ReadLine().Split(' ');
                robots.Add(new RobotInfo
                {
                    BotCode = w[0],
                    Team = int.Parse(w[1]),
                    TeamRole = (TeamRole)int.Parse(w[2]),
                    Position = new Position(int.Parse(w[3]), int.Parse(w[4])),
                    Orientation = (Orientation)Enum.Parse(typeof(Orientation), w[5], true)
                });
            }

            for (int i = int.Parse(arguments[3]); i > 0; i--)
            {
                int[] v = Numbers(reader.ReadLine());
                lasers.Add(new LaserRange { TeamId = v[0], StartPoint = new Position(v[1], v[2]), EndPoint = new Position(v[3], v[4]) });
            }

            for (int i = int.Parse(arguments[4]); i > 0; i--)
            {
                int[] v = Numbers(reader.ReadLine());
                scores.Add(new ScoreEvent { TeamId = v[0], Position = new Position(v[1], v[2]) });
            }
        }

        public static string FormatPlayCommand(string teamName, TeamRole role)
        {
            return string.Format("play {0} {1}", teamName, (int)role);
        }

        public static string FormatStartPosCommand(int positionId, Position position, Orientation orientation)
        {
            return string.Format("startpos {0} {1} {2} {3}", positionId, position.X, position.Y, orientation);
        }

        public static string FormatMoveCommand(Move move, int moveCode)
        {
            return string.Format("move {0} {1}", moveCode, move);
        }

        public static string FormatShootCommand(int distance, int moveCode)
        {
            return string.Format("shoot {0} {1}", moveCode, distance);
        }

        private static int[] Numbers(string line)
        {
            return Array.ConvertAll(line.Split(' '), int.Parse);
        }
    }
}
