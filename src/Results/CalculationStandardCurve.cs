/*
 * Writes the PDF export section for a standard-curve calculation into a grid of rows and tab
 * columns, and builds the chart series shown in that section. The section can hold a sample group
 * heading, a chart block, error messages, curve equations with coefficients, R², a table of
 * standard rows, and the group's results laid out either as a sortable list or as plate grids.
 * Each ExtractCurveData overload first sets shared state: the base Calculation and GraphSetting,
 * plus _graphData, _resultsList, _resultNode, _uiColInfo and _defaultOrder. CreateChartModels and
 * the table writers read that state later. Row and tab values track the next free cell and are
 * passed along or returned, so each writer continues where the previous one stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using C1.C1Preview;
using DevExpress.Xpf.Charts;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Calculations;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using Plate = Brimerel.MIP.Platform.Domain.Plate;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;
using ScaleType = Brimerel.MIP.Reader.Domain.ScaleType;

namespace Brimerel.MIP.Reader.Reporting.Results
{
    using Session = Brimerel.MIP.Platform.Domain.Session;

    /// <summary>
    /// Model for standard curve calculation file pdf export 
    /// </summary>
    public class CalculationStandardCurve : CurveModelBase
    {
        /// <summary>
        /// Key is the group id whose standard rows feed the chart, and Value holds its fitted
        /// curves. Only the graph-data overload sets it; otherwise Value stays null, and
        /// CreateChartModels then draws no curves or points.
        /// </summary>
        private KeyValuePair<Guid, IGraphData> _graphData;
        /// <summary>
        /// The current sample group's result rows in plate, measurement-time, well-row, well-column
        /// and sample-id order. CreateChartModels reads it for unknown points, and the list and
        /// plate writers read it for output.
        /// </summary>
        private List<CurveFitResultRow> _resultsList;
        /// <summary>
        /// Kept so CreateChartModels can read the step's graph settings and CreateResultsPlate can
        /// hand the node to the plate exporter.
        /// </summary>
        private ResultTreeNode _resultNode;
        /// <summary>
        /// Used only when CreateResultsPlate delegates plate rendering to ResultEndPointPlatePdf.
        /// </summary>
        private Session _session;
        /// <summary>
        /// Column names and visibility read from xmlData by ExtractSortingXmlData.
        /// CreateResultsList looks each column up in it by name.
        /// </summary>
        private List<UITabInfo> _uiColInfo;
        /// <summary>
        /// True when the stored layout asks for default ordering. In that case CreateResultsList
        /// writes every column whatever its visibility, and the result list is not re-sorted.
        /// </summary>
        private bool _defaultOrder;

        /// <summary>
        /// Default constructor 
        /// </summary>
        /// <param name="target"></param>
        /// <param name="session"></param>
        public CalculationStandardCurve(object target, Session session)
            : base(target)
        {
            // The session is stored and not otherwise used until plate-form results are exported.
            _session = session;
        }

        /// <summary>
        /// Extract calculation data
        /// </summary>
        /// <param name="row"></param>
        /// <param name="resultNode"></param>
        /// <param name="measurementResults"></param>
        /// <param name="xmlData"></param>
        /// <param name="list"></param>
        /// <param name="exportCurves"></param>
        /// <param name="tab"></param>
        /// <returns>last row</returns>
        public int ExtractCurveData(int row, ResultTreeNode resultNode, List<Results> measurementResults, string xmlData, bool? list = false, bool exportCurves = true, int tab = 0)
        {
            // Receives the plate that GetTopLeftWell finds; only the returned well is used.
            Plate tempPlate;
            // The base Calculation property is set here, before any output, because the sorting
            // and later writers read it.
            Calculation = resultNode.Calculation as StandardCurve;

            if (Calculation == null)
            {
                // When the calculation is not a StandardCurve, nothing is written and the caller's
                // row comes back unchanged.
                return row;
            }
            bool usedFallbackOrder = false;
            // Only the first StandardRows entry is used. First throws if StandardRows is empty, so
            // at least one entry is required past this point.
            var orderedResults = Calculation.StandardRows.Select(x => x.Value).First().ToList();

            try
            {
                // Rows are sorted by sample name, then each average row ahead of its replicates
                // (descending on a bool puts true first), then by well row and column. Rows
                // without a well take the sample's top-left well in the plate layout. Example: for
                // one sample with an average and replicates at (Y0,X1) and (Y0,X0), the order is
                // average, (0,0), (0,1).
                orderedResults =
                    orderedResults
                        .OrderBy(x => x.Sample.Name)
                        .ThenByDescending(x => x.RowType == CurveFitRowType.Average)
                        .ThenBy(x => x.Well != null ? x.Well.WellLocationY : x.Sample.GetTopLeftWell(Calculation.PlateLayout, out tempPlate).WellLocationY)
                        .ThenBy(x => x.Well != null ? x.Well.WellLocationX : x.Sample.GetTopLeftWell(Calculation.PlateLayout, out tempPlate).WellLocationX)
                        .ToList();
            }

            catch (Exception)
            {
                // Reached when resolving a well position throws. The rows then keep only the
                // name-and-average order, with no well positions.
                orderedResults =
                    orderedResults
                        .OrderBy(x => x.Sample.Name)
                        .ThenByDescending(x => x.RowType == CurveFitRowType.Average)
                        .ToList();
                // usedFallbackOrder marks that the fallback order was used. The chart block below runs
                // only when this is true and exportCurves is set.
                usedFallbackOrder = true;
            }

            #region Print out curves and results

            // The single & evaluates both flags.
            if (exportCurves & usedFallbackOrder)
            {
                // The rows are read again from the first StandardRows entry and ordered by sample
                // name with averages first.
                orderedResults =
                    Calculation.StandardRows.Select(x => x.Value).First()
                        .OrderBy(x => x.Sample.Name)
                        .ThenByDescending(x => x.RowType == CurveFitRowType.Average)
                        .ToList();

                // The chart is framed by a blank line above and below. InsertChart places it at
                // the current row.
                WriteExport(row - 1, tab, " ", null, true);
                InsertChart(row, tab);
                WriteExport(row + 1, tab, " ", null, true);

                // 21 rows are reserved so that the text that follows starts below the chart area.
                row += 21;

                // HasNegativeLog is set while chart series are built on a logarithmic axis. When
                // it is set, a warning in the error style is followed by a blank line, for two
                // rows in all. When it is not set, a single spacer row is used.
                if (HasNegativeLog)
                {
                    WriteExport(row, tab, Brimerel.MIP.Platform.Domain.Resources.Platform_Domain.CurveFitLogNegativeValues, ErrorStyle, true, false, 6, false);
                    WriteExport(row + 1, tab, " ", null, true);
                    row = row + 2;
                }
                else
                {
                    row++;
                }
            }

            #endregion

            // Leaves two rows between the chart area and the table header.
            row += 2;

            /*Export Result Data into table*/
            InsertCurveFitRows(ref row, ref tab, tab, orderedResults);

            // Table is the base class's render table that collects the written cells. Here it is
            // attached to its document body once the section is complete.
            if (Table != null)
            {
                Table.Document.Body.Children.Add(Table);
            }

            // Returns the next free row so the caller can continue below this section.
            return row;
        }

        /// <summary>
        /// Extract calculation data from meta file to pdf file
        /// </summary>
        /// <param name="row"></param>
        /// <param name="resultNode"></param>
        /// <param name="measurementResults">Results from calculation</param>
        /// <param name="graphData"></param>
        /// <param name="sampleGroup"></param>
        /// <param name="xmlData"></param>
        /// <param name="list">List or plate form</param>
        /// <param name="exportCurves">Show curve or not</param>
        /// <param name="tab">Tab</param>
        /// <returns></returns>
        public int ExtractCurveData(int row, ResultTreeNode resultNode, List<Results> measurementResults, KeyValuePair<Guid, IGraphData> graphData, SampleGroup sampleGroup, string xmlData, bool? list = false, bool exportCurves = true, int tab = 0)
        {
            // Remembers the section's first column so that the standard-row table returns to it
            // after each row.
            int tabStart = tab;
            // Stays empty unless the first measurement result carries a unit entry for this
            // graph's group.
            string yUnit = string.Empty;
            // Stored before InsertChart runs, because CreateChartModels reads it to decide which
            // group's curves and points to draw.
            _graphData = graphData;
            Calculation = resultNode.Calculation as StandardCurve;

            // A null form choice is treated as false, which means plate form rather than list
            // form.
            if (list == null)
                list = false;

            // All result rows of the calculation item are cast to CurveFitResultRow. Cast throws
            // if any item is of another type.
            var orderedResults = resultNode.Calculation.Item.ResultData
                .Cast<CurveFitResultRow>().ToList();

            _resultNode = resultNode;

            #region Curve Fit Type Target: Add target standards

            // For curve-fit steps, the target rows of each key are added to the pool, so they can
            // pass the group filter below together with the ordinary rows.
            if (resultNode.Step.Type == StepType.CurveFit)
            {
                foreach (var target in ((StandardCurve)resultNode.Calculation).TargetRows)
                {
                    foreach (var item in target.Value)
                    {
                        orderedResults.Add(item);
                    }
                }
            }
            #endregion

            /*Sample Group Name*/
            WriteExport(row, tab, string.Format(Reporting.SampleGroup, sampleGroup.Name),
                null, true, false, 5, false);

            // The heading takes one row and one row is left empty below it.
            row += 2;

            // Keeps only rows whose FitGroup is this sample group and removes duplicates by the
            // row type's equality. It then orders by plate number, measurement time, well row,
            // well column and sample id. Rows without a well sort as row and column 0, so they
            // come ahead of well A1's neighbours on the same plate and time.
            _resultsList =
                orderedResults.Where(x => x.FitGroup == sampleGroup.Id)
                    .Distinct()
                    .OrderBy(x => x.Plate.PlateNumber)
                    .ThenBy(x => x.MeasurementTime)
                    .ThenBy(x => x.Well != null ? x.Well.WellLocationY : 0)
                    .ThenBy(x => x.Well != null ? x.Well.WellLocationX : 0)
                    .ThenBy(x => x.Sample.Id)
                    .ToList();

            /*Get unit fot Y axis*/
            foreach (Tuple<string, object> custom in measurementResults.First().CustomCalculationData)
            {
                if (custom.Item1.CompareTo("unit") == 0)
                {
                    if (custom.Item2 != null)
                    {
                        Tuple<Guid, string> groupUnit = custom.Item2 as Tuple<Guid, string>;

                        if (groupUnit.Item1 == graphData.Key)
                        {
                            yUnit = groupUnit.Item2;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(yUnit))
                {
                    break;
                }
            }

            // Passes the unit and the concentration and signal labels to the base model. The Unit
            // used in later column headers is read back from the base class.
            Initialize(yUnit, Reporting.Concentration, Reporting.Signal, string.Empty);

            /*Initialize graph setting*/
            var step = _resultNode.Step as StandardCurveStep;

            // Without a matching step setting, whatever GraphSetting the base already holds is
            // kept.
            CurveFitGraphSetting setting = null;

            if (step != null && step.GraphSettings.Count > 0)
            {
                // SingleOrDefault returns null when no setting has this group's id, and throws
                // when more than one does.
                setting = step.GraphSettings.SingleOrDefault(x => x.SampleGroup.Id == sampleGroup.Id);
            }

            if (setting != null)
                GraphSetting = setting;

            #region Chart

            /*Chart and standards*/
            if (Calculation.StandardRows.Count > 0)
            {
                // Receives the plate that GetTopLeftWell finds; only the well is used.
                Plate tempPlate;
                // The standard rows of this sample group are used for the table. First throws when
                // StandardRows has no entry for the group's id.
                var tmpResults =
                    Calculation.StandardRows.Where(x => x.Key.Equals(sampleGroup.Id))
                        .Select(x => x.Value)
                        .First()
                        .ToList();

                // Uses the same name, average-first and well-position order as the other overload.
                // If a well position cannot be resolved, it falls back to name and average order
                // only.
                try
                {
                    tmpResults =
                        Calculation.StandardRows.Where(x => x.Key.Equals(sampleGroup.Id)).Select(x => x.Value).First()
                            .OrderBy(x => x.Sample.Name)
                            .ThenByDescending(x => x.RowType == CurveFitRowType.Average)
                            .ThenBy(x => x.Well != null ? x.Well.WellLocationY : x.Sample.GetTopLeftWell(Calculation.PlateLayout, out tempPlate).WellLocationY)
                            .ThenBy(x => x.Well != null ? x.Well.WellLocationX : x.Sample.GetTopLeftWell(Calculation.PlateLayout, out tempPlate).WellLocationX)
                            .ToList();
                }
                catch (Exception)
                {
                    tmpResults =
                        Calculation.StandardRows.Where(x => x.Key.Equals(sampleGroup.Id)).Select(x => x.Value).First()
                            .OrderBy(x => x.Sample.Name)
                            .ThenByDescending(x => x.RowType == CurveFitRowType.Average)
                            .ToList();
                }

                // When curves are exported and graph data exists, the table takes the standard
                // rows of the graph's key instead of the sample group. The result is identical
                // when the two ids match.
                if (exportCurves)
                {
                    if (graphData.Value != null)
                    {
                        tmpResults =
                        Calculation.StandardRows.Where(x => x.Key.Equals(graphData.Key)).Select(x => x.Value).First()
                            .ToList();
                        // Reorders the graph-key rows with well positions. The catch below keeps
                        // only name and average order when a position lookup throws.
                        try
                        {
                            tmpResults =
                                Calculation.StandardRows.Where(x => x.Key.Equals(graphData.Key))
                                    .Select(x => x.Value)
                                    .First()
                                    .OrderBy(x => x.Sample.Name)
                                    .ThenByDescending(x => x.RowType == CurveFitRowType.Average)
                                    .ThenBy(x => x.Well != null ? x.Well.WellLocationY : x.Sample.GetTopLeftWell(Calculation.PlateLayout, out tempPlate).WellLocationY)
                                    .ThenBy(x => x.Well != null ? x.Well.WellLocationX : x.Sample.GetTopLeftWell(Calculation.PlateLayout, out tempPlate).WellLocationX)
                                    .ToList();
                        }
                        catch (Exception)
                        {
                            tmpResults =
                            Calculation.StandardRows.Where(x => x.Key.Equals(graphData.Key)).Select(x => x.Value).First()
                                .OrderBy(x => x.Sample.Name)
                                .ThenByDescending(x => x.RowType == CurveFitRowType.Average)
                                .ToList();
                        }
                    }

                    // The chart sits between two blank lines and 21 rows are reserved for it, as
                    // in the other overload.
                    WriteExport(row - 1, tab, " ", null, true);
                    InsertChart(row, tab);
                    WriteExport(row + 1, tab, " ", null, true);

                    row += 21;
                }

                // Only errors that belong to both the step of the first measurement result and
                // this sample group are printed, one line each.
                foreach (var error in resultNode.Calculation.Errors)
                {
                    /*Exception for only one step and one sample group*/
                    if (error.StepId == measurementResults.First().Step.Id
                        && error.SampleGroup == sampleGroup.Id)
                    {
                        WriteExport(row, tab, error.Message, ErrorStyle, true, false, 6, false);
                        row++;
                    }
                }

                // This check runs after InsertChart, so the flag reflects any negative values met
                // while the chart series were built.
                if (HasNegativeLog)
                {
                    WriteExport(row, tab, Brimerel.MIP.Platform.Domain.Resources.Platform_Domain.CurveFitLogNegativeValues, ErrorStyle, true, false, 6, false);
                    WriteExport(row + 1, tab, " ", null, true);
                    row = row + 2;
                }
                else
                {
                    row++;
                }

                /*Export equation*/
                var listCurveFits =
                    Calculation.CurveFits.Where(x => x.Key == sampleGroup.Id).ToList();

                foreach (var curve in listCurveFits)
                {
                    if (!string.IsNullOrEmpty(curve.Value.EquationString))
                    {
                        WriteExport(row, tab, curve.Value.EquationString, null, true, false, 6, false);
                        row++;

                        WriteSummaryExport(row, tab, " ");
                        row++;

                        string eq = curve.Value.GenericEquationString;
                        WriteExport(row, tab, eq, null, true, false, 6, false);
                        row++;

                        WriteSummaryExport(row, tab, Reporting.GenericFormulaWhere);
                        row++;

                        // Coefficients are ordered by name, ignoring case. Each name goes in the
                        // current column and its value in the next column on the same row.
                        // Example: keys "b" and "A" print as "A" then "b".
                        foreach (KeyValuePair<string, string> coefficient in curve.Value.GenericEquationCoefficients.OrderBy(o => o.Key, StringComparer.InvariantCultureIgnoreCase))
                        {
                            WriteSummaryExport(row, tab, string.Format(Reporting.GenericFormulaCoefficientIs, coefficient.Key));
                            WriteSummaryExport(row, tab + 1, coefficient.Value);
                            row++;
                        }

                        WriteSummaryExport(row, tab, " ");
                        row++;
                    }
                }

                // Single requires exactly one curve fit for the group. G3 keeps three significant
                // digits, so 0.998765 prints as 0.999.
                if (listCurveFits.Count > 0)
                {
                    WriteExport(row, tab,
                        string.Format(Reporting.CalculationRSquared,
                            Calculation.CurveFits.Single(x => x.Key == sampleGroup.Id).Value.RSquared.ToString("G3")), null,
                        true, false, 6, false);
                }

                // The R² line sits on the current row, the blank line on the next, and writing
                // resumes two rows down.
                WriteExport(row + 1, tab, " ", null, true);
                row += 2;

                /*Export*/
                InsertCurveFitRows(ref row, ref tab, tabStart, tmpResults);

                // With no result rows for the group, only the collected table is attached and no
                // list or plate output follows.
                if (_resultsList.Count > 0)
                {
                    if (list.Value)
                    {
                        // Only Standard and Unknown rows appear in the results; average and
                        // replicate rows are left out.
                        var resultRows = _resultsList
                            .Where(r => r.RowType == CurveFitRowType.Standard || r.RowType == CurveFitRowType.Unknown)
                            .ToList();

                        _uiColInfo = new List<UITabInfo>();
                        List<ResultData> resultsDataList = new List<ResultData>();
                        string sortColumn, sortDirection;

                        // Reads the column layout and sort choice from xmlData into the fields.
                        // The return value tells whether default ordering applies.
                        _defaultOrder = ExtractSortingXmlData(xmlData, out sortColumn, out sortDirection, ref _uiColInfo, sampleGroup.Id, 1);
                        resultsDataList = ExtractResults(resultRows, Calculation);

                        if (!_defaultOrder)
                        {
                            // If SortList throws, the exception is swallowed and the list stays in
                            // extraction order.
                            try
                            {
                                resultsDataList = SortList(sortColumn, sortDirection, resultsDataList, false, StepType.CurveFit);
                            }
                            catch (Exception) { }
                        }

                        row = CreateResultsList(row, tab, resultsDataList);
                    }
                    else
                        row = CreateResultsPlate(row, tab);
                }
                else
                {
                    if (Table != null)
                    {
                        Table.Document.Body.Children.Add(Table);
                    }
                }
            }
            else
            {
                // With no standard rows, the section shows a blank line and, two rows lower, a
                // no-results message. No chart or table is written.
                WriteExport(row, tab, " ", null, true);
                row += 2;
                WriteExport(row, tab, Reporting.CalculationNoResults, null, true);

                if (Table != null)
                {
                    Table.Document.Body.Children.Add(Table);
                }
            }

            #endregion

            return row;
        }

        /// <summary>
        /// Fills the diagram in a fixed order: an optional orange extrapolation line, the axis
        /// scales, a green interpolation line, red standard points, grey unknown points, and
        /// finally a fixed Y range. Everything after the axis setup runs only when _graphData has a
        /// value. HasNegativeLog is set here and read afterwards by ExtractCurveData.
        /// </summary>
        protected override void CreateChartModels(XYDiagram2D dxDiagram2D)
        {
            #region Create Extrapolation curve

            // The extrapolation curve is drawn only when this group has graph data.
            if (Calculation.Extrapolate && _graphData.Value != null)
            {
                // The curve is turned into points. CreateDxSeriesLine takes the Y values before
                // the X values.
                var pointList = ToPointList(_graphData.Value.ExtrapolationCurve);
                // A frozen brush can no longer be changed. CanFreeze is checked first, so Freeze
                // is called only when the brush permits it.
                var color = new SolidColorBrush {Color = Colors.DarkOrange};
                if (color.CanFreeze)
                {
                    color.Freeze();
                }

                var dxSeriesLineExtraPolate = CreateDxSeriesLine(color, pointList.Select(x => x.Y).ToArray(), pointList.Select(x => x.X).ToArray(), false, 1, LineType.ExtraPolate, string.Empty);
                dxDiagram2D.Series.Add(dxSeriesLineExtraPolate);
            }

            #endregion

            #region XY Axis setting

            // These axes are attached to the diagram only when GraphSetting exists. Otherwise they
            // stay non-logarithmic and are still used for the validity checks below.
            var axisX = new AxisX2D();
            var axisY = new AxisY2D();

            // NaN means that no point has been seen yet. SetYMinMax widens the range as each
            // series is added.
            var minVisibleRangeY = double.NaN;
            var maxVisibleRangeY = double.NaN;

            // Each axis is logarithmic exactly when its scale setting is Logarithmic.
            if (GraphSetting != null)
            {
                if (GraphSetting.XScale == ScaleType.Logarithmic)
                {
                    axisX.Logarithmic = true;
                }
                else
                {
                    axisX.Logarithmic = false;
                }

                if (GraphSetting.YScale == ScaleType.Logarithmic)
                {
                    axisY.Logarithmic = true;
                }
                else
                {
                    axisY.Logarithmic = false;
                }

                dxDiagram2D.AxisX = axisX;
                dxDiagram2D.AxisY = axisY;
            }

            #endregion

            if (_graphData.Value != null)
            {
                #region Create interpolation curve

                var pointList = ToPointList(_graphData.Value.InterpolationCurve);
                var color = new SolidColorBrush {Color = Colors.Green};
                if (color.CanFreeze)
                {
                    color.Freeze();
                }

                var dxSeriesLineInterploate = CreateDxSeriesLine(color,
                    pointList.Select(x => x.Y).ToArray(), pointList.Select(x => x.X).ToArray(),
                    false, 1, LineType.InterPolate, string.Empty);

                dxDiagram2D.Series.Add(dxSeriesLineInterploate);

                // The Y range first covers the interpolation curve and is then widened by the
                // point series below.
                SetYMinMax(ref minVisibleRangeY, ref maxVisibleRangeY, pointList);

                #endregion

                // A negative concentration among the key group's standards, on a logarithmic X
                // axis, sets the warning flag. The flag is only ever set to true here, never
                // cleared.
                if (axisX.Logarithmic)
                {
                    if (Calculation.StandardRows.Where(x => x.Key == _graphData.Key).Select(x => x.Value).First().Any(x => x.Concentration < 0))
                    {
                        HasNegativeLog = true;
                    }
                }
                // The same applies on the Y axis when a standard's signal (ParentValue) is
                // negative.
                if (axisY.Logarithmic)
                {
                    if (Calculation.StandardRows.Where(x => x.Key == _graphData.Key).Select(x => x.Value).First().Any(x => x.ParentValue < 0))
                    {
                        HasNegativeLog = true;
                    }
                }

                #region Standard Replicates

                // When replicates are shown, each usable replicate is plotted as a circle.
                // Otherwise the average rows are plotted as squares. Saturated and disabled rows
                // are left out in both cases.
                if (GraphSetting != null && GraphSetting.ShowReplicates)
                {
                    var dataStandard =
                        Calculation.StandardRows.Where(x => x.Key == _graphData.Key).Select(x => x.Value).First().Where(
                            x =>
                                x.RowType == CurveFitRowType.Replicate && !x.Saturated && !x.Disabled).ToList();

                    var pointReplicateList = new List<Point>();

                    foreach (var row in dataStandard)
                    {
                        // A point is added only when IsPointInvalid returns false for its
                        // concentration and signal on the current axes.
                        if (!IsPointInvalid(axisX, axisY, row.Concentration, row.ParentValue))
                        {
                            pointReplicateList.Add(new Point(row.Concentration, row.ParentValue));
                        }
                    }

                    // Standard points use a frozen red brush.
                    var redSolidColorBrush = new SolidColorBrush();
                    redSolidColorBrush.Color = Colors.Red;
                    if (redSolidColorBrush.CanFreeze)
                    {
                        redSolidColorBrush.Freeze();
                    }

                    var dxSeriesReplicates = CreateDxSeriesPoint(redSolidColorBrush,
                        pointReplicateList.Select(x => x.Y).ToArray(), pointReplicateList.Select(x => x.X).ToArray(),
                        false, 1, MarkerType.Circle);

                    dxDiagram2D.Series.Add(dxSeriesReplicates);
                    SetYMinMax(ref minVisibleRangeY, ref maxVisibleRangeY, pointReplicateList);
                }
                else
                {
                    // Average rows stand in for their replicates when ShowReplicates is off or
                    // there is no GraphSetting.
                    var dataStandard =
                        Calculation.StandardRows.Where(x => x.Key == _graphData.Key).Select(x => x.Value).First().Where(
                            x =>
                                x.RowType == CurveFitRowType.Average && !x.Saturated && !x.Disabled).ToList();

                    var pointReplicateList = new List<Point>();

                    foreach (var row in dataStandard)
                    {
                        // Average points go through the same axis check as replicates before they
                        // are plotted.
                        if (!IsPointInvalid(axisX, axisY, row.Concentration, row.ParentValue))
                        {
                            pointReplicateList.Add(new Point(row.Concentration, row.ParentValue));
                        }
                    }

                    var redSolidColorBrush = new SolidColorBrush();
                    redSolidColorBrush.Color = Colors.Red;
                    if (redSolidColorBrush.CanFreeze)
                    {
                        redSolidColorBrush.Freeze();
                    }

                    var dxSeriesReplicates = CreateDxSeriesPoint(redSolidColorBrush,
                        pointReplicateList.Select(x => x.Y).ToArray(), pointReplicateList.Select(x => x.X).ToArray(),
                        false, 1, MarkerType.Square);

                    dxDiagram2D.Series.Add(dxSeriesReplicates);
                    SetYMinMax(ref minVisibleRangeY, ref maxVisibleRangeY, pointReplicateList);
                }

                #endregion

                #region Unknowns

                #region Unknowns and samples in the plate that not used in the sample group

                // Unknowns are drawn only when GraphSetting asks for them and the group has result
                // rows. Each point uses the computed concentration (Value) as X and the signal
                // (ParentValue) as Y.
                if (GraphSetting != null && GraphSetting.ShowUnknowns)
                {
                    if (_resultsList.Count > 0)
                    {
                        var unknownPointList = new List<Point>();

                        foreach (var result in _resultsList)
                        {
                            // Infinite and NaN concentrations are skipped, and so are samples that
                            // are not of the Unknown type.
                            if (!double.IsInfinity(result.Value.Value) && !double.IsNaN(result.Value.Value) &&
                                result.Sample.SampleType == SampleType.Unknown)
                            {
                                // Null is passed for the X axis, so only the Y axis is given to
                                // the check.
                                if (!IsPointInvalid(null, axisY, result.Value.Value, result.ParentValue))
                                {
                                    unknownPointList.Add(new Point(result.Value.Value, result.ParentValue));
                                }
                            }
                        }

                        var greySolidColorBrush = new SolidColorBrush();
                        greySolidColorBrush.Color = Colors.Gray;
                        if (greySolidColorBrush.CanFreeze)
                        {
                            greySolidColorBrush.Freeze();
                        }

                        var dxSeriesUnknowns = CreateDxSeriesPoint(greySolidColorBrush,
                            unknownPointList.Select(x => x.Y).ToArray(), unknownPointList.Select(x => x.X).ToArray(),
                            false, 1, MarkerType.Circle);

                        dxDiagram2D.Series.Add(dxSeriesUnknowns);
                        SetYMinMax(ref minVisibleRangeY, ref maxVisibleRangeY, unknownPointList);
                    }
                }

                #endregion

                #endregion

                #region Set chart Y axis visual and whole range

                // The same range is used for the whole and the visible Y range, so the axis shows
                // exactly the plotted span. When no point widened it, the axis runs from 0 to 100.
                var rangeY = new Range();

                if (double.IsNaN(minVisibleRangeY))
                {
                    minVisibleRangeY = 0;
                }
                if (double.IsNaN(maxVisibleRangeY))
                {
                    maxVisibleRangeY = 100;
                }

                rangeY.MinValue = minVisibleRangeY;
                rangeY.MaxValue = maxVisibleRangeY;
                axisY.WholeRange = rangeY;
                axisY.VisualRange = rangeY;

                #endregion
            }
        }

        /// <summary>
        /// Insert curve fit result rows
        /// </summary>
        /// <param name="row"></param>
        /// <param name="tab"></param>
        /// <param name="tabStart"></param>
        /// <param name="resultsTotal"></param>
        private void InsertCurveFitRows(ref int row, ref int tab, int tabStart, List<CurveFitResultRow> resultsTotal)
        {
            // Writes one bold header row with seven columns: well, sample, concentration,
            // original, CV, fitted and residual. After the header, tab is reset and data rows
            // follow one per row.
            var tableStyle = new StyleData {Bold = true};

            WriteExport(row, tab, Reporting.ResultWell, tableStyle);
            tab++;

            WriteExport(row, tab, Reporting.ResultSample, tableStyle);
            tab++;

            // With a unit, the header is built from "{0} [{1}]", that is the concentration label
            // followed by the unit in square brackets.
            if (string.IsNullOrEmpty(Unit))
            {
                WriteExport(row, tab,
                Reporting.CalculationConcentration,
                tableStyle);
            }
            else
            {
                WriteExport(row, tab,
                string.Format("{0} [{1}]", Reporting.CalculationConcentration, Unit),
                tableStyle);
            }

            tab++;

            WriteExport(row, tab,
                Reporting.CalculationOriginal,
                tableStyle);
            tab++;

            WriteExport(row, tab, Brimerel.MIP.Reader.Domain.Resources.Reader_Domain.CV, tableStyle);
            tab++;

            WriteExport(row, tab,
                Reporting.CalculationFitted,
                tableStyle);
            tab++;
            WriteExport(row, tab,
                Reporting.CalculationResidual,
                tableStyle);

            //Tab back to start point
            tab = tabStart;

            // The first data row goes directly below the header.
            row = row + 1;

            for (int i = 0; i < resultsTotal.Count; i++)
            {
                // Average rows that have a Replicate print as summary rows. Every other row prints
                // as a well row.
                var averageRow = resultsTotal[i] as CurveFitAverageRow;
                var resultRow = resultsTotal[i];

                /*Replicate Summary*/
                if (averageRow != null && averageRow.Replicate != null)
                {
                    // InsertValue takes tab by ref, so consecutive calls fill consecutive columns
                    // without explicit increments.
                    InsertValue(row, ref tab, Reporting.AverageType,
                        averageRow);
                    InsertValue(row, ref tab, resultsTotal[i].Sample.Name, averageRow);
                    // Concentration cells also receive the number format from GetNumberFormat.
                    InsertValue(row, ref tab,
                        ResultsCommon.GetFormattedValue(resultsTotal[i].Concentration, Calculation.Item, true).ToString(),
                        averageRow, ResultsCommon.GetNumberFormat(Calculation.Item, true));
                    InsertValue(row, ref tab,
                        ResultsCommon.GetFormattedValue(averageRow.AVG, Calculation.Item, true).ToString(),
                        averageRow);

                    // A NaN CV prints as the NaN label instead of a number.
                    if (double.IsNaN(averageRow.CV))
                    {
                        InsertValue(row, ref tab, Reporting.NaN,
                            averageRow);
                    }
                    else
                    {
                        InsertValue(row, ref tab,
                            ResultsCommon.GetFormattedValue(averageRow.CV.ToString(), Calculation.Item, true).ToString(),
                            averageRow);
                    }

                    // The fitted signal is compared with NaN by text form. If it is not NaN the
                    // signal is shown, otherwise the fitted concentration is. Example:
                    // FittedSignal NaN and FittedConcentration 3.2 show 3.2.
                    var fit = (averageRow.FittedSignal.ToString().CompareTo(Double.NaN.ToString()) != 0)
                            ? averageRow.FittedSignal
                            : averageRow.FittedConcentration;

                    InsertValue(row, ref tab, ResultsCommon.GetFormattedValue(fit, Calculation.Item, true).ToString(), averageRow);

                    InsertValue(row, ref tab,
                        ResultsCommon.GetFormattedValue(averageRow.Residual, Calculation.Item, true).ToString(),
                        averageRow);

                    row++;
                }
                /*Other*/
                else if (resultRow != null)
                {
                    string wellName = string.Empty;

                    // A well name needs both the plate template's row count and the well. A row
                    // without either shows an empty well cell.
                    if (resultRow.Plate != null && resultRow.Well != null)
                    {
                        wellName = ResultsCommon.GetWellName(resultRow.Plate.PlateTemplate.WellCountY, resultRow.Well);
                    }
                    InsertValue(row, ref tab, wellName, resultRow);
                    InsertValue(row, ref tab, resultRow.Sample.Name, resultRow);

                    InsertValue(row, ref tab,
                        ResultsCommon.GetFormattedValue(resultRow.Concentration, Calculation.Item, true).ToString(),
                        resultRow,
                        ResultsCommon.GetNumberFormat(Calculation.Item, true));
                    InsertValue(row, ref tab,
                        ResultsCommon.GetFormattedValue(resultRow.ParentValue, Calculation.Item, true).ToString(),
                            resultRow);
                    // Skips the CV column, which is left empty for rows that are not averages.
                    tab++;

                    // Uses the same text-based NaN test as for averages to choose between fitted
                    // signal and fitted concentration.
                    var fit = (resultRow.FittedSignal.ToString().CompareTo(Double.NaN.ToString()) != 0)
                            ? resultRow.FittedSignal
                            : resultRow.FittedConcentration;

                    InsertValue(row, ref tab,
                        ResultsCommon.GetFormattedValue(fit, Calculation.Item, true)
                            .ToString(), resultRow);
                    InsertValue(row, ref tab,
                        ResultsCommon.GetFormattedValue(resultRow.Residual, Calculation.Item, true).ToString(), resultRow);
                    row++;
                }

                //Tab back to start point
                tab = tabStart;
            }
        }

        /// <summary>
        /// Create standard curve results table
        /// </summary>
        /// <param name="row"></param>
        /// <param name="tab"></param>
        /// <param name="resultsDataList"></param>
        /// <returns></returns>
        private int CreateResultsList(int row, int tab, List<ResultData> resultsDataList)
        {
            // A blank line is written, then the header row goes two rows lower.
            WriteExport(row, tab, " ", null, true);

            int tabStart = tab;

            row += 2;

            // fixedCounter stays 0 throughout. GetFixedColumn returns the column for each field
            // from the tab info, the start tab and the default-order flag, and updates column by
            // ref.
            int fixedCounter = 0;
            int column = tabStart;

            StyleData tableStyle = new StyleData { Bold = true };

            // Each header is looked up by its CalculationDataType name, in the order plate, well,
            // type, sample, signal, concentration. A header is written when default ordering
            // applies or its column is visible.
            var tempTab = _uiColInfo.FirstOrDefault(x => x.Name.CompareTo(CalculationDataType.Plate.ToString()) == 0);

            if (_defaultOrder || tempTab.Visible)
                WriteExport(row, GetFixedColumn(tempTab, tab, fixedCounter, _defaultOrder, ref column), Reporting.ProtocolPlate, tableStyle);

            tempTab = _uiColInfo.FirstOrDefault(x => x.Name.CompareTo(CalculationDataType.Well.ToString()) == 0);

            if (_defaultOrder || tempTab.Visible)
                WriteExport(row, GetFixedColumn(tempTab, tab, fixedCounter, _defaultOrder, ref column), Reporting.ResultWell, tableStyle);

            tempTab = _uiColInfo.FirstOrDefault(x => x.Name.CompareTo(CalculationDataType.Type.ToString()) == 0);

            if (_defaultOrder || tempTab.Visible)
                WriteExport(row, GetFixedColumn(tempTab, tab, fixedCounter, _defaultOrder, ref column), Reporting.Type, tableStyle);

            tempTab = _uiColInfo.FirstOrDefault(x => x.Name.CompareTo(CalculationDataType.Sample.ToString()) == 0);

            if (_defaultOrder || tempTab.Visible)
                WriteExport(row, GetFixedColumn(tempTab, tab, fixedCounter, _defaultOrder, ref column), Reporting.ResultSample, tableStyle);

            tempTab = _uiColInfo.FirstOrDefault(x => x.Name.CompareTo(CalculationDataType.Signal.ToString()) == 0);

            if (_defaultOrder || tempTab.Visible)
                WriteExport(row, GetFixedColumn(tempTab, tab, fixedCounter, _defaultOrder, ref column), Reporting.Signal, tableStyle);

            tempTab = _uiColInfo.FirstOrDefault(x => x.Name.CompareTo(CalculationDataType.Concentration.ToString()) == 0);

            if (_defaultOrder || tempTab.Visible)
            {
                if (string.IsNullOrEmpty(Unit))
                {
                    WriteExport(row, GetFixedColumn(tempTab, tab, fixedCounter, _defaultOrder, ref column),
                    Reporting.CalculationConcentration,
                    tableStyle);
                }
                else
                {
                    WriteExport(row, GetFixedColumn(tempTab, tab, fixedCounter, _defaultOrder, ref column),
                    string.Format("{0} [{1}]", Reporting.CalculationConcentration, Unit),
                    tableStyle);
                }

            }

            // Both the tab and the running column return to the start, so the data rows line up
            // under the headers.
            tab = column = tabStart;

            row++;

            // Each ResultData row holds the signal in Data[0] and the concentration in Data[1].
            foreach (ResultData resultsData in resultsDataList)
            {
                tempTab = _uiColInfo.FirstOrDefault(x => x.Name.CompareTo(CalculationDataType.Plate.ToString()) == 0);

                if (_defaultOrder || tempTab.Visible)
                    WriteExport(row, GetFixedColumn(tempTab, tab, fixedCounter, _defaultOrder, ref column), resultsData.Plate);

                tempTab = _uiColInfo.FirstOrDefault(x => x.Name.CompareTo(CalculationDataType.Well.ToString()) == 0);

                if (_defaultOrder || tempTab.Visible)
                    WriteExport(row, GetFixedColumn(tempTab, tab, fixedCounter, _defaultOrder, ref column), resultsData.Well);

                tempTab = _uiColInfo.FirstOrDefault(x => x.Name.CompareTo(CalculationDataType.Type.ToString()) == 0);

                if (_defaultOrder || tempTab.Visible)
                    WriteExport(row, GetFixedColumn(tempTab, tab, fixedCounter, _defaultOrder, ref column), resultsData.Type);

                tempTab = _uiColInfo.FirstOrDefault(x => x.Name.CompareTo(CalculationDataType.Sample.ToString()) == 0);

                if (_defaultOrder || tempTab.Visible)
                    WriteExport(row, GetFixedColumn(tempTab, tab, fixedCounter, _defaultOrder, ref column), resultsData.Sample);

                tempTab = _uiColInfo.FirstOrDefault(x => x.Name.CompareTo(CalculationDataType.Signal.ToString()) == 0);

                if (_defaultOrder || tempTab.Visible)
                {
                    int columnSignal = GetFixedColumn(tempTab, tab, fixedCounter, _defaultOrder, ref column);
                    // _resultsList.First() is passed as the row for the cell. It cannot throw here
                    // because this method is only called when the list is non-empty.
                    InsertValue(row, ref columnSignal,
                        ResultsCommon.GetFormattedValue(resultsData.Data[0].Item2, Calculation.Item, true).ToString(),
                        _resultsList.First(), 0);
                }

                // The concentration is converted to double so that non-finite values can be
                // detected and turned into text labels.
                var val = Convert.ToDouble(resultsData.Data[1].Item2);
                tempTab = _uiColInfo.FirstOrDefault(x => x.Name.CompareTo(CalculationDataType.Concentration.ToString()) == 0);

                // Negative infinity prints the below-minimum label, positive infinity the
                // above-maximum label, and NaN the NaN label.
                if (Double.IsNaN(val) || Double.IsInfinity(val))
                {
                    string output = string.Empty;

                    if (Double.IsNegativeInfinity(val))
                    {
                        output = Reporting.LessThanMin;
                    }
                    else if (Double.IsPositiveInfinity(val))
                    {
                        output = Reporting.GreaterThanMax;
                    }
                    else
                    {
                        output = Reporting.NaN;
                    }

                    WriteExport(row, GetFixedColumn(tempTab, tab, fixedCounter, _defaultOrder, ref column), output);
                }
                else
                {
                    int columnConc = GetFixedColumn(tempTab, tab, fixedCounter, _defaultOrder, ref column);
                    InsertValue(row, ref columnConc,
                        ResultsCommon.GetFormattedValue(resultsData.Data[1].Item2, Calculation.Item, true).ToString(),
                        _resultsList.First(), 0);
                }

                // Column positions are reset before each data row.
                tab = column = tabStart;

                row++;
            }

            // The collected table is attached to its document once all list rows are written.
            if (Table != null)
            {
                Table.Document.Body.Children.Add(Table);
            }

            return row;
        }

        /// <summary>
        /// Create standard curve results table
        /// </summary>
        /// <param name="row"></param>
        /// <param name="tab"></param>
        /// <returns></returns>
        private int CreateResultsPlate(int row, int tab = 0)
        {
            // Receives the plate that GetTopLeftWell finds; only the well is used.
            Plate tempPlate;

            row = row + 2;

            // Counts results placed on earlier plates. It offsets both the result index and the
            // row range of each grid.
            int plateLastRow = 0;

            string labelValue = string.Empty;

            // The label matches the concentration header format used elsewhere, with the unit in
            // brackets when one is set.
            if (string.IsNullOrEmpty(Unit))
            {
                labelValue = Reporting.CalculationConcentration;
            }
            else
            {
                labelValue = string.Format("{0} [{1}]", Reporting.CalculationConcentration, Unit);
            }

            // Standard and Unknown rows are ordered by plate number, then well row, then well
            // column. Rows without a well take the sample's top-left well. This row-major order is
            // what the grid scan below relies on.
            var orderedResults =
                _resultsList.Where(r => r.RowType == CurveFitRowType.Standard || r.RowType == CurveFitRowType.Unknown)
                    .OrderBy(x => x.Plate.PlateNumber)
                    .ThenBy(x => x.Well != null ? x.Well.WellLocationY : x.Sample.GetTopLeftWell(Calculation.PlateLayout, out tempPlate).WellLocationY)
                    .ThenBy(x => x.Well != null ? x.Well.WellLocationX : x.Sample.GetTopLeftWell(Calculation.PlateLayout, out tempPlate).WellLocationX)
                    .ToList();

            if (orderedResults.Count == 0)
            {
                // With nothing to show, the two rows reserved above are given back.
                return row - 2;
            }

            if (Table != null)
            {
                var tmpList = new List<Results>();
                foreach (
                    CurveFitResultRow curveFitResultRow in
                        orderedResults)
                {
                    // When a render table exists, each row is copied into a Results item carrying
                    // well, plate, wavelengths, timing, flags and sample. The item also gets two
                    // Data entries: signal and concentration text.
                    Results addItem = new Results()
                    {
                        Well = curveFitResultRow.Well,
                        ExcitationWavelength = curveFitResultRow.ExcitationWavelength,
                        EmissionWavelength = curveFitResultRow.EmissionWavelength,
                        Plate = curveFitResultRow.Plate,
                        MeasurementTime = curveFitResultRow.MeasurementTime,
                        Iteration = curveFitResultRow.Iteration,
                        MultipointCoordinateX = curveFitResultRow.WellPointX,
                        MultipointCoordinateY = curveFitResultRow.WellPointY,
                        Saturated = curveFitResultRow.Saturated,
                        Disabled = curveFitResultRow.Disabled,
                        StepType = StepType.CurveFit,
                        Sample = curveFitResultRow.Sample,
                        SampleGroups = curveFitResultRow.SampleGroups,
                        Transmittance = false,
                        Calculation = true
                    };

                    addItem.Data.Add(new Tuple<string, object>(Reporting.Signal, ResultsCommon.GetFormattedValue(curveFitResultRow.ParentValue, Calculation.Item, true).ToString()));
                    string tmpValue = string.Empty;

                    // For a non-finite Value, the label sign comes from FittedConcentration.
                    // Example: Value NaN with FittedConcentration -∞ gives the below-minimum
                    // label; a finite FittedConcentration gives the NaN label.
                    if (Double.IsNaN(curveFitResultRow.Value.Value) || Double.IsInfinity(curveFitResultRow.Value.Value))
                    {
                        if (Double.IsNegativeInfinity(curveFitResultRow.FittedConcentration))
                        {
                            tmpValue = Reporting.LessThanMin;
                        }
                        else if (Double.IsPositiveInfinity(curveFitResultRow.FittedConcentration))
                        {
                            tmpValue = Reporting.GreaterThanMax;
                        }
                        else
                        {
                            tmpValue = Reporting.NaN;
                        }
                    }
                    else
                    {
                        tmpValue = ResultsCommon.GetFormattedValue(curveFitResultRow.Value.Value, Calculation.Item, true).ToString();
                    }

                    addItem.Data.Add(new Tuple<string, object>(labelValue, tmpValue));

                    tmpList.Add(addItem);

                }

                // The table written so far is attached and its trailing empty rows are trimmed. A
                // new render table is then filled by ResultEndPointPlatePdf, and a page break is
                // placed between the two tables.
                Table.Document.Body.Children.Add(Table);

                ExportHelper.TrimLastPageEmptyRows(Table.Document);

                var tableResults = new RenderTable(Table.Document);
                var endResult = new ResultEndPointPlatePdf(_session, tableResults, tmpList);
                endResult.ExtractEndPointPlateData(_resultNode, false);

                Table.BreakAfter = BreakEnum.Page;
                Table.Document.Body.Children.Add(tableResults);
            }
            else
            {
                // Without a render table, the grids are written cell by cell. wellCount is the
                // number of plates times the wells per plate, and more results than that throws.
                var plateCount = orderedResults.Select(x => x.Plate.Id).Distinct().Count();
                var plateTemplate = orderedResults.First().Plate.PlateTemplate;
                var wellCount = plateCount * plateTemplate.GetWellCount();

                if (orderedResults.Count > wellCount)
                {
                    throw new Exception("More results than wells");
                }

                // valueCounter indexes the next result to place. counter counts the cells written
                // in the current pass.
                int valueCounter = 0;
                int counter = 0;

                // Each plate gets three passes over the same results: signal (f = 0),
                // concentration (f = 1) and sample name (f = 2). The plate name is written only
                // before the first pass.
                for (int plateNumber = 0; plateNumber < plateCount; plateNumber++)
                {
                    for (int f = 0; f < 3; f++)
                    {
                        counter = 0;

                        //Plate Values
                        if (f == 0)
                        {
                            //Empty Line
                            WriteExport(row, tab, orderedResults[valueCounter].Plate.Name);
                            WriteExport(row + 1, tab, " ", null, true);

                            row = row + 2;
                        }

                        // Both loop bounds are inclusive, so one extra row and one extra column
                        // hold the headers. Example: a plate with 12 columns and 8 rows gives a
                        // 9-by-13 block, with numbers 1 to 12 across the top.
                        for (int rowCounter = plateLastRow; rowCounter <= plateLastRow + plateTemplate.WellCountY; rowCounter++)
                        {
                            for (int columnCounter = tab; columnCounter <= tab + plateTemplate.WellCountX; columnCounter++)
                            {
                                if (rowCounter == plateLastRow)
                                {
                                    if (columnCounter == tab)
                                    {
                                        string labelText = string.Empty;
                                        if (f == 0)
                                            labelText = Reporting.Signal;
                                        else if (f == 1)
                                            labelText = labelValue;
                                        else if (f == 2)
                                            labelText = Reporting.ResultSample;

                                        WriteExport(rowCounter + row - plateLastRow, columnCounter,
                                            labelText);
                                    }
                                    else
                                    {
                                        StyleData styleData = new StyleData { StyleType = StyleType.AlignRight };
                                        WriteExport(rowCounter + row - plateLastRow, columnCounter, (columnCounter - tab).ToString(), styleData);
                                    }
                                }
                                else if (columnCounter == tab)
                                {
                                    // Row labels come from GetWellNameChars, using the 0-based
                                    // well row and the template's row count.
                                    int wellRow = rowCounter - 1 - plateLastRow;
                                    string wellName = ResultsCommon.GetWellNameChars(plateTemplate.WellCountY, wellRow);
                                    WriteExport(rowCounter + row - plateLastRow, tab, wellName);
                                }
                                else
                                {

                                    // A cell only ever considers the next unplaced result. Because
                                    // results are sorted row-major, they match the scan in order.
                                    // Example: a result at X=2, Y=0 fills the cell at tab + 3 on
                                    // the first row under the header.
                                    if (valueCounter >= 0 && valueCounter < orderedResults.Count)
                                    {
                                        var resultRow = orderedResults[valueCounter];
                                        string value = string.Empty;

                                        if (f == 0)
                                        {
                                            value = ResultsCommon.GetFormattedValue(resultRow.ParentValue, Calculation.Item, true).ToString();
                                        }
                                        else if (f == 1)
                                        {
                                            if (Double.IsNaN(resultRow.Value.Value) || Double.IsInfinity(resultRow.Value.Value))
                                            {
                                                if (Double.IsNegativeInfinity(resultRow.FittedConcentration))
                                                {
                                                    value = Reporting.LessThanMin;
                                                }
                                                else if (Double.IsPositiveInfinity(resultRow.FittedConcentration))
                                                {
                                                    value = Reporting.GreaterThanMax;
                                                }
                                                else
                                                {
                                                    value = Reporting.NaN;
                                                }
                                            }
                                            else
                                            {
                                                value = ResultsCommon.GetFormattedValue(resultRow.Value.Value, Calculation.Item, true).ToString();
                                            }
                                        }
                                        else if (f == 2)
                                        {
                                            value = resultRow.Sample.Name;
                                        }

                                        // Rows without a well use the sample's top-left well for
                                        // their position.
                                        Well tmpWell = resultRow.Well;

                                        if (tmpWell == null)
                                        {
                                            tmpWell = resultRow.Sample.GetTopLeftWell(Calculation.PlateLayout, out tempPlate);
                                        }

                                        int wellX = tmpWell.WellLocationX;
                                        int wellY = tmpWell.WellLocationY;

                                        // The cell coordinates are converted to 0-based well
                                        // coordinates for comparison with the result's well.
                                        int pointX = columnCounter - tab - 1;
                                        int pointY = rowCounter - plateLastRow - 1;

                                        if (wellX == pointX && wellY == pointY)
                                        {
                                            StyleData styleData = new StyleData { StyleType = StyleType.AlignRight };
                                            double parsedValue;
                                            // Only values that parse as numbers are right-aligned.
                                            // Labels such as NaN keep the default style.
                                            if (!Double.TryParse(value, out parsedValue))
                                            {
                                                styleData = null;
                                            }
                                            WriteExport(rowCounter + row - plateLastRow, columnCounter, value,
                                                ResultFormatter.CountDecimalDigits(value), styleData);
                                        
                                            valueCounter++;
                                            counter++;
                                        }
                                    }
                                }
                            }
                        }

                        // Rewinds valueCounter by the number of cells written, so the next pass
                        // goes over the same results again.
                        valueCounter = valueCounter - counter;
                        WriteExport(row + 1 + plateTemplate.WellCountY, tab, " ", null, true);

                        // The next pass starts below the grid just written: its header row,
                        // WellCountY well rows, and the spacer row.
                        row = row + 2 + plateTemplate.WellCountY;
                    }

                    row = row + 2;
                    // After all three passes, plateLastRow advances by the count of this plate's
                    // results, and valueCounter starts there for the next plate. Example: 40
                    // results on plate one make plate two start at index 40. Row positions
                    // subtract plateLastRow, so this offset does not move the grid on the page.
                    plateLastRow = plateLastRow + counter;
                    valueCounter = plateLastRow;
                }
            }

            // Returns the row below the last grid.
            return row;
        }
    }
}
