// Replacement for the commercial C1 spreadsheet component (C1.WPF.Excel), written for this project:
// the workbook, which loads and saves real .xlsx files through EPPlus.
using System;
using System.IO;

namespace C1.WPF.Excel
{
    /// <summary>
    /// A workbook: an ordered list of sheets and a default font. A new book holds one empty sheet.
    /// </summary>
    public class C1XLBook : IDisposable
    {
        /// <summary>Twips (1/1440 inch) in one screen pixel at 96 DPI.</summary>
        internal const int TwipsPerPixel = 15;

        public C1XLBook()
        {
            Sheets = new XLSheetCollection(this);
            Clear();
        }

        public XLSheetCollection Sheets { get; }

        /// <summary>The font of cells whose style sets none (Arial 10 in a new book).</summary>
        public XLFont DefaultFont { get; internal set; }

        /// <summary>Converts screen pixels (96 DPI) to twips, the unit of column widths.</summary>
        public static int PixelsToTwips(double pixels)
        {
            return (int)Math.Round(pixels * TwipsPerPixel);
        }

        /// <summary>Replaces the book's content with the workbook read from an .xlsx stream.</summary>
        public void Load(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            XlsxFile.Load(this, stream);
        }

        /// <summary>Writes the book to an .xlsx file, replacing any file at that path.</summary>
        public void Save(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            XlsxFile.Save(this, fileName);
        }

        /// <summary>Returns the book to the state of a new book: one empty sheet.</summary>
        public void Clear()
        {
            DefaultFont = XLFont.CreateDefault();
            Sheets.RemoveAll();
            Sheets.Add("Sheet1");
        }

        public void Dispose()
        {
            Sheets.RemoveAll();
        }
    }
}
