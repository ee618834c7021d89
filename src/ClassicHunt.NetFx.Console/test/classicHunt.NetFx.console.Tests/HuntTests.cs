/*
 * Exercises the hunt game's setup and play through xUnit tests. SetupTests.Board turns a
 * space-separated argument line into a Setup plus an optional parsed Outcome, and GameTests builds
 * its games from those setups, so both test classes share one parsing path. The setup tests check
 * defaults, clamping, re-derivation of counts after a resize, equality, and a serialize-then-parse
 * round trip. The game tests call Start before any move, call MovePlayer until State leaves
 * InChase, and then inspect Player, Outcome, Wormholes and Hunters.
 */
using System;
using Xunit;

namespace Hammer.Software.Hunt.Tests
{
    public class SetupTests
    {
        internal static Setup Board(string line, out Outcome? outcome)
        {
            var setup = new Setup();
            // Splitting on single spaces means a null line passes a null array to Initialize,
            // which the bounds test shows gives the standard 75 by 20 board; the outcome is null
            // for plain argument lines.
            outcome = setup.Initialize(line?.Split(' '));
            return setup;
        }

        internal static Setup Board(string line) => Board(line, out _);

        /// <summary>
        /// A lone value is read as the seed on the standard board; two values set only the size,
        /// and the holes and hunters are then derived, e.g. 2 and 4 for 30 by 25.
        /// </summary>
        [Theory]
        [InlineData("7", 75, 20, 4, 8, 7)]
        [InlineData("30 25", 30, 25, 2, 4, null)]
        [InlineData("30 25 9", 30, 25, 2, 4, 9)]
        [InlineData("40 30 5 6", 40, 30, 5, 6, null)]
        [InlineData("40 30 5 6 9", 40, 30, 5, 6, 9)]
        public void StartSetupSetsTheNamedFields(string args, int columns, int rows, int holes, int hunters, int? seed)
        {
            var setup = Board(args, out var outcome);

            Assert.Null(outcome);
            Assert.Equal(new[] { columns, rows, holes, hunters }, new[] { setup.ColumnCount, setup.RowCount, setup.WormholeCount, setup.HunterCount });
            if (seed.HasValue) Assert.Equal(seed.Value, setup.Seed);
        }

        [Fact]
        public void StartSetupHoldsValuesWithinBounds()
        {
            var standard = Board(null);
            Assert.Equal(new[] { 75, 20, 4, 8 }, new[] { standard.ColumnCount, standard.RowCount, standard.WormholeCount, standard.HunterCount });

            // 20 by 2048 allows 65 to 655 holes or hunters
            var held = Board("10 5000 1 1000 3");
            // Each value is clamped: 10 columns rise to 20, 5000 rows fall to 2048, 1 hole rises
            // to 65, and 1000 hunters fall to 655.
            Assert.Equal(new[] { 20, 2048, 65, 655 }, new[] { held.ColumnCount, held.RowCount, held.WormholeCount, held.HunterCount });
        }

        [Fact]
        public void ChangingTheSizeRestandardizesHolesAndHuntersAndEqualsTellsTheSameBoard()
        {
            var setup = Board("75 20 9 20 1");
            var save = setup;
            Assert.True(save.Equals(setup));

            // Resizing drops the explicit 9 holes and 20 hunters: at 75 by 25 the derived counts
            // are 5 and 10, and at 70 by 25 they are 4 and 9.
            setup.RowCount += 5;
            Assert.Equal(new[] { 5, 10 }, new[] { setup.WormholeCount, setup.HunterCount });
            setup.ColumnCount -= 5;
            Assert.Equal(new[] { 4, 9 }, new[] { setup.WormholeCount, setup.HunterCount });
            Assert.False(save.Equals(setup));

            var reseeded = save;
            reseeded.Seed++;
            Assert.False(save.Equals(reseeded));
        }

        [Fact]
        public void SerializedPlayedGameReadsBackAsTheSameSetupAndOutcome()
        {
            // Zero holes and zero hunters are held at their lower bounds, so hunters do exist, and
            // with seed 2 moving right ends in a catch.
            var setup = Board("75 20 0 0 2");
            var game = new Game(setup);
            game.Start();
            while (game.State == States.InChase) game.MovePlayer(Moves.Right);
            var line = setup.Serialize(game.Outcome);

            var restored = Board(line, out var outcome);

            Assert.True(restored.Equals(setup));
            Assert.Equal(States.Caught, outcome.Value.State);
            // Serializing the parsed pair again must give the identical line, so Serialize and
            // Initialize have to stay inverses of each other.
            Assert.Equal(line, restored.Serialize(outcome.Value));
        }
    }

    public class GameTests
    {
        static Game Started(string line)
        {
            var game = new Game(SetupTests.Board(line));
            game.Start();
            return game;
        }

        /// <summary>
        /// The row sign picks a band of three and the column sign an offset within it, giving 0 to
        /// 8; a target below and to the left gives 0*3 + (-1) + 1 = 0, and the same square gives
        /// 1*3 + 0 + 1 = 4.
        /// </summary>
        static Moves Toward(Position from, Position to) => (Moves)((1 - Math.Sign(to.Row - from.Row)) * 3 + Math.Sign(to.Column - from.Column) + 1);

        [Fact]
        public void StartingTwiceOrMovingBeforeTheStartThrows()
        {
            var game = new Game(SetupTests.Board("75 20 0 0 1"));
            Assert.Throws<InvalidOperationException>(() => game.MovePlayer(Moves.Right));
            game.Start();
            Assert.Throws<InvalidOperationException>(() => game.Start());
        }

        [Fact]
        public void SameSeedLaysOutTheSameBoard()
        {
            var setup = SetupTests.Board("40 30 6 5 42");
            Game a = new Game(setup), b = new Game(setup);

            // Neither game is started, so the seed alone fixes the layout when the Game is
            // constructed.
            Assert.Equal(a.Wormholes, b.Wormholes);
            Assert.Equal(a.Hunters, b.Hunters);
        }

        [Fact]
        public void PlayerIsHeldInsideTheBoard()
        {
            var up = Started("75 20 0 0 4");
            var down = Started("75 20 0 0 4");
            for (int i = 0; i < 12; i++)
            {
                up.MovePlayer(Moves.UpLeft);
                down.MovePlayer(Moves.DownLeft);
            }

            // Moves past the top or bottom edge keep the row at 0 or at 19, the last of 20 rows,
            // and moves past the left edge keep the column at 0.
            Assert.Equal(new Position { Column = 0, Row = 0 }, up.Player);
            Assert.Equal(new Position { Column = 0, Row = 19 }, down.Player);
        }

        [Fact]
        public void ReachingTheRightEdgeCompletes()
        {
            var game = Started("20 100 0 0 1");
            while (game.State == States.InChase) game.MovePlayer(Moves.Right);

            Assert.Equal(States.Completed, game.State);
            Assert.Equal(States.Completed, game.Outcome.State);
            Assert.Equal(0, game.Outcome.Distance);
            // On this twenty-column board, twenty rightward moves reach completion with a distance
            // of zero left.
            Assert.Equal(20, game.Outcome.MoveCount);
        }

        [Fact]
        public void HunterReachingThePlayerCatches()
        {
            var game = Started("75 20 0 0 2");
            while (game.State == States.InChase) game.MovePlayer(Moves.Right);

            Assert.Equal(States.Caught, game.Outcome.State);
            Assert.Contains(game.Player, game.Hunters);
            // Distance is what remains to the right edge: the board width minus the column where
            // the catch happened.
            Assert.Equal(75 - game.Player.Column, game.Outcome.Distance);
        }

        [Fact]
        public void WormholeThrowsThePlayerOnceUntilTheCountDownEnds()
        {
            var game = Started("20 100 0 0 9");
            var hole = game.Wormholes[0];
            // Picks the wormhole with the least squared distance to the player, then steps toward
            // it until the first throw is counted.
            foreach (var w in game.Wormholes) if (w.SqDist(game.Player) < hole.SqDist(game.Player)) hole = w;
            while (game.Outcome.HoleCount == 0) game.MovePlayer(Toward(game.Player, hole));

            var landed = game.Player;
            Assert.NotEqual(hole, landed);
            Assert.Contains(landed, game.Wormholes);
            Assert.Equal(1, game.Outcome.HoleCount);

            // For eight stationary moves the player stays on the landing wormhole with no further
            // throw; the ninth move throws again, so the count-down spans those eight moves.
            for (int i = 0; i < 8; i++) game.MovePlayer(Moves.None);
            Assert.Equal(landed, game.Player);
            Assert.Equal(1, game.Outcome.HoleCount);

            game.MovePlayer(Moves.None);
            Assert.Equal(2, game.Outcome.HoleCount);
        }
    }
}
