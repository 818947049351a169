/*
 * Runs one robot of a three-robot team (leader and two guards) as a client of a turn-based game
 * that speaks a line-based text protocol. InitializeProcedure does the handshake with the server
 * on m_streams[3]. The leader picks a shared start set and passes it to the guards over the
 * teammate streams (the leader writes to 1 and 2, the guards read 0). InitializeProcedure then
 * starts PerformAI and one listener thread for each other teammate. PerformAI loops: it sends this
 * turn's commands for the robot's role, reads one server message and updates the shared fields
 * those commands rely on. When a game or round ends, it runs InitializeProcedure again from its
 * own thread, which starts a fresh set of threads.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Diagnostics;

using RidR;
using RidR.Protocol;

namespace RobotsInSpace
{
    public partial class Game1
    {
        /// <summary>
        /// Main program.
        /// </summary>
        private void PerformAI()
        {
            // Per-game state is reset here because each game starts a new PerformAI thread. The
            // energy starts at 100, the full level Camp needs before it fires.
            m_myTimeout = 0;
            m_energy = 100;
            m_findNewPath = true;
            m_findNewTarget = true;
            m_crystalSpotChanged = false;
            m_crystalSpot = null;
            m_guard1Spot = null;
            // timeStamp marks the last energy update; each GameState adds the milliseconds since
            // then times m_chargeTime.
            timeStamp = DateTime.Now;
            m_takenSpots = new HashSet<Position>();
            m_lasers = new List<LaserRange>();
            m_crystalsCollected = new HashSet<Position>();
            // For each crystal position, the set of enemy team ids that scored there. The guards
            // rank crystals by the size of these sets. Every key is added up front because the
            // Dictionary indexer used on score events and in the guard ranking throws on a missing
            // key.
            m_crystalsTakenEnemy = new Dictionary<Position, HashSet<int>>();

            foreach (Position p in m_crystalPositions)
            {
                m_crystalsTakenEnemy.Add(p, new HashSet<int>());
            }


            // Each pass sends the role's commands and then blocks on exactly one server line. The
            // loop leaves only by return, on a lost connection, a win message or a new round.
            while (true)
            {
                Thread.Sleep(m_delay);

                // All commands sent this turn carry the current m_moveCode, which the last
                // GameState or Start message set.
                if (myRole == TeamRole.Leader)
                    DoLeaderTurn();
                else
                    DoGuardTurn();

                // "Kill" is TryReading's marker for a lost or closed connection.
                string reply = TryReading(m_streams[3], "Server");

                if (reply == "Kill")
                    return;
                else
                    Console.WriteLine("Received from server: {0}", reply);

                string[] arguments;
                bool hasMore;

                // The first word picks the message type; the remaining words come back in
                // arguments.
                var msgType = ClientProtocolHelper.GetMessageType(reply, out arguments, out hasMore);

                switch (msgType)
                {
                    case ServerMessageType.GameState:
                        // The server reader is passed in because a GameState spans further lines
                        // (robots, lasers, scores), which must be consumed before the next
                        // ReadLine here.
                        ClientProtocolHelper.ReadGameStateCommand(arguments,
                                                                  m_streams[3].Item2,
                                                                  out m_moveCode,
                                                                  out m_visibleRobots,
                                                                  out m_lasers,
                                                                  out m_scoreEvents,
                                                                  out m_myTimeout);

                        if (m_draw)
                            m_uiManager.SetData(m_visibleRobots, m_lasers, m_scoreEvents, m_myTimeout);

                        // Waits the server-given timeout in milliseconds before acting on the new
                        // state.
                        Thread.Sleep(m_myTimeout);

                        // Update energy level
                        m_energy += (float)DateTime.Now.Subtract(timeStamp).TotalMilliseconds * m_chargeTime;
                        // Example: 200 ms since the last update with m_chargeTime 1 adds 200.
                        // Nothing here caps the level, so Camp only compares it against 100.
                        timeStamp = DateTime.Now;

                        // This must follow the replacement of m_visibleRobots, since GetMyPos
                        // reads the new list.
                        GetMyPos();

                        // Own scores mark crystals as done for the leader's target search. Other
                        // teams' scores feed the guards' ranking; the indexer throws for a
                        // position that is not a known crystal.
                        foreach (var scoreEvent in m_scoreEvents)
                        {
                            if (scoreEvent.TeamId == m_myTeamNumber)
                                m_crystalsCollected.Add(scoreEvent.Position);
                            else
                            {
                                m_crystalsTakenEnemy[scoreEvent.Position].Add(scoreEvent.TeamId);
                            }
                        }

                        // Update taken spots
                        m_takenSpots.Clear();

                        // Every visible robot except this one becomes an obstacle for the next
                        // FindPath. Robots are matched by the code built in InitializeProcedure.
                        foreach (var info in m_visibleRobots)
                        {
                            if (info.BotCode != myRobotCode)
                                m_takenSpots.Add(info.Position);
                        }

                        // Marks m_moveCode as fresh. Every sender clears this flag again after
                        // using the code.
                        m_moveCodeValid = true;
                        break;

                    // After a win line the server sends three more lines, then three per team. For
                    // example, 2 teams give 3 + 6 = 9 lines. They are read with raw ReadLine, so a
                    // failure lands in the catch and ends this thread.
                    case ServerMessageType.RedWins:
                    case ServerMessageType.BlueWins:
                        Console.WriteLine("Game Ended!");
                        m_gameEnded = true;

                        try
                        {
                            reply = m_streams[3].Item2.ReadLine();
                            Console.WriteLine("Received from server: {0}", reply);
                            reply = m_streams[3].Item2.ReadLine();
                            Console.WriteLine("Received from server: {0}", reply);
                            reply = m_streams[3].Item2.ReadLine();
                            Console.WriteLine("Received from server: {0}", reply);

                            for (int i = 0; i < m_numTeams * 3; ++i)
                            {
                                reply = m_streams[3].Item2.ReadLine();
                                Console.WriteLine("Received from server: {0}", reply);
                            }
                        }
                        catch
                        {
                            Console.WriteLine("Connection to server is lost.");
                            return;
                        }

                        // Starts the next game's handshake on this thread. The handshake creates a
                        // new PerformAI thread, and this one then returns.
                        InitializeProcedure();
                        return;

                    // numTeams * 3 - 1 lines are skipped; with 2 teams that is 5.
                    case ServerMessageType.NextRound:
                        // Skip round-scoreboard and restart.
                        for (int i = 0; i < m_numTeams * 3 - 1; ++i)
                        {
                            TryReading(m_streams[3], "server");
                        }
                        // Setting m_gameEnded lets the listener loops stop after their next read.
                        // InitializeProcedure clears it before it starts new listeners.
                        m_gameEnded = true;
                        InitializeProcedure();
                        return;

                    case ServerMessageType.KeepAlive:   // Ignore
                        break;

                    case ServerMessageType.Help:        // Ignore
                        break;
                }
            }
        }

        /// <summary>
        /// Finds this robot by BotCode and copies its position and facing. Senders advance
        /// m_myPosition right after a step, so a server position that differs from the expected one
        /// (for example, a step that did not happen) sets m_findNewPath. If the robot is not in the
        /// list, the old values stay.
        /// </summary>
        private void GetMyPos()
        {
            foreach (RobotInfo info in m_visibleRobots)
            {
                if (info.BotCode == myRobotCode)
                {
                    if (m_myPosition.X != info.Position.X || m_myPosition.Y != info.Position.Y)
                    {
                        Console.WriteLine("Position changed: {0} to {1}", m_myPosition, info.Position);
                        m_findNewPath = true;
                    }

                    m_myPosition = info.Position;
                    m_myOrientation = info.Orientation;
                }
            }
        }


        // Leader is the one who collects crystals
        private void DoLeaderTurn()
        {
            // The target changes only when a reached target or an exhausted path sets
            // m_findNewTarget.
            if (m_findNewTarget)
                FindLeaderTarget();

            MoveToTarget();
        }

        /// <summary>
        /// Find the closest crystal location to the leader.
        /// </summary>
        private void FindLeaderTarget()
        {
            // Any new target also forces a new path on the next MoveToTarget.
            m_findNewPath = true;
            // Once every crystal counts as collected, the target becomes the leader's own start
            // position.
            if (m_crystalsCollected.Count >= m_crystalPositions.Count)
            {
                m_targetPos = m_myStartPosition;
                m_findNewTarget = false;
            }
            else
            {
                // Picks the uncollected crystal nearest by Manhattan distance. For example, from
                // (2,2), crystals at (5,2) (distance 3) and (2,9) (distance 7) give (5,2). The
                // strict < keeps the earlier crystal on a tie.
                Position closestSpot = new Position(100000, 100000); // near infinity
                int dist = int.MaxValue;
                foreach (Position p in m_crystalPositions)
                {
                    if (m_crystalsCollected.Contains(p))
                        continue;

                    if (RidR.Position.ManhattenDistance(p, m_myPosition) < dist)
                    {
                        dist = RidR.Position.ManhattenDistance(p, m_myPosition);
                        closestSpot = p;
                    }
                }

                m_targetPos = closestSpot;
                m_findNewTarget = false;
            }
        }

        /// <summary>
        /// Waits this turn and plans a new path on the next one.
        /// </summary>
        private void WaitAndPlanAgain()
        {
            // Sends Wait so the turn still carries a command. m_findNewPath makes the next turn
            // call FindPath again with that turn's m_takenSpots.
            m_findNewPath = true;
            TrySending(ClientProtocolHelper.FormatMoveCommand(Move.Wait, m_moveCode), m_streams[3]);
            m_moveCodeValid = false;
        }

        /// <summary>
        /// Whether a live beam covers the tile: a vertical beam in its own column, a horizontal
        /// one in its own row.
        /// </summary>
        private bool IsOnBeam(Position to)
        {
            // The bounds are tested in both orders, so a beam matches whichever end is its start.
            // For example, a beam from (3,6) to (3,1) covers (3,4) but not (4,4). A beam whose
            // start equals its end takes the vertical branch.
            foreach (var laser in m_lasers)
            {
                if (laser.StartPoint.X == laser.EndPoint.X)   //Vertical
                {
                    if (to.X == laser.StartPoint.X && ((to.Y <= laser.StartPoint.Y && to.Y >= laser.EndPoint.Y) || (to.Y >= laser.StartPoint.Y && to.Y <= laser.EndPoint.Y)))
                        return true;
                }
                else                                  // Horizontal
                {
                    if (to.Y == laser.StartPoint.Y && ((to.X <= laser.StartPoint.X && to.X >= laser.EndPoint.X) || (to.X >= laser.StartPoint.X && to.X <= laser.EndPoint.X)))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Move to the specified target via path planning.
        /// </summary>
        private void MoveToTarget()
        {
            string toSend;

            // m_path is a stack whose top is the next tile to enter; it is rebuilt only when the
            // flag asks for it.
            if (m_findNewPath)
            {
                Console.WriteLine("Finding new path");
                m_path = m_pathFinder.FindPath(m_myPosition, m_targetPos, m_takenSpots);
                m_findNewPath = false;
            }

            if (m_myPosition == m_targetPos) // target reached.
            {
                // With every crystal collected and the leader back at start, it returns without
                // sending any command this turn.
                m_findNewTarget = true;

                // stay at the start position once all
                // crystals are collected
                if (m_crystalsCollected.Count >= m_crystalPositions.Count && m_myPosition == m_myStartPosition)
                    return;

                // The recursive turn picks the next target (which also forces a new path) and acts
                // on it in this same turn.
                DoLeaderTurn();
            }
            else
            {
                // FindPath gives null while robots close every way to the target.
                if (m_path == null)
                {
                    WaitAndPlanAgain();
                    return;
                }

                // A fresh path can begin with the current tile, so it is dropped to leave the next
                // step on top. After a turn, the top is still the next tile and stays in place.
                if (m_path.Peek() == m_myPosition)
                    m_path.Pop();

                // An exhausted path counts as arriving, so the next target is picked in this same
                // turn.
                if (m_path.Count == 0)
                {
                    m_findNewTarget = true;
                    DoLeaderTurn(); // recompute
                    return;
                }

                Position to = m_path.Peek();

                // The robot waits rather than entering a beam. The path is kept, so the same tile
                // is tried next turn.
                if (IsOnBeam(to))
                {
                    toSend = ClientProtocolHelper.FormatMoveCommand(Move.Wait, m_moveCode);
                    TrySending(toSend, m_streams[3]);
                    m_moveCodeValid = false;
                    return;
                }

                // The move may be a turn, in which case the position does not change and the same
                // tile is tried next turn.
                Move move = GetMove(m_myPosition, m_myOrientation, to);

                toSend = ClientProtocolHelper.FormatMoveCommand(move, m_moveCode);

                TrySending(toSend, m_streams[3]);

                m_moveCodeValid = false;

                // A step is assumed to succeed. GetMyPos compares this against the server's next
                // GameState and replans on a mismatch.
                if (move == Move.Forward || move == Move.Backward)
                    m_myPosition = to;
            }
        }

        /// <summary>
        /// Gets the move towards the next tile: a step when facing along that line, else a turn.
        /// </summary>
        private Move GetMove(Position from, Orientation o, Position to)
        {
            // Returns Forward or Backward when the next tile lies ahead or behind, otherwise the
            // Left or Right turn that faces it. Up means smaller Y. For example, at (4,4) facing
            // Up with next tile (3,4), the result is Left; once facing Left, the result is
            // Forward.
            if (to.Y == from.Y)    // Go left/right
            {
                if (to.X < from.X)  // left
                {
                    switch (o)
                    {
                        case Orientation.Down:
                            return Move.Right;
                        case Orientation.Left:
                            return Move.Forward;
                        case Orientation.Right:
                            return Move.Backward;
                        case Orientation.Up:
                            return Move.Left;
                    }
                }

                if (to.X > from.X)
                {
                    switch (o)
                    {
                        case Orientation.Down:
                            return Move.Left;
                        case Orientation.Left:
                            return Move.Backward;
                        case Orientation.Right:
                            return Move.Forward;
                        case Orientation.Up:
                            return Move.Right;
                    }
                }
            }
            else   // Go Up/Down
            {
                if (to.Y < from.Y)  // up -> forward
                {
                    switch (o)
                    {
                        case Orientation.Down:
                            return Move.Backward;
                        case Orientation.Left:
                            return Move.Right;
                        case Orientation.Right:
                            return Move.Left;
                        case Orientation.Up:
                            return Move.Forward;
                    }
                }

                if (to.Y > from.Y)
                {
                    switch (o)
                    {
                        case Orientation.Down:
                            return Move.Forward;
                        case Orientation.Left:
                            return Move.Left;
                        case Orientation.Right:
                            return Move.Right;
                        case Orientation.Up:
                            return Move.Backward;
                    }
                }
            }

            // Reached only when the next tile equals the current one.
            return Move.Wait;
        }

        /// <summary>
        /// Guard AI.
        /// </summary>
        private void DoGuardTurn()
        {
            // Each step depends on the previous one: GoToSpot sets m_spotReached, Rotate acts only
            // once that is set, and Camp acts only after Rotate sets m_rotationCompleted. So more
            // than one of them can send a command in the same turn.
            FindNewCrystalSpot();
            GoToSpot();
            Rotate();
            Camp();
        }

        /// <summary>
        /// Camping on the spot until an enemy is sighted.
        /// </summary>
        private void Camp()
        {
            string toSend;

            if (!m_rotationCompleted)
                return;

            // Below full energy the guard only waits and charges; a shot drops the level again.
            if (m_energy < 100)
            {
                toSend = ClientProtocolHelper.FormatMoveCommand(Move.Wait, m_moveCode);
                TrySending(toSend, m_streams[3]);
                m_moveCodeValid = false;
                return;
            }

            // Shoots the first enemy that IsInRange accepts. Teammates are skipped by team number.
            foreach (RobotInfo robot in m_visibleRobots)
            {
                if (robot.Team == m_myTeamNumber)
                    continue;

                if (IsInRange(robot.Position))
                {
                    // The shot costs 10 per tile of distance. For example, an enemy 4 tiles away
                    // leaves 60 energy. The same distance is sent as the shot's length.
                    m_energy = 100 - (RidR.Position.ManhattenDistance(robot.Position, m_myPosition) * 10);
                    toSend = ClientProtocolHelper.FormatShootCommand(RidR.Position.ManhattenDistance(robot.Position, m_myPosition), m_moveCode);
                    TrySending(toSend, m_streams[3]);
                    m_moveCodeValid = false;
                    return;
                }
            }

            toSend = ClientProtocolHelper.FormatMoveCommand(Move.Wait, m_moveCode);
            TrySending(toSend, m_streams[3]);
            m_moveCodeValid = false;
        }

        /// <summary>
        /// True only for a tile on this robot's row or column, on the side it faces (its own tile
        /// included), within Manhattan distance 10. For example, facing Right at (2,5): (9,5) is
        /// true, (13,5) is false at distance 11, and (1,5) is false.
        /// </summary>
        private bool IsInRange(Position pos)
        {
            switch (m_myOrientation)
            {
                case Orientation.Down:
                    if (m_myPosition.Y <= pos.Y && m_myPosition.X == pos.X)
                        break;
                    return false;
                case Orientation.Left:
                    if (m_myPosition.X >= pos.X && m_myPosition.Y == pos.Y)
                        break;
                    return false;
                case Orientation.Right:
                    if (m_myPosition.X <= pos.X && m_myPosition.Y == pos.Y)
                        break;
                    return false;
                case Orientation.Up:
                    if (m_myPosition.Y >= pos.Y && m_myPosition.X == pos.X)
                        break;
                    return false;
            }

            if (RidR.Position.ManhattenDistance(pos, m_myPosition) <= 10)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Rotate robot until the crystal spot is within sight radius.
        /// </summary>
        private void Rotate()
        {
            // Done once the spot lies strictly ahead along the facing axis; otherwise it sends one
            // Right turn. For example, at (4,5) with spot (5,5), facing Up sends Right, and the
            // next turn (facing Right) completes. Orientation is refreshed only by GetMyPos, so
            // each turn sends at most one turn command.
            string toSend;

            if (!m_spotReached)
                return;


            switch (m_myOrientation)
            {
                case Orientation.Right:
                    if (m_myPosition.X >= m_crystalSpot.Value.X)
                        break;
                    m_rotationCompleted = true;
                    return;
                case Orientation.Left:
                    if (m_myPosition.X <= m_crystalSpot.Value.X)
                        break;
                    m_rotationCompleted = true;
                    return;
                case Orientation.Up:
                    if (m_myPosition.Y <= m_crystalSpot.Value.Y)
                        break;
                    m_rotationCompleted = true;
                    return;
                case Orientation.Down:
                    if (m_myPosition.Y >= m_crystalSpot.Value.Y)
                        break;
                    m_rotationCompleted = true;
                    return;
            }

            toSend = ClientProtocolHelper.FormatMoveCommand(Move.Right, m_moveCode);
            TrySending(toSend, m_streams[3]);
            m_moveCodeValid = false;
        }

        /// <summary>
        /// Use pathfinding to approach the spot where crystal should be freed.
        /// </summary>
        private void GoToSpot()
        {
            // Replans when the spot changed or the position moved unexpectedly. Replanning clears
            // m_spotReached and m_rotationCompleted, so the guard approaches and turns again from
            // scratch.
            string toSend;

            // Re-computing
            if (m_crystalSpotChanged || m_findNewPath)
            {
                m_path = m_pathFinder.FindPath(m_myPosition, m_crystalSpot.Value, m_takenSpots);
                m_crystalSpotChanged = false;
                m_spotReached = false;
                m_findNewPath = false;
                m_rotationCompleted = false;
            }

            if (!m_spotReached)
            {
                // Standing on the spot itself sets the changed flag, so the next turn replans and
                // resets; this turn just waits.
                if (m_myPosition == m_crystalSpot.Value)
                {
                    m_crystalSpotChanged = true;
                    toSend = ClientProtocolHelper.FormatMoveCommand(Move.Wait, m_moveCode);
                    TrySending(toSend, m_streams[3]);
                }
                else
                {
                    // As for the leader: no way past the robots yet.
                    if (m_path == null)
                    {
                        WaitAndPlanAgain();
                        return;
                    }

                    if (m_path.Peek() == m_myPosition)
                        m_path.Pop();

                    // The guard stops on the tile before the spot. Nothing is sent here; Rotate,
                    // called next in DoGuardTurn, starts turning in the same turn.
                    if (m_path.Peek() == m_crystalSpot.Value)
                    {
                        m_spotReached = true;
                        return;
                    }

                    // Stepping works as in MoveToTarget: wait at beams, turn or step via GetMove,
                    // and assume the step succeeds.
                    Position to = m_path.Peek();

                    if (IsOnBeam(to))
                    {
                        toSend = ClientProtocolHelper.FormatMoveCommand(Move.Wait, m_moveCode);
                        TrySending(toSend, m_streams[3]);
                        m_moveCodeValid = false;
                        return;
                    }

                    Move move = GetMove(m_myPosition, m_myOrientation, to);

                    toSend = ClientProtocolHelper.FormatMoveCommand(move, m_moveCode);

                    TrySending(toSend, m_streams[3]);

                    m_moveCodeValid = false;

                    if (move == Move.Forward || move == Move.Backward)
                        m_myPosition = to;
                }
            }
        }

        // crosshair algorithm to find the spot where guard should stand.
        private void FindNewCrystalSpot()
        {
            // Keeps the current spot while IsSpotOptimal holds. Otherwise it takes the first
            // crystal (not Guard1's) for which at least Count - 1 crystals, itself included, have
            // as many or more enemy scores. For example, with enemy counts A=2, B=0, C=1, A counts
            // only itself (1 < 2), while B counts 3, so B is chosen. Guard1 sends its choice to
            // Guard2 as "cspot x y", and Guard2 then skips that crystal.
            if (m_crystalSpot != null && IsSpotOptimal())
                return;

            foreach (Position p in m_crystalPositions)
            {
                if (m_guard1Spot.HasValue && p == m_guard1Spot.Value)
                    continue;

                int count = 0;

                foreach (var kvp in m_crystalsTakenEnemy)
                {
                    if (kvp.Value.Count >= m_crystalsTakenEnemy[p].Count)   // if other crystal has at least as many enemies
                        count++;
                }

                // If no crystal passes, m_crystalSpot keeps its previous value.
                if (count >= (m_crystalPositions.Count - 1))
                {
                    m_crystalSpot = p;
                    if (myRole == TeamRole.Guard1)
                        m_streams[2].Item1.WriteLine("cspot {0} {1}", p.X, p.Y);
                    break;
                }
            }

            // This is set whenever the spot is re-chosen, even to the same crystal, so GoToSpot
            // replans that turn.
            m_crystalSpotChanged = true;
        }

        /// <summary>
        /// Check if the current spot is optimal, i.e. at least half of the crystals
        /// have no fewer enemies than the current one.
        /// </summary>
        private bool IsSpotOptimal()
        {
            // Guard2 must give up a spot that Guard1 has announced.
            if (m_guard1Spot != null && m_guard1Spot.Value == m_crystalSpot.Value)
                return false;

            // The count includes this crystal's own entry, so it is at least 1. Count / 2 uses
            // integer division: with 5 crystals, 2 are needed.
            int curSpotNumEnemies = m_crystalsTakenEnemy[m_crystalSpot.Value].Count;
            int count = 0;

            foreach (var kvp in m_crystalsTakenEnemy)
            {
                if (curSpotNumEnemies <= kvp.Value.Count)
                    count++;
            }

            return (count >= (m_crystalPositions.Count / 2));  // keep the spot if at least half of the crystals have as many or more enemies
        }

        /// <summary>
        /// Reads the leader's lines until the game ends or the stream fails. Its thread runs only
        /// on the guards.
        /// </summary>
        private void LeaderListener()
        {
            while (!m_gameEnded)
            {
                if (TryReading(m_streams[0], "Leader") == "Kill")
                    return;
            }
        }

        /// <summary>
        /// Runs on the leader and on Guard2. The Kill check comes first, and TryReading never
        /// returns null, so the Split is always on a real line. Split() with no arguments splits on
        /// whitespace.
        /// </summary>
        private void Guard1Listener()
        {
            while (!m_gameEnded)
            {
                string msg = TryReading(m_streams[1], "Bodyguard1");
                if (msg == "Kill")
                    return;

                Console.WriteLine("From Bodyguard1: {0}", msg);
                var args = msg.Split();

                switch (args[0])
                {
                    case "cspot":
                        // Only Guard2 keeps Guard1's announced spot; the leader just logs it.
                        if (myRole == TeamRole.Guard2)
                            m_guard1Spot = new Position(int.Parse(args[1]), int.Parse(args[2]));
                        break;
                }
            }
        }

        /// <summary>
        /// Reads Guard2's lines until the game ends or the stream fails; this thread runs on the
        /// leader and Guard1.
        /// </summary>
        private void Guard2Listener()
        {
            while (!m_gameEnded)
            {
                if (TryReading(m_streams[2], "Bodyguard2") == "Kill")
                    return;
            }
        }

        // Initializa protocol procedure.
        private void InitializeProcedure()
        {
            // Play command
            string toSend = ClientProtocolHelper.FormatPlayCommand(TeamName, myRole);
            string reply;
            string[] arguments;
            bool hasMore;
            ServerMessageType msgType;

            // The play command is resent until the server answers Ok.
            do
            {
                TrySending(toSend, m_streams[3]);

                reply = TryReading(m_streams[3], "server");

                Console.WriteLine("Received from server: {0}", reply);

                msgType = ClientProtocolHelper.GetMessageType(reply, out arguments, out hasMore);
            } while (msgType != ServerMessageType.Ok);

            // Team command
            reply = TryReading(m_streams[3], "server");

            Console.WriteLine("Received from server: {0}", reply);

            msgType = ClientProtocolHelper.GetMessageType(reply, out arguments, out hasMore);

            Debug.Assert(msgType == ServerMessageType.Team && hasMore);

            int teamId;

            ClientProtocolHelper.ReadTeamCommand(arguments, out m_numTeams, out teamId);

            // The code is the team id followed by the role number, for example team 2 with role 1
            // gives "21". It is compared against BotCode in game states.
            myRobotCode = string.Format("{0}{1}", teamId, (int)myRole);

            m_myTeamNumber = teamId;

            // Info command
            reply = TryReading(m_streams[3], "server");

            Console.WriteLine("Received from server: {0}", reply);

            msgType = ClientProtocolHelper.GetMessageType(reply, out arguments, out hasMore);

            Debug.Assert(msgType == ServerMessageType.Info && hasMore);

            // These timings include m_chargeTime, which the energy update in PerformAI uses.
            ClientProtocolHelper.ReadInfoCommand(arguments, out m_roundTime, out m_sightRadius, out m_chargeTime, out m_shootTime, out m_stunTime);

            // Map Command
            reply = TryReading(m_streams[3], "server");

            Console.WriteLine("Received from server: {0}", reply);

            msgType = ClientProtocolHelper.GetMessageType(reply, out arguments, out hasMore);

            Debug.Assert(msgType == ServerMessageType.Map && hasMore);

            ClientProtocolHelper.ReadMapCommand(arguments, m_streams[3].Item2, out m_map);

            // Start Pos Command
            reply = TryReading(m_streams[3], "server");

            Console.WriteLine("Received from server: {0}", reply);

            msgType = ClientProtocolHelper.GetMessageType(reply, out arguments, out hasMore);

            Debug.Assert(msgType == ServerMessageType.Startpos && hasMore);

            IList<StartPositionSet> pos;

            ClientProtocolHelper.ReadStartPosCommand(arguments, m_streams[3].Item2, out pos);

            // The leader draws an unused start-set index and sends it to both guards before
            // registering its own P2 position. On Ok it sends ACK to end the guards' loop;
            // otherwise it draws again, and chosenIDs keeps it from redrawing a refused index.
            if (myRole == TeamRole.Leader)
            {
                Random r = new Random();
                HashSet<int> chosenIDs = new HashSet<int>();

                int setIndex;

                while (true)
                {
                    // Send the first streams to guards first, so that they can start up computing.
                    do
                    {
                        setIndex = r.Next(pos.Count);
                    }
                    while (chosenIDs.Contains(setIndex));
                    chosenIDs.Add(setIndex);

                    TrySending(setIndex.ToString(), m_streams[1]);
                    TrySending(setIndex.ToString(), m_streams[2]);

                    m_teamStartPos = pos[setIndex];
                    m_myStartPosition = m_teamStartPos.P2;
                    m_myPosition = m_myStartPosition;

                    // Write to server, get ok
                    string toSendToServer = ClientProtocolHelper.FormatStartPosCommand(pos[setIndex].PositionID, m_myStartPosition, Orientation.Up);
                    Console.WriteLine("Leader writing to server: {0}", toSendToServer);
                    TrySending(toSendToServer, m_streams[3]);

                    reply = TryReading(m_streams[3], "server");

                    Console.WriteLine("Received from server: {0}", reply);

                    msgType = ClientProtocolHelper.GetMessageType(reply, out arguments, out hasMore);

                    if (msgType == ServerMessageType.Ok)
                    {
                        TrySending("ACK", m_streams[1]);
                        TrySending("ACK", m_streams[2]);
                        break;
                    }
                }
            }
            else // Guards
            {
                // Each line from the leader is either a start-set index or ACK. Guard1 takes P1
                // and Guard2 takes P3, each registering with the server and reading its reply
                // until the ACK arrives.
                while (true)
                {
                    string message = TryReading(m_streams[0], "leader");

                    if (message == "ACK")
                        break;

                    int id = int.Parse(message);

                    m_teamStartPos = pos[id];

                    m_myStartPosition = (myRole == TeamRole.Guard1) ? m_teamStartPos.P1 : m_teamStartPos.P3;
                    m_myPosition = m_myStartPosition;

                    string toSendToServer = ClientProtocolHelper.FormatStartPosCommand(m_teamStartPos.PositionID, m_myStartPosition, Orientation.Up);

                    Console.WriteLine("Writing to server: {0}", toSendToServer);

                    TrySending(toSendToServer, m_streams[3]);

                    reply = TryReading(m_streams[3], "server");

                    Console.WriteLine("Received from server: {0}", reply);

                    msgType = ClientProtocolHelper.GetMessageType(reply, out arguments, out hasMore);
                }
            }


            // The Start line is read with raw ReadLine, so a lost connection here throws instead
            // of giving "Kill".
            reply = m_streams[3].Item2.ReadLine();

            Console.WriteLine("Received from server: {0}", reply);

            msgType = ClientProtocolHelper.GetMessageType(reply, out arguments, out hasMore);

            Debug.Assert(msgType == ServerMessageType.Start && hasMore);

            // The first commands in PerformAI use this move code.
            ClientProtocolHelper.ReadStartCommand(arguments, out m_moveCode);

            // Perform first AI computations

            m_moveCodeValid = true;

            // A new crystal list is made for each game and handed to the Pathfinder along with the
            // map and start. PerformAI builds its crystal keys from m_crystalPositions when it
            // starts.
            m_crystalPositions = new List<Position>();

            m_pathFinder = new Pathfinder(m_map, m_myStartPosition, m_crystalPositions);

            if (m_draw)
                m_uiManager = new UI_Manager(this, m_map, pos, m_numTeams);

            Console.WriteLine("Init completed!");

            // Start things after the map has arrived. The listeners run while the game has not
            // ended, so the flag is cleared before any of them starts.
            m_gameEnded = false;
            // The AI thread starts before any listener.
            m_AIJob = new Thread(PerformAI);
            m_AIJob.Start();

            // Each robot listens on the two teammate streams other than its own: the leader on 1
            // and 2, Guard1 on 0 and 2, Guard2 on 0 and 1.
            if (myRole != TeamRole.Leader)
            {
                m_leaderHandler = new Thread(LeaderListener);
                m_leaderHandler.Start();
            }

            if (myRole != TeamRole.Guard1)
            {
                m_guard1Handler = new Thread(Guard1Listener);
                m_guard1Handler.Start();
            }

            if (myRole != TeamRole.Guard2)
            {
                m_guard2Handler = new Thread(Guard2Listener);
                m_guard2Handler.Start();
            }

            Console.WriteLine("Done");

            // Without drawing, this thread waits for the AI thread and then exits. When a later
            // game starts from PerformAI, the old AI thread is the one that waits here.
            if (!m_draw)
            {
                m_AIJob.Join();
                Exit();
            }
        }

        /// <summary>
        /// This method serves the purpose of padding a try/catch so that the code doesn't look verbose in the main protocol flow.
        /// </summary>
        private bool TrySending(string command, Tuple<StreamWriter, StreamReader> t)
        {
            // Returns false on any write failure; the message is logged only after a successful
            // write.
            try
            {
                t.Item1.WriteLine(command);
                Console.WriteLine("Sending to server: {0}", command);
            }
            catch
            {
                Console.WriteLine("Connection to Server is lost.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the line, or "Kill" when the read fails or the stream has ended; in that case
        /// the reader is also closed. A real line reading "Kill" is handled the same way by
        /// callers.
        /// </summary>
        private string TryReading(Tuple<StreamWriter, StreamReader> t, string from)
        {
            try
            {
                string reply = t.Item2.ReadLine();
                // No line at all means the other side closed the connection.
                if (reply == null)
                    throw new IOException();
                Console.WriteLine("From " + from + ": {0}", reply);
                return reply;
            }
            catch
            {
                Console.WriteLine("Connection to " + from + " is lost.");
                t.Item2.Close();
                return "Kill";
            }
        }
    }
}
