/*
 * Writes the standard-curve part of an XML report for one sample group. ExtractCurveData gathers
 * the group's fit rows, writes the fit formula, then a Standards section that nests each averaged
 * sample with its individual wells. It then hands the group's per-well results to
 * CreateResultsList, which groups them into Plate elements. The sorted result list is kept in a
 * field, so CreateResultsList depends on ExtractCurveData having filled it first. The writer must
 * already sit inside the element these sections belong to, because every element opened here is
 * also closed here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Calculations;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Reporting.Results
{
    internal class CalculationStandardCurveXml : CurveModelBase
    {
        /// <summary>
        /// Rows for the current sample group, sorted so that rows on the same plate come next to
        /// each other. ExtractCurveData fills it and CreateResultsList reads it.
        /// </summary>
        List<CurveFitResultRow> _resultsList;

        public CalculationStandardCurveXml()
            : base(null, 18)
        {
        }

        /// <summary>
        /// Writes Formulas and Standards only when the calculation holds standard rows for the
        /// group, and writes Results only when result rows match the group. The unit found for the
        /// group is shared by every Concentration element.
        /// </summary>
        public void ExtractCurveData(XmlWriter writer, ResultTreeNode resultNode, List<Results> measurementResults, SampleGroup sampleGroup)
        {
            Plate tempPlate;
            Calculation = resultNode.Calculation as StandardCurve;
            List<CurveFitResultRow> resultRows = resultNode.Calculation.Item.ResultData.Cast<CurveFitResultRow>().ToList();
            String measurementType = String.Empty;

            const string plateRowLabels = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            int sampleLevel = 0;
            int wellLevel = 0;

            string fitUnit = string.Empty;

            if (measurementResults.Count > 0 && measurementResults.First().MeasurementStep != null)
            {
                // The measurement type comes only from the first result's step and becomes the
                // type attribute of Standards; with no results it stays empty.
                measurementType = ResultsCommon.MeasurementStepTypeCalculation(measurementResults.First().MeasurementStep.Type, false);
            }

            // Takes the unit stored for this sample group and stops at the first non-empty match.
            // With no results or no match, fitUnit stays empty and an empty unit element is still
            // written.
            foreach (Tuple<string, object> data in measurementResults.Take(1).SelectMany(x => x.CustomCalculationData))
            {
                if (data.Item1.CompareTo("unit") == 0 && data.Item2 != null)
                {
                    Tuple<Guid, string> unit = data.Item2 as Tuple<Guid, string>;
                    if (unit.Item1 == sampleGroup.Id)
                    {
                        fitUnit = unit.Item2.ToString();
                    }
                }
                if (!string.IsNullOrEmpty(fitUnit))
                {
                    break;
                }
            }

            //Add Dilution CurveFits

            if (resultNode.Step.Type == StepType.Dilution)
            {
                // Every TargetRows entry is merged, whatever its key; the FitGroup filter below
                // keeps only this group's rows.
                foreach (var row in ((StandardCurve)resultNode.Calculation).TargetRows)
                {
                    foreach (CurveFitResultRow item in row.Value)
                    {
                        resultRows.Add(item);
                    }
                }
            }

            // LINQ OrderBy is stable and each call re-sorts the whole sequence, so the last key is
            // the main one. Rows on plates 2 and 1 come out with plate 1 first, then by
            // MeasurementTime, then Y, then X, then sample id. A row with no Well uses the
            // top-left well of its sample.
            _resultsList = resultRows.Where(x => x.FitGroup == sampleGroup.Id)
                .Distinct().OrderBy(x => x.Sample.Id).OrderBy(x => x.Well != null ? x.Well.WellLocationX : x.Sample.GetTopLeftWell(Calculation.PlateLayout, out tempPlate).WellLocationX)
                .OrderBy(x => x.Well != null ? x.Well.WellLocationY : x.Sample.GetTopLeftWell(Calculation.PlateLayout, out tempPlate).WellLocationY)
                .OrderBy(x => x.MeasurementTime).OrderBy(x => x.Plate.PlateNumber).ToList();

            // Only the first matching entry's list of standard rows is used below.
            var fitRows = Calculation.StandardRows.Where(x => x.Key == sampleGroup.Id).ToList();

            if (fitRows.Count > 0)
            {
                // Because the last OrderBy wins, rows are grouped by sample name, and within a
                // name STD rows come before other rows.
                var sortedRows = fitRows.Select(x => x.Value).First().Where(x => x != null).OrderByDescending(x => x.RowType == CurveFitRowType.STD).OrderBy(x => x.Sample.Name).ToList();

                writer.WriteStartElement("Formulas");
                // Single requires exactly one curve-fit entry for the group and throws otherwise;
                // the same lookup is repeated for each attribute.
                writer.WriteAttributeString("equation", Calculation.CurveFits.Where(x => x.Key == sampleGroup.Id).Single().Value.EquationString);
                writer.WriteAttributeString("rSquared", Calculation.CurveFits.Where(x => x.Key == sampleGroup.Id).Single().Value.RSquared.ToString("G3"));
                string genericEquation = Calculation.CurveFits.Where(x => x.Key == sampleGroup.Id).Single().Value.GenericEquationString;
                if (!string.IsNullOrEmpty(genericEquation))
                {
                    // GenericEquation is written only when a generic equation string exists. Its
                    // coefficients are sorted by name, ignoring case.
                    writer.WriteStartElement("GenericEquation");
                    writer.WriteAttributeString("value", genericEquation);
                    foreach (var coefficient in Calculation.CurveFits.Where(x => x.Key == sampleGroup.Id).Single().Value.GenericEquationCoefficients.OrderBy(o => o.Key, StringComparer.InvariantCultureIgnoreCase))
                    {
                        writer.WriteStartElement("Coefficient");
                        writer.WriteAttributeString("name", coefficient.Key);
                        writer.WriteAttributeString("value", coefficient.Value);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteStartElement("Standards");
                writer.WriteAttributeString("type", measurementType);

                // Average rows open a Sample element; the well rows after them go into one shared
                // Wells element inside that Sample. The sequence average S1, well, well, average
                // S2, well gives Sample S1 with two wells, then Sample S2 with one.
                for (int index = 0; index < sortedRows.Count; index++)
                {
                    CurveFitAverageRow currentAve = sortedRows[index] as CurveFitAverageRow;
                    CurveFitResultRow currentWell = sortedRows[index];

                    if (currentAve != null)
                    {


                        // Any Wells and Sample elements still open from the previous sample are
                        // closed first, so the new Sample sits directly in Standards.
                        if (wellLevel > 0)
                        {
                            writer.WriteEndElement();
                            wellLevel--;
                        }
                        if (sampleLevel > 0)
                        {
                            writer.WriteEndElement();
                            sampleLevel--;
                        }

                        writer.WriteStartElement("Sample");
                        sampleLevel++;
                        writer.WriteAttributeString("name", sortedRows[index].Sample.Name);
                        writer.WriteStartElement("Concentration");
                        if (fitUnit != null)
                        {
                            writer.WriteElementString("unit", fitUnit); 
                        }
                        writer.WriteElementString("value", ResultsCommon.GetFormattedValue(sortedRows[index].Concentration, Calculation.Item, true).ToString());
                        writer.WriteEndElement();
                        writer.WriteElementString("originalSignal", ResultsCommon.GetFormattedValue(currentAve.AVG, Calculation.Item, true).ToString());
                        writer.WriteElementString("cv", ResultsCommon.GetFormattedValue(currentAve.CV, Calculation.Item, true).ToString());
                        // When the fitted signal prints as NaN, the fitted concentration is
                        // written instead. FittedSignal NaN with FittedConcentration 4.2 writes
                        // 4.2, formatted.
                        double fittedValue = currentAve.FittedSignal.ToString().CompareTo(double.NaN.ToString()) != 0 ? currentAve.FittedSignal : currentAve.FittedConcentration;
                        writer.WriteElementString("fittedSignal", ResultsCommon.GetFormattedValue(fittedValue, Calculation.Item, true).ToString());
                        writer.WriteElementString("residual", ResultsCommon.GetFormattedValue(currentAve.Residual, Calculation.Item, true).ToString());
                    }
                    else if (currentWell != null)
                    {
                        // Wells opens only once per sample; wellLevel stays at 1 until the next
                        // average row or the end of the loop closes it.
                        if (wellLevel == 0)
                        {
                            writer.WriteStartElement("Wells");
                            wellLevel++;
                        }

                        // The plate of the first sorted row decides both whether well details are
                        // written and the 26-row check passed to InsertXMLWell, for every well
                        // row.
                        if (sortedRows.First().Plate != null)
                        {
                            ExportHelper.InsertXMLWell(writer, currentWell.Well != null ? currentWell.Well : currentWell.Sample.GetTopLeftWell(Calculation.PlateLayout, out tempPlate), sortedRows.First().Plate.PlateTemplate.WellCountY >= plateRowLabels.Length);
                        }
                        writer.WriteStartElement("Concentration");
                        if (fitUnit != null)
                        {
                            writer.WriteElementString("unit", fitUnit); 
                        }
                        writer.WriteElementString("value", ResultsCommon.GetFormattedValue(currentWell.Concentration, Calculation.Item, true).ToString());
                        writer.WriteEndElement();
                        writer.WriteElementString("originalSignal", ResultsCommon.GetFormattedValue(currentWell.ParentValue, Calculation.Item, true).ToString());
                        double fittedValue = currentWell.FittedSignal.ToString().CompareTo(double.NaN.ToString()) != 0 ? currentWell.FittedSignal : currentWell.FittedConcentration;
                        writer.WriteElementString("fittedSignal", ResultsCommon.GetFormattedValue(fittedValue, Calculation.Item, true).ToString());
                        writer.WriteElementString("residual", ResultsCommon.GetFormattedValue(currentWell.Residual, Calculation.Item, true).ToString());

                        // This end element is guarded by the same plate check as InsertXMLWell
                        // above, so the two stay paired.
                        if (sortedRows.First().Plate != null)
                        {
                            writer.WriteEndElement();
                        }
                    }
                }
                // Closes the Wells and Sample still open after the last row, before Standards
                // itself is closed.
                if (wellLevel > 0)
                {
                    writer.WriteEndElement();
                    wellLevel--;
                }
                if (sampleLevel > 0)
                {
                    writer.WriteEndElement();
                    sampleLevel--;
                }
                writer.WriteEndElement();
            }

            // Results is skipped when no rows match the group, which keeps CreateResultsList from
            // calling First on an empty list.
            if (_resultsList.Count > 0)
            {
                writer.WriteStartElement("Results");
                CreateResultsList(writer, measurementResults, fitUnit);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes one Plate element with a nested Wells element for each run of rows that share a
        /// plate id. Each row adds a well entry with its Result flags, Sample, signal and
        /// Concentration. It expects _resultsList to be non-empty.
        /// </summary>
        private void CreateResultsList(XmlWriter writer, List<Results> measurementResults, string unit)
        {
            const string plateRowLabels = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

            Guid currentPlateId = _resultsList.First().Plate.Id;
            writer.WriteStartElement("Plate");
            writer.WriteAttributeString("name", _resultsList.First().Plate.Name);
            writer.WriteStartElement("Wells");
            int wellsCount = _resultsList.Count();
            for (int index = 0; index < wellsCount; index++)
            {
                // When the plate id changes, the open Wells and Plate are closed and new ones
                // opened. Because the list is sorted, each run of rows with the same plate number
                // forms one group.
                if (currentPlateId != _resultsList[index].Plate.Id)
                {
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement("Plate");
                    writer.WriteAttributeString("name", _resultsList[index].Plate.Name);
                    currentPlateId = _resultsList[index].Plate.Id;
                    writer.WriteStartElement("Wells");
                }
                // The second argument is true when the plate template has 26 or more rows, the
                // length of the row-label string.
                ExportHelper.InsertXMLWell(writer, _resultsList[index].Well != null ? _resultsList[index].Well : _resultsList[index].Sample.GetTopLeftWell(Calculation.PlateLayout, out Plate tempPlate), _resultsList[index].Plate.PlateTemplate.WellCountY >= plateRowLabels.Length);
                writer.WriteStartElement("Result");
                // The flags are written as lower-case true or false.
                writer.WriteAttributeString("disabled", _resultsList[index].Disabled.ToString().ToLower());
                writer.WriteAttributeString("saturated", _resultsList[index].Saturated.ToString().ToLower());
                writer.WriteAttributeString("extrapolated", _resultsList[index].IsExtrapolated.ToString().ToLower());
                writer.WriteEndElement();
                writer.WriteStartElement("Sample");
                writer.WriteAttributeString("name", _resultsList[index].Sample.Name);
                writer.WriteAttributeString("type", _resultsList[index].Sample.SampleType.ToString());
                writer.WriteEndElement();
                writer.WriteElementString("signal", ResultsCommon.GetFormattedValue(_resultsList[index].ParentValue, Calculation.Item, true).ToString());
                string concentrationValue = string.Empty;
                // A NaN or infinite concentration is written as text. A negative-infinite fitted
                // concentration gives "< Min", a positive-infinite one gives "> Max", and anything
                // else gives "NaN".
                if (double.IsNaN(_resultsList[index].Value.Value) || double.IsInfinity(_resultsList[index].Value.Value))
                {
                    if (double.IsNegativeInfinity(_resultsList[index].FittedConcentration))
                    {
                        concentrationValue = "< Min";
                    }
                    else if (double.IsPositiveInfinity(_resultsList[index].FittedConcentration))
                    {
                        concentrationValue = "> Max";
                    }
                    else
                    {
                        concentrationValue = "NaN";
                    }
                }
                else
                {
                    concentrationValue = ResultsCommon.GetFormattedValue(_resultsList[index].Value.Value, Calculation.Item, true).ToString();
                }
                writer.WriteStartElement("Concentration");
                if (unit != null)
                {
                    writer.WriteElementString("unit", unit);
                }
                // The value, whether text or formatted number, is passed through GetFormattedValue
                // once more before it is written.
                writer.WriteElementString("value", ResultsCommon.GetFormattedValue(concentrationValue,Calculation.Item,true).ToString());
                writer.WriteEndElement();
                // Closes the per-well element that InsertXMLWell leaves open for this row; unlike
                // in the Standards loop, this close is not guarded by a plate check.
                writer.WriteEndElement();
            }
            // Closes the Wells and Plate of the last group.
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
    }
}
