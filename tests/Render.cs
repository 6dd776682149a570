using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Brimerel.MIP.Reader.Reporting;
using C1.C1Preview;
using C1.WPF.Excel;
using OfficeOpenXml;
using UglyToad.PdfPig;
using Xunit;

// The report builders keep their settings in static fields, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ReportingTests
{
    /// <summary>
    /// Helpers that render one report section into XML, an Excel workbook or a PDF and read the
    /// result back.
    /// </summary>
    internal static class Render
    {
        private static bool displayOpen;

        /// <summary>
        /// Waits up to ten seconds for the X display that the Excel sections measure text on: a
        /// display that has just been started may refuse the first connection.
        /// </summary>
        public static void WaitForDisplay()
        {
            for (int attempt = 0; !displayOpen; attempt++)
            {
                try
                {
                    System.Drawing.Graphics.FromHwnd(IntPtr.Zero).Dispose();
                    displayOpen = true;
                }
                catch (NotSupportedException) when (attempt < 100)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Runs a section writer inside a Report element and returns the parsed document.
        /// </summary>
        public static XmlDocument Xml(Action<XmlWriter> write)
        {
            var text = new StringBuilder();
            using (var writer = XmlWriter.Create(text))
            {
                writer.WriteStartElement("Report");
                write(writer);
                writer.WriteEndElement();
            }

            var document = new XmlDocument();
            document.LoadXml(text.ToString());
            return document;
        }

        /// <summary>
        /// Runs a section writer on the first sheet of a new book, saves it as .xlsx and returns
        /// the sheet's cells as EPPlus reads them back, one line a row with tab-separated values.
        /// </summary>
        public static List<string> Excel(Action<XLSheet> write)
        {
            var book = new C1XLBook();
            write(book.Sheets[0]);
            using (var stream = ExportHelper.SaveAndReadTempExcelFile(book))
            using (var package = new ExcelPackage(new MemoryStream(stream.ToArray())))
            {
                var sheet = package.Workbook.Worksheets[1];
                var lines = new List<string>();
                for (int row = 1; row <= sheet.Dimension.End.Row; row++)
                {
                    var cells = new List<string>();
                    for (int col = 1; col <= sheet.Dimension.End.Column; col++)
                    {
                        cells.Add(Convert.ToString(sheet.Cells[row, col].Value));
                    }

                    lines.Add(string.Join("\t", cells).TrimEnd('\t'));
                }

                return lines;
            }
        }

        /// <summary>
        /// Runs a section writer on a new document, exports it to PDF and returns the text of each
        /// page.
        /// </summary>
        public static List<string> Pdf(Action<C1PrintDocument> write)
        {
            var doc = new C1PrintDocument();
            write(doc);
            using (var stream = ExportHelper.SaveAndReadTempPdfFile(doc))
            {
                return PdfText(stream.ToArray());
            }
        }

        public static List<string> PdfText(byte[] pdf)
        {
            var pages = new List<string>();
            using (var document = PdfDocument.Open(pdf))
            {
                foreach (var page in document.GetPages())
                {
                    pages.Add(string.Join(" ", page.GetWords()));
                }
            }

            return pages;
        }
    }
}
