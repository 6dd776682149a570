// Replacement for the commercial C1 document component (C1.C1Preview), written for this project:
// what the layout hands to the PDF export: per page, texts, fills, lines and images in points from
// the page's top left corner.
using System.Collections.Generic;
using System.Drawing;
using PdfSharpCore.Drawing;

namespace C1.C1Preview
{
    /// <summary>The pages of a laid out document and the header drawn on each of them.</summary>
    internal sealed class LayoutResult
    {
        internal LayoutResult(double pageWidth, double pageHeight, List<LayoutItem> header, List<List<LayoutItem>> pages)
        {
            PageWidth = pageWidth;
            PageHeight = pageHeight;
            Header = header;
            Pages = pages;
        }

        internal double PageWidth { get; }

        internal double PageHeight { get; }

        internal List<LayoutItem> Header { get; }

        internal List<List<LayoutItem>> Pages { get; }
    }

    internal abstract class LayoutItem
    {
    }

    /// <summary>One line of text in a box of the given width, aligned in it when drawn (after the page tags are replaced).</summary>
    internal sealed class TextItem : LayoutItem
    {
        internal TextItem(string text, XFont font, bool strikeout, Color color, double x, double y, double width, double lineHeight, AlignHorzEnum align)
        {
            Text = text;
            Font = font;
            Strikeout = strikeout;
            Color = color;
            X = x;
            Y = y;
            Width = width;
            LineHeight = lineHeight;
            Align = align;
        }

        internal string Text { get; }

        internal XFont Font { get; }

        internal bool Strikeout { get; }

        internal Color Color { get; }

        internal double X { get; }

        internal double Y { get; }

        internal double Width { get; }

        internal double LineHeight { get; }

        internal AlignHorzEnum Align { get; }
    }

    internal sealed class FillItem : LayoutItem
    {
        internal FillItem(double x, double y, double width, double height, Color color)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
            Color = color;
        }

        internal double X { get; }

        internal double Y { get; }

        internal double Width { get; }

        internal double Height { get; }

        internal Color Color { get; }
    }

    internal sealed class LineItem : LayoutItem
    {
        internal LineItem(double x1, double y1, double x2, double y2, double width, Color color)
        {
            X1 = x1;
            Y1 = y1;
            X2 = x2;
            Y2 = y2;
            Width = width;
            Color = color;
        }

        internal double X1 { get; }

        internal double Y1 { get; }

        internal double X2 { get; }

        internal double Y2 { get; }

        internal double Width { get; }

        internal Color Color { get; }
    }

    internal sealed class ImageItem : LayoutItem
    {
        internal ImageItem(Picture picture, double x, double y, double width, double height)
        {
            Picture = picture;
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        internal Picture Picture { get; }

        internal double X { get; }

        internal double Y { get; }

        internal double Width { get; }

        internal double Height { get; }
    }
}
