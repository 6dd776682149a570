/*
 * Verifies and fills Excel workbooks that contain a metadata sheet with a fixed name, where each
 * row maps a session name and a step name to a target sheet and a start cell. ReadTemplate reads
 * those rows for both paths. Verification checks the sessions passed in, and their result-capable
 * steps, against the rows, and checks that every target sheet exists. It reports an incomplete
 * setup as false and a missing session, step or sheet as an exception. Export writes each mapped
 * step's combined results into its target sheet at the position CellToRowCol derives, then returns
 * the saved workbook as bytes.
 */
namespace Brimerel.MIP.Reader.Reporting
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Domain;
    using Platform.Domain;
    using Results;
    using C1.WPF.Excel;

    /// <summary>
    /// The class responsible for excel verification.
    /// </summary>
    public class ExcelVerification : IExcelVerificationProvider
    {
        #region Constants

        /// <summary>
        /// Name of the sheet holding the mapping rows; both verification and export find it by this
        /// exact name.
        /// </summary>
        private const string VERIFICATION_META_DATA_SHEET = "EB4B52EA-E629-4529";

        #endregion

        #region Public Methods

        /// <summary>
        /// Verifies the excel file.
        /// </summary>
        /// <param name="sessions">The sessions.</param>
        /// <param name="verificationFileStream">The verification file stream.</param>
        /// <returns>The verification value</returns>
        /// <exception cref="System.Exception">Thrown if no metadata sheet was found for verification</exception>
        public bool VerifyExcelFile(List<Platform.Domain.Session> sessions, byte[] verificationFileStream)
        {
            bool verified = false;

            C1XLBook book = new C1XLBook();
            MemoryStream stream = new MemoryStream(verificationFileStream);
            stream.Position = 0;
            // The workbook is read from the byte array alone, so the caller's bytes are never
            // written back.
            book.Load(stream);

            if (book.Sheets.Contains(VERIFICATION_META_DATA_SHEET))
            {
                verified = this.VerifySheet(sessions, book.Sheets[book.Sheets.IndexOf(VERIFICATION_META_DATA_SHEET)]);
            }
            else
            {
                // A workbook without the metadata sheet is an error, not a false result.
                throw new Exception(Reporting.VerificationErrorNoMetadataSheet);
            }

            return verified;
        }

        /// <summary>
        /// Exports the results.
        /// </summary>
        /// <param name="sessions">The sessions.</param>
        /// <param name="calcResults">The calculation results.</param>
        /// <param name="uiData">The UI data.</param>
        /// <param name="verificationFileStream">The verification file stream.</param>
        /// <param name="isDde">if set to <c>true</c> Export method was called in DDE Export Protocol</param>
        /// <returns>The filled workbook as bytes.</returns>
        public byte[] ExportResults(List<Platform.Domain.Session> sessions, IResultTree calcResults, ReportExportUiData uiData, byte[] verificationFileStream, bool isDde)
        {
            // Runs before any sheet is filled and replaces ExportHelper's static number formats,
            // laboratory data and IsDde flag; with null uiData only NumberFormat and IsDde change.
            ExportHelper.SaveUIData(uiData, isDde);

            C1XLBook book = new C1XLBook();
            MemoryStream stream = new MemoryStream(verificationFileStream);
            stream.Position = 0;
            book.Load(stream);

            // ReadTemplate yields nothing without the metadata sheet, so such a workbook is
            // returned with its content as loaded.
            foreach (SheetData sheetData in this.ReadTemplate(book))
            {
                Platform.Domain.Session session = null;
                foreach (Platform.Domain.Session s in sessions)
                {
                    // The row names its session by the whole session name.
                    if (s.Name == sheetData.SessionName)
                    {
                        session = s;
                        break;
                    }
                }

                // A row naming none of the given sessions is skipped; with duplicate session names
                // the first in the list wins.
                if (session != null)
                {
                    ReportExportType exportType = new ReportExportType()
                    {
                        Type = ExportReportType.CombinedResults,
                        ResultGuid = Guid.Empty,
                        ExportList = false,
                        ExportRows = true,
                        ExportTimes = false
                    };

                    ResultCollection resultCollection = new ResultCollection(true);
                    // The cast throws InvalidCastException when calcResults is another IResultTree
                    // implementation.
                    var resultNode = resultCollection.GetResultNode(sheetData.StepName, ((ResultDataStructures.ResultTree)calcResults).Children);
                    // A mapping row whose step has no result node is skipped without error, and
                    // its sheet keeps the template content. GetResultNode tells a miss by a null Step.
                    if (resultNode.Step != null)
                    {
                        resultCollection.InitializeCollections(resultNode);

                        foreach (XLSheet sheet in book.Sheets)
                        {
                            // Only the first sheet whose name matches exactly receives the
                            // results.
                            if (sheet.Name == sheetData.SheetName)
                            {
                                int letterIndex = 0;
                                int col = 0;
                                // For "C5" row is 4 and col becomes 2.
                                int row = this.CellToRowCol(sheetData, letterIndex, ref col);
                                ExportResults results = new ExportResults();
                                results.CreateResultsExport(session, exportType, sheet, resultNode, resultCollection.ResultsList, row, col, false, true, false);
                                break;
                            }
                        }
                    }
                }
            }

            // ExportHelper saves the book to a temporary .xlsx named after the current time,
            // copies it into this stream and deletes the file.
            using (MemoryStream memoryStream = ExportHelper.SaveAndReadTempExcelFile(book))
            {
                return memoryStream.ToArray();
            }
        }

        #endregion // Public Methods

        #region Private Methods
        /// <summary>
        /// Returns the zero-based row and adds the zero-based column to col. Letters (upper-cased)
        /// and digits are collected separately, and any other character, such as '$', is ignored.
        /// </summary>
        private int CellToRowCol(SheetData sheetData, int index, ref int col)
        {
            string chars = string.Empty;
            string nums = string.Empty;

            foreach (char c in sheetData.StartCell)
            {
                if (Char.IsLetter(c))
                {
                    chars += Char.ToUpper(c);
                }
                else if (Char.IsDigit(c))
                {
                    nums += c.ToString();
                }
            }

            int row = 0;
            if (!string.IsNullOrEmpty(nums))
            {
                // "C5" gives 4, a cell with no digits gives row 0, and "C0" gives -1;
                // Convert.ToInt16 throws OverflowException for numbers above 32767.
                row = Convert.ToInt16(nums) - 1;
            }

            foreach (char c in chars)
            {
                for (int i = 0; i < ExportHelper.ALPHABETS.Length; i++)
                {
                    if (ExportHelper.ALPHABETS[i].CompareTo(c) == 0)
                    {
                        // Taken for the first letter of a two-letter column, while col is still
                        // below 26: for "BA", "B" is found after one mismatch, so col becomes
                        // (1+1)*26 = 52 and index restarts at 0.
                        if (chars.Length > 1 && col < ExportHelper.ALPHABETS.Length)
                        {
                            col += (index + 1) * ExportHelper.ALPHABETS.Length;
                            index = 0;
                            break;
                        }
                        else
                        {
                            // For a single letter, or for the second letter, index counts the
                            // letters passed before the match: "BA" adds 0 and ends at 52, and
                            // "AB" gives 26+1 = 27.
                            col += index;
                        }
                    }
                    else
                    {
                        index++;
                    }
                }
            }

            return row;
        }

        /// <summary>
        /// Returns true only when every given session has rows, every result-capable step has
        /// exactly one row, and all rows are complete with existing target sheets. A null sheet, a
        /// book without rows, a session without steps or an incomplete row gives false.
        /// </summary>
        private bool VerifySheet(List<Platform.Domain.Session> sessions, XLSheet sheet)
        {
            if (sheet != null && sheet.Book != null)
            {
                List<SheetData> sheets = this.ReadTemplate(sheet.Book);

                if (sheets.Count > 0)
                {
                    foreach (Platform.Domain.Session session in sessions)
                    {
                        List<SheetData> result = new List<SheetData>();
                        foreach (SheetData sd in sheets)
                        {
                            if (session.Name == sd.SessionName)
                            {
                                result.Add(sd);
                            }
                        }

                        // Every session passed in must be named by at least one row, or
                        // verification throws.
                        if (result.Count > 0)
                        {
                            if (session.Protocol.Steps.Count() > 0)
                            {
                                foreach (Step step in session.Protocol.Steps.Where(x => x.CanHaveResults()).ToList())
                                {
                                    // SingleOrDefault throws InvalidOperationException when two
                                    // rows of this session name the same step.
                                    var s = result.SingleOrDefault(x => string.Compare(x.StepName, step.Name) == 0);
                                    // A missing row comes back as default(SheetData), whose
                                    // StepName is null.
                                    if (s.StepName == null)
                                    {
                                        throw new Exception(Reporting.VerificationErrorNoStepFound);
                                    }

                                    // The result list already holds only this session's rows, so
                                    // every one of them is checked, once for each result-capable
                                    // step.
                                    foreach (SheetData sData in result.Where(x => session.Name == x.SessionName).ToList())
                                    {
                                        // A row without a sheet name is left to the check for
                                        // incomplete rows below.
                                        if (sData.SheetName != null && sheet.Book.Sheets.IndexOf(sData.SheetName) == -1)
                                        {
                                            throw new Exception(string.Format(Reporting.VerificationErrorNoSheetFound, sData.SheetName));
                                        }
                                    }
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            throw new Exception(string.Format(Reporting.VerificationErrorNoSessionFound, session.Name));
                        }
                    }

                    // check, if anything unused still present in sheets info storage
                    foreach (SheetData sd in sheets)
                    {
                        // Incomplete rows make verification fail quietly: ReadTemplate keeps an
                        // empty cell of columns 1 to 3 as null.
                        if (sd.SessionName == null
                            || sd.StepName == null
                            || sd.SheetName == null
                            || sd.StartCell == null)
                        {
                            return false;
                        }
                        else if (!sheet.Book.Sheets.Contains(sd.SheetName))
                        {
                            // Rows naming sessions that were not passed in are reached here too;
                            // they are not rejected, only checked for completeness and for an
                            // existing sheet.
                            throw new Exception(string.Format(Reporting.VerificationErrorNoSheetFound, sd.SheetName));
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            // Also reached with an empty session list, as long as every row is complete.
            return true;
        }

        /// <summary>
        /// Each row of the metadata sheet whose first cell is non-empty becomes one mapping:
        /// session, step, target sheet and start cell in columns 0 to 3, an empty cell giving null.
        /// Other rows are ignored, and a book without the sheet gives an empty list.
        /// </summary>
        private List<SheetData> ReadTemplate(C1XLBook book)
        {
            // Returns -1 when the book has no metadata sheet, and the list then stays empty.
            int i = book.Sheets.IndexOf(ExcelVerification.VERIFICATION_META_DATA_SHEET);

            List<SheetData> resultTemplates = new List<SheetData>();

            if (i != -1)
            {
                XLSheet sheet = book.Sheets[i];
                for (int k = 0; k < sheet.Rows.Count; k++)
                {
                    // The session cell decides whether a row counts, so a row with an empty first
                    // cell is dropped even if the other cells are filled.
                    if (sheet[k, 0].Value != null)
                    {
                        SheetData data = new SheetData
                        {
                            SessionName = sheet[k, 0].Value.ToString(),
                            StepName = sheet[k, 1].Value?.ToString(),
                            SheetName = sheet[k, 2].Value?.ToString(),
                            StartCell = sheet[k, 3].Value?.ToString()
                        };
                        resultTemplates.Add(data);
                    }
                }
            }

            return resultTemplates;
        }

        #endregion

        #region Nested Structure

        /// <summary>
        /// A default instance has all four fields null, which VerifySheet uses to detect that no
        /// row matched a step.
        /// </summary>
        private struct SheetData
        {
            public string SessionName;
            public string StepName;
            public string SheetName;
            public string StartCell;
        }

        #endregion Nested Structure
    }
}
