// Replacement for the commercial C1 spreadsheet component (C1.WPF.Excel), written for this project:
// a cell and a rectangular cell range.
using System;
using System.Globalization;

namespace C1.WPF.Excel
{
    /// <summary>One cell: its value and style.</summary>
    public class XLCell
    {
        private object value;

        internal XLCell(int row, int column)
        {
            Row = row;
            Column = column;
        }

        /// <summary>
        /// The content: a string, a number, a date or an XLPictureShape (a picture placed at the
        /// cell). Numbers are saved as numbers.
        /// </summary>
        public object Value
        {
            get => value;
            set
            {
                this.value = value;
                Formula = null;
            }
        }

        /// <summary>The cell's style, or null for the book's default look.</summary>
        public XLStyle Style { get; set; }

        /// <summary>
        /// The value as displayed: formatted with the style's number format when it has one;
        /// string.Empty for an empty cell.
        /// </summary>
        public string Text
        {
            get
            {
                if (value == null)
                {
                    return string.Empty;
                }

                var format = Style?.Format;
                if (!string.IsNullOrEmpty(format) && value is IFormattable formattable)
                {
                    return formattable.ToString(XLStyle.FormatXLToDotNet(format), CultureInfo.CurrentCulture);
                }

                return Convert.ToString(value, CultureInfo.CurrentCulture);
            }
        }

        internal int Row { get; }

        internal int Column { get; }

        /// <summary>
        /// A formula read from a loaded file (Value then holds its last result). It is written back
        /// on save and dropped when Value is set.
        /// </summary>
        internal string Formula { get; set; }
    }

    /// <summary>A rectangle of cells, zero-based and inclusive, as used for merged cells.</summary>
    public class XLCellRange
    {
        public XLCellRange(int rowFrom, int rowTo, int colFrom, int colTo)
        {
            RowFrom = Math.Min(rowFrom, rowTo);
            RowTo = Math.Max(rowFrom, rowTo);
            ColumnFrom = Math.Min(colFrom, colTo);
            ColumnTo = Math.Max(colFrom, colTo);
        }

        internal int RowFrom { get; }

        internal int RowTo { get; }

        internal int ColumnFrom { get; }

        internal int ColumnTo { get; }
    }
}
