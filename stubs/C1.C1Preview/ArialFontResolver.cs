// Replacement for the commercial C1 document component (C1.C1Preview), written for this project:
// gives PdfSharpCore the font files for the reports' font "arial" (Liberation Sans, which has
// Arial's metrics, or Arial itself where it is installed).
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharpCore.Drawing;
using PdfSharpCore.Fonts;
using PdfSharpCore.Pdf;

namespace C1.C1Preview
{
    internal sealed class ArialFontResolver : IFontResolver
    {
        private const string FamilyName = "Arial";

        // Regular, bold, italic, bold italic.
        private static readonly string[] FaceNames = { "Arial", "Arial-Bold", "Arial-Italic", "Arial-BoldItalic" };
        private static readonly string[] LiberationFiles = { "LiberationSans-Regular.ttf", "LiberationSans-Bold.ttf", "LiberationSans-Italic.ttf", "LiberationSans-BoldItalic.ttf" };
        private static readonly string[] ArialFiles = { "arial.ttf", "arialbd.ttf", "ariali.ttf", "arialbi.ttf" };
        private static readonly string[] LiberationFolders = { "/usr/share/fonts/truetype/liberation", "/usr/share/fonts/liberation", "/usr/share/fonts/liberation-sans" };

        private static readonly object Sync = new object();
        private static readonly Dictionary<(double Size, bool Bold, bool Italic), XFont> Fonts = new Dictionary<(double Size, bool Bold, bool Italic), XFont>();
        private static bool installed;

        public string DefaultFontName => FamilyName;

        /// <summary>A font of the report family; every family name is served by the same faces.</summary>
        internal static XFont GetFont(double size, bool bold, bool italic)
        {
            lock (Sync)
            {
                if (!installed)
                {
                    try
                    {
                        GlobalFontSettings.FontResolver = new ArialFontResolver();
                    }
                    catch (InvalidOperationException)
                    {
                        // Fonts were already used in this process through another resolver; keep it.
                    }

                    installed = true;
                }

                var key = (size, bold, italic);
                if (!Fonts.TryGetValue(key, out var font))
                {
                    var style = (bold ? XFontStyle.Bold : XFontStyle.Regular) | (italic ? XFontStyle.Italic : XFontStyle.Regular);
                    font = new XFont(FamilyName, size, style, new XPdfFontOptions(PdfFontEncoding.Unicode));
                    Fonts.Add(key, font);
                }

                return font;
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            return new FontResolverInfo(FaceNames[(isBold ? 1 : 0) + (isItalic ? 2 : 0)]);
        }

        public byte[] GetFont(string faceName)
        {
            var index = Array.IndexOf(FaceNames, faceName);
            if (index < 0)
            {
                throw new ArgumentException("Unknown font face " + faceName + ".", nameof(faceName));
            }

            foreach (var folder in LiberationFolders)
            {
                var path = Path.Combine(folder, LiberationFiles[index]);
                if (File.Exists(path))
                {
                    return File.ReadAllBytes(path);
                }
            }

            var windowsFonts = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
            if (!string.IsNullOrEmpty(windowsFonts) && File.Exists(Path.Combine(windowsFonts, ArialFiles[index])))
            {
                return File.ReadAllBytes(Path.Combine(windowsFonts, ArialFiles[index]));
            }

            throw new FileNotFoundException("No font file for " + faceName + ": install Liberation Sans (Debian package fonts-liberation) or Arial.", LiberationFiles[index]);
        }
    }
}
