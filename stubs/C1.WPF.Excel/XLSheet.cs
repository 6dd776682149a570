// Replacement for the commercial C1 spreadsheet component (C1.WPF.Excel), written for this project:
// a worksheet of cells addressed by zero-based row and column.
using System;
using System.Collections.Generic;
using OfficeOpenXml;

namespace C1.WPF.Excel
{
    /// <summary>
    /// A worksheet. Cells are zero-based; reaching a cell through the indexer creates it and grows
    /// Rows.Count and Columns.Count to include it.
    /// </summary>
    public class XLSheet
    {
        /// <summary>Excel's limits: 1,048,576 rows and 16,384 columns.</summary>
        internal const int MaxRows = ExcelPackage.MaxRows;
        internal const int MaxColumns = ExcelPackage.MaxColumns;

        private readonly Dictionary<long, XLCell> cells = new Dictionary<long, XLCell>();
        private readonly List<XLCellRange> mergedCells = new List<XLCellRange>();
        private string name;

        internal XLSheet(C1XLBook book, string name)
        {
            Book = book;
            this.name = name;
            Rows = new XLRowCollection();
            Columns = new XLColumnCollection();
        }

        public C1XLBook Book { get; }

        /// <summary>The tab name; unique within the book.</summary>
        public string Name
        {
            get => name;
            set
            {
                Book?.Sheets.CheckName(value, this);
                name = value;
            }
        }

        public XLRowCollection Rows { get; }

        public XLColumnCollection Columns { get; }

        /// <summary>The merged ranges of the sheet.</summary>
        public IList<XLCellRange> MergedCells => mergedCells;

        /// <summary>The cell at the given position, created when it does not exist yet.</summary>
        public XLCell this[int row, int col]
        {
            get
            {
                if (row < 0 || row >= MaxRows)
                {
                    throw new ArgumentOutOfRangeException(nameof(row));
                }

                if (col < 0 || col >= MaxColumns)
                {
                    throw new ArgumentOutOfRangeException(nameof(col));
                }

                Rows.EnsureCount(row + 1);
                Columns.EnsureCount(col + 1);
                return GetOrCreate(row, col);
            }
        }

        /// <summary>
        /// The cell at the given position, or null when it lies outside Rows.Count and
        /// Columns.Count. Unlike the indexer it never grows the sheet.
        /// </summary>
        public XLCell GetCell(int row, int col)
        {
            if (row < 0 || row >= Rows.Count || col < 0 || col >= Columns.Count)
            {
                return null;
            }

            return GetOrCreate(row, col);
        }

        /// <summary>The cells created so far, in no particular order.</summary>
        internal IEnumerable<XLCell> AllCells => cells.Values;

        private XLCell GetOrCreate(int row, int col)
        {
            var key = ((long)row * MaxColumns) + col;
            if (!cells.TryGetValue(key, out var cell))
            {
                cell = new XLCell(row, col);
                cells.Add(key, cell);
            }

            return cell;
        }
    }
}
