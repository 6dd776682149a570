// Replacement for the commercial C1 document component (C1.C1Preview.Export), written for this
// project: writes the laid out pages of a document as a PDF file through PdfSharpCore.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using DrawingColor = System.Drawing.Color;

namespace C1.C1Preview.Export
{
    /// <summary>Selects PDF as the format of <see cref="C1PrintDocument.Export"/>.</summary>
    public class PdfExportProvider
    {
        internal void Write(C1PrintDocument document, LayoutResult layout, string fileName)
        {
            var images = new Dictionary<Picture, XImage>();
            try
            {
                using (var pdf = new PdfDocument())
                {
                    pdf.Info.Title = document.Name ?? string.Empty;
                    var pageCount = layout.Pages.Count.ToString(CultureInfo.InvariantCulture);
                    for (var i = 0; i < layout.Pages.Count; i++)
                    {
                        var page = pdf.AddPage();
                        page.Width = XUnit.FromPoint(layout.PageWidth);
                        page.Height = XUnit.FromPoint(layout.PageHeight);
                        using (var gfx = XGraphics.FromPdfPage(page))
                        {
                            var pageNo = (i + 1).ToString(CultureInfo.InvariantCulture);
                            Draw(gfx, document, layout.Header, pageNo, pageCount, images);
                            Draw(gfx, document, layout.Pages[i], pageNo, pageCount, images);
                        }
                    }

                    using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                    {
                        pdf.Save(stream, false);
                    }
                }
            }
            finally
            {
                foreach (var image in images.Values)
                {
                    image.Dispose();
                }
            }
        }

        private static void Draw(XGraphics gfx, C1PrintDocument document, List<LayoutItem> items, string pageNo, string pageCount, Dictionary<Picture, XImage> images)
        {
            foreach (var item in items)
            {
                switch (item)
                {
                    case FillItem fill:
                        gfx.DrawRectangle(new XSolidBrush(ToXColor(fill.Color, DrawingColor.White)), fill.X, fill.Y, fill.Width, fill.Height);
                        break;
                    case LineItem line:
                        gfx.DrawLine(new XPen(ToXColor(line.Color, DrawingColor.Black), line.Width), line.X1, line.Y1, line.X2, line.Y2);
                        break;
                    case ImageItem image:
                        if (!images.TryGetValue(image.Picture, out var xImage))
                        {
                            var png = image.Picture.Png;
                            xImage = XImage.FromStream(() => new MemoryStream(png));
                            images.Add(image.Picture, xImage);
                        }

                        gfx.DrawImage(xImage, image.X, image.Y, image.Width, image.Height);
                        break;
                    case TextItem text:
                        DrawText(gfx, text, document.ReplaceTags(text.Text, pageNo, pageCount));
                        break;
                }
            }
        }

        private static void DrawText(XGraphics gfx, TextItem item, string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            var font = item.Font;
            var metrics = font.Metrics;
            var em = font.Size / metrics.UnitsPerEm;
            var width = gfx.MeasureString(text, font).Width;
            var x = item.X + DocumentLayout.Offset(item.Align, item.Width - width);

            // The line is centred in its line box, which is smaller than the font's when the line spacing is below 100 %.
            var baseline = item.Y + ((item.LineHeight - font.GetHeight()) / 2) + (metrics.Ascent * em);
            var color = ToXColor(item.Color, DrawingColor.Black);
            gfx.DrawString(text, font, new XSolidBrush(color), x, baseline, XStringFormats.BaseLineLeft);
            if (item.Strikeout)
            {
                var strikeY = baseline - (metrics.StrikethroughPosition * em);
                gfx.DrawLine(new XPen(color, Math.Max(0.3, metrics.StrikethroughThickness * em)), x, strikeY, x + width, strikeY);
            }
        }

        private static XColor ToXColor(DrawingColor color, DrawingColor whenEmpty)
        {
            var c = color.IsEmpty ? whenEmpty : color;
            return XColor.FromArgb(c.A, c.R, c.G, c.B);
        }
    }
}
