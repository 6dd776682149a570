/*
 * Writes the results of one result-tree node to one of several targets: a C1 Excel sheet, a C1
 * print document, an XML writer, or a bounded cell area of a C1 sheet or an EPPlus worksheet.
 * Every overload takes the same path. It writes the report and calculation headers through
 * ResultsCommon, then lists the calculation errors that belong to the first result's step. It then
 * hands the results to at most one writer class, chosen by step type (QC, dose curve, graph,
 * standard curve) or by the calculation item's kinetic, spectral, multipoint and wavelength flags.
 * The running row index passes from the headers to the writers, and several writers return it or
 * update it by ref, so the calls must stay in this order. The area overloads compare each writer's
 * reported extents with the given rectangle and return false at the first overrun.
 */
namespace Brimerel.MIP.Reader.Reporting.Results
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using C1.C1Preview;
    using C1.WPF.Excel;
    using Brimerel.MIP.Platform.Common;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Calculations;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.Reader.ResultDataStructures;
    using System.Xml;
    using OfficeOpenXml;

    /// <summary>
    /// Export the Result ot EXELL or C1ReportDocument
    /// </summary>
    public class ExportResults
    {
        /// <summary>
        /// All invalid charackters for the sheetname for Excell
        /// </summary>
        public readonly char[] ILLEGALEXCELSHEETCHARS = { ':', '*', '[', ']', '/', '\\', '?' };

        #region Create Spreadsheet

        /// <summary>
        /// Create Results export
        /// </summary>
        /// <param name="session">current Session</param>
        /// <param name="reportType">current ReportType</param>
        /// <param name="sheet">excel sheet</param>
        /// <param name="resultNode">the current result node</param>
        /// <param name="measurementResults">the measurement results</param>
        /// <param name="row">row the header should be placed in</param>
        /// <param name="tab">tab the header should be placed in</param>
        /// <param name="renameTab">Indicates if sheet should be renamed</param>
        /// <param name="verification">Indicates if current verification process is active</param>
        /// <param name="onlyOneSheet">only one sheet in total</param>
        public void CreateResultsExport(Session session, ReportExportType reportType, XLSheet sheet, ResultTreeNode resultNode, List<Results> measurementResults, int row = 0, int tab = 0, bool renameTab = true, bool verification = false, bool onlyOneSheet = false)
        {
            // collision with sheetName for Excel  
            string stepNameToSheet = string.Empty;
            // Keeps the sheet name from before the step-name prefix is added. The standard-curve
            // fallback further down passes it to RenameStandardCurveSheet as the second name part,
            // next to the prefixed name.
            string origSheetName = sheet.Name;
            if (renameTab)
            {
                // The step name is put in front of the existing sheet name, so only as many step
                // characters are kept as fit beside it. With a limit L and a 7-character sheet
                // name, a step name longer than L − 7 is cut to its first L − 7 characters.
                // Substring needs a non-negative length, so this expects the sheet name itself to
                // be no longer than L.
                if (resultNode.Step.Name.Length + sheet.Name.Length > ExportHelper.EXCELSHEETMAXLENGTH)
                {
                    stepNameToSheet = resultNode.Step.Name.Substring(0, ExportHelper.EXCELSHEETMAXLENGTH - sheet.Name.Length);
                }
                else
                {
                    stepNameToSheet = resultNode.Step.Name;
                }

                // Illegal characters are replaced only in the step part. Each becomes a single
                // underscore, so the trimmed length still fits, and the original part of the name
                // is left as it was. When renameTab is false, stepNameToSheet stays empty and the
                // sheet keeps its name here.
                sheet.Name = sheet.Name.Insert(0, string.Join("_", stepNameToSheet.Split(this.ILLEGALEXCELSHEETCHARS)));
            }

            // An empty result list skips all writers and column sizing and only puts the
            // no-results text in the first cell. The one-sheet print range at the end is still
            // written. Everything inside this block reads measurementResults.First(), which needs
            // this check to have an element.
            if (measurementResults.Count > 0)
            {
                string measurementStepName = string.Empty;
                // The measurement step is optional. Without one, the report header gets an empty
                // measurement step name.
                if (measurementResults.First().MeasurementStep != null)
                {
                    measurementStepName = measurementResults.First().MeasurementStep.Name;
                }

                // ResultsCommon writes the shared header blocks into this sheet. The same instance
                // is reused for the extra calculation headers that the standard-curve branch
                // inserts for later sample groups, so those headers continue on the same sheet.
                ResultsCommon resultsCommon = new ResultsCommon(sheet);

                int graphColorItemStartRow = 0;
                // Each header writer returns the next free row, so the calls must stay in this
                // order. The calculation header also advances graphColorItemStartRow, which the graph export uses
                // later.
                row = resultsCommon.CreateReportHeader(session, row, resultNode, measurementStepName, reportType, null, tab, true, false);
                row = resultsCommon.CreateReportCalculationHeader(row, measurementResults, ref graphColorItemStartRow, null, tab);


                // validation
                if (verification)
                {
                    // In verification mode, two label and value rows go below the headers,
                    // labelled by Reporting.ESWVersion and Reporting.InstrumentSerialNumber. The
                    // version is built as major.minor.build with the minor part padded to two
                    // digits, so major 3, minor 7 and build 112 give "3.07.112".
                    StringBuilder instrumentVersion = new StringBuilder();
                    instrumentVersion.Append(session.Instrument.MajorVersion);
                    instrumentVersion.Append(".");
                    instrumentVersion.Append(session.Instrument.MinorVersion.ToString("D2"));
                    instrumentVersion.Append(".");
                    instrumentVersion.Append(session.Instrument.Build);

                    sheet[row, tab].Value = Reporting.ESWVersion;
                    sheet[row, tab + 1].Value = instrumentVersion.ToString();
                    row += 1;
                    sheet[row, tab].Value = Reporting.InstrumentSerialNumber;
                    sheet[row, tab + 1].Value = session.Instrument.SerialNumber;
                    // Advances by two, leaving one empty row between the verification block and
                    // the errors or results that follow.
                    row += 2;
                }

                // Lists only errors raised for the same step as the first result, one per row in
                // the error style. Nothing is listed when that result's step type is a standard
                // curve. Each listed error moves the row down by one, so the result table starts
                // below the last error.
                foreach (var error in resultNode.Calculation.Errors)
                {
                    if (measurementResults.First().StepType != StepType.StandardCurve && error.StepId == measurementResults.First().Step.Id)
                    {
                        sheet[row, tab].Value = error.Message;
                        ResultBase.SetStyle(sheet, row, tab, ResultBase.ErrorStyle);
                        row++;
                    }
                }

                // find out if there are multiple calculations per sample group/concentration per well - like it is done in VM4 for reaction kinetics ConcentrationsNAssays 
                bool multipleCalcsInOneWell = CheckIfMultipleCalcsInOneWell(measurementResults);

                // with or without total calculation values
                bool optionsList = reportType.ExportList.Value;
                // The parent reduction step is looked up only when the first result is flagged as
                // a calculation. Otherwise it stays null, and the last clause of the endpoint test
                // further down cannot match.
                Step reductionCalculation = null;
                if (measurementResults.First().Calculation)
                {
                    reductionCalculation = ResultsCommon.FindParentReductionCalculation(resultNode);
                }

                // forced for a plate with ? Areas
                if (measurementResults.First().Plate != null && measurementResults.First().Plate.PlateTemplate.Type == PlateTemplateType.NAreas)
                {
                    // This override happens before any writer reads the option. The endpoint
                    // branch applies the same NAreas rule again after it recomputes the option for
                    // its own use.
                    optionsList = true;
                }

                // Dispatch is by step type first: QC settings, dose curve, graph and standard
                // curve each have their own writer. Only if the step is none of these do the
                // calculation item's flags decide, in this order: kinetic (except dilution steps),
                // spectral, then single, multi or no wavelength with the multipoint and
                // spectral-scan cases.
                if (resultNode.Step.Type == StepType.QcSettings)
                {
                    // quality controls
                    CalculationQC calculationQC = new CalculationQC(sheet);
                    // The QC writer receives the report type's XML data. No row is taken back from
                    // it, since only column sizing follows in this method.
                    calculationQC.ExtractQCData(row, resultNode, measurementResults, reportType.XmlData);
                }
                else if (resultNode.Step.Type == StepType.DoseCurve)
                {
                    // dose curve
                    CalculationDoseCurve calculationDoseCurve = new CalculationDoseCurve(sheet);

                    // rename sheetname and hide not needed rows  
                    calculationDoseCurve.ExtractCurveData(row, resultNode, measurementResults, !onlyOneSheet);
                }
                else if (resultNode.Step.Type == StepType.Graph)
                {
                    // In one-sheet mode the graph is not exported at all, so the sheet holds only
                    // the headers and errors for this node.
                    if (!onlyOneSheet)
                    {
                        // graph
                        CalculationGraph calculationGraph = new CalculationGraph(sheet);

                        // rename sheetname and hide not needed rows  
                        calculationGraph.ExtractCurveData(row, resultNode, measurementResults, graphColorItemStartRow);
                    }
                }
                else if (resultNode.Step.Type == StepType.StandardCurve)
                {
                    // Counts only the sample groups actually handled. The first one reuses the
                    // headers already written above, and each later one gets a fresh calculation
                    // header first.
                    int sheetCounter = 0;
                    // The sheet name as it stands after the step prefix. It is passed to
                    // RenameStandardCurveSheet in the fallback below.
                    string origTabName = sheet.Name;

                    // Fit groups named exactly "Default" are dropped and the rest are sorted by
                    // name, so the tables follow the group names. Groups "B", "Default", "A" are
                    // written as "A" then "B".
                    List<SampleGroup> sampleGroups = ((StandardCurve)resultNode.Calculation).FitGroups.Where(x => x.Name.CompareTo("Default") != 0).OrderBy(x => x.Name).ToList();
                    foreach (SampleGroup calcTab in sampleGroups)
                    {
                        // A group without an entry in StandardRows is skipped and does not advance
                        // sheetCounter, so it also triggers no extra header.
                        if (((StandardCurve)resultNode.Calculation).StandardRows.ContainsKey(calcTab.Id))
                        {
                            // There are two layouts. Normally every group's curve goes into this
                            // node's sheet, one below the other. In one-sheet mode it goes to the
                            // workbook's first sheet, and every group after the first gets a full
                            // report header again before its calculation header.
                            if (!onlyOneSheet)
                            {
                                // standard curve
                                if (sheetCounter > 0)
                                {
                                    // insert next header and new table
                                    row = resultsCommon.CreateReportCalculationHeader(row, measurementResults, ref graphColorItemStartRow, null, 0);
                                }

                                // GraphData is matched to the group by its id. In this layout the
                                // matched entry goes straight to the writer, while the one-sheet
                                // layout below skips the group when the lookup gives null.
                                var graphdata = ((StandardCurve)resultNode.Calculation).GraphData.SingleOrDefault(x => x.Key == calcTab.Id);

                                CalculationStandardCurve calculationStandardCurve = new CalculationStandardCurve(sheet, session);
                                // ExtractCurveData returns the next free row, which puts the
                                // following group's calculation header below this group's table.
                                row = calculationStandardCurve.ExtractCurveData(row, resultNode, measurementResults, graphdata, calcTab, reportType.XmlData, optionsList);
                            }
                            else
                            {
                                if (sheetCounter > 0)
                                {
                                    // For later groups the report header is written again. Here
                                    // the measurement step name is read directly from the first
                                    // result's MeasurementStep, not from the name computed at the
                                    // top.
                                    row = resultsCommon.CreateReportHeader(session, row, resultNode, measurementResults.First().MeasurementStep.Name, reportType, null, 0, true, false);

                                    // insert next header and new table
                                    row = resultsCommon.CreateReportCalculationHeader(row, measurementResults, ref graphColorItemStartRow, null, 0);
                                }

                                var graphdata = ((StandardCurve)resultNode.Calculation).GraphData.SingleOrDefault(x => x.Key == calcTab.Id);
                                if ((object)graphdata != null)
                                {
                                    // Writes to Book.Sheets[0], the first sheet in the workbook,
                                    // instead of this node's sheet. The extra false argument is
                                    // passed only in this one-sheet layout.
                                    CalculationStandardCurve calculationStandardCurve = new CalculationStandardCurve(sheet.Book.Sheets[0], session);
                                    row = calculationStandardCurve.ExtractCurveData(row, resultNode, measurementResults, graphdata, calcTab, reportType.XmlData, optionsList, false);
                                }
                            }

                            sheetCounter++;
                        }
                    }

                    // In case we have a standard curve with one standard, the above loop will not be entered due to the "Default" Sample Group.
                    // So we have to copy the data here. 
                    if ((sampleGroups.Count == 0) && (((StandardCurve)resultNode.Calculation).StandardRows.Count > 0))
                    {
                        // This is the fallback when no named group was written. sheetCounter is
                        // still 0, and the method receives stepNameToSheet, the name from before
                        // the prefix, 0, and the prefixed name. Without a sample group name,
                        // RenameStandardCurveSheet starts from the prefixed name and rebuilds it
                        // only if it exceeds the limit. It then replaces illegal characters across
                        // the whole name, including the original part, which the prefix step at
                        // the top left untouched.
                        string newSheetName = this.RenameStandardCurveSheet(stepNameToSheet, origSheetName, sheetCounter, origTabName);
                        sheet.Name = newSheetName;
                        // The writer is bound to the sheet looked up under its new name, which is
                        // this same sheet after the rename on the line above. This
                        // ExtractCurveData overload takes no group or graph data.
                        CalculationStandardCurve calculationStandardCurve = new CalculationStandardCurve(sheet.Book.Sheets[newSheetName], session);
                        calculationStandardCurve.ExtractCurveData(row, resultNode, measurementResults, reportType.XmlData, optionsList);
                    }
                }
                else if (resultNode.Calculation.Item.IsKinetic && resultNode.Step.Type != StepType.Dilution)
                {
                    // Kinetic items with single, multiple or no wavelengths go to the kinetic
                    // endpoint writer. Spectral ones go to the spectrum writer with the
                    // multiple-calculation flag off. A kinetic item that is neither writes nothing
                    // in this branch.
                    if (resultNode.Calculation.Item.IsSingleWavelength || resultNode.Calculation.Item.IsMultiWavelength || resultNode.Calculation.Item.WavelengthInfo.HasNoWavelengths)
                    {
                        // kinetic single assay    
                        ResultKineticEndPoint resultKinetic = new ResultKineticEndPoint(sheet);
                        // The kinetic writer takes row by value, together with the report type's
                        // export-times and export-rows options and the uneven-count flag computed
                        // above.
                        resultKinetic.ExtractKineticEndPointData(session, row, tab, resultNode, measurementResults, reportType.ExportTimes, reportType.ExportRows, multipleCalcsInOneWell);
                    }
                    else if (resultNode.Calculation.Item.IsSpectral)
                    {
                        ResultSpectral resultspectralcurve = new ResultSpectral(sheet);

                        // kinetic spectrum 
                        resultspectralcurve.ExtractSpectrumData(session, row, tab, resultNode, measurementResults, reportType.ExportTimes, reportType.ExportRows, false);
                    }
                }
                else if (resultNode.Calculation.Item.IsSpectral)
                {                       
                    // evt. spectrum without any kinetic 
                    ResultSpectral resultspectralcurve = new ResultSpectral(sheet);
                    // Non-kinetic spectral items pass the computed multipleCalcsInOneWell flag,
                    // whereas the kinetic spectrum case above always passes false.
                    resultspectralcurve.ExtractSpectrumData(session, row, tab, resultNode, measurementResults, reportType.ExportTimes, reportType.ExportRows, multipleCalcsInOneWell);     
                }
                else
                {
                    // Set once the multipoint writer has run, so that neither the endpoint writer
                    // nor the spectral-scan writer below also runs for the same node.
                    bool multiPointExportDone = false;
                    if (resultNode.Calculation.Item.IsSingleWavelength || resultNode.Calculation.Item.IsMultiWavelength || resultNode.Calculation.Item.WavelengthInfo.HasNoWavelengths)
                    {
                        // either single wavelength measurement
                        // or no wavelength measurment, so single or multipoint has to be checked
                        if (resultNode.Calculation.Item.IsMultipoint)
                        {
                            // multipoint reaction kinetics
                            ResultMultiPoint resultmultipoint = new ResultMultiPoint(sheet);
                            // row is passed by ref and moved down by the writer. The list option
                            // and both export options of the report type go with it.
                            resultmultipoint.ExtractMultiPointData(session, ref row, tab, resultNode, measurementResults, optionsList, reportType.ExportTimes, reportType.ExportRows);

                            multiPointExportDone = true;
                        }                       
                    }

                    // spectral measurement with reduction step to one absorbance value
                    // we need to check also if any parent reduction step is a calculation wavelengths
                    if (!multiPointExportDone &&
                            ((((resultNode.Calculation.Item.IsSingleWavelength || resultNode.Calculation.Item.IsMultiWavelength) ||
                            resultNode.Calculation.Item.WavelengthInfo.HasNoWavelengths) && 
                            !resultNode.Calculation.Item.IsMultipoint) ||
                            (resultNode.Calculation.Item.WavelengthInfo.WavelengthFormat == WavelengthFormat.SpectralScan &&
                            resultNode.Step is SpectralReductionStep &&
                            ((ReductionStep)resultNode.Step).CalculationType == CalculationType.Calculation) || 
                            (reductionCalculation != null && 
                            reductionCalculation.Type == StepType.Reduction && 
                            ((ReductionStep)reductionCalculation).CalculationType == CalculationType.Calculation && 
                            resultNode.Calculation.Item.WavelengthInfo.WavelengthFormat == WavelengthFormat.SpectralScan)))
                    {
                        // Recomputes the list option for the endpoint writer. On a plate that is
                        // not NAreas, the report setting is kept and, if false, replaced by
                        // multipleCalcsInOneWell. So ExportList false with uneven result counts
                        // per well gives true. NAreas plates force it to true again, and without a
                        // plate the value from above stays.
                        if (measurementResults.First().Plate != null && measurementResults.First().Plate.PlateTemplate.Type != PlateTemplateType.NAreas)
                        {
                            // Keeps the current option when ExportList has a value, and otherwise
                            // uses false.
                            optionsList = reportType.ExportList.HasValue ? optionsList : false;

                            // a single wavelength measurement with spectral input, use the multiple cons flag for displaying
                            if (!optionsList)
                            {
                                optionsList = multipleCalcsInOneWell;
                            }
                        }
                        else if (measurementResults.First().Plate != null && measurementResults.First().Plate.PlateTemplate.Type == PlateTemplateType.NAreas)
                        {
                            // forced for a plate with ? Areas
                            optionsList = true;
                        }

                        // endpoint measurements
                        ResultEndPoint resultendpoint = new ResultEndPoint(sheet);
                        // The endpoint writer advances row by ref. It receives the recomputed
                        // option and the report type's XML data.
                        resultendpoint.ExtractEndPointData(session, ref row, tab, resultNode, measurementResults, optionsList, reportType.XmlData);
                    }
                    else if (!multiPointExportDone && resultNode.Calculation.Item.WavelengthInfo.WavelengthFormat == WavelengthFormat.SpectralScan)
                    {
                        // spectrum
                        ResultSpectral resultspectralcurve = new ResultSpectral(sheet);
                        // Spectral-scan items that matched none of the endpoint clauses are
                        // written as spectra, using the same uneven-count flag as the other
                        // spectrum calls.
                        resultspectralcurve.ExtractSpectrumData(session, row, tab, resultNode, measurementResults, reportType.ExportTimes, reportType.ExportRows, multipleCalcsInOneWell);
                    }
                }

                // autosize the width of the excel export
                // no dose curve because both parables may look ugly  
                AutoSizeExcel(session, sheet, resultNode, measurementResults, true);
            }
            else
            {
                // With no results, the text always goes to the sheet's first cell, whatever row
                // and tab were passed in.
                sheet[0, 0].Value = Reporting.CalculationNoResults;
            }

            // In one-sheet mode a blank spacer cell and then a range text are written below the
            // content. This comes on top of the range text that AutoSizeExcel already wrote for a
            // non-empty result list. The column part comes from Columns.Count + 1 and the row part
            // from Rows.Count + 2, both read after the spacer is written.
            if (onlyOneSheet)
            {
                // remove gridlines from excel sheet - not yet implemented in C1 framework
                sheet[sheet.Rows.Count + 1, 0].Value = " ";

                // write the printing area below the results, to fit all calculated results on one page
                string reportRange = string.Format(Reporting.ExcelAutoloadingRangeText, CommonHelpers.GetColumnName(sheet.Columns.Count + 1), sheet.Rows.Count + 2);
                sheet[sheet.Rows.Count + 1, 0].Value = reportRange;
            }
        }

        /// <summary>
        /// Create Results export
        /// </summary>
        /// <param name="session">current Session</param>
        /// <param name="reportType">current ReportType</param>
        /// <param name="doc">the C1ReportDocument</param>
        /// <param name="resultNode">the current result node</param>
        /// <param name="measurementResults">the measurement results</param>
        /// <param name="createCalculationMainHeader">Indicates that this calculation hasn't a parent which already contains a main header. Create one</param>
        /// <param name="row">row the header should be placed in</param>
        /// <param name="tab">tab the header should be placed in</param>
        public void CreateResultsExport(Session session, ReportExportType reportType, C1PrintDocument doc, ResultTreeNode resultNode, List<Results> measurementResults, bool createCalculationMainHeader, int row = 0, int tab = 0)
        {
            // Builds the print-document form as a sequence of RenderTables added to doc.Body.
            // There is one table for the report header, one for the calculation header and errors,
            // and one or more for the results. An empty result list adds nothing to the document.
            if (measurementResults.Count > 0)
            {
                RenderTable table;

                // Auto width and auto column sizing let the table size itself to its content
                // instead of a fixed width. Every table built in this method gets the same two
                // settings.
                table = new RenderTable(doc);
                table.Width = Unit.Auto;
                table.ColumnSizingMode = TableSizingModeEnum.Auto;

                string measurementStepName = string.Empty;
                if (measurementResults.First().MeasurementStep != null)
                {
                    measurementStepName = measurementResults.First().MeasurementStep.Name;
                }

                // with or without total calculation values
                bool optionsList = reportType.ExportList.Value;

                ResultsCommon resultsCommon = new ResultsCommon(table);

                // Only a block that starts the document (row 0) of a plain single-, multi- or
                // no-wavelength result starts on a new page. Multipoint, spectral and kinetic
                // items and the special step types follow the previous content directly. The break
                // is set on the header table, so header and results move to the new page together.
                if (row == 0 && !resultNode.Calculation.Item.IsMultipoint && !resultNode.Calculation.Item.IsSpectral && !resultNode.Calculation.Item.IsKinetic && resultNode.Step.Type != StepType.QcSettings && resultNode.Step.Type != StepType.DoseCurve && resultNode.Step.Type != StepType.StandardCurve && resultNode.Step.Type != StepType.Graph)
                {
                    if (resultNode.Calculation.Item.IsSingleWavelength || resultNode.Calculation.Item.IsMultiWavelength || resultNode.Calculation.Item.WavelengthInfo.HasNoWavelengths)
                    {
                        // create a pagebreak for single and dual wavelength measurements
                        table.BreakBefore = BreakEnum.Page;
                    }
                }

                // Here createCalculationMainHeader comes from the caller, and the last argument is
                // the first result's Calculation flag. The sheet overloads pass true and false for
                // these two.
                row = resultsCommon.CreateReportHeader(session, row, resultNode, measurementStepName, reportType, null, tab, createCalculationMainHeader, measurementResults.First().Calculation);

                // The header table is added before the calculation header is written, so it comes
                // first in the body.
                doc.Body.Children.Add(table);

                table = new RenderTable(doc);

                table.Width = Unit.Auto;
                table.ColumnSizingMode = TableSizingModeEnum.Auto;

                // Points ResultsCommon at the new table. The calculation header must be written
                // after this switch, or it would go into the header table already in the body.
                resultsCommon.Table = table;

                int graphColorItemStartRow = 0;
                row = resultsCommon.CreateReportCalculationHeader(row, measurementResults, ref graphColorItemStartRow, null, tab);

                // insert erros above the results
                if (resultNode.Calculation.Errors.Count > 0)
                {
                    // A blank row separates the calculation header from the errors. Each write at
                    // Rows.Count + 1 appends past the last row, and the lines below then refer to
                    // the written row as Rows.Count - 1. They span it over six columns and give it
                    // the error style.
                    table.Cells[table.Rows.Count + 1, tab].Text = " ";
                    foreach (var error in resultNode.Calculation.Errors)
                    {
                        if (measurementResults.First().StepType != StepType.StandardCurve && error.StepId == measurementResults.First().Step.Id)
                        {
                            table.Cells[table.Rows.Count + 1, tab].Text = error.Message;
                            table.Cells[table.Rows.Count - 1, tab].SpanCols = 6;
                            ResultBase.SetStyle(table, table.Rows.Count - 1, tab, ResultBase.ErrorStyle);
                        }
                    }
                }

                // not for the graph, it continues in the same table
                if (resultNode.Step.Type != StepType.Graph)
                {
                    // For every step type except graphs, the calculation header table is added
                    // here and the result writer gets a fresh table. A graph keeps writing into
                    // the header table, which is added only at the end.
                    doc.Body.Children.Add(table);

                    table = new RenderTable(doc);

                    table.Width = Unit.Auto;
                    table.ColumnSizingMode = TableSizingModeEnum.Auto;
                }

                // find out if there are multiple calculations per sample group/concentration per well - like it is done in VM4 for reaction kinetics ConcentrationsNAssays 
                bool multipleCalcsInOneWell = CheckIfMultipleCalcsInOneWell(measurementResults);

                // check before deeper checkout
                Step reductionCalculation = null;
                // As in the sheet export, the parent reduction step is looked up only for results
                // flagged as calculations.
                if (measurementResults.First().Calculation)
                {
                    reductionCalculation = ResultsCommon.FindParentReductionCalculation(resultNode);
                }

                if (resultNode.Step.Type == StepType.QcSettings)
                {
                    // quality controls
                    CalculationQC calculationQC = new CalculationQC(table);
                    // The QC writer works on the fresh result table, with the report type's XML
                    // data.
                    calculationQC.ExtractQCData(row, resultNode, measurementResults, reportType.XmlData);
                }
                else if (resultNode.Step.Type == StepType.DoseCurve)
                {
                    // dose curve
                    CalculationDoseCurve calculationDoseCurve = new CalculationDoseCurve(table);
                    // The dose curve is always written with true here, whereas the sheet export
                    // passes !onlyOneSheet.
                    calculationDoseCurve.ExtractCurveData(row, resultNode, measurementResults, true);
                }
                else if (resultNode.Step.Type == StepType.StandardCurve)
                {
                    // standard curve
                    List<SampleGroup> sampleGroups = ((StandardCurve)resultNode.Calculation).FitGroups.Where(x => x.Name.CompareTo("Default") != 0).OrderBy(x => x.Name).ToList();
                    // Keeps only the groups that have standard rows, so i counts written groups.
                    // This makes the last group known in advance, which the spacer rows below rely
                    // on.
                    List<SampleGroup> calcTabs = sampleGroups.Where(x => ((StandardCurve)resultNode.Calculation).StandardRows.ContainsKey(x.Id)).ToList();
                    for (int i = 0; i < calcTabs.Count; i++)
                    {
                        // The first group uses the fresh table created after the calculation
                        // header, and each later group gets its own new table. Later groups do not
                        // get a repeated calculation header in the document form.
                        var graphdata = ((StandardCurve)resultNode.Calculation).GraphData.SingleOrDefault(x => x.Key == calcTabs[i].Id);
                        if (i > 0)
                        {
                            // insert next header and new table
                            table = new RenderTable(doc);
                            table.Width = Unit.Auto;
                            table.ColumnSizingMode = TableSizingModeEnum.Auto;
                        }

                        // A group without matching graph data writes nothing, but its table is
                        // still added to the body below.
                        if ((object)graphdata != null)
                        {
                            CalculationStandardCurve calculationStandardCurve = new CalculationStandardCurve(table, session);
                            row = calculationStandardCurve.ExtractCurveData(row, resultNode, measurementResults, graphdata, calcTabs[i], reportType.XmlData, optionsList, true);
                        }

                        // Two blank rows follow every group except the last. The last group's
                        // table gets its spacer rows from the shared code after the dispatch,
                        // since it is still the current table then.
                        if (i < calcTabs.Count - 1)
                        {
                            // insert some empty lines temporary - pagebreak better - but only for PDF and XPS not for print 
                            table.Cells[table.Rows.Count + 1, tab].Text = " ";
                            table.Cells[table.Rows.Count + 1, tab].Text = " ";
                        }

                        // Every group's table, the last too, is added to the body once.
                        if (!doc.Body.Children.Contains(table))
                        {
                            doc.Body.Children.Add(table);
                        }
                    }
                }
                else if (resultNode.Step.Type == StepType.Graph)
                {
                    // graph
                    CalculationGraph calculationGraph = new CalculationGraph(table);
                    // The graph continues in the calculation header table and starts its colour
                    // items from the row that the calculation header reported.
                    calculationGraph.ExtractCurveData(row, resultNode, measurementResults, graphColorItemStartRow);
                }
                else if (resultNode.Calculation.Item.IsKinetic && resultNode.Step.Type != StepType.Dilution)
                {
                    if (resultNode.Calculation.Item.IsSingleWavelength || resultNode.Calculation.Item.IsMultiWavelength || resultNode.Calculation.Item.WavelengthInfo.HasNoWavelengths)
                    {
                        // kinetic assays single or multipoint  
                        ResultKineticEndPoint resultKinetic = new ResultKineticEndPoint(table);
                        // Kinetic items with single, multiple or no wavelengths go to the kinetic
                        // endpoint writer. Kinetic spectral items go to the spectrum writer with
                        // the uneven-count flag off.
                        resultKinetic.ExtractKineticEndPointData(session, row, tab, resultNode, measurementResults, reportType.ExportTimes, reportType.ExportRows, multipleCalcsInOneWell);
                    }
                    else if (resultNode.Calculation.Item.IsSpectral)
                    {
                        ResultSpectral resultspectralcurve = new ResultSpectral(table);

                        // kinetic spectrum 
                        resultspectralcurve.ExtractSpectrumData(session, row, tab, resultNode, measurementResults, reportType.ExportTimes, reportType.ExportRows, false);
                    }
                }
                else if (resultNode.Calculation.Item.IsSpectral)
                {
                    // evt. spectrum without any kinetic 
                    ResultSpectral resultspectralcurve = new ResultSpectral(table);
                    // Non-kinetic spectra pass the computed uneven-count flag.
                    resultspectralcurve.ExtractSpectrumData(session, row, tab, resultNode, measurementResults, reportType.ExportTimes, reportType.ExportRows, multipleCalcsInOneWell);
                }
                else
                {
                    // Stops the endpoint and spectral-scan writers below from running after the
                    // multipoint writer.
                    bool multiPointExportDone = false;
                    if (resultNode.Calculation.Item.IsSingleWavelength || resultNode.Calculation.Item.IsMultiWavelength || resultNode.Calculation.Item.WavelengthInfo.HasNoWavelengths)
                    {
                        // either single wavelength measurement
                        // or no wavelength measurement, so single or multipoint has to be checked
                        if (resultNode.Calculation.Item.IsMultipoint)
                        {
                            // multipoint reaction kinetics
                            ResultMultiPoint resultmultipoint = new ResultMultiPoint(table);
                            // The last argument here is true, where the sheet exports pass the
                            // report's ExportRows option.
                            resultmultipoint.ExtractMultiPointData(session, ref row, tab, resultNode, measurementResults, optionsList, reportType.ExportTimes, true);
                            multiPointExportDone = true;
                        }
                    }

                    // spectral measurement with reduction step to one absorbance value
                    // we need to check also is any parent reduction step is a calculation wavelengths
                    if (!multiPointExportDone &&
                        ((((resultNode.Calculation.Item.IsSingleWavelength || resultNode.Calculation.Item.IsMultiWavelength) ||
                        resultNode.Calculation.Item.WavelengthInfo.HasNoWavelengths) && !resultNode.Calculation.Item.IsMultipoint) ||
                        (resultNode.Calculation.Item.WavelengthInfo.WavelengthFormat == WavelengthFormat.SpectralScan &&
                        resultNode.Step is SpectralReductionStep &&
                        ((ReductionStep)resultNode.Step).CalculationType == CalculationType.Calculation) || 
                            (reductionCalculation != null && 
                                reductionCalculation.Type == StepType.Reduction && 
                                ((ReductionStep)reductionCalculation).CalculationType == CalculationType.Calculation && 
                                    resultNode.Calculation.Item.WavelengthInfo.WavelengthFormat == WavelengthFormat.SpectralScan)))
                    {
                        // On a non-NAreas plate, the option is read again from ExportList and, if
                        // false, replaced by multipleCalcsInOneWell. This overload never forces
                        // NAreas plates to true, so they keep the ExportList value read at the
                        // start.
                        if (measurementResults.First().Plate != null && measurementResults.First().Plate.PlateTemplate.Type != PlateTemplateType.NAreas)
                        {
                            // the options flag ExportList(mode Calculation values only) is specified by the user
                            optionsList = reportType.ExportList.Value;

                            // use the multiple cons flag for displaying measured wavelength if available
                            if (!optionsList)
                            {
                                optionsList = multipleCalcsInOneWell;
                            }
                        }

                        // endpoint measurements
                        ResultEndPoint resultendpoint = new ResultEndPoint(table);

                        // The endpoint writer advances row by ref within the current table.
                        resultendpoint.ExtractEndPointData(session, ref row, tab, resultNode, measurementResults, optionsList, reportType.XmlData);
                    }
                    else if (!multiPointExportDone && resultNode.Calculation.Item.WavelengthInfo.WavelengthFormat == WavelengthFormat.SpectralScan)
                    {
                        // spectrum
                        ResultSpectral resultspectralcurve = new ResultSpectral(table);
                        // Spectral-scan items that did not qualify as endpoint results are written
                        // as spectra.
                        resultspectralcurve.ExtractSpectrumData(session, row, tab, resultNode, measurementResults, reportType.ExportTimes, reportType.ExportRows, multipleCalcsInOneWell);
                    }
                }

                // insert some empty lines temporary - pagebreak better - but only for PDF and XPS not for print 
                table.Cells[table.Rows.Count + 1, tab].Text = " ";
                // Two blank rows close every result block, so consecutive nodes are separated in
                // the document.
                table.Cells[table.Rows.Count + 1, tab].Text = " ";

                // Standard-curve tables were added inside their loop. Every other branch's current
                // table, including the graph's header table, is added here.
                if (resultNode.Step.Type != StepType.StandardCurve)
                {
                    doc.Body.Children.Add(table);
                }
            }
        }

        /// <summary>
        /// Create Results export
        /// </summary>
        /// <param name="session">current Session</param>
        /// <param name="writer">xml writer</param>
        /// <param name="reportType">current ReportType</param>
        /// <param name="resultNode">the current result node</param>
        /// <param name="measurementResults">the measurement results</param>
        public void CreateResultsExport(Session session, XmlWriter writer, ReportExportType reportType, ResultTreeNode resultNode, List<Results> measurementResults)
        {
            // Writes one ResultStep element named after the step, and always closes it at the end,
            // so the element stays balanced with or without results.
            Step reductionCalculation = null;
            writer.WriteStartElement("ResultStep");
            writer.WriteAttributeString("name", resultNode.Step.Name);
            if (measurementResults.Count > 0)
            {
                if (measurementResults.First().Calculation)
                {
                    reductionCalculation = ResultsCommon.FindParentReductionCalculation(resultNode);
                }

                // The XML calculation header is written directly to the writer, before any error
                // elements.
                ResultsCommon.CreateXMLReportCalculationHeader(writer, measurementResults);

                // in kinetic assays we can check, if there are multiple calculations per well
                bool multipleCalcsInOneWell = CheckIfMultipleCalcsInOneWell(measurementResults);

                // Errors become error elements with the message as text, under the same step-id
                // and standard-curve rule as the sheet and document exports.
                foreach (var error in resultNode.Calculation.Errors)
                {
                    if (measurementResults.First().StepType != StepType.StandardCurve && error.StepId == measurementResults.First().Step.Id)
                    {
                        writer.WriteElementString("error", error.Message);
                    }
                }

                // Dispatch order here is QC, dose curve, graph (only an error element, since
                // graphs are not exported to XML), standard curve, kinetic, spectral, endpoint,
                // multipoint, then spectral scan. Because the endpoint test comes before the
                // multipoint one, a multipoint item reaches the multipoint writer only when
                // neither spectral-scan clause of the endpoint test matches.
                if (resultNode.Step.Type == StepType.QcSettings)
                {
                    // quality controls
                    CalculationQC calculationQC = new CalculationQC(null);
                    // Built with no target sheet, because this overload writes only through the
                    // XML writer.
                    calculationQC.ExtractQCData(writer, resultNode, measurementResults);
                }
                else if (resultNode.Step.Type == StepType.DoseCurve)
                {
                    // dose curve
                    CalculationDoseCurveXml calculationDoseCurve = new CalculationDoseCurveXml();
                    calculationDoseCurve.ExtractCurveData(writer, resultNode, measurementResults);
                }
                else if (resultNode.Step.Type == StepType.Graph)
                {
                    // graph 
                    writer.WriteElementString("error", "graph cannot be exported to xml");
                }
                else if (resultNode.Step.Type == StepType.StandardCurve)
                {
                    // standard curve
                    int sheetCounter = 0;
                    // Unlike the sheet and document exports, every non-Default group is written,
                    // whether or not it has standard rows. There is no fallback for an empty list,
                    // so a curve with only the Default group gets just the step header.
                    List<SampleGroup> sampleGroups = ((StandardCurve)resultNode.Calculation).FitGroups.Where(x => x.Name.CompareTo("Default") != 0).OrderBy(x => x.Name).ToList();
                    foreach (SampleGroup calcTab in sampleGroups)
                    {
                        // The calculation header element is repeated before every group after the
                        // first. It sits outside the SampleGroup elements.
                        if (sheetCounter > 0)
                        {
                            // insert next header and new table
                            ResultsCommon.CreateXMLReportCalculationHeader(writer, measurementResults);
                        }

                        // Each group's curve data is wrapped in a SampleGroup element that carries
                        // the group name.
                        writer.WriteStartElement("SampleGroup");
                        writer.WriteAttributeString("name", calcTab.Name);

                        CalculationStandardCurveXml calculationStandardCurve = new CalculationStandardCurveXml();
                        calculationStandardCurve.ExtractCurveData(writer, resultNode, measurementResults, calcTab);
                        // Closes the SampleGroup element before the next group's header or group
                        // begins.
                        writer.WriteEndElement();

                        sheetCounter++;
                    }
                }
                else if (resultNode.Calculation.Item.IsKinetic && resultNode.Step.Type != StepType.Dilution)
                {
                    // Kinetic items with single, multiple or no wavelengths use the static kinetic
                    // endpoint XML writer. Kinetic spectra use the spectrum XML writer with the
                    // uneven-count flag off.
                    if (resultNode.Calculation.Item.IsSingleWavelength || resultNode.Calculation.Item.IsMultiWavelength || resultNode.Calculation.Item.WavelengthInfo.HasNoWavelengths)
                    {
                        // kinetic single assays and multipont measurements 
                        ResultKineticEndPointXml.ExtractKineticEndPointData(session, writer, resultNode, measurementResults, multipleCalcsInOneWell);
                    }
                    else if (resultNode.Calculation.Item.IsSpectral)
                    {
                        ResultSpectralXml.ExtractSpectrumData(session, writer, resultNode, measurementResults, false);
                    }   
                }
                else if (resultNode.Calculation.Item.IsSpectral)
                {
                    // point spectra
                    ResultSpectralXml.ExtractSpectrumData(session, writer, resultNode, measurementResults, multipleCalcsInOneWell);
                }
                else if ((((resultNode.Calculation.Item.IsSingleWavelength || resultNode.Calculation.Item.IsMultiWavelength) ||
                        resultNode.Calculation.Item.WavelengthInfo.HasNoWavelengths) && !resultNode.Calculation.Item.IsMultipoint) ||
                        (resultNode.Calculation.Item.WavelengthInfo.WavelengthFormat == WavelengthFormat.SpectralScan &&
                        resultNode.Step is SpectralReductionStep &&
                        ((ReductionStep)resultNode.Step).CalculationType == CalculationType.Calculation) || 
                        (reductionCalculation != null &&
                        reductionCalculation.Type == StepType.Reduction &&
                        ((ReductionStep)reductionCalculation).CalculationType == CalculationType.Calculation && 
                        resultNode.Calculation.Item.WavelengthInfo.WavelengthFormat == WavelengthFormat.SpectralScan))
                {
                    // spectral measurement with reduction step to one absorbance value
                    // we need to check also is any parent reduction step is a calculation wavelengths
                    // endpoint measurements
                    ResultEndPointXml.ExtractEndPointData(session, writer, resultNode, measurementResults);
                }
                else if ((resultNode.Calculation.Item.IsSingleWavelength || resultNode.Calculation.Item.IsMultiWavelength || resultNode.Calculation.Item.WavelengthInfo.HasNoWavelengths) &&
                        resultNode.Calculation.Item.IsMultipoint)
                {
                    // multipoint reaction kinetics
                    ResultMultiPointXml.ExtractMultiPointData(session, writer, resultNode, measurementResults);
                }
                else if (resultNode.Calculation.Item.WavelengthInfo.WavelengthFormat == WavelengthFormat.SpectralScan)
                {
                    // point spectra
                    ResultSpectralXml.ExtractSpectrumData(session, writer, resultNode, measurementResults, multipleCalcsInOneWell);
                }
            }
            else
            {
                // With no results, an empty Results element with count 0 is written inside
                // ResultStep.
                writer.WriteStartElement("Results");
                writer.WriteAttributeString("count", "0");
                writer.WriteEndElement();
            }

            // Closes ResultStep, in every case.
            writer.WriteEndElement();
        }
        #endregion

        /// <summary>
        /// Create Results export
        /// </summary>
        /// <param name="session">current Session</param>
        /// <param name="reportType">current ReportType</param>
        /// <param name="sheet">excel sheet</param>
        /// <param name="resultNode">the current result node</param>
        /// <param name="measurementResults">the measurement results</param>
        /// <param name="rowTop">top row of the area</param>
        /// <param name="tabLeft">left tab of the area</param>
        /// <param name="rowBottom">bottom row of the area</param>
        /// <param name="tabRight">right tab of the area</param>
        /// <returns>true if the result could be exported, otherwise false</returns>
        public bool TryCreateResultsExportToArea(Session session, ReportExportType reportType, XLSheet sheet, ResultTreeNode resultNode, List<Results> measurementResults, int rowTop, int tabLeft, int rowBottom, int tabRight)
        {
            // Keeps the requested top row, since rowTop itself moves down as content is written.
            // Every bounds check compares the topmost row against this saved value.
            int rowInput = rowTop;
            // The whole rectangle is emptied first. A later false return leaves whatever was
            // written up to that point in the sheet, and nothing is rolled back.
            this.ClearArea(sheet, rowTop, tabLeft, rowBottom, tabRight);          

            if (measurementResults.Count > 0)
            {
                string measurementStepName = string.Empty;
                if (measurementResults.First().MeasurementStep != null)
                {
                    measurementStepName = measurementResults.First().MeasurementStep.Name;
                }

                ResultsCommon resultsCommon = new ResultsCommon(sheet);

                int graphColorItemStartRow = 0;
                rowTop = resultsCommon.CreateReportHeader(session, rowTop, resultNode, measurementStepName, reportType, null, tabLeft, true, false);
                rowTop = resultsCommon.CreateReportCalculationHeader(rowTop, measurementResults, ref graphColorItemStartRow, null, tabLeft);

                // Each writer exposes RowTopmost, ColLeftmost, RowBottommost and ColRightmost. The
                // export fails as soon as these reach outside rows rowInput to rowBottom or
                // columns tabLeft to tabRight, all bounds inclusive. For example, an area of rows
                // 10 to 30 fails if the header's bottom row is 31.
                if (resultsCommon.RowTopmost < rowInput || resultsCommon.ColLeftmost < tabLeft || resultsCommon.RowBottommost > rowBottom || resultsCommon.ColRightmost > tabRight)
                {
                    return false;
                }

                foreach (var error in resultNode.Calculation.Errors)
                {
                    if (measurementResults.First().StepType != StepType.StandardCurve && error.StepId == measurementResults.First().Step.Id)
                    {
                        // Errors are written from rowTop at the area's left column. These rows are
                        // not checked themselves; only the writers that follow are.
                        sheet[rowTop, tabLeft].Value = error.Message;
                        ResultBase.SetStyle(sheet, rowTop, tabLeft, ResultBase.ErrorStyle);
                        rowTop++;
                    }
                }

                // find out if there are multiple calculations per sample group/concentration per well - like it is done in VM4 for reaction kinetics ConcentrationsNAssays 
                bool multipleCalcsInOneWell = CheckIfMultipleCalcsInOneWell(measurementResults);

                // with or without total calculation values
                bool optionsList = reportType.ExportList.Value;
                Step reductionCalculation = null;
                if (measurementResults.First().Calculation)
                {
                    reductionCalculation = ResultsCommon.FindParentReductionCalculation(resultNode);
                }

                // forced for a plate with ? Areas
                if (measurementResults.First().Plate != null && measurementResults.First().Plate.PlateTemplate.Type == PlateTemplateType.NAreas)
                {
                    optionsList = true;
                }

                // Same dispatch as the full sheet export, with a bounds check after each writer.
                // The graph and standard-curve branches return true directly, so they skip column
                // sizing at the end. The graph's extents are not checked at all.
                if (resultNode.Step.Type == StepType.QcSettings)
                {
                    // quality controls
                    CalculationQC calculationQC = new CalculationQC(sheet);
                    // The QC writer gets tabLeft so it starts at the area's left edge, and its
                    // reported extents decide the result.
                    calculationQC.ExtractQCData(rowTop, resultNode, measurementResults, reportType.XmlData, tabLeft);
                    if (calculationQC.RowTopmost < rowInput || calculationQC.ColLeftmost < tabLeft || calculationQC.RowBottommost > rowBottom || calculationQC.ColRightmost > tabRight)
                    {
                        return false;
                    }
                }
                else if (resultNode.Step.Type == StepType.DoseCurve)
                {
                    // dose curve
                    CalculationDoseCurve calculationDoseCurve = new CalculationDoseCurve(sheet);

                    // rename sheetname and hide not needed rows  
                    calculationDoseCurve.ExtractCurveData(rowTop, resultNode, measurementResults, false, tabLeft);
                    // Here the dose curve is written with false. The EPPlus overload passes true
                    // and limits the area first.
                    if (calculationDoseCurve.RowTopmost < rowInput || calculationDoseCurve.ColLeftmost < tabLeft || calculationDoseCurve.RowBottommost > rowBottom || calculationDoseCurve.ColRightmost > tabRight)
                    {
                        return false;
                    }
                }
                else if (resultNode.Step.Type == StepType.Graph)
                {
                    // graph
                    CalculationGraph calculationGraph = new CalculationGraph(sheet);

                    // rename sheetname and hide not needed rows  
                    calculationGraph.ExtractCurveData(rowTop, resultNode, measurementResults, graphColorItemStartRow, tabLeft);

                    // yes here it is allowed that the x-axis beginning cannot be displayed
                    return true;
                }
                else if (resultNode.Step.Type == StepType.StandardCurve)
                {
                    int sheetCounter = 0;

                    // Same group selection and order as the full export. Every group is written at
                    // tabLeft into this sheet, with a new calculation header for each handled
                    // group after the first.
                    List<SampleGroup> fitGroups = ((StandardCurve)resultNode.Calculation).FitGroups.Where(x => x.Name.CompareTo("Default") != 0).OrderBy(x => x.Name).ToList();
                    foreach (SampleGroup sampleGroup in fitGroups)
                    {                        
                        if (((StandardCurve)resultNode.Calculation).StandardRows.ContainsKey(sampleGroup.Id))
                        {
                            if (sheetCounter > 0)
                            {
                                // insert next header and new table
                                rowTop = resultsCommon.CreateReportCalculationHeader(rowTop, measurementResults, ref graphColorItemStartRow, null, tabLeft);
                                // The repeated header is checked on its own, before the group's
                                // curve is written.
                                if (resultsCommon.RowTopmost < rowInput || resultsCommon.ColLeftmost < tabLeft || resultsCommon.RowBottommost > rowBottom || resultsCommon.ColRightmost > tabRight)
                                {
                                    return false;
                                }
                            }

                            var graphdata = ((StandardCurve)resultNode.Calculation).GraphData.SingleOrDefault(x => x.Key == sampleGroup.Id);
                            // Groups without graph data write nothing but still advance
                            // sheetCounter, so the next group gets a header.
                            if ((object)graphdata != null)
                            {
                                CalculationStandardCurve calculationStandardCurve = new CalculationStandardCurve(sheet, session);
                                // The returned row places the next group's header below this one.
                                rowTop = calculationStandardCurve.ExtractCurveData(rowTop, resultNode, measurementResults, graphdata, sampleGroup, reportType.XmlData, optionsList, true, tabLeft);
                                if (calculationStandardCurve.RowTopmost < rowInput || calculationStandardCurve.ColLeftmost < tabLeft || calculationStandardCurve.RowBottommost > rowBottom || calculationStandardCurve.ColRightmost > tabRight)
                                {
                                    return false;
                                }
                            }

                            sheetCounter++;
                        }
                    }

                    // In case we have a standard curve with one standard, the above loop will not be entered due to the "Default" Sample Group.
                    // So we have to copy the data here. 
                    if ((fitGroups.Count == 0) && (((StandardCurve)resultNode.Calculation).StandardRows.Count > 0))
                    {
                        // The single-standard fallback writes into this sheet at tabLeft without
                        // renaming it, unlike the full export.
                        CalculationStandardCurve calculationStandardCurve = new CalculationStandardCurve(sheet, session);
                        calculationStandardCurve.ExtractCurveData(rowTop, resultNode, measurementResults, reportType.XmlData, optionsList, true, tabLeft);
                        if (calculationStandardCurve.RowTopmost < rowInput || calculationStandardCurve.ColLeftmost < tabLeft || calculationStandardCurve.RowBottommost > rowBottom || calculationStandardCurve.ColRightmost > tabRight)
                        {
                            return false;
                        }
                    }

                    // yes here it is allowed that the x-axis beginning cannot be displayed
                    return true;
                }
                else if (resultNode.Calculation.Item.IsKinetic && resultNode.Step.Type != StepType.Dilution)
                {
                    if (resultNode.Calculation.Item.IsSingleWavelength || resultNode.Calculation.Item.IsMultiWavelength || resultNode.Calculation.Item.WavelengthInfo.HasNoWavelengths)
                    {
                        // kinetic single assay    
                        ResultKineticEndPoint resultKinetic = new ResultKineticEndPoint(sheet);
                        // The kinetic and spectrum writers take rowTop by value, so only their
                        // extents are checked afterwards.
                        resultKinetic.ExtractKineticEndPointData(session, rowTop, tabLeft, resultNode, measurementResults, reportType.ExportTimes, reportType.ExportRows, multipleCalcsInOneWell);

                        if (resultKinetic.RowTopmost < rowInput || resultKinetic.ColLeftmost < tabLeft || resultKinetic.RowBottommost > rowBottom || resultKinetic.ColRightmost > tabRight)
                        {
                            return false;
                        }
                    }
                    else if (resultNode.Calculation.Item.IsSpectral)
                    {
                        ResultSpectral resultspectralcurve = new ResultSpectral(sheet);

                        // kinetic spectrum 
                        resultspectralcurve.ExtractSpectrumData(session, rowTop, tabLeft, resultNode, measurementResults, reportType.ExportTimes, reportType.ExportRows, false);
                        if (resultspectralcurve.RowTopmost < rowInput || resultspectralcurve.ColLeftmost < tabLeft || resultspectralcurve.RowBottommost > rowBottom || resultspectralcurve.ColRightmost > tabRight)
                        {
                            return false;
                        }
                    }
                }
                else if (resultNode.Calculation.Item.IsSpectral)
                {
                    // evt. spectrum without any kinetic 
                    ResultSpectral resultspectralcurve = new ResultSpectral(sheet);
                    resultspectralcurve.ExtractSpectrumData(session, rowTop, tabLeft, resultNode, measurementResults, reportType.ExportTimes, reportType.ExportRows, multipleCalcsInOneWell);
                    if (resultspectralcurve.RowTopmost < rowInput || resultspectralcurve.ColLeftmost < tabLeft || resultspectralcurve.RowBottommost > rowBottom || resultspectralcurve.ColRightmost > tabRight)
                    {
                        return false;
                    }
                }
                else
                {
                    bool multiPointExportDone = false;
                    if (resultNode.Calculation.Item.IsSingleWavelength || resultNode.Calculation.Item.IsMultiWavelength || resultNode.Calculation.Item.WavelengthInfo.HasNoWavelengths)
                    {
                        // either single wavelength measurement
                        // or no wavelength measurment, so single or multipoint has to be checked
                        if (resultNode.Calculation.Item.IsMultipoint)
                        {
                            // multipoint reaction kinetics
                            ResultMultiPoint resultmultipoint = new ResultMultiPoint(sheet);
                            // rowTop is passed by ref. The multipoint writer's extents are checked
                            // before the endpoint and spectral-scan tests are skipped.
                            resultmultipoint.ExtractMultiPointData(session, ref rowTop, tabLeft, resultNode, measurementResults, optionsList, reportType.ExportTimes, reportType.ExportRows);
                            if (resultmultipoint.RowTopmost < rowInput || resultmultipoint.ColLeftmost < tabLeft || resultmultipoint.RowBottommost > rowBottom || resultmultipoint.ColRightmost > tabRight)
                            {
                                return false;
                            }

                            multiPointExportDone = true;
                        }
                    }

                    // spectral measurement with reduction step to one absorbance value
                    // we need to check also is any parent reduction step is a calculation wavelengths
                    if (!multiPointExportDone &&
                        ((((resultNode.Calculation.Item.IsSingleWavelength || resultNode.Calculation.Item.IsMultiWavelength) ||
                        resultNode.Calculation.Item.WavelengthInfo.HasNoWavelengths) && !resultNode.Calculation.Item.IsMultipoint) ||
                        (resultNode.Calculation.Item.WavelengthInfo.WavelengthFormat == WavelengthFormat.SpectralScan &&
                        resultNode.Step is SpectralReductionStep &&
                        ((ReductionStep)resultNode.Step).CalculationType == CalculationType.Calculation) || 
                        (reductionCalculation != null && 
                            reductionCalculation.Type == StepType.Reduction && 
                            ((ReductionStep)reductionCalculation).CalculationType == CalculationType.Calculation && 
                            resultNode.Calculation.Item.WavelengthInfo.WavelengthFormat == WavelengthFormat.SpectralScan)))
                    {
                        // Same recomputation of the list option as in the full sheet export. It
                        // falls back to the uneven-count flag when ExportList gives false, and
                        // forces true on NAreas plates.
                        if (measurementResults.First().Plate != null && measurementResults.First().Plate.PlateTemplate.Type != PlateTemplateType.NAreas)
                        {
                            optionsList = reportType.ExportList.HasValue ? optionsList : false;

                            // a single wavelength measurement with spectral input, use the multiple cons flag for displaying
                            if (!optionsList)
                            {
                                optionsList = multipleCalcsInOneWell;
                            }
                        }
                        else if (measurementResults.First().Plate != null && measurementResults.First().Plate.PlateTemplate.Type == PlateTemplateType.NAreas)
                        {
                            // forced for a plate with ? Areas
                            optionsList = true;
                        }

                        // endpoint measurements
                        ResultEndPoint resultendpoint = new ResultEndPoint(sheet);
                        // The endpoint writer advances rowTop by ref. Its extents must stay inside
                        // the area.
                        resultendpoint.ExtractEndPointData(session, ref rowTop, tabLeft, resultNode, measurementResults, optionsList, reportType.XmlData);

                        if (resultendpoint.RowTopmost < rowInput || resultendpoint.ColLeftmost < tabLeft || resultendpoint.RowBottommost > rowBottom || resultendpoint.ColRightmost > tabRight)
                        {
                            return false;
                        }
                    }
                    else if (!multiPointExportDone && resultNode.Calculation.Item.WavelengthInfo.WavelengthFormat == WavelengthFormat.SpectralScan)
                    {
                        // spectrum
                        ResultSpectral resultspectralcurve = new ResultSpectral(sheet);
                        resultspectralcurve.ExtractSpectrumData(session, rowTop, tabLeft, resultNode, measurementResults, reportType.ExportTimes, reportType.ExportRows, multipleCalcsInOneWell);
                        if (resultspectralcurve.RowTopmost < rowInput || resultspectralcurve.ColLeftmost < tabLeft || resultspectralcurve.RowBottommost > rowBottom || resultspectralcurve.ColRightmost > tabRight)
                        {
                            return false;
                        }
                    }
                }
            }
            else
            {
                // The no-results text goes to the area's top-left cell, which ClearArea just
                // emptied, and the export still counts as successful.
                sheet[rowTop, tabLeft].Value = Reporting.CalculationNoResults;
            }

            // autosize the width of the excel export
            // no dose curve because both parables may look ugly  
            AutoSizeExcel(session, sheet, resultNode, measurementResults, false);

            // Reached by the empty case and by every branch that does not return early. All of
            // these pass through column sizing without the range text.
            return true;
        }

        /// <summary>
        /// Create Results export
        /// </summary>
        /// <param name="session">current Session</param>
        /// <param name="reportType">current ReportType</param>
        /// <param name="sheet">excel sheet</param>
        /// <param name="resultNode">the current result node</param>
        /// <param name="measurementResults">the measurement results</param>
        /// <param name="rowTop">top row of the area</param>
        /// <param name="tabLeft">left tab of the area</param>
        /// <param name="rowBottom">bottom row of the area</param>
        /// <param name="tabRight">right tab of the area</param>
        /// <returns>true if the result could be exported, otherwise false</returns>
        public bool TryCreateResultsExportToArea(Session session, ReportExportType reportType, ExcelWorksheet sheet, ResultTreeNode resultNode, List<Results> measurementResults, int rowTop, int tabLeft, int rowBottom, int tabRight)
        {
            int rowInput = rowTop;
            // Same flow as the C1 area export, for an EPPlus worksheet. The dose curve, graph and
            // standard-curve writers are also given the area with SetMaxArea before they write,
            // and this overload does no column sizing.
            this.ClearArea(sheet, rowTop, tabLeft, rowBottom, tabRight);

            if (measurementResults.Count > 0)
            {
                string measurementStepName = string.Empty;
                if (measurementResults.First().MeasurementStep != null)
                {
                    measurementStepName = measurementResults.First().MeasurementStep.Name;
                }

                ResultsCommon resultsCommon = new ResultsCommon(sheet);

                int graphColorItemStartRow = 0;
                rowTop = resultsCommon.CreateReportHeader(session, rowTop, resultNode, measurementStepName, reportType, null, tabLeft, true, false);
                rowTop = resultsCommon.CreateReportCalculationHeader(rowTop, measurementResults, ref graphColorItemStartRow, null, tabLeft);

                // Header extents are checked against the saved top row and the area bounds before
                // anything else is written.
                if (resultsCommon.RowTopmost < rowInput || resultsCommon.ColLeftmost < tabLeft || resultsCommon.RowBottommost > rowBottom || resultsCommon.ColRightmost > tabRight)
                {
                    return false;
                }

                foreach (var error in resultNode.Calculation.Errors)
                {
                    if (measurementResults.First().StepType != StepType.StandardCurve && error.StepId == measurementResults.First().Step.Id)
                    {
                        sheet.Cells[rowTop, tabLeft].Value = error.Message;
                        // The error style is applied to the EPPlus cell range itself, unlike the
                        // C1 overload, which passes sheet, row and column.
                        ResultBase.SetStyle(sheet.Cells[rowTop, tabLeft], ResultBase.ErrorStyle);
                        rowTop++;
                    }
                }

                // find out if there are multiple calculations per sample group/concentration per well - like it is done in VM4 for reaction kinetics ConcentrationsNAssays 
                bool multipleCalcsInOneWell = CheckIfMultipleCalcsInOneWell(measurementResults);

                // with or without total calculation values
                bool optionsList = reportType.ExportList.Value;
                Step reductionCalculation = null;
                if (measurementResults.First().Calculation)
                {
                    reductionCalculation = ResultsCommon.FindParentReductionCalculation(resultNode);
                }

                // forced for a plate with ? Areas
                if (measurementResults.First().Plate != null && measurementResults.First().Plate.PlateTemplate.Type == PlateTemplateType.NAreas)
                {
                    optionsList = true;
                }

                if (resultNode.Step.Type == StepType.QcSettings)
                {
                    // quality controls
                    CalculationQC calculationQC = new CalculationQC(sheet);
                    calculationQC.ExtractQCData(rowTop, resultNode, measurementResults, reportType.XmlData, tabLeft);
                    if (calculationQC.RowTopmost < rowInput || calculationQC.ColLeftmost < tabLeft || calculationQC.RowBottommost > rowBottom || calculationQC.ColRightmost > tabRight)
                    {
                        return false;
                    }
                }
                else if (resultNode.Step.Type == StepType.DoseCurve)
                {
                    // dose curve
                    CalculationDoseCurve calculationDoseCurve = new CalculationDoseCurve(sheet);
                    // Limits the dose curve writer to the area before writing. The dose curve is
                    // then written with true, unlike the C1 area export.
                    calculationDoseCurve.SetMaxArea(rowTop, tabLeft, rowBottom, tabRight);

                    // rename sheetname and hide not needed rows  
                    calculationDoseCurve.ExtractCurveData(rowTop, resultNode, measurementResults, true, tabLeft);
                    if (calculationDoseCurve.RowTopmost < rowInput || calculationDoseCurve.ColLeftmost < tabLeft || calculationDoseCurve.RowBottommost > rowBottom || calculationDoseCurve.ColRightmost > tabRight)
                    {
                        return false;
                    }
                }
                else if (resultNode.Step.Type == StepType.Graph)
                {
                    // graph
                    CalculationGraph calculationGraph = new CalculationGraph(sheet);
                    // The graph writer is limited by SetMaxArea, and the method returns true
                    // without checking its extents.
                    calculationGraph.SetMaxArea(rowTop, tabLeft, rowBottom, tabRight);

                    // rename sheetname and hide not needed rows  
                    calculationGraph.ExtractCurveData(rowTop, resultNode, measurementResults, graphColorItemStartRow, tabLeft);

                    // yes here it is allowed that the x-axis beginning cannot be displayed
                    return true;
                }
                else if (resultNode.Step.Type == StepType.StandardCurve)
                {
                    int sheetCounter = 0;

                    List<SampleGroup> fitGroups = ((StandardCurve)resultNode.Calculation).FitGroups.Where(x => x.Name.CompareTo("Default") != 0).OrderBy(x => x.Name).ToList();
                    foreach (SampleGroup sampleGroup in fitGroups)
                    {
                        if (((StandardCurve)resultNode.Calculation).StandardRows.ContainsKey(sampleGroup.Id))
                        {
                            if (sheetCounter > 0)
                            {
                                // insert next header and new table
                                rowTop = resultsCommon.CreateReportCalculationHeader(rowTop, measurementResults, ref graphColorItemStartRow, null, tabLeft);
                                if (resultsCommon.RowTopmost < rowInput || resultsCommon.ColLeftmost < tabLeft || resultsCommon.RowBottommost > rowBottom || resultsCommon.ColRightmost > tabRight)
                                {
                                    return false;
                                }
                            }

                            var graphdata = ((StandardCurve)resultNode.Calculation).GraphData.SingleOrDefault(x => x.Key == sampleGroup.Id);
                            if ((object)graphdata != null)
                            {
                                CalculationStandardCurve calculationStandardCurve = new CalculationStandardCurve(sheet, session);
                                // Each group's writer is limited to the whole area, not to the
                                // rows left below rowTop.
                                calculationStandardCurve.SetMaxArea(rowTop, tabLeft, rowBottom, tabRight);
                                rowTop = calculationStandardCurve.ExtractCurveData(rowTop, resultNode, measurementResults, graphdata, sampleGroup, reportType.XmlData, optionsList, true, tabLeft);
                                if (calculationStandardCurve.RowTopmost < rowInput || calculationStandardCurve.ColLeftmost < tabLeft || calculationStandardCurve.RowBottommost > rowBottom || calculationStandardCurve.ColRightmost > tabRight)
                                {
                                    return false;
                                }
                            }

                            sheetCounter++;
                        }
                    }

                    // In case we have a standard curve with one standard, the above loop will not be entered due to the "Default" Sample Group.
                    // So we have to copy the data here. 
                    if ((fitGroups.Count == 0) && (((StandardCurve)resultNode.Calculation).StandardRows.Count > 0))
                    {
                        CalculationStandardCurve calculationStandardCurve = new CalculationStandardCurve(sheet, session);
                        // The single-standard fallback is limited to the area in the same way and
                        // written at tabLeft.
                        calculationStandardCurve.SetMaxArea(rowTop, tabLeft, rowBottom, tabRight);
                        calculationStandardCurve.ExtractCurveData(rowTop, resultNode, measurementResults, reportType.XmlData, optionsList, true, tabLeft);
                        if (calculationStandardCurve.RowTopmost < rowInput || calculationStandardCurve.ColLeftmost < tabLeft || calculationStandardCurve.RowBottommost > rowBottom || calculationStandardCurve.ColRightmost > tabRight)
                        {
                            return false;
                        }
                    }

                    // yes here it is allowed that the x-axis beginning cannot be displayed
                    return true;
                }
                else if (resultNode.Calculation.Item.IsKinetic && resultNode.Step.Type != StepType.Dilution)
                {
                    if (resultNode.Calculation.Item.IsSingleWavelength || resultNode.Calculation.Item.IsMultiWavelength || resultNode.Calculation.Item.WavelengthInfo.HasNoWavelengths)
                    {
                        // kinetic single assay    
                        ResultKineticEndPoint resultKinetic = new ResultKineticEndPoint(sheet);
                        // rowTop is passed by value, so only the kinetic writer's extents are
                        // checked.
                        resultKinetic.ExtractKineticEndPointData(session, rowTop, tabLeft, resultNode, measurementResults, reportType.ExportTimes, reportType.ExportRows, multipleCalcsInOneWell);

                        if (resultKinetic.RowTopmost < rowInput || resultKinetic.ColLeftmost < tabLeft || resultKinetic.RowBottommost > rowBottom || resultKinetic.ColRightmost > tabRight)
                        {
                            return false;
                        }
                    }
                    else if (resultNode.Calculation.Item.IsSpectral)
                    {
                        ResultSpectral resultspectralcurve = new ResultSpectral(sheet);

                        // kinetic spectrum 
                        resultspectralcurve.ExtractSpectrumData(session, rowTop, tabLeft, resultNode, measurementResults, reportType.ExportTimes, reportType.ExportRows, false);
                        if (resultspectralcurve.RowTopmost < rowInput || resultspectralcurve.ColLeftmost < tabLeft || resultspectralcurve.RowBottommost > rowBottom || resultspectralcurve.ColRightmost > tabRight)
                        {
                            return false;
                        }
                    }
                }
                else if (resultNode.Calculation.Item.IsSpectral)
                {
                    // evt. spectrum without any kinetic 
                    ResultSpectral resultspectralcurve = new ResultSpectral(sheet);
                    resultspectralcurve.ExtractSpectrumData(session, rowTop, tabLeft, resultNode, measurementResults, reportType.ExportTimes, reportType.ExportRows, multipleCalcsInOneWell);
                    if (resultspectralcurve.RowTopmost < rowInput || resultspectralcurve.ColLeftmost < tabLeft || resultspectralcurve.RowBottommost > rowBottom || resultspectralcurve.ColRightmost > tabRight)
                    {
                        return false;
                    }
                }
                else
                {
                    bool multiPointExportDone = false;
                    if (resultNode.Calculation.Item.IsSingleWavelength || resultNode.Calculation.Item.IsMultiWavelength || resultNode.Calculation.Item.WavelengthInfo.HasNoWavelengths)
                    {
                        // either single wavelength measurement
                        // or no wavelength measurment, so single or multipoint has to be checked
                        if (resultNode.Calculation.Item.IsMultipoint)
                        {
                            // multipoint reaction kinetics
                            ResultMultiPoint resultmultipoint = new ResultMultiPoint(sheet);
                            // rowTop is passed by ref. When the multipoint writer has run, the
                            // endpoint and spectral-scan writers are skipped.
                            resultmultipoint.ExtractMultiPointData(session, ref rowTop, tabLeft, resultNode, measurementResults, optionsList, reportType.ExportTimes, reportType.ExportRows);
                            if (resultmultipoint.RowTopmost < rowInput || resultmultipoint.ColLeftmost < tabLeft || resultmultipoint.RowBottommost > rowBottom || resultmultipoint.ColRightmost > tabRight)
                            {
                                return false;
                            }

                            multiPointExportDone = true;
                        }
                    }

                    // spectral measurement with reduction step to one absorbance value
                    if (!multiPointExportDone &&
                        ((((resultNode.Calculation.Item.IsSingleWavelength || resultNode.Calculation.Item.IsMultiWavelength) ||
                        resultNode.Calculation.Item.WavelengthInfo.HasNoWavelengths) && !resultNode.Calculation.Item.IsMultipoint) ||
                        (resultNode.Calculation.Item.WavelengthInfo.WavelengthFormat == WavelengthFormat.SpectralScan &&
                        resultNode.Step is SpectralReductionStep &&
                        ((ReductionStep)resultNode.Step).CalculationType == CalculationType.Calculation) || 
                        (reductionCalculation != null && 
                        reductionCalculation.Type == StepType.Reduction &&
                        ((ReductionStep)reductionCalculation).CalculationType == CalculationType.Calculation &&
                        resultNode.Calculation.Item.WavelengthInfo.WavelengthFormat == WavelengthFormat.SpectralScan)))
                    {
                        if (measurementResults.First().Plate != null && measurementResults.First().Plate.PlateTemplate.Type != PlateTemplateType.NAreas)
                        {
                            // Keeps the ExportList-based option when it has a value, and otherwise
                            // uses false. A false result is then replaced by the uneven-count
                            // flag.
                            optionsList = reportType.ExportList.HasValue ? optionsList : false;

                            // a single wavelength measurement with spectral input, use the multiple cons flag for displaying
                            if (!optionsList)
                            {
                                optionsList = multipleCalcsInOneWell;
                            }
                        }
                        else if (measurementResults.First().Plate != null && measurementResults.First().Plate.PlateTemplate.Type == PlateTemplateType.NAreas)
                        {
                            // forced for a plate with ? Areas
                            optionsList = true;
                        }

                        // endpoint measurements
                        ResultEndPoint resultendpoint = new ResultEndPoint(sheet);
                        // The endpoint writer advances rowTop by ref and receives the report
                        // type's XML data.
                        resultendpoint.ExtractEndPointData(session, ref rowTop, tabLeft, resultNode, measurementResults, optionsList, reportType.XmlData);

                        if (resultendpoint.RowTopmost < rowInput || resultendpoint.ColLeftmost < tabLeft || resultendpoint.RowBottommost > rowBottom || resultendpoint.ColRightmost > tabRight)
                        {
                            return false;
                        }
                    }
                    else if (!multiPointExportDone && resultNode.Calculation.Item.WavelengthInfo.WavelengthFormat == WavelengthFormat.SpectralScan)
                    {
                        // spectrum
                        ResultSpectral resultspectralcurve = new ResultSpectral(sheet);
                        resultspectralcurve.ExtractSpectrumData(session, rowTop, tabLeft, resultNode, measurementResults, reportType.ExportTimes, reportType.ExportRows, multipleCalcsInOneWell);
                        if (resultspectralcurve.RowTopmost < rowInput || resultspectralcurve.ColLeftmost < tabLeft || resultspectralcurve.RowBottommost > rowBottom || resultspectralcurve.ColRightmost > tabRight)
                        {
                            return false;
                        }
                    }
                }
            }
            else
            {
                // The no-results text is written at the area's top-left cell. No column sizing
                // follows in this overload.
                sheet.Cells[rowTop, tabLeft].Value = Reporting.CalculationNoResults;
            }

            // Reached by the empty case and by every branch that does not return early.
            return true;
        }

        /// <summary>
        /// AutoSize Excel sheet
        /// </summary>
        /// <param name="session">current Session</param>
        /// <param name="sheet">sheet to modify</param>
        /// <param name="resultNode">the current result node</param>
        /// <param name="measurementResults">the measurement results</param>
        /// <param name="printAutoLoadRange">print the auto range cell string behind the sheet</param>
        private static void AutoSizeExcel(Session session, XLSheet sheet, ResultTreeNode resultNode, List<Results> measurementResults, bool printAutoLoadRange = true)
        {
            // The session name and the step name are passed as the filter list for
            // ExportHelper.AutoSizeColumns.
            List<string> filters = new List<string>() { session.Name, resultNode.Step.Name };
            ExportHelper.AutoSizeColumns(sheet, filters);

            // The area exports pass false, so only the full sheet export writes this range text.
            if (printAutoLoadRange)
            {
                // Combines the column name for Columns.Count - 1 with Rows.Count, both read before
                // the text is written. It is placed one row below the counted rows, in column 0.
                // With 5 columns and 40 rows, it uses GetColumnName(4) and 40 and writes to row
                // 41.
                string automaticSearchRangeText = string.Format(Reporting.ExcelAutoloadingRangeText, CommonHelpers.GetColumnName(sheet.Columns.Count - 1), sheet.Rows.Count);
                sheet[sheet.Rows.Count + 1, 0].Value = automaticSearchRangeText;
            }
        }

        /// <summary>
        /// find out if there are multiple calculations per sample group/concentration per well - like in kinetics results --> ConcentrationsNAssays
        /// </summary>
        /// <param name="measurementResults">the results9list to check</param>
        /// <returns>true, if multiple calculations for one and the same sample group and well exists</returns>
        private static bool CheckIfMultipleCalcsInOneWell(List<Results> measurementResults)
        {
            // Stays false unless every result has exactly one sample group and the wells hold
            // differing numbers of results.
            bool multipleCalcsInOneWell = false;

            // A single result with null or several sample groups makes the answer false. An empty
            // list passes this test, finds no wells, and also gives false.
            if (measurementResults.Where(x => (x.SampleGroups != null) && (x.SampleGroups.Count == 1)).Count() == measurementResults.Count)
            {
                // results seems to belong to any type of singke samplegroup
                var groupedWells = measurementResults.Where(x => x.Well != null).GroupBy(x => x.Well.Id);
                // Results without a well are left out. The result count of the first well group is
                // the reference that every other well is compared with.
                var resultsPerWell = groupedWells.FirstOrDefault();
                int resultsInOneWell = (resultsPerWell != null) ? resultsPerWell.Count() : 0;
                // True when any well holds a different number of results from the first. Wells
                // with 2, 2 and 1 results give true. Wells with 2, 2 and 2 give false, as does any
                // list where every well has the same count.
                multipleCalcsInOneWell = groupedWells.Any(r => !(r.Count() == resultsInOneWell));
            }

            return multipleCalcsInOneWell;
        }

        /// <summary>
        /// Rename the standard Curve tab regardin all constraints resulting from Excel Sheetname length and illegal chars 
        /// </summary>
        /// <param name="stepNameToSheet">the step name part</param>
        /// <param name="sheetNameCounter">the sheet name part</param>
        /// <param name="sheetCounter">the counter for multiple sheets</param>
        /// <param name="origSheetName">the original sheet name</param>
        /// <param name="sampleGroupName">The name of the sample group on which the standard curve is based</param>
        /// <returns>The cleaned sheet name</returns>
        private string RenameStandardCurveSheet(string stepNameToSheet, string sheetNameCounter, int sheetCounter, string origSheetName, string sampleGroupName = "")
        {
            // Without a sample group name (the default), tabName starts as origSheetName. With
            // one, the group name and a two-digit counter one above sheetCounter are appended, so
            // "Std", "Low" and 0 give "Std Low_01".
            string tabName = origSheetName;
            if (!string.IsNullOrEmpty(sampleGroupName))
            {
                tabName = origSheetName + " " + sampleGroupName + "_" + (sheetCounter + 1).ToString("D2");
            }
            
            // Only a name over the limit is rebuilt. It is then built from stepNameToSheet and
            // sheetNameCounter, not from origSheetName.
            if (tabName.Length > ExportHelper.EXCELSHEETMAXLENGTH)
            {
                // modify stepName to ensure max chars of 31 for sheet name
                int excessLength = tabName.Length - ExportHelper.EXCELSHEETMAXLENGTH;

                // The group part always carries the two-digit counter, so "Low" with sheetCounter
                // 2 becomes "Low_03".
                string sampleGroupNameNew = sampleGroupName + "_" + (sheetCounter + 1).ToString("D2");
                string stepName = stepNameToSheet;

                if (!string.IsNullOrEmpty(sampleGroupName))
                {
                    // A small overflow of under 5 characters is first taken off a group name
                    // longer than 8 characters. "Calibration" with an excess of 3 and counter 0
                    // becomes "Calibrat_01".
                    if (excessLength < 5 && sampleGroupName.Length > 8)
                    {
                        // modify sampleGroup name to ensure max chars of 31 for sheet name
                        sampleGroupNameNew = sampleGroupName.Substring(0, sampleGroupName.Length - excessLength) + "_" + (sheetCounter + 1).ToString("D2");
                    }

                    // If the step part, the second name part, a space and the group part still
                    // exceed the limit, only the step part is shortened, by the remaining excess.
                    // Substring needs that excess to be no larger than the step part's length.
                    if ((stepNameToSheet.Length + sheetNameCounter.Length + 1 + sampleGroupNameNew.Length) > ExportHelper.EXCELSHEETMAXLENGTH)
                    {
                        excessLength = (stepNameToSheet.Length + sheetNameCounter.Length + 1 + sampleGroupNameNew.Length) - ExportHelper.EXCELSHEETMAXLENGTH;
                        stepName = stepNameToSheet.Substring(0, stepNameToSheet.Length - excessLength);
                    }

                    // The parts are joined as step part, sheetNameCounter, a space, then the group
                    // part with its counter.
                    tabName = stepName + sheetNameCounter + " " + sampleGroupNameNew;
                }
                else
                {
                    // Without a group name, the step part is trimmed so that it fits beside
                    // sheetNameCounter. A 20-character step with a 15-character second part is
                    // kept whole when the limit is 35 or more. Otherwise it keeps its first L − 15
                    // characters for a limit L.
                    if ((stepNameToSheet.Length + sheetNameCounter.Length) > ExportHelper.EXCELSHEETMAXLENGTH)
                    {
                        excessLength = (stepNameToSheet.Length + sheetNameCounter.Length) - ExportHelper.EXCELSHEETMAXLENGTH;
                        stepName = stepNameToSheet.Substring(0, stepNameToSheet.Length - excessLength);
                    }

                    tabName = stepName + sheetNameCounter;
                }
            }

            // Illegal characters are replaced last, across the whole name, one underscore each, so
            // the length reached above is kept.
            return string.Join("_", tabName.Split(this.ILLEGALEXCELSHEETCHARS));
        }

        /// <summary>
        /// Clear the area within the worksheet
        /// </summary>
        /// <param name="sheet">the worksheet</param>
        /// <param name="rowTop">top row of the area</param>
        /// <param name="tabLeft">left tab of the area</param>
        /// <param name="rowBottom">bottom row of the area</param>
        /// <param name="tabRight">right tab of the area</param>
        private void ClearArea(XLSheet sheet, int rowTop, int tabLeft, int rowBottom, int tabRight)
        {
            // Both bounds are inclusive. If rowTop is greater than rowBottom, or tabLeft greater
            // than tabRight, nothing is cleared. Only the cell values are set to null.
            for (int countRow = rowTop; countRow <= rowBottom; countRow++)
            {
                for (int countCol = tabLeft; countCol <= tabRight; countCol++)
                {
                    sheet[countRow, countCol].Value = null;
                }
            }
        }

        /// <summary>
        /// Clear the area within the worksheet
        /// </summary>
        /// <param name="sheet">the worksheet</param>
        /// <param name="rowTop">top row of the area</param>
        /// <param name="tabLeft">left tab of the area</param>
        /// <param name="rowBottom">bottom row of the area</param>
        /// <param name="tabRight">right tab of the area</param>
        private void ClearArea(ExcelWorksheet sheet, int rowTop, int tabLeft, int rowBottom, int tabRight)
        {
            // Same inclusive loops for an EPPlus worksheet, with the indexes used exactly as
            // given. Only cell values are set to null.
            for (int countRow = rowTop; countRow <= rowBottom; countRow++)
            {
                for (int countCol = tabLeft; countCol <= tabRight; countCol++)
                {
                    sheet.Cells[countRow, countCol].Value = null;
                }
            }
        }
    }
}
