/*
 * Produces a text export by first building an Excel workbook with the shared Excel export and
 * saving it to a temporary .xlsx file. That file is then opened in an Excel instance through
 * NetOffice and saved again as text. The text file is read back into memory, and both temporary
 * files are deleted before the bytes are returned. UI data is saved before the export types are
 * checked.
 */
using System;
using Brimerel.MIP.Reader.Domain;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using System.IO;

namespace Brimerel.MIP.Reader.Reporting
{
    public class TxtExport : Brimerel.MIP.Reader.Domain.ITxtProvider
    {
        /// <summary>
        /// Short overload: with no export types there is nothing to write, and an empty array is
        /// returned.
        /// </summary>
        public byte[] GetSessionsAsByteArray(IDomainTypeCatalog catalog, List<Platform.Domain.Session> sessions, IList<AuditTrailSession> auditTrailSessions, IList<SessionSignature> sessionSignatures, ISessionService platformSessionService)
        {
            return GetSessionsAsByteArray(catalog, sessions, auditTrailSessions, sessionSignatures, platformSessionService, null, null, null, null, null, false);
        }



        /// <summary>
        /// Returns null, so this provider reads nothing back from text.
        /// </summary>
        public ExportData GetExportData(string xml)
        {
            return null;
         }

    public byte[] GetSessionsAsByteArray(IDomainTypeCatalog catalog, List<Platform.Domain.Session> sessions, IList<AuditTrailSession> auditTrailSessions, IList<SessionSignature> sessionSignatures, 
        ISessionService platformSessionService, List<ReportExportType> exportTypes, ReportExportUiData uiData, IList<ExecutionLog> runLog, IResultTree calcResults,
        SummaryResponse summaryResponse,bool isDde)
        {
            ExportHelper.SaveUIData(uiData, isDde);
            
            // Create temporary excel export
            string datetime = DateTime.Now.ToString(ExportHelper.TEMPFILEDATEFORMAT); 
            // Both paths share one timestamp, so the .xlsx and .txt files of a call differ only in
            // their extension.
            string xlsxPath = Path.GetTempPath() + "temporarySkanitExport " + datetime + ".xlsx";
            string pathToSave = Path.GetTempPath() + "temporarySkanitExport " + datetime + ".txt";
            
             

            if (exportTypes != null && exportTypes.Count > 0)
            {
                C1.WPF.Excel.C1XLBook newBook = new C1.WPF.Excel.C1XLBook();

                
                ExcelExport.GetExport(sessions, auditTrailSessions, sessionSignatures, platformSessionService, exportTypes, uiData, runLog, calcResults, 
                    summaryResponse,newBook,true);
                // The workbook must be on disk before Excel opens it below.
                newBook.Save(xlsxPath);

            }
            else
            {
                return new byte[0];
            }

            // Export as .txt 
            
            NetOffice.ExcelApi.Application excelApplic = new NetOffice.ExcelApi.Application();
            try
            {
                NetOffice.ExcelApi.Workbook workBook = excelApplic.Workbooks.Open(xlsxPath);
                // xlCurrentPlatformText makes Excel write the workbook in its text format for the
                // current platform.
                workBook.SaveAs(pathToSave, NetOffice.ExcelApi.Enums.XlFileFormat.xlCurrentPlatformText);
                // Passing false closes the workbook without saving it again, which leaves the text
                // file just written.
                workBook.Close(false, pathToSave);
            }
            finally
            {
                // Quit and Dispose release the COM instance, also when opening or saving throws;
                // skipping them leaves an Excel process running.
                excelApplic.Quit();
                excelApplic.Dispose();
            }
            
            
            // Get Byte Array
            using (MemoryStream memstream = new MemoryStream())
            {
                using (FileStream fstream = File.OpenRead(pathToSave))
                {
                    fstream.CopyTo(memstream);
                }
                // Delete tempfile
                File.Delete(xlsxPath);
                File.Delete(pathToSave);

                // The file contents stay in the memory stream after the files are deleted, so the
                // array still holds the full text.
                return memstream.ToArray();
            }
        }




    }

}
