// Stand-in for automation of the Excel program (NetOffice.ExcelApi), written for this project.
// The Excel program is not on these machines: workbooks are opened with EPPlus, and saving as
// text writes the active sheet's displayed cell texts, tab-separated, as Excel does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using NetOffice.ExcelApi.Enums;
using OfficeOpenXml;

namespace NetOffice.ExcelApi
{
    /// <summary>
    /// The Excel program.
    /// </summary>
    public class Application : IDisposable
    {
        public Application()
        {
            Workbooks = new Workbooks();
        }

        public Workbooks Workbooks { get; }

        /// <summary>
        /// Closes the workbooks still open and ends the program.
        /// </summary>
        public void Quit()
        {
            Workbooks.CloseAll();
        }

        public void Dispose()
        {
            Workbooks.CloseAll();
        }
    }

    public class Workbooks
    {
        private readonly List<Workbook> open = new List<Workbook>();

        /// <summary>
        /// Opens an .xlsx file; a file that does not exist throws, as Excel does.
        /// </summary>
        public Workbook Open(string filename)
        {
            if (!File.Exists(filename))
            {
                throw new FileNotFoundException(string.Format("'{0}' could not be found.", filename), filename);
            }

            var workbook = new Workbook(this, new ExcelPackage(new FileInfo(filename)));
            open.Add(workbook);
            return workbook;
        }

        internal void Remove(Workbook workbook)
        {
            open.Remove(workbook);
        }

        internal void CloseAll()
        {
            foreach (Workbook workbook in open.ToList())
            {
                workbook.Close(false, null);
            }
        }
    }

    /// <summary>
    /// An open workbook.
    /// </summary>
    public class Workbook
    {
        private readonly Workbooks owner;
        private ExcelPackage package;

        internal Workbook(Workbooks owner, ExcelPackage package)
        {
            this.owner = owner;
            this.package = package;
        }

        /// <summary>
        /// Saves the workbook in the given format; text formats write only the active sheet.
        /// </summary>
        public void SaveAs(string filename, XlFileFormat fileFormat)
        {
            ExcelWorkbook workbook = package.Workbook;
            ExcelWorksheet sheet = workbook.Worksheets.Count == 0 ? null : workbook.Worksheets[workbook.View.ActiveTab + 1];
            var text = new StringBuilder();
            if (sheet != null && sheet.Dimension != null)
            {
                for (int row = 1; row <= sheet.Dimension.End.Row; row++)
                {
                    var cells = new List<string>();
                    for (int col = 1; col <= sheet.Dimension.End.Column; col++)
                    {
                        cells.Add(Quote(sheet.Cells[row, col].Text));
                    }

                    while (cells.Count > 0 && cells[cells.Count - 1].Length == 0)
                    {
                        cells.RemoveAt(cells.Count - 1);
                    }

                    text.Append(string.Join("\t", cells)).Append("\r\n");
                }
            }

            File.WriteAllText(filename, text.ToString(), Encoding.Default);
        }

        /// <summary>
        /// Closes the workbook; it is saved to filename first when saveChanges is set.
        /// </summary>
        public void Close(bool saveChanges, string filename)
        {
            if (package == null)
            {
                return;
            }

            if (saveChanges && !string.IsNullOrEmpty(filename))
            {
                package.SaveAs(new FileInfo(filename));
            }

            package.Dispose();
            package = null;
            owner.Remove(this);
        }

        /// <summary>
        /// A cell text as Excel writes it to text: in quotes, with quotes doubled, when it holds a
        /// tab, a line break or a quote.
        /// </summary>
        private static string Quote(string text)
        {
            if (text.IndexOfAny(new[] { '\t', '\r', '\n', '"' }) < 0)
            {
                return text;
            }

            return "\"" + text.Replace("\"", "\"\"") + "\"";
        }
    }
}
