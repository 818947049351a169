/*
 * Builds the client's UI_Manager round a Game1 whose constructor never ran and a walled floor map,
 * then checks how the camera clamps its offset and zoom and how score events fill per-team rows of
 * crystal colours.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using RidR;
using Xunit;

namespace RobotsInSpace.Tests
{
    public class UiTests
    {
        /// <summary>
        /// The screen's parts as the client joins them, on a game that never connects: the map is
        /// walls round floor, with crystals at (2,2) and (3,2).
        /// </summary>
        private static UI_Manager Screen(int width, int height)
        {
            // GetUninitializedObject skips Game1's constructor, so none of its setup runs and only
            // the fields set here hold values.
            var game = (Game1)RuntimeHelpers.GetUninitializedObject(typeof(Game1));
            // The object was never built, so its finalizer is kept from running on it.
            System.GC.SuppressFinalize(game);
            game.m_myPosition = new Position(width / 2, height / 2);
            var map = new TileType[width, height];
            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                    map[x, y] = x == 0 || y == 0 || x == width - 1 || y == height - 1 ? TileType.Wall : TileType.Floor;
            map[2, 2] = map[3, 2] = TileType.Crystal;
            return new UI_Manager(game, map, new List<StartPositionSet>(), 2);
        }

        [Fact]
        public void TheCameraKeepsTheMapCoveringTheWindow()
        {
            var camera = Screen(24, 12).m_camera;

            camera.MoveX(-10000);
            camera.MoveY(-10000);
            Assert.Equal(new Vector2(-140, -200), camera.m_CameraOffset);

            camera.MoveX(10000);
            camera.MoveY(10000);
            // The offset cannot go below (−140, −200); at scale 1 a tile is 50 pixels, so the top
            // limit is 1200 − 1000 − 140 = 60 across and 600 − 500 − 200 = −100 down.
            Assert.Equal(new Vector2(24 * 50 - 1000 - 140, 12 * 50 - 500 - 200), camera.m_CameraOffset);

            // At 0.9 the map shrinks to 1080 × 540 and the offset is clamped again, to −60 and
            // −160.
            camera.Scale(-0.1f);
            Assert.Equal(new Vector2(24 * 50 * 0.9f - 1000 - 140, 12 * 50 * 0.9f - 500 - 200), camera.m_CameraOffset);
        }

        [Fact]
        public void ZoomStaysWithinItsLimits()
        {
            var camera = Screen(24, 12).m_camera;
            camera.Scale(0.5f);
            // Scale 1 is the top limit, so adding 0.5 leaves it there.
            Assert.Equal(1, camera.Scalar);
            // A hundred −0.02 steps would pass zero, but the scale stops near 1000 / 1200 ≈ 0.833.
            for (int i = 0; i < 100; i++)
                camera.Scale(-0.02f);
            // 1200 x 600 pixels of map must still fill the 1000 x 500 window.
            Assert.InRange(camera.Scalar, 0.83f, 0.85f);

            var large = Screen(400, 200).m_camera;
            for (int i = 0; i < 100; i++)
                large.Scale(-0.02f);
            // No more than 75 tiles across.
            Assert.InRange(large.NumHorzTiles, 70, 75);
        }

        [Fact]
        public void ScoreEventsFillEachTeamsCrystalRowWithTheCrystalsColour()
        {
            var screen = Screen(24, 12);
            var scores = new List<ScoreEvent> { new ScoreEvent { TeamId = 1, Position = new Position(3, 2) }, new ScoreEvent { TeamId = 1, Position = new Position(2, 2) } };

            screen.SetData(new List<RobotInfo>(), new List<LaserRange>(), scores, 0);
            screen.SetData(new List<RobotInfo>(), new List<LaserRange>(), null, 0);
            // The same events again add nothing.
            screen.SetData(new List<RobotInfo>(), new List<LaserRange>(), scores, 0);

            Assert.Empty(screen.CrystalScores[0]);
            Assert.Equal(2, screen.CrystalScores[1].Count);
            // The first event, for (3,2), lands at (0,1) and the next, for (2,2), at (1,1), each
            // with the colour of the crystal scored.
            Assert.Equal(new Vector2(0, 1), screen.CrystalScores[1][0].Item1);
            Assert.Equal(screen.m_map.m_crystalColors[new Vector2(3, 2)], screen.CrystalScores[1][0].Item2);
            Assert.Equal(new Vector2(1, 1), screen.CrystalScores[1][1].Item1);
            Assert.Equal(screen.m_map.m_crystalColors[new Vector2(2, 2)], screen.CrystalScores[1][1].Item2);
        }
    }
}
