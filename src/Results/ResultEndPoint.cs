using C1.WPF.Excel;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Calculations;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimerel.MIP.Reader.Reporting.Results
{
    using Session = Brimerel.MIP.Platform.Domain.Session;

    /// <summary>
    /// Extracts and writes endpoint data
    /// </summary>
    partial class ResultEndPoint : ResultBase
    {
        private ResultsCommon _resultsCommon;
        private List<ResultData> _endpointCollection;
        private List<UITabInfo> _uiColInfo;
        private bool _defaultOrder;
        private int _listExportTab;

        /// <summary>
        /// Creates a new instance of the ResultEndPoint class.
        /// </summary>
        /// <param name="target">The target object.</param>
        public ResultEndPoint(object target)
            : base(target, true, 15)
        {
            _resultsCommon = new ResultsCommon(target);
            _uiColInfo = new List<UITabInfo>();
        }

		/// <summary>
		/// Extracts endpoint data from a result node and writes it to the data file used for data report creation.
		/// </summary>
		/// <param name="resultNode">The result node from the results list which shall be processed.</param>
		/// <param name="row">A parameter that stores the number of the row that is currently being written to (shall be increased after each newly written row).</param>
		/// <param name="tab">A parameter that stores the number of the tab currently being written to (shall be increased after each newly written tab (spreadsheet)).</param>
		/// <param name="measurementResults">List of measurement results.</param>
		/// <param name="exportList">Shall the data be exported in  list format?</param>
		/// <param name="xmlData">A string in XML 1.0 format which contains the grid sorting info.</param>
        public void ExtractEndPointData(Session session, ref int row, int tab, ResultTreeNode resultNode, List<Results> measurementResults, bool? exportList = false, string xmlData = " ")
        {
            var plateIndex = 0;
            var measurementCountPerWell = 0;
            var wellCountY = 0;
            var plates = new List<Plate>();

            // A null exportList is treated as false, so the table or PDF path is used.
            exportList = exportList == null ? false : exportList;

            if (measurementResults.Count > 0)
            {
                // The measurements per well are counted from the first result's well, so every
                // well is taken to have the same count.
                measurementCountPerWell = measurementResults.Count(x => x.Well == measurementResults.First().Well);

                if (measurementResults.First().Plate != null)
                {
                    plates = measurementResults.Select(x => x.Plate).Distinct().OrderBy(x => x.PlateNumber).ToList();
                    wellCountY = measurementResults.First().Plate.PlateTemplate.WellCountY;
                }

                if (exportList.Value)
                {
                    _endpointCollection = new List<ResultData>();
                    _uiColInfo = new List<UITabInfo>();
                    string sortFieldName;
                    string sortOrder;
                    _defaultOrder = ExtractSortingXmlData(xmlData, out sortFieldName, out sortOrder, ref _uiColInfo, default(Guid), 1);
                    // Results without a plate sort as plate number 0; for the list, results are
                    // ordered by plate and then by time.
                    var wellsTotal = measurementResults.OrderBy(x => x.Plate != null ? x.Plate.PlateNumber : 0).ThenBy(x => x.MeasurementTime).ToList();
                    _endpointCollection = ExtractResults(wellsTotal);
                    // The plate type is read from the first result that has a plate.
                    var isCuvette = wellsTotal.Where(x => x.Plate != null).Select(x => x.Plate.PlateTemplate.Type).FirstOrDefault() == PlateTemplateType.Cuvette;

                    // A custom sort is applied only when the stored sorting XML gives column info;
                    // otherwise the extraction order is kept.
                    if (!_defaultOrder)
                    {
                        try
                        {
                            _endpointCollection = SortList(sortFieldName, sortOrder, _endpointCollection, isCuvette, default(StepType));
                        }
                        catch (Exception)
                        {
                            //if the sorting causes an exception (wrong columns were stored in the config xml), do not sort the data
                        }
                    }

                    CreateList(ref row, ref tab, wellsTotal, resultNode, isCuvette);
                }
                else
                {
                    List<Results> wellsTotal;

                    // Crossed emission pairs from calculations are sorted by well location only,
                    // while other formats group by excitation and then emission first, so each
                    // wavelength fills its own block in the plate order CreateTable expects.
                    if (measurementResults.First().Calculation && resultNode.Calculation.Item.WavelengthInfo.WavelengthFormat == WavelengthFormat.WavelengthsPairsEmCross)
                    {
                        // Results without a well are dropped before sorting, since the grid is
                        // filled by well location.
                        wellsTotal = measurementResults.Where(x => x.Well != null).OrderBy(x => x.Plate.PlateNumber).ThenBy(x => x.Well.WellLocationY).ThenBy(x => x.Well.WellLocationX).ThenBy(x => x.MeasurementTime).ToList();
                    }
                    else
                    {
                        wellsTotal = measurementResults.Where(x => x.Well != null).OrderBy(x => x.Plate.PlateNumber).ThenBy(x => x.ExcitationWavelength).ThenBy(x => x.EmissionWavelength).ThenBy(x => x.Well.WellLocationY).ThenBy(x => x.Well.WellLocationX).ThenBy(x => x.MeasurementTime).ToList();
                    }

                    // With no Table, plate tables go to the spreadsheet export; with a Table (the
                    // PDF target), the plate layout goes to that Table.
                    if (Table == null)
                    {
                        CreateTable(session, ref row, ref tab, ref plateIndex, measurementCountPerWell, wellCountY, wellsTotal, plates, resultNode);
                    }
                    else
                    {
						var helperResultEndPointPdf = new ResultEndPointPlatePdf(session, Table, wellsTotal);

						// The PDF helper is only asked to extract when there are results left
						// after wells are filtered out.
						if (wellsTotal.Count > 0)
						{
							helperResultEndPointPdf.ExtractEndPointPlateData(resultNode, true);
						}
					}
                }

            }
        }
		
		/// <summary>
		/// The method that is used to generate the list format endpoint excel report data.
		/// </summary>
		/// <param name="row">The current row of the excel file.</param>
		/// <param name="tab">The current tab of the excel file.</param>
		/// <param name="wellsTotal">List of results belonging to the wells.</param>
		/// <param name="resultNode">The result node.</param>
		/// <param name="isCuvette">plate type Cuvette or not</param>        
		private void CreateList(ref int row, ref int tab, List<Results> wellsTotal, ResultTreeNode resultNode, bool isCuvette)
        {
            var calculation = wellsTotal.First().Calculation;
            var isSingleWavelength = resultNode.Calculation.Item.WavelengthInfo.IsSingleWavelength;
            // The list starts at the column given by tab, and _listExportTab keeps it for later
            // use.
            var startCol = _listExportTab = tab;
            var startRow = 0;
            var boldStyle = new StyleData { Bold = true };
            // A configuration with no stored columns means the default order.
            _defaultOrder = _uiColInfo.Count == 0;

            if (!isCuvette)
            {
                // Non-cuvette lists write one header block and one result block per plate, with a
                // blank row after each.
                var plates = _endpointCollection.Select(x => x.Plate).Distinct().ToList();
                foreach (var plate in plates)
                {
                    UITabInfo tabWavelengthEx;
                    UITabInfo tabWavelengthEm;
                    UITabInfo tabRatio;
                    bool isRatio;
                    bool existsWavelength;
                    int colCount;
                    WriteListHeaders(ref row, wellsTotal, resultNode, calculation, isSingleWavelength, startCol, ref startRow, boldStyle, isCuvette, plate, out tabWavelengthEx, out tabWavelengthEm, out tabRatio, out isRatio, out existsWavelength, out colCount);

                    // Each plate gets only its own entries, matched with CompareTo on the plate
                    // values.
                    foreach (var replicate in _endpointCollection.Where(x => x.Plate.CompareTo(plate) == 0).ToList())
                    {
                        WriteListResults(ref row, wellsTotal, resultNode, startCol, ref startRow, isCuvette, replicate, ref tabWavelengthEx, tabWavelengthEm, tabRatio, isRatio, existsWavelength, ref colCount);
                    }
                    WriteExport(row, startCol, " ", null, true, false, 0);
                    row++;
                }
            }
            else
            {       
                UITabInfo tabWavelengthEx;
                UITabInfo tabWavelengthEm;
                UITabInfo tabRatio;
                bool isRatio;
                bool existsWavelength;
                int colCount;
                // Cuvettes have no plates, so a single header is written with an empty plate name
                // and all entries follow it.
                WriteListHeaders(ref row, wellsTotal, resultNode, calculation, isSingleWavelength, startCol, ref startRow, boldStyle, isCuvette, string.Empty, out tabWavelengthEx, out tabWavelengthEm, out tabRatio, out isRatio, out existsWavelength, out colCount);

                foreach (var replicate in _endpointCollection)
                {
                    WriteListResults(ref row, wellsTotal, resultNode, startCol, ref startRow, isCuvette, replicate, ref tabWavelengthEx, tabWavelengthEm, tabRatio, isRatio, existsWavelength, ref colCount);
                }
            }
        }

		/// <summary>
		/// The method that is used to generate the table format endpoint excel report data.
		/// </summary>
		/// <param name="session">The opened session of the experiment.</param>
		/// <param name="row">The current row of the excel file.</param>
		/// <param name="tab">The current tab of the excel file.</param>
		/// <param name="plateIndex">The index of the plate.</param>
		/// <param name="measurementCountPerWell">Number of measurements performed per well.</param>
		/// <param name="wellCountY">Number of wells per row.</param>
		/// <param name="wellsTotal">List of results belonging to the wells.</param>
		/// <param name="plates">A list of plates that were measured in the current experiment.</param>
		/// <param name="resultNode">The result node.</param>        
		private void CreateTable(Session session, ref int row, ref int tab, ref int plateIndex, int measurementCountPerWell, int wellCountY, List<Results> wellsTotal, List<Plate> plates, ResultTreeNode resultNode)
        {
            // There is nothing to lay out without results, and later steps read
            // wellsTotal.First().
            if(wellsTotal.Count == 0)
            {
                return;
            }

            var distinctWavelengths = new List <int>();
            var distinctWavelengthsPairs = new List<WavelengthPair>();
            var wavelengthsListCount = 1;

            var waveInfo = resultNode.Calculation.Item.WavelengthInfo;
            var isCalculation = wellsTotal.First().Calculation;

            WavelengthType wavelengthType = WavelengthType.Excitation;

			if (isCalculation && waveInfo.WavelengthFormat != WavelengthFormat.WavelengthsPairsEmCross)
            {
                ResultsCommon.WavelengthsFromCalculation(wellsTotal, ref distinctWavelengths, ref distinctWavelengthsPairs, ref wavelengthsListCount);
            }
            else if (isCalculation && waveInfo.WavelengthFormat == WavelengthFormat.WavelengthsPairsEmCross)
            {
                // For crossed emission pairs, a single common emission with more than one
                // excitation is labelled as an excitation scan; every other case is labelled as
                // emission. Either way only one wavelength pass is made.
                var hasCommonEm = (wellsTotal.Select(x => x.EmissionWavelength).Distinct().Count() == 1);
                if (hasCommonEm)
                {
                    var hasDifferentEx = (wellsTotal.Select(x => x.ExcitationWavelength).Distinct().Count() > 1);
                    if (hasDifferentEx)
                    {
                        wavelengthType = WavelengthType.Excitation;
                    }
					else
					{
						wavelengthType = WavelengthType.Emission;
					}
				}
                else
                {
                    wavelengthType = WavelengthType.Emission;
                }
                wavelengthsListCount = 1;
            }
            else if (wellsTotal.First().EmissionWavelength == 0 && wellsTotal.First().ExcitationWavelength == 0 && waveInfo.WavelengthFormat != WavelengthFormat.NonUvVis && waveInfo.WavelengthFormat != WavelengthFormat.BiologyPCR)
            {
                wavelengthsListCount = 1;
            }
            else if (waveInfo.Wavelengths != null)
            {
                distinctWavelengths = waveInfo.Wavelengths;
                // This sorts the list held by WavelengthInfo in place, not a copy.
                distinctWavelengths.Sort();
                wavelengthsListCount = distinctWavelengths.Count;
            }
            else if (waveInfo.WavelengthPairs != null && waveInfo.WavelengthPairs.Count > 0)
            {
                // Pairs are ordered by emission, then excitation, so the table order follows the
                // sort order of wellsTotal for this format.
                distinctWavelengthsPairs = waveInfo.WavelengthPairs.OrderBy(x => x.Em).ThenBy(x => x.Ex).ToList();
                wavelengthsListCount = distinctWavelengthsPairs.Count;
            }

            // Stopwatch sampling calculations are forced to one wavelength, which is the emission
            // wavelength, or the excitation wavelength when emission is 0.
            if (isCalculation && wellsTotal.First().StepType == StepType.StopwatchSampling)
            {
                wavelengthsListCount = 1;

                var waveEmEx = 0;

                if (wellsTotal.First().EmissionWavelength == 0)
                {
                    waveEmEx = wellsTotal.First().ExcitationWavelength;
                }
                else
                {
                    waveEmEx = wellsTotal.First().EmissionWavelength;
                }

                distinctWavelengths.Clear();
                distinctWavelengths.Add(waveEmEx);
            }
            
            //index of the current result in wellsTotal
            var resultIdx = 0;
            //index where each value pass restarts
            var savedResultIdx = 0;

            //for each plate create a table
            for (var currentPlateIndex = 0; currentPlateIndex < plates.Count; currentPlateIndex++)
            {
                var plate = plates[currentPlateIndex];
                var wellCountPerPlate = wellsTotal.Count(x => x.Plate.Id == plate.Id);
                var hasWellData = false;
                //holds wavelengths depending on the selected format
                for (var i = 0; i < wavelengthsListCount; i++)
                {
                    //for each wavelength/time index create the header and add the measurement results
                    for (var wellValueIndex = 0; wellValueIndex < wellsTotal.First().Data.Count + 1; wellValueIndex++)
                    {
                        //sets the holder to the previously calculated index for measured results
                        //this is used so that the ids of the measured values are set again for the calcuated results of the table
                        if (wellsTotal.First().Data.Count > 0 && wellValueIndex == wellsTotal.First().Data.Count)
                        {
                            var temp = resultIdx;
                            resultIdx = savedResultIdx;
                            savedResultIdx = temp;
                        }
                        else if (wellValueIndex > 0)
                        {
                            // Every value pass after the first restarts at the saved index in
                            // savedResultIdx, so each value type walks the same wells of this plate from
                            // the same starting result.
                            resultIdx = savedResultIdx;
                        }

                        //holds headers
                        if (wellValueIndex == 0)
                        {
                            // Calculated results with both wavelengths 0 carry no wavelength, so
                            // the wavelength heading is left out.
                            if (isCalculation && wellsTotal.First().EmissionWavelength == 0 && wellsTotal.First().ExcitationWavelength == 0)
                            {
                                //no wavelength information to be written
                            }
                            else
                            {
                                //only wavelength format WavelengthsPairsEmCross has pairs, all other measured formats have only one
                                //therefore ResultWavelength should be used for other formats and adding of relevant information depending on the type of the experiment
                                if (waveInfo.WavelengthFormat != WavelengthFormat.WavelengthsPairsEmCross)
                                {
                                    if (wellsTotal.First().EmissionWavelength != 0 || wellsTotal.First().ExcitationWavelength != 0 || waveInfo.WavelengthFormat == WavelengthFormat.BiologyPCR || waveInfo.WavelengthFormat == WavelengthFormat.NonUvVis)
                                    {
                                        var wavelengthHeader = string.Empty;
                                        if (distinctWavelengthsPairs.Count > 0)
                                        {
                                            wavelengthHeader = string.Format(Reporting.ResultWavelengthsFormat, wellsTotal[resultIdx].ExcitationWavelength.ToString(), wellsTotal[resultIdx].EmissionWavelength.ToString());
                                        }
                                        else
                                        {
                                            wavelengthHeader = string.Format(Reporting.ResultWavelengthFormat, Reporting.ResultWavelength, (wellsTotal[resultIdx].EmissionWavelength != 0 ? wellsTotal[resultIdx].EmissionWavelength.ToString() : wellsTotal[resultIdx].ExcitationWavelength.ToString()));
                                        }
                                        WriteExport(row, tab, wavelengthHeader, null, true, false, 0);
                                    }
                                    else
                                    {
                                        WriteExport(row, tab, wellsTotal.First().Data.First().Item1, null, true, false, 0);
                                    }
                                    WriteExport(row + 1, tab, " ", null, true, false, 0);
                                    row = row + 2;
                                }
                            }

                            WriteExport(row, tab, plate.Name, null, true, false, 0);

                            WriteExport(row + 1, tab, " ", null, true, false, 0);
                            row = row + 2;

                            // For crossed pairs, the wavelength that stays fixed is written under
                            // the plate name: excitation when the table runs along emission, and
                            // emission otherwise.
                            if (waveInfo.WavelengthFormat == WavelengthFormat.WavelengthsPairsEmCross && wellsTotal.First().EmissionWavelength != 0 && wellsTotal.First().ExcitationWavelength != 0)
                            {
                                if (wavelengthType == WavelengthType.Emission)
                                {
                                    WriteExport(row, tab, $"{Reporting.ResultFixedWavelength} [{Reporting.ResultExcitation}]: {wellsTotal.First().ExcitationWavelength.ToString()}", null, true, false, 0);
                                }
                                else
                                {
                                    WriteExport(row, tab, $"{Reporting.ResultFixedWavelength} [{Reporting.ResultEmission}]: {wellsTotal.First().EmissionWavelength.ToString()}", null, true, false, 0);
                                }
                                WriteExport(row + 1, tab, " ", null, true, false, 0);
                                row = row + 2;
                            }
                        }

                        if (!hasWellData)
                        {
                            //the row constant value is used to set the actual rows
                            for (var rowCount = plateIndex; rowCount <= plateIndex + plate.PlateTemplate.WellCountY; rowCount++)
                            {
                                for (var colCount = tab; colCount <= tab + plate.PlateTemplate.WellCountX; colCount++)
                                {
                                    if (rowCount == plateIndex)
                                    {
                                        if (colCount == tab)
                                        {
                                            if (wellValueIndex < wellsTotal.First().Data.Count)
                                            {
                                                // The Wavelength value row is labelled with the axis
                                                // it runs along, emission or excitation, taken from
                                                // wavelengthType.
                                                if (wellsTotal.First().Data[wellValueIndex].Item1.CompareTo(Reporting.ResultWavelength) != 0)
                                                {
                                                    WriteExport(rowCount + row - plateIndex, colCount, wellsTotal.First().Data[wellValueIndex].Item1, null, true, false, 0);
                                                }
                                                else
                                                {
                                                    if (wavelengthType == WavelengthType.Emission)
                                                    {
                                                        WriteExport(rowCount + row - plateIndex, colCount, $"{Reporting.ResultWavelength} [{Reporting.ResultEmission}]", null, true, false, 0);
                                                    }
                                                    else
                                                    {
                                                        WriteExport(rowCount + row - plateIndex, colCount, $"{Reporting.ResultWavelength} [{Reporting.ResultExcitation}]", null, true, false, 0);
                                                    }
                                                }
                                            }
                                            else if (wavelengthsListCount - 1 == i)
                                            {
                                                WriteExport(rowCount + row - plateIndex, colCount, Reporting.ResultSample, null, true, false, 0);
                                            }
                                        }
                                        //from 0 since tab first element is header
                                        else if (wellValueIndex < wellsTotal.First().Data.Count || (wellValueIndex == wellsTotal.First().Data.Count && wavelengthsListCount - 1 == i))
                                        {
                                            var temp = new StyleData { StyleType = StyleType.AlignRight };
                                            // The column headers are well numbers counted from 1,
                                            // from colCount minus the tab start column.
                                            WriteExport(rowCount + row - plateIndex, colCount, (colCount - tab).ToString(), temp, true, false, 0);
                                        }
                                    }
                                    else if ((colCount == tab && wellValueIndex < wellsTotal.First().Data.Count) || (colCount == tab && wellValueIndex == wellsTotal.First().Data.Count && wavelengthsListCount - 1 == i))
                                    {
                                        // Subtract 1 for the header row so the first plate row
                                        // gets index 0 for its letter label.
                                        var plateRow = rowCount - 1 - plateIndex;
                                        var wellName = ResultsCommon.GetWellNameChars(wellCountY, plateRow);
                                        WriteExport(rowCount + row - plateIndex, tab, wellName, null, true, false, 0);

                                    }
                                    else if (resultIdx >= 0 && resultIdx < wellsTotal.Count)
                                    {
                                        var well = wellsTotal[resultIdx];
                                        var categoryName = " ";
                                        var backColor = ResultsCommon.GetBackColor(well, out categoryName);
                                        var objects = well.Data;

                                        var wellLocationX = well.Well.WellLocationX;
                                        var wellLocationY = well.Well.WellLocationY;
                                        // Grid cell to 0-based well location: the first column
                                        // after tab is the label column, and the first row is the
                                        // header.
                                        var plateColumn = colCount - tab - 1;
                                        var plateRow = rowCount - plateIndex - 1;

                                        // A result is written only if its well location matches
                                        // the grid cell being filled and it belongs to the current
                                        // plate, so resultIdx moves forward only on a match and
                                        // wellsTotal must be sorted by plate, then Y, then X for
                                        // cells to line up.
                                        if (wellsTotal[resultIdx].Well.WellLocationX == wellLocationX && wellsTotal[resultIdx].Well.WellLocationY == wellLocationY &&
                                            wellLocationX == plateColumn && wellLocationY == plateRow && well.Plate.Id == plate.Id)
                                        {
                                            if (wellValueIndex < wellsTotal.First().Data.Count)
                                            {
                                                var temp = new StyleData { StyleType = StyleType.AlignRight, Saturation = well.Saturated, Disabled = well.Disabled, IsBackColor = true, BackColor = backColor };

                                                // A non-default back colour replaces the value with
                                                // the category name from GetBackColor, so coloured wells
                                                // show their category, not a number.
                                                if (backColor != new System.Windows.Media.Color())
                                                {
                                                    WriteExport(rowCount + row - plateIndex, colCount, categoryName, temp, true, false, 0);
                                                }
                                                else if (resultNode != null && resultNode.Step != null && resultNode.Step.Type != StepType.Kinetic)
                                                {
                                                    WriteExport(rowCount + row - plateIndex, colCount, objects[wellValueIndex].Item2.ToString(), ResultFormatter.CountDecimalDigits(objects[wellValueIndex].Item2.ToString(), 0), temp, true, false, 0);
                                                }
                                                // The index advances only when a cell is filled, so
                                                // missing wells leave their cells empty instead of
                                                // shifting later results into them.
                                                resultIdx++;
                                            }
                                            else if (wavelengthsListCount - 1 == i)
                                            {
                                                if (well.Well.Replicate != null && well.Well.Replicate.Sample != null)
                                                {
                                                    WriteExport(rowCount + row - plateIndex, colCount, well.Well.Replicate.Sample.Name, null, true, false, 0);
                                                }
                                                resultIdx++;
                                                // After the sample names are written, hasWellData
                                                // stops further grid passes for this plate on the
                                                // remaining wavelength indices.
                                                hasWellData = true;
                                            }
                                            //special case if it is the last row of the header (sample names)
                                            else if (wellValueIndex == wellsTotal.First().Data.Count && !hasWellData)
                                            {
                                                resultIdx++;
                                            }
                                        }
                                    }
                                }
                            }

                            // Each finished value table, or the name table once data was written,
                            // moves the output down by one header row, WellCountY plate rows and
                            // one blank row; e.g. 10 rows for an 8-row plate.
                            if (wellValueIndex < wellsTotal.First().Data.Count || wellValueIndex == wellsTotal.First().Data.Count & hasWellData)
                            {
                                row = row + (2 + plate.PlateTemplate.WellCountY);		//add (1 header row + wellCountY + 1 space) to row
                            }
                        }
                    }
                }
                row = row + 1;	//plus 1 plate space
                // plateIndex holds the offset of this plate's first result in wellsTotal and moves
                // by its result count, so the grid row numbers it feeds are offset by the same
                // amount and cancel out through "rowCount + row - plateIndex".
                plateIndex = plateIndex + wellCountPerPlate;
            }
        }
    }
}
