/*
 * Holds board parameters and converts them to and from text. Setting either dimension clamps it to
 * 20..2048 and resets both counts to defaults scaled by board area; the counts are clamped to a
 * range scaled the same way. Initialize reads 1, 2, 3, 4, 5 or 11 space-split tokens, and 11
 * tokens, as Serialize writes them, also rebuild an Outcome. Because the counts depend on the
 * area, dimensions must be set before counts.
 */
using System;

namespace Hammer.Software.Hunt
{
    public struct Setup
    {
        int columnCount, rowCount, wormholeCount, hunterCount;

        public int Seed;
        /// <summary>
        /// Setting a dimension discards any custom hole and hunter counts.
        /// </summary>
        public int ColumnCount { get => columnCount; set => SetDimension(out columnCount, value); }
        public int RowCount { get => rowCount; set => SetDimension(out rowCount, value); }
        public int WormholeCount { get => wormholeCount; set => wormholeCount = Standardize(5, value); }
        public int HunterCount { get => hunterCount; set => hunterCount = Standardize(10, value); }

        /// <summary>
        /// Writes five setup tokens followed by six outcome tokens, the layout that Initialize's
        /// 11-token case reads back.
        /// </summary>
        public string Serialize(Outcome outcome) => $"{this} {outcome}";

        public Outcome? Initialize(string[] setupData)
        {
            // Setting the dimensions here also resets the counts to the 75 by 20 defaults (4
            // holes, 8 hunters) for the token counts that don't set them.
            ColumnCount = 75;
            RowCount = 20;
            Seed = new Random().Next();

			// Any other token count keeps the defaults and a random seed. The result is non-null
			// only in the 11-token case.
			if (setupData != null) switch (setupData.Length)
            {
                case 1:
                    Seed = Int32.Parse(setupData[0]);
                    break;

                case 2:
                    ColumnCount = Int32.Parse(setupData[0]);
                    RowCount = Int32.Parse(setupData[1]);
                    break;

                case 3:
                    ColumnCount = Int32.Parse(setupData[0]);
                    RowCount = Int32.Parse(setupData[1]);
                    Seed = Int32.Parse(setupData[2]);
                    break;

                case 4:
                    ColumnCount = Int32.Parse(setupData[0]);
                    RowCount = Int32.Parse(setupData[1]);
                    WormholeCount = Int32.Parse(setupData[2]);
                    HunterCount = Int32.Parse(setupData[3]);
                    break;

                case 5:
                    ColumnCount = Int32.Parse(setupData[0]);
                    RowCount = Int32.Parse(setupData[1]);
                    WormholeCount = Int32.Parse(setupData[2]);
                    HunterCount = Int32.Parse(setupData[3]);
                    Seed = Int32.Parse(setupData[4]);
					break;

                case 11:
                    ColumnCount = Int32.Parse(setupData[0]);
                    RowCount = Int32.Parse(setupData[1]);
                    WormholeCount = Int32.Parse(setupData[2]);
                    HunterCount = Int32.Parse(setupData[3]);
                    Seed = Int32.Parse(setupData[4]);
                    // The formats match Outcome.ToString: "s" for the sortable date, "c" for the
                    // constant time span, and State by name.
                    return new Outcome
						{
                            Start = DateTime.ParseExact(setupData[5], "s", null),
                            Time = TimeSpan.ParseExact(setupData[6], "c", null),
                            State = (States)Enum.Parse(typeof(States), setupData[7]),
                            Distance = Int32.Parse(setupData[8]),
                            MoveCount = Int32.Parse(setupData[9]),
                            HoleCount = Int32.Parse(setupData[10])
                        };
            }

            return default(Outcome?);
        }

        public override bool Equals(object obj) => obj is Setup setup && setup.Seed == Seed && setup.columnCount == columnCount && setup.rowCount == rowCount && setup.wormholeCount == wormholeCount && setup.hunterCount == hunterCount;
        public override int GetHashCode() => Seed ^ columnCount ^ (rowCount << 8) ^ (wormholeCount << 16) ^ (hunterCount << 24);

        public override string ToString() => $"{ColumnCount} {RowCount} {WormholeCount} {HunterCount} {Seed}";

        /// <summary>
        /// value is an alias for the field being set, so the field is updated before the counts are
        /// recomputed from the new area.
        /// </summary>
        void SetDimension(out int value, int rawValue)
        {
            value = InRange(20, rawValue, 2048);
            WormholeCount = HunterCount = 0;
        }

        static int InRange(int min, int value, int max) => Math.Min(max, Math.Max(min, value));

        /// <summary>
        /// A value of 0 means the default, and the result is clamped to Scale(3)..Scale(30). For 75
        /// by 20 (area 1500) that gives default holes Scale(5)=4, hunters Scale(10)=8 and a range
        /// of 2..24.
        /// </summary>
        int Standardize(int std, int value) => InRange(Scale(3), value == 0 ? Scale(std) : value, Scale(30));
        /// <summary>
        /// Integer division truncates, so 3*1500/1875 = 2.4 becomes 2. On 20 by 20 (area 400) the
        /// range is 0..6, with defaults of 1 hole and 2 hunters.
        /// </summary>
        int Scale(int std) => std * RowCount * ColumnCount / 1875;
    }

    /// <summary>
    /// Result record that Game fills in as play goes on. ToString writes its six fields in the
    /// order Initialize parses them.
    /// </summary>
    public struct Outcome
    {
        public DateTime Start { get; internal set; }
        public TimeSpan Time { get; internal set; }
        public States State { get; internal set; }
        public int Distance { get; internal set; }
        public int MoveCount { get; internal set; }
        public int HoleCount { get; internal set; }

        public override string ToString() => $"{Start:s} {Time:c} {State} {Distance} {MoveCount} {HoleCount}";
    }
}
