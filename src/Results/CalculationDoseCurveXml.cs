/*
 * Writes a dose-response calculation's curve results as XML. It emits an optional Formulas block
 * with each fit group's equation, R² and coefficients. It then writes one SampleGroup per fit
 * group with ED concentrations and its standard rows. Each mean row opens a Sample element, and
 * the individual rows after it are nested in that Sample's Wells element. Two counters track which
 * of these elements are still open, so that they are closed in the right order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Brimerel.MIP.Reader.Calculations;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Reader.Reporting.Results
{
    class CalculationDoseCurveXml : CurveModelBase
    {
        /// <summary>
        /// Passes null to the base constructor; Calculation is assigned later, inside
        /// ExtractCurveData.
        /// </summary>
        public CalculationDoseCurveXml()
            : base(null)
        {
        }
        /// <summary>
        /// Writes into whatever element the caller has open and leaves the writer at the same
        /// depth. measurementResults must hold at least one item, because First() throws on an
        /// empty list.
        /// </summary>
        public void ExtractCurveData(XmlWriter writer, ResultTreeNode resultNode, List<Reader.Reporting.Results.Results> measurementResults)
        {
            // These are 0/1 flags for whether a Sample or Wells element is currently open; they
            // are never raised above 1.
            int sampleLevel = 0;
            int wellLevel = 0;
            List<Tuple<Guid, string>> sampleTargetUnit = new List<Tuple<Guid, string>>();
            // If several "unit" entries exist, the last one wins. Its payload must really be a
            // list of (fit group id, unit) pairs, or the cast throws.
            foreach (var item in measurementResults.First().CustomCalculationData)
            {
                if (item.Item1.CompareTo("unit") == 0 && item.Item2 != null)
                {
                    sampleTargetUnit = (List<Tuple<Guid, string>>)item.Item2;
                }
            }
            Calculation = resultNode.Calculation as DoseResponse;
            // ED levels are sorted ascending, so levels 80, 20, 50 are written as 20, 50, 80 in
            // every group.
            List<EDValue> edList = ((DoseResponse)Calculation).EDValues.OrderBy(x => x.Value).ToList();
            if (Calculation.FitGroups.Count > 0)
            {

                writer.WriteStartElement("Formulas");
                foreach (var fgValue in Calculation.FitGroups.OrderBy(x => x.Name))
                {
                    // When no fit exists for the group, FirstOrDefault returns a default pair with
                    // a null Value, so the check below skips that group.
                    var currentCurveFit = Calculation.CurveFits.Where(x => x.Key == fgValue.Id).FirstOrDefault();
                    if (currentCurveFit.Value != null)
                    {
                        writer.WriteStartElement("SampleGroup");
                        writer.WriteAttributeString("name", Calculation.GetSampleGroupName(currentCurveFit.Key));
                        string equation = currentCurveFit.Value.EquationString;

                        writer.WriteAttributeString("equation", equation);
                        // G3 keeps three significant digits, for example 0.98765 becomes "0.988".
                        writer.WriteAttributeString("rSquared", currentCurveFit.Value.RSquared.ToString("G3"));

                        string genericEquation = currentCurveFit.Value.GenericEquationString;
                        if (!string.IsNullOrEmpty(genericEquation))
                        {
                            writer.WriteStartElement("GenericEquation");

                            writer.WriteAttributeString("value", genericEquation);

                            // Coefficients are ordered by name, ignoring case, so "a", "B", "c"
                            // keep that order whatever their casing.
                            foreach (KeyValuePair<string, string> coefficient in currentCurveFit.Value.GenericEquationCoefficients.OrderBy(o => o.Key, StringComparer.InvariantCultureIgnoreCase))
                            {
                                writer.WriteStartElement("Coefficient");
                                writer.WriteAttributeString("name", coefficient.Key);
                                writer.WriteAttributeString("value", coefficient.Value);
                                writer.WriteEndElement();
                            }
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();
            }
            // This section is written even when no Formulas block was written. An empty FitGroups
            // list simply produces nothing here.
            foreach (var sg in Calculation.FitGroups.OrderBy(x => x.Name))
            {
                writer.WriteStartElement("SampleGroup");
                writer.WriteAttributeString("name", sg.Name);

                foreach (var ed in edList)
                {
                    writer.WriteStartElement("ED");
                    writer.WriteAttributeString("level", ed.Value.ToString());

                    double? edConc = null;
                    // Takes the first TargetRows entry for this group, then that entry's first row
                    // at this ED level. Any missing step gives null, which is written as "NaN".
                    edConc = ((DoseResponse)Calculation).TargetRows.Where(x => x.Key == sg.Id).Select(y => y.Value.Where(z => z.EDLevel == ed.Value)).FirstOrDefault()?.FirstOrDefault()?.Value.Value;
                    if (edConc.HasValue)
                        writer.WriteAttributeString("edLevel", ResultsCommon.GetFormattedValue(edConc.Value, Calculation.Item).ToString());
                    else
                        writer.WriteAttributeString("edLevel", "NaN");

                    writer.WriteEndElement();
                }
                var standardRows = Calculation.StandardRows.Where(x => x.Key == sg.Id).ToList();
                if (standardRows.Count > 0)
                {
                    Plate tempPlate;
                    // Each OrderBy is a stable full re-sort, so the last key is the primary one.
                    // Rows end up grouped by sample name, with the mean row before its individual
                    // rows, then ordered by well Y and then X. A row without a well uses its
                    // sample's top-left well for position.
                    List<CurveFitResultRow> rows = standardRows.Select(x => x.Value).First()
                                 .Where(x => x != null).OrderBy(x => x.Well != null ? x.Well.WellLocationX : x.Sample.GetTopLeftWell(Calculation.PlateLayout, out tempPlate).WellLocationX)
                                                    .OrderBy(x => x.Well != null ? x.Well.WellLocationY : x.Sample.GetTopLeftWell(Calculation.PlateLayout, out tempPlate).WellLocationY)
                                                    .OrderByDescending(x => x.RowType == CurveFitRowType.Mean)
                                                    .OrderBy(x => x.Sample.Name).ToList();
                    for (int index = 0; index < rows.Count; index++)
                    {
                        CurveFitAverageRow averageRow = rows[index] as CurveFitAverageRow;
                        CurveFitResultRow fitRow = rows[index];
                        var targetUnit = sampleTargetUnit.Where(x => x.Item1 == sg.Id).Select(x => x.Item2).FirstOrDefault();
                        // Because of the ordering, a mean row starts each sample, and the
                        // individual rows that follow belong to it.
                        if (averageRow != null)
                        {
                            // Closes the previous sample's Wells element before its Sample
                            // element. Reversing this would end the elements in the wrong nesting
                            // order.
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

                            writer.WriteAttributeString("name", rows[index].Sample.Name);

                            writer.WriteStartElement("Concentration");
                            if (targetUnit != null)
                                writer.WriteElementString("unit", targetUnit);
                            writer.WriteElementString("value", rows[index].Concentration.ToString());
                            writer.WriteEndElement();

                            writer.WriteElementString("signal", ResultsCommon.GetFormattedValue(averageRow.AVG, Calculation.Item).ToString());
                            writer.WriteElementString("cv", ResultsCommon.GetFormattedValue(averageRow.CV, Calculation.Item).ToString());

                            // The comparison is made on the string forms, so a NaN fitted signal
                            // falls back to the fitted concentration.
                            var fittedValue = averageRow.FittedSignal.ToString().CompareTo(double.NaN.ToString()) != 0 ? averageRow.FittedSignal : averageRow.FittedConcentration;
                            writer.WriteElementString("fittedSignal", ResultsCommon.GetFormattedValue(fittedValue, Calculation.Item).ToString());
                            writer.WriteElementString("residual", ResultsCommon.GetFormattedValue(averageRow.Residual, Calculation.Item).ToString());
                        }
                        else if (fitRow != null)
                        {
                            // Only the first individual row after a mean row opens Wells; later
                            // rows are appended to the same element.
                            if (wellLevel == 0)
                            {
                                writer.WriteStartElement("Wells");
                                wellLevel++;
                            }
                            // The flag passed is whether the first row's plate has at least as
                            // many rows as ExportHelper.ALPHABETS has entries.
                            ExportHelper.InsertXMLWell(writer, (fitRow.Well != null ? fitRow.Well : fitRow.Sample.GetTopLeftWell(Calculation.PlateLayout, out tempPlate)), rows.First().Plate.PlateTemplate.WellCountY >= ExportHelper.ALPHABETS.Length);

                            writer.WriteStartElement("Concentration");
                            if (targetUnit != null)
                                writer.WriteElementString("unit", targetUnit);
                            writer.WriteElementString("value", fitRow.Concentration.ToString());
                            writer.WriteEndElement();

                            writer.WriteElementString("signal", ResultsCommon.GetFormattedValue(fitRow.ParentValue, Calculation.Item).ToString());

                            var fittedValue = fitRow.FittedSignal.ToString().CompareTo(double.NaN.ToString()) != 0 ? fitRow.FittedSignal : fitRow.FittedConcentration;
                            writer.WriteElementString("fittedSignal", ResultsCommon.GetFormattedValue(fittedValue, Calculation.Item).ToString());
                            writer.WriteElementString("residual", ResultsCommon.GetFormattedValue(fitRow.Residual, Calculation.Item).ToString());
                            // No start element for this end is written in this branch, so it
                            // closes whatever element InsertXMLWell left open.
                            writer.WriteEndElement();
                        }

                    }

                    // Closes whatever is still open from the last sample, Wells first, so the
                    // group's SampleGroup element can close cleanly. This also resets both
                    // counters for the next group.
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
                }
                writer.WriteEndElement();

            }
        }
    }
}
