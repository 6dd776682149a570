// Replacement for the commercial C1 document component (C1.C1Preview), written for this project:
// the document: its body, page layout and header, saving and loading, and export to PDF.
using System;
using System.IO;
using C1.C1Preview.Export;

namespace C1.C1Preview
{
    /// <summary>
    /// A document whose body objects are laid out one below another on A4 pages, with a page header
    /// on every page. Texts may hold the tags <c>PageNo</c> and <c>PageCount</c> written between
    /// <see cref="TagOpenParen"/> and <see cref="TagCloseParen"/>; they are replaced by the page
    /// number and the number of pages.
    /// </summary>
    public class C1PrintDocument
    {
        private LayoutResult generatedPages;

        public C1PrintDocument()
            : this(null)
        {
        }

        public C1PrintDocument(string name)
        {
            Name = name;
            Body = new RenderArea();
            Body.SetDocument(this);
            PageLayout = new PageLayout(this);
            FontProcessingOptions = new FontProcessingOptions();
            TagOpenParen = "[";
            TagCloseParen = "]";
        }

        /// <summary>The objects laid out on the pages, one below another.</summary>
        public RenderArea Body { get; }

        public PageLayout PageLayout { get; }

        public string TagOpenParen { get; set; }

        public string TagCloseParen { get; set; }

        public FontProcessingOptions FontProcessingOptions { get; }

        /// <summary>The document's name (the title of the exported PDF); may be null.</summary>
        internal string Name { get; set; }

        /// <summary>Writes the whole document (settings, header, body, images) to the stream.</summary>
        public void Save(Stream stream)
        {
            DocumentSerializer.Save(this, stream);
        }

        /// <summary>Replaces this document's content and settings with a document written by <see cref="Save"/>.</summary>
        public void Load(Stream stream)
        {
            DocumentSerializer.Load(this, stream);
            ClearGeneratedPages();
        }

        /// <summary>
        /// Lays out the pages and writes them to the file. With <paramref name="overwrite"/> false an
        /// existing file is left alone and an <see cref="IOException"/> is thrown.
        /// </summary>
        public void Export(string fileName, PdfExportProvider exportProvider, OutputRange range, bool overwrite)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("A file name is required.", nameof(fileName));
            }

            if (exportProvider == null)
            {
                throw new ArgumentNullException(nameof(exportProvider));
            }

            if (!overwrite && File.Exists(fileName))
            {
                throw new IOException("The file already exists: " + fileName);
            }

            generatedPages = DocumentLayout.Build(this);
            exportProvider.Write(this, generatedPages, fileName);
        }

        /// <summary>Drops the pages laid out by the last export.</summary>
        public void ClearGeneratedPages()
        {
            generatedPages = null;
        }

        /// <summary>Removes the body's objects and the page header.</summary>
        public void Clear()
        {
            ClearGeneratedPages();
            Body.Children.Clear();
            PageLayout.PageHeader = null;
        }

        /// <summary>Replaces a page number tag and a page count tag in a text.</summary>
        internal string ReplaceTags(string text, string pageNo, string pageCount)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(TagOpenParen) || text.IndexOf(TagOpenParen, StringComparison.Ordinal) < 0)
            {
                return text;
            }

            return text
                .Replace(TagOpenParen + "PageNo" + TagCloseParen, pageNo)
                .Replace(TagOpenParen + "PageCount" + TagCloseParen, pageCount);
        }
    }
}
