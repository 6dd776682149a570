// Replacement for the commercial C1 document component (C1.C1Preview), written for this project:
// the page format and the page header of a document.
using System;
using System.Drawing.Printing;

namespace C1.C1Preview
{
    /// <summary>The page settings and the header repeated at the top of every page.</summary>
    public class PageLayout
    {
        private readonly C1PrintDocument document;
        private RenderObject pageHeader;

        internal PageLayout(C1PrintDocument document)
        {
            this.document = document;
            PageSettings = new PageSettings();
        }

        public PageSettings PageSettings { get; }

        /// <summary>Drawn at the top of every page, above the body; null for none.</summary>
        public RenderObject PageHeader
        {
            get => pageHeader;
            set
            {
                pageHeader = value;
                if (value != null && value.Document == null)
                {
                    value.SetDocument(document);
                }
            }
        }
    }

    /// <summary>Paper, orientation and margins.</summary>
    public class PageSettings
    {
        private const double A4ShortSideMm = 210;
        private const double A4LongSideMm = 297;

        private PaperKind paperKind = PaperKind.A4;

        internal PageSettings()
        {
            LeftMargin = TopMargin = RightMargin = BottomMargin = Unit.FromMillimeters(15);
        }

        public bool Landscape { get; set; }

        /// <summary>The paper; only A4 is supported.</summary>
        public PaperKind PaperKind
        {
            get => paperKind;
            set => paperKind = value == PaperKind.A4 ? value : throw new NotSupportedException("Only A4 paper is supported.");
        }

        public Unit LeftMargin { get; set; }

        public Unit TopMargin { get; set; }

        public Unit RightMargin { get; set; }

        public Unit BottomMargin { get; set; }

        /// <summary>The page height in millimetres for the paper and orientation.</summary>
        public Unit Height => Unit.FromMillimeters(Landscape ? A4ShortSideMm : A4LongSideMm);

        internal double WidthInPoints => Unit.FromMillimeters(Landscape ? A4LongSideMm : A4ShortSideMm).ToPoints();

        internal double HeightInPoints => Height.ToPoints();
    }
}
