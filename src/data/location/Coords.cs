namespace meldenex.data.location
{
    /// <summary>
    /// Tile coordinates on the hex grid. Rows are laid out with odd rows shifted half a column to
    /// the right (odd-r offset), so a tile's neighbours depend on whether its row is even or odd.
    /// </summary>
    public class Coords
    {
        public int row;
        public int col;

        public Coords(int row, int col)
        {
            this.row = row;
            this.col = col;
        }

        static readonly int[,] evenRow = { { 0, 1 }, { -1, 0 }, { -1, -1 }, { 0, -1 }, { 1, -1 }, { 1, 0 } };
        static readonly int[,] oddRow = { { 0, 1 }, { -1, 1 }, { -1, 0 }, { 0, -1 }, { 1, 0 }, { 1, 1 } };

        public static void Neighboor(ref int row, ref int col, Direction direction)
        {
            int[,] offsets = (row & 1) == 0 ? evenRow : oddRow;
            row += offsets[(int)direction, 0];
            col += offsets[(int)direction, 1];
        }

        public override string ToString()
        {
            return row + "," + col;
        }
    }
}
