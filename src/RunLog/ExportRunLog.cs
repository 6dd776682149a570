/*
 * Writes the BaseRunLog table to an Excel sheet, a PDF print document or an XML writer, with one
 * overload per target. Each overload calls Initialize, then ProcessSessionInfo, and sorts entries
 * by Item1: a non-empty label other than "Title" is the section heading, "Title" is the column
 * header, and an empty label is a log line. Excel and PDF lay these out as rows of time, event and
 * message. XML opens an element for the heading and writes each log as an attribute-only Log
 * element inside it.
 */
using System.Collections.Generic;
using System.Xml;
using C1.WPF.Excel;
using C1.C1Preview;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Reader.Reporting.RunLog
{
    internal static class ExportRunLog
    {
        #region Excel
        /// <summary>
        /// Writing starts at row and moves down one row per entry, or two after the heading.
        /// </summary>
        public static void CreateSessionExport(Platform.Domain.Session session, XLSheet sheet, 
            IList<ExecutionLog> runLog, ISessionService platformSessionService, int row = 0)
        {
            BaseRunLog.Initialize(session);
            var sessionInfo = BaseRunLog.ProcessSessionInfo(session, runLog, platformSessionService);

            var locstartHorz = row;
            foreach (var kv in sessionInfo)
            {
                // The heading goes into column 0 and is followed by a blank row.
                if (!string.IsNullOrEmpty(kv.Value.Item1) && kv.Value.Item1.CompareTo("Title") != 0)
                {
                    sheet[locstartHorz, 0].Value = kv.Value.Item1;
                    locstartHorz++;
                    locstartHorz++;
                }
                else
                {
                    // Header and log lines share columns 1 to 3; the header row also gets a thin
                    // bottom border across columns 1 to 4.
                    sheet[locstartHorz, 1].Value = kv.Value.Item2.Time;
                    sheet[locstartHorz, 2].Value = kv.Value.Item2.Event;
                    sheet[locstartHorz, 3].Value = kv.Value.Item2.Message;

                    if (kv.Value.Item1.CompareTo("Title") == 0)
                    {
                        for (int i = 1; i <= 4; i++)
                        {
                            var cellStyle = new XLStyle(sheet.Book);
                            cellStyle.BorderBottom = XLLineStyleEnum.Thin;
                            sheet[locstartHorz, i].Style = cellStyle;
                        }
                    }
                    locstartHorz++;
                }
            }
            sheet[locstartHorz, 0].Value = " ";
            // Columns are auto-sized only after all content is in place.
            ExportHelper.AutoSizeColumns(sheet);
        }
        #endregion

        #region PDF
        /// <summary>
        /// Table rows start at 1, column 2 stays empty, and event and message are wrapped at 60
        /// characters.
        /// </summary>
        public static void CreateSessionExport(Platform.Domain.Session session, C1PrintDocument doc, 
            IList<ExecutionLog> runLog, ISessionService platformSessionService)
        {
            BaseRunLog.Initialize(session);
            var sessionInfo = BaseRunLog.ProcessSessionInfo(session, runLog, platformSessionService);
            var renderTable = new RenderTable();
            renderTable.Width = Unit.Auto;
            renderTable.ColumnSizingMode = TableSizingModeEnum.Auto;
            var cellRow = 1;
            var wrap = 60;
            foreach (var kv in sessionInfo)
            {
                if (!string.IsNullOrEmpty(kv.Value.Item1) && kv.Value.Item1.CompareTo("Title") != 0)
                {
                    // The heading uses the main title font, and the row after it becomes a blank
                    // spacer, so the next entry lands two rows down.
                    renderTable.Cells[cellRow, 0].Text = kv.Value.Item1;
                    renderTable.Cells[cellRow, 0].Style.FontSize = ExportHelper.MAINTITLEFONTSIZE;
                    cellRow++;
                    renderTable.Cells[cellRow, 0].Text = " ";
                }
                else if (kv.Value.Item1.CompareTo("Title") == 0)
                {
                    renderTable.Cells[cellRow, 1].Text = kv.Value.Item2.Time;
                    // Header texts are indented by two spaces and log texts by three, with
                    // matching smaller fonts.
                    renderTable.Cells[cellRow, 3].Text = ExportHelper.TruncateWithBreaks($"  {kv.Value.Item2.Event}", wrap, false, true);
                    renderTable.Cells[cellRow, 4].Text = ExportHelper.TruncateWithBreaks($"  {kv.Value.Item2.Message}", wrap, false, true);
                    for (int i = 1; i <= 4; i++)
                    {
                        renderTable.Cells[cellRow, i].Style.FontSize = ExportHelper.TITLEFONTSIZE;
                    }
                }
                else
                {
                    renderTable.Cells[cellRow, 1].Text = kv.Value.Item2.Time;
                    renderTable.Cells[cellRow, 3].Text = ExportHelper.TruncateWithBreaks($"   {kv.Value.Item2.Event}", wrap, false, true);
                    renderTable.Cells[cellRow, 4].Text = ExportHelper.TruncateWithBreaks($"   {kv.Value.Item2.Message}", wrap, false, true);
                    for (int i = 1; i <= 4; i++)
                    {
                        renderTable.Cells[cellRow, i].Style.FontSize = ExportHelper.FONTSIZE;
                    }
                }
                cellRow++;
            }
            // A blank cell follows the last entry before the table is added to the document body.
            renderTable.Cells[cellRow, 0].Text = " ";
            renderTable.Cells[cellRow++, 0].Text = " ";
            doc.Body.Children.Add(renderTable);
        }
        #endregion

        #region Xml
        /// <summary>
        /// Translations are off here, so the heading element takes the raw resource key as its
        /// name.
        /// </summary>
        public static void CreateSessionExport(Platform.Domain.Session session, XmlWriter writer, IList<ExecutionLog> runLog,
            ISessionService platformSessionService)
        {
            BaseRunLog.Initialize(session, false);
            var sessionInfo = BaseRunLog.ProcessSessionInfo(session, runLog, platformSessionService);
            var outerMostTag = 0;
            foreach (var kv in sessionInfo)
            {
                // The header entry matches neither branch and writes nothing.
                if (!string.IsNullOrEmpty(kv.Value.Item1) && kv.Value.Item1.CompareTo("Title") != 0)
                {
                    writer.WriteStartElement(kv.Value.Item1);
                    outerMostTag++;
                }
                else if (kv.Value.Item1.CompareTo("Title") != 0)
                {
                    //logdata object
                    writer.WriteStartElement("Log");
                    writer.WriteAttributeString("entrytime", kv.Value.Item2.Time);
                    writer.WriteAttributeString("event", kv.Value.Item2.Event);
                    writer.WriteAttributeString("information", kv.Value.Item2.Message);
                    writer.WriteEndElement();
                }
            }
            // Closes each heading element opened above, so every Log element ends up nested inside
            // it.
            for (; outerMostTag > 0; outerMostTag--)
            {
                writer.WriteEndElement();
            }
        }
        #endregion
    }
}
