/*
 * Lays out multipoint results, where each well is measured at several coordinates, through the
 * inherited WriteExport calls. There are two layouts: a list with one column per well and one row
 * per point, or a table that draws each well as a square grid of point coordinates.
 * ExtractMultiPointData is the entry point: it fills the TitleCol headings, reads the per-diameter
 * point count into _wellDiameterPointCount, sorts the results into the order the chosen layout
 * consumes, and then calls CreateList or CreateTable. Both layouts walk the sorted list with one
 * running index, so the sort order and the index arithmetic must agree; changing either moves
 * values into the wrong cells. The row counter is passed by reference and advanced, so the caller
 * continues below the written block.
 */
using C1.C1Preview;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Reporting.Results
{
    using Session = Brimerel.MIP.Platform.Domain.Session;

    /// <summary>
    /// Overhead class how to export multipoint data to excel files.
    /// </summary>
    public class ResultMultiPoint : ResultBase
    {
        /// <summary>
        /// Built from the same target as the base class. It is used only to style empty grid cells
        /// when a Table is present.
        /// </summary>
        private ResultsCommon _resultsCommon;
        /// <summary>
        /// Number of measurement points across a well's diameter. ExtractMultiPointData sets it
        /// before CreateTable runs, and CreateTable uses it for the grid size, the point spacing,
        /// TabsPerRow and the font size. Each grid has this many point rows and columns plus one
        /// label row and one label column.
        /// </summary>
        private int _wellDiameterPointCount;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResultMultiPoint" /> class.
        /// </summary>
        /// <param name="target">The target.</param>
        public ResultMultiPoint(object target)
            : base(target)
        {
            this._resultsCommon = new ResultsCommon(target);
        }

        /// <summary>
        /// Extracts the multi point data.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="row">The row.</param>
        /// <param name="tab">The tab.</param>
        /// <param name="resultNode">The result node.</param>
        /// <param name="measurementResults">The measurement results.</param>
        /// <param name="exportList">if set to <c>true</c> [export list].</param>
        /// <param name="exportTimes">if set to <c>true</c> [export times].</param>
        /// <param name="orderByRows">if set to <c>true</c> [order by rows].</param>
        public void ExtractMultiPointData(Session session, ref int row, int tab, ResultTreeNode resultNode, List<Results> measurementResults, bool? exportList = false, bool? exportTimes = false, bool? orderByRows = true)
        {
            // Counts the results that share the first result's well, so it covers every point and
            // every wavelength of that well.
            int measurementCountPerWell;
            int plateIndex = 0;
            var result = measurementResults.FirstOrDefault();
            bool hasCalculation = result != null && result.Calculation;
            // Null flags fall back to false. orderByRows is not normalized, so a null value takes
            // the column-order branch below.
            if (!exportList.HasValue)
            {
                exportList = false;
            }

            if (!exportTimes.HasValue)
            {
                exportTimes = false;
            }

            // With no results nothing is written and TitleCol is left unchanged.
            if (measurementResults.Count > 0)
            {
                measurementCountPerWell = measurementResults.Where(x => x.Well == measurementResults.First().Well).Count();
                var plates = measurementResults.Select(x => x.Plate).Distinct().OrderBy(x => x.PlateNumber).ToList();
                // The row count of the first result's plate template is passed on to GetWellName
                // for the wells of every plate.
                int wellCountY = measurementResults.First().Plate.PlateTemplate.WellCountY;

                TitleCol.Add(Reporting.ResultCoordinate);

                // Chained OrderBy calls are stable sorts, so the last key is the primary one. The
                // headings therefore run by Y descending, and by X ascending among equal Y.
                foreach (var coordinateData in measurementResults.Select(x => new { x.MultipointCoordinateX, x.MultipointCoordinateY }).Distinct().OrderBy(x => x.MultipointCoordinateX).OrderByDescending(x => x.MultipointCoordinateY).ToList())
                {
                    TitleCol.Add(string.Format("{0} : {1}", coordinateData.MultipointCoordinateX.ToString(), coordinateData.MultipointCoordinateY.ToString()));
                }

                // For a basic calculation, the point count is read for the first non-calculation
                // step reached through its data sources, not for the calculation step itself.
                if (resultNode.Step.Type == StepType.BasicCalculation)
                {
                    _wellDiameterPointCount = session.GetWellDiameterPointCount(GetFirstBasicCalcUnderlyingStep(resultNode.Step).Id);
                }
                else
                {
                    _wellDiameterPointCount = session.GetWellDiameterPointCount(resultNode.Step.Id);
                }

                if (exportList.Value)
                {
                    List<Results> wellsTotal;
                    if (orderByRows.HasValue && orderByRows.Value)
                    {
                        // The last key is primary. Results group by plate, then excitation, then
                        // emission, then by point (Y descending, X ascending). Within one point
                        // the wells run row by row (location Y, then X). CreateList needs the
                        // wells of one point to be contiguous, because its heading row reads the
                        // first wellCount results as distinct wells.
                        wellsTotal = measurementResults.OrderBy(x => x.Well.WellLocationX).OrderBy(x => x.Well.WellLocationY).OrderBy(x => x.MultipointCoordinateX).OrderByDescending(x => x.MultipointCoordinateY).OrderBy(x => x.EmissionWavelength).OrderBy(x => x.ExcitationWavelength).OrderBy(x => x.Plate.PlateNumber).ToList();
                    }
                    else
                    {
                        // Same grouping as the row-order branch, except that within one point the
                        // wells run column by column (location X, then Y).
                        wellsTotal = measurementResults.OrderBy(x => x.Well.WellLocationY).OrderBy(x => x.Well.WellLocationX).OrderBy(x => x.MultipointCoordinateX).OrderByDescending(x => x.MultipointCoordinateY).OrderBy(x => x.EmissionWavelength).OrderBy(x => x.ExcitationWavelength).OrderBy(x => x.Plate.PlateNumber).ToList();
                    }

                    // With times, a blank heading and the kinetic time base heading are appended
                    // after the coordinate headings.
                    if (exportTimes.HasValue && exportTimes.Value)
                    {
                        TitleCol.Add(" ");
                        TitleCol.Add(Reporting.ResultKineticTimeBase);
                    }

                    // tab is passed as a local copy, so CreateList's changes to it do not reach
                    // the caller. Changes to row do reach the caller.
                    this.CreateList(session, ref row, ref tab, ref plateIndex, measurementCountPerWell, wellCountY, wellsTotal, plates, resultNode, measurementResults, exportTimes.Value);
                }
                else
                {
                    // The grid needs every well's points to be contiguous and in scan order. Wells
                    // therefore sort by location (Y, then X) ahead of the point keys. The points
                    // come Y descending and X ascending, which matches CreateTable's walk from the
                    // top-left cell to the bottom-right cell.
                    var wellsTotal = measurementResults.OrderBy(x => x.MultipointCoordinateX).OrderByDescending(x => x.MultipointCoordinateY).OrderBy(x => x.Well.WellLocationX).OrderBy(x => x.Well.WellLocationY).OrderBy(x => x.EmissionWavelength).OrderBy(x => x.ExcitationWavelength).OrderBy(x => x.Plate.PlateNumber).ToList();
                    this.CreateTable(session, ref row, ref tab, ref plateIndex, measurementCountPerWell, wellCountY, wellsTotal, plates, resultNode, measurementResults);
                }
            }
        }

        /// <summary>
        /// For each plate and wavelength, writes one block per data item. Each block has a heading
        /// row of well names, followed by one row per measurement point with one value (or a time
        /// and a value) per well. index walks the results for values and indexTitle walks them for
        /// headings. Both are rewound by one point block whenever the next data item re-reads the
        /// same results.
        /// </summary>
        private void CreateList(Session session, ref int row, ref int tab, ref int plateIndex, int measurementCountPerWell, int wellCountY, List<Results> wellsTotal, List<Plate> plates, ResultTreeNode resultNode, List<Results> measurementResults, bool exportTimes)
        {
            WavelengthInfo info = resultNode.Calculation.Item.WavelengthInfo;
            int indexTitle = 0;
            int index = 0;
            int columnsPerWell = 1;
            int tabCoordinate = tab;
            List<int> wavelengths = new List<int>();
            List<WavelengthPair> wavelengthsPairs = new List<WavelengthPair>();
            int wavelengthAmount = 0;
            List<Results> wellTimes = new List<Results>();
            var styleBold = new StyleData { Bold = true };
            // Calculated results take their wavelengths from the results themselves. Otherwise the
            // wavelengths come from the calculation's WavelengthInfo. A first result with both
            // wavelengths zero means one pass with no wavelength heading.
            if (measurementResults.First().Calculation)
            {
                ResultsCommon.WavelengthsFromCalculation(wellsTotal, ref wavelengths, ref wavelengthsPairs, ref wavelengthAmount);
            }
            else
            {
                if (measurementResults.First().EmissionWavelength != 0 || measurementResults.First().ExcitationWavelength != 0)
                {
                    if (info.Wavelengths != null)
                    {
                        // This is the same list object as info.Wavelengths, so sorting it also
                        // reorders the info's list.
                        wavelengths = info.Wavelengths;
                        wavelengths.Sort();
                        wavelengthAmount = wavelengths.Count;
                    }
                    else if (info.WavelengthPairs != null && info.WavelengthPairs.Count > 0)
                    {
                        // Pairs are ordered by excitation and then emission, the same order the
                        // results were sorted in. This makes the o-th pair match the o-th
                        // wavelength block of wellsTotal.
                        wavelengthsPairs = info.WavelengthPairs.OrderBy(x => x.Ex).ThenBy(x => x.Em).ToList();
                        wavelengthAmount = wavelengthsPairs.Count;
                    }
                }
                else
                {
                    wavelengthAmount = 1;
                }
            }

            // With times, each well takes two columns: the relative measurement time, then the
            // value.
            if (exportTimes)
            {
                columnsPerWell += 1;
            }

            for (int k = 0; k < plates.Count; k++)
            {
                var plate = plates[k];
                // Counts results on the plate, not distinct wells, so plateIndex advances by the
                // result count.
                int numberOfWellsInPlate = wellsTotal.Where(x => x.Plate.Id == plate.Id).Count();
                var resultsPerPlate = wellsTotal.Where(x => x.Plate.Id == plate.Id).ToList();
                // Counted over the results of all plates, not only this plate.
                int measurementCountPerWellInPlate = wellsTotal.Select(x => new { x.MultipointCoordinateX, x.MultipointCoordinateY }).Distinct().Count();
                // Derives wells per plate from result counts. For example, a plate with 30
                // results, 5 distinct points and 2 wavelengths gives 30 / 5 = 6, then 6 / 2 = 3
                // wells. Both divisions are integer divisions.
                int wellCount = (resultsPerPlate.Count / measurementCountPerWellInPlate) / (info.HasNoWavelengths ? 1 : (info.HasWavelengthPairs ? info.WavelengthPairs.Count : info.Wavelengths.Count));

                // index is not reset here. Results are sorted by wavelength within a plate, so
                // each pass continues with the next wavelength's block.
                for (int o = 0; o < wavelengthAmount; o++)
                {
                    if (exportTimes)
                    {
                        // The reference times are rebuilt for each wavelength, so relative times
                        // restart at each well's earliest result for that wavelength.
                        wellTimes.Clear();
                        foreach (Guid well in measurementResults.Where(x => x.Plate.Id == plate.Id).Select(x => x.Well.Id).Distinct())
                        {
                            // Times are measured relative to each well's earliest measurement at
                            // this wavelength pair, or single wavelength, or of any result when
                            // there is no wavelength.
                            var wellFirstTime = wellsTotal.Where(x => x.Well.Id == well && x.Plate.Id == plate.Id && (wavelengthsPairs.Count > 0 ? x.EmissionWavelength == wavelengthsPairs[o].Em && x.ExcitationWavelength == wavelengthsPairs[o].Ex : wavelengths.Count == 0 || x.ExcitationWavelength == wavelengths[o] || x.EmissionWavelength == wavelengths[o])).OrderBy(x => x.MeasurementTime).FirstOrDefault();
                            if (wellFirstTime != null)
                            {
                                wellTimes.Add(wellFirstTime);
                            }
                        }
                    }

                    tab = tabCoordinate;

                    // The excitation/emission heading is written only for wavelength pairs. Single
                    // wavelengths get no heading here.
                    if (wavelengthsPairs.Count > 0)
                    {
                        string wavelength = string.Empty;
                        wavelength = string.Format(Reporting.ResultWavelengthsFormat, wavelengthsPairs[o].Ex.ToString(), wavelengthsPairs[o].Em.ToString());
                        this.WriteExport(row, tab, wavelength, null, true, false, this.TabsPerRow, false);
                        this.WriteExport(row + 1, tab, " ", null);
                        row = row + 2;
                    }

                    this.WriteExport(row, tab, plate.Name, styleBold, true, false, this.TabsPerRow, false);
                    this.WriteExport(row + 1, tab, " ", null);

                    row = row + 2;

                    // Records the row where this block's content starts, just below the plate
                    // name.
                    this.StartRowIndex = row;

                    // The number and labels of data items are taken from the first result. A label
                    // heading is written only when there is more than one item.
                    for (int t = 0; t < wellsTotal.First().Data.Count; t++)
                    {
                        if (wellsTotal.First().Data.Count > 1)
                        {
                            this.WriteExport(row, tab, wellsTotal.First().Data[t].Item1, styleBold);
                            this.WriteExport(row + 1, tab, " ", null);
                            row = row + 2;
                        }

                        this.WriteExport(row, tab, Reporting.ResultCoordinate, styleBold);
                        tab = tab + 1;

                        // Each data item re-reads the same results. For example, with 3 wells and
                        // 5 points both indexes step back by 15 before the second item.
                        if (t > 0)
                        {
                            indexTitle = indexTitle - (wellCount * measurementCountPerWellInPlate);
                            index = index - (wellCount * measurementCountPerWellInPlate);
                        }

                        // Heading row. With times, even positions hold a time heading and do not
                        // advance indexTitle, while odd positions name the next well. Each well
                        // therefore gets two heading cells.
                        for (int a = 0; a < (wellCount * columnsPerWell); a++)
                        {
                            if (wellsTotal.Count > indexTitle)
                            {
                                Results element = wellsTotal[indexTitle];
                                string titleName = ResultsCommon.GetWellName(wellCountY, element.Well);
                                int xCoord = wellsTotal[indexTitle].Well.WellLocationX;
                                // The well is looked up again in the plate's own well list by its
                                // location, so that its Replicate and Sample are read from there.
                                Well well = plates.Single(x => x.Id == plates[k].Id).Wells.Single(x => x.WellLocationX == xCoord && x.WellLocationY == wellsTotal[indexTitle].Well.WellLocationY);

                                if (exportTimes && a % 2 == 0)
                                {
                                    this.WriteExport(row, tab, Reporting.ResultMeasurementTimeS, styleBold);
                                }
                                else
                                {
                                    StyleData styleData = new StyleData() { StyleType = StyleType.AlignCenter, Bold = true };
                                    // MultipointColumns results show only the sample name. Other
                                    // step types show "Sample (well name)", or only the well name
                                    // when there is no sample.
                                    if (wellsTotal.First().StepType == StepType.MultipointColumns)
                                    {
                                        this.WriteExport(row, tab, well.Replicate.Sample.Name, styleData);
                                    }
                                    else
                                    {
                                        if ((well.Replicate != null) && (well.Replicate.Sample != null))
                                        {
                                            this.WriteExport(row, tab, string.Format("{0} ({1})", well.Replicate.Sample.Name, titleName), styleData);
                                        }
                                        else
                                        {
                                            this.WriteExport(row, tab, titleName, styleData);
                                        }
                                    }

                                    indexTitle++;
                                }

                                tab = tab + 1;
                            }
                        }

                        tab = tabCoordinate;
                        row = row + 1;

                        // One output row per point. Each row holds the wells of that point in
                        // sorted order, and the first cell of the row is the point's "X : Y"
                        // label.
                        for (int i = 0; i < measurementCountPerWellInPlate; i++)
                        {
                            for (int j = 0; j < wellCount; j++)
                            {
                                if (wellsTotal.Count > index)
                                {
                                    Results currentWell = wellsTotal[index];

                                    string resultValueText = " ";
                                    // GetBackColor returns the cell colour and may set a text.
                                    // When that text is not blank, it is written instead of the
                                    // numeric value.
                                    var backColor = ResultsCommon.GetBackColor(currentWell, out resultValueText);

                                    dynamic data = currentWell.Data;
                                    // Only the first well of a row is at the coordinate column, so
                                    // the point label is written once per row.
                                    if (tab == tabCoordinate)
                                    {
                                        this.WriteExport(row, tab, string.Format("{0} : {1}", currentWell.MultipointCoordinateX.ToString(), currentWell.MultipointCoordinateY.ToString()), null);
                                    }

                                    StyleData styleData;
                                    if (exportTimes)
                                    {
                                        tab = tab + 1;
                                        // Time relative to this well's earliest result for the
                                        // current wavelength, which was collected in wellTimes
                                        // above.
                                        var time = wellsTotal[index].MeasurementTime - wellTimes.Where(x => x.Well.Id == currentWell.Well.Id).First().MeasurementTime;

                                        styleData = new StyleData() { StyleType = StyleType.AlignRight, Saturation = wellsTotal[index].Saturated, Disabled = wellsTotal[index].Disabled };

                                        this.WriteExport(row, tab, ResultFormatter.FormatTime(time), 2, styleData);
                                    }

                                    tab = tab + 1;

                                    styleData = new StyleData() { StyleType = StyleType.AlignRight, Saturation = wellsTotal[index].Saturated, Disabled = wellsTotal[index].Disabled, IsBackColor = true, BackColor = backColor };
                                    if (!string.IsNullOrEmpty(resultValueText) && !string.IsNullOrWhiteSpace(resultValueText))
                                    {
                                        this.WriteExport(row, tab, resultValueText, styleData);
                                    }
                                    else
                                    {
                                        // The numeric value of data item t, with the number of
                                        // decimals counted from its own text.
                                        this.WriteExport(row, tab, data[t].Item2.ToString(), ResultFormatter.CountDecimalDigits(data[t].Item2.ToString(), 0), styleData);
                                    }

                                    index++;
                                }
                            }

                            // The heading row already advanced indexTitle by one point's worth of
                            // wells. Adding wellCount for each later point keeps it level with
                            // index. For example, with 3 wells and 5 points: 3 + 4 × 3 = 15.
                            if (i > 0)
                            {
                                indexTitle = indexTitle + wellCount;
                            }

                            row = row + 1;

                            tab = tabCoordinate;
                        }

                        // Below the point rows, a row labelled with the kinetic time base lists
                        // each well's absolute first measurement time.
                        if (exportTimes && tab == tabCoordinate)
                        {
                            row = row + 1;
                            this.WriteExport(row, tab, Reporting.ResultKineticTimeBase, null);
                        }

                        if (exportTimes)
                        {
                            // Each time moves two columns, landing under that well's time column
                            // in the heading row.
                            foreach (Well currentWell in wellsTotal.Where(x => x.Plate.Id == plates[k].Id).Select(x => x.Well).Distinct())
                            {
                                tab = tab + 1;
                                StyleData styleData = new StyleData() { StyleType = StyleType.AlignRight };
                                var time = wellTimes.Where(x => x.Well.Id == currentWell.Id).FirstOrDefault();
                                if (time != null)
                                {
                                    this.WriteExport(row, tab, ResultFormatter.FormatTime(wellTimes.Where(x => x.Well.Id == currentWell.Id).First().MeasurementTime), 2, styleData);
                                    tab = tab + 1;
                                }
                            }

                            tab = tabCoordinate;
                        }

                        // Leaves a blank row between data item blocks.
                        this.WriteExport(row + 1, tab, " ", null);

                        row = row + 2;
                    }

                    // Called once per wavelength block, after all its data items are written.
                    this.UpdateStartRow();
                }

                // Returned to the caller through ref and advanced by this plate's result count.
                plateIndex = plateIndex + numberOfWellsInPlate;
            }
        }

        /// <summary>
        /// Draws each well as a grid of point cells for each plate, wavelength and data item. The
        /// grid's top row holds X offsets, its left column holds Y offsets, and its corner cell
        /// holds the well name. Results are consumed in sorted order and placed where their
        /// coordinates equal the cell's offsets. Without a Table, wells sit side by side along a
        /// plate row and each new plate row starts a new band. With a Table, each well is stacked
        /// below the previous one.
        /// </summary>
        private void CreateTable(Session session, ref int row, ref int tab, ref int plateIndex, int measurementCountPerWell, int wellCountY, List<Results> wellsTotal, List<Plate> plates, ResultTreeNode resultNode, List<Results> measurementResults)
        {
            var wavelengthInfo = resultNode.Calculation.Item.WavelengthInfo;
            // Only the plate adapter's tray height is read from this module, in the non-filter
            // distance calculation below.
            var module = session.Instrument.InstrumentModules.FirstOrDefault(m => m.PlateAdapter != null);
            bool hasCalculation = measurementResults.First().Calculation;

            int tabCoordinate = tab;
            var styleBold = new StyleData { Bold = true };
            var hasTable = Table != null;
            decimal plateYOffsetMm = 0, plateXOffsetMm = 0;

            // For these two product ids, fixed plate X and Y offsets in millimetres feed the point
            // distance calculation. Other instruments use zero offsets.
            if (session.Instrument.InstrumentType.ProductId == 3001)
            {
                plateXOffsetMm = new decimal(29.2);
                plateYOffsetMm = new decimal(14.4);
            }
            else if (session.Instrument.InstrumentType.ProductId == 3020)
            {
                plateXOffsetMm = new decimal(29.2);
                plateYOffsetMm = new decimal(14.4);
            }

            // xCoordinate and yCoordinate hold the previous well's location, with -1 meaning no
            // well has been placed yet in the current block.
            int index = 0, yCoordinate = -1, xCoordinate = -1;
            List<int> wavelengths = new List<int>();
            List<WavelengthPair> wavelengthsPairs = new List<WavelengthPair>();
            int wavelengthAmount = 0;

            // Same wavelength selection as in CreateList, so the o-th wavelength matches the o-th
            // block of sorted results.
            if (hasCalculation)
            {
                ResultsCommon.WavelengthsFromCalculation(wellsTotal, ref wavelengths, ref wavelengthsPairs, ref wavelengthAmount);
            }
            else
            {
                if (measurementResults.First().EmissionWavelength != 0 || measurementResults.First().ExcitationWavelength != 0)
                {
                    if (wavelengthInfo.Wavelengths != null)
                    {
                        wavelengths = wavelengthInfo.Wavelengths;
                        wavelengths.Sort();
                        wavelengthAmount = wavelengths.Count;
                    }
                    else if (wavelengthInfo.WavelengthPairs != null && wavelengthInfo.WavelengthPairs.Count > 0)
                    {
                        wavelengthsPairs = wavelengthInfo.WavelengthPairs.OrderBy(x => x.Ex).ThenBy(x => x.Em).ToList();
                        wavelengthAmount = wavelengthsPairs.Count;
                    }
                }
                else
                {
                    wavelengthAmount = 1;
                }
            }

            for (int k = 0; k < plates.Count; k++)
            {
                var plate = plates[k];
                int numberOfWellsInPlate = wellsTotal.Where(x => x.Plate.Id == plate.Id).Count();
                var resultsPerPlate = wellsTotal.Where(x => x.Plate.Id == plate.Id).ToList();
                int measurementCountPerWellInPlate = wellsTotal.Select(x => new { x.MultipointCoordinateX, x.MultipointCoordinateY }).Distinct().Count();
                // Wells per plate, derived in the same way as in CreateList. For example, 30
                // results / 5 points / 2 wavelengths = 3 wells.
                int wellCount = (resultsPerPlate.Count / measurementCountPerWellInPlate)
                    / (wavelengthInfo.HasNoWavelengths ? 1 : (wavelengthInfo.HasWavelengthPairs ? wavelengthInfo.WavelengthPairs.Count : wavelengthInfo.Wavelengths.Count));
                // The plate's template is read from the session's plate layout, not from the
                // result's plate.
                var template = session.PlateLayout.Plates.Single(pl => pl.Id == plates[k].Id).PlateTemplate;
                uint distance = 0;

                // For these product ids, the spacing comes from the nearest
                // FluorometricFilterMeasurement step found by walking up from the first result's
                // step through its parents.
                if (session.Instrument.InstrumentType.ProductId == 392
                    || session.Instrument.InstrumentType.ProductId == 374)
                {
                    FluorometricFilterMeasurementStep measurementStep = null;
                    Step step = wellsTotal.First().Step;
                    while (step != null)
                    {
                        if (step.Type == StepType.FluorometricFilterMeasurement)
                        {
                            measurementStep = step as FluorometricFilterMeasurementStep;
                            break;
                        }
                        else if (step.Parent != null)
                        {
                            step = step.Parent;
                        }
                        else
                        {
                            step = null;
                        }
                    }
                    
                    // Without such a step there is no beam or mode to compute the spacing from, so
                    // the export stops with an exception.
                    if (measurementStep == null)
                    {
                        throw new Exception("Could not find FluorometricFilterMeasurementStep");
                    }

                    if (measurementStep.IsMultipoint)
                    {
                        // Multipoint spacing depends on the beam, the point count and the plate
                        // geometry, all converted from millimetres to instrument units.
                        distance = MultipointDistanceCalculator.GetPointDistance(measurementStep.Beam, (uint)this._wellDiameterPointCount,
                            CommonHelpers.ConvertMmToInstrumentUnits(template.PhysicalSizeZ),
                            CommonHelpers.ConvertMmToInstrumentUnits(template.WellDepth),
                            CommonHelpers.ConvertMmToInstrumentUnits(template.WellBottomDiameter));
                    }
                    else if (measurementStep.IsFluoroSpotEquivalentMeasurement ?? false)
                    {
                        // This branch is used only when the step is not multipoint. If neither
                        // case applies, distance stays 0 and every offset label is 0.
                        distance = MultipointDistanceCalculator.CalculatePointDistanceFluorospotEquivalentMeasurement(
                            CommonHelpers.ConvertMmToInstrumentUnits(template.WellBottomDiameter), (uint)this._wellDiameterPointCount);
                    }
                }
                else
                {
                    MeasurementStep measurementStep = null;
                    Step step = wellsTotal.First().Step;
                    // A basic calculation is first resolved to its underlying step, and the walk
                    // up through the parents then looks for a FluorometricMeasurement.
                    if (step.Type == StepType.BasicCalculation)
                    {
                        step = GetFirstBasicCalcUnderlyingStep(step);
                    }

                    while (step != null)
                    {
                        if (step.Type == StepType.FluorometricMeasurement)
                        {
                            measurementStep = step as FluorometricMeasurementStep;
                            break;
                        }
                        else if (step.Parent != null)
                        {
                            step = step.Parent;
                        }
                        else
                        {
                            step = null;
                        }
                    }

                    if (measurementStep == null)
                    {
                        throw new Exception("Could not find MeasurementStep");
                    }

                    if (measurementStep.IsMultipoint)
                    {
                        // This variant also takes the tray height and the plate X/Y offsets.
                        distance = MultipointDistanceCalculator.GetPointDistance((uint)this._wellDiameterPointCount,
                            CommonHelpers.ConvertMmToInstrumentUnits(module.PlateAdapter.TrayZHeight),
                            CommonHelpers.ConvertMmToInstrumentUnits(template.PhysicalSizeZ),
                            CommonHelpers.ConvertMmToInstrumentUnits(template.WellDepth),
                            CommonHelpers.ConvertMmToInstrumentUnits(template.WellBottomDiameter),
                            CommonHelpers.ConvertMmToInstrumentUnits(plateYOffsetMm),
                            CommonHelpers.ConvertMmToInstrumentUnits(plateXOffsetMm));
                    }

                    // This check is separate from the multipoint one, so a fluorospot-equivalent
                    // result replaces any multipoint distance computed above.
                    if (measurementStep.IsFluoroSpotEquivalentMeasurement ?? false)
                    {
                        distance = MultipointDistanceCalculator.CalculatePointDistanceFluorospotEquivalentMeasurement(
                            CommonHelpers.ConvertMmToInstrumentUnits(template.WellBottomDiameter), (uint)this._wellDiameterPointCount);
                    }
                }

                // Offset of the first point from the centre. With 5 points and a distance of 300:
                // (4 / 2) × 300 = 600, so maxOffset = -600. The division is an integer division,
                // so an even count rounds down; for example, 4 points give (3 / 2) = 1.
                long maxOffset = -1 * (((this._wellDiameterPointCount - 1) / 2) * distance);
                // One label column plus one column per point.
                TabsPerRow = this._wellDiameterPointCount + 1;

                for (int o = 0; o < wavelengthAmount; o++)
                {
                    tab = tabCoordinate;

                    if (wavelengthsPairs.Count > 0)
                    {
                        string wavelength = string.Format(Reporting.ResultWavelengthsFormat, wavelengthsPairs[o].Ex.ToString(), wavelengthsPairs[o].Em.ToString());
                        this.WriteExport(row, tab, wavelength, null, true, false, this.TabsPerRow, false);
                        this.WriteExport(row + 1, tab, " ", null);
                        row = row + 2;
                    }

                    this.WriteExport(row, tab, plate.Name, styleBold, true, false, this.TabsPerRow, false);
                    this.WriteExport(row + 1, tab, " ", null);

                    row = row + 2;

                    for (int t = 0; t < wellsTotal.First().Data.Count; t++)
                    {
                        if (wellsTotal.First().Data.Count > 1)
                        {
                            this.WriteExport(row, tab, wellsTotal.First().Data[t].Item1, styleBold);
                            this.WriteExport(row + 1, tab, " ", null);
                            row = row + 2;
                        }

                        // Each data item re-reads the same results, so index steps back by one
                        // point block. For example, with 3 wells and 5 points it steps back by 15.
                        if (t > 0)
                        {
                            index = index - (wellCount * measurementCountPerWellInPlate);
                        }

                        for (int a = 0; a < wellCount; a++)
                        {
                            if (wellsTotal.Count > index)
                            {
                                Results currentWell = wellsTotal[index];

                                string titleName = ResultsCommon.GetWellName(wellCountY, currentWell.Well);
                                int xCoord = wellsTotal[index].Well.WellLocationX;
                                Well well = plates.Single(x => x.Id == plates[k].Id).Wells.Single(x => x.WellLocationX == xCoord && x.WellLocationY == wellsTotal[index].Well.WellLocationY);
                                // Without a Table, a change of location X moves one grid width
                                // plus a gap to the right. A change of location Y returns to the
                                // first column and moves down one grid height plus spacing rows.
                                if (!hasTable)
                                {
                                    if ((currentWell.Well.WellLocationX != xCoordinate) && xCoordinate != -1)
                                    {
                                        tab = tab + this._wellDiameterPointCount + 2;
                                    }

                                    if ((currentWell.Well.WellLocationY != yCoordinate) && yCoordinate != -1)
                                    {
                                        tab = tabCoordinate;
                                        row = row + this._wellDiameterPointCount + 3;
                                    }
                                }
                                else
                                {
                                    // With a Table, every well starts at column 0, n + 3 rows
                                    // below the current row, so wells stack vertically.
                                    tab = 0;
                                    row = row + this._wellDiameterPointCount + 3;
                                }

                                // The well's name goes in the grid's corner cell. The loops below
                                // write nothing at i = 0, j = 0.
                                StyleData styleData = new StyleData() { StyleType = StyleType.BorderAll, IsBackColor = true, BackColor = Color.FromRgb(219, 229, 241) };
                                if (wellsTotal.First().StepType == StepType.MultipointColumns)
                                {
                                    this.WriteExport(row, tab, well.Replicate.Sample.Name, styleData);
                                }
                                else
                                {
                                    if ((well.Replicate != null) && (well.Replicate.Sample != null))
                                    {
                                        this.WriteExport(row, tab, string.Format("{0} ({1})", well.Replicate.Sample.Name, titleName), styleData);
                                    }
                                    else
                                    {
                                        this.WriteExport(row, tab, titleName, styleData);
                                    }
                                }

                                // Row labels start one step above maxOffset and decrease. With
                                // maxOffset -600 and distance 300, the rows read 600, 300, 0,
                                // -300, -600 from top to bottom, so Y falls going down.
                                long distanceTop = Math.Abs(maxOffset - distance);
                                for (int i = 0; i <= this._wellDiameterPointCount; i++)
                                {
                                    // Column labels likewise increase. With the same numbers, the
                                    // columns read -600, -300, 0, 300, 600 from left to right.
                                    long distanceLeft = maxOffset - distance;

                                    for (int j = 0; j <= this._wellDiameterPointCount; j++)
                                    {
                                        // Row 0 holds the X offset labels.
                                        if (i == 0 && j > 0)
                                        {
                                            styleData = new StyleData() { StyleType = StyleType.BorderAll };
                                            this.SetFontSize(template, ref styleData);
                                            this.WriteExport(row + i, tab + j, distanceLeft.ToString(), styleData);
                                            if (hasTable)
                                            {
                                                Table.Cells[row + i, tab + j].Style.TextAlignHorz = AlignHorzEnum.Center;
                                            }
                                        }
                                        else if (j == 0 && i > 0)
                                        {
                                            styleData = new StyleData() { StyleType = StyleType.BorderAll };
                                            this.SetFontSize(template, ref styleData);
                                            this.WriteExport(row + i, tab + j, distanceTop.ToString(), styleData);
                                            if (hasTable)
                                            {
                                                Table.Cells[row + i, tab + j].Style.TextAlignHorz = AlignHorzEnum.Center;
                                            }

                                            // After the bottom label (which equals maxOffset when
                                            // the point count is odd), a blank cell is written
                                            // below the grid.
                                            if (hasTable && distanceTop == maxOffset)
                                            {
                                                this.WriteExport(row + i + 1, tab + j, " ", null);
                                            }
                                        }
                                        else if (j > 0 && i > 0)
                                        {
                                            // A cell gets a value only when the next sorted
                                            // result's coordinates equal this cell's offsets. Grid
                                            // positions with no result stay empty, and the sort
                                            // order must follow the same top-left-to-bottom-right
                                            // scan, or values are skipped.
                                            if (currentWell.MultipointCoordinateX == distanceLeft && currentWell.MultipointCoordinateY == distanceTop)
                                            {
                                                dynamic data = wellsTotal[index].Data;

                                                string resultValueText = " ";
                                                var backColor = ResultsCommon.GetBackColor(wellsTotal[index], out resultValueText);
                                                styleData = new StyleData() { Saturation = currentWell.Saturated, Disabled = currentWell.Disabled, IsBackColor = true, BackColor = backColor };

                                                this.SetFontSize(template, ref styleData);
                                                if (!hasTable)
                                                {
                                                    styleData.StyleType = StyleType.AlignRight;
                                                }
                                                else
                                                {
                                                    // With a Table, borders depend on position: the
                                                    // first point cell, the first point column, the
                                                    // first point row and all other cells each get their
                                                    // own light border style.
                                                    if (j == 1 && i == 1)
                                                    {
                                                        styleData.StyleType = StyleType.BorderRightBottomLight;
                                                    }
                                                    else if (j == 1)
                                                    {
                                                        styleData.StyleType = StyleType.BorderTopRightBottomLight;
                                                    }
                                                    else if (i == 1)
                                                    {
                                                        styleData.StyleType = StyleType.BorderLeftRightBottomLight;
                                                    }
                                                    else
                                                    {
                                                        styleData.StyleType = StyleType.BorderAllLight;
                                                    }
                                                }

                                                if (!string.IsNullOrEmpty(resultValueText) && !string.IsNullOrWhiteSpace(resultValueText))
                                                {
                                                    this.WriteExport(row + i, tab + j, resultValueText, styleData);
                                                }
                                                else
                                                {
                                                    this.WriteExport(row + i, tab + j, data[t].Item2.ToString(), ResultFormatter.CountDecimalDigits(data[t].Item2.ToString(), 0), styleData);
                                                }

                                                // Index also moves past the last result, so index - 1
                                                // below is always the result just written; the last
                                                // result stays current and cannot match again.
                                                index++;
                                                if (wellsTotal.Count > index)
                                                {
                                                    currentWell = wellsTotal[index];
                                                }
                                            }
                                            else if (hasTable)
                                            {
                                                if (j == 1 && i == 1)
                                                {
                                                    styleData = new StyleData() { StyleType = StyleType.BorderRightBottomLight };
                                                }
                                                else if (j == 1)
                                                {
                                                    styleData = new StyleData() { StyleType = StyleType.BorderTopRightBottomLight };
                                                }
                                                else if (i == 1)
                                                {
                                                    styleData = new StyleData() { StyleType = StyleType.BorderLeftRightBottomLight };
                                                }
                                                else
                                                {
                                                    styleData = new StyleData() { StyleType = StyleType.BorderAllLight };
                                                }

                                                this.SetFontSize(template, ref styleData);
                                                this._resultsCommon.SetStyle(row + i, tab + j, styleData);
                                            }
                                        }

                                        distanceLeft = distanceLeft + distance;
                                    }

                                    distanceTop = distanceTop - distance;
                                }

                                xCoordinate = wellsTotal[index - 1].Well.WellLocationX;
                                yCoordinate = wellsTotal[index - 1].Well.WellLocationY;
                            }
                        }

                        // After each data item, the layout returns to the first column, forgets
                        // the previous well, and moves down past the grid plus spacing rows.
                        tab = tabCoordinate;
                        xCoordinate = -1;
                        yCoordinate = -1;
                        row = row + this._wellDiameterPointCount + 4;
                    }
                }
            }
        }

        /// <summary>
        /// Grids with 19 or more points across use a 7-point font. Smaller grids keep the style's
        /// font size unchanged.
        /// </summary>
        private void SetFontSize(PlateTemplate template, ref StyleData styleData)
        {
            if (this._wellDiameterPointCount >= 19)
            {
                styleData.FontSize = 7;
            }
        }

        /// <summary>
        /// Resolves a basic calculation to the step that supplies its data. DataSourceA is
        /// preferred and is followed depth-first through nested calculations; DataSourceB is tried
        /// only when A is null. A step that is not a basic calculation is returned as is. A
        /// calculation with neither source set ends in an exception.
        /// </summary>
        private Step GetFirstBasicCalcUnderlyingStep(Step step)
        {
            if (step.Type == StepType.BasicCalculation)
            {
                var bc = (BasicCalculationStep)step;
                var dataSourceA = bc.DataSourceA;
                if (dataSourceA != null)
                {
                    if (dataSourceA.Type == StepType.BasicCalculation)
                    {
                        var underlyingStep = GetFirstBasicCalcUnderlyingStep(dataSourceA);
                        if (underlyingStep != null)
                        {
                            return underlyingStep;
                        }
                    }
                    else
                    {
                        return dataSourceA;
                    }
                }

                var dataSourceB = bc.DataSourceB;
                if (dataSourceB != null)
                {
                    if (dataSourceB.Type == StepType.BasicCalculation)
                    {
                        var underlyingStep = GetFirstBasicCalcUnderlyingStep(dataSourceB);
                        if (underlyingStep != null)
                        {
                            return underlyingStep;
                        }
                    }
                    else
                    {
                        return dataSourceB;
                    }
                }
            }
            else
            {
                return step;
            }

            throw new Exception("No measurement step defined in Basic Calculation Step.");
        }
    }
}
