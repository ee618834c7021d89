/*
 * Console front end. Main loads a setup, plus the last outcome if one was saved, from hunt.zup.txt
 * or from the command line. It then loops through the setup screen, one game, a result message and
 * a line appended to hunt.scores.txt. Play turns keys into moves and redraws after each one, and
 * every redraw rewrites hunt.zup.txt with the current setup and outcome, so the next launch
 * resumes from the latest state. Setup edits a Setup value through ref and returns whether to
 * play. Scores reads and ranks the score file, and trims it once it grows past 1024 games.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

namespace Hammer.Software.Hunt
{
    internal class Program
    {
        /// <summary>
        /// Builds the progress text. For example, 0:01:05, 12 moves, 1 jump and Distance 3 give
        /// "00:01:05, 12 moves and one jump thru a wormhole, and 3 steps to go".
        /// </summary>
        static string Progress(Outcome outcome) => string.Format("{0:c}, ", new TimeSpan((int)Math.Floor(outcome.Time.TotalHours), outcome.Time.Minutes, outcome.Time.Seconds))
            + (outcome.MoveCount == 1 ? "one move" : $"{outcome.MoveCount} moves")
            + (outcome.HoleCount == 0 ? "" : $" and {(outcome.HoleCount == 1 ? "one jump thru a wormhole" : $"{outcome.HoleCount} jumps thru wormholes")}")
            + (outcome.Distance > 0 ? $", and {outcome.Distance} {(outcome.Distance == 1 ? "step" : "steps")} to go" : "");

        static void Main(string[] args)
        {
            var setup = new Setup();
            // hunt.zup.txt holds the 11 tokens that Render writes, so Initialize also returns the
            // last outcome. Command-line input with fewer tokens gives no outcome.
            var outcome = setup.Initialize(File.Exists("hunt.zup.txt") ? File.ReadAllText("hunt.zup.txt").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries) : args);

			// Loops until the setup screen returns false, which happens on Q or Esc.
			while (Setup(ref setup, outcome))
            {
                var game = new Game(setup);
                Play(ref game, ref setup);
                outcome = game.Outcome;
				Console.WriteLine();

				// A state that is still InChase here means Play returned on Escape.
				if (outcome.Value.State == States.Completed) Console.WriteLine("Congratulations, you made it across! :-) ");
                else if (outcome.Value.State == States.Caught) Console.WriteLine("Baah, caught! :-( \a");
                else Console.WriteLine("You bailed out! :-/ \a");

				Console.WriteLine();
                Console.Write("Please hit [Enter] to continue...");
                // The line is appended before waiting for Enter, so the result is stored even if
                // the program is closed at the prompt.
                File.AppendAllLines("hunt.scores.txt", new[] { setup.Serialize(game.Outcome) });
                Console.ReadLine();
            }
        }

        static void Play(ref Game game, ref Setup setup)
        {
			game.Start();
            Render(ref game, ref setup);

            while (game.State == States.InChase)
            {
                char move = Console.ReadKey(true).KeyChar;

                // Letters map by index to '1'..'9' in keypad layout. For example, 'a' at index 3
                // becomes '4' (Left) and 's' becomes '5' (None).
                char[] letters = { 'z', 'x', 'c', 'a', 's', 'd', 'q', 'w', 'e' };
                if (letters.Contains(move)) move = (char)('1' + letters.TakeWhile(c => c != move).Count());

                // Moves is declared in keypad order, so '1' maps to DownLeft (0), '9' maps to
                // UpRight (8), and '5' maps to None, a move that stands still while the hunters
                // still step.
                if ('1' <= move && move <= '9') // '1' + (int)Moves.DownLeft..'9' + (int)Moves.UpRight
                {
                    game.MovePlayer((Moves)(move - '1'));
                    Render(ref game, ref setup);
                }
                else if (move == (char)ConsoleKey.Escape) return;
                else Console.WriteLine("Unknown move!\a");
            }
        }

        /// <summary>
        /// Builds every row in memory before clearing the console, then prints the header, the
        /// progress text, the rows and a key chart. Bright wormhole marks ('O', '-', '|') show that
        /// CountDown is 0 or more and jumps are possible; dim marks show it is negative.
        /// </summary>
        static void Render(ref Game game, ref Setup setup)
        {
			var render = new char[setup.RowCount][];

            for (Position p = new Position { Row = 0 }; p.Row < setup.RowCount; p.Row++)
            {
                // The extra column at index ColumnCount is the finish line.
                var line = new char[setup.ColumnCount + 1];

				for (p.Column = 0; p.Column < setup.ColumnCount; p.Column++)
				{
					// The checks run in priority order, so a hunter covers the player on a catch
					// and pieces cover markers. Ring dots appear only at squared distance 4 or 16,
					// which means 2 or 4 cells straight away. For a player at (10,5) they fall at
					// (8,5), (12,5), (10,3), (10,7), (6,5), (14,5), (10,1) and (10,9).
					if (game.Hunters.Any(h => h == p)) line[p.Column] = '#';
					else if (game.Player == p) line[p.Column] = '*';
					else if (game.Wormholes.Any(h => h == p)) line[p.Column] = game.CountDown >= 0
							? 'O' // bright (doesn't move)
							: 'o'; // dimmed (moves)
					else if (game.Wormholes.Any(h => h.Row == p.Row && (h.Column == p.Column - 1 || h.Column == p.Column + 1))) line[p.Column] = game.CountDown >= 0
							? '-' // bright (doesn't move)
							: Rendering.Dot; // dimmed
					else if (game.Wormholes.Any(h => h.Column == p.Column && (h.Row == p.Row - 1 || h.Row == p.Row + 1))) line[p.Column] = game.CountDown >= 0
							? '|' // bright (doesn't move)
							: Rendering.Dot; // dimmed
					else if (new[] { 2 * 2, 4 * 4 }.Contains(game.Player.SqDist(p))) line[p.Column] = Rendering.Dot;
					else line[p.Column] = ' ';
                }

				// Shows '*' only when the player has crossed to column ColumnCount; otherwise it
				// draws the border '|'.
				line[setup.ColumnCount] = game.Player == new Position { Column = setup.ColumnCount, Row = p.Row } ? '*' : '|';
				render[p.Row] = line;
            }

			Console.Clear();
            Console.WriteLine($"{Rendering.Name}: {setup.ColumnCount} by {setup.RowCount} - {setup.Seed}");
            Console.WriteLine($"({Progress(game.Outcome)})");

            for (int row = 0; row < setup.RowCount; row++) Console.WriteLine(render[row]);

			Console.WriteLine("Please  [7][8][9]      [q][w][e]");
			Console.WriteLine("hit     [4][5][6]  or  [a][s][d]  to move '*' across");
			Console.WriteLine("        [1][2][3]      [z][x][c]  and be chased by '#'");

			// Saved on every redraw, so a relaunch gets the same board and the latest progress as
			// its last outcome.
			File.WriteAllText("hunt.zup.txt", setup.Serialize(game.Outcome));
        }

        /// <summary>
        /// Returns true to play and false to quit, with every edit applied to the ref copy. save
        /// keeps the board as it was on entry, for the "Same board" line and for [R]estore.
        /// </summary>
        static bool Setup(ref Setup setup, Outcome? outcome)
        {
            var save = setup;
            // After a win a fresh seed is drawn, so by default the next game is on a different
            // board.
            if (outcome.HasValue && outcome.Value.State == States.Completed)
                // new seed to play for
                setup.Seed = new Random().Next();

			// ext stays true while digits are typed in a row, so further digits extend the seed.
			// haveScores is read once, on entry.
			for (bool ext = false, haveScores = File.Exists("hunt.scores.txt"); ; )
            {
                Console.Clear();
                Console.WriteLine($"{Rendering.Name} - SETUP");

                if (outcome.HasValue)
                {
                    Console.WriteLine();
                    if (outcome.Value.State == States.Completed) Console.WriteLine("Last time, you made it across! :-) ");
                    else if (outcome.Value.State == States.Caught) Console.WriteLine("Last time, you were caught :-(");
                    else Console.WriteLine("Last time, you bailed out :-/");
                    Console.WriteLine($"(after {Progress(outcome.Value)})");
                }

                Console.WriteLine();
                Console.WriteLine(" Options:\t       Keys:");
                Console.WriteLine($"  Columns:{setup.ColumnCount,10}\t[Left] [Right]");
                Console.WriteLine($"  Rows:   {setup.RowCount,10}\t[Down] [Up]");
                Console.WriteLine($"  Holes:  {setup.WormholeCount,10}\t[-] [+]");
                Console.WriteLine($"  Hunters:{setup.HunterCount,10}\t[PgDn] [PgUp]");
                Console.WriteLine($"  Seed:   {setup.Seed,10}\t[D]raw [0..9]");
                if (outcome.HasValue) Console.WriteLine($"  Same board:    {(save.Equals(setup) ? "YES" : " NO\t[R]estore")}");
                Console.WriteLine();
                Console.WriteLine(" Actions:");
                Console.WriteLine("  Play\t\t\t[P] or [Enter]");
                Console.WriteLine("  Quit\t\t\t[Q] or [Esc]");
                if(haveScores) {
                    Console.WriteLine();
                    Console.WriteLine("  View scores\t\t[V] or [S]");
                }

        		var keyInfo = Console.ReadKey(true);
        		switch (keyInfo.Key)
                {
                    // Dimension changes go through SetDimension, which clamps to 20..2048 and
                    // resets holes and hunters to their area-based defaults.
                    case ConsoleKey.LeftArrow: setup.ColumnCount -= 5; break;
                    case ConsoleKey.RightArrow: setup.ColumnCount += 5; break;
                    case ConsoleKey.UpArrow: setup.RowCount += 5; break;
                    case ConsoleKey.DownArrow: setup.RowCount -= 5; break;
                    // Counts move by 2 and Standardize clamps them, but a result of exactly 0
                    // restores the default. On 75 by 20, holes go 4, then 2, then 0, which becomes
                    // 4 again.
                    case ConsoleKey.Subtract:
                    case ConsoleKey.OemMinus: setup.WormholeCount -= 2; break;
                    case ConsoleKey.Add:
                    case ConsoleKey.OemPlus: setup.WormholeCount += 2; break;
                    case ConsoleKey.PageDown: setup.HunterCount -= 2; break;
                    case ConsoleKey.PageUp: setup.HunterCount += 2; break;
                    case ConsoleKey.D: setup.Seed = new Random().Next(); break;
                    case ConsoleKey.R: if (outcome.HasValue) setup = save; break;
                    case ConsoleKey.S:
                    case ConsoleKey.V: if (haveScores) Scores(); break;
                    case ConsoleKey.P:
                    case ConsoleKey.Enter: return true;
                    case ConsoleKey.Q:
                    case ConsoleKey.Escape: return false;
                }

                // Digit keys without modifiers edit the seed: the first digit replaces it and
                // later digits append, so 4 then 2 gives 42, and any other key ends the run.
                // Appending is allowed only below int.MaxValue / 10 (214748364), so the largest
                // result, 2147483639, still fits; past that, a digit starts a new seed.
                if (keyInfo.Modifiers == 0 && '0' <= keyInfo.KeyChar && keyInfo.KeyChar <= '9')
                {
                    int digit = keyInfo.KeyChar - '0';
                    if (ext && setup.Seed < int.MaxValue / 10) // avoid overflow
                        setup.Seed = digit + setup.Seed * 10;
                    else
                    {
                        setup.Seed = digit;
                        ext = true;
                    }
                }
                else ext = false;
            }
        }

        /// <summary>
        /// Lines without 11 tokens give no outcome and are skipped. thisScore ends as the last
        /// valid line, which is marked "==&gt;" in the list.
        /// </summary>
        internal static void Scores()
        {
            var all = new List<Score>();
            Score? thisScore = null;
            using (var scores = new StreamReader(File.OpenRead("hunt.scores.txt")))
                for (string line = null; (line = scores.ReadLine()) != null;)
                {
                    var setup = default(Setup);
                    Outcome? outcome = setup.Initialize(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                    if (outcome != null) all.Add((thisScore = new Score { Setup = setup, Outcome = outcome.Value }).Value);
                }

            if (!all.Any())
            {
                Console.WriteLine("No games recorded");
                Console.WriteLine();
                Console.Write("Please hit [Enter] to continue...");
                Console.ReadLine();
                return;
            }

			int s = 0;
            // Lists wins first, then catches, then bail-outs. Enumerable sorting is stable, so the
            // later OrderByDescending on board area becomes the main key. The earlier order, time
            // for wins and remaining distance otherwise, breaks ties between boards of equal area.
            // The query is deferred, so it runs again on every page and for the final rewrite.
            var ranked = all.Where(x => x.Outcome.State == States.Completed).OrderBy(x => x.Outcome.Time).OrderByDescending(x => x.Setup.ColumnCount * x.Setup.RowCount)
                .Concat(all.Where(x => x.Outcome.State == States.Caught).OrderBy(x => x.Outcome.Distance).OrderByDescending(x => x.Setup.ColumnCount * x.Setup.RowCount))
                .Concat(all.Where(x => x.Outcome.State != States.Completed && x.Outcome.State != States.Caught).OrderBy(x => x.Outcome.Distance).OrderByDescending(x => x.Setup.ColumnCount * x.Setup.RowCount));

			for (;;)
            {
                Console.Clear();
                Console.WriteLine($"{Rendering.Name} - SCORES");
                Console.WriteLine();
                Console.WriteLine("Rank. board size, hunters & holes - seed\tState, Time and details");
                Console.WriteLine(s > 0 ? "    ... (hit [PgUp] to see better scores)" : "");

                int r = s;
                // r counts ranks from the start of the page, and the padding loop below fills the
                // page to 16 lines so the footer stays in place.
                foreach (var score in ranked.Skip(s).Take(16))
                {
                    r++;
                    // Score does not override Equals, so the default struct equality compares
                    // Setup and Outcome, and any identical entry is marked too.
                    Console.Write(score.Equals(thisScore.Value) ? " ==>  " : $"{r,4}. ");
                    Console.Write($"{score.Setup.ColumnCount,3} x {score.Setup.RowCount,3}, ");
                    Console.Write($"{score.Setup.HunterCount,3} & {score.Setup.WormholeCount,3} - ");
                    Console.Write($"{score.Setup.Seed,10}\t");
                    Console.Write($"{score.Outcome.State,12}\t");
                    Console.Write($"{score.Outcome.Time:c} @ {score.Outcome.Start:s} - ");
                    Console.Write(score.Outcome.MoveCount == 1 ? "  1 move" : $"{score.Outcome.MoveCount,3} moves");
                    Console.Write(score.Outcome.HoleCount == 0 ? "" : $", {(score.Outcome.HoleCount == 1 ? "1 jump" : $"{score.Outcome.HoleCount} jumps")}");
                    Console.WriteLine(score.Outcome.Distance <= 0 ? "" : $", {score.Outcome.Distance} out");
                }

				while (r++ < s + 16) Console.WriteLine();
                Console.WriteLine(s < all.Count - 16 ? "        (hit [PgDn] to see more scores) ..." : "");
                Console.WriteLine();
                Console.Write(" Please hit [Esc] to return to setup");

                ConsoleKey key;
                do key = Console.ReadKey(true).Key;
                while (key != ConsoleKey.Escape && key != ConsoleKey.PageUp && key != ConsoleKey.PageDown);

                if (key == ConsoleKey.Escape) break;
                // PgUp moves back 16 but not below 0. PgDn moves forward only while more than 16
                // entries remain past s.
                if (key == ConsoleKey.PageUp) s = Math.Max(0, s - 16);
                else if (s < all.Count - 16) s += 16;
            }

			// Past 1024 games the file is rewritten with the best 1024, put back in start-time
			// order to match the append order.
			if (all.Count > 1024) File.WriteAllLines("hunt.scores.txt", ranked.Take(1024).OrderBy(x => x.Outcome.Start).Select(x => x.Setup.Serialize(x.Outcome)));
		}

		/// <summary>
		/// Pairs a parsed setup with its outcome for ranking.
		/// </summary>
		struct Score
        {
            public Setup Setup;
            public Outcome Outcome;
        }
    }

    /// <summary>
    /// Shared text for headers, and the dot used for dim wormhole edges and the player's rings.
    /// </summary>
    public static class Rendering
    {
        public const string Name = "classic Hunt © 1981-2017 by Example Studio";
		public static char Dot = '·';
    }
}
