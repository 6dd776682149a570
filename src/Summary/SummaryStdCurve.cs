/*
 * Renders the standard-curve summary for one sample group, either as rows of cells through
 * WriteSummaryExport or as text and a chart in a RenderArea. Both InsertCurveGraph overloads first
 * set the state that the chart code reads, which is Calculation, GraphSetting and _graphData, and
 * only then call InsertChart. CreateChartModels then builds the series and axes from that state,
 * so the state must be set before InsertChart runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using DevExpress.Xpf.Charts;
using C1.C1Preview;
using Brimerel.MIP.Reader.Calculations;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.Reporting.Results;
using Brimerel.MIP.Reader.ResultDataStructures;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;
using ScaleType = Brimerel.MIP.Reader.Domain.ScaleType;

namespace Brimerel.MIP.Reader.Reporting.Summary
{
    /// <summary>
    /// Summary Curve Graph
    /// </summary>
    public class SummaryStdCurve : CurveModelBase
    {
        /// <summary>
        /// Graph data for the sample group being rendered, set by InsertCurveGraph and read by
        /// CreateChartModels; a default pair with a null Value means there is nothing to plot.
        /// </summary>
        private KeyValuePair<Guid, IGraphData> _graphData;

        public SummaryStdCurve(object target) : base(target, 18)
        {
        }

        /// <summary>
        /// Writes the chart block, the equation, the generic equation with its coefficients and
        /// R-squared, and returns the next free row; e.g. starting at 10 with graph data and two
        /// coefficients, the chart moves row to 31 and R-squared lands on 38, so it returns 40.
        /// </summary>
        public int InsertCurveGraph(int startRow, int col, StandardCurveSummaryItem item, List<Tuple<Guid, string>> unit)
        {
            int row = startRow;

            // Used below without a null check, so item.StandardCurve must be a StandardCurve.
            var calculation = item.StandardCurve as StandardCurve;
            Calculation = calculation;

            // When no unit matches the sample group, Initialize is not called.
            var groupUnit = unit.Where(x => x.Item1 == item.SampleGroupId).FirstOrDefault();
            if (groupUnit != null)
            {
                Initialize(groupUnit.Item2, Reporting.Concentration, Reporting.Signal, "");
            }

            var curveFitStep = item.StandardCurve.Step as StandardCurveStep;
            CurveFitGraphSetting graphSetting = null;

            if (curveFitStep != null && curveFitStep.GraphSettings.Count > 0)
            {
                // SingleOrDefault throws if more than one setting matches the group and gives null
                // if none does, in which case GraphSetting is not assigned here.
                graphSetting = curveFitStep.GraphSettings.Where(x => x.SampleGroup.Id == item.SampleGroupId).SingleOrDefault();
            }

            //Override default curvefit scaling with exported scaling
            if (graphSetting != null)
            {
                GraphSetting = graphSetting;
            }

            if (calculation.GraphData.Count > 0)
            {
                // A group with no entry yields a default pair whose Value is null, which
                // CreateChartModels treats as no data; more than one entry for the group throws.
                _graphData = calculation.GraphData.Where(x => x.Key == item.SampleGroupId).SingleOrDefault();

                // Blank cells go above and below the chart cell, and 21 rows are reserved for the
                // chart.
                WriteSummaryExport(row - 1, col, " ");
                // Insert graph
                InsertChart(row, col);
                WriteSummaryExport(row + 1, col, " ");
                row = row + 21;
            }

            // Insert curve fit equation under chart
            var equation = calculation.CurveFits.Single(x => x.Key == item.SampleGroupId);
            string equationString = equation.Value.EquationString;
            WriteSummaryExport(row, col, equationString);
            row++;
            // Blank spacer cell in column 0 separates the equation from the generic form.
            WriteSummaryExport(row, 0, " "); 
            row++;

            var genericEquation = calculation.CurveFits.Single(x => x.Key == item.SampleGroupId);
            string genericEquationString = genericEquation.Value.GenericEquationString;
            WriteSummaryExport(row, col, genericEquationString);
            row++;
            WriteSummaryExport(row, 0, Reporting.GenericFormulaWhere);
            row++;
            // Coefficients are written in name order, ignoring case under the invariant culture,
            // with the label in column 0 and the value in column 1, one row each.
            foreach (KeyValuePair<string, string> pair in genericEquation.Value.GenericEquationCoefficients.OrderBy(o => o.Key, StringComparer.InvariantCultureIgnoreCase))
            {
                WriteSummaryExport(row, 0, string.Format(Reporting.GenericFormulaCoefficientIs, pair.Key));
                WriteSummaryExport(row, 1, pair.Value);
                row++;
            }
            WriteSummaryExport(row, 0, " ");
            row++;

            // Insert RSquared.
            var rSquared = string.Format(Reporting.CalculationRSquared,
                calculation.CurveFits.Single(x => x.Key == item.SampleGroupId).Value.RSquared.ToString("G3"));
            WriteSummaryExport(row, col, rSquared);
            WriteSummaryExport(row + 1, 0, " ");
            row = row + 2;

            return row;
        }

        /// <summary>
        /// Print-preview form that appends the chart, the equation and R-squared to ra in that
        /// order, without the generic equation; it returns 0 in every case.
        /// </summary>
        public int InsertCurveGraph(RenderArea ra, StandardCurveSummaryItem item, List<Tuple<Guid, string>> unit)
        {
            var calculation = item.StandardCurve as StandardCurve;
            Calculation = calculation;

            var groupUnit = unit.Where(x => x.Item1 == item.SampleGroupId).FirstOrDefault();
            if (groupUnit != null)
            {
                Initialize(groupUnit.Item2, Reporting.Concentration, Reporting.Signal, "");
            }


            var curveFitStep = item.StandardCurve.Step as StandardCurveStep;
            CurveFitGraphSetting graphSetting = null;

            if (curveFitStep != null && curveFitStep.GraphSettings.Count > 0)
            {
                graphSetting = curveFitStep.GraphSettings.Where(x => x.SampleGroup.Id == item.SampleGroupId).SingleOrDefault();
            }

            //Override default curvefit scaling with exported scaling
            if (graphSetting != null)
            {
                GraphSetting = graphSetting;
            }


            if (calculation.GraphData.Count > 0)
            {
                _graphData = calculation.GraphData.Where(x => x.Key == item.SampleGroupId).SingleOrDefault();

                // Insert graph
                InsertChart(ra);           
            }

            // Insert curve fit equation under chart
            var equation = calculation.CurveFits.Where(x => x.Key == item.SampleGroupId).Single();
            string equationString = equation.Value.EquationString;
            // Each text is added as its own child of ra in 8-point Arial.
            ra.Children.Add(new RenderText(equationString, new Font("arial", 8)));

            // Insert RSquared.
            var rSquared = string.Format(Reporting.CalculationRSquared,
                calculation.CurveFits.Where(x => x.Key == item.SampleGroupId).Single().Value.RSquared.ToString("G3"));
            ra.Children.Add(new RenderText(rSquared, new Font("arial", 8)));
            ra.Children.Add(new RenderText(" ", new Font("arial", 8)));

            return 0;
        }

        /// <summary>
        /// Builds the chart from _graphData and GraphSetting, adding series in this order: the
        /// extrapolation line, then the interpolation line, then the data points.
        /// </summary>
        protected override void CreateChartModels(XYDiagram2D dxDiagram2D)
        {
            // The dark orange extrapolation line is drawn only when the calculation extrapolates
            // and the group has graph data.
            if (Calculation.Extrapolate && _graphData.Value != null)
            {
                List<Point> extraPoints = ToPointList(_graphData.Value.ExtrapolationCurve);

                var ColorPicker = new SolidColorBrush(Colors.DarkOrange);
                // Freezing makes the brush read-only when WPF allows it.
                if (ColorPicker.CanFreeze) ColorPicker.Freeze();

                Series extraSeries = CreateDxSeriesLine(ColorPicker, extraPoints.Select(x => x.Y).ToArray(), extraPoints.Select(x => x.X).ToArray(), false, 1, LineType.ExtraPolate);

                dxDiagram2D.Series.Add(extraSeries);
            }

            // create Axis
            AxisX2D axisX2D = new AxisX2D();
            AxisY2D axisY2D = new AxisY2D();

            // NaN marks "no value yet" so that SetYMinMax can fill these in from the plotted
            // points.
            double ymin = double.NaN;
            double ymax = double.NaN;

            // Log scaling for each axis follows the graph setting, and the axes are attached to
            // the diagram only when a setting exists.
            if (GraphSetting != null)
            {
                // If Log Plot Showing.
                if (GraphSetting.XScale == ScaleType.Log)
                    axisX2D.Logarithmic = true;
                else
                    axisX2D.Logarithmic = false;
                if (GraphSetting.YScale == ScaleType.Log)
                    axisY2D.Logarithmic = true;
                else
                    axisY2D.Logarithmic = false;
                dxDiagram2D.AxisX = axisX2D;
                dxDiagram2D.AxisY = axisY2D;
            }

            if (_graphData.Value != null)
            {
                List<Point> point = ToPointList(_graphData.Value.InterpolationCurve);
                var ColorPicker = new SolidColorBrush(Colors.Green);
                if (ColorPicker.CanFreeze) ColorPicker.Freeze();

                Series dp = CreateDxSeriesLine(ColorPicker, point.Select(x => x.Y).ToArray(), point.Select(x => x.X).ToArray(), false, 1,LineType.InterPolate);

                dxDiagram2D.Series.Add(dp);
                // The y range is widened to cover the interpolation curve.
                SetYMinMax(ref ymin, ref ymax, point);

                // With replicates shown, Standard rows are plotted as circles; otherwise Normal
                // rows are plotted as squares. In both cases saturated and disabled rows are left
                // out.
                if (GraphSetting != null && GraphSetting.ShowReplicates)
                {
                    // First throws if StandardRows has no entry for this group's key.
                    var standardResultRow =
                        Calculation.StandardRows
                            .Where(x => x.Key == _graphData.Key)
                            .Select(x => x.Value)
                            .First()
                            .Where(x => x.RowType == CurveFitRowType.Standard && !x.Saturated && !x.Disabled)
                            .ToList();

                    var points = new List<Point>();
                    foreach (CurveFitResultRow row in standardResultRow)
                     {
                        // Only points that IsPointInvalid does not flag for these axes are
                        // plotted.
                        if (!IsPointInvalid(axisX2D, axisY2D, row.Concentration, row.ParentValue))
                        {
                            points.Add(new Point(row.Concentration, row.ParentValue));
                        }
                    }

                    var stdColorPicker = new SolidColorBrush(Colors.Red);
                    if (stdColorPicker.CanFreeze) stdColorPicker.Freeze();
                    Series dp1 = CreateDxSeriesPoint(stdColorPicker, points.Select(x => x.Y).ToArray(), points.Select(x => x.X).ToArray(), false, 1, MarkerType.Circle);
                    dxDiagram2D.Series.Add(dp1);
                    // The range is widened again so the visible points fit.
                    SetYMinMax(ref ymin, ref ymax, points);
                }
                else
                {
                    var standardResultRow =
                        Calculation.StandardRows
                            .Where(x => x.Key == _graphData.Key)
                            .Select(x => x.Value)
                            .First()
                            .Where(x => x.RowType == CurveFitRowType.Normal && !x.Saturated && !x.Disabled)
                            .ToList();

                    var points = new List<Point>();
                    foreach (CurveFitResultRow row in standardResultRow)
                    {
                        if (!IsPointInvalid(axisX2D, axisY2D, row.Concentration, row.ParentValue))
                        {
                            points.Add(new Point(row.Concentration, row.ParentValue));
                        }
                    }

                    var stdColorPicker = new SolidColorBrush(Colors.Red);
                    if (stdColorPicker.CanFreeze) stdColorPicker.Freeze();
                    Series dp1 = CreateDxSeriesPoint(stdColorPicker, points.Select(x => x.Y).ToArray(), points.Select(x => x.X).ToArray(), false, 1, MarkerType.Square);
                    dxDiagram2D.Series.Add(dp1);
                    SetYMinMax(ref ymin, ref ymax, points);
                }

                // Set up the visual range 
                var yrange = new Range();

                // When nothing set a bound, the axis falls back to 0 for ymin and 100 for ymax.
                if (double.IsNaN(ymin)) ymin = 0;
                if (double.IsNaN(ymax)) ymax = 100;

                yrange.MinValue = ymin;
                yrange.MaxValue = ymax;

                // The whole range and the visual range are given the same bounds.
                axisY2D.WholeRange = yrange;
                axisY2D.VisualRange = yrange;
            }
        }
    }
}
