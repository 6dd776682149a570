/*
 * Turns a result tree node into a flat list of Results entries that a report reads, and searches
 * result trees for nodes by step id, step name or step type. InitializeCollections is the entry
 * point. It first finds the measurement step that a calculation derives from. It then adds one
 * summary entry for dose-response, standard-curve and graph-script steps, and after that one entry
 * per result row through ExtractRow. ExtractRow picks its fields by step type, putting labelled
 * values in each entry's Data list and step settings in CustomCalculationData, and it hands plain
 * measurement values to ExtractBaseStepData. The _translation flag, fixed at construction, decides
 * whether labels come from the Reporting and Reader_Domain string properties or from fixed
 * lowercase keys, and entries pile up in ResultsList across calls because nothing here clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Calculations;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using Reader_Domain = Brimerel.MIP.Reader.Domain.Resources.Reader_Domain;

namespace Brimerel.MIP.Reader.Reporting.Results
{
    using Step = Brimerel.MIP.Platform.Domain.Step;

    /// <summary>
    /// The result collection class. This contain all the result list for the report to use.
    /// </summary>
    public class ResultCollection
    {
        /// <summary>
        /// Fit types that allow only a linear concentration transformation.
        /// </summary>
        private static readonly List<CurveFitTypes> OnlyLinearTransformationAllowedFitTypes = new List<CurveFitTypes>()
        {
            CurveFitTypes.Hyperbola,
            CurveFitTypes.OnePhaseExponentialAssociation,
            CurveFitTypes.OnePhaseExponentialDecay,
            CurveFitTypes.Linear
        };

        /// <summary>
        /// Store the translation setting.
        /// </summary>
        private readonly bool _translation = true;

        /// <summary>
        /// calculation's x data unit
        /// </summary>
        private string _curveXUnit;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResultCollection" /> class.
        /// </summary>
        public ResultCollection(bool translation = true)
        {
            // The list is created once here, and each InitializeCollections call appends to it.
            // Reusing one instance for several nodes therefore yields their entries one after
            // another, in call order.
            this.ResultsList = new List<Results>();
            _translation = translation;
        }

        /// <summary>
        /// Gets the results list.
        /// </summary>
        /// <value>
        /// The results list.
        /// </value>
        public List<Results> ResultsList { get; set; }

        #region Public Functions

        /// <summary>
        /// Initializes the collections.
        /// </summary>
        /// <param name="resultNode">
        /// The result node.
        /// </param>
        public void InitializeCollections(ResultTreeNode resultNode)
        {
            // Stays null for measurement steps and basic calculations. Only other calculation
            // types look up the measurement step they derive from. ExtractRow later uses that
            // step's type as the value label in the Ratio, MultipointReduction and
            // SpectralScanReduction branches.
            Step measurementStep = null;
            if (resultNode.Step != null && resultNode.Step.Type.IsMeasurementStepType() == false
                && resultNode.Step.Type != StepType.BasicCalculation)
            {
                // The lookup walks up the parent chain of the node; see
                // FindCalculationsMeasurementStep for how a basic-calculation parent ends the
                // walk.
                measurementStep = FindCalculationsMeasurementStep(resultNode);
            }

            // The curve rows below are appended to a copy, so the calculation item's own
            // ResultData stays as it was.
            List<ResultRow> resultRows = new List<ResultRow>(resultNode.Calculation.Item.ResultData);
            // Dose-response and standard-curve nodes get one summary entry holding their fit
            // settings. That entry lands in ResultsList before the row entries added at the end of
            // this method. Their target rows are merged into resultRows so they are extracted like
            // ordinary rows.
            if (resultNode.Step.Type == StepType.DoseResponse)
            {
                // The casts assume a dose-response step always carries a DoseResponse calculation.
                // Rows of every target key are appended in the dictionary's enumeration order.
                foreach (KeyValuePair<Guid, List<DoseResponseResultRow>> kvp
                    in ((DoseResponse)resultNode.Calculation).TargetRows)
                {
                    foreach (DoseResponseResultRow row in kvp.Value)
                    {
                        resultRows.Add(row);
                    }
                }

                // The summary entry carries only wavelengths and step identity, with no well,
                // plate or row values; Calculation is set true on it.
                var results = new Results
                {
                    ExcitationWavelength = ((DoseResponse)resultNode.Calculation).ExcitationWavelength,
                    EmissionWavelength = ((DoseResponse)resultNode.Calculation).EmissionWavelength,
                    MeasurementStep = measurementStep,
                    StepType = resultNode.Step.Type,
                    Calculation = true,
                    Step = resultNode.Step,
                    Transmittance = false
                };

                // Unlike the standard-curve branch, all units go into one list of (standard key,
                // unit) pairs stored under a single "unit" entry. Code reading either kind of
                // summary must handle both shapes.
                var curveXUnitCollection = new List<Tuple<Guid, string>>();
                foreach (var kvp in ((DoseResponse)resultNode.Calculation).StandardRows)
                {
                    // _curveXUnit is overwritten on each pass and ends holding the unit of the
                    // last standard group enumerated.
                    _curveXUnit = ExportHelper.GetCurveXUnit(kvp.Value);
                    curveXUnitCollection.Add(new Tuple<Guid, string>(kvp.Key, _curveXUnit));
                }

                // The step must be a DoseResponseStep; its fit type and axis transformations are
                // read below.
                var step = (DoseResponseStep)resultNode.Step;
                // Only whether at least one graph setting exists matters here. With none, the
                // ConcentrationTransformation and SignalTransformation entries are left out of the
                // summary entry entirely.
                CurveFitGraphSetting graphSetting = step.GraphSettings.FirstOrDefault();

                // Settings go into CustomCalculationData as name/value tuples in insertion order,
                // so these names are the keys consumers look up.
                results.CustomCalculationData.Add(new Tuple<string, object>("unit", curveXUnitCollection));
                results.CustomCalculationData.Add(new Tuple<string, object>("FitType", step.FitType));

                if (graphSetting != null)
                {
                    // Fit types listed in OnlyLinearTransformationAllowedFitTypes are reported as
                    // ScaleType.Linear whatever the step's XAxisTransformation holds. For example,
                    // a Hyperbola fit is still reported as Linear even when a different x-axis
                    // transformation is set on the step.
                    if (IsTransformationSelectable(step.FitType))
                    {
                        results.CustomCalculationData.Add(new Tuple<string, object>("ConcentrationTransformation", step.XAxisTransformation));
                    }
                    else
                    {
                        results.CustomCalculationData.Add(new Tuple<string, object>("ConcentrationTransformation", ScaleType.Linear));
                    }

                    results.CustomCalculationData.Add(new Tuple<string, object>("SignalTransformation", step.YAxisTransformation));
                }

                this.ResultsList.Add(results);
            }

            // Standard curves follow the dose-response pattern, but they add the transformation
            // entries whether or not graph settings exist. They also record extrapolation, origin
            // forcing and the fixed upper and lower limit settings.
            if (resultNode.Step.Type == StepType.StandardCurve)
            {
                foreach (var kvp in ((StandardCurve)resultNode.Calculation).TargetRows)
                {
                    foreach (CurveFitResultRow row in kvp.Value)
                    {
                        resultRows.Add(row);
                    }
                }

                {
                    var results = new Results
                    {
                        ExcitationWavelength = ((StandardCurve)resultNode.Calculation).ExcitationWavelength,
                        EmissionWavelength = ((StandardCurve)resultNode.Calculation).EmissionWavelength,
                        MeasurementStep = measurementStep,
                        StepType = resultNode.Step.Type,
                        Calculation = true,
                        Step = resultNode.Step,
                        Transmittance = false
                    };

                    foreach (var kvp in ((StandardCurve)resultNode.Calculation).StandardRows)
                    {
                        _curveXUnit = ExportHelper.GetCurveXUnit(kvp.Value);
                        // Each standard group gets its own "unit" entry holding a single (key,
                        // unit) tuple, so the summary may contain several entries with the same
                        // name.
                        results.CustomCalculationData.Add(new Tuple<string, object>("unit", new Tuple<Guid, string>(kvp.Key, _curveXUnit)));
                    }

                    {
                        // The step must be a StandardCurveStep for these reads.
                        var step = (StandardCurveStep)resultNode.Step;
                        results.CustomCalculationData.Add(new Tuple<string, object>("FitType", step.FitType));
                        results.CustomCalculationData.Add(new Tuple<string, object>("UseExtrapolation", step.Extrapolate));
                        results.CustomCalculationData.Add(new Tuple<string, object>("ForceLineThroughOrigin", step.ForceThroughOrigin));
                        results.CustomCalculationData.Add(new Tuple<string, object>("FixedUpper", step.HasFixedUpperLimit));
                        results.CustomCalculationData.Add(new Tuple<string, object>("IsFixedUpperLimitAuto", step.IsFixedUpperLimitAuto));
                        // An unset fixed limit value is reported as 0, so a consumer must read
                        // FixedUpper or FixedLower to tell an unset limit from a real limit of
                        // zero. The lower limit follows the same rule.
                        results.CustomCalculationData.Add(new Tuple<string, object>("FixedUpperLimitValue", step.FixedUpperLimitValue.HasValue ? step.FixedUpperLimitValue.Value : 0d));
                        results.CustomCalculationData.Add(new Tuple<string, object>("FixedLower", step.HasFixedLowerLimit));
                        results.CustomCalculationData.Add(new Tuple<string, object>("IsFixedLowerLimitAuto", step.IsFixedLowerLimitAuto));
                        results.CustomCalculationData.Add(new Tuple<string, object>("FixedLowerLimitValue", step.FixedLowerLimitValue.HasValue ? step.FixedLowerLimitValue.Value : 0d));

                        // Same rule as for dose-response: a fit type in the linear-only list
                        // forces ScaleType.Linear.
                        if (IsTransformationSelectable(step.FitType))
                        {
                            results.CustomCalculationData.Add(new Tuple<string, object>("ConcentrationTransformation", step.XAxisTransformation));
                        }
                        else
                        {
                            results.CustomCalculationData.Add(new Tuple<string, object>("ConcentrationTransformation", ScaleType.Linear));
                        }

                        results.CustomCalculationData.Add(new Tuple<string, object>("SignalTransformation", step.YAxisTransformation));

                        this.ResultsList.Add(results);
                    }
                }
            }

            // Graph-script nodes get only a summary entry here. Any rows they have still go
            // through ExtractRow below, like rows of any other node.
            if (resultNode.Step.Type == StepType.GraphUniversalScript)
            {
                // A graph-script step must carry a Graph calculation and a GraphStep, as both
                // casts are unchecked.
                var graph = (Graph)resultNode.Calculation;
                var results = new Results
                {
                    MeasurementStep = measurementStep,
                    StepType = resultNode.Step.Type,
                    Calculation = true,
                    Step = resultNode.Step,
                    Transmittance = false
                };

                var step = (GraphStep)resultNode.Step;
                // Wavelengths are copied only when the step sets them; otherwise the entry keeps
                // the values Results starts with.
                if (step.ExcitationWavelength != null)
                {
                    results.ExcitationWavelength = step.ExcitationWavelength.Value;
                }

                if (step.EmissionWavelength != null)
                {
                    results.EmissionWavelength = step.EmissionWavelength.Value;
                }

                // The title and the graph calculation type are recorded first, then the series
                // names.
                results.CustomCalculationData.Add(new Tuple<string, object>("GraphTitle", step.GraphTitle));
                results.CustomCalculationData.Add(new Tuple<string, object>("GraphCalculationType", graph.Data.GraphType));

                // Both branches store the series names with duplicates removed; for example series
                // A, B, A gives A and B.
                if (graph.Data.GraphType == GraphCalculationType.XYData)
                {
                    results.CustomCalculationData.Add(new Tuple<string, object>("SeriesNames",
                        graph.Data.Data.Select(x => x.SeriesName).Distinct().ToList()));
                }
                else
                {
                    results.CustomCalculationData.Add(new Tuple<string, object>("SeriesNames",
                        graph.Data.Data.Select(x => x.SeriesName).Distinct().ToList()));
                }

                this.ResultsList.Add(results);
            }

            // Every row, including the curve target rows appended above, becomes one entry. The
            // order is the item's ResultData first, then target rows grouped by key.
            foreach (ResultRow row in resultRows)
            {
                // subStep is left false, so ExtractRow chooses its branch from the node's own step
                // type and reads each row's own Value rather than ParentValue.
                Results results = ExtractRow(resultNode, measurementStep, row, resultNode.Calculation.Item);

                this.ResultsList.Add(results);
            }
        }

        /// <summary>
        /// Gets the result node.
        /// </summary>
        /// <param name="resultGuid">
        /// The result unique id.
        /// </param>
        /// <param name="resultNodeList">
        /// The result node list.
        /// </param>
        /// <returns>
        /// The result tree node requested
        /// </returns>
        public ResultTreeNode GetResultNode(Guid resultGuid, IEnumerable<ResultTreeNode> resultNodeList)
        {
            // A depth-first search that returns the first node whose step id matches. A node's
            // children are searched only when the node itself does not match. The fresh node is
            // what comes back when nothing matches; a match is recognised by a non-null Step, the
            // same test the recursion uses.
            bool stop = false;
            var node = new ResultTreeNode();
            foreach (ResultTreeNode resultNode in resultNodeList)
            {
                // The stop flag defers the exit to the next iteration, so once a match is stored,
                // no later sibling overwrites it.
                if (stop)
                {
                    break;
                }

                // Every visited node must have a non-null Step, as its Id is read without a check.
                if (resultNode.Step.Id == resultGuid)
                {
                    node = resultNode;
                    stop = true;
                }
                else if (resultNode.Children != null)
                {
                    // A miss in a subtree replaces node with that subtree's empty result. The
                    // search then goes on, and only a result with a Step ends it.
                    node = GetResultNode(resultGuid, resultNode.Children);
                    if (node.Step != null)
                    {
                        stop = true;
                    }
                }
            }

            return node;
        }

        /// <summary>
        /// Gets the result node.
        /// </summary>
        /// <param name="stepName">
        /// Name of the step.
        /// </param>
        /// <param name="resultNodeList">
        /// The result node list.
        /// </param>
        /// <returns>
        /// The result tree node requested
        /// </returns>
        public ResultTreeNode GetResultNode(string stepName, IEnumerable<ResultTreeNode> resultNodeList)
        {
            // The same search as the id overload, but matching on step name. string.CompareTo is a
            // culture-sensitive comparison, so equality follows the current culture. Step.Name
            // must be non-null on every visited node, since CompareTo is called on it.
            bool stop = false;
            var node = new ResultTreeNode();
            foreach (ResultTreeNode resultNode in resultNodeList)
            {
                if (stop)
                {
                    break;
                }

                if (resultNode.Step.Name.CompareTo(stepName) == 0)
                {
                    node = resultNode;
                    stop = true;
                }
                else if (resultNode.Children != null)
                {
                    node = GetResultNode(stepName, resultNode.Children);
                    if (node.Step != null)
                    {
                        stop = true;
                    }
                }
            }

            return node;
        }

        /// <summary>
        /// Gets the result nodes.
        /// </summary>
        /// <param name="steptype">
        /// The steptype.
        /// </param>
        /// <param name="resultNodeList">
        /// The result node list.
        /// </param>
        /// <returns>
        /// List of result tree nodes requested.
        /// </returns>
        public List<ResultTreeNode> GetResultNodes(StepType steptype, IEnumerable<ResultTreeNode> resultNodeList)
        {
            // Unlike GetResultNode, this collects every match in depth-first order. A matching
            // node's children are not searched, so a step of the requested type nested under
            // another of the same type is not returned.
            var nodes = new List<ResultTreeNode>();
            foreach (ResultTreeNode resultNode in resultNodeList)
            {
                if (resultNode.Step.Type == steptype)
                {
                    nodes.Add(resultNode);
                }
                else if (resultNode.Children != null)
                {
                    nodes.AddRange(GetResultNodes(steptype, resultNode.Children));
                }
            }

            return nodes;
        }

        #endregion Public Functions

        /// <summary>
        /// Extracts the row.
        /// </summary>
        /// <param name="resultNode">
        /// The result node.
        /// </param>
        /// <param name="measurementStep"></param>
        /// <param name="row">
        /// The row.
        /// </param>
        /// <param name="resultItem"></param>
        /// <param name="subStep"></param>
        /// <returns>
        /// The results.
        /// </returns>
        private Results ExtractRow(ResultTreeNode resultNode, Step measurementStep, ResultRow row, ResultItem resultItem, bool subStep = false)
        {
            // Every row entry starts with the row's position, timing, multipoint coordinates and
            // status flags. The switch below then adds labelled values to Data and step settings
            // to CustomCalculationData. Transmittance starts false and is changed only in the
            // measurement branch.
            var results = new Results
            {
                Well = row.Well,
                ExcitationWavelength = row.ExcitationWavelength,
                EmissionWavelength = row.EmissionWavelength,
                Plate = row.Plate,
                MeasurementStep = measurementStep,
                MeasurementTime = row.MeasurementTime,
                Iteration = row.Iteration,
                MultipointCoordinateX = row.WellPointX,
                MultipointCoordinateY = row.WellPointY,
                Saturated = row.Saturated,
                Disabled = row.Disabled,
                StepType = resultNode.Step.Type,
                Sample = row.Sample,
                SampleGroups = row.SampleGroups,
                Step = resultNode.Step,
                Transmittance = false
            };

            // A row tied to a sample but not to a well gets the sample's top-left well, looked up
            // in the calculation's plate layout.
            if (results.Well == null && results.Sample != null)
            {
                Plate topLeft;
                results.Well = row.Sample.GetTopLeftWell(resultNode.Calculation.PlateLayout, out topLeft);
            }

            // With subStep set, the branch follows the measurement step's type instead of the
            // node's own, and ExtractBaseStepData then reads ParentValue instead of Value.
            Step step = null;
            if (subStep)
            {
                step = measurementStep;
            }
            else
            {
                step = resultNode.Step;
            }

            StepType type = step.Type;

            switch (type)
            {
                // The row must be an AverageRowSDCVResultRow, since the as-cast result is read
                // without a null check. The entry gets the AVG, SD and CV values in that order,
                // each formatted through the item.
                case StepType.Average:
                    results.Calculation = true;
                    var rowAVG = row as AverageRowSDCVResultRow;
                    results.Data.Add(new Tuple<string, object>(
                        (_translation ? Reporting.CalculationAVG : "avg"),
                        ResultsCommon.GetFormattedValue(rowAVG.AVG, resultItem, true)));
                    results.Data.Add(new Tuple<string, object>(
                        (_translation ? Reporting.CalculationSD : "sd"),
                        ResultsCommon.GetFormattedValue(rowAVG.SD, resultItem, true)));
                    results.Data.Add(new Tuple<string, object>(
                        (_translation ? Reader_Domain.CV : "cv"),
                        ResultsCommon.GetFormattedValue(rowAVG.CV, resultItem, true)));
                    break;
                // The step must be a BasicCalculationStep. Data sources A and B are each described
                // by name and, when the source is not an Average step, by a wavelength label built
                // from its wavelength pair.
                case StepType.BasicCalculation:
                    var basicCalculationStep = resultNode.Step as BasicCalculationStep;
                    results.Calculation = true;

                    results.Data.Add(new Tuple<string, object>(
                        (_translation ? Reporting.CalculationBasicCalc : "calculated"),
                        ResultsCommon.GetFormattedValue(row.Value.Value, resultItem, true)));
                    // CalculationType is recorded before the data-source entries, so it is the
                    // first custom entry of a basic-calculation row.
                    results.CustomCalculationData.Add(new Tuple<string, object>("CalculationType", basicCalculationStep.CalculationType));

                    if (basicCalculationStep.DataSourceA != null)
                    {
                        results.CustomCalculationData.Add(new Tuple<string, object>("DataSourceA",
                            basicCalculationStep.DataSourceA.Name));
                        string wavelength = string.Empty;

                        // A single nonzero wavelength is shown alone, and two nonzero ones as
                        // excitation/emission. For example, excitation 485 with emission 0 gives
                        // "485", and 485 with 535 gives "485/535". When both are 0 the string
                        // stays empty and no wavelength entry is added.
                        if (basicCalculationStep.EmissionWavelengthA == 0 &&
                            basicCalculationStep.ExcitationWavelengthA != 0 ||
                            basicCalculationStep.EmissionWavelengthA != 0 &&
                            basicCalculationStep.ExcitationWavelengthA == 0)
                        {
                            wavelength = string.Format("{0}", (basicCalculationStep.ExcitationWavelengthA == 0) ? basicCalculationStep.EmissionWavelengthA : basicCalculationStep.ExcitationWavelengthA);
                        }
                        else if (basicCalculationStep.EmissionWavelengthA != 0 &&
                            basicCalculationStep.ExcitationWavelengthA != 0)
                        {
                            wavelength = string.Format("{0}/{1}", basicCalculationStep.ExcitationWavelengthA, basicCalculationStep.EmissionWavelengthA);
                        }

                        if (wavelength != string.Empty && basicCalculationStep.DataSourceA.Type != StepType.Average)
                        {
                            results.CustomCalculationData.Add(new Tuple<string, object>("DataSourceWavelengthA",
                                wavelength));
                        }
                    }

                    // Source B uses the same wavelength rules as source A and produces DataSourceB
                    // and DataSourceWavelengthB entries.
                    if (basicCalculationStep.DataSourceB != null)
                    {
                        results.CustomCalculationData.Add(new Tuple<string, object>("DataSourceB",
                            basicCalculationStep.DataSourceB.Name));
                        string wavelength = string.Empty;

                        if (basicCalculationStep.EmissionWavelengthB == 0 &&
                            basicCalculationStep.ExcitationWavelengthB != 0 ||
                            basicCalculationStep.EmissionWavelengthB != 0 &&
                            basicCalculationStep.ExcitationWavelengthB == 0)
                        {
                            wavelength = string.Format("{0}", (basicCalculationStep.ExcitationWavelengthB == 0) ? basicCalculationStep.EmissionWavelengthB : basicCalculationStep.ExcitationWavelengthB);
                        }
                        else if (basicCalculationStep.EmissionWavelengthB != 0 &&
                            basicCalculationStep.ExcitationWavelengthB != 0)
                        {
                            wavelength = string.Format("{0}/{1}", basicCalculationStep.ExcitationWavelengthB, basicCalculationStep.EmissionWavelengthB);
                        }

                        if (wavelength != string.Empty && basicCalculationStep.DataSourceB.Type != StepType.Average)
                        {
                            results.CustomCalculationData.Add(new Tuple<string, object>("DataSourceWavelengthB",
                                wavelength));
                        }
                    }

                    // Factor is added even when neither data source is set.
                    results.CustomCalculationData.Add(new Tuple<string, object>("Factor", basicCalculationStep.Factor));

                    break;

                // Merge entries do not set Calculation, and the cast requires a MergeDataStep.
                case StepType.Merge:
                    List<string> sourceStepNames =
                                (resultNode.Step as MergeDataStep).Steps.Select(s => s.Name).ToList();
                    // Source step names are listed in the order the merge step holds them.
                    results.CustomCalculationData.Add(new Tuple<string, object>("DataSources", sourceStepNames));

                    // With subStep false, step.Type is Merge, which ExtractBaseStepData has no
                    // case for, so the value is labelled as absorbance through its default branch.
                    ExtractBaseStepData(step.Type, row, ref results, resultItem, subStep);
                    break;

                case StepType.BlankSubtraction:
                    // The formatted row value is the only Data item for a blank-subtraction row.
                    results.Calculation = true;
                    results.Data.Add(new Tuple<string, object>(
                        (_translation ? Reporting.CalculationBlank : "blankSubstracted"),
                        ResultsCommon.GetFormattedValue(row.Value.Value, resultItem, true)));
                    break;

                // The step must be a ClassificationStep and the calculation a Classification.
                case StepType.SumClassification:
                    var summarizeClassificationStep = resultNode.Step as ClassificationStep;
                    var classificationCalculation = resultNode.Calculation as Classification;

                    results.Calculation = true;
                    // The category value is added as is, without going through GetFormattedValue.
                    results.Data.Add(new Tuple<string, object>(
                        (_translation ? Reader_Domain.SumClassificationHeader : "category"),
                        row.Value.Value));

                    // For each cutoff limit, from highest OrderNum down, five entries are added in
                    // a fixed order: OrderNum, CategoryName, Color, CalcResult, Formula. A
                    // consumer reads them as repeating groups of five, and null names and formulas
                    // become empty strings so every group has all five.
                    foreach (CutoffLimit cutoffLimit in summarizeClassificationStep.CutOffLimits.OrderByDescending(x => x.OrderNum))
                    {
                        results.CustomCalculationData.Add(new Tuple<string, object>("OrderNum", cutoffLimit.OrderNum));
                        results.CustomCalculationData.Add(new Tuple<string, object>("CategoryName", cutoffLimit.CategoryName == null ? string.Empty : cutoffLimit.CategoryName));
                        results.CustomCalculationData.Add(new Tuple<string, object>("Color", cutoffLimit.Color));
                        // CalcResult is looked up in the calculation's CutoffLimitValues by the
                        // limit object itself, so every listed limit must be a key there.
                        results.CustomCalculationData.Add(new Tuple<string, object>("CalcResult", classificationCalculation.CutoffLimitValues[cutoffLimit]));
                        results.CustomCalculationData.Add(new Tuple<string, object>("Formula", cutoffLimit.Formula == null ? string.Empty : cutoffLimit.Formula));
                    }

                    results.CustomCalculationData.Add(new Tuple<string, object>("SampleGroups", summarizeClassificationStep.SampleGroups));
                    break;

                // The step must be a CustomFormulaStep.
                case StepType.CustomCalculation:
                    var customFormulaStep = resultNode.Step as CustomFormulaStep;

                    results.Calculation = true;
                    results.Data.Add(new Tuple<string, object>(
                        (_translation ? Reader_Domain.Value : "calculationValue"),
                        ResultsCommon.GetFormattedValue(row.Value.Value, resultItem, true)));

                    // Each variable, sorted by name, writes a group in this order: Variable,
                    // SourceStep, an optional DataSourceWavelength, Type, Sample and an optional
                    // Replicate. Groups can therefore differ in length.
                    foreach (FormulaVariable variable in customFormulaStep.Variables.OrderBy(x => x.Name))
                    {
                        results.CustomCalculationData.Add(new Tuple<string, object>("Variable", variable.Name));
                        results.CustomCalculationData.Add(new Tuple<string, object>("SourceStep", variable.DataSourceStep.Name));
                        string wavelength = string.Empty;

                        // Same wavelength label rules as for basic calculations: one nonzero
                        // wavelength alone, two as excitation/emission, and none adds no entry.
                        if (variable.EmissionWavelength == 0 && variable.ExcitationWavelength != 0 ||
                            variable.EmissionWavelength != 0 && variable.ExcitationWavelength == 0)
                        {
                            wavelength = string.Format("{0}", (variable.ExcitationWavelength == 0) ? variable.EmissionWavelength : variable.ExcitationWavelength);
                        }
                        else if (variable.EmissionWavelength != 0 && variable.ExcitationWavelength != 0)
                        {
                            wavelength = string.Format("{0}/{1}", variable.ExcitationWavelength, variable.EmissionWavelength);
                        }

                        if (wavelength != string.Empty && variable.DataSourceStep.Type != StepType.Average)
                        {
                            results.CustomCalculationData.Add(new Tuple<string, object>("DataSourceWavelength",
                                wavelength));
                        }

                        // Replicate takes precedence over Sample. A variable with both is typed
                        // SampleReplicate, one with only a sample is SampleAverage, and one with
                        // neither is AllSamples.
                        ExportHelper.CustomFormulaVariableType variableType = ExportHelper.CustomFormulaVariableType.AllSamples;
                        if (variable.Sample != null)
                        {
                            variableType = ExportHelper.CustomFormulaVariableType.SampleAverage;
                        }

                        if (variable.Replicate != null)
                        {
                            variableType = ExportHelper.CustomFormulaVariableType.SampleReplicate;
                        }

                        results.CustomCalculationData.Add(new Tuple<string, object>("Type", variableType));
                        results.CustomCalculationData.Add(new Tuple<string, object>("Sample", variable.Sample));

                        // When the replicate belongs to a sample, its well name is appended in
                        // parentheses after the replicate name.
                        if (variable.Replicate != null)
                        {
                            string replicateName;
                            if (variable.Replicate.Sample != null)
                            {
                                // The well name is built from WellCountY of this entry's plate
                                // template, so results.Plate must be set here.
                                var well = variable.Replicate.GetWell(resultNode.Calculation.PlateLayout);
                                string wellString = ResultsCommon.GetWellName(results.Plate.PlateTemplate.WellCountY, well);
                                replicateName = string.Format("{0} ({1})",
                                    variable.Replicate.Name,
                                    wellString);
                            }
                            else
                            {
                                replicateName = variable.Replicate.Name;
                            }

                            results.CustomCalculationData.Add(new Tuple<string, object>("Replicate", replicateName));
                        }
                    }

                    results.CustomCalculationData.Add(new Tuple<string, object>("Formula", customFormulaStep.Formula));
                    results.CustomCalculationData.Add(new Tuple<string, object>("SampleGroups", customFormulaStep.SampleGroups));
                    break;

                // Ratio entries label the value with the measurement step's type when one was
                // found.
                case StepType.Ratio:
                    results.Calculation = true;

                    if (measurementStep != null)
                    {
                        results.Data.Add(new Tuple<string, object>(
                            ResultsCommon.MeasurementStepTypeCalculation(measurementStep.Type, _translation),
                            ResultsCommon.GetFormattedValue(row.Value.Value, resultItem, true)));
                    }
                    else
                    {
                        // With no measurement step, the label is an empty string when translating
                        // and "value" otherwise.
                        results.Data.Add(new Tuple<string, object>(
                            (_translation ? string.Empty : "value"),
                            ResultsCommon.GetFormattedValue(row.Value.Value, resultItem, true)));
                    }

                    // The dilution factor is added as a second Data item for every ratio row.
                    results.Data.Add(new Tuple<string, object>(
                        (_translation ? Reporting.CalculationDilutionFactor : "dilutionFactor"),
                        ResultsCommon.GetFormattedValue(row.DilutionFactor, resultItem, true)));
                    break;

                // The calculation must be a KineticReduction and the row a
                // KineticReductionResultRow, since both as-casts are dereferenced below.
                case StepType.KineticAverage:
                    results.Calculation = true;
                    var kineticRedCalc = resultNode.Calculation as KineticReduction;
                    var kineticRow = row as KineticReductionResultRow;

                    // Every kinetic setting is recorded whichever calculation type is active, so
                    // unused settings still appear in the entry.
                    results.CustomCalculationData.Add(new Tuple<string, object>("CalculationType", kineticRedCalc.CalculationType));
                    results.CustomCalculationData.Add(new Tuple<string, object>("UseZeroBase", kineticRedCalc.UseZeroBase));
                    results.CustomCalculationData.Add(new Tuple<string, object>("FromBeginning", kineticRedCalc.FromBeginning));
                    // The three reading indexes are reported plus one, so a stored 0 appears as 1;
                    // NumberOfReadings is reported unchanged.
                    results.CustomCalculationData.Add(new Tuple<string, object>("Reading", kineticRedCalc.Reading + 1));
                    results.CustomCalculationData.Add(new Tuple<string, object>("ReadingsBegin", kineticRedCalc.ReadingsBegin + 1));
                    results.CustomCalculationData.Add(new Tuple<string, object>("ReadingsEnd", kineticRedCalc.ReadingsEnd + 1));
                    results.CustomCalculationData.Add(new Tuple<string, object>("ReactionType", kineticRedCalc.ReactionType));
                    results.CustomCalculationData.Add(new Tuple<string, object>("RateUnit", kineticRedCalc.RateUnit));
                    results.CustomCalculationData.Add(new Tuple<string, object>("Window", kineticRedCalc.KineticWindow));
                    results.CustomCalculationData.Add(new Tuple<string, object>("ChangeType", kineticRedCalc.KineticChangeType));
                    results.CustomCalculationData.Add(new Tuple<string, object>("ChangeValue", kineticRedCalc.ChangeValue));
                    results.CustomCalculationData.Add(new Tuple<string, object>("NumberOfReadings", kineticRedCalc.NumberOfReadings));

                    string valueType = string.Empty;
                    // Slope and CustomKineticWindow are labelled as a rate, and CalculatedTime as
                    // a calculated time. Any other type falls back to the label
                    // MeasurementStepTypeCalculation gives for this step's type.
                    if (
                        kineticRedCalc.CalculationType == CalculationType.Slope
                        || kineticRedCalc.CalculationType == CalculationType.CustomKineticWindow
                    )
                    {
                        valueType = (_translation ? Reporting.CalculationRate : "rate");
                    }
                    else if (kineticRedCalc.CalculationType == CalculationType.CalculatedTime)
                    {
                        valueType = (_translation ? Reporting.CalculationCalculatedTime : "calculatedTime");
                    }

                    if (string.IsNullOrEmpty(valueType))
                    {
                        valueType = ResultsCommon.MeasurementStepTypeCalculation(step.Type, _translation);
                    }

                    // Avg calculations add the row's AVG, SD and CV instead of the single labelled
                    // value, so valueType goes unread for them.
                    if (kineticRedCalc.CalculationType == CalculationType.Avg)
                    {
                        results.Data.Add(new Tuple<string, object>((_translation ? Reporting.CalculationAVG : "avg"),
                            ResultsCommon.GetFormattedValue(kineticRow.AVG, resultItem, true)));
                        results.Data.Add(new Tuple<string, object>((_translation ? Reporting.CalculationSD : "sd"),
                            ResultsCommon.GetFormattedValue(kineticRow.SD, resultItem, true)));
                        results.Data.Add(new Tuple<string, object>((_translation ? Reader_Domain.CV : "cv"),
                            ResultsCommon.GetFormattedValue(kineticRow.CV, resultItem, true)));
                    }
                    else
                    {
                        results.Data.Add(new Tuple<string, object>(
                            valueType,
                            ResultsCommon.GetFormattedValue(row.Value.Value, resultItem, true)));
                    }

                    // Max calculations also report the row's Iteration plus one under the kinetic
                    // reading label, after the value.
                    if (kineticRedCalc.CalculationType == CalculationType.Max)
                    {
                        results.Data.Add(new Tuple<string, object>(
                            (_translation ? Reporting.ResultKineticReading : "Reading"),
                            kineticRow.Iteration + 1));
                    }

                    break;

                case StepType.MultipointReduction:
                    // measurementStep must be non-null here, as its type supplies the value label.
                    // Only the calculation type is recorded as a setting.
                    results.Calculation = true;
                    var multiRedCalc = resultNode.Calculation as MultipointReduction;

                    results.Data.Add(new Tuple<string, object>(
                        ResultsCommon.MeasurementStepTypeCalculation(measurementStep.Type, _translation),
                        ResultsCommon.GetFormattedValue(row.Value.Value, resultItem, true)));

                    results.CustomCalculationData.Add(new Tuple<string, object>("CalculationType", multiRedCalc.CalculationType));
                    break;

                // The step must be a NormalizationStep and the calculation a Normalization.
                case StepType.Normalization:
                    var normalizationCalculationStep = resultNode.Step as NormalizationStep;
                    var normalizationCalculation = resultNode.Calculation as Normalization;

                    results.Calculation = true;
                    results.Data.Add(new Tuple<string, object>(
                        (_translation ? Reporting.CalculationNormalization : "calculated"),
                        ResultsCommon.GetFormattedValue(row.Value.Value, resultItem, true)));
                    // The entry records the step's IsRatio flag under the key "IsRation", then B0,
                    // then the calculation's target groups as SampleGroups.
                    results.CustomCalculationData.Add(new Tuple<string, object>("IsRation", normalizationCalculationStep.IsRatio));
                    results.CustomCalculationData.Add(new Tuple<string, object>("B0", normalizationCalculation.B0));
                    results.CustomCalculationData.Add(new Tuple<string, object>("SampleGroups",
                        normalizationCalculation.TargetGroups));
                    break;

                // The row must be a PLCResultRow. Data gets the blanked absorbance under the
                // blank-subtraction label, then the corrected absorbance, then the calculated
                // concentration.
                case StepType.PathlengthCorrection:
                    results.Calculation = true;
                    var plcRow = row as PLCResultRow;

                    results.Data.Add(new Tuple<string, object>(
                        (_translation ? Reporting.CalculationBlank : "blankSubstracted"),
                        ResultsCommon.GetFormattedValue(plcRow.BlankedAbs, resultItem, true)));
                    results.Data.Add(new Tuple<string, object>(
                        (_translation ? Reporting.CalculationCorrectedAbs : "correctedAbs"),
                        ResultsCommon.GetFormattedValue(plcRow.CorrectedAbs, resultItem, true)));
                    results.Data.Add(new Tuple<string, object>(
                        (_translation ? Reporting.CalculationConcentration : "concentration"),
                        ResultsCommon.GetFormattedValue(plcRow.CalculatedConcentration, resultItem, true)));

                    // Step settings are added only when the step is a PathlengthCorrectionStep.
                    var pathCorreStep = resultNode.Step as PathlengthCorrectionStep;
                    if (pathCorreStep != null)
                    {
                        // An unset KFactor or PathLength is reported as NaN, so consumers can tell
                        // it apart from zero.
                        results.CustomCalculationData.Add(new Tuple<string, object>("kFactor", pathCorreStep.KFactor.HasValue ? pathCorreStep.KFactor.Value : double.NaN));
                        results.CustomCalculationData.Add(new Tuple<string, object>("pathlength", pathCorreStep.PathLength.HasValue ? pathCorreStep.PathLength : double.NaN));
                        results.CustomCalculationData.Add(new Tuple<string, object>("calculateConcentrations", pathCorreStep.CalculateConcentrations));
                        results.CustomCalculationData.Add(new Tuple<string, object>("calculateConcentrationFactor", pathCorreStep.UseDefaultFormula));
                        results.CustomCalculationData.Add(new Tuple<string, object>("formulaFactor", pathCorreStep.FormulaFactor));
                        results.CustomCalculationData.Add(new Tuple<string, object>("unit", pathCorreStep.Unit));
                        results.CustomCalculationData.Add(new Tuple<string, object>("useAbsInChildCalc", pathCorreStep.UseAbsInSubCalculations));
                    }

                    break;

                case StepType.Absorbance:
                    // For an absorbance calculation step, the row value is labelled as absorbance
                    // and the entry is marked as a calculation.
                    results.Calculation = true;
                    results.Data.Add(new Tuple<string, object>(
                        (_translation ? Reporting.ResultAbs : "abs"),
                        ResultsCommon.GetFormattedValue(row.Value.Value, resultItem, true)));
                    break;

                case StepType.FluorescenceUniversalScript:
                    // Fluorescence script entries carry no Data values, only the flags and row
                    // fields set above.
                    results.Calculation = true;
                    break;

                case StepType.SpectralScanReduction:
                    // The calculation must be a SpectralReduction.
                    results.Calculation = true;
                    var spectralScanRedCalc = resultNode.Calculation as SpectralReduction;

                    // FindWavelength calculations first add the row's wavelength along the axis
                    // named by WavelengthType.
                    if (spectralScanRedCalc.CalculationType == CalculationType.FindWavelength)
                    {
                        results.Data.Add(new Tuple<string, object>(
                            (_translation ? Reporting.ResultWavelength : "Wavelength"),
                            spectralScanRedCalc.WavelengthType == WavelengthType.Excitation ?
                            row.ExcitationWavelength : row.EmissionWavelength));
                    }

                    // measurementStep must be non-null here, as its type labels the row value that
                    // every spectral reduction adds.
                    results.Data.Add(new Tuple<string, object>(
                        ResultsCommon.MeasurementStepTypeCalculation(measurementStep.Type, _translation),
                        ResultsCommon.GetFormattedValue(row.Value.Value, resultItem, true)));

                    results.CustomCalculationData.Add(new Tuple<string, object>("CalculationType", spectralScanRedCalc.CalculationType));
                    results.CustomCalculationData.Add(new Tuple<string, object>("StartWavelength", spectralScanRedCalc.StartWavelength));
                    results.CustomCalculationData.Add(new Tuple<string, object>("EndWavelength", spectralScanRedCalc.EndWavelength));

                    // The fixed wavelength is the one not scanned: for an emission spectrum parent
                    // it is the row's excitation wavelength, and for an excitation spectrum it is
                    // the emission wavelength. A parent with neither flag adds no FixedWavelength
                    // entry, and a parent must have its Calculation set.
                    if (resultNode.Parent != null && resultNode.Parent.Calculation.Item.WavelengthInfo.IsEmissionSpectrum == true)
                    {
                        results.CustomCalculationData.Add(new Tuple<string, object>("FixedWavelength", row.ExcitationWavelength));
                        results.CustomCalculationData.Add(new Tuple<string, object>("IsEmission", true));
                    }

                    if (resultNode.Parent != null && resultNode.Parent.Calculation.Item.WavelengthInfo.IsExcitationSpectrum == true)
                    {
                        results.CustomCalculationData.Add(new Tuple<string, object>("FixedWavelength", row.EmissionWavelength));
                        results.CustomCalculationData.Add(new Tuple<string, object>("IsEmission", false));
                    }

                    results.CustomCalculationData.Add(new Tuple<string, object>("WavelengthType", spectralScanRedCalc.WavelengthType));
                    results.CustomCalculationData.Add(new Tuple<string, object>("Threshold", spectralScanRedCalc.Threshold));
                    // Reference is the reference's sample name when one is set; otherwise it is an
                    // empty string.
                    results.CustomCalculationData.Add(new Tuple<string, object>("Reference",
                        spectralScanRedCalc.Reference != null ? spectralScanRedCalc.Reference.Sample.Name : string.Empty));
                    results.CustomCalculationData.Add(new Tuple<string, object>("Window", spectralScanRedCalc.Window));
                    results.CustomCalculationData.Add(new Tuple<string, object>("SampleGroups", spectralScanRedCalc.SampleGroups));
                    break;

                default:
                    // Measurement steps, and any other type not listed above, get the labelled
                    // base value.
                    ExtractBaseStepData(step.Type, row, ref results, resultItem, subStep);
                    if (step.Type == StepType.AbsorbanceMeasurement ||
                        step.Type == StepType.FluorescenceIntensityMeasurement ||
                        step.Type == StepType.LuminescenceMeasurement)
                    {
                        // Photometric measurement steps with UseTransmittance also get the row's
                        // transmittance, and the row must then be a PhotometricResultRow.
                        if (((PhotometricMeasurementStep)step).UseTransmittance)
                        {
                            results.Data.Add(new Tuple<string, object>(
                                (_translation ? Reporting.CalculationTransmittance : "transmittance"),
                                ResultsCommon.GetFormattedValue(((PhotometricResultRow)row).Transmittance, resultItem)));
                            // This is the only place an entry's Transmittance becomes true.
                            results.Transmittance = true;
                        }
                    }

                    break;
            }

            return results;
        }

        /// <summary>
        /// Extracts the base step data.
        /// </summary>
        /// <param name="type">
        /// The type.
        /// </param>
        /// <param name="row">
        /// The row.
        /// </param>
        /// <param name="results">
        /// Will the results.
        /// </param>
        /// <param name="resultItem"></param>
        /// <param name="subStep"></param>
        private void ExtractBaseStepData(StepType type, ResultRow row, ref Results results, ResultItem resultItem, bool subStep = false)
        {
            // Sub-step extraction reports the row's ParentValue instead of its own value. Either
            // one is formatted without the third argument that the calculation branches pass as
            // true.
            object value = !subStep ? row.Value.Value : row.ParentValue;
            value = ResultsCommon.GetFormattedValue(value, resultItem);

            // The label depends only on the step type. Area and spectral scans, image reads,
            // colony detection and cellular analysis are labelled RFU; luminescence types RLU;
            // AlphaScreen its signal. Every other type, including Merge, is labelled absorbance.
            switch (type)
            {
                case StepType.FluorescenceAreaScanMeasurement:
                case StepType.SpectralScanMeasurement:
                case StepType.ReadAreaFromImage:
                case StepType.ReadWellFromImage:
                case StepType.DetectColonies:
                case StepType.CellularAnalysis:
                    results.Data.Add(new Tuple<string, object>(
                        (_translation ? Reporting.ResultRFU : "rfu"),
                        value));
                    break;

                case StepType.LuminescenceMeasurement:
                case StepType.LuminescenceSpectrumScanMeasurement:
                    results.Data.Add(new Tuple<string, object>(
                        (_translation ? Reporting.ResultRLU : "rlu"),
                        value));
                    break;

                case StepType.AlphaScreenMeasurement:
                    results.Data.Add(new Tuple<string, object>(
                        (_translation ? Reporting.ResultAlphaSignal : "alphaSignal"),
                        value));
                    break;

                default:
                    results.Data.Add(new Tuple<string, object>(
                        (_translation ? Reporting.ResultAbs : "abs"),
                        value));
                    break;
            }

            // Curve-fit rows also get their raw fitted Value, a flag that is true when
            // FittedSignal's string form equals NaN's, and their fit group. These three keys are
            // never translated.
            var curveFitResultRow = row as CurveFitResultRow;
            if (curveFitResultRow != null)
            {
                results.Data.Add(new Tuple<string, object>("fittedValue", curveFitResultRow.Value));
                results.Data.Add(new Tuple<string, object>("fittedIsSignal",
                                 curveFitResultRow.FittedSignal.ToString().CompareTo(double.NaN.ToString()) == 0));
                results.Data.Add(new Tuple<string, object>("fitGroup", curveFitResultRow.FitGroup));
            }
        }

        /// <summary>
        /// Finds a calculation's measurement step.
        /// </summary>
        /// <param name="node">
        /// The result calculation node.
        /// </param>
        /// <returns>
        /// The measurement step.
        /// </returns>
        private Step FindCalculationsMeasurementStep(ResultTreeNode node)
        {
            // Walks up the parents until it finds a measurement step. A basic-calculation parent
            // stops the walk and yields its DataSourceA, or null when that is unset. A node
            // without a parent yields null.
            Step measurementStep = null;
            if (node.Parent != null)
            {
                // Parent steps must be non-null, since their Type is read directly.
                if (node.Parent.Step.Type.IsMeasurementStepType())
                {
                    measurementStep = node.Parent.Step;
                }
                else if (node.Parent.Step.Type == StepType.BasicCalculation)
                {
                    if (((BasicCalculationStep)node.Parent.Step).DataSourceA != null)
                    {
                        measurementStep = ((BasicCalculationStep)node.Parent.Step).DataSourceA;
                    }
                }
                else
                {
                    // Any other calculation parent defers to its own parent. A chain such as
                    // measurement, then average, then ratio therefore resolves to the measurement
                    // step.
                    measurementStep = FindCalculationsMeasurementStep(node.Parent);
                }
            }

            return measurementStep;
        }

        /// <summary>
        /// Returns false for the fit types in OnlyLinearTransformationAllowedFitTypes and true for
        /// all others. Callers report ScaleType.Linear for the former instead of the step's
        /// XAxisTransformation.
        /// </summary>
        private bool IsTransformationSelectable(CurveFitTypes fitType)
        {
            return OnlyLinearTransformationAllowedFitTypes.All(x => x != fitType);
        }
    }
}
