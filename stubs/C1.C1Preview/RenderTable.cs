// Replacement for the commercial C1 document component (C1.C1Preview), written for this project:
// a table whose cells are made as they are first used.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace C1.C1Preview
{
    /// <summary>How a table's columns get their widths.</summary>
    public enum TableSizingModeEnum
    {
        /// <summary>The columns share the table's width equally (unless the table's width is automatic).</summary>
        Fixed,

        /// <summary>Each column is as wide as its content, within the available width.</summary>
        Auto
    }

    /// <summary>
    /// A table. Using <c>Cells[row, col]</c> makes the cell and grows the table to include it; the
    /// table is split across pages between rows.
    /// </summary>
    public class RenderTable : RenderObject
    {
        public RenderTable()
        {
            Cells = new TableCellCollection();
            Rows = new TableRowCollection(Cells);
            Cols = new TableColCollection(Cells);
        }

        public RenderTable(C1PrintDocument document)
            : this()
        {
            SetDocument(document);
        }

        public TableCellCollection Cells { get; }

        public TableRowCollection Rows { get; }

        public TableColCollection Cols { get; }

        public TableSizingModeEnum ColumnSizingMode { get; set; }
    }

    /// <summary>The cells of a table, by row and column.</summary>
    public class TableCellCollection
    {
        private readonly Dictionary<long, TableCell> cells = new Dictionary<long, TableCell>();

        internal TableCellCollection()
        {
        }

        /// <summary>The cell at the row and column; made, and the table grown, when first used.</summary>
        public TableCell this[int row, int col]
        {
            get
            {
                if (row < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(row));
                }

                if (col < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(col));
                }

                var key = Key(row, col);
                if (!cells.TryGetValue(key, out var cell))
                {
                    cell = new TableCell(row, col);
                    cells.Add(key, cell);
                    RowCount = Math.Max(RowCount, row + 1);
                    ColCount = Math.Max(ColCount, col + 1);
                }

                return cell;
            }
        }

        internal int RowCount { get; private set; }

        internal int ColCount { get; private set; }

        /// <summary>Makes the table at least this large without making cells.</summary>
        internal void Grow(int rowCount, int colCount)
        {
            RowCount = Math.Max(RowCount, rowCount);
            ColCount = Math.Max(ColCount, colCount);
        }

        /// <summary>The cells made so far, row by row, left to right.</summary>
        internal IEnumerable<TableCell> InOrder => cells.Values.OrderBy(c => c.Row).ThenBy(c => c.Col);

        /// <summary>The cell if it has been made, without making it.</summary>
        internal TableCell Find(int row, int col) => cells.TryGetValue(Key(row, col), out var cell) ? cell : null;

        private static long Key(int row, int col) => ((long)row << 32) | (uint)col;
    }

    /// <summary>The rows of a table.</summary>
    public class TableRowCollection
    {
        private readonly TableCellCollection cells;

        internal TableRowCollection(TableCellCollection cells)
        {
            this.cells = cells;
        }

        /// <summary>One more than the highest row index used so far.</summary>
        public int Count => cells.RowCount;
    }

    /// <summary>The columns of a table.</summary>
    public class TableColCollection
    {
        private readonly TableCellCollection cells;

        internal TableColCollection(TableCellCollection cells)
        {
            this.cells = cells;
        }

        /// <summary>One more than the highest column index used so far.</summary>
        public int Count => cells.ColCount;
    }

    /// <summary>One cell of a table: text and/or an image, how many rows and columns it covers, its style.</summary>
    public class TableCell
    {
        private string text = string.Empty;
        private int spanCols = 1;
        private int spanRows = 1;
        private Style style;

        internal TableCell(int row, int col)
        {
            Row = row;
            Col = col;
        }

        /// <summary>The text; empty (never null) when none was set. "\n" starts a new line.</summary>
        public string Text
        {
            get => text;
            set => text = value ?? string.Empty;
        }

        public Image Image
        {
            get => Picture?.Image;
            set => Picture = value == null ? null : new Picture(value);
        }

        /// <summary>The number of columns the cell covers, from its own to the right.</summary>
        public int SpanCols
        {
            get => spanCols;
            set => spanCols = value >= 1 ? value : throw new ArgumentOutOfRangeException(nameof(value));
        }

        /// <summary>The number of rows the cell covers, from its own downwards.</summary>
        public int SpanRows
        {
            get => spanRows;
            set => spanRows = value >= 1 ? value : throw new ArgumentOutOfRangeException(nameof(value));
        }

        public Style Style => style ?? (style = new Style());

        internal int Row { get; }

        internal int Col { get; }

        internal Picture Picture { get; set; }

        /// <summary>The style if one was made, else null.</summary>
        internal Style StyleIfAny => style;
    }
}
