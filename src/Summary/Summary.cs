/*
 * Writes an analysis summary into a tabular export by moving a row cursor down the sheet.
 * ExtractResultsSummary is the entry point: it writes the title, then the replicate tables, then
 * the per-step tables. Each table is a header row from WriteSummaryItemHeaders followed by data
 * rows from WriteSummaryItemData. Those two methods share _repHeaderMapping, which the header call
 * fills and the data call clears before the next item. Standard-curve and dose-response steps also
 * get a graph, placed by a helper that returns the row after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Media;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Reporting.Results;
using Brimerel.MIP.Reader.ResultDataStructures;


namespace Brimerel.MIP.Reader.Reporting.Summary
{
    using Session = Brimerel.MIP.Platform.Domain.Session;

    internal class Summary : ResultBase
    {
        /// <summary>
        /// _row is the next row to write; every writer advances it, and the curve helpers can move
        /// it further.
        /// </summary>
        private int _row;
        /// <summary>
        /// Header column cursor, reset to 0 after each header row.
        /// </summary>
        private int _col;

        private SummaryResponse _summaryResponse;
        /// <summary>
        /// Maps a column key from an item's header to its column index, so data cells keyed the
        /// same way land under their header.
        /// </summary>
        private Dictionary<string, int> _repHeaderMapping;

        /// <summary>
        /// Kept so the curve-graph helpers are built for the same export target.
        /// </summary>
        private Object _target;

        public Summary(Session session, SummaryResponse summaryModel, object target) : base(target, true, 15)
        {
            _summaryResponse = summaryModel;
            _repHeaderMapping = new Dictionary<string, int>();
            _row = 0;
            _col = 0;
            this._target = target;
        }

        public void ExtractResultsSummary(int row = 0, bool exportGraphs = true)
        {
            _row = row++;

            // Font size is set only when the base has a table; the header is written either way.
            if (Table != null)
            {
                Table.Cells[_row, _col].Style.FontSize = ExportHelper.MAINTITLEFONTSIZE;
            }

            // Add Results header
            WriteSummaryExport(_row, _col, Reporting.ResultsSummary, default(Color), true, TabsPerRow);

            // Leaves one empty row between the title and the first section.
            _row += 2;

            // With neither replicates nor steps, only a no-results message is written under the
            // title.
            if (_summaryResponse.Replicates.Count > 0 || _summaryResponse.Steps.Count > 0)
            {
                WriteReplicates();
                WriteMisc();
            }
            else
            {
                WriteExport(_row, 0, Reporting.CalculationNoResults);
            }
        }

        private void WriteReplicates()
        {
            // One replicate or none shares a single generic section title; with two or more, each
            // replicate is titled with its own name inside the loop instead.
            if (_summaryResponse.Replicates.Count <= 1)
            {
                WriteSummaryExport(_row, _col, Brimerel.MIP.Platform.Domain.Resources.Platform_Domain.SummaryTabReplicates);
                _row++;
                WriteSummaryExport(_row++, 0, " ");
            }

            foreach (SummaryItem item in _summaryResponse.Replicates)
            {
                // Null entries are skipped but still count toward Replicates.Count, so they affect
                // which titling is used.
                if (item == null)
                {
                    continue;
                }

                if (_summaryResponse.Replicates.Count > 1)
                {
                    WriteSummaryExport(_row, _col, item.Name);
                    _row++;
                    WriteSummaryExport(_row++, 0, " ");
                }

                // write headers
                WriteSummaryItemHeaders(item);
                // write rows
                WriteSummaryItemData(item);
                WriteSummaryExport(_row, 0, " ");
                _row++;
            }

            // When the base reports that the start row should be updated, the cursor jumps to
            // StartRow and the position reached by the loop is dropped.
            if (UpdateStartRow())
            {
                _row = StartRow;
            }

            WriteSummaryExport(_row, 0, " ");
            _row++;
        }

        private void WriteMisc()
        {
            if (_summaryResponse.Steps.Any() == false)
            {
                return;
            }

            WriteSummaryExport(_row, _col, Brimerel.MIP.Platform.Domain.Resources.Platform_Domain.SummaryTabMisc);
            _row++;
	        WriteExport(_row++, 0, " ");

            foreach (StepSummary step in _summaryResponse.Steps)
            {
                // The whole step is dispatched on its first item's type, so a step with no items
                // makes First throw, and all items in a step are expected to share that type.
                SummaryItemType summaryItemType = step.Items.First().Type;
                switch (summaryItemType)
                {
                    case SummaryItemType.StandardCurve:


                        foreach (SummaryItem item in step.Items)
                        {         
                            // Every item of a standard-curve step must be a
                            // StandardCurveSummaryItem; any other type stops the export with an
                            // exception.
                            var stdCurveItem = item as StandardCurveSummaryItem;                            
                            if (stdCurveItem == null)
                            {
                                throw new Exception("Cannot find std curve summary item");
                            }

                            WriteSummaryExport(_row++, _col, item.Name);                            

                            SummaryStdCurve summaryStdCurve = new SummaryStdCurve(_target);
                            // Pairs each standard row's key with the x-axis unit derived from its
                            // value, for the graph helper.
                            var curveDetails = new List<Tuple<Guid, string>>();
                            foreach (var data in stdCurveItem.StandardCurve.StandardRows)
                            {
                                  string curveXUnit = ExportHelper.GetCurveXUnit(data.Value);
                                  curveDetails.Add(new Tuple<Guid, string>(data.Key, curveXUnit));
                            }

                            // The helper returns the row after the graph, and one more row is
                            // skipped before the table.
                            _row = summaryStdCurve.InsertCurveGraph(_row, _col, stdCurveItem, curveDetails);
                            _row++;

                            // write headers
                            WriteSummaryItemHeaders(item);
                            // write rows
                            WriteSummaryItemData(item);
                            WriteSummaryExport(_row++, 0, " ");
                        }

                        break;

                    case SummaryItemType.General:
                        foreach (SummaryItem item in step.Items)
                        {
                            WriteSummaryExport(_row++, _col, item.Name);

                            // write headers
                            WriteSummaryItemHeaders(item);

                            // write rows
                            WriteSummaryItemData(item);
                            WriteSummaryExport(_row++, 0, " ");
                        }

                        break;

                    case SummaryItemType.DoseResponse:
                        foreach (SummaryItem item in step.Items)
                        {
                            var dr = item as DoseResponseSummaryItem;
                            if (dr == null)
                            {
                                throw new Exception("Cannot find dose response summary item");
                            }

                            WriteSummaryExport(_row++, _col, item.Name);

                            SummaryDoseCurve summaryDoseCurve = new SummaryDoseCurve(_target);

                            var curveDetails = new List<Tuple<Guid, string>>();
                            foreach (var data in dr.DoseResponse.StandardRows)
                            {
                                  string curveXUnit = ExportHelper.GetCurveXUnit(data.Value);
                                  curveDetails.Add(new Tuple<Guid, string>(data.Key, curveXUnit));
                            }

                            // Here the returned row is used as is, so the header row follows
                            // straight after the graph.
                            _row = summaryDoseCurve.InsertCurveGraph(_row, _col, dr, curveDetails);

                            // write headers
                            WriteSummaryItemHeaders(item);

                            // write rows
                            WriteSummaryItemData(item);
                            WriteSummaryExport(_row++, 0, " ");
                        }

                        break;

                    // Undefined steps write nothing, although the Misc title has already been
                    // written.
                    case SummaryItemType.Undefined:
                        break;
                }
            }
        }

        private void WriteSummaryItemHeaders(SummaryItem item)
        {
            foreach (Tuple<string, string> column in item.FixedColumns)
            {
                // Dictionary.Add throws on a repeated key, so keys must be unique across an item's
                // fixed and step columns, and the mapping must have been cleared after the
                // previous item.
                _repHeaderMapping.Add(column.Item1, _col);
                WriteSummaryExport(_row, _col, column.Item2, default(Color), true);
                _col++;
            }

            foreach (Tuple<string, string> column in item.StepColumns)
            {
                _repHeaderMapping.Add(column.Item1, _col);
                var colheader = new Regex(Regex.Escape("\r\n"));
                // Only the first line break becomes an opening bracket, and a closing one is
                // appended when that replacement happened; later breaks become spaces, so
                // "A\r\nB\r\nC" becomes "A (B C)".
                var result = colheader.Replace(column.Item2, " (", 1);
                if (column.Item2.CompareTo(result) != 0)
                    result += ")";
                WriteSummaryExport(_row, _col, result.Replace("\r\n", " "), default(Color), true);
                _col++;
            }

            // Resets the column for the next header row and moves the cursor onto the first data
            // row.
            _col = 0;
            _row++;
        }

        private void WriteSummaryItemData(SummaryItem item)
        {
            int col = 0;
            // Each dictionary is one output row keyed by column key, so cells are placed by key,
            // not by their order.
            foreach (IDictionary<string, SummaryCell> row in item.Rows)
            {
                foreach (KeyValuePair<string,SummaryCell> keyValuePair in row)
                {
                    foreach (KeyValuePair<string,int> columnmapping in _repHeaderMapping)
                    {
                        if (columnmapping.Key.Equals(keyValuePair.Key))
                        {
                            col = columnmapping.Value;
                            break;
                        }
                    }

                    //formatting and style data
                    bool isBackColor = keyValuePair.Value.Style.BackgroundColor != null;
                    bool isFontColor = keyValuePair.Value.Style.ForegroundColor != null;
                    // Missing colours fall back to fully transparent white and opaque black; the
                    // Is flags tell SetStyle whether a colour was actually given.
                    Color backColor = keyValuePair.Value.Style.BackgroundColor != null ? keyValuePair.Value.Style.BackgroundColor.Value : Color.FromArgb(0, 255, 255, 255);
                    Color fontColor = keyValuePair.Value.Style.ForegroundColor != null ? keyValuePair.Value.Style.ForegroundColor.Value : Color.FromArgb(255, 0, 0, 0);

                    // A null value leaves the cell empty, but its style is still applied below.
                    if (keyValuePair.Value.DisplayData != null)
                    {
                        WriteSummaryExport(_row, col, keyValuePair.Value.DisplayData.ToString());
                    }

                    //else, leave them blank

                    ResultBase.StyleData summaryStyleData = new ResultBase.StyleData
                    {
                        Disabled = keyValuePair.Value.Style.Strikethrough,
                        Extrapolated = keyValuePair.Value.Style.Italic,
                        IsBackColor = isBackColor,
                        BackColor = backColor,
                        IsFontColor = isFontColor,
                        FontColor = fontColor
                    };
                    // Strikethrough is passed as Disabled and italic as Extrapolated.
                    SetStyle(_row, col, summaryStyleData);
                }
                _row++;
            }
            // Emptying the mapping lets the next item's header call add the same keys again.
            _repHeaderMapping.Clear();
        }
    }
}
