// Replacement for the commercial C1 document component (C1.C1Preview), written for this project:
// font and output options. PdfSharpCore always embeds the subset of each font that is used, which
// is what the only values here ask for.
namespace C1.C1Preview
{
    public enum FontHandling
    {
        Embed
    }

    public enum EmbeddedFontsGlyphsBuildMode
    {
        SubsetFont
    }

    /// <summary>Which pages are exported.</summary>
    public enum OutputRange
    {
        All
    }

    /// <summary>How fonts are written into exported files.</summary>
    public class FontProcessingOptions
    {
        internal FontProcessingOptions()
        {
        }

        public FontHandling FontHandling { get; set; }

        public EmbeddedFontsGlyphsBuildMode EmbeddedFontsGlyphsBuildMode { get; set; }
    }
}
