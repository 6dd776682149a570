// Replacement for the commercial C1 document component (C1.C1Preview), written for this project:
// lays a document out on pages. The result is a list of texts, fills, lines and images per page,
// in points from the page's top left corner, which the PDF export draws.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharpCore.Drawing;

namespace C1.C1Preview
{
    internal sealed class DocumentLayout
    {
        private const double PaddingX = 1.5;
        private const double PaddingY = 0.5;
        private const double Tolerance = 0.01;

        // Stands for the page number and the page count while text is measured.
        private const string NumberPlaceholder = "99";

        private readonly C1PrintDocument document;
        private readonly XGraphics measure;
        private readonly List<List<LayoutItem>> pages = new List<List<LayoutItem>>();
        private readonly bool paginate;
        private readonly double top;
        private readonly double bottom;
        private List<LayoutItem> items;
        private double y;
        private bool pageHasContent;
        private bool breakPending;

        private DocumentLayout(C1PrintDocument document, XGraphics measure, double top, double bottom, bool paginate)
        {
            this.document = document;
            this.measure = measure;
            this.top = top;
            this.bottom = bottom;
            this.paginate = paginate;
            NewPage();
        }

        internal static LayoutResult Build(C1PrintDocument document)
        {
            var settings = document.PageLayout.PageSettings;
            var pageWidth = settings.WidthInPoints;
            var pageHeight = settings.HeightInPoints;
            var left = settings.LeftMargin.ToPoints();
            var top = settings.TopMargin.ToPoints();
            var width = pageWidth - left - settings.RightMargin.ToPoints();
            var bottom = pageHeight - settings.BottomMargin.ToPoints();

            using (var measure = XGraphics.CreateMeasureContext(new XSize(pageWidth, pageHeight), XGraphicsUnit.Point, XPageDirection.Downwards))
            {
                // The header is laid out once; the body starts below it on every page.
                var header = new List<LayoutItem>();
                var bodyTop = top;
                if (document.PageLayout.PageHeader != null)
                {
                    var headerLayout = new DocumentLayout(document, measure, top, double.MaxValue, false);
                    headerLayout.Place(document.PageLayout.PageHeader, left, width);
                    header = headerLayout.pages[0];
                    bodyTop = headerLayout.y;
                }

                var body = new DocumentLayout(document, measure, bodyTop, bottom, true);
                foreach (var child in document.Body.Children)
                {
                    body.Place(child, left, width);
                }

                return new LayoutResult(pageWidth, pageHeight, header, body.pages);
            }
        }

        private void Place(RenderObject obj, double x, double width)
        {
            if (paginate && (obj.BreakBefore == BreakEnum.Page || breakPending) && pageHasContent)
            {
                NewPage();
            }

            breakPending = false;
            switch (obj)
            {
                case RenderTable table:
                    PlaceTable(table, x, width);
                    break;
                case RenderArea area:
                    foreach (var child in area.Children)
                    {
                        Place(child, x, width);
                    }

                    break;
                case RenderText text:
                    PlaceText(text, x, width);
                    break;
                case RenderImage image:
                    PlaceImage(image, x, width);
                    break;
            }

            if (obj.BreakAfter == BreakEnum.Page)
            {
                breakPending = true;
            }
        }

        private void NewPage()
        {
            items = new List<LayoutItem>();
            pages.Add(items);
            y = top;
            pageHasContent = false;
        }

        /// <summary>Goes to a new page if a block of this height does not fit on the current one.</summary>
        private void Reserve(double height)
        {
            if (paginate && pageHasContent && y + height > bottom + Tolerance)
            {
                NewPage();
            }
        }

        private void Advance(double height)
        {
            y += height;
            if (height > 0)
            {
                pageHasContent = true;
            }
        }

        private void PlaceText(RenderText text, double x, double width)
        {
            var font = ArialFontResolver.GetFont(text.FontSize, text.FontBold, text.FontItalic);
            var lineHeight = font.GetHeight();
            var lines = Wrap(text.Text, font, width);
            if (lines.Count == 0)
            {
                lines.Add(string.Empty);
            }

            foreach (var line in lines)
            {
                Reserve(lineHeight);
                // A RenderText is always drawn left-aligned here, unlike C1's RenderText, which
                // follows the horizontal alignment of its style.
                items.Add(new TextItem(line, font, text.FontStrikeout, text.TextColor, x, y, width, lineHeight, AlignHorzEnum.Left));
                Advance(lineHeight);
            }
        }

        private void PlaceImage(RenderImage image, double x, double width)
        {
            var size = NaturalSize(image.Picture);
            var scale = Math.Min(1, width / size.Width);
            if (paginate)
            {
                scale = Math.Min(scale, (bottom - top) / size.Height);
            }

            var height = size.Height * scale;
            Reserve(height);
            items.Add(new ImageItem(image.Picture, x, y, size.Width * scale, height));
            Advance(height);
        }

        private void PlaceTable(RenderTable table, double x, double availableWidth)
        {
            var rowCount = table.Rows.Count;
            var colCount = table.Cols.Count;
            if (rowCount == 0 || colCount == 0)
            {
                return;
            }

            var boxes = CellBoxes(table, rowCount, colCount);
            var widths = ColumnWidths(table, boxes, colCount, availableWidth);
            var heights = RowHeights(table, boxes, widths, rowCount);

            var colLeft = new double[colCount + 1];
            for (var c = 0; c < colCount; c++)
            {
                colLeft[c + 1] = colLeft[c] + widths[c];
            }

            var byRow = boxes.ToLookup(b => b.Row);
            var rowTop = new double[rowCount];
            var row = 0;
            while (row < rowCount)
            {
                // Rows joined by row spans stay on one page.
                var last = row;
                for (var r = row; r <= last; r++)
                {
                    foreach (var box in byRow[r])
                    {
                        last = Math.Max(last, r + box.RowSpan - 1);
                    }
                }

                var groupHeight = 0.0;
                for (var r = row; r <= last; r++)
                {
                    groupHeight += heights[r];
                }

                Reserve(groupHeight);
                var rowY = y;
                for (var r = row; r <= last; r++)
                {
                    rowTop[r] = rowY;
                    rowY += heights[r];
                }

                for (var r = row; r <= last; r++)
                {
                    foreach (var box in byRow[r])
                    {
                        var cellHeight = 0.0;
                        for (var k = r; k < r + box.RowSpan; k++)
                        {
                            cellHeight += heights[k];
                        }

                        if (cellHeight > 0)
                        {
                            DrawCell(box, x + colLeft[box.Col], rowTop[r], colLeft[box.Col + box.ColSpan] - colLeft[box.Col], cellHeight);
                        }
                    }
                }

                Advance(groupHeight);
                row = last + 1;
            }
        }

        /// <summary>The cells that are drawn, with their spans cut to the table; cells under another cell's span are left out.</summary>
        private List<CellBox> CellBoxes(RenderTable table, int rowCount, int colCount)
        {
            var boxes = new List<CellBox>();
            var covered = new bool[rowCount, colCount];
            foreach (var cell in table.Cells.InOrder)
            {
                if (covered[cell.Row, cell.Col])
                {
                    continue;
                }

                var box = new CellBox(cell, Math.Min(cell.SpanRows, rowCount - cell.Row), Math.Min(cell.SpanCols, colCount - cell.Col));
                for (var r = box.Row; r < box.Row + box.RowSpan; r++)
                {
                    for (var c = box.Col; c < box.Col + box.ColSpan; c++)
                    {
                        covered[r, c] = true;
                    }
                }

                var style = cell.StyleIfAny ?? new Style();
                box.Style = style;
                box.Font = ArialFontResolver.GetFont(style.FontSize, style.FontBold, style.FontItalic);
                box.LineHeight = box.Font.GetHeight() * style.LineSpacing / 100.0;
                if (cell.Picture != null)
                {
                    box.ImageSize = NaturalSize(cell.Picture);
                }

                boxes.Add(box);
            }

            return boxes;
        }

        private double[] ColumnWidths(RenderTable table, List<CellBox> boxes, int colCount, double availableWidth)
        {
            var tableWidth = table.Width.IsFixed ? Math.Min(table.Width.ToPoints(), availableWidth) : availableWidth;
            var widths = new double[colCount];
            if (!table.Width.IsAuto && table.ColumnSizingMode != TableSizingModeEnum.Auto)
            {
                for (var c = 0; c < colCount; c++)
                {
                    widths[c] = tableWidth / colCount;
                }

                return widths;
            }

            // Each column gets the width of its longest line, or less, down to its longest word,
            // when the table would be wider than the available width.
            var max = new double[colCount];
            var min = new double[colCount];
            foreach (var box in boxes.OrderBy(b => b.ColSpan))
            {
                MeasureContent(box, out var boxMin, out var boxMax);
                Widen(max, box.Col, box.ColSpan, boxMax);
                Widen(min, box.Col, box.ColSpan, boxMin);
            }

            var sumMax = max.Sum();
            var sumMin = min.Sum();
            for (var c = 0; c < colCount; c++)
            {
                if (sumMax <= tableWidth)
                {
                    widths[c] = max[c];
                }
                else if (sumMin >= tableWidth)
                {
                    widths[c] = min[c] * tableWidth / sumMin;
                }
                else
                {
                    widths[c] = min[c] + ((max[c] - min[c]) * (tableWidth - sumMin) / (sumMax - sumMin));
                }
            }

            return widths;
        }

        /// <summary>Makes the spanned columns together at least this wide, sharing what is missing equally.</summary>
        private static void Widen(double[] widths, int col, int span, double needed)
        {
            var missing = needed;
            for (var c = col; c < col + span; c++)
            {
                missing -= widths[c];
            }

            if (missing > 0)
            {
                for (var c = col; c < col + span; c++)
                {
                    widths[c] += missing / span;
                }
            }
        }

        private void MeasureContent(CellBox box, out double minWidth, out double maxWidth)
        {
            minWidth = maxWidth = box.ImageSize.Width;
            foreach (var paragraph in Paragraphs(box.Cell.Text))
            {
                maxWidth = Math.Max(maxWidth, Measure(paragraph, box.Font));
                foreach (var word in paragraph.Split(' '))
                {
                    minWidth = Math.Max(minWidth, Measure(word, box.Font));
                }
            }

            if (maxWidth > 0)
            {
                minWidth += 2 * PaddingX;
                maxWidth += 2 * PaddingX;
            }
        }

        private double[] RowHeights(RenderTable table, List<CellBox> boxes, double[] widths, int rowCount)
        {
            var heights = new double[rowCount];
            foreach (var box in boxes.OrderBy(b => b.RowSpan))
            {
                var width = 0.0;
                for (var c = box.Col; c < box.Col + box.ColSpan; c++)
                {
                    width += widths[c];
                }

                var contentWidth = Math.Max(0, width - (2 * PaddingX));
                box.Lines = box.Cell.Text.Length == 0 ? new List<string>() : Wrap(box.Cell.Text, box.Font, contentWidth);
                if (box.ImageSize.Width > 0)
                {
                    var scale = Math.Min(1, contentWidth / box.ImageSize.Width);
                    box.ImageSize = new XSize(box.ImageSize.Width * scale, box.ImageSize.Height * scale);
                }

                var contentHeight = box.ImageSize.Height + (box.Lines.Count * box.LineHeight);
                if (contentHeight <= 0 && (HasBorders(box.Style) || !box.Style.BackDrawingColor.IsEmpty))
                {
                    // An empty cell that shows borders or a colour keeps the height of one line.
                    contentHeight = box.LineHeight;
                }

                var needed = contentHeight > 0 ? contentHeight + (2 * PaddingY) : 0;
                var missing = needed;
                for (var r = box.Row; r < box.Row + box.RowSpan; r++)
                {
                    missing -= heights[r];
                }

                if (missing > 0)
                {
                    heights[box.Row + box.RowSpan - 1] += missing;
                }
            }

            // A table with a fixed height shares the spare height among its rows that show something.
            if (table.Height.IsFixed)
            {
                var spare = table.Height.ToPoints() - heights.Sum();
                var shown = heights.Count(h => h > 0);
                if (spare > 0)
                {
                    for (var r = 0; r < rowCount; r++)
                    {
                        if (heights[r] > 0 || shown == 0)
                        {
                            heights[r] += spare / (shown == 0 ? rowCount : shown);
                        }
                    }
                }
            }

            return heights;
        }

        private void DrawCell(CellBox box, double x, double cellTop, double width, double height)
        {
            var style = box.Style;
            if (!style.BackDrawingColor.IsEmpty)
            {
                items.Add(new FillItem(x, cellTop, width, height, style.BackDrawingColor));
            }

            var contentWidth = Math.Max(0, width - (2 * PaddingX));
            var blockHeight = box.ImageSize.Height + (box.Lines.Count * box.LineHeight);
            var contentTop = style.TextAlignVert == AlignVertEnum.Center
                ? cellTop + ((height - blockHeight) / 2)
                : cellTop + PaddingY;

            if (box.Cell.Picture != null && box.ImageSize.Width > 0)
            {
                var imageX = x + PaddingX + Offset(style.TextAlignHorz, contentWidth - box.ImageSize.Width);
                items.Add(new ImageItem(box.Cell.Picture, imageX, contentTop, box.ImageSize.Width, box.ImageSize.Height));
                contentTop += box.ImageSize.Height;
            }

            foreach (var line in box.Lines)
            {
                items.Add(new TextItem(line, box.Font, style.FontStrikeout, style.TextDrawingColor, x + PaddingX, contentTop, contentWidth, box.LineHeight, style.TextAlignHorz));
                contentTop += box.LineHeight;
            }

            var borders = style.Borders;
            AddBorder(borders.Top, x, cellTop, x + width, cellTop);
            AddBorder(borders.Bottom, x, cellTop + height, x + width, cellTop + height);
            AddBorder(borders.Left, x, cellTop, x, cellTop + height);
            AddBorder(borders.Right, x + width, cellTop, x + width, cellTop + height);
        }

        private void AddBorder(LineDef line, double x1, double y1, double x2, double y2)
        {
            if (line != null)
            {
                items.Add(new LineItem(x1, y1, x2, y2, line.Width.ToPoints(), line.Color));
            }
        }

        private static bool HasBorders(Style style)
        {
            var b = style.Borders;
            return b.Left != null || b.Right != null || b.Top != null || b.Bottom != null;
        }

        internal static double Offset(AlignHorzEnum align, double spare)
        {
            switch (align)
            {
                case AlignHorzEnum.Center:
                    return spare / 2;
                case AlignHorzEnum.Right:
                    return spare;
                default:
                    return 0;
            }
        }

        private static XSize NaturalSize(Picture picture)
        {
            // Pixels are taken at 96 per inch.
            using (var stream = new MemoryStream(picture.Png))
            {
                var info = SixLabors.ImageSharp.Image.Identify(stream);
                if (info == null)
                {
                    throw new InvalidDataException("The image cannot be read.");
                }

                return new XSize(info.Width * 72.0 / 96.0, info.Height * 72.0 / 96.0);
            }
        }

        private static string[] Paragraphs(string text) => text.Replace("\r\n", "\n").Split('\n', '\r');

        private double Measure(string text, XFont font)
        {
            text = document.ReplaceTags(text, NumberPlaceholder, NumberPlaceholder);
            return string.IsNullOrEmpty(text) ? 0 : measure.MeasureString(text, font).Width;
        }

        /// <summary>Splits the text into lines no wider than the width: at its line breaks, then between words, then inside words too long for a line.</summary>
        private List<string> Wrap(string text, XFont font, double width)
        {
            var lines = new List<string>();
            foreach (var paragraph in Paragraphs(text))
            {
                var rest = paragraph;
                while (Measure(rest, font) > width + Tolerance && rest.Length > 1)
                {
                    var cut = 0;
                    for (var i = rest.IndexOf(' ', 1); i > 0; i = rest.IndexOf(' ', i + 1))
                    {
                        if (rest[i - 1] == ' ')
                        {
                            continue;
                        }

                        if (Measure(rest.Substring(0, i), font) > width + Tolerance)
                        {
                            break;
                        }

                        cut = i;
                    }

                    if (cut == 0)
                    {
                        cut = 1;
                        while (cut < rest.Length - 1 && Measure(rest.Substring(0, cut + 1), font) <= width + Tolerance)
                        {
                            cut++;
                        }
                    }

                    lines.Add(rest.Substring(0, cut));
                    rest = rest.Substring(cut).TrimStart(' ');
                }

                lines.Add(rest);
            }

            return lines;
        }

        private sealed class CellBox
        {
            internal CellBox(TableCell cell, int rowSpan, int colSpan)
            {
                Cell = cell;
                RowSpan = rowSpan;
                ColSpan = colSpan;
            }

            internal TableCell Cell { get; }

            internal int Row => Cell.Row;

            internal int Col => Cell.Col;

            internal int RowSpan { get; }

            internal int ColSpan { get; }

            internal Style Style { get; set; }

            internal XFont Font { get; set; }

            internal double LineHeight { get; set; }

            internal XSize ImageSize { get; set; }

            internal List<string> Lines { get; set; }
        }
    }
}
