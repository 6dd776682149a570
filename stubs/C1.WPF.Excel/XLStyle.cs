// Replacement for the commercial C1 spreadsheet component (C1.WPF.Excel), written for this project:
// a cell style (font, back colour, borders, alignment, number format).
using System;
using System.Text;
using DrawingColor = System.Drawing.Color;
using MediaColor = System.Windows.Media.Color;

namespace C1.WPF.Excel
{
    public enum XLAlignHorzEnum
    {
        /// <summary>Excel's default: text left, numbers right.</summary>
        Undefined,
        Center,
        Right
    }

    public enum XLAlignVertEnum
    {
        /// <summary>Excel's default (bottom).</summary>
        Undefined,
        Center
    }

    public enum XLLineStyleEnum
    {
        None,
        Thin,
        Medium
    }

    /// <summary>
    /// The look of a cell. One style object may be shared by several cells; a change to it shows
    /// in all of them.
    /// </summary>
    public class XLStyle
    {
        private readonly C1XLBook book;
        private XLFont font;
        private string format = string.Empty;

        public XLStyle(C1XLBook book)
        {
            this.book = book;
        }

        /// <summary>The style's font; the book's default font when the style sets none.</summary>
        public XLFont Font
        {
            get => font ?? book?.DefaultFont ?? XLFont.CreateDefault();
            set => font = value;
        }

        /// <summary>The fill colour; transparent means no fill.</summary>
        public MediaColor BackColor
        {
            get => ColorConversion.ToMedia(BackDrawingColor);
            set => BackDrawingColor = ColorConversion.FromMedia(value);
        }

        public XLAlignHorzEnum AlignHorz { get; set; }

        public XLAlignVertEnum AlignVert { get; set; }

        public XLLineStyleEnum BorderLeft { get; set; }

        public XLLineStyleEnum BorderRight { get; set; }

        public XLLineStyleEnum BorderTop { get; set; }

        public XLLineStyleEnum BorderBottom { get; set; }

        /// <summary>The Excel number format, such as "0.000"; empty for Excel's General format.</summary>
        public string Format
        {
            get => format;
            set => format = value ?? string.Empty;
        }

        /// <summary>The font set on this style itself, or null.</summary>
        internal XLFont OwnFont => font;

        /// <summary>The fill colour as kept inside; Color.Empty for no fill.</summary>
        internal DrawingColor BackDrawingColor { get; set; }

        /// <summary>
        /// Turns an Excel number format into a .NET format string for IFormattable.ToString.
        /// Digit placeholders, decimal and group separators, percent, exponents, quoted text and
        /// sections carry over as they are; "General" becomes the general format, bracketed parts
        /// (colours, conditions) are dropped, "_x" padding becomes a space and "*x" fill is dropped.
        /// </summary>
        public static string FormatXLToDotNet(string xlFormat)
        {
            if (string.IsNullOrEmpty(xlFormat) || xlFormat.Equals("General", StringComparison.OrdinalIgnoreCase))
            {
                return string.Empty;
            }

            var result = new StringBuilder();
            for (var i = 0; i < xlFormat.Length; i++)
            {
                var c = xlFormat[i];
                if (c == '"')
                {
                    var end = xlFormat.IndexOf('"', i + 1);
                    if (end < 0)
                    {
                        end = xlFormat.Length - 1;
                    }

                    result.Append(xlFormat, i, end - i + 1);
                    i = end;
                }
                else if (c == '\\' && i + 1 < xlFormat.Length)
                {
                    result.Append(c).Append(xlFormat[++i]);
                }
                else if (c == '[')
                {
                    var end = xlFormat.IndexOf(']', i);
                    i = end < 0 ? xlFormat.Length : end;
                }
                else if (c == '_' && i + 1 < xlFormat.Length)
                {
                    result.Append(' ');
                    i++;
                }
                else if (c == '*' && i + 1 < xlFormat.Length)
                {
                    i++;
                }
                else
                {
                    result.Append(c);
                }
            }

            return result.ToString();
        }
    }
}
