// Replacement for the commercial C1 spreadsheet component (C1.WPF.Excel), written for this project:
// a cell font.
using DrawingColor = System.Drawing.Color;
using MediaColor = System.Windows.Media.Color;

namespace C1.WPF.Excel
{
    public enum XLFontScript
    {
        Normal
    }

    public enum XLUnderlineStyle
    {
        None
    }

    /// <summary>An immutable font description: name, size in points, weight, style and colour.</summary>
    public class XLFont
    {
        public XLFont(string fontName, float fontSize, MediaColor color)
            : this(fontName, fontSize, false, false, false, XLFontScript.Normal, XLUnderlineStyle.None, ColorConversion.FromMedia(color))
        {
        }

        public XLFont(string fontName, float fontSize, bool bold, bool italic, bool strikeout, XLFontScript script, XLUnderlineStyle underline, MediaColor color)
            : this(fontName, fontSize, bold, italic, strikeout, script, underline, ColorConversion.FromMedia(color))
        {
        }

        internal XLFont(string fontName, float fontSize, bool bold, bool italic, bool strikeout, XLFontScript script, XLUnderlineStyle underline, DrawingColor color)
        {
            FontName = fontName;
            FontSize = fontSize;
            Bold = bold;
            Italic = italic;
            Strikeout = strikeout;
            Script = script;
            Underline = underline;
            DrawingColor = color;
        }

        public string FontName { get; }

        /// <summary>Size in points.</summary>
        public float FontSize { get; }

        /// <summary>Size in points (the same as FontSize).</summary>
        public float SizeInPoints => FontSize;

        public bool Bold { get; }

        public bool Strikeout { get; }

        public XLFontScript Script { get; }

        public XLUnderlineStyle Underline { get; }

        /// <summary>The text colour; transparent when the font sets none.</summary>
        public MediaColor Color => ColorConversion.ToMedia(DrawingColor);

        internal bool Italic { get; }

        /// <summary>The text colour as kept inside; Color.Empty when the font sets none.</summary>
        internal DrawingColor DrawingColor { get; }

        /// <summary>The default font of a new book: Arial 10 with no colour of its own.</summary>
        internal static XLFont CreateDefault()
        {
            return new XLFont("Arial", 10f, false, false, false, XLFontScript.Normal, XLUnderlineStyle.None, DrawingColor.Empty);
        }
    }
}
