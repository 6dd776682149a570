/*
 * Turns calculation-step settings into report output, either as XML through an XmlWriter or as
 * labelled rows through the inherited WriteExport. Both header builders read only the first
 * Results entry of the list and walk its CustomCalculationData as ordered name/value pairs. Flags
 * taken from earlier pairs, such as the calculation type or the fit type, decide whether later
 * pairs are written, so the order of the pairs matters. The row-based builders write at a given
 * row and return the next free row, so callers chain them to lay a sheet out from top to bottom.
 * Static helpers name wells, pick cell background colours, collect wavelengths and format numbers
 * by measurement technology.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using System.Xml;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Calculations;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.Domain.Resources;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Reporting.Results
{
    using Session = Brimerel.MIP.Platform.Domain.Session;

    /// <summary>
    /// Its instance methods need the inherited WriteExport and Table members and return or update
    /// the current row index. Its static methods work only on their arguments and the shared
    /// ExportHelper settings.
    /// </summary>
    public class ResultsCommon : ResultBase
    {
        /// <summary>
        /// CreateReportHeader passes this value to WriteExport for its title, session and step-name
        /// lines, while the detail lines in CreateReportCalculationHeader pass 0, or 3 for a custom
        /// formula.
        /// </summary>
        private const int HEADERCOLUMNCOUNT = 20;

        public enum MainHeaderType
        {
            List = 0,
            Plate = 1,
            None = 2
        }

        public ResultsCommon(object target) : base(target, false, 15)
        {
        }

        #region Xml

        /// <summary>
        /// Writes the settings of one calculation step as a CalculationStep element with one
        /// attribute per recognised pair. Sample groups and reference samples become child
        /// elements. The writer is left open, positioned after the closed element, so the caller
        /// can keep writing siblings.
        /// </summary>
        public static void CreateXMLReportCalculationHeader(XmlWriter writer, List<Results> measurementResults)
        {
            // First is taken without a guard, so an empty list throws InvalidOperationException.
            // Only this entry's StepType and CustomCalculationData are read; the other entries in
            // the list are not looked at.
            var processedRow = measurementResults.First();
                // A result that is not a calculation, or a step type with no case below, writes
                // nothing.
                if (processedRow.Calculation)
                {
                    switch (processedRow.StepType)
                    {
                        case StepType.ClassificationCalculationStep:
                        {
                            // Counts the CategoryName pairs seen so far. The first category's
                            // attributes go on the CalculationStep element, and each later
                            // category closes the open element and starts a sibling Classification
                            // element.
                            var catCount = 0;
                            writer.WriteStartElement("CalculationStep");
                            writer.WriteAttributeString("name", processedRow.StepType.ToString());
                            // XmlWriter only accepts attributes on the element most recently
                            // started, so each CalcResult, Formula and Color pair lands on
                            // whichever category element is open when it is reached. The pairs
                            // must therefore follow their own CategoryName in the list.
                            foreach (var property in processedRow.CustomCalculationData)
                            {
                                if (property.Item1.CompareTo("CategoryName") == 0)
                                {
                                    // Example: with categories Low and High, Low's attributes go
                                    // on CalculationStep, then that element is closed and High's
                                    // attributes go on a new Classification element.
                                    if (catCount > 0)
                                    {
                                         writer.WriteEndElement();
                                         writer.WriteStartElement("Classification");
                                         writer.WriteAttributeString("name", processedRow.StepType.ToString());
                                    }
                                    writer.WriteAttributeString("categoryName", (string)property.Item2);
                                    catCount++;
                                }
                                else if (property.Item1.CompareTo("CalcResult") == 0)
                                {
                                   writer.WriteAttributeString("formulaCalculation", Convert.ToString(property.Item2));
                                }
                                else if (property.Item1.CompareTo("Formula") == 0)
                                {
                                   // Swaps every invariant decimal point for the current culture's
                                   // separator so the formula reads like local numbers. Example:
                                   // "x > 0.5" under a culture that uses a comma becomes "x >
                                   // 0,5".
                                   var replacedString = property.Item2.ToString().Replace(CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator,
                                   CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                                   writer.WriteAttributeString("formula",  replacedString);
                                }
                                else if (property.Item1.CompareTo("Color") == 0)
                                {
                                    writer.WriteAttributeString("color",Convert.ToString(property.Item2));
                                }
                            }
                            // Closes whichever element is still open: CalculationStep when there
                            // was one category or none, otherwise the last Classification element.
                            writer.WriteEndElement();
                            catCount--;
                            break;
                        }
                        case StepType.BasicCalculationStep:
                        {
                            writer.WriteStartElement("CalculationStep");
                            writer.WriteAttributeString("name", processedRow.StepType.ToString());
                            // Average stands for "no type seen yet". Until a CalculationType pair
                            // arrives, no Factor is written, because only Multiplication and
                            // Division allow it.
                            var calculationType = CalculationType.Average;
                            foreach (var property in processedRow.CustomCalculationData)
                            {
                                if (property.Item1.CompareTo("CalculationType") == 0)
                                {
                                    calculationType = (CalculationType)property.Item2;
                                    var typeName = string.Empty;
                                    // Only four calculation types have names here. Any other type
                                    // leaves typeName empty, so the type attribute is written as
                                    // an empty string.
                                    switch (calculationType)
                                    {
                                        case CalculationType.Substraction:
                                            typeName = "substraction";
                                            break;
                                        case CalculationType.Ratio:
                                            typeName = "ratio";
                                            break;
                                        case CalculationType.Multiplication:
                                            typeName = "multiplication";
                                            break;
                                        case CalculationType.Division:
                                            typeName = "division";
                                            break;
                                    }
                                    writer.WriteAttributeString("type", typeName);
                                }
                                else if (property.Item1.CompareTo("DataSourceA") == 0)
                                {
                                    writer.WriteAttributeString("dataSourceA", property.Item2.ToString());
                                }
                                else if (property.Item1.CompareTo("DataSourceB") == 0)
                                {
                                    writer.WriteAttributeString("dataSourceB", property.Item2.ToString());
                                }
                                else if (property.Item1.CompareTo("DataSourceWavelengthA") == 0)
                                {
                                    writer.WriteAttributeString("wavelengthA", property.Item2.ToString());
                                }
                                else if (property.Item1.CompareTo("DataSourceWavelengthB") == 0)
                                {
                                    writer.WriteAttributeString("wavelengthB", property.Item2.ToString());
                                }
                                else if (property.Item1.CompareTo("Factor") == 0)
                                {
                                    // The factor is written only if a CalculationType pair of
                                    // Multiplication or Division came earlier in the list. The
                                    // value must be a boxed double for the cast to succeed.
                                    if (calculationType == CalculationType.Multiplication || calculationType == CalculationType.Division)
                                    {
                                        writer.WriteAttributeString("factor", ((double)property.Item2).ToString());
                                    }
                                }
                            }
                            writer.WriteEndElement();
                            break;
                        }
                        case StepType.NormalizationToReferenceSampleStep:
                        {
                            writer.WriteStartElement("CalculationStep");
                            writer.WriteAttributeString("name", processedRow.StepType.ToString());
                            // B0 and SampleGroups pairs write child elements. XmlWriter throws
                            // InvalidOperationException if an attribute is written after a child
                            // element, so an IsRation pair has to precede them in the list.
                            foreach (var property in processedRow.CustomCalculationData)
                            {
                                if(property.Item1.CompareTo("IsRation") == 0)
                                {
                                    // A true flag is exported as "ratio" and a false one as
                                    // "inhibition".
                                    writer.WriteAttributeString("type",(bool)property.Item2 ? "ratio" : "inhibition" );
                                }
                                else if (property.Item1.CompareTo("B0") == 0)
                                {
                                    // A Sample element is written only when the value is a
                                    // Replicate with a sample attached. Any other value, including
                                    // null, adds nothing.
                                    if (property.Item2 is Replicate replicate && replicate.Sample != null)
                                    {
                                        writer.WriteStartElement("Sample");
                                        writer.WriteAttributeString("name", ((ReplicateContent)replicate.Sample).Name);
                                        writer.WriteEndElement();
                                    }
                                }
                                else if (property.Item1.CompareTo("SampleGroups") == 0)
                                {
                                    ExtractSampleGroupsXml(writer, property);
                                }
                            }
                            writer.WriteEndElement();
                            break;
                        }
                        case StepType.CustomCalculationStep:
                        {
                            writer.WriteStartElement("CalculationStep");
                            writer.WriteAttributeString("name", processedRow.StepType.ToString());
                            // Numbers the variables in list order so each one's details get a
                            // matching suffix. Example: the first Variable pair writes variable1,
                            // and the SourceStep, wavelength and Type pairs after it write
                            // sourceStep1, wavelength1 and type1 until the next Variable pair
                            // raises the suffix to 2.
                            var variableNumber = 0;
                            var varType = ExportHelper.CustomFormulaVariableType.AllSamples;
                            foreach (var property in processedRow.CustomCalculationData)
                            {
                                if (property.Item1.CompareTo("Formula") == 0)
                                {
                                    writer.WriteAttributeString("formula", (string)property.Item2);
                                }
                                else if (property.Item1.CompareTo("SampleGroups") == 0)
                                {
                                    // SampleGroups writes a child element, so any Formula or
                                    // variable attribute pairs that come after it in the list
                                    // would be rejected by XmlWriter.
                                    ExtractSampleGroupsXml(writer, property);
                                }
                                else if (property.Item1.CompareTo("Variable") == 0)
                                {
                                    variableNumber++;
                                    writer.WriteAttributeString($"variable{variableNumber.ToString()}", (string)property.Item2);
                                }
                                else if (property.Item1.CompareTo("SourceStep") == 0)
                                {
                                    // Uses the suffix of the latest Variable pair. A SourceStep
                                    // that appears before any Variable gets the suffix 0.
                                    writer.WriteAttributeString($"sourceStep{variableNumber.ToString()}", (string)property.Item2);
                                }
                                else if (property.Item1.CompareTo("DataSourceWavelength") == 0)
                                {
                                    writer.WriteAttributeString($"wavelength{variableNumber.ToString()}", property.Item2.ToString());
                                }
                                else if (property.Item1.CompareTo("Type") == 0)
                                {
                                    // The type remembered here decides whether the next Sample or
                                    // Replicate pair is written. The default AllSamples lets
                                    // neither of them through.
                                    varType = (ExportHelper.CustomFormulaVariableType)property.Item2;
                                    writer.WriteAttributeString($"type{variableNumber.ToString()}", property.Item2.ToString());
                                }
                                else if (property.Item1.CompareTo("Sample") == 0 &&
                                         varType == ExportHelper.CustomFormulaVariableType.SampleAverage)
                                {
                                    // Reached only when the latest Type pair was SampleAverage.
                                    // The value must be a Sample, and its Name is written.
                                    writer.WriteAttributeString($"sample{variableNumber.ToString()}", ((Sample)property.Item2).Name);
                                }
                                else if (property.Item1.CompareTo("Replicate") == 0 &&
                                         varType == ExportHelper.CustomFormulaVariableType.SampleReplicate)
                                {
                                    // Reached only when the latest Type pair was SampleReplicate.
                                    // The value is written as a string.
                                    writer.WriteAttributeString($"replicate{variableNumber.ToString()}", (string)property.Item2);
                                }
                            }
                            writer.WriteEndElement();
                            break;
                        }
                        case StepType.SingleStatisticsCalculationStep:
                        case StepType.FluorometricMultiWavelengthSelectionStep:
                        {
                            // The wavelength attribute is built from the result row, not from the
                            // pairs. Example: excitation 0 and emission 520 give "520"; 485 and
                            // 520 give "ex: 485, em: 520"; both 0 leave the attribute empty.
                            var excitationWavelength = processedRow.ExcitationWavelength;
                            var emissionWavelength = processedRow.EmissionWavelength;
                            var fitType = CurveFitTypes.CustomLogisticEquation;
                            var fixedUpper = false;
                            var fixedLower = false;
                            var isFixedUpperLimitAuto = false;
                            var isFixedLowerLimitAuto = false;

                            var wavelengthCaption = string.Empty;
                            if (excitationWavelength == 0 && emissionWavelength != 0)
                            {
                                wavelengthCaption = emissionWavelength.ToString();
                            }
                            else if (emissionWavelength == 0 && excitationWavelength != 0)
                            {
                                wavelengthCaption = excitationWavelength.ToString();
                            }
                            else if (emissionWavelength != 0 && excitationWavelength != 0)
                            {
                                wavelengthCaption = "ex: " + excitationWavelength + ", em: " + emissionWavelength;
                            }

                            writer.WriteStartElement("CalculationStep");
                            writer.WriteAttributeString("name", processedRow.StepType.ToString());
                            writer.WriteAttributeString("wavelength", wavelengthCaption);

                            // fitType starts as CustomLogisticEquation, so the fixed-limit pairs
                            // are accepted even if no FitType pair has come before them. The
                            // Linear-only options need a FitType pair of Linear earlier in the
                            // list.
                            foreach (var property in processedRow.CustomCalculationData)
                            {
                                if (property.Item1.CompareTo("FitType") == 0)
                                {
                                    fitType = (CurveFitTypes)property.Item2;
                                    writer.WriteAttributeString("fitType", property.Item2.ToString());
                                }
                                else if (property.Item1.CompareTo("ConcentrationTransformation") == 0)
                                {
                                    writer.WriteAttributeString("concentrationTransformation",
                                        property.Item2.ToString());
                                }
                                else if (property.Item1.CompareTo("SignalTransformation") == 0)
                                {
                                    writer.WriteAttributeString("SignalTransformation", property.Item2.ToString());
                                }
                                else if (property.Item1.CompareTo("UseExtrapolation") == 0 && fitType == CurveFitTypes.Linear)
                                {
                                    // The boolean's ToString gives "True" or "False"; lowering it
                                    // gives the XML-style "true" or "false".
                                    writer.WriteAttributeString("UseExtrapolation", property.Item2.ToString().ToLower());
                                }
                                else if (property.Item1.CompareTo("ForceLineThroughOrigin") == 0 && fitType == CurveFitTypes.Linear)
                                {
                                    writer.WriteAttributeString("ForceLineThroughOrigin", property.Item2.ToString().ToLower());
                                }
                                else if (property.Item1.CompareTo("FixedUpper") == 0 && fitType == CurveFitTypes.CustomLogisticEquation)
                                {
                                    // Remembered so that the auto flag and limit value for the
                                    // upper bound are written only when the upper bound is fixed.
                                    fixedUpper = (bool)property.Item2;
                                    writer.WriteAttributeString("FixedUpper", property.Item2.ToString().ToLower());
                                }
                                else if (property.Item1.CompareTo("FixedLower") == 0 && fitType == CurveFitTypes.CustomLogisticEquation)
                                {
                                    fixedLower = (bool)property.Item2;
                                    writer.WriteAttributeString("FixedLower", property.Item2.ToString().ToLower());
                                }
                                else if (property.Item1.CompareTo("IsFixedUpperLimitAuto") == 0 && fitType == CurveFitTypes.CustomLogisticEquation && fixedUpper)
                                {
                                    // Once the limit is marked automatic, the FixedUpperLimitValue
                                    // pair that follows is skipped. The lower bound below works
                                    // the same way.
                                    isFixedUpperLimitAuto = (bool)property.Item2;
                                    writer.WriteAttributeString("IsFixedUpperLimitAuto", property.Item2.ToString().ToLower());
                                }
                                else if (property.Item1.CompareTo("IsFixedLowerLimitAuto") == 0 && fitType == CurveFitTypes.CustomLogisticEquation && fixedLower)
                                {
                                    isFixedLowerLimitAuto = (bool)property.Item2;
                                    writer.WriteAttributeString("IsFixedLowerLimitAuto", property.Item2.ToString().ToLower());
                                }
                                else if (property.Item1.CompareTo("FixedUpperLimitValue") == 0 && fitType == CurveFitTypes.CustomLogisticEquation && fixedUpper && !isFixedUpperLimitAuto)
                                {
                                    // Written only for a fixed, non-automatic upper limit of a
                                    // custom logistic fit. The row-based header instead prints
                                    // "Auto" in this case.
                                    writer.WriteAttributeString("FixedUpperLimitValue", property.Item2.ToString());
                                }
                                else if (property.Item1.CompareTo("FixedLowerLimitValue") == 0 && fitType == CurveFitTypes.CustomLogisticEquation && fixedLower && !isFixedLowerLimitAuto)
                                {
                                    writer.WriteAttributeString("FixedLowerLimitValue", property.Item2.ToString());
                                }
                            }
                            writer.WriteEndElement();

                            break;
                        }
                        case StepType.DoseResponseCalculationStep:
                        {
                            // FirstMax is the starting type, so a Threshold pair that comes before
                            // any CalculationType pair is still written.
                            var calculationType = CalculationType.FirstMax;
                            writer.WriteStartElement("CalculationStep");
                            writer.WriteAttributeString("name", processedRow.StepType.ToString());
                            foreach (var property in processedRow.CustomCalculationData)
                            {
                                if (property.Item1.CompareTo("CalculationType") == 0)
                                {
                                    writer.WriteAttributeString("calculationType", property.Item2.ToString());
                                    calculationType = (CalculationType)property.Item2;
                                }
                                else if (property.Item1.CompareTo("EndWavelength") == 0)
                                {
                                    // For gain calculations the end and start wavelengths are
                                    // exported as wavelength2 and wavelength1. For
                                    // value-at-wavelength the end wavelength is left out, and
                                    // every other type writes endWavelength.
                                    if (calculationType == CalculationType.GainCalculation)
                                    {
                                        writer.WriteAttributeString("wavelength2", property.Item2.ToString());
                                    }
                                    else if (calculationType != CalculationType.ValueAtWavelength)
                                    {
                                        writer.WriteAttributeString("endWavelength", property.Item2.ToString());
                                    }
                                }
                                else if (property.Item1.CompareTo("StartWavelength") == 0)
                                {
                                    if (calculationType == CalculationType.GainCalculation)
                                    {
                                        writer.WriteAttributeString("wavelength1", property.Item2.ToString());
                                    }
                                    else
                                    {
                                        writer.WriteAttributeString("startWavelength", property.Item2.ToString());
                                    }
                                }
                                else if (property.Item1.CompareTo("Threshold") == 0)
                                {
                                    // A threshold applies only to Threshold and FirstMax. A window
                                    // and a reference value each belong to a single type.
                                    if (calculationType == CalculationType.Threshold || calculationType == CalculationType.FirstMax)
                                    {
                                        writer.WriteAttributeString("threshold", property.Item2.ToString());
                                    }
                                }
                                else if (property.Item1.CompareTo("Window") == 0)
                                {
                                    if (calculationType == CalculationType.Threshold)
                                    {
                                        writer.WriteAttributeString("window", property.Item2.ToString());
                                    }
                                }
                                else if (property.Item1.CompareTo("Reference") == 0)
                                {
                                    if (calculationType == CalculationType.VisualThreshold)
                                    {
                                        writer.WriteAttributeString("reference", property.Item2.ToString());
                                    }
                                }
                                else if (property.Item1.CompareTo("SampleGroups") == 0)
                                {
                                    ExtractSampleGroupsXml(writer, property);
                                }
                            }
                            writer.WriteEndElement();
                            break;
                        }
                        case StepType.TemperatureStabilityCalculationStep:
                        {
                            // Average is the starting type and useZeroBase starts false. Both are
                            // updated from earlier pairs in the list and gate the pairs that
                            // follow them.
                            var calculationType = CalculationType.Average;
                            var useZeroBase = false;
                            writer.WriteStartElement("CalculationStep");
                            writer.WriteAttributeString("name", processedRow.StepType.ToString());
                            foreach (var property in processedRow.CustomCalculationData)
                            {
                                if (property.Item1.CompareTo("CalculationType") == 0)
                                {
                                    writer.WriteAttributeString("calculationType", property.Item2.ToString());
                                    calculationType = (CalculationType)property.Item2;
                                }
                                else if (property.Item1.CompareTo("UseZeroBase") == 0)
                                {
                                    // The baseline choice is written only for Fluctuation. It also
                                    // decides whether FromBeginning and NumberOfReadings appear:
                                    // they are kept for Fluctuation only when baseline points are
                                    // used.
                                    if (calculationType == CalculationType.Fluctuation)
                                    {
                                        useZeroBase = (bool)property.Item2;
                                        writer.WriteAttributeString("baseline",useZeroBase ? "useZeroValue" : "useBaselinePoints");
                                    }
                                }
                                else if (property.Item1.CompareTo("FromBeginning") == 0)
                                {
                                    // Example: with type Avg, FromBeginning true is written as
                                    // "from beginning". With Fluctuation and a zero base it is
                                    // skipped entirely.
                                    if (calculationType == CalculationType.Avg ||
                                        (calculationType == CalculationType.Fluctuation && !useZeroBase))
                                    {
                                        writer.WriteAttributeString("calculationStarts", (bool)property.Item2 ? "from beginning" : "from end");
                                    }
                                }
                                else if (property.Item1.CompareTo("Reading") == 0)
                                {
                                    if (calculationType == CalculationType.Iudr)
                                    {
                                        writer.WriteAttributeString("reading", ((int)property.Item2).ToString());
                                    }
                                }
                                else if (property.Item1.CompareTo("NumberOfReadings") == 0)
                                {
                                    if (calculationType == CalculationType.Avg ||
                                        (calculationType == CalculationType.Fluctuation && !useZeroBase))
                                    {
                                        writer.WriteAttributeString("numberOfReadings", ((int)property.Item2).ToString());
                                    }
                                }
                                else if (property.Item1.CompareTo("ReadingsBegin") == 0)
                                {
                                    // The reading range applies to eight types, and the same set
                                    // is checked for ReadingsEnd. Types outside the set, such as
                                    // Iudr, export only their single Reading. The value must be a
                                    // boxed int for the cast.
                                    switch (calculationType)
                                    {
                                        case CalculationType.Average:
                                        case CalculationType.FlatSlope:
                                        case CalculationType.StdDev:
                                        case CalculationType.Avg:
                                        case CalculationType.Fluctuation:
                                        case CalculationType.SlopeIntercept:
                                        case CalculationType.Median:
                                        case CalculationType.MaxMinDiff:
                                            writer.WriteAttributeString("readingsBegin", ((int)property.Item2).ToString());
                                            break;
                                    }
                                }
                                else if (property.Item1.CompareTo("ReadingsEnd") == 0)
                                {
                                    switch (calculationType)
                                    {
                                        case CalculationType.Average:
                                        case CalculationType.FlatSlope:
                                        case CalculationType.StdDev:
                                        case CalculationType.Avg:
                                        case CalculationType.Fluctuation:
                                        case CalculationType.SlopeIntercept:
                                        case CalculationType.Median:
                                        case CalculationType.MaxMinDiff:
                                            writer.WriteAttributeString("readingsEnd", ((int)property.Item2).ToString());
                                            break;
                                    }
                                }
                                else if (property.Item1.CompareTo("RateUnit") == 0)
                                {
                                    // A rate unit is written only for the two slope types.
                                    if (calculationType == CalculationType.FlatSlope ||
                                        calculationType == CalculationType.SlopeIntercept)
                                    {
                                        writer.WriteAttributeString("rateUnit", property.Item2.ToString());
                                    }
                                }
                                else if (property.Item1.CompareTo("Window") == 0)
                                {
                                    if (calculationType == CalculationType.SlopeIntercept ||
                                        calculationType == CalculationType.Fluctuation)
                                    {
                                        writer.WriteAttributeString("window", ((int)property.Item2).ToString());
                                    }
                                }
                                else if (property.Item1.CompareTo("ChangeType") == 0)
                                {
                                    if (calculationType == CalculationType.Fluctuation)
                                    {
                                        writer.WriteAttributeString("changeType", property.Item2.ToString());
                                    }
                                }
                                else if (property.Item1.CompareTo("ChangeValue") == 0)
                                {
                                    if (calculationType == CalculationType.Fluctuation)
                                    {
                                        writer.WriteAttributeString("changeValue", ((double)property.Item2).ToString());
                                    }
                                }
                            }
                            writer.WriteEndElement();
                            break;
                        }
                        // For this step type only the calculation type is exported.
                        case StepType.SingleStatiticsCalculationStep:
                        {
                            writer.WriteStartElement("CalculationStep");
                            writer.WriteAttributeString("name", processedRow.StepType.ToString());
                            foreach (var property in processedRow.CustomCalculationData)
                            {
                                if (property.Item1.CompareTo("CalculationType") == 0)
                                {
                                    writer.WriteAttributeString("calculationType", property.Item2.ToString());
                                }
                            }
                            writer.WriteEndElement();
                            break;
                        }
                        // No element is started in this case, so every attribute lands on the
                        // element the caller has open in the writer.
                        case StepType.PathlengthCorrectionStep:
                        {
                            var calculateConcentrations = false;
                            var calculateConcentrationFactor = false;
                            foreach (var property in processedRow.CustomCalculationData)
                            {
                                if(property.Item1.CompareTo("kFactor") == 0)
                                {
                                    // The kFactor pair is written for plate templates other than
                                    // Probechip and Verification, and the pathlength pair only for
                                    // those two. Exactly one of the two can appear for a given
                                    // plate.
                                    if (processedRow.Plate.PlateTemplate.Type != PlateTemplateType.Probechip && processedRow.Plate.PlateTemplate.Type != PlateTemplateType.Verification)
                                    {
                                        writer.WriteAttributeString(property.Item1, property.Item2.ToString());
                                    }
                                }
                                else if (property.Item1.CompareTo("pathlength") == 0)
                                {
                                    if (processedRow.Plate.PlateTemplate.Type == PlateTemplateType.Probechip || processedRow.Plate.PlateTemplate.Type == PlateTemplateType.Verification)
                                    {
                                        writer.WriteAttributeString(property.Item1, property.Item2.ToString());
                                    }
                                }
                                else if (property.Item1.CompareTo("calculateConcentrations") == 0)
                                {
                                    // Every later concentration pair is gated on this flag, so it
                                    // must come earlier in the list. It is written as "true" or
                                    // "false".
                                    calculateConcentrations = (bool)property.Item2;
                                    writer.WriteAttributeString(property.Item1, (bool)property.Item2?"true":"false");
                                }
                                else if (property.Item1.CompareTo("calculateConcentrationFactor") == 0 && calculateConcentrations)
                                {
                                    calculateConcentrationFactor = (bool)property.Item2;
                                }
                                else if (property.Item1.CompareTo("formulaFactor") == 0 && calculateConcentrations)
                                {
                                    // A null factor is exported as 0. Example: factor 2.5 with
                                    // calculateConcentrationFactor true gives
                                    // formulaFactor_concentration="2.5".
                                    var value = property.Item2 == null ? 0:(double)property.Item2;
                                    if (calculateConcentrationFactor)
                                    {
                                        writer.WriteAttributeString(property.Item1 + "_concentration", value.ToString());
                                    }
                                    else
                                    {
                                        writer.WriteAttributeString(property.Item1 + "_exctinctionCoefficient", value.ToString());
                                    }
                                }
                                else if (property.Item1.CompareTo("unit") == 0 && calculateConcentrations)
                                {
                                    writer.WriteAttributeString(property.Item1, property.Item2.ToString());
                                }
                                else if (property.Item1.CompareTo("useAbsInChildCalc") == 0 && calculateConcentrations)
                                {
                                    // A true flag is exported as "Absorbance" and a false one as
                                    // "Concentration".
                                    writer.WriteAttributeString(property.Item1, (bool)property.Item2 ? "Absorbance":"Concentration");
                                }
                            }
                            break;
                        }
                    }
                }
        }

        /// <summary>
        /// Builds a well label from its row letter and its one-based, two-digit column. Example:
        /// row index 2, column index 0 gives "C01". Row index 27, column index 4 on a plate with 32
        /// rows gives "AB05", because rows past Z take an "A" prefix plus the letter for index
        /// minus 26.
        /// </summary>
        public static string GetWellName(int wellCountY, Well well)
        {
            const string wellTitleYCharSet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            var stringResult = string.Empty;
            var realWellYLocation = well.WellLocationY;
            // When the plate has fewer than 26 rows, the row index is used directly as a letter
            // index, as it also is in the next branch for any row below 26.
            if (wellCountY < wellTitleYCharSet.Length)
            {
                stringResult = string.Format("{0}{1}", wellTitleYCharSet[realWellYLocation],
                    (well.WellLocationX + 1).ToString("D2"));
            }
            else if (realWellYLocation < wellTitleYCharSet.Length)
            {
                stringResult = string.Format("{0}{1}", wellTitleYCharSet[realWellYLocation],
                    (well.WellLocationX + 1).ToString("D2"));
            }
            else
            {
                // Covers row indices 26 to 51: index 26 gives "AA" and index 51 gives "AZ".
                stringResult = string.Format("{0}{1}{2}", wellTitleYCharSet[0],
                    wellTitleYCharSet[realWellYLocation - wellTitleYCharSet.Length],
                    (well.WellLocationX + 1).ToString("D2"));
            }

            return stringResult;
        }


        /// <summary>
        /// Gives the row-letter part of a well label for a row index, using the same rules as
        /// GetWellName. Example: index 30 on a plate with 32 rows gives "AE".
        /// </summary>
        public static string GetWellNameChars(int wellCountY, int charIndex)
        {
            const string wellTitleYCharSet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            var stringResult = string.Empty;
            if (wellCountY < wellTitleYCharSet.Length)
            {
                stringResult = wellTitleYCharSet[charIndex].ToString();
            }
            else if (charIndex < wellTitleYCharSet.Length)
            {
                stringResult = string.Format("{0}", wellTitleYCharSet[charIndex]);
            }
            else
            {
                stringResult = string.Format("{0}{1}", wellTitleYCharSet[0],
                    wellTitleYCharSet[charIndex - wellTitleYCharSet.Length]);
            }

            return stringResult;
        }

        /// <summary>
        /// Picks a cell background for a result and also returns the category name through value.
        /// Saturated or disabled results, and step types other than classification and
        /// normalization, get the default colour and an empty value.
        /// </summary>
        public static Color GetBackColor(Results currentResultView, out string value)
        {
            // The default Color has every channel at zero, meaning fully transparent black. It is
            // returned whenever no colour pair matches.
            var color = new Color();
			value = string.Empty;
            if (currentResultView.Saturated == false && currentResultView.Disabled == false)
            {
                switch (currentResultView.StepType)
                {
                    case StepType.ClassificationCalculationStep:
                        var isChosen = false;
                        for (var i = 0; i < currentResultView.CustomCalculationData.Count; i++)
                        {
                            // A category is chosen when its OrderNum equals the result's first
                            // data value converted to int. Convert.ToInt32 rounds to the nearest
                            // integer, with halves going to the even neighbour. A NaN data value
                            // selects no category. The data value must be a boxed double for the
                            // NaN check.
                            if (isChosen == false && currentResultView.CustomCalculationData[i].Item1.CompareTo("OrderNum") == 0 &&
                                !double.IsNaN((double)currentResultView.Data.First().Item2) &&
                                Convert.ToInt32(currentResultView.Data.First().Item2) == Convert.ToInt32(currentResultView.CustomCalculationData[i].Item2))
                            {
                                isChosen = true;
                            }

                            // The CategoryName and Color pairs are read only after the matching
                            // OrderNum pair, so each category's pairs must follow its OrderNum.
                            // Example: data 2.0 with pairs OrderNum 1, Low, Color, OrderNum 2,
                            // High, Color X returns X and "High".
                            if (isChosen && currentResultView.CustomCalculationData[i].Item1.CompareTo("CategoryName") == 0)
                            {
                                value = (string)currentResultView.CustomCalculationData[i].Item2;
                            }

                            if (isChosen && currentResultView.CustomCalculationData[i].Item1.CompareTo("Color") == 0)
                            {
                                // Returns at the first Color pair after the match, so the category
                                // name must come before its colour for value to be filled in.
                                return ConvertColor(Convert.ToInt32(currentResultView.CustomCalculationData[i].Item2));
                            }
                        }
                        break;
                    case StepType.NormalizationStep:
                        // For normalization results the first Color pair is used without any
                        // category match.
                        for (var i = 0; i < currentResultView.CustomCalculationData.Count; i++)
                        {
                            if (currentResultView.CustomCalculationData[i].Item1.CompareTo("Color") == 0)
                            {
                                return ConvertColor(Convert.ToInt32(currentResultView.CustomCalculationData[i].Item2));
                            }
                        }
                        break;
                }
            }

            return color;
        }
		

        /// <summary>
        /// Unpacks a 32-bit ARGB integer into a WPF colour. Example: 0xFF00FF00 gives A 255, R 0, G
        /// 255, B 0.
        /// </summary>
        public static Color ConvertColor(int origColor)
        {
            var newColor = System.Drawing.Color.FromArgb(origColor);
            return Color.FromArgb(newColor.A, newColor.R, newColor.G, newColor.B);
        }

        #endregion





        /// <summary>
        /// Gives the value-unit label for a measurement step. It is localised when translation is
        /// true and a fixed lower-case key otherwise. Any step type not listed, calculations
        /// included, falls back to absorbance.
        /// </summary>
        public static string MeasurementStepTypeCalculation(StepType stepType, bool translation = true)
        {
            var calcType = string.Empty;
            switch (stepType)
            {
                case StepType.FluorescenceMeasurement:
                case StepType.FluorescenceEndpointMeasurement:
                    calcType = translation ? Reporting.ResultRLU : "rlu";
                    break;
                case StepType.AlphaScreenAlphaFullEnergyMeasurementStep:
                    calcType = translation ? Reporting.ResultAlphaSignal : "alphaSignal";
                    break;
                case StepType.TrfMeasurement:
                case StepType.TrfEnduranceMeasurement:
                case StepType.TrfEndpointMeasurement:
                case StepType.TrfScanWavelengthMeasurement:
                case StepType.TrfScanGainMeasurement:
                case StepType.TrfUpperCrossTalkTestStep:
                    calcType = translation ? Reporting.ResultRFU : "rfu";
                    break;
                default:
                    calcType = translation ? Reporting.ResultAbs : "abs";
                    break;
            }

            return calcType;
        }



        /// <summary>
        /// Works out how many wavelength columns the results need. Single-channel data fills
        /// wavelengths, paired excitation/emission data is added to wavelengthsPairs, and
        /// wavelengthCount is always set. The wavelengths list is replaced when filled, while pairs
        /// are appended to the list the caller passes in.
        /// </summary>
        public static void WavelengthsFromCalculation(List<Results> wellsTotal, ref List<int> wavelengths, ref List<WavelengthPair> wavelengthsPairs, ref int wavelengthCount)
        {
            // Groups rows by their excitation/emission pair, sorted by excitation and then
            // emission. The distinct value lists below come from this ordered sequence, so First
            // means the lowest excitation and the emission of that lowest-excitation group.
            var groupedExresults = wellsTotal.GroupBy(x => new { x.ExcitationWavelength, x.EmissionWavelength }).Distinct()
                .OrderBy(x => x.Key.ExcitationWavelength).ThenBy(x => x.Key.EmissionWavelength).ToList();

            var emValues = groupedExresults.Select(x => x.Key.EmissionWavelength).Distinct().ToList();
            var exValues = groupedExresults.Select(x => x.Key.ExcitationWavelength).Distinct().ToList();

            // Emission-only-zero data with any non-zero excitation lists the distinct excitation
            // values. Example: excitation {450, 600} with emission 0 gives [450, 600] and a count
            // of 2.
            if ((emValues.Count == 1 && emValues.First() == 0)
                && (exValues.Count > 1 || exValues.First() != 0))
            {
                // Taken straight from the input, so a 0 excitation present alongside non-zero ones
                // is kept in the list.
                wavelengths = wellsTotal.Select(x => x.ExcitationWavelength).Distinct().ToList();
                wavelengths.Sort();
                wavelengthCount = wavelengths.Count;
            }
            else if ((exValues.Count == 1 && exValues.First() == 0)
                     && (emValues.Count > 1 || emValues.First() != 0))
            {
                wavelengths = wellsTotal.Select(x => x.EmissionWavelength).Distinct().ToList();
                wavelengths.Sort();
                wavelengthCount = wavelengths.Count;
            }
            else if (exValues.First() != 0 && emValues.First() != 0)
            {
                // Reached when the lowest excitation and the first emission are both non-zero.
                // Example: (485, 520) and (530, 590) add two pairs and set the count to 2.
                foreach (var indItem in groupedExresults)
                {
                    wavelengthsPairs.Add(new WavelengthPair(indItem.Key.ExcitationWavelength, indItem.Key.EmissionWavelength));
                }
                wavelengthCount = wavelengthsPairs.Count;
            }
            else
            {
                // All-zero wavelengths, or mixes the tests above do not match, count as a single
                // column with both lists left as passed in. An empty input instead throws at
                // exValues.First() in the previous test.
                wavelengthCount = 1;
            }
        }

        /// <summary>
        /// Formats one value using the digit setting and format type of its technology, or the
        /// calculated-data settings when calculation is true.
        /// </summary>
        public static object GetFormattedValue(object result, ResultItem resultItem, bool calculation = false)
        {
            double value;

            var type = GetResultDataType(resultItem, calculation);
            var numberFormat = GetNumberFormat(type);

            try
            {
                // A null result converts to 0 and is formatted as a number.
                value = Convert.ToDouble(result);
            }
            catch (Exception)
            {
                // A value that does not convert to a number, such as non-numeric text, is returned
                // as its own text without formatting.
                return result.ToString();
            }

            return ResultFormatter.Format(value, numberFormat, GetNumberFormatType(type));
        }

        /// <summary>
        /// Public entry to the digit setting used by GetFormattedValue, so other exporters can use
        /// the same setting for a result item.
        /// </summary>
        public static int GetNumberFormat(ResultItem resultItem, bool calculation = false)
        {
            var resultDataType = GetResultDataType(resultItem, calculation);
            return GetNumberFormat(resultDataType);
        }

        /// <summary>
        /// Maps a result item to the data type that keys the formatting lookups.
        /// </summary>
        private static MeasurementResultDataType GetResultDataType(ResultItem item, bool calculation)
        {
            // This check comes before the calculation flag, so a missing item is Unknown even for
            // a calculated value. Unknown and Calculated end up with the same settings anyway.
            if (item == null)
            {
                return MeasurementResultDataType.Unknown;
            }

            if (calculation)
            {
                return MeasurementResultDataType.Calculated;
            }

            // The FluorescenceIntensity technology maps to TRF and plain Fluorescence to
            // Fluorescence. Any technology not listed is Unknown.
            switch (item.TechnologyType)
            {
                case MeasurementSuperTechnologyType.FluorescenceIntensity:
                    return MeasurementResultDataType.TRF;
                case MeasurementSuperTechnologyType.Fluorescence:
                    return MeasurementResultDataType.Fluorescence;
                case MeasurementSuperTechnologyType.Absorbance:
                    return MeasurementResultDataType.Absorbance;
                case MeasurementSuperTechnologyType.Luminescence:
                    return MeasurementResultDataType.Luminescence;
                case MeasurementSuperTechnologyType.AlphaScreen:
                    return MeasurementResultDataType.AlphaScreen;
                default:
                    return MeasurementResultDataType.Unknown;
            }
        }

        /// <summary>
        /// Unknown and Calculated both fall to the default branch and use the calculated-data
        /// setting.
        /// </summary>
        private static int GetNumberFormat(MeasurementResultDataType dataType)
        {
            switch (dataType)
            {
                case MeasurementResultDataType.Absorbance:
                    return ExportHelper.PhotometricDataNumberFormat;
                case MeasurementResultDataType.AlphaScreen:
                    return ExportHelper.AlphaScreenDataNumberFormat;
                case MeasurementResultDataType.Fluorescence:
                    return ExportHelper.FluorometricDataNumberFormat;
                case MeasurementResultDataType.Luminescence:
                    return ExportHelper.LuminescenceDataNumberFormat;
                case MeasurementResultDataType.TRF:
                    return ExportHelper.TrfDataNumberFormat;
                default:
                    return ExportHelper.CalculatedDataNumberFormat;
            }
        }

        /// <summary>
        /// Absorbance uses the Significant format type and the other measured technologies use
        /// Rounded.
        /// </summary>
        private static CalculatedDataNumberFormatType GetNumberFormatType(MeasurementResultDataType dataType)
        {
            switch (dataType)
            {
                case MeasurementResultDataType.Absorbance:
                    return CalculatedDataNumberFormatType.Significant;
                case MeasurementResultDataType.AlphaScreen:
                    return CalculatedDataNumberFormatType.Rounded;
                case MeasurementResultDataType.Fluorescence:
                    return CalculatedDataNumberFormatType.Rounded;
                case MeasurementResultDataType.Luminescence:
                    return CalculatedDataNumberFormatType.Rounded;
                case MeasurementResultDataType.TRF:
                    return CalculatedDataNumberFormatType.Rounded;
                default:
                    // The calculated format type is read from a string setting by enum member
                    // name. A setting that names no member makes Enum.Parse throw
                    // ArgumentException.
                    return (CalculatedDataNumberFormatType)Enum.Parse(typeof(CalculatedDataNumberFormatType),
                        ExportHelper.CalculatedDataNumberFormatType);
            }
        }

        /// <summary>
        /// Keys the number-format and format-type lookups above. Calculated is chosen only by the
        /// calculation flag, never by technology.
        /// </summary>
        public enum MeasurementResultDataType
        {
            Unknown,
            Absorbance,
            Fluorescence,
            TRF,
            Luminescence,
            AlphaScreen,
            Calculated
        }




        #region Common Header

        /// <summary>
        /// Walks up the result tree to find the nearest ancestor reduction step for a node. It
        /// returns null at the root, or as soon as a measurement step is reached, so the search
        /// never crosses into a measurement.
        /// </summary>
        public static Step FindParentReductionCalculation(ResultTreeNode node)
        {
            Step step = null;
            if (node.Parent != null)
            {
                if (node.Parent.Step.Type.IsMeasurementStepType())
                {
                    return null;
                }

                // Example: for a chain measurement, reduction, calculation, node, the parent
                // calculation is neither kind, so the search moves up once and returns the
                // reduction step.
                if (node.Parent.Step.Type.IsReductionStep())
                {
                    step = node.Parent.Step;
                }
                else
                {
                    step = FindParentReductionCalculation(node.Parent);
                }
            }

            return step;
        }

        #endregion





        /// <summary>
        /// Writes the title block for one result node and returns the row after it. Example:
        /// starting at row 0 with no Table, a session start time and the main header requested, the
        /// title goes at 0, the session name at 1, the date at 2, a spacer at 3 and the step name
        /// at 4, and 5 is returned.
        /// </summary>
        public int CreateReportHeader(Session session, int row, ResultTreeNode resultNode, string measurementStep, ReportExportType reportType, ResultBase.StyleData styleData = null, int tab = 0, bool createCalculationMainHeader = true, bool calculationResult = false)
        {
            // Calculation results get the calculations title and everything else gets the
            // measurement-results title. Both are written at the starting row.
            if (calculationResult)
            {
                WriteExport(row, tab, Reporting.MeasurementCalculations, styleData, false, false, HEADERCOLUMNCOUNT, true, StepType.FlatFieldCorrection);

            }
            else
            {
                WriteExport(row, tab, Reporting.MeasurementResults, styleData, false, false, HEADERCOLUMNCOUNT, true, StepType.FlatFieldCorrection);
            }

            // The font size is set only when a Table is present, since only then is there a cell
            // to style.
            if (Table != null)
            {
                Table.Cells[row, tab].Style.FontSize = ExportHelper.MAINTITLEFONTSIZE;
            }

            row++;

            if (createCalculationMainHeader)
            {
                // The session name line is written only without a Table, so with a Table every
                // later line moves one row up.
                if (Table == null)
                {
                    WriteExport(row, tab, session.Name, styleData, true, false, HEADERCOLUMNCOUNT, true, StepType.FlatFieldCorrection);
                    row++;
                }

                if (session.ExecutionStart != null)
                {
                    // The start time is shown in local time using the culture's general date and
                    // long time pattern. A single-space cell on the following row keeps a blank
                    // spacer line, and row moves past both.
                    WriteExport(row, tab, session.ExecutionStart.Value.ToLocalTime().ToString("G"), styleData, true, false, HEADERCOLUMNCOUNT, true, StepType.FlatFieldCorrection);
                    WriteExport(row + 1, tab, " ", styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                    row += 2;
                }
            }



            // The step name line is the only one styled with the node's own step type instead of
            // the fixed FlatFieldCorrection type.
            WriteExport(row, tab, resultNode.Step.Name, styleData, true, false, HEADERCOLUMNCOUNT, true, resultNode.Step.Type);
            row++;

            return row;
        }

        /// <summary>
        /// Writes the calculation settings of the first result as labelled rows starting one row
        /// below row and returns the next free row. It also adds a data-source list for series
        /// calculations. graphColorItemStartRow is set only for kinetic graph steps that have
        /// series names.
        /// </summary>
        public int CreateReportCalculationHeader(int row, List<Results> measurementResults, ref int graphColorItemStartRow, ResultBase.StyleData styleData = null, int tab = 0)
        {
            // First is taken before any empty-list check, so the list must hold at least one
            // result.
            var processedRow = measurementResults.First();
                if (processedRow.Calculation)
                {
                    // Leaves one blank row between the caller's last line and the first settings
                    // line.
                    row++;
                    switch (processedRow.StepType)
                    {
                        case StepType.ClassificationCalculationStep:
                            // Holds the latest CalcResult so that the Formula pair, which must
                            // come after it, can print the limit. With no CalcResult before it,
                            // the limit is shown as 0.
                            var resultValue = 0.0;
                            foreach (var property in processedRow.CustomCalculationData)
                            {
                                if (property.Item1.CompareTo("CategoryName") == 0)
                                {
                                    WriteExport(row, tab, Reporting.CalculationLimitCategory, styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                    WriteExport(row, tab + 1, property.Item2.ToString(), styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                    row++;
                                }
                                else if (property.Item1.CompareTo("CalcResult") == 0)
                                {
                                    // The value must be a boxed double for this cast.
                                    resultValue = (double)property.Item2;
                                }
                                else if (property.Item1.CompareTo("Formula") == 0)
                                {
                                    // For a finite limit this writes the formula row, the limit
                                    // row and a spacer row and advances two rows past the formula.
                                    // NaN is not infinite, so it is printed. An infinite limit
                                    // skips both lines and advances one row.
                                    if (double.IsInfinity(resultValue) == false) { 
                                    WriteExport(row, tab, Reporting.CalculationLimitFormula, styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                    var replacedString = property.Item2.ToString().Replace(CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator,
                                    CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                                    WriteExport(row, tab + 1, replacedString, styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                    row++;
                                    WriteExport(row, tab, Reporting.CalculationLimit, styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                    WriteExport(row, tab + 1, resultValue.ToString(), styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                    WriteExport(row + 1, tab, " ", styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                    row += 2;

                                   }
                                    else {
                                          row++;
                                    } 
                                }
                                else if (property.Item1.CompareTo("Color") == 0)
                                {
                                    // The colour is shown as a blank cell whose background is the
                                    // category colour, in the column next to the label.
                                    WriteExport(row, tab, string.Format(Reporting.CalculationLimitColor), styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                    var color = System.Drawing.Color.FromArgb(Convert.ToInt32(property.Item2));
                                    var style = new ResultBase.StyleData
                                    {
                                        IsBackColor = true,
                                        BackColor = System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B)
                                    };
                                    WriteExport(row, tab + 1, " ", style, true, false, 0, true, StepType.FlatFieldCorrection);
                                    row++;
                                }
                                else if (property.Item1.CompareTo("SampleGroups") == 0)
                                {
                                    // ExportSampleGroups leaves row on its last group-name line,
                                    // so the next property label shares that row in the label
                                    // column.
                                    ExportSampleGroups(ref row, ref tab, property);
                                }
                            }

                            // Takes back the advance after the last line so the shared two-row gap
                            // at the end is not widened.
                            row--;
                            break;
                        case StepType.BasicCalculationStep:
                            // calcType stays empty for calculation types outside the four mapped
                            // ones, and the label is then written with an empty type.
                            var calcType = string.Empty;
                            var calculationType = CalculationType.Average;
                            foreach (var property in processedRow.CustomCalculationData)
                            {
                                if (property.Item1.CompareTo("CalculationType") == 0)
                                {
                                    calculationType = (CalculationType)property.Item2;

                                    switch (calculationType)
                                    {
                                        case CalculationType.Substraction:
                                            calcType = Reporting.CalculationBasicCalcTypeDifference;
                                            break;
                                        case CalculationType.Ratio:
                                            calcType = Reporting.CalculationCalcTypeRatio;
                                            break;
                                        case CalculationType.Multiplication:
                                            calcType = Reporting.CalculationBasicCalcTypeScale;
                                            break;
                                        case CalculationType.Division:
                                            calcType = Reporting.CalculationBasicCalcTypeDivide;
                                            break;
                                    }

                                    WriteExport(row, tab, string.Format(Reporting.CalculationCalcType, calcType), styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                    row++;
                                }
                                else if (property.Item1.CompareTo("DataSourceA") == 0)
                                {
                                    WriteExport(row, tab, string.Format(Reporting.CalculationDataSourceA, property.Item2.ToString()), styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                    row++;
                                }
                                else if (property.Item1.CompareTo("DataSourceB") == 0)
                                {
                                    WriteExport(row, tab, string.Format(Reporting.CalculationDataSourceB, property.Item2.ToString()), styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                    row++;
                                }
                                else if (property.Item1.CompareTo("DataSourceWavelengthA") == 0 ||
                                         property.Item1.CompareTo("DataSourceWavelengthB") == 0)
                                {
                                    // Moves back to the row just written and one column right, so
                                    // the wavelength sits beside its data source line. Example:
                                    // DataSourceA written at row 5 moves row to 6, then the
                                    // wavelength goes to row 5, tab + 1, and row returns to 6.
                                    row = row - 1;
                                    tab++;
                                    WriteExport(row, tab, string.Format(Reporting.CalculationWavelengthFormat, property.Item2.ToString()), styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                    tab--;
                                    row++;
                                }
                                else if (property.Item1.CompareTo("Factor") == 0)
                                {
                                    // The factor line appears only when an earlier CalculationType
                                    // pair was Multiplication or Division.
                                    if (calculationType == CalculationType.Multiplication || calculationType == CalculationType.Division)
                                    {
                                        WriteExport(row, tab, string.Format(Reporting.CalculationFactor, ((double)property.Item2).ToString()), styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                        row++;
                                    }
                                }
                            }

                            break;
                        case StepType.NormalizationToReferenceSampleStep:
                            foreach (var property in processedRow.CustomCalculationData)
                            {
                                if (property.Item1.CompareTo("IsRation") == 0)
                                {
                                    WriteExport(row, tab, string.Format(Reporting.CalculationCalcType, (bool)property.Item2 ? Reporting.CalculationCalcTypeRatio : Reporting.CalculationNormalizationInhibition), styleData, true, false, 0,
                                        true, StepType.FlatFieldCorrection);
                                    row++;
                                }
                                else if (property.Item1.CompareTo("SampleGroups") == 0)
                                {
                                    ExportSampleGroups(ref row, ref tab, property);
                                }
                                else if (property.Item1.CompareTo("B0") == 0)
                                {
                                    // The row advances even when there is no usable reference
                                    // sample, so a blank line is left in its place.
                                    if (property.Item2 is Replicate replicate && replicate.Sample != null)
                                    {
                                        WriteExport(row, tab, string.Format(Reporting.SampleFormula, ((ReplicateContent)replicate.Sample).Name), styleData, true,
                                            false, 0,
                                            true, StepType.FlatFieldCorrection);
                                    }
                                    row++;
                                }
                            }
                            break;
                        case StepType.CustomCalculationStep:
                            // Starts as AllSamples, so Sample and Replicate pairs are ignored
                            // until a Type pair selects their variable type.
                            var customVariableType = ExportHelper.CustomFormulaVariableType.AllSamples;
                            foreach (var property in processedRow.CustomCalculationData)
                            {
                                if (property.Item1.CompareTo("Formula") == 0)
                                {
                                    // A single-space cell keeps a blank line above the formula.
                                    // The formula line passes 3 where the other detail lines pass
                                    // 0.
                                    WriteExport(row, tab, " ", styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                    row++;
                                    WriteExport(row, tab, string.Format(Reporting.CalculationCustomFormulaFormula, (string)property.Item2),
                                        styleData, true, false, 3, true, StepType.FlatFieldCorrection);
                                    row++;
                                }
                                else if (property.Item1.CompareTo("SampleGroups") == 0)
                                {
                                    ExportSampleGroups(ref row, ref tab, property);
                                }
                                else if (property.Item1.CompareTo("Variable") == 0)
                                {
                                    // Each variable block starts with a blank line, so consecutive
                                    // variables are visually separated.
                                    WriteExport(row, tab, " ", styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                    row++;
                                    WriteExport(row, tab, string.Format(Reporting.VariableFormula, (string)property.Item2),
                                        styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                    row++;
                                }
                                else if (property.Item1.CompareTo("SourceStep") == 0)
                                {
                                    WriteExport(row, tab, string.Format(Reporting.SourceStepFormula, (string)property.Item2),
                                        styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                    row++;
                                }
                                else if (property.Item1.CompareTo("DataSourceWavelength") == 0)
                                {
                                    // Puts the wavelength one column right of the line just
                                    // written, normally the SourceStep line, using the same
                                    // step-back trick as the basic calculation.
                                    row = row - 1;
                                    tab++;
                                    WriteExport(row, tab, string.Format(Reporting.CalculationWavelengthFormat, property.Item2.ToString()),
                                        styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                    tab--;
                                    row++;
                                }
                                else if (property.Item1.CompareTo("Type") == 0)
                                {
                                    // The row advances even for a variable type outside the three
                                    // cases, which leaves a blank line.
                                    customVariableType = (ExportHelper.CustomFormulaVariableType)property.Item2;
                                    switch (customVariableType)
                                    {
                                        case ExportHelper.CustomFormulaVariableType.AllSamples:
                                            WriteExport(row, tab, string.Format(Reporting.TypeFormula, Reporting.CalculationAllSamples),
                                                styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                            break;
                                        case ExportHelper.CustomFormulaVariableType.SampleAverage:
                                            WriteExport(row, tab, string.Format(Reporting.TypeFormula, Reporting.CalculationSampleAverage),
                                                styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                            break;
                                        case ExportHelper.CustomFormulaVariableType.SampleReplicate:
                                            WriteExport(row, tab, string.Format(Reporting.TypeFormula, Reporting.CalculationSampleReplicate),
                                                styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                            break;
                                    }
                                    row++;
                                }
                                else if (property.Item1.CompareTo("Sample") == 0 &&
                                         customVariableType == ExportHelper.CustomFormulaVariableType.SampleAverage)
                                {
                                    WriteExport(row, tab, string.Format(Reporting.SampleFormula, ((Sample)property.Item2).Name),
                                        styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                    row++;
                                }
                                else if (property.Item1.CompareTo("Replicate") == 0 &&
                                         customVariableType == ExportHelper.CustomFormulaVariableType.SampleReplicate)
                                {
                                    WriteExport(row, tab, string.Format(Reporting.ReplicateFormula,
                                        (string)property.Item2), styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                    row++;
                                }
                            }
                            break;
                        case StepType.FluorometricMultiWavelengthSelectionStep:
                        case StepType.SingleStatisticsCalculationStep:
                            // The fit type and fixed-limit flags gate later pairs, as in the XML
                            // export. Example: a FitType of Linear makes the four custom-logistic
                            // pairs below be skipped.
                            CurveFitTypes fitType = CurveFitTypes.CustomLogisticEquation;
                            var fixedUpper = false;
                            var fixedLower = false;
                            var isFixedUpperLimitAuto = false;
                            var isFixedLowerLimitAuto = false;
                            foreach (var property in processedRow.CustomCalculationData)
                            {
                                if (property.Item1.CompareTo("FitType") == 0)
                                {
                                    fitType = (CurveFitTypes)property.Item2;
                                    // Fit types and option names are shown through the resource
                                    // lookup keyed by the enum or pair name. A missing key returns
                                    // null, and string.Format renders that as empty text.
                                    WriteExport(row, tab, string.Format(Reporting.CalculationHeaderFormula, Reporting.CalculationDoseResponceFitType,
                                        Reporting.ResourceManager.GetString(property.Item2.ToString())), styleData, true, false, 0,
                                        true, StepType.FlatFieldCorrection);
                                    row++;
                                }
                                else if (property.Item1.CompareTo("ConcentrationTransformation") == 0)
                                {
                                    WriteExport(row, tab, string.Format(Reporting.CalculationHeaderFormula, Reporting.CalculationDoseResponceConcentrationTransformation,
                                        ExtractTransformationType(property.Item2)), styleData, true, false, 0, true, StepType.FlatFieldCorrection);

                                    row++;
                                }
                                else if (property.Item1.CompareTo("SignalTransformation") == 0)
                                {
                                    WriteExport(row, tab, string.Format(Reporting.CalculationHeaderFormula, Reporting.CalculationDoseResponceSignalTransformation,
                                        ExtractTransformationType(property.Item2)), styleData, true, false, 0, true, StepType.FlatFieldCorrection);

                                    row++;
                                }
                                else if (property.Item1.CompareTo("UseExtrapolation") == 0 && fitType == CurveFitTypes.Linear)
                                {
                                    var value = (bool)property.Item2;
                                    WriteExport(row, tab, string.Format(Reporting.CalculationHeaderFormula, Reporting.ResourceManager.GetString(property.Item1.ToString()),
                                        value ? Reporting.True : Reporting.False), styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                    row++;
                                }
                                else if (property.Item1.CompareTo("ForceLineThroughOrigin") == 0 && fitType == CurveFitTypes.Linear)
                                {
                                    var value = (bool)property.Item2;
                                    WriteExport(row, tab, string.Format(Reporting.CalculationHeaderFormula, Reporting.ResourceManager.GetString(property.Item1.ToString()),
                                        value ? Reporting.True : Reporting.False), styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                    row++;
                                }
                                else if (property.Item1.CompareTo("FixedUpper") == 0 && fitType == CurveFitTypes.CustomLogisticEquation)
                                {
                                    fixedUpper = (bool)property.Item2;
                                    WriteExport(row, tab, string.Format(Reporting.CalculationHeaderFormula, Reporting.ResourceManager.GetString(property.Item1.ToString()),
                                        fixedUpper ? Reporting.True : Reporting.False), styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                    row++;
                                }
                                else if (property.Item1.CompareTo("FixedLower") == 0 && fitType == CurveFitTypes.CustomLogisticEquation)
                                {
                                    fixedLower = (bool)property.Item2;
                                    WriteExport(row, tab, string.Format(Reporting.CalculationHeaderFormula, Reporting.ResourceManager.GetString(property.Item1.ToString()),
                                        fixedLower ? Reporting.True : Reporting.False), styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                    row++;
                                }
                                else if (property.Item1.CompareTo("IsFixedUpperLimitAuto") == 0 && fitType == CurveFitTypes.CustomLogisticEquation && fixedUpper)
                                {
                                    // The auto flags are only stored. They change how the limit
                                    // value lines below print rather than adding lines of their
                                    // own.
                                    isFixedUpperLimitAuto = (bool)property.Item2;
                                }
                                else if (property.Item1.CompareTo("IsFixedLowerLimitAuto") == 0 && fitType == CurveFitTypes.CustomLogisticEquation && fixedLower)
                                {
                                    isFixedLowerLimitAuto = (bool)property.Item2;
                                }
                                else if (property.Item1.CompareTo("FixedUpperLimitValue") == 0 && fitType == CurveFitTypes.CustomLogisticEquation && fixedUpper)
                                {
                                    // Unlike the XML export, a fixed limit is listed even when
                                    // automatic, showing the localised "Auto" text in place of the
                                    // number.
                                    WriteExport(row, tab, string.Format(Reporting.CalculationHeaderFormula, Reader_Domain.Value, isFixedUpperLimitAuto ? Reader_Domain.Auto : property.Item2.ToString()
                                        ), styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                    row++;
                                }
                                else if (property.Item1.CompareTo("FixedLowerLimitValue") == 0 && fitType == CurveFitTypes.CustomLogisticEquation && fixedLower)
                                {
                                    WriteExport(row, tab, string.Format(Reporting.CalculationHeaderFormula, Reader_Domain.Value, isFixedLowerLimitAuto ? Reader_Domain.Auto : property.Item2.ToString()
                                        ), styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                    row++;
                                }
                            }
                            // The wavelength comes from the result row. A single non-zero
                            // wavelength uses one format and a non-zero excitation/emission pair
                            // uses the pair format.
                            var excitationWavelength = processedRow.ExcitationWavelength;
                            var emissionWavelength = processedRow.EmissionWavelength;

                            var wavelengthCaption = string.Empty;
                            if (excitationWavelength == 0 && emissionWavelength != 0)
                            {
                                wavelengthCaption = emissionWavelength.ToString();
                            }
                            else if (emissionWavelength == 0 && excitationWavelength != 0)
                            {
                                wavelengthCaption = excitationWavelength.ToString();
                            }

                            // The wavelength line does not advance row, so it becomes the last
                            // line before the shared two-row gap.
                            if (!string.IsNullOrEmpty(wavelengthCaption))
                            {
                                WriteExport(row, tab, string.Format(Reporting.CalculationWavelengthFormat, wavelengthCaption),
                                    styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                            }
                            else if (emissionWavelength != 0 && excitationWavelength != 0)
                            {
                                WriteExport(row, tab,
                                    string.Format(Reporting.CalculationWavelengthPairFormat, excitationWavelength.ToString(),
                                        emissionWavelength.ToString()),
                                    styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                            }
                            else
                            {
                                // With no wavelength the row steps back one, so the gap after the
                                // last settings line is the same as when a wavelength line is
                                // present.
                                row = row - 1;
                            }

                            break;
                        case StepType.KineticGraphCalculationStep:
                            foreach (var property in processedRow.CustomCalculationData)
                            {
                                if (property.Item1.CompareTo("GraphTitle") == 0)
                                {
                                    WriteExport(row, tab, string.Format(Reporting.CalculationGraphTitle, property.Item2.ToString()),
                                        styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                    row++;
                                }
                                else if (property.Item1.CompareTo("GraphCalculationType") == 0)
                                {
                                    var grapCalcType = (GraphCalculationType)property.Item2;
                                }
                                else if (property.Item1.CompareTo("SeriesNames") == 0)
                                {
                                    // The header goes at the current row and the series names run
                                    // down the next column starting on that same row.
                                    WriteExport(row, tab, Reader_Domain.FluorometricMultiWavelengthSelectionHeader, styleData, true, false,
                                        0, true, StepType.FlatFieldCorrection);
                                    tab++;
                                    var seriesNames = property.Item2 as List<string>;
                                    // The caller receives the row of the first series name, so it
                                    // can place colour markers beside each name.
                                    graphColorItemStartRow = row;
                                    foreach (var seriesName in seriesNames)
                                    {
                                        WriteExport(row, tab, seriesName, styleData, false, false, 0, true, StepType.FlatFieldCorrection);
                                        row++;
                                    }

                                    tab--;
                                }
                            }

                            // Takes back the advance after the last line written, as in the
                            // classification case.
                            row--;
                            break;
                        case StepType.TemperatureStabilityCalculationStep:
                            // Same gating as the XML temperature export: the type and zero-base
                            // flag must come before the pairs they control.
                            var temperatureCalculationType = CalculationType.Average;
                            var useZeroBase = false;
                            foreach (var property in processedRow.CustomCalculationData)
                            {
                                if (property.Item1.CompareTo("CalculationType") == 0)
                                {
                                    WriteExport(row, tab, string.Format(Reporting.CalculationType, Reporting.ResourceManager.GetString(property.Item2.ToString())),
                                        styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                    temperatureCalculationType = (CalculationType)property.Item2;

                                    row++;
                                }
                                else if (property.Item1.CompareTo("UseZeroBase") == 0)
                                {
                                    if (temperatureCalculationType == CalculationType.Fluctuation)
                                    {
                                        useZeroBase = (bool)property.Item2;
                                        WriteExport(row, tab, string.Format(Reporting.CalculationBaseline, useZeroBase ? Reporting.CalculationUseZeroValue : Reporting.CalculationUseBaselinePoints),
                                            styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                        row++;
                                    }
                                }
                                else if (property.Item1.CompareTo("FromBeginning") == 0)
                                {
                                    // The starting side and the reading count are shown for Avg,
                                    // and for Fluctuation only when baseline points are used.
                                    // Example: Fluctuation with UseZeroBase true shows neither.
                                    if (temperatureCalculationType == CalculationType.Avg || (temperatureCalculationType == CalculationType.Fluctuation && useZeroBase == false))
                                    {
                                        WriteExport(row, tab, string.Format(Reporting.CalculationReadingStarts, (bool)property.Item2 ? Reporting.CalculationBeginning : Reporting.CalculationEnd),
                                            styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                        row++;
                                    }
                                }
                                else if (property.Item1.CompareTo("Reading") == 0)
                                {
                                    if (temperatureCalculationType == CalculationType.Iudr)
                                    {
                                        WriteExport(row, tab, string.Format(Reporting.CalculationReading, ((int)property.Item2).ToString()),
                                            styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                        row++;
                                    }
                                }
                                else if (property.Item1.CompareTo("NumberOfReadings") == 0)
                                {
                                    if (temperatureCalculationType == CalculationType.Avg || (temperatureCalculationType == CalculationType.Fluctuation && useZeroBase == false))
                                    {
                                        WriteExport(row, tab, string.Format(Reporting.CalculationNumberOfReadings, ((int)property.Item2).ToString()),
                                            styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                        row++;
                                    }
                                }
                                else if (property.Item1.CompareTo("ReadingsBegin") == 0)
                                {
                                    // The reading range is shown for the same eight calculation
                                    // types as in the XML export.
                                    switch (temperatureCalculationType)
                                    {
                                        case CalculationType.Average:
                                        case CalculationType.FlatSlope:
                                        case CalculationType.StdDev:
                                        case CalculationType.Avg:
                                        case CalculationType.Fluctuation:
                                        case CalculationType.SlopeIntercept:
                                        case CalculationType.Median:
                                        case CalculationType.MaxMinDiff:
                                            WriteExport(row, tab,
                                                string.Format(Reporting.CalculationFromReading, ((int)property.Item2).ToString()),
                                                styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                            row++;
                                            break;
                                    }
                                }
                                else if (property.Item1.CompareTo("ReadingsEnd") == 0)
                                {
                                    switch (temperatureCalculationType)
                                    {
                                        case CalculationType.Average:
                                        case CalculationType.FlatSlope:
                                        case CalculationType.StdDev:
                                        case CalculationType.Avg:
                                        case CalculationType.Fluctuation:
                                        case CalculationType.SlopeIntercept:
                                        case CalculationType.Median:
                                        case CalculationType.MaxMinDiff:
                                            WriteExport(row, tab, string.Format(Reporting.CalculationToReading, ((int)property.Item2).ToString()),
                                                styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                            row++;
                                            break;
                                    }
                                }
                                else if (property.Item1.CompareTo("RateUnit") == 0)
                                {
                                    if (temperatureCalculationType == CalculationType.FlatSlope || temperatureCalculationType == CalculationType.SlopeIntercept)
                                    {
                                        WriteExport(row, tab, string.Format(Reporting.CalculationKineticRateUnit, Reporting.ResourceManager.GetString(property.Item2.ToString())),
                                            styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                        row++;
                                    }
                                }
                                else if (property.Item1.CompareTo("Window") == 0)
                                {
                                    if (temperatureCalculationType == CalculationType.SlopeIntercept || temperatureCalculationType == CalculationType.Fluctuation)
                                    {
                                        // The window is passed as an int rather than as text, so
                                        // the resource format applies its own number formatting.
                                        WriteExport(row, tab, string.Format(Reporting.CalculationWindow, (int)property.Item2), styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                        row++;
                                    }
                                }
                                else if (property.Item1.CompareTo("ChangeType") == 0)
                                {
                                    if (temperatureCalculationType == CalculationType.Fluctuation)
                                    {
                                        WriteExport(row, tab, string.Format(Reporting.CalculationChangeType, Reporting.ResourceManager.GetString(property.Item2.ToString())),
                                            styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                        row++;
                                    }
                                }
                                else if (property.Item1.CompareTo("ChangeValue") == 0)
                                {
                                    if (temperatureCalculationType == CalculationType.Fluctuation)
                                    {
                                        WriteExport(row, tab, string.Format(Reporting.CalculationChange, ((double)property.Item2)), styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                        row++;
                                    }
                                }
                            }
                            break;
                        case StepType.DoseResponseCalculationStep:
                            // FirstMax is the starting type, matching the XML export, so the
                            // threshold is shown even before any CalculationType pair.
                            var doseResponseCalculationType = CalculationType.FirstMax;
                            foreach (var property in processedRow.CustomCalculationData)
                            {
                                if (property.Item1.CompareTo("CalculationType") == 0)
                                {
                                    WriteExport(row, tab, string.Format(Reporting.CalculationType, Reporting.ResourceManager.GetString(property.Item2.ToString())),
                                        styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                    doseResponseCalculationType = (CalculationType)property.Item2;
                                    row++;
                                }
                                else if (property.Item1.CompareTo("EndWavelength") == 0)
                                {
                                    // Gain calculations relabel the end and start wavelengths as
                                    // second and first wavelength. Value-at-wavelength shows no
                                    // end wavelength.
                                    if (doseResponseCalculationType == CalculationType.GainCalculation)
                                    {
                                        WriteExport(row, tab, string.Format(Reporting.CalculationWavelength2, property.Item2.ToString()),
                                            styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                        row++;
                                    }
                                    else if (doseResponseCalculationType != CalculationType.ValueAtWavelength)
                                    {
                                        WriteExport(row, tab, string.Format(Reporting.CalculationWavelengthEnd, property.Item2.ToString()),
                                            styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                        row++;
                                    }
                                }
                                else if (property.Item1.CompareTo("StartWavelength") == 0)
                                {
                                    if (doseResponseCalculationType == CalculationType.GainCalculation)
                                    {
                                        WriteExport(row, tab, string.Format(Reporting.CalculationWavelength1, property.Item2.ToString()),
                                            styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                        row++;
                                    }
                                    else
                                    {
                                        WriteExport(row, tab, string.Format(Reporting.CalculationWavelengthStart, property.Item2.ToString()),
                                            styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                        row++;
                                    }
                                }
                                else if (property.Item1.CompareTo("Threshold") == 0)
                                {
                                    // A threshold is shown for Threshold and FirstMax, a window
                                    // only for Threshold, and a reference only for
                                    // VisualThreshold.
                                    if (doseResponseCalculationType == CalculationType.Threshold || doseResponseCalculationType == CalculationType.FirstMax)
                                    {
                                        WriteExport(row, tab, string.Format(Reporting.CalculationThreshold, property.Item2.ToString()),
                                            styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                        row++;
                                    }
                                }
                                else if (property.Item1.CompareTo("Window") == 0)
                                {
                                    if (doseResponseCalculationType == CalculationType.Threshold)
                                    {
                                        WriteExport(row, tab,
                                            string.Format(Reporting.CalculationWindow, property.Item2.ToString()),
                                            styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                        row++;
                                    }
                                }
                                else if (property.Item1.CompareTo("Reference") == 0)
                                {
                                    if (doseResponseCalculationType == CalculationType.VisualThreshold)
                                    {
                                        WriteExport(row, tab, string.Format(Reporting.CalculationReference, property.Item2.ToString()), styleData,
                                            true, false, 0, true, StepType.FlatFieldCorrection);
                                        row++;
                                    }
                                }
                                else if (property.Item1.CompareTo("SampleGroups") == 0)
                                {
                                    ExportSampleGroups(ref row, ref tab, property);
                                }

                            }
                            break;
                        case StepType.SingleStatiticsCalculationStep:
                            foreach (var property in processedRow.CustomCalculationData)
                            {
                                if (property.Item1.CompareTo("CalculationType") == 0)
                                {
                                    // FirstMax and Average use dedicated maximum and average
                                    // labels. Other types go through the resource lookup by enum
                                    // name.
                                    if ((CalculationType)property.Item2 == CalculationType.FirstMax)
                                    {
                                        WriteExport(row, tab, string.Format(Reporting.CalculationType, Reporting.MaximumType),
                                            styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                    }
                                    else if ((CalculationType)property.Item2 == CalculationType.Average)
                                    {
                                        WriteExport(row, tab, string.Format(Reporting.CalculationType, Reporting.AverageType),
                                            styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                    }
                                    else
                                    {
                                        WriteExport(row, tab, string.Format(Reporting.CalculationType, Reporting.ResourceManager.GetString(property.Item2.ToString())),
                                            styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                    }

                                    row++;
                                }
                            }
                            break;
                        case StepType.PathlengthCorrectionStep:
                            // calculateConcentrations gates every concentration line, and
                            // calculateConcentrationFactor decides whether the formula factor is
                            // labelled as a concentration or an extinction coefficient.
                            var calculateConcentrations = false;
                            var calculateConcentrationFactor = false;
                            foreach (var property in processedRow.CustomCalculationData)
                            {
                                if (property.Item1.CompareTo("kFactor") == 0)
                                {
                                    // The cast gives null when the step is not a
                                    // PathlengthCorrectionStep. The path-length line is then
                                    // skipped, but its row is still kept blank.
                                    var step = processedRow.Step as PathlengthCorrectionStep;
                                    // For Probechip and Verification templates the step's own path
                                    // length is shown instead of the kFactor value; every other
                                    // template shows the kFactor value.
                                    if (processedRow.Plate.PlateTemplate.Type == PlateTemplateType.Probechip || processedRow.Plate.PlateTemplate.Type == PlateTemplateType.Verification)
                                    {
                                        if (step != null)
                                        {
                                            WriteExport(row, tab, string.Format(Reporting.CalculationPathLength,
                                                (step.PathLength)), styleData, true, false, 0, true,
                                                StepType.FlatFieldCorrection);
                                        }
                                    }
                                    else
                                    {
                                        WriteExport(row, tab, string.Format(Reporting.CalculationKFactor, property.Item2.ToString()),
                                             styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                    }

                                    row++;
                                }
                                else if (property.Item1.CompareTo("calculateConcentrations") == 0)
                                {
                                    calculateConcentrations = (bool)property.Item2;
                                    // A line is written only when concentrations are calculated,
                                    // so the value shown is always the localised true text.
                                    if (calculateConcentrations)
                                    {
                                        WriteExport(row, tab, string.Format(Reporting.CalculationCalcConcentrations, ((bool)property.Item2) ? Reporting.True : Reporting.False),
                                             styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                        row++;
                                    }

                                }
                                else if (property.Item1.CompareTo("calculateConcentrationFactor") == 0 && calculateConcentrations)
                                {
                                    calculateConcentrationFactor = (bool)property.Item2;
                                }
                                else if (property.Item1.CompareTo("formulaFactor") == 0 && calculateConcentrations)
                                {
                                    // A null factor is shown as 0.
                                    var value = property.Item2 == null ? 0 : (double)property.Item2;
                                    if (calculateConcentrationFactor)
                                    {
                                        WriteExport(row, tab, string.Format(Reporting.CalculationConcentrationFormula, value),
                                            styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                    }
                                    else
                                    {
                                        WriteExport(row, tab, string.Format(Reporting.CalculationExctinctionFormula, value),
                                            styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                    }
                                    row++;
                                }
                                else if (property.Item1.CompareTo("unit") == 0 && calculateConcentrations)
                                {
                                    WriteExport(row, tab, string.Format(Reporting.CalculationConcentrationUnit, (string)property.Item2),
                                        styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                    row++;
                                }
                                else if (property.Item1.CompareTo("useAbsInChildCalc") == 0 && calculateConcentrations)
                                {
                                    WriteExport(row, tab, string.Format(Reporting.CalculationUseInChildCalculations, ((bool)property.Item2) ? Reporting.CalculationAbsorbance : Reporting.CalculationConcentration),
                                        styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                    row++;
                                }
                            }
                            break;
                    }

                    // KineticLoopStep and NormalizationStep have no case above, so they get only
                    // the single row from the start. Every other calculation ends with a two-row
                    // gap.
                    if (processedRow.StepType != StepType.KineticLoopStep &&
                        processedRow.StepType != StepType.NormalizationStep)
                    {
                        row = row + 2;
                    }
                }

            // Runs whether or not the first result is a calculation, adding the data-source list
            // only for series calculations.
            if ((measurementResults != null) && (measurementResults.Any()))
            {
                Results firstResult = measurementResults.First();
                if ((firstResult.StepType == StepType.SeriesCalculationStep)
                    && (firstResult.CustomCalculationData != null) && firstResult.CustomCalculationData.Any())
                {
                    // The DataSources key is matched without regard to case. The list is used only
                    // when the value is a non-empty List<string>.
                    var element = firstResult.CustomCalculationData.FirstOrDefault(s =>
                        s.Item1.Equals("DataSources", StringComparison.InvariantCultureIgnoreCase));
                    if (element != null)
                    {
                        if (element.Item2 is List<string> dataSoruces)
                        {
                            if (dataSoruces.Any())
                            {
                                // Example: starting at row 10 with two sources, the header goes at
                                // 11, the sources at 12 and 13, and 15 is returned after a
                                // trailing blank row.
                                row++;
                                WriteExport(row, tab, Reporting.DataSources, styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                row++;
                                foreach (var dataSource in dataSoruces)
                                {
                                    WriteExport(row, tab, dataSource, styleData, true, false, 0, true, StepType.FlatFieldCorrection);
                                    row++;
                                }
                                row++;
                            }
                        }
                    }
                }
            }

            return row;
        }

        /// <summary>
        /// Maps a scale type to its localised name. Scale types without a case give an empty
        /// string.
        /// </summary>
        private static string ExtractTransformationType(object data)
        {
            var stringResult = string.Empty;
            switch ((ScaleType)data)
            {
                case ScaleType.Linear:
                    stringResult = Reporting.CalcTransformationLinear;
                    break;
                case ScaleType.Logarithmic:
                    stringResult = Reporting.CalcTransformationLogarithmic;
                    break;
                case ScaleType.Reciprocal:
                    stringResult = Reporting.CalcTransformationReciprocal;
                    break;
                default:
                    break;
            }
            return stringResult;
        }

        /// <summary>
        /// Writes a Groups element with one SampleGroup child per group, in list order. An empty
        /// list writes nothing. Because these are child elements, no attribute can follow them on
        /// the open CalculationStep element.
        /// </summary>
        private static void ExtractSampleGroupsXml(XmlWriter writer, Tuple<string, object> data)
        {
            var value = data.Item2 as List<SampleGroup>;
            if (value.Count > 0)
            {
                writer.WriteStartElement("Groups");
                foreach (var sampleGroup in value)
                {
                    writer.WriteStartElement("SampleGroup");
                    writer.WriteAttributeString("name", sampleGroup.Name);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes a sample-group label and then the group names sorted by name in the next column,
        /// starting on the label's row. tab is restored before returning, while row is left on the
        /// last name's line.
        /// </summary>
        private void ExportSampleGroups(ref int row, ref int tab, Tuple<string, object> data)
        {
            WriteExport(row, tab, Reporting.CalculationSampleGroups, null, true, false, 0, true, StepType.FlatFieldCorrection);
            tab++;
            // Example: starting at row 8 with groups B and A, the label goes at (8, tab), A at (8,
            // tab + 1) and B at (9, tab + 1), and row ends at 9.
            foreach (var item in (data.Item2 as List<SampleGroup>).OrderBy(x => x.Name))
            {
                WriteExport(row, tab, item.Name, null, false, false, 0, true, StepType.FlatFieldCorrection);
                row++;
            }

            tab--;
            // Undoes the advance after the last name. With an empty list, row ends one row above
            // the label row.
            row--;
        }
    }
}
