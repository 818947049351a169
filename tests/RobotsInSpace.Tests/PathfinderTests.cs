/*
 * Exercises the pathfinder and its min-heap on small maps drawn as text. The heap must hand values
 * back in ascending order. Each search builds a Pathfinder on a map, then calls FindPath with a
 * start, a goal and the tiles held by robots. Searches must keep to four-way steps round walls and
 * held tiles, favour straight runs, record crystal tiles, give null for unreachable goals and send
 * spawn tiles on to the begin tile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RidR;
using Xunit;

namespace RobotsInSpace.Tests
{
    public class PathfinderTests
    {
        /// <summary>
        /// Rows of '.' floor, '#' wall, 'C' crystal and 'S' spawn, indexed [x, y].
        /// </summary>
        private static TileType[,] Map(params string[] rows)
        {
            // The first row's length sets the width, so every row should be that long.
            var map = new TileType[rows[0].Length, rows.Length];
            for (int y = 0; y < rows.Length; y++)
                for (int x = 0; x < rows[y].Length; x++)
                    map[x, y] = rows[y][x] == '#' ? TileType.Wall : rows[y][x] == 'C' ? TileType.Crystal : rows[y][x] == 'S' ? TileType.Spawn : TileType.Floor;
            return map;
        }

        private static List<Position> FindPath(TileType[,] map, Position from, Position to, params Position[] taken)
        {
            // The Pathfinder begins at from with an empty crystal list; a null path stays null
            // through ?., which the unreachable cases rely on.
            var path = new Pathfinder(map, from, new List<Position>()).FindPath(from, to, new HashSet<Position>(taken));
            return path?.ToList();
        }

        [Fact]
        public void MinHeapExtractsInOrderAndGrowsPast100()
        {
            var heap = new MinHeap<int>();
            var random = new Random(3);
            // 250 inserts, more than 100, make the heap grow while filling.
            var values = Enumerable.Range(0, 250).Select(i => random.Next(1000)).ToList();
            values.ForEach(heap.HeapInsert);

            var extracted = new List<int>();
            while (heap.Count > 0)
                extracted.Add(heap.HeapExtract());

            Assert.Equal(values.OrderBy(v => v), extracted);
            // Assert.Throws wants exactly Exception, so an empty heap must throw that base type
            // and not a subclass.
            Assert.Throws<Exception>(() => heap.HeapExtract());
        }

        [Fact]
        public void PrefersAStraightRunToTurnsAndFindsCrystals()
        {
            var crystals = new List<Position>();
            var map = Map(".....", ".....", "....C", ".....");
            var path = new Pathfinder(map, new Position(0, 0), crystals).FindPath(new Position(0, 0), new Position(4, 2), new HashSet<Position>()).ToList();

            Assert.Equal(new[] { new Position(4, 2) }, crystals);
            Assert.Equal(new Position(0, 0), path.First());
            Assert.Equal(new Position(4, 2), path.Last());
            // (0,0) to (4,2) is 4 + 2 = 6 steps, so a shortest path holds 7 tiles, and one turn
            // means two straight runs.
            Assert.Equal(7, path.Count);
            Assert.Equal(1, Turns(path));

            // Open tiles are reached again more cheaply here; the open list keeps its order and the path one turn.
            Assert.Equal(1, Turns(FindPath(Map(".....", ".....", ".....", ".....", "#...."), new Position(0, 0), new Position(4, 4))));
        }

        private static int Turns(List<Position> path)
        {
            // A turn counts where a tile and the one two steps back differ in both X and Y, as in
            // (0,0), (1,0), (1,1).
            int turns = 0;
            for (int i = 2; i < path.Count; i++)
                if (path[i].X != path[i - 2].X && path[i].Y != path[i - 2].Y)
                    turns++;
            return turns;
        }

        [Fact]
        public void GoesRoundWalls()
        {
            // The wall fills column 2 in the top two rows, so (2,2) is the only way across.
            var path = FindPath(Map("..#..", "..#..", "....."), new Position(0, 0), new Position(4, 0));

            Assert.Equal(new Position(4, 0), path.Last());
            Assert.Contains(new Position(2, 2), path);
            for (int i = 1; i < path.Count; i++)
                Assert.Equal(1, Position.ManhattenDistance(path[i - 1], path[i]));
        }

        [Fact]
        public void TilesTakenByRobotsBlockExceptTheGoal()
        {
            var corridor = Map("#####", ".....", "#####");

            // The corridor is one tile high, so a robot at (2,1) cuts it, while one standing on
            // the goal leaves all 5 tiles usable.
            Assert.Null(FindPath(corridor, new Position(0, 1), new Position(4, 1), new Position(2, 1)));
            Assert.Equal(5, FindPath(corridor, new Position(0, 1), new Position(4, 1), new Position(4, 1)).Count);
        }

        [Fact]
        public void UnreachableGoalsGiveNull()
        {
            Assert.Null(FindPath(Map("...", "###", "..."), new Position(0, 0), new Position(0, 2)));
            // The goal's corner is walled off from the open floor the search runs through.
            Assert.Null(FindPath(Map(".##..", "#.#..", ".....", ".#..."), new Position(0, 3), new Position(0, 0)));
        }

        [Fact]
        public void SpawnTilesLeadOnlyToTheBeginTile()
        {
            var map = Map("S..", "...");
            // The spawn at (0,0) is not next to the begin tile (2,1), yet the path's second tile
            // must be (2,1).
            var path = new Pathfinder(map, new Position(2, 1), new List<Position>()).FindPath(new Position(0, 0), new Position(1, 0), new HashSet<Position>()).ToList();

            Assert.Equal(new Position(2, 1), path[1]);
            Assert.Equal(new Position(1, 0), path.Last());
        }
    }
}
