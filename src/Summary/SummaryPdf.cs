/*
 * Lays out a results summary in a C1PrintDocument. The title table comes first, then one render
 * area per replicate, each ending with a page break, then a misc area that holds curve graphs and
 * tables for each step. Every block is written into the inherited Table, which ResetTable replaces
 * with a fresh one, using the shared _row/_col cursor. Finished tables are added to the current
 * render area (_ra), and each area is appended to the document body in the order it is finished.
 * For any item, headers must be written before data, because the header pass records the column
 * positions that the data pass looks up and then clears.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Media;
using C1.C1Preview;
using Brimerel.MIP.Platform.Domain.Resources;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using Color = System.Windows.Media.Color;

namespace Brimerel.MIP.Reader.Reporting.Summary
{
    internal class SummaryPdf : Results.ResultBase
    {
        #region private Members

        /// <summary>
        /// Horizontal split behavior given to every render area and table this class creates.
        /// </summary>
        private SplitBehaviorEnum _splitbehavior;
        /// <summary>
        /// Cursor into the current Table; ResetTable sets both values back to 0, and the header and
        /// data writers advance _row as they go.
        /// </summary>
        private int _row;
        private int _col;
        private SummaryResponse _summaryResponse;
        /// <summary>
        /// Maps each column key of the item being written to its table column index.
        /// WriteSummaryItemHeaders fills it and WriteSummaryItemData clears it, so a second header
        /// pass with no data pass between them would hit a duplicate key and throw.
        /// </summary>
        private Dictionary<string, int> _repHeaderMapping;
        private C1PrintDocument _doc;
        /// <summary>
        /// Render area that currently receives tables; it is replaced for the title block, for each
        /// replicate and for the misc block.
        /// </summary>
        private RenderArea _ra;

        #endregion private Members

        #region public members

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="summaryModel">summary data to export</param>
        /// <param name="doc">document the summary is written to</param>
        public SummaryPdf(SummaryResponse summaryModel, C1PrintDocument doc) : base(new RenderTable(), true, 15)
        {
            _summaryResponse = summaryModel;

            _repHeaderMapping = new Dictionary<string, int>();
            _row = 0;
            _col = 0;
            _doc = doc;
        }

        /// <summary>
        /// Writes the results summary data to the PDF document
        /// </summary>
        /// <param name="row">Row Index</param>
        /// <param name="exportGraphs"></param>
        public void ExtractResultsSummary(int row = 0, bool exportGraphs = true)
        {
            // This first area holds the title table; in the no-data branch it is also the area
            // added to the body at the end.
            _ra = new RenderArea()
            {
                SplitHorzBehavior = _splitbehavior,
                Width = Unit.Auto
            };
            _row = row++;
            // ResetTable puts the cursor back to row 0, so the title always lands in row 0 of a
            // fresh table.
            ResetTable(true);
            // Starts the summary on a new page.
            Table.BreakBefore = BreakEnum.Page;
            Table.Cells[_row, 0].Text = Reporting.ResultsSummary;


            Table.Cells[_row, 0].Style.FontSize = ExportHelper.MAINTITLEFONTSIZE;
            // Row 1 becomes a blank spacer and the cursor moves on to row 2.
            _row++;
            WriteSummaryExport(_row++, 0, " ");
            // if any data to write
            if (_summaryResponse.Replicates.Count > 0 || _summaryResponse.Steps.Count > 0)
            {
                // With zero or one replicate, a single replicates heading goes into the title
                // table in rows 2 and 3, because per-replicate name headings are written only when
                // there is more than one replicate.
                if (_summaryResponse.Replicates.Count <= 1)
                {
                    WriteSummaryExport(_row, _col, Platform_Domain.SummaryTabReplicates);
                    _row++;
                    WriteSummaryExport(_row++, 0, " ");
                }
                // Adding the title area before any replicate area fixes the page order.
                _ra.Children.Add(Table);
                _doc.Body.Children.Add(_ra);

                foreach (var rep in _summaryResponse.Replicates)
                {
                    _ra = new RenderArea()
                    {
                        SplitHorzBehavior = _splitbehavior,
                        Width = Unit.Auto
                    };
                    WriteReplicates(rep);
                    // Each replicate area ends with a page break, so the next replicate or the
                    // misc block starts on a new page.
                    _ra.BreakAfter = BreakEnum.Page;
                    _doc.Body.Children.Add(_ra);
                }
                // This misc area is added to the body at the end of the method even when WriteMisc
                // returns early, in which case it stays empty.
                _ra = new RenderArea()
                {
                    SplitHorzBehavior = _splitbehavior,
                    Width = Unit.Auto
                };
                WriteMisc();
            }
            else
            {
                _ra.Children.Add(Table);
                // With no replicates and no steps, the no-results message goes into the title
                // table at the current row, which is 2.
                WriteExport(_row, 0, Reporting.CalculationNoResults, null, true, false, 0, true, default(StepType));
            }
            _doc.Body.Children.Add(_ra);
        }

        private void WriteReplicates(SummaryItem replicate)
        {
            // Fresh table for this replicate with the cursor at 0,0; the first cell keeps normal
            // size.
            ResetTable(false);
            // Hard coded gathering headers
            TitleCol.Clear();
            TitleCol.Add(replicate.FixedColumns[0].Item1);
            foreach (var cellData in replicate.Rows)
            {
                TitleCol.Add(cellData.First().Value.DisplayData.ToString());
            }
            TitleCol2.Clear();
            TitleCol2.Add(replicate.FixedColumns[1].Item1);
            foreach (var cellData in replicate.Rows)
            {
                TitleCol2.Add(cellData.ElementAt(1).Value.DisplayData.ToString());
            }

            if (replicate != null)
            {
                // With several replicates, the replicate name is written on one line without word
                // wrap, spanning three columns, and wrapping is turned back on afterwards.
                if (_summaryResponse.Replicates.Count > 1)
                {
                    PdfWordWrap = false;
                    WriteSummaryExport(_row, _col, replicate.Name, default(Color), false, 3);
                    _row++;
                    PdfWordWrap = true;
                    WriteSummaryExport(_row++, 0, " ");
                }
                // Example with several replicates: the name is in row 0 and the blank in row 1, so
                // the header row, recorded here, is row 2.
                StartRowIndex = _row;
                WriteSummaryItemHeaders(replicate);
                // WriteSummaryItemHeaders already advanced _row, so this extra step leaves one
                // empty row: the headers are in row 2 and the data starts in row 4.
                _row++;
                WriteSummaryItemData(replicate);
                WriteSummaryExport(_row++, 0, " ");
                _row++;
                UpdateStartRow();
            }
            // Cursor back to the top for the next user; the table belongs to this replicate's
            // area.
            _row = 0;
            _ra.Children.Add(Table);
        }

        private void WriteMisc()
        {
            // No steps means nothing is written into the misc area.
            if (!_summaryResponse.Steps.Any())
            {
                return;
            }
            _ra.Children.Add(new RenderText(Platform_Domain.SummaryTabMisc, new Font("arial", 12)));
            _ra.Children.Add(new RenderText(" ", new Font("arial", 8))); // buffer
            foreach (var stepSummary in _summaryResponse.Steps)
            {
                // The first item's type picks the branch for the whole step, so Items must not be
                // empty, since First throws on an empty sequence. Types other than the three
                // handled here are skipped.
                var itemType = stepSummary.Items.First().Type;

                switch (itemType)
                {
                    case SummaryItemType.StandardCurve:
                        foreach (var item in stepSummary.Items)
                        {
                            // In a standard curve step every item must be a
                            // StandardCurveSummaryItem; any other item throws and ends the export.
                            if (item is Reader.ResultDataStructures.StandardCurveSummaryItem)
                            {
                                var sci = item as StandardCurveSummaryItem;
                                // The title, graph and spacer go into their own nested area placed
                                // ahead of the item's table.
                                var ra = new RenderArea()
                                {
                                    SplitHorzBehavior = _splitbehavior,
                                    Width = Unit.Auto
                                };
                                ra.Children.Add(new RenderText(item.Name, new Font("arial", 12)));

                                SummaryStdCurve stdCurve = new SummaryStdCurve(null);
                                // One entry per standard row, pairing the row key with the x-axis
                                // unit text that ExportHelper derives from the row; the list is
                                // handed to the graph.
                                List<Tuple<Guid, string>> unitList = new List<Tuple<Guid, string>>();
                                foreach (var detailRow in sci.StandardCurve.StandardRows)
                                {
                                    string curveXUnit = ExportHelper.GetCurveXUnit(detailRow.Value);
                                    unitList.Add(new Tuple<Guid, string>(detailRow.Key, curveXUnit));
                                }

                                stdCurve.InsertCurveGraph(ra, sci, unitList);
                                
                                ra.Children.Add(new RenderText(" ", new Font("arial", 8)));
                                _ra.Children.Add(ra);
                                // New table for the item's headers and data, appended after the
                                // graph area.
                                ResetTable(false);
                                WriteSummaryItemHeaders(item);
                                WriteSummaryItemData(item);
                                _ra.Children.Add(Table);
                            }
                            else { throw new Exception("Cannot find std curve summary item"); }
                        }
                        break;
                    case SummaryItemType.Distribution:
                        // Distribution tables use a 70-character line limit; the previous limit is
                        // restored after the loop so later output is unaffected.
                        var maxLen = PdfMaxLineLength;
                        PdfMaxLineLength = 70;
                        foreach (var item in stepSummary.Items)
                        {
                            ResetTable(false);
                            // The name goes in row 0 and a blank in row 1, so the headers land in
                            // row 2 and the data starts at row 3.
                            WriteSummaryExport(_row++, _col, item.Name);
                            WriteSummaryExport(_row++, _col, " ");
                            WriteSummaryItemHeaders(item);
                            WriteSummaryItemData(item);
                            _ra.Children.Add(Table);
                        }
                        PdfMaxLineLength = maxLen;
                        break;
                    case SummaryItemType.DoseResponse:
                        foreach (var item in stepSummary.Items)
                        {
                            // Same rule as for standard curves: any item of another class throws.
                            if (item is Reader.ResultDataStructures.DoseResponseSummaryItem)
                            {
                                var dosi = item as DoseResponseSummaryItem;
                                var ra = new RenderArea()
                                {
                                    SplitHorzBehavior = _splitbehavior,
                                    Width = Unit.Auto
                                };
                                ra.Children.Add(new RenderText(item.Name, new Font("arial", 12)));

                                SummaryDoseCurve doseCurve = new SummaryDoseCurve(null);
                                List<Tuple<Guid, string>> unitList = new List<Tuple<Guid, string>>();
                                foreach (var detailRow in dosi.DoseResponse.StandardRows)
                                {
                                    string curveXUnit = ExportHelper.GetCurveXUnit(detailRow.Value);
                                    unitList.Add(new Tuple<Guid, string>(detailRow.Key, curveXUnit));
                                }

                                // The returned value is stored in _row, and ResetTable below sets
                                // the cursor back to 0 before the item's table is written.
                                _row = doseCurve.InsertCurveGraph(ra, dosi, unitList);

                                ra.Children.Add(new RenderText(" ", new Font("arial", 8)));
                                _ra.Children.Add(ra);
                                ResetTable(false);
                                WriteSummaryItemHeaders(item);
                                WriteSummaryItemData(item);
                                _ra.Children.Add(Table);
                            }
                            else { throw new Exception("Cannot find dose response summary item"); }
                        }
                        break;
                    default:
                        break;
                }
            }

        }
        /// <summary>
        /// Writes one bold header row, fixed columns first and then step columns, at consecutive
        /// indexes and records key to index. For example, fixed [Name, Well] and step [Conc] map to
        /// 0, 1 and 2. Keys must be unique across both lists because Dictionary.Add throws on a
        /// duplicate. The method leaves _col at 0 and _row on the next row.
        /// </summary>
        private void WriteSummaryItemHeaders(SummaryItem item, int spanCols = 0)
        {
            // write fixed columns
            foreach (var def in item.FixedColumns)
            {
                _repHeaderMapping.Add(def.Item1, _col);
                Table.Cells[_row, _col].Style.FontBold = true;
                WriteSummaryExport(_row, _col, def.Item2, default(Color), true, spanCols);
                _col++;
            }
            // write step columns
            foreach (var def in item.StepColumns)
            {
                _repHeaderMapping.Add(def.Item1, _col);
                Table.Cells[_row, _col].Style.FontBold = true;
                WriteSummaryExport(_row, _col, def.Item2, default(Color), true, spanCols);
                _col++;
            }
            _col = 0;
            _row++;
        }
        /// <summary>
        /// Places each cell in the column its key was given by WriteSummaryItemHeaders, one table
        /// row per data row, so it must run after that method for the same item.
        /// </summary>
        private void WriteSummaryItemData(SummaryItem item, int spanCols = 0)
        {
            int origColIdx = 0;

            foreach (var dataRow in item.Rows)
            {
                foreach (var dataCell in dataRow)
                {
                    foreach (var mapping in _repHeaderMapping)
                    {
                        if (mapping.Key.Equals(dataCell.Key))
                        {
                            origColIdx = mapping.Value;
                            break;
                        }
                    }
                    var isBackColorSet = dataCell.Value.Style.BackgroundColor != null;
                    var isFontColorSet = dataCell.Value.Style.ForegroundColor != null;
                    // Unset colors fall back to a transparent white background (alpha 0) and
                    // opaque black text, and the flags record whether a color was actually set.
                    var bcColor = dataCell.Value.Style.BackgroundColor != null ? dataCell.Value.Style.BackgroundColor.GetValueOrDefault() : Color.FromArgb(0, 255, 255, 255);
                    var fcColor = dataCell.Value.Style.ForegroundColor != null ? dataCell.Value.Style.ForegroundColor.GetValueOrDefault() : Color.FromArgb(255, 0, 0, 0);
                    
                    // Cells with null DisplayData are skipped, leaving that table cell blank.
                    if (dataCell.Value.DisplayData != null)
                    {
                        Results.ResultBase.StyleData style = new Results.ResultBase.StyleData()
                        {
                            Disabled = dataCell.Value.Style.Strikethrough,
                            Extrapolated = dataCell.Value.Style.Italic,
                            IsBackColor = isBackColorSet,
                            BackColor = bcColor,
                            IsFontColor = isFontColorSet,
                            FontColor = fcColor
                        };

                        WriteSummaryExport(_row, origColIdx, dataCell.Value.DisplayData.ToString(), default(Color), false, spanCols, style);
                    }
                }
                _row++;
            }
            // A blank is written in the row after the last data row without advancing _row.
            // Clearing the mapping lets the next item's headers reuse the same keys.
            WriteSummaryExport(_row, 0, " ");
            _repHeaderMapping.Clear();
        }

        private void ResetTable(bool setHeaderStyle = true)
        {
            // Replaces the inherited Table; the earlier table stays in whatever area it was added
            // to.
            Table = new RenderTable()
            {
                Width = Unit.Auto,
                ColumnSizingMode = TableSizingModeEnum.Auto,
                SplitHorzBehavior = _splitbehavior
            };
            _row = _col = 0;
            // Only the title table gives its first cell the main title font size.
            if (setHeaderStyle)
            {
                Table.Cells[_row, _col].Style.FontSize = ExportHelper.MAINTITLEFONTSIZE;
            }
        }

        #endregion public members
    }
}
