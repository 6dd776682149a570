// Replacement for the commercial C1 document component (C1.C1Preview), written for this project:
// the look of a table cell (font, alignment, colours, borders).
//
// Colours come in as WPF colours but are kept as System.Drawing.Color, so that the class loads
// and renders under Mono, where WPF does not exist; only the colour setters touch WPF.
using DrawingColor = System.Drawing.Color;
using WpfColor = System.Windows.Media.Color;

namespace C1.C1Preview
{
    public enum AlignHorzEnum
    {
        Left,
        Center,
        Right
    }

    public enum AlignVertEnum
    {
        Top,
        Center
    }

    /// <summary>Font, alignment, colours and borders of a table cell.</summary>
    public class Style
    {
        internal const string DefaultFontName = "Arial";
        internal const float DefaultFontSize = 10f;

        private float? fontSize;

        internal Style()
        {
            Borders = new Borders();
            LineSpacing = 100f;
        }

        /// <summary>Font size in points; 10 when not set.</summary>
        public float FontSize
        {
            get => fontSize ?? DefaultFontSize;
            set => fontSize = value;
        }

        public bool FontBold { get; set; }

        public bool FontItalic { get; set; }

        public bool FontStrikeout { get; set; }

        /// <summary>Distance between text lines in percent of the font's line height.</summary>
        public float LineSpacing { get; set; }

        public AlignHorzEnum TextAlignHorz { get; set; }

        public AlignVertEnum TextAlignVert { get; set; }

        public Borders Borders { get; }

        public WpfColor TextColor
        {
            get => ColorConversion.ToWpf(TextDrawingColor);
            set => TextDrawingColor = ColorConversion.ToDrawing(value);
        }

        public WpfColor BackColor
        {
            get => ColorConversion.ToWpf(BackDrawingColor);
            set => BackDrawingColor = ColorConversion.ToDrawing(value);
        }

        /// <summary>Text colour; empty means black.</summary>
        internal DrawingColor TextDrawingColor { get; set; }

        /// <summary>Background colour; empty means none.</summary>
        internal DrawingColor BackDrawingColor { get; set; }

        /// <summary>The font size as set, or null when it was never set.</summary>
        internal float? FontSizeIfSet
        {
            get => fontSize;
            set => fontSize = value;
        }
    }

    /// <summary>The four border lines of a cell; null means no line.</summary>
    public class Borders
    {
        internal Borders()
        {
        }

        public LineDef Left { get; set; }

        public LineDef Right { get; set; }

        public LineDef Top { get; set; }

        public LineDef Bottom { get; set; }
    }

    /// <summary>A line: its width and colour.</summary>
    public class LineDef
    {
        public LineDef(Unit width, WpfColor color)
            : this(width, ColorConversion.ToDrawing(color))
        {
        }

        internal LineDef(Unit width, DrawingColor color)
        {
            Width = width;
            Color = color;
        }

        /// <summary>A thin black line.</summary>
        public static LineDef Default { get; } = new LineDef(Unit.LineWidth, DrawingColor.Black);

        /// <summary>A thick black line (0.5 mm).</summary>
        public static LineDef DefaultBold { get; } = new LineDef(new Unit(0.5, UnitTypeEnum.Millimeter), DrawingColor.Black);

        internal Unit Width { get; }

        internal DrawingColor Color { get; }
    }

    /// <summary>
    /// Converts WPF colours; kept apart so that only callers that really pass a WPF colour make the
    /// runtime load WPF.
    /// </summary>
    internal static class ColorConversion
    {
        internal static DrawingColor ToDrawing(WpfColor color) => DrawingColor.FromArgb(color.A, color.R, color.G, color.B);

        internal static WpfColor ToWpf(DrawingColor color) => WpfColor.FromArgb(color.A, color.R, color.G, color.B);
    }
}
