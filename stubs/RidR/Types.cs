// Stand-in for the game's client library: the types the RobotsInSpace client uses, with the
// values of its text protocol.
namespace RidR
{
    public enum TileType { Floor, Wall, Crystal, Rift, Spawn }

    /// <summary>
    /// A quarter turn Right goes clockwise: Up, Right, Down, Left.
    /// </summary>
    public enum Orientation { Up = 0, Right = 1, Down = 2, Left = 3 }

    public enum Move { Wait, Forward, Backward, Left, Right }

    /// <summary>
    /// A team's roles travel as their numbers; Harvester, Guardian and Capturer name the same
    /// numbers as the robots' kinds.
    /// </summary>
    public enum TeamRole { Leader = 0, Guard1 = 1, Guard2 = 2, Harvester = 0, Guardian = 1, Capturer = 2 }

    /// <summary>
    /// X is the column from the left, Y the row from the top.
    /// </summary>
    public struct Position
    {
        public int X;
        public int Y;

        public Position(int x, int y)
        {
            X = x;
            Y = y;
        }

        public static int ManhattenDistance(Position a, Position b)
        {
            return System.Math.Abs(a.X - b.X) + System.Math.Abs(a.Y - b.Y);
        }

        public static bool operator ==(Position a, Position b) { return a.X == b.X && a.Y == b.Y; }

        public static bool operator !=(Position a, Position b) { return !(a == b); }

        public override bool Equals(object obj) { return obj is Position && this == (Position)obj; }

        public override int GetHashCode() { return X * 7919 + Y; }

        public override string ToString() { return string.Format("({0}, {1})", X, Y); }
    }

    /// <summary>
    /// One start set: P1 for Guard1, P2 for the Leader, P3 for Guard2.
    /// </summary>
    public class StartPositionSet
    {
        public int PositionID;
        public Position P1;
        public Position P2;
        public Position P3;
    }

    public class RobotInfo
    {
        public string BotCode;
        public int Team;
        public TeamRole TeamRole;
        public Position Position;
        public Orientation Orientation;
    }

    public class LaserRange
    {
        public int TeamId;
        public Position StartPoint;
        public Position EndPoint;
    }

    public class ScoreEvent
    {
        public int TeamId;
        public Position Position;
    }
}
