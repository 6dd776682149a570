// Replacement for the commercial C1 spreadsheet component (C1.WPF.Excel), written for this project:
// reading and writing the workbook model as .xlsx through EPPlus.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace C1.WPF.Excel
{
    /// <summary>
    /// Converts the workbook model to and from .xlsx with EPPlus. Save sets the file's font 0 from
    /// the book's default font, then writes each sheet in this order: column widths, cell values or
    /// formulas, pictures, styles and merged ranges. Save disposes the pictures' images only after
    /// the package is written. Load reads every worksheet into a new sheet first, then sets the
    /// default font and replaces the book's sheets in one step. The model counts rows and columns
    /// from 0 and EPPlus from 1, and sizes convert through twips per pixel and a 7-pixel digit
    /// width. Only part of a style crosses over: number format, centre or right alignment, thin or
    /// medium borders, a solid fill and the font.
    /// </summary>
    internal static class XlsxFile
    {
        /// <summary>
        /// Width in pixels of a digit of the default font (Arial 10 and Calibri 11 at 96 DPI).
        /// Excel stores a column width as its pixel width divided by this.
        /// </summary>
        private const double MaxDigitWidth = 7;

        public static void Save(C1XLBook book, string fileName)
        {
            var images = new List<Image>();
            try
            {
                using (var package = new ExcelPackage())
                {
                    // The default font is font 0 of the file, used by the Normal style and by every
                    // cell without a style of its own.
                    var font = package.Workbook.Styles.Fonts[0];
                    font.Name = book.DefaultFont.FontName;
                    font.Size = book.DefaultFont.SizeInPoints;

                    foreach (var sheet in book.Sheets)
                    {
                        SaveSheet(sheet, package.Workbook.Worksheets.Add(sheet.Name), images);
                    }

                    package.SaveAs(new FileInfo(fileName));
                }
            }
            finally
            {
                images.ForEach(i => i.Dispose());
            }
        }

        public static void Load(C1XLBook book, Stream stream)
        {
            using (var package = new ExcelPackage(stream))
            {
                var sheets = new List<XLSheet>();
                foreach (var worksheet in package.Workbook.Worksheets)
                {
                    var sheet = new XLSheet(book, worksheet.Name);
                    LoadSheet(worksheet, sheet);
                    sheets.Add(sheet);
                }

                var font = package.Workbook.Styles.Fonts[0];
                book.DefaultFont = new XLFont(font.Name, font.Size, false, false, false, XLFontScript.Normal, XLUnderlineStyle.None, Color.Empty);
                book.Sheets.Replace(sheets);
            }
        }

        private static void SaveSheet(XLSheet sheet, ExcelWorksheet worksheet, List<Image> images)
        {
            // Widths first: picture sizes are worked out from the column widths.
            for (var col = 0; col < sheet.Columns.Count; col++)
            {
                var width = sheet.Columns[col].Width;
                if (width >= 0)
                {
                    var pixels = (double)width / C1XLBook.TwipsPerPixel;
                    worksheet.Column(col + 1).Width = Math.Truncate(pixels / MaxDigitWidth * 256) / 256;
                }
            }

            // Cells whose styles look the same share one Excel style.
            var styleIds = new Dictionary<string, int>();
            foreach (var cell in sheet.AllCells)
            {
                var range = worksheet.Cells[cell.Row + 1, cell.Column + 1];
                if (cell.Value is XLPictureShape picture)
                {
                    images.Add(AddPicture(worksheet, picture, cell.Row, cell.Column, images.Count + 1));
                }
                else if (cell.Formula != null)
                {
                    range.Formula = cell.Formula;
                }
                else if (cell.Value != null)
                {
                    range.Value = cell.Value;
                }

                if (cell.Style != null)
                {
                    var key = StyleKey(cell.Style);
                    if (styleIds.TryGetValue(key, out var styleId))
                    {
                        range.StyleID = styleId;
                    }
                    else
                    {
                        ApplyStyle(range.Style, cell.Style);
                        styleIds.Add(key, range.StyleID);
                    }
                }
            }

            foreach (var merged in sheet.MergedCells)
            {
                if (merged.RowFrom != merged.RowTo || merged.ColumnFrom != merged.ColumnTo)
                {
                    worksheet.Cells[merged.RowFrom + 1, merged.ColumnFrom + 1, merged.RowTo + 1, merged.ColumnTo + 1].Merge = true;
                }
            }
        }

        private static Image AddPicture(ExcelWorksheet worksheet, XLPictureShape picture, int row, int col, int number)
        {
            var image = Image.FromStream(new MemoryStream(picture.PngData));
            var drawing = worksheet.Drawings.AddPicture("Picture " + number.ToString(CultureInfo.InvariantCulture), image);
            drawing.SetPosition(row, picture.Top / C1XLBook.TwipsPerPixel, col, picture.Left / C1XLBook.TwipsPerPixel);
            drawing.SetSize(picture.Width / C1XLBook.TwipsPerPixel, picture.Height / C1XLBook.TwipsPerPixel);
            return image;
        }

        private static string StyleKey(XLStyle style)
        {
            var font = style.OwnFont;
            var fontKey = font == null
                ? string.Empty
                : string.Join(",", font.FontName, font.FontSize.ToString(CultureInfo.InvariantCulture), font.Bold, font.Italic, font.Strikeout, font.DrawingColor.ToArgb());
            return string.Join("|", style.Format, style.AlignHorz, style.AlignVert, style.BorderLeft, style.BorderRight, style.BorderTop, style.BorderBottom, style.BackDrawingColor.IsEmpty ? "" : style.BackDrawingColor.ToArgb().ToString(CultureInfo.InvariantCulture), fontKey);
        }

        private static void ApplyStyle(ExcelStyle target, XLStyle style)
        {
            if (style.Format.Length > 0)
            {
                target.Numberformat.Format = style.Format;
            }

            if (style.AlignHorz == XLAlignHorzEnum.Center)
            {
                target.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            }
            else if (style.AlignHorz == XLAlignHorzEnum.Right)
            {
                target.HorizontalAlignment = ExcelHorizontalAlignment.Right;
            }

            if (style.AlignVert == XLAlignVertEnum.Center)
            {
                target.VerticalAlignment = ExcelVerticalAlignment.Center;
            }

            SetBorder(target.Border.Left, style.BorderLeft);
            SetBorder(target.Border.Right, style.BorderRight);
            SetBorder(target.Border.Top, style.BorderTop);
            SetBorder(target.Border.Bottom, style.BorderBottom);

            if (!style.BackDrawingColor.IsEmpty)
            {
                target.Fill.PatternType = ExcelFillStyle.Solid;
                target.Fill.BackgroundColor.SetColor(style.BackDrawingColor);
            }

            var font = style.OwnFont;
            if (font != null)
            {
                target.Font.Name = font.FontName;
                target.Font.Size = font.FontSize;
                target.Font.Bold = font.Bold;
                target.Font.Italic = font.Italic;
                target.Font.Strike = font.Strikeout;
                if (!font.DrawingColor.IsEmpty)
                {
                    target.Font.Color.SetColor(font.DrawingColor);
                }
            }
        }

        private static void SetBorder(ExcelBorderItem border, XLLineStyleEnum line)
        {
            if (line != XLLineStyleEnum.None)
            {
                border.Style = line == XLLineStyleEnum.Medium ? ExcelBorderStyle.Medium : ExcelBorderStyle.Thin;
            }
        }

        private static void LoadSheet(ExcelWorksheet worksheet, XLSheet sheet)
        {
            var dimension = worksheet.Dimension;
            if (dimension == null)
            {
                return;
            }

            // Enumerating a range visits only the cells the file holds.
            foreach (var range in worksheet.Cells[dimension.Address])
            {
                var formula = range.Formula;
                if (range.Value == null && string.IsNullOrEmpty(formula) && range.StyleID == 0)
                {
                    continue;
                }

                var cell = sheet[range.Start.Row - 1, range.Start.Column - 1];
                cell.Value = range.Value;
                if (!string.IsNullOrEmpty(formula))
                {
                    cell.Formula = formula;
                }

                if (range.StyleID != 0)
                {
                    cell.Style = ReadStyle(sheet.Book, range.Style);
                }
            }

            sheet.Rows.EnsureCount(dimension.End.Row);
            sheet.Columns.EnsureCount(dimension.End.Column);

            for (var col = 1; col <= dimension.End.Column; col++)
            {
                var width = worksheet.Column(col).Width;
                if (Math.Abs(width - worksheet.DefaultColWidth) > 0.001)
                {
                    sheet.Columns[col - 1].Width = C1XLBook.PixelsToTwips(width * MaxDigitWidth);
                }
            }

            foreach (var address in worksheet.MergedCells)
            {
                if (!string.IsNullOrEmpty(address))
                {
                    var merged = new ExcelAddress(address);
                    sheet.MergedCells.Add(new XLCellRange(merged.Start.Row - 1, merged.End.Row - 1, merged.Start.Column - 1, merged.End.Column - 1));
                }
            }
        }

        /// <summary>Reads what the model can hold of a cell's Excel style.</summary>
        private static XLStyle ReadStyle(C1XLBook book, ExcelStyle source)
        {
            var style = new XLStyle(book);
            var format = source.Numberformat.Format;
            if (!string.IsNullOrEmpty(format) && format != "General")
            {
                style.Format = format;
            }

            if (source.HorizontalAlignment == ExcelHorizontalAlignment.Center || source.HorizontalAlignment == ExcelHorizontalAlignment.CenterContinuous)
            {
                style.AlignHorz = XLAlignHorzEnum.Center;
            }
            else if (source.HorizontalAlignment == ExcelHorizontalAlignment.Right)
            {
                style.AlignHorz = XLAlignHorzEnum.Right;
            }

            if (source.VerticalAlignment == ExcelVerticalAlignment.Center)
            {
                style.AlignVert = XLAlignVertEnum.Center;
            }

            style.BorderLeft = FromExcel(source.Border.Left.Style);
            style.BorderRight = FromExcel(source.Border.Right.Style);
            style.BorderTop = FromExcel(source.Border.Top.Style);
            style.BorderBottom = FromExcel(source.Border.Bottom.Style);

            if (source.Fill.PatternType == ExcelFillStyle.Solid)
            {
                style.BackDrawingColor = FromRgb(source.Fill.BackgroundColor.Rgb);
            }

            var font = source.Font;
            style.Font = new XLFont(font.Name, font.Size, font.Bold, font.Italic, font.Strike, XLFontScript.Normal, XLUnderlineStyle.None, FromRgb(font.Color.Rgb));
            return style;
        }

        private static XLLineStyleEnum FromExcel(ExcelBorderStyle border)
        {
            switch (border)
            {
                case ExcelBorderStyle.None:
                    return XLLineStyleEnum.None;
                case ExcelBorderStyle.Medium:
                case ExcelBorderStyle.MediumDashed:
                case ExcelBorderStyle.MediumDashDot:
                case ExcelBorderStyle.MediumDashDotDot:
                case ExcelBorderStyle.Thick:
                case ExcelBorderStyle.Double:
                    return XLLineStyleEnum.Medium;
                default:
                    return XLLineStyleEnum.Thin;
            }
        }

        /// <summary>An "AARRGGBB" or "RRGGBB" string; Color.Empty for none (or a theme colour).</summary>
        private static Color FromRgb(string rgb)
        {
            if (string.IsNullOrEmpty(rgb) || !int.TryParse(rgb, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var argb))
            {
                return Color.Empty;
            }

            return rgb.Length == 6 ? Color.FromArgb(255, Color.FromArgb(argb)) : Color.FromArgb(argb);
        }
    }
}
