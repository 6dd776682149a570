using System;
using System.Collections.Generic;
using System.Xml;
using C1.C1Preview;
using C1.WPF.Excel;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Reader.Reporting.General
{
    /// <summary>
    /// This class is used for export General Database Store generation.
    /// </summary>
    internal static class ExportGeneral
    {
        /// <summary>
        /// Creates general region export to excel.
        /// </summary>
        /// <param name="sheet">Excel sheet.</param>
        /// <param name="uiData">This structure contains all messages general category.</param>
        /// <param name="row">First row position.</param>
        public static void CreateGeneralExport(XLSheet sheet, ReportExportUiData uiData, int row = 0)
        {
            // Default settings: labels translated and a value indent of 3 tabs.
            BaseGeneral.Initialize();

            Dictionary<int, Tuple<Tuple<string, string>, Tuple<int, int>>> generalCategory = BaseGeneral.ProcessGeneralInfo(uiData);

            // row is passed by reference and comes back as the row after the last one written, so
            // the blank spacer lands directly beneath the section.
            ExportHelper.GeneralExcelExport(sheet, ref row, generalCategory, true);

            // Add one line row after general category export.
            sheet[row, 0].Value = " ";
        }

        /// <summary>
        /// Creates general region export to pdf.
        /// </summary>
        /// <param name="doc">PDF document.</param>
        /// <param name="uiData">This structure contains all messages general category.</param>
        public static void CreateGeneralExport(C1PrintDocument doc, ReportExportUiData uiData)
        {
            BaseGeneral.Initialize();

            Dictionary<int, Tuple<Tuple<string, string>, Tuple<int, int>>> generalCategory = BaseGeneral.ProcessGeneralInfo(uiData);

            ExportHelper.GeneralPdfExport(doc, 1, generalCategory, true, true);
        }

        /// <summary>
        /// Creates general region export to XML.
        /// </summary>
        /// <param name="writer">XML Writer.</param>
        /// <param name="uiData">This structure contains all messages general category.</param>
        public static void CreateGeneralExport(XmlWriter writer, ReportExportUiData uiData)
        {
            // No translation, so XML holds the resource keys and the English True/False instead of
            // localized text.
            BaseGeneral.Initialize(false);

            Dictionary<int, Tuple<Tuple<string, string>, Tuple<int, int>>> generalCategory = BaseGeneral.ProcessGeneralInfo(uiData);

            ExportHelper.GeneralXmlExport(writer, 0, generalCategory);
        }
    }
}
