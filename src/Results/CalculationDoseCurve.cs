/*
 * Turns a dose-response calculation into export cells and a chart. ExtractCurveData places cells
 * on a row-and-column grid by moving its row and tab counters. It writes a coloured group legend,
 * the chart and an optional negative-value warning, then each group's equations and R squared, an
 * ED value table, and per-group tables of standard rows. CreateChartModels draws, per fit group,
 * the interpolated curve, the replicate or average points and red ED markers, taking group colours
 * in the same order as the legend. The drawing reads the Calculation and GraphSetting that
 * ExtractCurveData sets before it inserts the chart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using DevExpress.Xpf.Charts;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Domain.Resources;
using Brimerel.MIP.Reader.Calculations;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.Domain.Resources;
using Brimerel.MIP.Reader.Reporting.Results;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Reporting.Results
{
    /// <summary>
    ///     TheCalculation API model of an Dose Response Curve
    /// </summary>
    public class CalculationDoseCurve : CurveModelBase
    {
        #region Constructors

        /// <summary>
        /// Hands the target to CurveModelBase together with the fixed value 24.
        /// </summary>
        public CalculationDoseCurve(object target) : base(target, 24)
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Writes the whole dose-response section, starting at the given row and column (tab). Row
        /// and tab are local counters, so the caller is not told how many rows were used.
        /// measurementResults must hold at least one item, because its first entry supplies the
        /// unit data. With exportCurves false the legend, chart and warning are left out, and the
        /// fit summary starts at the given row.
        /// </summary>
        public void ExtractCurveData(int row, ResultTreeNode resultNode, List<Results> measurementResults,
            bool exportCurves = true, int tab = 0)
        {
            // Every table returns to this left column after its columns are written.
            int startTab = tab;
            var curveUnit = new List<Tuple<Guid, string>>();
            // One bold style is shared by all header cells below.
            var calcStyle = new ResultBase.StyleData {Bold = true};

            // The node's calculation must be a DoseResponse, because the as cast otherwise yields
            // null and every later step reads Calculation.
            Calculation = resultNode.Calculation as DoseResponse;
            var doseResponseStep = resultNode.Step as DoseResponseStep;
            CurveFitGraphSetting gSetting = null;

            // Only the first graph setting of the step is used. Without a step or any settings,
            // GraphSetting keeps whatever value it already holds.
            if (doseResponseStep != null && doseResponseStep.GraphSettings.Count > 0)
            {
                gSetting = doseResponseStep.GraphSettings.First();
            }

            if (gSetting != null)
            {
                GraphSetting = gSetting;
            }

            // Each tuple pairs a group Id with its unit text, as the per-group lookup further down
            // relies on. If several entries are keyed "unit", the last one read wins.
            foreach (var customCalulation in measurementResults.First().CustomCalculationData)
            {
                if (customCalulation.Item1.CompareTo("unit") == 0 && customCalulation.Item2 != null)
                {
                    curveUnit = (List<Tuple<Guid, string>>) customCalulation.Item2;
                }
            }

            // The axis unit is shown only when exactly one unit exists; with units for two groups,
            // an empty string is passed instead.
            Initialize(curveUnit.Count() == 1 ? curveUnit.First().Item2 : string.Empty, Reporting.Concentration, Reporting.ActivityPcent, "");

            if (exportCurves)
            {
                // The legend heading goes in the start column, and the group names go one column
                // to its right.
                WriteExport(row, tab, Reporting.CalculationSampleGroups, null);

                tab++;
                // Counts only the groups actually listed, so the palette index matches the order
                // of the chart series.
                int colorIndex = 0;
                foreach (var group in Calculation.FitGroups.OrderBy(x => x.Name))
                {
                    foreach (var key in Calculation.GraphData)
                    {
                        var dataKey = key.Key;
                        // Only groups that have graph data are listed, each in the next palette
                        // colour, matching the order in which the chart series are drawn. Past the
                        // last colour the palette starts again, as it does for the chart.
                        if (dataKey.Equals(group.Id))
                        {
                            var color = new ResultBase.StyleData
                            {
                                IsFontColor = true,
                                FontColor = GroupColors[colorIndex % GroupColors.Count].Color
                            };
                            WriteExport(row, tab, group.Name, color);
                            colorIndex++;
                            row++;
                        }
                    }
                }

                // Leaves a blank row under the legend; the chart then starts two rows past the
                // last group name, back in the start column.
                WriteExport(row + 1, tab, " ", null);
                row += 2;

                tab--;
                WriteExport(row - 1, tab, " ", null);
                // The chart is given 21 rows, with blank cells written just above and just below
                // its first row.
                InsertChart(row, tab);
                WriteExport(row + 1, tab, " ", null);
                row += 21;

                // HasNegativeLog is set by CreateChartModels when a logarithmic axis meets a
                // negative standard value. The warning plus its blank row take two rows; without
                // it, one row is skipped.
                if (HasNegativeLog)
                {
                    WriteExport(row, tab, Platform_Domain.CurveFitLogNegativeValues, ErrorStyle, true, false, 6, false);
                    WriteExport(row + 1, tab, " ", null);
                    row += 2;
                }
                else
                {
                    row += 1;
                }
            }

            // PDF word wrap is off for the equation summary and is turned back on before the ED
            // table.
            PdfWordWrap = false;

            foreach (var fgValue in Calculation.FitGroups.OrderBy(x => x.Name))
            {
                KeyValuePair<Guid, ICurveFit> curveFit;
                // FirstOrDefault on no match gives a default pair whose Value is null, so groups
                // without a curve fit get no summary block.
                if (
                    (curveFit = Calculation.CurveFits.Where(x => x.Key == fgValue.Id).FirstOrDefault()).Value !=
                    null)
                {
                    // The sample group heading is followed by one empty row before the equation
                    // lines.
                    WriteSummaryExport(row, tab,
                        string.Format(Reporting.SampleGroup,
                            Calculation.GetSampleGroupName(curveFit.Key)), default(Color), false, 7, null);
                    row += 2;

                    // When an equation exists the block is: equation, blank row, generic equation,
                    // the "where" line, one row per coefficient, and a blank row.
                    var equationString = curveFit.Value.EquationString;
                    if (!string.IsNullOrEmpty(equationString))
                    {
                        WriteSummaryExport(row, tab, equationString, default(Color), false, 7, null);

                        row += 1;
                        WriteSummaryExport(row, tab, " ");
                        row += 1;

                        var genericEquationString = curveFit.Value.GenericEquationString;

                        WriteSummaryExport(row, tab, genericEquationString);

                        row += 1;
                        WriteSummaryExport(row, tab, Reporting.GenericFormulaWhere);
                        row += 1;
                        // Coefficients sort by name ignoring case, so "a", "B", "c" keep that
                        // order. Each coefficient name is written in tab and its value in tab + 1.
                        foreach (var keyValuePair in curveFit.Value.GenericEquationCoefficients.OrderBy(o => o.Key,
                            StringComparer.InvariantCultureIgnoreCase))
                        {
                            WriteSummaryExport(row, tab,
                                string.Format(Reporting.GenericFormulaCoefficientIs, keyValuePair.Key));
                            WriteSummaryExport(row, tab + 1, keyValuePair.Value);

                            row += 1;
                        }

                        WriteSummaryExport(row, tab, " ");
                        row += 1;
                    }

                    // G3 keeps three significant digits, so an R squared of 0.98765 is written as
                    // 0.988.
                    var rsquared = string.Format(Reporting.CalculationRSquared, curveFit.Value.RSquared.ToString("G3"));
                    WriteSummaryExport(row, tab, rsquared);
                    WriteSummaryExport(row + 1, tab, " ");

                    row += 2;
                }
            }


            PdfWordWrap = true;
            // Starts the ED table. Its header row below puts the group column at tab and one
            // column per ED level to its right.
            WriteExport(row, tab, Reporting.CalculationEDValues, calcStyle);

            row++;
            WriteExport(row, tab, Reporting.ResultGroup, calcStyle);
            tab++;
            // ED levels sort ascending. For levels 90, 10 and 50 with tab 0, the headers go to
            // columns 1, 2 and 3 in the order 10, 50, 90.
            var edValues = ((DoseResponse)Calculation).EDValues.OrderBy(x => x.Value).ToList();

            foreach (var edvalue in edValues)
            {
                WriteExport(row, tab, string.Format(Reporting.CalculationPercentFormula, edvalue.Value.ToString()),
                    calcStyle);
                tab++;
            }

            row++;

            // Back to the start column, because the header loop left tab one past the last ED
            // column.
            tab = startTab;

            foreach (var fgValue in Calculation.FitGroups.OrderBy(x => x.Name))
            {
                // Uses the same curve-fit test as the summary, so the table lists exactly the
                // summarised groups.
                if (Calculation.CurveFits.Where(x => x.Key == fgValue.Id).FirstOrDefault().Value != null)
                {
                    // The ED cells of a group start one column right of the name column, under
                    // their headers.
                    tab++;
                    foreach (var ed in edValues)
                    {
                        double? edConcentration = null;

                        // This picks the target rows of this group at the current ED level. A
                        // group with no entry, or with no row at that level, leaves edConcentration null and
                        // the cell shows NaN, so every row keeps one cell per ED column.
                        var rowsAtLevel =
                            ((DoseResponse)Calculation).TargetRows.Where(x => x.Key == fgValue.Id)
                                .Select(y => y.Value.Where(z => z.EDLevel == ed.Value)).FirstOrDefault();
                        // A group without any TargetRows entry leaves rowsAtLevel null; an entry
                        // without a row at this level leaves it empty.
                        if (rowsAtLevel != null)
                        {
                            var filtered = rowsAtLevel.FirstOrDefault();
                            if (filtered != null)
                            {
                                edConcentration = filtered.Value.Value;
                            }
                        }

                        if (edConcentration != null)
                        {
                            // rowsAtLevel is non-null here because edConcentration was set only
                            // after rowsAtLevel was found to hold a row.
                            var targetRow = rowsAtLevel.First();
                            // The cell style carries the saturated and disabled flags of the first
                            // target row found at this level.
                            var style = new ResultBase.StyleData { Saturation = targetRow.Saturated, Disabled = targetRow.Disabled };
                            var value = ResultsCommon.GetFormattedValue(edConcentration.Value, Calculation.Item, true).ToString();
                            // The decimal digit count of the formatted text is passed along with
                            // the text itself.
                            WriteExport(row, tab, value, value.CountDecimalDigits(0), style);
                        }
                        else
                        {
                            WriteExport(row, tab, Reporting.NaN, null);
                        }

                        tab++;
                    }

                    // The group name goes in the start column after its ED cells are written. For
                    // tab 0 and three ED levels, the row fills columns 1 to 3 and then column 0.
                    tab = startTab;
                    WriteExport(row, tab, fgValue.Name, null);
                    row++;
                }
            }

            // A blank row follows the ED table, and the standard tables start two rows below its
            // last row.
            WriteExport(row + 1, tab, " ", null);

            row += 2;
            foreach (var sg in Calculation.FitGroups.OrderBy(x => x.Name))
            {
                // A group with no StandardRows entry gets no table. Only the rows of its first
                // matching entry are listed.
                var totalStandardRows = Calculation.StandardRows.Where(x => x.Key == sg.Id).ToList();
                if (totalStandardRows.Count > 0)
                {
                    WriteExport(row, tab, string.Format(Reporting.SampleGroup, sg.Name), calcStyle, true, false, 7, false);

                    WriteExport(row + 1, tab, " ", null);
                    row += 2;
                    // Each OrderBy re-sorts the whole list, and LINQ's sort is stable, so the last
                    // key is the primary one. Rows are ordered by sample name, then average rows
                    // first, then well Y, then well X. Rows without a well use the sample's
                    // top-left well on the plate layout.
                    var standardList = totalStandardRows.Select(x => x.Value).First()
                        .Where(x => x != null)
                        .OrderBy(x => (x.Well != null) ? x.Well.WellLocationX : x.Sample.GetTopLeftWell(Calculation.PlateLayout, out Plate tempPlate).WellLocationX)
                        .OrderBy(x => (x.Well != null) ? x.Well.WellLocationY : x.Sample.GetTopLeftWell(Calculation.PlateLayout, out Plate tempPlate).WellLocationY)
                        .OrderByDescending(x => x.RowType == CurveFitRowType.Average)
                        .OrderBy(x => x.Sample.Name).ToList();

                    // Seven header columns follow from the start column: well, sample,
                    // concentration, signal, CV, fitted and residual.
                    WriteExport(row, tab, Reporting.ResultWell, calcStyle);
                    tab++;
                    WriteExport(row, tab, Reporting.ResultSample, calcStyle);
                    tab++;
                    var units = curveUnit.Where(x => x.Item1 == sg.Id).Select(x => x.Item2).FirstOrDefault();
                    // A group without a unit gets a bare concentration header. With a unit such as
                    // "nM" the header reads "Concentration [nM]" in the resource's wording.
                    if (units == null || string.IsNullOrEmpty(units))
                    {
                        WriteExport(row, tab, Reporting.CalculationConcentration, calcStyle);
                    }
                    else
                    {
                        WriteExport(row, tab, string.Format("{0} [{1}]", Reporting.CalculationConcentration, units), calcStyle);
                    }

                    tab++;
                    WriteExport(row, tab, Reporting.Signal, calcStyle);
                    tab++;
                    WriteExport(row, tab, Reader_Domain.CV, calcStyle);
                    tab++;
                    WriteExport(row, tab, Reporting.CalculationFitted, calcStyle);
                    tab++;
                    WriteExport(row, tab, Reporting.CalculationResidual, calcStyle);
                    tab = startTab;
                    row++;

                    // Tab is passed by ref, so InsertValue can move the column for each cell.
                    for (int i = 0; i < standardList.Count; i++)
                    {
                        var averageRow = standardList[i] as CurveFitAverageRow;
                        var fitRow = standardList[i];
                        // An average row whose Replicate is null is handled by the single-row
                        // branch below, as its own well row.
                        if (averageRow != null && averageRow.Replicate != null)
                        {
                            // Average rows show the average label where single rows show a well
                            // name.
                            InsertValue(row, ref tab, Reporting.AverageType, averageRow);
                            InsertValue(row, ref tab, standardList[i].Sample.Name, averageRow);

                            InsertValue(row, ref tab,
                                ResultsCommon
                                    .GetFormattedValue(standardList[i].Concentration.ToString(), Calculation.Item, true).ToString()
                                , averageRow);

                            InsertValue(row, ref tab, ResultsCommon.GetFormattedValue(averageRow.AVG, Calculation.Item, true).ToString(), averageRow);

                            // A NaN CV is written as the NaN resource text rather than a formatted
                            // number.
                            if (Double.IsNaN(averageRow.CV))
                            {
                                InsertValue(row, ref tab, Reporting.NaN, averageRow);
                            }
                            else
                            {
                                InsertValue(row, ref tab, ResultsCommon.GetFormattedValue(averageRow.CV, Calculation.Item, true).ToString(), averageRow);
                            }

                            // The fitted column shows the fitted signal unless its text equals
                            // that of NaN; then the fitted concentration is shown. A fitted signal
                            // of NaN with a fitted concentration of 2.5 writes 2.5.
                            InsertValue(row, ref tab,
                                ResultsCommon
                                    .GetFormattedValue(
                                        averageRow.FittedSignal.ToString().CompareTo(double.NaN.ToString()) != 0
                                            ? averageRow.FittedSignal
                                            : averageRow.FittedConcentration, Calculation.Item, true).ToString(), averageRow);


                            InsertValue(row, ref tab,
                                ResultsCommon.GetFormattedValue(averageRow.Residual, Calculation.Item, true).ToString(), averageRow);

                            row++;
                        }
                        else if (fitRow != null)
                        {
                            // The well name uses the row's own well when present, otherwise the
                            // sample's top-left well. Either way the Y well count comes from the
                            // row's plate template.
                            string wellname = string.Empty;
                            if (fitRow.Well != null)
                            {
                                wellname = ResultsCommon.GetWellName(fitRow.Plate.PlateTemplate.WellCountY,
                                    fitRow.Well);
                            }
                            else
                            {
                                var well = fitRow.Sample.GetTopLeftWell(Calculation.PlateLayout, out Plate tempPlate);
                                wellname = ResultsCommon.GetWellName(fitRow.Plate.PlateTemplate.WellCountY,
                                    well);
                            }

                            InsertValue(row, ref tab,
                                wellname, fitRow);

                            InsertValue(row, ref tab, fitRow.Sample.Name, fitRow);

                            // The concentration is formatted from its text form, unlike the
                            // numeric values around it.
                            InsertValue(row, ref tab, ResultsCommon.GetFormattedValue(fitRow.Concentration.ToString(), Calculation.Item, true).ToString(), fitRow);

                            InsertValue(row, ref tab,
                                ResultsCommon.GetFormattedValue(
                                    fitRow.ParentValue, Calculation.Item, true).ToString(), fitRow);

                            // Moves on one column without writing, so a single row leaves the CV
                            // cell blank and keeps fitted and residual under their headers.
                            tab++;

                            InsertValue(row, ref tab,
                                ResultsCommon
                                    .GetFormattedValue(
                                        fitRow.FittedSignal.ToString().CompareTo(double.NaN.ToString()) != 0
                                            ? fitRow.FittedSignal
                                            : fitRow.FittedConcentration, Calculation.Item, true).ToString(), fitRow);

                            InsertValue(row, ref tab,
                                ResultsCommon.GetFormattedValue(fitRow.Residual, Calculation.Item, true).ToString(), fitRow);

                            row++;
                        }

                        // Each table row starts again at the well column.
                        tab = startTab;
                    }

                    // A blank row separates one group's table from the next.
                    WriteExport(row + 1, tab, " ", null);
                    row += 2;
                }
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        ///     Creates the chart.
        /// </summary>
        /// <param name="dxDiagram2D">The 2D diagram.</param>
        protected override void CreateChartModels(XYDiagram2D dxDiagram2D)
        {
            // Indexes GroupColors in the same order as the export legend and wraps at the same
            // point.
            int colorCount = 0;
            var xAxis = new AxisX2D();
            var yAxis = new AxisY2D();

            // Axes are built and attached only when a graph setting exists; each scale is
            // logarithmic exactly when the setting says so.
            if (GraphSetting != null)
            {
                if (GraphSetting.XScale == ScaleType.Logarithmic)
                    xAxis.Logarithmic = true;
                else
                    xAxis.Logarithmic = false;

                if (GraphSetting.YScale == ScaleType.Logarithmic)
                    yAxis.Logarithmic = true;
                else
                    yAxis.Logarithmic = false;

                dxDiagram2D.AxisX = xAxis;
                dxDiagram2D.AxisY = yAxis;
            }

            // A logarithmic axis cannot show values below zero. Any negative concentration (for X)
            // or signal (for Y) in the first StandardRows entry raises the warning flag used by
            // the export.
            if (xAxis.Logarithmic)
            {
                if (
                    Calculation.StandardRows.Select(x => x.Value)
                        .First().Any(x => x.Concentration < 0))
                {
                    HasNegativeLog = true;
                }
            }

            if (yAxis.Logarithmic)
            {
                if (
                    Calculation.StandardRows.Select(x => x.Value)
                        .First().Any(x => x.ParentValue < 0))
                {
                    HasNegativeLog = true;
                }
            }

            // Groups are walked by name and matched to GraphData by Id, as in the legend, so
            // series and legend colours line up.
            foreach (var fgValue in Calculation.FitGroups.OrderBy(x => x.Name).ToList())
            {
                foreach (var graph in Calculation.GraphData)
                {
                    var valueKey = graph.Key;

                    if (valueKey.Equals(fgValue.Id))
                    {
                        // The interpolation curve becomes a line series named after the group.
                        var res = ToPointList(graph.Value.InterpolationCurve);
                        var fit = CreateDxSeriesLine(GroupColors[colorCount], res.Select(x => x.Y).ToArray(),
                            res.Select(x => x.X).ToArray(), false, 1, LineType.InterPolate, fgValue.Name);

                        dxDiagram2D.Series.Add(fit);

                        // With ShowReplicates on, the single replicate rows are plotted; otherwise
                        // only the average rows are. Saturated and disabled rows are left out in
                        // both cases.
                        if (GraphSetting != null && GraphSetting.ShowReplicates)
                        {
                            var totalActualReplacateRows =
                                Calculation.StandardRows.Where(x => x.Key == graph.Key)
                                    .Select(x => x.Value).First()
                                    .Where(
                                        x => x.RowType == CurveFitRowType.Actual && !x.Saturated && !x.Disabled)
                                    .ToList();
                            var validList = new List<Point>();
                            foreach (var point in totalActualReplacateRows)
                            {
                                // Points the current axes cannot show, as IsPointInvalid decides,
                                // are dropped before the series is built.
                                if (!IsPointInvalid(xAxis, yAxis, point.Concentration, point.ParentValue))
                                {
                                    validList.Add(new Point(point.Concentration, point.ParentValue));
                                }
                            }

                            var replicateSeries = CreateDxSeriesPoint(GroupColors[colorCount], validList.Select(x => x.Y).ToArray(),
                                validList.Select(x => x.X).ToArray(), false, 1, MarkerType.Square);

                            dxDiagram2D.Series.Add(replicateSeries);
                        }
                        else
                        {
                            var totalActualRows =
                                Calculation.StandardRows.Where(x => x.Key == graph.Key)
                                    .Select(x => x.Value).First()
                                    .Where(
                                        x => x.RowType == CurveFitRowType.Average && !x.Saturated && !x.Disabled)
                                    .ToList();
                            var validList = new List<Point>();
                            foreach (var point in totalActualRows)
                            {
                                if (!IsPointInvalid(xAxis, yAxis, point.Concentration, point.ParentValue))
                                {
                                    validList.Add(new Point(point.Concentration, point.ParentValue));
                                }
                            }

                            var averageSeries = CreateDxSeriesPoint(GroupColors[colorCount], validList.Select(x => x.Y).ToArray(),
                                validList.Select(x => x.X).ToArray(), false, 1, MarkerType.Square);

                            dxDiagram2D.Series.Add(averageSeries);
                        }

                        // ED markers are placed at the ED concentration on X and the fitted ED
                        // signal on Y.
                        var edValues = ((DoseResponse)Calculation).EDValues.OrderBy(x => x.Value).ToList();
                        var edRows = new List<Point>();

                        // ED markers are gathered from the target rows of the group being drawn.
                        // SingleOrDefault throws if the group holds more than one row for the same
                        // ED level.
                        foreach (var groups in ((DoseResponse)Calculation).TargetRows.Where(x => x.Key == graph.Key))
                        {
                            foreach (var ed in edValues)
                            {
                                var resultRow =
                                groups.Value.SingleOrDefault(x => x.EDLevel == ed.Value);
                                // Disabled or saturated target rows get no ED marker.
                                if (resultRow != null && !resultRow.Disabled && !resultRow.Saturated)
                                {
                                    edRows.Add(new Point(resultRow.Value.Value, resultRow.FittedEDSignal));
                                }
                            }
                        }

                        // Freezing makes the brush read-only, which WPF allows only when CanFreeze
                        // is true.
                        var redbrush = new SolidColorBrush(Colors.Red);
                        if (redbrush.CanFreeze)
                        {
                            redbrush.Freeze();
                        }
                        var edSeries = CreateDxSeriesPoint(redbrush, edRows.Select(x => x.Y).ToArray(),
                            edRows.Select(x => x.X).ToArray(), false, 1, MarkerType.Donut);

                        dxDiagram2D.Series.Add(edSeries);

                        // Wraps to the first colour once the palette is used up, keeping the next
                        // GroupColors index in range.
                        colorCount++;
                        if (colorCount >= GroupColors.Count) { colorCount = 0; }
                    }
                }
            }
        }
        #endregion
    }
}
