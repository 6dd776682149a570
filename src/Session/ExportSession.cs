/*
 * Exports the session summary to Excel, PDF or XML by running BaseSession with per-target settings
 * and passing the table to the matching ExportHelper writer.
 */
using System.Xml;
using C1.WPF.Excel;
using C1.C1Preview;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Reader.Reporting.Session
{
    internal static class ExportSession
    {
        public static void CreateSessionExport(Platform.Domain.Session session, XLSheet sheet, ReportExportUiData uiData, int row = 0)
        {
            BaseSession.Initialize(session, true, 3, 80);
            var sessionInfo = BaseSession.ProcessSessionInfo(session, uiData);
            // row comes back moved past the written entries; a single space goes on that row
            // before the columns are auto-sized.
            ExportHelper.GeneralExcelExport(sheet, ref row, sessionInfo);

            sheet[row, 0].Value = " ";
            ExportHelper.AutoSizeColumns(sheet);
        }

        public static void CreateSessionExport(Platform.Domain.Session session, C1PrintDocument doc, ReportExportUiData uiData)
        {
            // The PDF wraps the description at 45 characters instead of 80.
            BaseSession.Initialize(session, true, 3, 45);
            var sessionInfo = BaseSession.ProcessSessionInfo(session, uiData);
            ExportHelper.GeneralPdfExport(doc, 1, sessionInfo);
        }

        public static void CreateSessionExport(Platform.Domain.Session session, XmlWriter writer, ReportExportUiData uiData)
        {
            // Translations are off, so labels stay as resource keys.
            BaseSession.Initialize(session, false, 3, 80);
            var sessionInfo = BaseSession.ProcessSessionInfo(session, uiData);
            ExportHelper.GeneralXmlExport(writer, 0, sessionInfo);
        }
    }
}
