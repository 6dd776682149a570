/*
 * Renders the session's protocol into one auto-sized RenderTable and appends that table to the
 * document body. A title row comes first, then the header entries from BaseProtocol.ProtocolHeader
 * on every second row, then the process steps from BaseProtocol.ProcessProtocols on one row each.
 * BaseProtocol.Initialize is called with the session before either dictionary is read. Each
 * dictionary value carries a label and a value text, together with the table columns they go into.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using C1.C1Preview;
using Resources = Brimerel.MIP.Reader.Domain.Resources;

namespace Brimerel.MIP.Reader.Reporting.Protocol
{
    using Session = Brimerel.MIP.Platform.Domain.Session;

    /// <summary>
    /// static helper class to Export Typical Well Protocol  to PDf
    /// </summary>
    internal static class PdfProtocol
    {
        #region static methods

        /// <summary>
        /// Create PDF Protocol Export
        /// </summary>
        /// <param name="session">Session containing the protocol</param>
        /// <param name="doc">type C1PrintDocument the protocol will be printed into</param>
        public static void CreateProtocolExport(Session session, C1PrintDocument doc)
        {
            // pre selection of pdf elements
            int currentRow = 1;
            int currentCol = 0;

            // header of the Element
            RenderTable table = new RenderTable();
            table.Width = Unit.Auto;
            table.ColumnSizingMode = TableSizingModeEnum.Auto;
            // The title sits in row 1 and spans five columns, and row 2 holds a blank so that the
            // header starts below a gap.
            table.Cells[currentRow, currentCol].Style.FontSize = ExportHelper.MAINTITLEFONTSIZE;
            table.Cells[currentRow, currentCol].SpanCols = 5;
            table.Cells[currentRow, currentCol].Text = Resources.Reader_Domain.ReportTreeViewProtocolSectionNode;
            table.Cells[currentRow + 1, currentCol].Text = " ";
            currentRow++;

            BaseProtocol.Initialize(session, true, 3);
            Dictionary<int, Tuple<Tuple<string, string>, Tuple<int, int>>> dictionaryProtocolHead = BaseProtocol.ProtocolHeader(session);
            Dictionary<Tuple<Tuple<int, bool>, StepType>, Tuple<Tuple<string, string>, Tuple<int, int>>> dictionaryProtocolProcess = BaseProtocol.ProcessProtocols(session);

            foreach (KeyValuePair<int, Tuple<Tuple<string, string>, Tuple<int, int>>> protocol in dictionaryProtocolHead)
                {
                // Header entries advance two rows each, so with currentRow at 2 the first entry
                // lands on row 4 and the next on row 6, leaving a blank line between entries.
                currentRow = currentRow + 2;
                // A label in a column divisible by 3 is a heading and gets the title font; an
                // empty label puts a blank into column 0 so that the row still has content.
                if (protocol.Value.Item2.Item1 % 3 == 0 && !string.IsNullOrEmpty(protocol.Value.Item1.Item1))
                    {
                    table.Cells[currentRow, protocol.Value.Item2.Item1].Style.FontSize = ExportHelper.TITLEFONTSIZE;
                    }

                else if (string.IsNullOrEmpty(protocol.Value.Item1.Item1))
                    {
                    table.Cells[currentRow, currentCol].Text = " ";
                    }

                table.Cells[currentRow, protocol.Value.Item2.Item1].Text = protocol.Value.Item1.Item1;
                table.Cells[currentRow, protocol.Value.Item2.Item2].Text = string.Format("  {0}", protocol.Value.Item1.Item2);
                table.Cells[currentRow, protocol.Value.Item2.Item2].Style.FontSize = ExportHelper.FONTSIZE;
                }

            // One blank row separates the header from the process steps, and each step then takes
            // the next row.
            currentRow++;
            table.Cells[currentRow, currentCol].Text = " ";

            foreach (KeyValuePair<Tuple<Tuple<int, bool>, StepType>, Tuple<Tuple<string, string>, Tuple<int, int>>> protocol in dictionaryProtocolProcess)
                {
                currentRow++;
                currentCol = protocol.Value.Item2.Item1;

                // we have to give space to visualize parent Elements
                if (protocol.Value.Item2.Item1 % 3 == 0 &&
                    !string.IsNullOrEmpty(protocol.Value.Item1.Item1) &&
                    string.IsNullOrEmpty(protocol.Value.Item1.Item2))
                    {
                    // A step type without an icon gets none.
                    object resImage = ExportHelper.GetStepIcon(protocol.Key.Item2);

                    // Step groups, which have a label in a column divisible by 3 and no value,
                    // show the step icon in the label column and the title in the next column.
                    table.Cells[currentRow, currentCol].Image = (Image)resImage;
                    table.Cells[currentRow, currentCol + 1].Style.FontSize = ExportHelper.TITLEFONTSIZE;
                    table.Cells[currentRow, currentCol + 1].SpanCols = 5;
                    table.Cells[currentRow, currentCol + 1].Text = protocol.Value.Item1.Item1;
                    }

                else if (string.IsNullOrEmpty(protocol.Value.Item1.Item1))
                    {
                    table.Cells[currentRow, currentCol].Text = " ";
                    // An empty label leaves a spacer row and moves down one, so this entry's value
                    // is written on the following row.
                    currentRow++;
                    }

                else
                    {
                    // insert two lines if row is too long
                    table.Cells[currentRow, currentCol].Text = ExportHelper.TruncateWithBreaks(protocol.Value.Item1.Item1, 19, false, false);
                    table.Cells[currentRow, currentCol].Style.FontSize = ExportHelper.FONTSIZE;
                    }

                // WriteElement/Attribute
                table.Cells[currentRow, protocol.Value.Item2.Item2].SpanCols = 5;
                // Label and value both pass through TruncateWithBreaks with a width of 19 and
                // differ only in the last flag; the value is indented by two spaces.
                table.Cells[currentRow, protocol.Value.Item2.Item2].Text = string.Format("  {0}", ExportHelper.TruncateWithBreaks(protocol.Value.Item1.Item2, 19, false, true));
                table.Cells[currentRow, protocol.Value.Item2.Item2].Style.FontSize = ExportHelper.FONTSIZE;
                }

            // pre night current cell
            table.Cells[++currentRow, 0].Text = " ";

            // add spacing to break parts
            table.Cells[++currentRow, 0].Text = " ";
            // The table is added only after every cell is filled, with two trailing blank rows as
            // spacing.
            doc.Body.Children.Add(table);
            }

        #endregion
        }
    }
