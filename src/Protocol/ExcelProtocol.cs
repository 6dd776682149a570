using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using C1.WPF.Excel;
using Resources = Brimerel.MIP.Reader.Domain.Resources;

namespace Brimerel.MIP.Reader.Reporting.Protocol
{
    using Session = Brimerel.MIP.Platform.Domain.Session;

    /// <summary>
    /// static helper class to Export Typical Well Protocol  to C1XLSheet 
    /// </summary>
    internal static class ExcelProtocol
    {
        #region static methods
        
        /// <summary>
        /// Create XLS Protocol Export.
        /// </summary>
        /// <param name="session">Session containing the protocol</param>
        /// <param name="sheet">type XLSheet the protocol will be printed into</param>
        /// <param name="row">start Row</param>
        public static void CreateProtocolExport(Session session, XLSheet sheet, int row = 0)
        {
            int currentRow = row;
            int currentCol = 0;

            // The section title goes in the start row, so several sections can share one sheet
            // when each caller passes its own row.
            sheet[currentRow, currentCol].Value = Resources.Reader_Domain.ReportTreeViewProtocolSectionNode;
            currentRow = currentRow + 2;

            BaseProtocol.Initialize(session, true, 3);
            Dictionary<int, Tuple<Tuple<string, string>, Tuple<int, int>>> dictionaryProtocolHeader = BaseProtocol.ProtocolHeader(session);
            Dictionary<Tuple<Tuple<int, bool>, StepType>, Tuple<Tuple<string, string>, Tuple<int, int>>> dictionaryProtocolProcessSteps = BaseProtocol.ProcessProtocols(session);

            // insert Header and return last Row to keep running cursor position
            currentRow = ExportHelper.GeneralExcelExport(sheet, ref currentRow, dictionaryProtocolHeader, false);

            foreach (KeyValuePair<Tuple<Tuple<int, bool>, StepType>, Tuple<Tuple<string, string>, Tuple<int, int>>> protocol in dictionaryProtocolProcessSteps)
                {
                currentRow++;

                // Names and values go into the columns given by the entry's indices, so nesting
                // shows only as indentation.
                sheet[currentRow, protocol.Value.Item2.Item1].Value = protocol.Value.Item1.Item1;
                sheet[currentRow, protocol.Value.Item2.Item2].Value = protocol.Value.Item1.Item2;
                }

            // Columns are sized after all cells have been filled, so the widths take every row
            // into account.
            ExportHelper.AutoSizeColumns(sheet, null);
            }

        #endregion
        }
    }
