using RidR;
using System;
using System.Collections.Generic;

namespace RobotsInSpace
{
    /// <summary>
    /// Grid pathfinder over prebuilt nodes. Node state resets lazily through the static Round
    /// counter, so one grid can be searched many times without clearing it.
    /// </summary>
    class Pathfinder
    {
        #region Public Members

        /// <summary>
        /// FindPath increments this on every exit. That makes every node's per-search state stale
        /// and forces a reset on its next access.
        /// </summary>
        public static int Round;

        #endregion

        #region Private Members

        Node[,] m_nodes;

        #endregion

        #region Constructor
        /// <summary>
        /// Constructos a new pathfinder.
        /// </summary>
        /// <param name="map">       The map</param>
        /// <param name="beginPos">  The begin position of the pathfinder <b>*NOTE: THIS POSITION SHOULD NEVER MOVE*</b></param>
        /// <param name="crystals">  An empty list of crystals. The constructor will fill this list with the resource crystals it finds. </param>
        public Pathfinder(TileType[,] map, Position beginPos, List<Position> crystals)
        {
            m_nodes = new Node[map.GetLength(0), map.GetLength(1)];
            for (int w = 0; w < map.GetLength(0); w++)
                for (int h = 0; h < map.GetLength(1); h++)
                    m_nodes[w, h] = new Node(new Position(w, h));

            for (int w = 0; w < map.GetLength(0); w++)
            {
                for (int h = 0; h < map.GetLength(1); h++)
                {
                    if (map[w, h] == TileType.Crystal) crystals.Add(new Position(w, h)); // Find crystals
                    if (map[w, h] == TileType.Wall) continue; // There are no connections from walls
                    // A spawn tile links only to beginPos, so a path leaves a spawn only through
                    // the begin tile. That is why beginPos must stay fixed.
                    if (map[w, h] == TileType.Spawn) // Initiate the enemy and friendly base
                    {
                        m_nodes[w, h].AddConnection(m_nodes[beginPos.X, beginPos.Y]);
                        continue;
                    }

                    // Links are one-way from this tile to each open neighbour. Walls get no links
                    // out, and no tile links into a wall.
                    if (w > 0 && map[w - 1, h] != TileType.Wall) m_nodes[w, h].AddConnection(m_nodes[w - 1, h]); // Left
                    if (h > 0 && map[w, h - 1] != TileType.Wall) m_nodes[w, h].AddConnection(m_nodes[w, h - 1]); // Up
                    if (w < map.GetLength(0) - 1 && map[w + 1, h] != TileType.Wall) m_nodes[w, h].AddConnection(m_nodes[w + 1, h]); // Right
                    if (h < map.GetLength(1) - 1 && map[w, h + 1] != TileType.Wall) m_nodes[w, h].AddConnection(m_nodes[w, h + 1]); // Down
                }
            }
        }
        #endregion

        #region Public Functions

        /// <summary>
        /// Finds a path from start position to end position.
        /// This pathfinder will consider walls and obstructions into account.
        /// </summary>
        /// <param name="StartPos">       Begin position</param>
        /// <param name="EndPos">         End position</param>
        /// <param name="takenPositions"> List of positions that are currently taken by robots</param>
        /// <returns>The path to the end position. If null there was no possible path to the endposition</returns>
        public Stack<Position> FindPath(Position StartPos, Position EndPos, HashSet<Position> takenPositions)
        {
            // Both positions must lie inside the map or the array index throws.
            Node beginNode = m_nodes[StartPos.X, StartPos.Y]; Node endNode = m_nodes[EndPos.X, EndPos.Y];
            MinHeap<Node> OpenList = new MinHeap<Node>();

            OpenList.HeapInsert(beginNode);
            beginNode.OnOpenList = true;

            while (OpenList.Count > 0)
            {
                // A node is on the open list once, its place lifted when its cost improves, so each
                // node extracted here is still open.
                Node top = OpenList.HeapExtract();
                top.OnClosedList = true;
                top.OnOpenList = false;

                if (EndPos != top.Position)
                {
                    foreach (Node node in top.Connections)
                    {
                        // Tiles taken by robots are blocked, except the goal itself, so a path can
                        // still end on an occupied tile.
                        if (takenPositions.Contains(node.Position) && node.Position != EndPos) continue;

                        // Connections are orthogonal only. This charges 1 for a step in line with
                        // the previous step (the grandparent shares a row or column) and 100 for a
                        // turn. The first step from the start has no parent, so it also costs 100.
                        int addedCost = 100; // Diagonal moves are more expensive
                        if (top.Parent != null && (top.Parent.Position.X == node.Position.X || top.Parent.Position.Y == node.Position.Y)) addedCost = 1; // When moving to the previous node horizontally or vertically; its always cheapest to move in a strait direction rather than diagonal

                        if (!node.OnOpenList && !node.OnClosedList)
                        {
                            node.OnOpenList = true;
                            node.CostSoFar = top.CostSoFar + addedCost;
                            node.Parent = top;
                            OpenList.HeapInsert(node); // Add node to the open list
                        }
                        else if (node.OnClosedList && top.CostSoFar + addedCost < node.CostSoFar) // If the cost of the node is better than the closed node
                        {
                            node.CostSoFar = top.CostSoFar + addedCost; // Update cost
                            node.Parent = top;
                        }
                        else if (node.OnOpenList && top.CostSoFar + addedCost < node.CostSoFar) // If the cost of the node is better than the open node
                        {
                            node.CostSoFar = top.CostSoFar + addedCost; // Update cost
                            node.Parent = top;
                            OpenList.HeapDecreaseKey(Array.IndexOf(OpenList.m_data, node, 0, OpenList.Count), node); // Lift the node to its new place in the open list
                        }
                    }
                }

                // The path is read back through Parent links from the goal, so the stack pops from
                // the start first and includes both ends.
                if (endNode.OnClosedList)
                {
                    Stack<Position> ret = new Stack<Position>();
                    Node temp = endNode;
                    while (temp != null)
                    {
                        ret.Push(temp.Position);
                        temp = temp.Parent;
                    }

                    Round++;
                    return ret;
                }
            }

            Round++;
            return null;
        }
        #endregion
    }
}
