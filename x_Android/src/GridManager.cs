namespace x_Android
{
    /// <summary>
    /// Divides the screen into Columns by Rows equal cells. It is stored as JSON under the
    /// LayoutGrid key, so every property is public and settable.
    /// </summary>
    public class GridManager
    {
        public int Columns { get; set; }
        public int Rows { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        #region constructors
        public GridManager()
        {
        }

        public GridManager(int columns, int rows, int width, int height)
        {
            Columns = columns;
            Rows = rows;
            Width = width;
            Height = height;
        }
        #endregion

        /// <summary>
        /// The width in pixels of span cells; an empty grid gives 0.
        /// </summary>
        public float widthBySpan(double span)
        {
            return Columns == 0 ? 0 : (float)(span * Width / Columns);
        }

        /// <summary>
        /// The height in pixels of span cells, e.g. 0.5 is half a cell's height; an empty grid
        /// gives 0.
        /// </summary>
        public float heightBySpan(double span)
        {
            return Rows == 0 ? 0 : (float)(span * Height / Rows);
        }
    }
}
