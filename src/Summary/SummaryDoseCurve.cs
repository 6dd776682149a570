/*
 * Writes the summary for one dose-response fit in one of two ways: into an export grid addressed
 * by row and column, or as a flow of text and chart into a preview RenderArea. Both
 * InsertCurveGraph overloads first store the fit in Calculation and take the step's first graph
 * setting, if any, as GraphSetting. Each then calls Initialize before drawing anything, and
 * CreateChartModels reads that same state to build the axes and series. Sample groups are visited
 * in name order everywhere. A colour index advances only for groups that have graph data, so each
 * legend entry gets the same colour as its chart series.
 */
using C1.C1Preview;
using DevExpress.Xpf.Charts;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Calculations;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using Brimerel.MIP.Reader.Reporting.Results;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;

namespace Brimerel.MIP.Reader.Reporting.Summary
{
    public class SummaryDoseCurve : CurveModelBase
    {
        /// <summary>
        /// Passes the target and the fixed value 18 to the base class.
        /// </summary>
        public SummaryDoseCurve(object target) : base(target, 18)
        { }

        /// <summary>
        /// Returns the first unused row after the summary. For example, startRow 5 with two groups
        /// that have graph data puts the header at (5,col), the names at rows 5 and 6 in col+1, a
        /// blank at row 7, the chart at row 8 and a blank at row 9. The equation text then starts
        /// at row 29.
        /// </summary>
        public int InsertCurveGraph(int startRow, int col, DoseResponseSummaryItem item, List<Tuple<Guid, string>> unit)
        {
            int row = startRow;
            // fit and Calculation hold the same object; CreateChartModels reads it later through
            // Calculation.
            var fit = item.DoseResponse as Calculations.DoseResponse;
            Calculation = fit;
            var curveFitStep = item.DoseResponse.Step as Domain.DoseResponseStep;
            CurveFitGraphSetting graph = null;
            // Only the first graph setting of the step is used.
            if (curveFitStep != null && curveFitStep.GraphSettings.Count > 0)
                graph = curveFitStep.GraphSettings.First();

            // When the step has no setting, GraphSetting is not assigned here, so any value
            // already held by this instance stays in effect for the chart.
            if (graph != null)
                GraphSetting = graph;

            // The unit text is passed only when there is exactly one unit; with none or several,
            // an empty string is passed.
            Initialize(unit.Count == 1 ? unit.First().Item2 : string.Empty, Reporting.Concentration, Reporting.ActivityPcent);
            // The legend and chart are written only when graph data exists; the per-group equation
            // text below is written either way.
            if (fit.GraphData.Count > 0)
            {
                WriteSummaryExport(row, col, Reporting.CalculationSampleGroups);
                col++;

                int colorIndex = 0;
                // For each group, every GraphData entry is scanned for a matching key. A group
                // with no entry gets no legend line and does not use up a colour.
                foreach (var sampleGroup in Calculation.FitGroups.OrderBy(x => x.Name))
                {
                    foreach (var graphEntry in Calculation.GraphData)
                    {
                        if (graphEntry.Key.Equals(sampleGroup.Id))
                        {
                            var groupStyle = new StyleData
                            {
                                IsFontColor = true,
                                FontColor = GroupColors[colorIndex % GroupColors.Count].Color
                            };
                            // The name's colour comes from groupStyle; the modulo above repeats
                            // colours once the palette runs out.
                            WriteSummaryExport(row, col, sampleGroup.Name, new Color(), false, 0, groupStyle);
                            colorIndex++;
                            row++;
                        }
                    }
                }
                // Returns to the header's column so that the chart and the text below line up
                // under it.
                col--;
                row++;
                // The blank goes on the row just after the last legend name, and the chart starts
                // on the row after that.
                WriteSummaryExport(row - 1, col, " ");
                InsertChart(row, col);
                WriteSummaryExport(row + 1, col, " ");
                // Leaves 21 rows from the chart's start row before the text resumes.
                row += 21;
            }

            foreach (var fgValue in fit.FitGroups.OrderBy(x => x.Name))
            {
                // A group whose fit entry has no value is skipped and writes no text.
                var cfValue = Calculation.CurveFits.Where(x => x.Key == fgValue.Id).FirstOrDefault();
                if (cfValue.Value != null)
                {
                    WriteSummaryExport(row, col, string.Format(Reporting.SampleGroup, fit.GetSampleGroupName(cfValue.Key)));
                    row++;
                    var equationString = cfValue.Value.EquationString;
                    WriteSummaryExport(row, col, equationString);
                    row++;
                    // Blank rows, the "where" line and the coefficient label/value pairs always go
                    // in columns 0 and 1, whatever col is.
                    WriteSummaryExport(row, 0, " ");
                    row++;
                    var genericEquationString = cfValue.Value.GenericEquationString;
                    WriteSummaryExport(row, col, genericEquationString);
                    row++;
                    WriteSummaryExport(row, 0, Reporting.GenericFormulaWhere);
                    row++;
                    // Coefficients are listed by name, ignoring case with the invariant culture,
                    // so "a", "B", "c" keep that order.
                    foreach (var coeff in cfValue.Value.GenericEquationCoefficients.OrderBy(o => o.Key, StringComparer.InvariantCultureIgnoreCase))
                    {
                        WriteSummaryExport(row, 0, string.Format(Reporting.GenericFormulaCoefficientIs, coeff.Key));
                        WriteSummaryExport(row, 1, coeff.Value);

                        row++;
                    }

                    WriteSummaryExport(row, 0, " ");
                    row++;
                    // G3 gives three significant digits, for example 0.98765 becomes "0.988".
                    var rSqrTemp = string.Format(Reporting.CalculationRSquared, cfValue.Value.RSquared.ToString("G3"));
                    WriteSummaryExport(row, col, rSqrTemp);
                    WriteSummaryExport(row + 1, 0, " ");

                    // Moves past the blank row written just above.
                    row += 2;
                }
            }

            return row;
        }

        /// <summary>
        /// Adds the same sections to ra.Children in order, with no row positions, and always
        /// returns 0. Unlike the grid overload, it leaves out the generic equation and its
        /// coefficients.
        /// </summary>
        public int InsertCurveGraph(RenderArea ra, DoseResponseSummaryItem item, List<Tuple<Guid, string>> unit)
        {
            var fit = item.DoseResponse as Calculations.DoseResponse;
            Calculation = fit;
            var curveFitStep = item.DoseResponse.Step as Domain.DoseResponseStep;
            CurveFitGraphSetting graph = null;
            if (curveFitStep != null && curveFitStep.GraphSettings.Count > 0)
                graph = curveFitStep.GraphSettings.First();

            if (graph != null)
                GraphSetting = graph;

            Initialize(unit.Count == 1 ? unit.First().Item2 : string.Empty, Reporting.Concentration, Reporting.ActivityPcent);
            if (fit.GraphData.Count > 0)
            {
                // The header is a separate bold line; the group names follow as their own lines.
                ra.Children.Add(new RenderText(Reporting.CalculationSampleGroups,
                   new Font("arial", 10, System.Drawing.FontStyle.Bold)));

                int colorIndex = 0;
                foreach (SampleGroup sampleGroup in Calculation.FitGroups.OrderBy(x => x.Name))
                {
                    foreach (var graphEntry in Calculation.GraphData)
                    {
                        if (graphEntry.Key.Equals(sampleGroup.Id))
                        {
                            var groupStyle = new StyleData
                            {
                                IsFontColor = true,
                                FontColor = GroupColors[colorIndex % GroupColors.Count].Color
                            };
                            // The text colour follows the same sequence as the chart series, so it
                            // matches the group's curve.
                            ra.Children.Add(new RenderText(sampleGroup.Name, new Font("arial", 10, System.Drawing.FontStyle.Regular), groupStyle.FontColor));
                            colorIndex++;
                        }
                    }
                }

                ra.Children.Add(new RenderText(" ",
                   new Font("arial", 8, System.Drawing.FontStyle.Regular)));

                // The chart goes after the group list and the spacer line.
                InsertChart(ra);
            }

            foreach (var fgValue in fit.FitGroups.OrderBy(x => x.Name))
            {
                var cfValue = Calculation.CurveFits.Where(x => x.Key == fgValue.Id).FirstOrDefault();
                if (cfValue.Value != null)
                {
                    ra.Children.Add(new RenderText(string.Format(Reporting.SampleGroup, fit.GetSampleGroupName(cfValue.Key)),
                        new Font("arial", 8, System.Drawing.FontStyle.Regular)));

                    var equationString = cfValue.Value.EquationString;
                    ra.Children.Add(new RenderText(equationString,
                            new Font("arial", 8, System.Drawing.FontStyle.Regular)));

                    var rSqrTemp = string.Format(Reporting.CalculationRSquared, cfValue.Value.RSquared.ToString("G3"));
                    ra.Children.Add(new RenderText(rSqrTemp,
                           new Font("arial", 8, System.Drawing.FontStyle.Regular)));

                    ra.Children.Add(new RenderText(" ",
                     new Font("arial", 8, System.Drawing.FontStyle.Regular)));
                }
            }

            return 0;
        }

        /// <summary>
        /// For each group with graph data, in name order, adds three series: the interpolation
        /// line, the valid standard points as squares, and the fitted target points as red donuts.
        /// </summary>
        protected override void CreateChartModels(XYDiagram2D dxDiagram2D)
        {
            int colorIndex = 0;
            var xAxis = new AxisX2D();
            var yAxis = new AxisY2D();

            // The axes are replaced only when there is a graph setting. Without one, the diagram
            // keeps its current axes, but the new local axis objects are still used by the point
            // filter below.
            if (GraphSetting != null)
            {
                if (GraphSetting.XScale == Domain.ScaleType.Logarithmic)
                {
                    xAxis.Logarithmic = true;
                }
                else
                {
                    xAxis.Logarithmic = false;
                }

                if (GraphSetting.YScale == Domain.ScaleType.Logarithmic)
                {
                    yAxis.Logarithmic = true;
                }
                else
                {
                    yAxis.Logarithmic = false;
                }

                dxDiagram2D.AxisX = xAxis;
                dxDiagram2D.AxisY = yAxis;
            }
            foreach (var sampleGroup in Calculation.FitGroups.OrderBy(x => x.Name).ToList())
            {
                foreach (var graphEntry in Calculation.GraphData)
                {
                    if (graphEntry.Key.Equals(sampleGroup.Id))
                    {
                        var interPolatePoints = ToPointList(graphEntry.Value.InterpolationCurve);
                        // CreateDxSeriesLine takes the Y values before the X values; the same
                        // order is used for the point series.
                        Series lineSeries = CreateDxSeriesLine(
                            GroupColors[colorIndex],
                            interPolatePoints.Select(x => x.Y).ToArray(),
                            interPolatePoints.Select(x => x.X).ToArray(),
                            false, 1,
                            LineType.InterPolate,
                            sampleGroup.Name);
                        dxDiagram2D.Series.Add(lineSeries);

                        // Keeps only the standard rows for this group that are Valid and neither
                        // saturated nor disabled.
                        var validRows = Calculation.StandardRows.Where(x => x.Key == graphEntry.Key).Select(x => x.Value).First().Where(x => x.RowType == CurveFitRowType.Valid
                                                                                                            && !x.Saturated && !x.Disabled).ToList();

                        var pathToPoint = new List<Point>();
                        foreach (var row in validRows)
                        {
                            // Rows that IsPointInvalid rejects for the current axes are left off
                            // the chart.
                            if (!IsPointInvalid(xAxis, yAxis, row.Concentration, row.ParentValue))
                            {
                                pathToPoint.Add(new Point(row.Concentration, row.ParentValue));
                            }
                        }
                        var cpValidPoints = CreateDxSeriesPoint(GroupColors[colorIndex],
                            pathToPoint.Select(x => x.Y).ToArray(),
                            pathToPoint.Select(x => x.X).ToArray(),
                            false, 1,
                            MarkerType.Square);
                        dxDiagram2D.Series.Add(cpValidPoints);

                        // ED values are sorted so that target points are added in ascending
                        // ED-level order.
                        var edValues = ((Calculations.DoseResponse)Calculation).EDValues.OrderBy(x => x.Value).ToList();

                        var fitPath = new List<Point>();
                        foreach (var row in ((Calculations.DoseResponse)Calculation).TargetRows.Where(x => x.Key == graphEntry.Key))
                        {
                            foreach (var item in edValues)
                            {
                                // Each ED level is matched to at most one target row.
                                // SingleOrDefault throws if a group has two rows at the same
                                // level, and the level is skipped if there is none.
                                var data = row.Value.SingleOrDefault(x => x.EDLevel == item.Value);
                                if (data != null && !data.Saturated && !data.Disabled)
                                {
                                    // X is the target's concentration value and Y is the signal
                                    // fitted at that ED level.
                                    fitPath.Add(new Point(data.Value.Value, data.FittedEDSignal));
                                }
                            }
                        }
                        var brush = new SolidColorBrush(Colors.Red);
                        // Freezing makes the brush read-only so WPF can share it without change
                        // tracking.
                        if (brush.CanFreeze)
                        {
                            brush.Freeze();
                        }

                        Series targetPoints = CreateDxSeriesPoint(
                            brush,
                            fitPath.Select(x => x.Y).ToArray(),
                            fitPath.Select(x => x.X).ToArray(),
                            false, 1,
                            MarkerType.Donut);
                        dxDiagram2D.Series.Add(targetPoints);
                        colorIndex++;
                        // Wraps the index so that colours repeat once there are more groups than
                        // palette entries, the same as the modulo in the legend.
                        if (colorIndex >= GroupColors.Count) colorIndex = 0;
                    }
                }
            }
        }
    }
}
