/*
 * Runs one round of a grid chase. The constructor scatters wormholes and hunters using one seeded
 * generator. Start begins the clock, and each MovePlayer call moves the player, lets the hunters
 * step toward it, and sends anyone standing on a wormhole to another wormhole. Detect runs after
 * each phase and freezes State once the player passes the last column or shares a cell with a
 * hunter. All of the game's randomness comes from prng, so the same seed and the same moves replay
 * the same game. Start must run once before any move, and moves are refused after the chase ends.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Hammer.Software.Hunt
{
    public sealed class Game
    {
		/// <summary>
		/// Pieces stay Margin cells inside the border, and pieces of the same kind stay at squared
		/// distance SqMargin (9) or more, which means at least 3 cells apart.
		/// </summary>
		const int Margin = 3, SqMargin = Margin * Margin;

		readonly int ColumnCount, RowCount;
        Position[] wormholes;
        Position player;
        Position[] hunters;
        Random prng;
        DateTime start;
        Outcome outcome;

        public Position Player => player;
        public IReadOnlyList<Position> Wormholes => wormholes;
        public IReadOnlyList<Position> Hunters => hunters;
        public States State { get; private set; }
        /// <summary>
        /// Negative after the player jumps through a wormhole. While it is negative, the player's
        /// wormholes are inactive and the renderer dims them.
        /// </summary>
        public int CountDown { get; private set; }
        public Outcome Outcome => outcome;

        public Game(Setup setup)
        {
            State = States.Initializing;
            ColumnCount = setup.ColumnCount;
            RowCount = setup.RowCount;
            prng = new Random(setup.Seed);

            wormholes = new Position[setup.WormholeCount];
            // Rejection sampling draws inner cells until one is at least 3 cells from every
            // wormhole placed so far. Take(i) limits the check to the slots already filled.
            for (int i = 0; i < setup.WormholeCount; i++) for (;;)
                {
                    var p = new Position { Column = prng.Next(Margin, ColumnCount - Margin), Row = prng.Next(Margin, RowCount - Margin) };
                    if (wormholes.Take(i).All(x => p.SqDist(x) >= SqMargin))
                    {
                        wormholes[i] = p;
                        break;
                    }
                }

			// The player starts at the left edge, mid height (row 10 of 20). Hunters start at
			// column Margin or more, so none begins on the player.
			player = new Position { Column = 0, Row = RowCount / 2 };

			hunters = new Position[setup.HunterCount];
            for (int i = 0; i < setup.HunterCount; i++) for (;;)
                {
                    var h = new Position { Column = prng.Next(Margin, ColumnCount - Margin), Row = prng.Next(Margin, RowCount - Margin) };
                    // Hunters must also keep clear of every wormhole, so no hunter starts on a
                    // jump cell.
                    if (wormholes.All(x => h.SqDist(x) >= SqMargin) && hunters.Take(i).All(x => h.SqDist(x) >= SqMargin))
                    {
                        hunters[i] = h;
                        break;
                    }
                }
        }

        public void Start()
        {
            if (State != States.Initializing) throw new InvalidOperationException($"Game must be 'Initializing' - not '{State}' - to be able to start");
            // Distance starts at the full width, which is the number of steps still needed to
            // cross.
            outcome.Start = start = DateTime.Now;
            outcome.Distance = ColumnCount;
            State = States.InChase;
        }

        public void MovePlayer(Moves move)
        {
            if (State != States.InChase) throw new InvalidOperationException($"Game must be 'InChase' - not '{State}' - to accept a move.");

            // Row 0 is the top, so moving up decreases Row. Moves.None leaves the player in place
            // but still counts as a move and lets the hunters act.
            switch (move)
            {
                case Moves.UpLeft:
                    player.Column--;
                    player.Row -= 1;
                    break;
                case Moves.Up:
                    player.Row -= 1;
                    break;
                case Moves.UpRight:
                    player.Column++;
                    player.Row -= 1;
                    break;
                case Moves.Left:
                    player.Column--;
                    break;
                case Moves.Right:
                    player.Column++;
                    break;
                case Moves.DownLeft:
                    player.Column--;
                    player.Row += 1;
                    break;
                case Moves.Down:
                    player.Row += 1;
                    break;
                case Moves.DownRight:
                    player.Column++;
                    player.Row += 1;
                    break;
                default:
					break;
			}

			// Draws one value per move, so later wormhole destinations depend on how many moves
			// have been made.
			prng.Next();
            outcome.MoveCount++;

			if (player.Row < 0) player.Row = 0;
            if (player.Row >= RowCount) player.Row = RowCount - 1;
            // The right side is not clamped, because reaching column ColumnCount is the finish
            // that Detect checks.
            if (player.Column < 0) player.Column = 0;

            // CountDown++ is the left operand, so it runs on every move. After a jump it is -8, so
            // the next eight moves see -8 through -1 and skip wormholes. On the ninth move the
            // value before the increment is 0 and wormholes work again.
            if (CountDown++ >= 0 && ConsiderWormholes(ref player))
            {
                outcome.HoleCount++;
                CountDown = -8;
            }

            // A player move can end the game before the hunters act. After that the hunters step,
            // then hunters on wormholes are thrown elsewhere regardless of CountDown, with a check
            // after each phase.
            if (Detect()) return;
            Chase();

            if (Detect()) return;
            for (int i = 0; i < hunters.Length; i++) ConsiderWormholes(ref hunters[i]);

            Detect();
        }

        /// <summary>
        /// Never sets State back to InChase, so a finished game stays finished. Distance is 0 at
        /// the finish. Time is cut to whole seconds with hours allowed past 24, so 1 day 2:03:04.7
        /// becomes 26:03:04.
        /// </summary>
        bool Detect()
        {
            if (player.Column >= ColumnCount) State = States.Completed;
            else if (hunters.Any(h => h == player)) State = States.Caught;

            outcome.State = State;
            outcome.Distance = ColumnCount - player.Column;

			var time = DateTime.Now - start;
            outcome.Time = new TimeSpan((int)Math.Floor(time.TotalHours), time.Minutes, time.Seconds);

			// true means game over through completed or caught
			return State != States.InChase;
        }

		/// <summary>
		/// Jumps only when the cell is a wormhole and there are at least two wormholes, because the
		/// destination must differ. The retry loop ends because placement keeps wormholes in
		/// distinct cells. The ref parameter lets the change land in the caller's field or array
		/// slot.
		/// </summary>
		bool ConsiderWormholes(ref Position position)
		{
			foreach (var hole in wormholes) if (position == hole && wormholes.Length > 1)
			{
				Position whTarget;

				// don't stay in place
				do whTarget = wormholes[prng.Next(0, wormholes.Length)];
				while (whTarget == position);

				position.Column = whTarget.Column;
				position.Row = whTarget.Row;

				return true;
			}

			return false;
		}

		/// <summary>
		/// Each hunter steps one cell along the axis where it is farther from the player. On a tie
		/// it moves vertically. Example: a hunter at (10,5) and the player at (4,8) give dc=-6 and
		/// dr=3; since 36 &gt; 9, the hunter's column becomes 9.
		/// </summary>
		void Chase()
		{
			for (var h = 0; h < hunters.Length; h++)
            {
                // Position is a struct, so hunter is a copy and must be written back.
                var hunter = hunters[h];
                int dc = Player.Column - hunter.Column, squaredDc = dc * dc;
                int dr = Player.Row - hunter.Row, squaredDr = dr * dr;

                if (squaredDc > squaredDr)
                {
                    if (hunter.Column < player.Column) hunter.Column++;
                    else hunter.Column--;
                }
                else if (hunter.Row < player.Row) hunter.Row++;
                else if (hunter.Row > player.Row) hunter.Row--;

                // A step onto a cell already held by an earlier hunter in this pass is dropped,
                // and that hunter keeps its old cell.
                if (!hunters.Take(h).Any(x => x == hunter)) hunters[h] = hunter;
            }
        }
    }

	public enum Moves { DownLeft, Down, DownRight, Left, None, Right, UpLeft, Up, UpRight };
	public enum States { Initializing, InChase, Caught, Completed }
}
