/*
 * Turns measurement sessions and their report sections into Excel workbook bytes, either by
 * building a fresh workbook section by section or by filling measurement results into areas of a
 * user template. In the fresh-workbook path, GetSessionsAsByteArray calls GetExport, which writes
 * each requested section onto its own sheet (or stacks them in sheet 0), and the book is then
 * saved and read back as a byte array. In the template path, TryGetSessionsToTemplateAsByteArray
 * opens a copy of the template, and TryGetResultsToTemplate reads an index sheet through
 * TryGetResultLocations. It then pairs each index row with a measurement export by step name
 * (GetStepName) and writes results into the named rectangle. Both entry points store the UI data
 * before anything else and return an empty array when no export type is requested.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using C1.WPF.Excel;
using OfficeOpenXml;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Reporting;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.Domain.Resources;
using Brimerel.MIP.Reader.Reporting.AuditTrail;
using Brimerel.MIP.Reader.Reporting.General;
using Brimerel.MIP.Reader.Reporting.Instrument;
using Brimerel.MIP.Reader.Reporting.Layout;
using Brimerel.MIP.Reader.Reporting.Protocol;
using Brimerel.MIP.Reader.Reporting.Results;
using Brimerel.MIP.Reader.Reporting.RunLog;
using Brimerel.MIP.Reader.Reporting.Session;
using Brimerel.MIP.Reader.Reporting.Signatures;
using Brimerel.MIP.Reader.Reporting.Summary;

namespace Brimerel.MIP.Reader.Reporting
{
  /// <summary>
  /// Adds section-by-section and template-driven export on top of the platform's Excel export, and
  /// serves as the reader's Excel provider.
  /// </summary>
  public class ExcelExport : Platform.Reporting.ExcelExport, Brimerel.MIP.Reader.Domain.IExcelProvider
    {
        /// <summary>
        /// Writes one section per entry of exportTypes, in list order, into book. With saveRows
        /// false each section gets its own sheet; with saveRows true every section is appended
        /// below the rows already in sheet 0. Every section reads sessions[0], so sessions must
        /// hold at least one session.
        /// </summary>
        public static void GetExport(List<Platform.Domain.Session> sessions, IList<AuditTrailSession> auditTrailSessions, IList<SessionSignature> sessionSignatures, ISessionService platformSessionService, List<ReportExportType> exportTypes, ReportExportUiData uiData, IList<ExecutionLog> runLog, IResultTree calcResults, SummaryResponse summaryResponse, C1XLBook book, bool saveRows = false)
        {

            for (var k = 0; k < exportTypes.Count; k++)
            {

                string sheetName = string.Empty;

                // Non-measurement sections are first named after their enum value, cut to
                // ExportHelper.EXCELSHEETMAXLENGTH characters. Measurement sections can repeat, so
                // they are named "_" plus their one-based position in two digits, e.g. the entry
                // at k = 2 becomes "_03".
                if (exportTypes[k].Type.ToString().CompareTo(ExportReportType.Measurement.ToString()) != 0)
                {
                    if (exportTypes[k].Type.ToString().Length < ExportHelper.EXCELSHEETMAXLENGTH)
                    {
                        sheetName = exportTypes[k].Type.ToString();
                    }
                    else
                    {
                        sheetName = exportTypes[k].Type.ToString().Substring(0, ExportHelper.EXCELSHEETMAXLENGTH);
                    }
                }
                else
                {
                    sheetName = string.Format("_{0}", (k + 1).ToString("D2"));
                }

                // A new book already holds one sheet, so the first section reuses and renames it,
                // and each later section adds a new sheet, unless saveRows writes all into sheet 0.
                if (k > 0 && !saveRows)
                {
                    book.Sheets.Add(sheetName);
                }
                else if (k == 0)
                {
                    book.Sheets[k].Name = sheetName;
                }
                     
                // With saveRows the target is always sheet 0. Otherwise it is the last sheet: the
                // one just added, or sheet 0 when k is 0.
                var sheetIndex = 0;

                if (!saveRows)
                {
                    sheetIndex = (book.Sheets.Count) - 1;
                }

                // Every case passes a start row of 0 for a fresh sheet, or sheet 0's current row
                // count with saveRows, so stacked sections follow one another. With saveRows each
                // renaming case overwrites sheet 0's name, so it ends up named after the last
                // renaming section.
                switch (exportTypes[k].Type)
                {
                    case ExportReportType.General:
                        // Sections other than Measurement replace the provisional sheet name with
                        // their localized tree-view caption.
                        book.Sheets[sheetIndex].Name = Reader_Domain.ReportTreeViewGeneralSectionNode;
                        ExportGeneral.CreateGeneralExport(book.Sheets[sheetIndex], uiData,saveRows ? book.Sheets[0].Rows.Count : 0);
                        break;

                    case ExportReportType.Session:
                        book.Sheets[sheetIndex].Name = Reader_Domain.ReportTreeViewSessionSectionNode;
                        ExportSession.CreateSessionExport(sessions[0], book.Sheets[sheetIndex], uiData, saveRows? book.Sheets[0].Rows.Count : 0);
                        break;

                    case ExportReportType.Instrument:
                        book.Sheets[sheetIndex].Name = Reader_Domain.ReportTreeViewIntrumentSectionNode;
                        ExportInstrumentInfo.CreateSessionExport(sessions[0], book.Sheets[sheetIndex], saveRows ? book.Sheets[0].Rows.Count : 0);
                        break;

                    case ExportReportType.Protocol:
                        book.Sheets[sheetIndex].Name = Reader_Domain.ReportTreeViewProtocolSectionNode;
                        ExcelProtocol.CreateProtocolExport(sessions[0], book.Sheets[sheetIndex], saveRows ? book.Sheets[0].Rows.Count : 0);
                        break;

                    case ExportReportType.Log:
                        book.Sheets[sheetIndex].Name = Reader_Domain.ReportTreeViewLogSectionNode;
                        ExportRunLog.CreateSessionExport(sessions[0], book.Sheets[sheetIndex], runLog, platformSessionService, saveRows ? book.Sheets[0].Rows.Count : 0);
                        break;

                    case ExportReportType.Measurement:
                        // Builds a result collection from the node whose id is this entry's
                        // ResultGuid. calcResults must be a ResultTree, or the as-cast yields null
                        // and reading Children throws.
                        var tmpResults = new ResultCollection(true);
                        var rNode = tmpResults.GetResultNode(exportTypes[k].ResultGuid, (calcResults as ResultDataStructures.ResultTree).Children);
                        tmpResults.InitializeCollections(rNode);

                        var exportResult = new ExportResults();

                        // This case does not rename, so the sheet keeps the "_NN" name chosen
                        // above.
                        exportResult.CreateResultsExport(sessions[0], exportTypes[k], book.Sheets[sheetIndex], rNode, tmpResults.ResultsList, saveRows ? book.Sheets[0].Rows.Count : 0, 0, true, false, saveRows);
                        break;

                    case ExportReportType.Audit:
                        book.Sheets[sheetIndex].Name = Reader_Domain.ReportTreeViewAuditSectionNode;
                        ExportAuditTrail.CreateSessionExport(auditTrailSessions, book.Sheets[sheetIndex], saveRows ? book.Sheets[0].Rows.Count : 0);
                        break;

                    case ExportReportType.Signature:
                        book.Sheets[sheetIndex].Name = Reader_Domain.ReportTreeViewSignatureSectionNode;
                        ExportSignatures.CreateSessionExport(sessionSignatures, book.Sheets[sheetIndex], saveRows ? book.Sheets[0].Rows.Count : 0);
                        break;

                    case ExportReportType.Layout:
                        book.Sheets[sheetIndex].Name = Reader_Domain.ReportTreeViewLayoutSectionNode;
                        ExcelLayout.CreateLayoutExport(sessions[0], book.Sheets[sheetIndex], saveRows ? book.Sheets[0].Rows.Count : 0);
                        break;

                    case ExportReportType.Summary:
                        book.Sheets[sheetIndex].Name = Reader_Domain.ReportTreeViewResultsSummarySectionNode;
                        // The summary writes its table first and the columns are auto-sized
                        // afterwards, so the widths fit the written content.
                        var summaryTable = new Summary.Summary(sessions[0], summaryResponse, book.Sheets[sheetIndex]);
                        summaryTable.ExtractResultsSummary(saveRows ? book.Sheets[0].Rows.Count : 0, !saveRows);
                        ExportHelper.AutoSizeColumns(book.Sheets[sheetIndex], null);
                        break;
                }
            }
        }

        /// <summary>
        /// Passes null export types, so the overload only stores the (null) UI data and returns an
        /// empty array.
        /// </summary>
        public override byte[] GetSessionsAsByteArray(IDomainTypeCatalog catalog, List<Platform.Domain.Session> sessions,
            IList<AuditTrailSession> auditTrailSessions, IList<SessionSignature> sessionSignatures, ISessionService platformSessionService)
        {
            return GetSessionsAsByteArray(catalog, sessions, auditTrailSessions, sessionSignatures, platformSessionService, null, null, null, null, null, false);
        }

        /// <summary>
        /// Returns true with the filled template's bytes only when every index entry was placed. On
        /// failure it returns false with errorMsg set by the template logic. When exportTypes is
        /// null or empty, it returns false with a null errorMsg.
        /// </summary>
        public bool TryGetSessionsToTemplateAsByteArray(IDomainTypeCatalog catalog, List<Platform.Domain.Session> sessions,
            IList<AuditTrailSession> auditTrailSessions, IList<SessionSignature> sessionSignatures,
            List<ReportExportType> exportTypes, ReportExportUiData uiData, IList<ExecutionLog> runLog, IResultTree calcResults, SummaryResponse summaryResponse,
            bool isDde, string templateFilePath,
            out byte[] sessionsByteArray, out string errorMsg)
        {
            var result = false;
            errorMsg = null;
            // Starts empty so callers always get a non-null array, even on failure.
            sessionsByteArray = new byte[0];

            // Save the UI data
            ExportHelper.SaveUIData(uiData, isDde);

            // Generate the export file
            if (exportTypes?.Count > 0)
            {
                // The timestamp keeps temporary file names from colliding between exports made at
                // different times.
                var currentTime = DateTime.Now.ToString(ExportHelper.TEMPFILEDATEFORMAT);
                var tempFilePath = System.IO.Path.GetTempPath() + "temporarySkanitExport " + currentTime + ".xlsx";
                var templateFile = new FileInfo(templateFilePath);
                // EPPlus creates the package from the template's contents and writes it to the
                // temporary path, leaving the template file itself untouched.
                using (var package = new ExcelPackage(new FileInfo(tempFilePath), templateFile))
                {
                    if (TryGetResultsToTemplate(sessions, exportTypes, calcResults, package, out errorMsg))
                    {
                        package.Save();
                        // The saved file is read back whole into memory, because the bytes are
                        // what the caller receives.
                        using (var memoryStream = new MemoryStream())
                        using (var fileStream = File.OpenRead(tempFilePath))
                        {
                            fileStream.CopyTo(memoryStream);
                            sessionsByteArray = memoryStream.ToArray();
                            result = true;
                        }

                        // Deletion happens after both streams are disposed, since the open read
                        // stream would otherwise still hold the file.
                        File.Delete(tempFilePath);
                    }
                }
            }
            return result;
        }       

        /// <summary>
        /// Builds a new C1 workbook with saveRows left false, so each requested section lands on
        /// its own sheet, then converts it to bytes through a temporary save.
        /// </summary>
        public byte[] GetSessionsAsByteArray(IDomainTypeCatalog catalog, List<Platform.Domain.Session> sessions,
            IList<AuditTrailSession> auditTrailSessions, IList<SessionSignature> sessionSignatures, ISessionService platformSessionService,
            List<ReportExportType> exportTypes, ReportExportUiData uiData, IList<ExecutionLog> runLog, IResultTree calcResults, SummaryResponse summaryResponse, bool isDde)
        {

            var excelByteArray = new byte[0];
            // Save the UI data
            ExportHelper.SaveUIData(uiData, isDde);
            // Generate the export file
            if ((exportTypes != null) && (exportTypes.Count > 0))
            {
                using (var outXlBook = new C1XLBook())
                {
                    GetExport(sessions, auditTrailSessions, sessionSignatures, platformSessionService, exportTypes, uiData, runLog, calcResults, summaryResponse, outXlBook);
                    using (var memStream = ExportHelper.SaveAndReadTempExcelFile(outXlBook))
                        excelByteArray = memStream.ToArray();
                    // Clears the book's contents once the bytes have been copied out, before the
                    // book is disposed.
                    outXlBook.Clear();
                }
            }
            return excelByteArray;
        }

        /// <summary>
        /// Works like the EPPlus overload below, but addresses C1 sheets by zero-based index. For
        /// each index target it finds the first sheet with exactly the target's name. It then
        /// writes the first measurement export whose step name matches the target into that
        /// target's rectangle.
        /// </summary>
        private bool TryGetResultsToTemplate(List<Platform.Domain.Session> sessions, List<ReportExportType> exportTypes, IResultTree calcResults, C1XLBook book, out string errorMsg)
        {
            var measurementResultsExportTypes = exportTypes.Where(t => t.Type == ExportReportType.Measurement).ToList();
            var result = TryGetResultLocations(book, out var targets, out errorMsg);
            if (result)
            {
                foreach (var target in targets)
                {
                    for(int i = 0; i < book.Sheets.Count; i++)
                    {
                        var sheet = book.Sheets[i];
                        if(sheet.Name == target.TargetWorksheetName)
                        {
                            foreach(var exportType in measurementResultsExportTypes)
                            {
                                // Targets whose step matches no measurement export, or whose sheet
                                // does not exist, are passed over, and result stays true.
                                if(target.StepName == GetStepName(sessions, exportType.ResultGuid))
                                {
                                    var tmpResults = new ResultCollection(true);
                                    var rNode = tmpResults.GetResultNode(exportType.ResultGuid, (calcResults as ResultDataStructures.ResultTree).Children);
                                    tmpResults.InitializeCollections(rNode);

                                    var exportResult = new ExportResults();

                                    result = exportResult.TryCreateResultsExportToArea(sessions[0], exportType, sheet, rNode, tmpResults.ResultsList,
                                        target.TopLeft.Item1,
                                        target.TopLeft.Item2,
                                        target.BottomRight.Item1,
                                        target.BottomRight.Item2);
                                    if (result)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        // One area that cannot hold its results stops the whole
                                        // fill, and the message names that step.
                                        errorMsg = string.Format(Reader_Domain.ExcelTemplateErrorInsufficientSpace, target.StepName);
                                        return false;
                                    }
                                }
                            }
                            // Only the first sheet carrying the target's name is used.
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Fills a template package target by target. Each index row is matched to the measurement
        /// export whose protocol or result step has the same name, and those results go into the
        /// rectangle from TopLeft to BottomRight. Success moves on to the next target; a failed
        /// placement returns false at once with an insufficient-space message. Targets without a
        /// matching sheet or export are skipped.
        /// </summary>
        private bool TryGetResultsToTemplate(List<Platform.Domain.Session> sessions, List<ReportExportType> exportTypes, IResultTree calcResults, ExcelPackage package, out string errorMsg)
        {
            var measurementResultsExportTypes = exportTypes.Where(t => t.Type == ExportReportType.Measurement).ToList();
            var result = TryGetResultLocations(package, out var targets, out errorMsg);
            if (result)
            {
                foreach (var target in targets)
                {
                    foreach(ExcelWorksheet sheet in package.Workbook.Worksheets)
                    {
                        if (sheet.Name == target.TargetWorksheetName)
                        {
                            foreach (var exportType in measurementResultsExportTypes)
                            {
                                if (target.StepName == GetStepName(sessions, exportType.ResultGuid))
                                {
                                    var tmpResults = new ResultCollection(true);
                                    var rNode = tmpResults.GetResultNode(exportType.ResultGuid, (calcResults as ResultDataStructures.ResultTree).Children);
                                    tmpResults.InitializeCollections(rNode);

                                    var exportResult = new ExportResults();

                                    result = exportResult.TryCreateResultsExportToArea(sessions[0], exportType, sheet, rNode, tmpResults.ResultsList,
                                        target.TopLeft.Item1,
                                        target.TopLeft.Item2,
                                        target.BottomRight.Item1,
                                        target.BottomRight.Item2);
                                    if (result)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        errorMsg = string.Format(Reader_Domain.ExcelTemplateErrorInsufficientSpace, target.StepName);
                                        return false;
                                    }
                                }
                            }
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Looks up the step that owns resultGuid, session by session in list order, checking
        /// protocol steps before result steps in each session. Returns the first name found, or
        /// null when no session knows the id. Target step names are never blank, so a null here
        /// never matches a target.
        /// </summary>
        private string GetStepName(List<Platform.Domain.Session> sessions, Guid resultGuid)
        {
            foreach(var session in sessions)
            {
                var protocol = session.GetProtocolStep(resultGuid);
                if(protocol is not null)
                {
                    return protocol.Name;
                }
                var result = session.GetResultStep(resultGuid);
                if(result is not null)
                {
                    return result.Name;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads placement targets from the first sheet whose name matches the index-sheet name
        /// case-insensitively. Row 0 is a header; each later row holds step name, worksheet name,
        /// top-left cell and bottom-right cell in columns 0 to 3. Parsing is all-or-nothing: any
        /// bad row clears targets and returns false with a specific message.
        /// </summary>
        private bool TryGetResultLocations(C1XLBook book, out List<MeasurementResultsTargetLocation> targets, out string errorMsg)
        {
            targets = new List<MeasurementResultsTargetLocation>();
            foreach (XLSheet sheet in book.Sheets)
            {
                // checks for index sheet first
                if (sheet.Name.ToLower() == "SkanIt AutoLoading Index".ToLower())
                {
                    // skips header
                    for(int row = 1; row < sheet.Rows.Count; row++)
                    {
                        XLCell step = sheet.GetCell(row, 0);
                        XLCell targetWS = sheet.GetCell(row, 1);
                        XLCell targetTL = sheet.GetCell(row, 2);
                        XLCell targetBR = sheet.GetCell(row, 3);

                        // A row missing any of the four cells ends parsing with the missing-data
                        // message.
                        if (step is not null && targetWS is not null && targetTL is not null && targetBR is not null)
                        {
                            var target = MeasurementResultsTargetLocation.GetMeasurementResultsTargetLocation(step.Text, targetWS.Text, targetTL.Text, targetBR.Text);
                            if(target is null)
                            {
                                errorMsg = Reader_Domain.ExcelTemplateErrorInvalidData;
                                targets.Clear();
                                return false;
                            }
                            // A rectangle must not run backwards in rows or columns, e.g. a
                            // top-left row of 10 with a bottom-right row of 3 is rejected.
                            if(target.TopLeft.Item1 > target.BottomRight.Item1 || target.TopLeft.Item2 > target.BottomRight.Item2)
                            {
                                errorMsg = Reader_Domain.ExcelTemplateErrorCoordinateMismatch;
                                targets.Clear();
                                return false;
                            }
                            targets.Add(target);
                        }
                        else
                        {
                            errorMsg = Reader_Domain.ExcelTemplateErrorMissingData;
                            targets.Clear();
                            return false;
                        }
                    }
                    // An index sheet with only a header yields the missing-locations message.
                    if (targets.Any())
                    {
                        errorMsg = null;
                        return true;
                    }
                    else
                    {
                        errorMsg = Reader_Domain.ExcelTemplateErrorMissingLocations;
                        targets.Clear();
                        return false;
                    }
                }
            }
            // Reached only when no sheet has the index name.
            errorMsg = Reader_Domain.ExcelTemplateErrorMissingAutoLoadingIndexSheet;
            targets.Clear();
            return false;
        }

        /// <summary>
        /// Does the same as the C1 overload, with EPPlus's one-based addressing: the header is row
        /// 1 and data runs from row 2 in columns 1 to 4.
        /// </summary>
        private bool TryGetResultLocations(ExcelPackage package, out List<MeasurementResultsTargetLocation> targets, out string errorMsg)
        {
            targets = new List<MeasurementResultsTargetLocation>();
            foreach (ExcelWorksheet sheet in package.Workbook.Worksheets)
            {
                // checks for index sheet first
                if (sheet.Name.ToLower() == "SkanIt AutoLoading Index".ToLower())
                {
                    // skips header
                    for (int row = 2; row <= (sheet.Dimension?.Rows ?? 0); row++)
                    {
                        var step = sheet.Cells[row, 1];
                        var targetWS = sheet.Cells[row, 2];
                        var targetTL = sheet.Cells[row, 3];
                        var targetBR = sheet.Cells[row, 4];

                        // EPPlus returns a range object even for empty cells, so emptiness is
                        // judged by a null Value.
                        if (step.Value is not null && targetWS.Value is not null && targetTL.Value is not null && targetBR.Value is not null)
                        {
                            // Passes false so cell references become one-based coordinates that
                            // match EPPlus Cells indexing.
                            var target = MeasurementResultsTargetLocation.GetMeasurementResultsTargetLocation(step.Text, targetWS.Text, targetTL.Text, targetBR.Text,false);
                            if (target is null)
                            {
                                errorMsg = Reader_Domain.ExcelTemplateErrorInvalidData;
                                targets.Clear();
                                return false;
                            }
                            if (target.TopLeft.Item1 > target.BottomRight.Item1 || target.TopLeft.Item2 > target.BottomRight.Item2)
                            {
                                errorMsg = Reader_Domain.ExcelTemplateErrorCoordinateMismatch;
                                targets.Clear();
                                return false;
                            }
                            targets.Add(target);
                        }
                        else
                        {
                            errorMsg = Reader_Domain.ExcelTemplateErrorMissingData;
                            targets.Clear();
                            return false;
                        }
                    }
                    if (targets.Any())
                    {
                        errorMsg = null;
                        return true;
                    }
                    else
                    {
                        errorMsg = Reader_Domain.ExcelTemplateErrorMissingLocations;
                        targets.Clear();
                        return false;
                    }
                }
            }
            errorMsg = Reader_Domain.ExcelTemplateErrorMissingAutoLoadingIndexSheet;
            targets.Clear();
            return false;
        }

        /// <summary>
        /// One index-sheet row: the step whose results it receives, the target sheet's name, and
        /// the rectangle corners as (row, column) pairs. The type can only be created through its
        /// factory, which validates the row.
        /// </summary>
        private class MeasurementResultsTargetLocation
        {
            private MeasurementResultsTargetLocation(string stepName, string targetWorksheetName, Tuple<int, int> topLeft, Tuple<int, int> bottomRight)
            {
                StepName = stepName;
                TargetWorksheetName = targetWorksheetName;
                TopLeft = topLeft;
                BottomRight = bottomRight;
            }

            public string StepName
            {
                get;
                private set;
            }

            public string TargetWorksheetName
            {
                get;
                private set;
            }

            public Tuple<int, int> TopLeft
            {
                get;
                private set;
            }

            public Tuple<int, int> BottomRight
            {
                get;
                private set;
            }

            /// <summary>
            /// Returns null when either name is blank or either corner fails to parse. The indexing
            /// flag is handed to the cell parser, which decides whether the coordinates come out
            /// zero-based or one-based. Item1 of each corner is the row and Item2 the column.
            /// </summary>
            public static MeasurementResultsTargetLocation GetMeasurementResultsTargetLocation(string stepName, string targetWorksheetName, string topLeftCell, string bottomRightCell, bool zeroBasedIndexing = true)
            {
                if(string.IsNullOrWhiteSpace(stepName) || string.IsNullOrWhiteSpace(targetWorksheetName))
                {
                    return null;
                }
                Tuple<int, int> topLeft;
                if (CommonHelpers.TryGetCellLocation(topLeftCell, out var row, out var col, zeroBasedIndexing))
                {
                    topLeft = new Tuple<int, int>(row, col);
                }
                else
                {
                    return null;
                }
                Tuple<int, int> bottomRight;
                // Reuses the row and col variables from the top-left parse, which are already
                // copied into topLeft.
                if (CommonHelpers.TryGetCellLocation(bottomRightCell, out row, out col, zeroBasedIndexing))
                {
                    bottomRight = new Tuple<int, int>(row, col);
                }
                else
                {
                    return null;
                }
                return new MeasurementResultsTargetLocation(stepName, targetWorksheetName, topLeft, bottomRight);
            }
        }
    }
}
