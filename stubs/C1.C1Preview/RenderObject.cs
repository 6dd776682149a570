// Replacement for the commercial C1 document component (C1.C1Preview), written for this project:
// the objects a document body is made of (areas, texts, images) and their common base.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using DrawingColor = System.Drawing.Color;
using WpfColor = System.Windows.Media.Color;

namespace C1.C1Preview
{
    public enum BreakEnum
    {
        None,
        Page
    }

    /// <summary>How an object wider than the page is split; this library never splits sideways.</summary>
    public enum SplitBehaviorEnum
    {
        Never
    }

    /// <summary>Something that is laid out in a document: a table, an area, a text or an image.</summary>
    public abstract class RenderObject
    {
        private C1PrintDocument document;

        internal RenderObject()
        {
            Width = Unit.Parent;
            Height = Unit.Auto;
        }

        /// <summary>The width; by default the width of the parent, <see cref="Unit.Auto"/> for the content's width.</summary>
        public Unit Width { get; set; }

        /// <summary>The height; <see cref="Unit.Auto"/> (the default) for the content's height.</summary>
        public Unit Height { get; set; }

        /// <summary><see cref="BreakEnum.Page"/> starts the object on a new page.</summary>
        public BreakEnum BreakBefore { get; set; }

        /// <summary><see cref="BreakEnum.Page"/> starts whatever follows the object on a new page.</summary>
        public BreakEnum BreakAfter { get; set; }

        public SplitBehaviorEnum SplitHorzBehavior { get; set; }

        /// <summary>The document the object was made for or has been added to; null if neither.</summary>
        public C1PrintDocument Document => document ?? Parent?.Document;

        internal RenderObject Parent { get; set; }

        internal void SetDocument(C1PrintDocument value) => document = value;
    }

    /// <summary>The children of an area or of the document body, laid out one below another.</summary>
    public class RenderObjectCollection : Collection<RenderObject>
    {
        private readonly RenderObject owner;

        internal RenderObjectCollection(RenderObject owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, RenderObject item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            item.Parent = owner;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, RenderObject item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            item.Parent = owner;
            base.SetItem(index, item);
        }
    }

    /// <summary>A container whose children are laid out one below another.</summary>
    public class RenderArea : RenderObject
    {
        public RenderArea()
        {
            Children = new RenderObjectCollection(this);
        }

        public RenderObjectCollection Children { get; }
    }

    /// <summary>A paragraph of text in one font and colour, wrapped to the available width.</summary>
    public class RenderText : RenderObject
    {
        public RenderText(string text, Font font)
            : this(text, font, DrawingColor.Empty)
        {
        }

        public RenderText(string text, Font font, WpfColor textColor)
            : this(text, font, ColorConversion.ToDrawing(textColor))
        {
        }

        private RenderText(string text, Font font, DrawingColor textColor)
        {
            if (font == null)
            {
                throw new ArgumentNullException(nameof(font));
            }

            Text = text ?? string.Empty;
            FontName = font.Name;
            FontSize = font.SizeInPoints;
            FontBold = font.Bold;
            FontItalic = font.Italic;
            FontStrikeout = font.Strikeout;
            TextColor = textColor;
        }

        /// <summary>Used when a saved document is loaded.</summary>
        internal RenderText()
        {
            Text = string.Empty;
            FontName = Style.DefaultFontName;
            FontSize = Style.DefaultFontSize;
        }

        internal string Text { get; set; }

        internal string FontName { get; set; }

        internal float FontSize { get; set; }

        internal bool FontBold { get; set; }

        internal bool FontItalic { get; set; }

        internal bool FontStrikeout { get; set; }

        /// <summary>Text colour; empty means black.</summary>
        internal DrawingColor TextColor { get; set; }
    }

    /// <summary>A picture, drawn at its own size or smaller when it does not fit.</summary>
    public class RenderImage : RenderObject
    {
        public RenderImage(Image image)
        {
            if (image == null)
            {
                throw new ArgumentNullException(nameof(image));
            }

            Picture = new Picture(image);
        }

        internal RenderImage(Picture picture)
        {
            Picture = picture;
        }

        internal Picture Picture { get; }
    }

    /// <summary>
    /// An image held as PNG bytes (for saving and for the PDF), taken when the image is given, so
    /// that the caller may dispose of the image or its stream afterwards.
    /// </summary>
    internal sealed class Picture
    {
        private Image image;

        internal Picture(Image image)
        {
            this.image = image;
            using (var stream = new MemoryStream())
            {
                image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                Png = stream.ToArray();
            }
        }

        internal Picture(byte[] png)
        {
            Png = png;
        }

        /// <summary>The image given, or one made from the PNG bytes of a loaded document.</summary>
        internal Image Image => image ?? (image = Image.FromStream(new MemoryStream(Png)));

        internal byte[] Png { get; }
    }
}
