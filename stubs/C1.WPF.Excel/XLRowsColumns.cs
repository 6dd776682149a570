// Replacement for the commercial C1 spreadsheet component (C1.WPF.Excel), written for this project:
// the rows and columns of a worksheet.
using System;
using System.Collections.Generic;

namespace C1.WPF.Excel
{
    /// <summary>The rows of a sheet: as many as reach the last row used.</summary>
    public class XLRowCollection
    {
        internal XLRowCollection()
        {
        }

        public int Count { get; private set; }

        internal void EnsureCount(int count)
        {
            if (count > Count)
            {
                Count = count;
            }
        }
    }

    /// <summary>The columns of a sheet: as many as reach the last column used.</summary>
    public class XLColumnCollection
    {
        private readonly List<XLColumn> columns = new List<XLColumn>();

        internal XLColumnCollection()
        {
        }

        public int Count => columns.Count;

        /// <summary>The column at the given zero-based position, created when needed.</summary>
        public XLColumn this[int index]
        {
            get
            {
                if (index < 0 || index >= XLSheet.MaxColumns)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }

                EnsureCount(index + 1);
                return columns[index];
            }
        }

        internal void EnsureCount(int count)
        {
            while (columns.Count < count)
            {
                columns.Add(new XLColumn());
            }
        }
    }

    public class XLColumn
    {
        internal XLColumn()
        {
        }

        /// <summary>Width in twips (1/1440 inch); -1 leaves the column at the default width.</summary>
        public int Width { get; set; } = -1;
    }
}
