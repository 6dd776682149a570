// Replacement for the commercial C1 spreadsheet component (C1.WPF.Excel), written for this project:
// conversion between the WPF colours callers pass and the System.Drawing colours kept inside.
using DrawingColor = System.Drawing.Color;
using MediaColor = System.Windows.Media.Color;

namespace C1.WPF.Excel
{
    /// <summary>
    /// The model keeps colours as System.Drawing.Color so that it loads where WPF does not run;
    /// only these methods touch the WPF type. A fully transparent colour (such as the default
    /// WPF Color) means "no colour" and becomes Color.Empty.
    /// </summary>
    internal static class ColorConversion
    {
        public static DrawingColor FromMedia(MediaColor color)
        {
            return color.A == 0 ? DrawingColor.Empty : DrawingColor.FromArgb(color.A, color.R, color.G, color.B);
        }

        public static MediaColor ToMedia(DrawingColor color)
        {
            return MediaColor.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
