/*
 * Exports the quality-control results of one calculation node in one of two forms: cells written
 * through WriteExport into a worksheet, or elements written to an XmlWriter. Both overloads first
 * write the calculated expressions whose keys contain "[", and show a key ending in the word SET
 * with " *]" in place of " SET]". They then group the result rows by distinct rule and write each
 * rule's samples, values and pass state. The worksheet overload also pairs each rule, by position,
 * with a QC item of the step, which supplies the pass/fail texts and the colour of the rule
 * header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.Domain.Resources;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Reporting.Results
{
    public class CalculationQC : ResultBase
    {
        #region  Member variables

        /// <summary>
        /// Built from the same target as the base class and used only to restyle a rule header cell
        /// after that rule's samples have been written.
        /// </summary>
        private readonly ResultsCommon _resultsCommon;

        #endregion

        #region Public Functions

        public CalculationQC(object target)
            : base(target, true, 60)
        {
            this._resultsCommon = new ResultsCommon(target);
        }

        /// <summary>
        /// row and tab are the starting cell; both are advanced locally, so the caller does not see
        /// the final row.
        /// </summary>
        public void ExtractQCData(int row, ResultTreeNode resultNode, List<Results> measurementResults, string xmlData, int tab = 0)
        {
            var startTab = tab;
            var indexQC = 0;
            var keyTab = startTab;
            var sortColumn = string.Empty;
            var sortDirection = string.Empty;
            var firstRun = true;
            // Matches keys ending in the whole word SET before "]", such as "[A1 SET]", but not
            // "[RESET]", since no word boundary precedes that S.
            var setSuffixRegex = new Regex("\\bSET\\b\\]$");

            ResultBase.StyleData workingStyle = new ResultBase.StyleData(){StyleType = ResultBase.StyleType.BorderAllLight};

			// Sorting by key writes the expressions in alphabetical key order rather than in the
			// source dictionary's order.
			var orderedKeys = resultNode.Calculation.Item.CalculatedExpressions.OrderBy(x => x.Key).ToDictionary(k => k.Key, v => v.Value);

			var firstExpression = false;
			foreach (var resultKeyValuePair in orderedKeys)
            {
                if (resultKeyValuePair.Key.Contains("["))
                {
                	#region write header only once at the beginning of the Qc result
	                // The header takes its own row and is written only when at least one key
	                // contains "[", so a node with no such keys gets no header.
	                if (!firstExpression)
	                {
	                	firstExpression = true;
	                    WriteExport(row++, keyTab, Reporting.QCCalculatedValues, null, true);
	                }
                    #endregion

                    var m = setSuffixRegex.Match(resultKeyValuePair.Key);
                    var displayKey = resultKeyValuePair.Key;
                    if (m.Success)
                    {
                        displayKey = resultKeyValuePair.Key.Replace(" SET]", " *]");
                    }

                    // The key sits in the start column on the row of its first value, and keyTab
                    // moves one column right for the values. For example, a key with three values
                    // at row 5 fills column 0 of row 5 and column 1 of rows 5 to 7.
                    WriteExport(row, keyTab++, displayKey, workingStyle, true);

                    foreach (var source in resultKeyValuePair.Value)
                    {
                        // The format type is parsed from ExportHelper's string on every value;
                        // Enum.Parse throws if the string is not a name in
                        // CalculatedDataNumberFormatType.
                        WriteExport(row++, keyTab, source.Format(ExportHelper.CalculatedDataNumberFormat, (CalculatedDataNumberFormatType)Enum.Parse(typeof(CalculatedDataNumberFormatType), ExportHelper.CalculatedDataNumberFormatType)), workingStyle, true);
                    }
                    keyTab = startTab;
                }
            }
            row++; //to seperater R/F/R with rule

            #region Worksheet headers

            // A blank row comes first, then four headers across consecutive columns: rule, sample,
            // value and result.
            WriteExport(row++, tab, "  ", null, true);
			WriteExport(row, tab, Reporting.CalculationRule, null, true); tab++;
			WriteExport(row, tab, Reporting.ResultSample, null, true); tab++;
			WriteExport(row, tab, Reader_Domain.Value, null, true); tab++;
			WriteExport(row, tab, Reporting.CalculationResult, null, true);
            #endregion

            row++; // next line

            #region Write Results
            // Rules come from the result rows with duplicates removed, so each rule gets exactly
            // one block.
            var rules = resultNode.Calculation.Item.ResultData.Select(x => x as QualityControlResultRow).Select(x => x.Rule).Distinct().ToList();
            foreach (var rule in rules)
            {
                tab = startTab;
                bool anyFailed = false;
                var formattedRule = rule.Replace(" SET]", " *]");
                // The pre-increment leaves an empty row above each rule. With the column headers
                // on row 10, row is 11 after the increment and the first rule lands on row 12.
                WriteExport(++row, tab, formattedRule, null, true);

                // This cell is remembered so that it can be coloured once the pass state of every
                // sample is known.
                var ruleRowIndex = row;
                var ruleColIndex = tab;

				row ++;
                // Add one more tab for the results
                tab++;
                // The samples of this rule start in the sample column; the next rule starts
                // again in the rule column.
                var sampleTab = tab;

                var ruleResults = resultNode.Calculation.Item.ResultData.Select(x => x as QualityControlResultRow).
                    Where(x => x.Rule.CompareTo(rule) == 0).ToList();

                if (!firstRun)
                {
                    try
                    {
                        ruleResults = SortList(sortColumn, sortDirection, ruleResults);
                    }
                    catch (Exception)
                    {}
                }

                foreach (var result in ruleResults)
				{
					// Each sample restarts at the sample column, so its tag, value and result text
					// fill the three columns to the right of the rule.
					tab = sampleTab;

                    #region Write qc result
                    if (!result.Passed)
                        anyFailed = true;

                    ResultBase.StyleData style = new ResultBase.StyleData(){IsFontColor = true, FontColor = ResultsCommon.ConvertColor(result.Color)};

                    // A blank or whitespace tag is written as an empty string, and a SET tag gets
                    // the same " *]" display as the keys.
                    var tag = string.IsNullOrWhiteSpace(result.Tag) ? string.Empty :
                        setSuffixRegex.Match(result.Tag).Success ? result.Tag.Replace(" SET]", " *]") : result.Tag;
                    WriteExport(row, tab, tag, style, true);
					tab ++;

                    var value = ResultsCommon.GetFormattedValue(result.Value.Value, resultNode.Calculation.Item, true).ToString();
                    // The decimal-digit count of the formatted string is passed with the value to
                    // WriteExport.
                    WriteExport(row, tab, value, value.CountDecimalDigits(), style, true);
					tab ++;

                    // The QC item for the current rule is found by position, so the step needs at
                    // least as many QC items as there are distinct rules.
                    var qcTextPassed = ((QualityControlStep)(resultNode.Step)).QCItems[indexQC].TextPassed;
                    var qcTextFailed = ((QualityControlStep)(resultNode.Step)).QCItems[indexQC].TextFailed;
                    WriteExport(row, tab, result.Passed ? qcTextPassed : qcTextFailed, style, true);
                    #endregion

                    row ++;
				}

                // Set style on the rule header if necessary
                if (anyFailed)
                {
                    // The header gets ColorFailed if any sample failed. A rule whose samples all
                    // passed, or that has no samples, gets ColorPassed.
                    ResultBase.StyleData style = new ResultBase.StyleData(){IsFontColor = true,FontColor = ResultsCommon.ConvertColor(((QualityControlStep)(resultNode.Step)).QCItems[indexQC].ColorFailed)};

                    this._resultsCommon.SetStyle(ruleRowIndex, ruleColIndex, style);
                }
                else
                {
                    ResultBase.StyleData style = new ResultBase.StyleData(){IsFontColor = true, FontColor = ResultsCommon.ConvertColor(((QualityControlStep)(resultNode.Step)).QCItems[indexQC].ColorPassed)};

                    this._resultsCommon.SetStyle(ruleRowIndex, ruleColIndex, style);
                }

                indexQC++;

                // After each rule a blank cell is written in the current column and the row moves
                // on, leaving a gap before the next rule.
                WriteExport(row++, tab, "  ", null, true);
            }


            #endregion
        }


        /// <summary>
        /// Writes Expressions/Expression/Values/Value, then Rules/Rule/Result. Unlike the worksheet
        /// overload, expressions keep dictionary order, values are formatted with
        /// GetFormattedValue, and rule and sample attributes keep their original " SET]" text.
        /// </summary>
        public void ExtractQCData(XmlWriter writer, ResultTreeNode resultNode, List<Results> measurementResults)
        {
            var setSuffixRegex = new Regex("\\bSET\\b\\]$");
            //first write all the results
            writer.WriteStartElement("Expressions");
            foreach (var resultKeyValuePair in resultNode.Calculation.Item.CalculatedExpressions)
            {
                if (resultKeyValuePair.Key.Contains("["))
                {
                    var m = setSuffixRegex.Match(resultKeyValuePair.Key);
                    var displayKey = resultKeyValuePair.Key;
                    if (m.Success)
                    {
                        displayKey = resultKeyValuePair.Key.Replace(" SET]", " *]");
                    }
                    writer.WriteStartElement("Expression");
                    writer.WriteAttributeString("key", displayKey);
                    writer.WriteStartElement("Values");
                    foreach (var s in resultKeyValuePair.Value)
                    {
                        writer.WriteElementString("Value", ResultsCommon.GetFormattedValue(s, resultNode.Calculation.Item, true).ToString());
                    }
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();//Expressions

            #region Write Results

            var rules = resultNode.Calculation.Item.ResultData.Select(x => x as QualityControlResultRow).Select(x => x.Rule).Distinct().ToList();
            writer.WriteStartElement("Rules");
            foreach (var rule in rules)
            {
                bool anyFailed = false;
                var ruleResults = resultNode.Calculation.Item.ResultData.Select(x => x as QualityControlResultRow).
                    Where(x => x.Rule.CompareTo(rule) == 0).ToList();

                writer.WriteStartElement("Rule");
                writer.WriteAttributeString("value", rule);
                // This first pass only works out anyFailed, because the rule's passed attribute
                // must be written before its Result child elements.
                foreach (var result in ruleResults)
                {
                    if (!result.Passed)
                        anyFailed = true;
                }

                // anyFailed is negated to write true only when every
                // sample passed; bool.ToString gives "True"/"False" here, while per-result values
                // are lower-cased.
                writer.WriteAttributeString("passed", (!anyFailed).ToString());

                foreach (var result in ruleResults)
                {
                    writer.WriteStartElement("Result");
                    writer.WriteAttributeString("sample", result.Tag);
                    writer.WriteAttributeString("value", ResultsCommon.GetFormattedValue(result.Value.Value, resultNode.Calculation.Item, true).ToString());
                    // Each Result carries its own pass state, independent of the rule-level
                    // attribute written above.
                    writer.WriteAttributeString("passed", result.Passed.ToString().ToLower());
                    writer.WriteEndElement();//Result
                }
                writer.WriteEndElement();//Rule

            }
            writer.WriteEndElement();//Rules
            #endregion
        }

        #endregion
    }
}
