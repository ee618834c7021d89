/*
 * A mutable grid cell that is compared field by field. SqDist returns the squared Euclidean
 * distance, which the game uses for spacing and the renderer uses for the dotted rings around the
 * player.
 */
namespace Hammer.Software.Hunt
{
    public struct Position
    {
        public int Column, Row;

        public int SqDist(Position other) => (Column - other.Column) * (Column - other.Column) + (Row - other.Row) * (Row - other.Row);

        public static bool operator ==(Position a, Position b) => a.Column == b.Column && a.Row == b.Row;
        public static bool operator !=(Position a, Position b) => a.Column != b.Column || a.Row != b.Row;

        public override bool Equals(object obj) => obj is Position && this == (Position)obj;
        public override int GetHashCode() => (Column << 16) | Row;

        public override string ToString() => $"{Column},{Row}";
    }
}
