/*
 * Holds a grid cell for the pathfinder: its one-way neighbour links, cost so far and back-link.
 * Search state resets lazily. Each accessor of OnClosedList or OnOpenList checks the node's Round
 * against Pathfinder.Round, and on a mismatch it clears the flags, the cost and the parent.
 * Incrementing Pathfinder.Round after a search therefore invalidates every node without visiting
 * any of them. Nodes order by CostSoFar alone, so the MinHeap extracts the cheapest first.
 */
using RidR;
using System;
using System.Collections.Generic;

namespace RobotsInSpace
{
    class Node : IComparable<Node>
    {
        #region Public Members

        /// <summary>
        /// The search round this node's state belongs to. Both it and Pathfinder.Round start at 0,
        /// so the first search uses the constructor's defaults.
        /// </summary>
        public int Round;

        /// <summary>
        /// Reading this field directly never triggers the reset, so a node's list flags must be
        /// touched first in a new round.
        /// </summary>
        public int CostSoFar; // Cost from the start point till this node

        public List<Node> Connections; // The nodes to where its connected

        public Position Position;

        public Node Parent; // The node where the connection came from

        private bool onClosedList;

        private bool onOpenList;

        #endregion

        #region Properties

        public bool OnClosedList
        {
            get
            {
                if (Pathfinder.Round != Round)
                {
                    onClosedList = false;
                    onOpenList = false;
                    CostSoFar = 0;
                    Parent = null;
                    Round = Pathfinder.Round;
                }

                return onClosedList;
            }
            set
            {
                if (Pathfinder.Round != Round)
                {
                    onClosedList = false;
                    onOpenList = false;
                    CostSoFar = 0;
                    Parent = null;
                    Round = Pathfinder.Round;
                }

                // The setter resets stale state first, so setting a flag on an old node leaves
                // only that flag.
                onClosedList = value;
            }
        }

        public bool OnOpenList
        {
            get
            {
                if (Pathfinder.Round != Round)
                {
                    onClosedList = false;
                    onOpenList = false;
                    CostSoFar = 0;
                    Parent = null;
                    Round = Pathfinder.Round;
                }

                return onOpenList;
            }
            set
            {
                if (Pathfinder.Round != Round)
                {
                    onClosedList = false;
                    onOpenList = false;
                    CostSoFar = 0;
                    Parent = null;
                    Round = Pathfinder.Round;
                }

                onOpenList = value;
            }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Creates a new node
        /// </summary>
        /// <param name="position">   The position of this node</param>
        public Node(Position position)
        {
            Position = position;
            Connections = new List<Node>();
        }
        #endregion

        #region Public Functions

        public void AddConnection(Node connection)
        {
            // Links are one-way and duplicates are not checked.
            Connections.Add(connection);
        }
        #endregion

        #region IComparable<Node> Members

        public int CompareTo(Node other)
        {
            // Equal costs compare as 0, which is also how MinHeap.HeapDecreaseKey(T) finds its
            // match.
            return CostSoFar.CompareTo(other.CostSoFar);
        }
        #endregion
    }
}
