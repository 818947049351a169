// Stand-in for the game server (a game's server is not rebuilt here): a plain console program
// that plays the game's rules against the RobotsInSpace clients.
// Args: [port=1234] [teams=2] [roundSeconds=120] [turnMs=200]; the map and start sets come from
// map.txt beside it (grid lines, then one line "x1 y1 x2 y2 x3 y3" per start set).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using RidR;

namespace RidRServer
{
    class Robot
    {
        public Team Team;
        public TeamRole Role;
        public StreamWriter Writer;
        public bool Placed;
        public Position Position;
        public Orientation Orientation;
        public int MoveCode;
        public DateTime StunnedUntil;
        public DateTime LastState;
        public List<ScoreEvent> Scores = new List<ScoreEvent>();
        public int Hits;

        public string Code { get { return string.Format("{0}{1}", Team.Id, (int)Role); } }
    }

    class Team
    {
        public int Id;
        public string Name;
        public int? StartSet;
        public Robot[] Robots = new Robot[3];
        public HashSet<Position> Crystals = new HashSet<Position>();
    }

    static class Program
    {
        const int SightRadius = 5, ChargeTime = 500, ShootTime = 1000, StunTime = 3000;

        static readonly object s_lock = new object();
        static string[] s_map;
        static List<StartPositionSet> s_startSets = new List<StartPositionSet>();
        static List<Team> s_teams = new List<Team>();
        static List<Tuple<LaserRange, DateTime>> s_lasers = new List<Tuple<LaserRange, DateTime>>();
        static int s_numTeams, s_roundSeconds, s_turnMs, s_nextCode = 1;
        static bool s_started, s_ended;

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 1234;
            s_numTeams = args.Length > 1 ? int.Parse(args[1]) : 2;
            s_roundSeconds = args.Length > 2 ? int.Parse(args[2]) : 120;
            s_turnMs = args.Length > 3 ? int.Parse(args[3]) : 200;

            var lines = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "map.txt")).Where(l => l.Length > 0).ToList();
            s_map = lines.TakeWhile(l => !char.IsDigit(l[0])).ToArray();
            foreach (var set in lines.Skip(s_map.Length))
            {
                int[] v = set.Split(' ').Select(int.Parse).ToArray();
                s_startSets.Add(new StartPositionSet { PositionID = s_startSets.Count, P1 = new Position(v[0], v[1]), P2 = new Position(v[2], v[3]), P3 = new Position(v[4], v[5]) });
            }

            var listener = TcpListener.Create(port);
            listener.Start();
            Console.WriteLine("Server listening on port {0} for {1} teams, {2} s rounds, {3} ms turns", port, s_numTeams, s_roundSeconds, s_turnMs);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient client)
        {
            var reader = new StreamReader(client.GetStream());
            var writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
            Robot robot = null;
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] w = line.Split(' ');
                    if (w[0] == "play")
                        robot = Play(writer, w[1], (TeamRole)int.Parse(w[2])) ?? robot;
                    else if (robot != null && w[0] == "startpos")
                        Place(robot, int.Parse(w[1]), new Position(int.Parse(w[2]), int.Parse(w[3])), (Orientation)Enum.Parse(typeof(Orientation), w[4]));
                    else if (robot != null && (w[0] == "move" || w[0] == "shoot"))
                        Act(robot, int.Parse(w[1]), w[0], w[2]);
                    else
                        Send(writer, "error unknown command");
                }
            }
            catch (IOException)
            {
            }
        }

        static void Send(StreamWriter writer, string text)
        {
            lock (s_lock)
                if (!s_ended)
                    writer.WriteLine(text);
        }

        static Robot Play(StreamWriter writer, string name, TeamRole role)
        {
            lock (s_lock)
            {
                if (s_ended)
                    return null;
                Team team = s_teams.FirstOrDefault(t => t.Name == name);
                if (team == null && s_teams.Count < s_numTeams)
                    s_teams.Add(team = new Team { Id = s_teams.Count, Name = name });
                if (team == null || team.Robots[(int)role] != null)
                {
                    writer.WriteLine(team == null ? "error too many teams" : "error role taken");
                    return null;
                }

                var robot = team.Robots[(int)role] = new Robot { Team = team, Role = role, Writer = writer };
                Console.WriteLine("Join: {0} as {1} of team {2} ({3})", robot.Code, role, team.Id, name);
                writer.WriteLine("ok");
                writer.WriteLine("team {0} {1}", s_numTeams, team.Id);
                writer.WriteLine("info {0} {1} {2} {3} {4}", s_roundSeconds, SightRadius, ChargeTime, ShootTime, StunTime);
                writer.WriteLine("map {0} {1}", s_map[0].Length, s_map.Length);
                foreach (var row in s_map)
                    writer.WriteLine(row);
                writer.WriteLine("startpos {0}", s_startSets.Count);
                foreach (var s in s_startSets)
                    writer.WriteLine("{0} {1} {2} {3} {4} {5} {6}", s.PositionID, s.P1.X, s.P1.Y, s.P2.X, s.P2.Y, s.P3.X, s.P3.Y);
                return robot;
            }
        }

        static void Place(Robot robot, int setId, Position position, Orientation orientation)
        {
            lock (s_lock)
            {
                if (s_teams.Any(t => t != robot.Team && t.StartSet == setId))
                {
                    robot.Writer.WriteLine("error taken");
                    return;
                }

                robot.Team.StartSet = setId;
                robot.Placed = true;
                robot.Position = position;
                robot.Orientation = orientation;
                Console.WriteLine("Placement: {0} at {1} facing {2}, start set {3}", robot.Code, position, orientation, setId);
                robot.Writer.WriteLine("ok");

                if (!s_started && s_teams.Count == s_numTeams && s_teams.All(t => t.Robots.All(r => r != null && r.Placed)))
                    Start();
            }
        }

        static void Start()
        {
            s_started = true;
            foreach (var robot in s_teams.SelectMany(t => t.Robots))
            {
                robot.MoveCode = s_nextCode++;
                robot.LastState = DateTime.Now;
                robot.Writer.WriteLine("start {0}", robot.MoveCode);
            }
            Console.WriteLine("Start: {0} teams, round of {1} s", s_numTeams, s_roundSeconds);
            new Thread(EndRound) { IsBackground = true }.Start();
        }

        static void Act(Robot robot, int moveCode, string command, string argument)
        {
            lock (s_lock)
            {
                if (s_ended || !s_started)
                    return;
                if (moveCode == robot.MoveCode && DateTime.Now >= robot.StunnedUntil)
                {
                    if (command == "shoot")
                        Shoot(robot, int.Parse(argument));
                    else
                        Move(robot, (Move)Enum.Parse(typeof(Move), argument));
                }
            }

            var wait = robot.LastState.AddMilliseconds(s_turnMs) - DateTime.Now;
            if (wait > TimeSpan.Zero)
                Thread.Sleep(wait);

            lock (s_lock)
                if (!s_ended)
                    SendState(robot);
        }

        static Position Step(Position p, Orientation o, int steps)
        {
            int[] dx = { 0, 1, 0, -1 }, dy = { -1, 0, 1, 0 };
            return new Position(p.X + dx[(int)o] * steps, p.Y + dy[(int)o] * steps);
        }

        static char Tile(Position p)
        {
            return p.Y < 0 || p.Y >= s_map.Length || p.X < 0 || p.X >= s_map[p.Y].Length ? '#' : s_map[p.Y][p.X];
        }

        static void Move(Robot robot, Move move)
        {
            if (move == RidR.Move.Left || move == RidR.Move.Right)
            {
                robot.Orientation = (Orientation)(((int)robot.Orientation + (move == RidR.Move.Right ? 1 : 3)) % 4);
                return;
            }
            if (move == RidR.Move.Wait)
                return;

            Position to = Step(robot.Position, robot.Orientation, move == RidR.Move.Forward ? 1 : -1);
            if (Tile(to) == '#' || s_teams.SelectMany(t => t.Robots).Any(r => r.Position == to))
                return;

            robot.Position = to;
            if (robot.Role == TeamRole.Leader && Tile(to) == 'C' && robot.Team.Crystals.Add(to))
            {
                Console.WriteLine("Crystal taken: team {0} ({1}) at {2}, {3} in all", robot.Team.Id, robot.Team.Name, to, robot.Team.Crystals.Count);
                foreach (var r in s_teams.SelectMany(t => t.Robots))
                    r.Scores.Add(new ScoreEvent { TeamId = robot.Team.Id, Position = to });
            }
        }

        static void Shoot(Robot robot, int distance)
        {
            int length = 0;
            while (length < distance && Tile(Step(robot.Position, robot.Orientation, length + 1)) != '#')
                length++;
            if (length == 0)
                return;

            var beam = new LaserRange { TeamId = robot.Team.Id, StartPoint = Step(robot.Position, robot.Orientation, 1), EndPoint = Step(robot.Position, robot.Orientation, length) };
            s_lasers.Add(Tuple.Create(beam, DateTime.Now.AddMilliseconds(ShootTime)));
            Console.WriteLine("Beam: {0} from {1} to {2}", robot.Code, beam.StartPoint, beam.EndPoint);

            foreach (var target in s_teams.Where(t => t != robot.Team).SelectMany(t => t.Robots))
            {
                int along = Position.ManhattenDistance(robot.Position, target.Position);
                if (along >= 1 && along <= length && Step(robot.Position, robot.Orientation, along) == target.Position)
                {
                    target.StunnedUntil = DateTime.Now.AddMilliseconds(StunTime);
                    robot.Hits++;
                    Console.WriteLine("Hit: {0} stuns {1} at {2}", robot.Code, target.Code, target.Position);
                }
            }
        }

        static void SendState(Robot robot)
        {
            DateTime now = DateTime.Now;
            s_lasers.RemoveAll(l => l.Item2 <= now);
            var seen = s_teams.SelectMany(t => t.Robots).Where(r => Math.Abs(r.Position.X - robot.Position.X) <= SightRadius && Math.Abs(r.Position.Y - robot.Position.Y) <= SightRadius).ToList();
            int timeout = Math.Max(0, (int)(robot.StunnedUntil - now).TotalMilliseconds);

            robot.MoveCode = s_nextCode++;
            robot.LastState = now;
            robot.Writer.WriteLine("gamestate {0} {1} {2} {3} {4}", robot.MoveCode, timeout, seen.Count, s_lasers.Count, robot.Scores.Count);
            foreach (var r in seen)
                robot.Writer.WriteLine("{0} {1} {2} {3} {4} {5}", r.Code, r.Team.Id, (int)r.Role, r.Position.X, r.Position.Y, r.Orientation);
            foreach (var l in s_lasers.Select(l => l.Item1))
                robot.Writer.WriteLine("{0} {1} {2} {3} {4}", l.TeamId, l.StartPoint.X, l.StartPoint.Y, l.EndPoint.X, l.EndPoint.Y);
            foreach (var s in robot.Scores)
                robot.Writer.WriteLine("{0} {1} {2}", s.TeamId, s.Position.X, s.Position.Y);
            robot.Scores.Clear();
        }

        static void EndRound()
        {
            Thread.Sleep(s_roundSeconds * 1000);
            lock (s_lock)
            {
                bool blueWins = s_teams.All(t => s_teams[0].Crystals.Count >= t.Crystals.Count);
                var lines = new List<string> { blueWins ? "bluewins" : "redwins", "Game over after " + s_roundSeconds + " s", "Winner: " + (blueWins ? "blue" : "red"), "Teams: " + s_teams.Count };
                foreach (var t in s_teams)
                {
                    lines.Add(string.Format("Team {0}: {1}", t.Id, t.Name));
                    lines.Add(string.Format("Crystals: {0}", t.Crystals.Count));
                    lines.Add(string.Format("Hits: {0}", t.Robots.Sum(r => r.Hits)));
                }

                foreach (var robot in s_teams.SelectMany(t => t.Robots))
                {
                    try
                    {
                        robot.Writer.WriteLine(string.Join("\n", lines));
                    }
                    catch (IOException)
                    {
                    }
                }
                s_ended = true;
                Console.WriteLine("Final score: {0}", string.Join(", ", s_teams.Select(t => string.Format("team {0} ({1}) {2} crystals, {3} hits", t.Id, t.Name, t.Crystals.Count, t.Robots.Sum(r => r.Hits)))));
            }
        }
    }
}
