/*
 * Writes spectral measurement or calculation results into a tabular export: one block of rows per
 * plate, cuvette, iteration or well, with wavelengths down the first column and values across.
 * ExtractSpectrumData is the entry point. It normalizes the optional flags and sets _isCuvette,
 * then calls InitializeValues, which derives the wavelength range, step and counts and builds the
 * sorted _wellsTotal list through OrderResults. It then writes a range heading and the column
 * titles and hands off to ExtractPlate or ExtractCuvette. Those two walk _wellsTotal with a moving
 * totalIndex and a per-column _resultsAtWell slice, writing cells through the base class's
 * WriteExport. The fields carry state from call to call, so _isCuvette must be set before
 * InitializeValues runs, and InitializeValues must run before either extract method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Reporting.Results
{
    using Session = Brimerel.MIP.Platform.Domain.Session;

    /// <summary>
    /// Builds spectrum tables on top of ResultBase. The working state lives in the private fields
    /// below and is rebuilt on each ExtractSpectrumData call, so two exports running at once on one
    /// instance would read and overwrite the same lists.
    /// </summary>
    public class ResultSpectral : ResultBase
    {
        private ResultsCommon _resultsCommon;
        /// <summary>
        /// True when the session's first plate uses the cuvette template. OrderResults reads it to
        /// drop the well-location sort keys, so it has to be assigned before any OrderResults call.
        /// </summary>
        private bool _isCuvette;
        /// <summary>
        /// All results in export order, as produced by OrderResults. While ExtractPlate writes each
        /// sample group it replaces this with that group's subset, and it rebuilds the full list at
        /// the end of every plate, so the contents depend on where the plate loop is.
        /// </summary>
        private List<Results> _wellsTotal;
        /// <summary>
        /// Results of the column being written, sorted by wavelength. The index counters in the
        /// extract methods point into this list, so it is rebuilt whenever totalIndex moves on to
        /// another well or iteration.
        /// </summary>
        private List<Results> _resultsAtWell;
        /// <summary>
        /// Passes the target to the base with fixed settings and builds the ResultsCommon helper
        /// from the same target.
        /// </summary>
        public ResultSpectral(object target)
            : base(target, true, 15)
        {
            _resultsCommon = new ResultsCommon(target);
        }
        /// <summary>
        /// Writes the heading, title columns and body for one result node, starting at row and tab.
        /// The three nullable flags fall back to false, true and false when null.
        /// measurementResults must hold at least one item, because First() throws on an empty list.
        /// When the derived range is 0..0 or _wellsTotal is empty, nothing is written after
        /// initialization.
        /// </summary>
        public void ExtractSpectrumData(Session session, int row, int tab, ResultTreeNode resultNode, List<Results> measurementResults, bool? exportTimes = false, bool? orderByRows = true, bool? manySGCalcsInWell = false)
        {
            int iterationCountPerWell = 0;
            int timeMultiplier = 1;
            bool isEmissionSpectrum = false;
            bool calculation = measurementResults.First().Calculation;
            int startWavelength = 0;
            int realStartWavelength = 0;
            int endWavelength = 0;
            int stepSize = 0;
            int measurementCountPerWell;
            List<Plate> plates;
            int wellCountY;
            int iterationCount;
            List<Well> wellsAvailable = new List<Well>();
            ResultBase.StyleData newHeaderStyle = new ResultBase.StyleData() { Bold = true };

            // Null flags are replaced with their defaults so that the later .Value reads cannot
            // throw. Every path below reads exportTimes.Value, orderByRows.Value and
            // manySGCalcsInWell.Value.
            if (exportTimes == null)
            {
                exportTimes = false;
            }
            if (orderByRows == null)
            {
                orderByRows = true;
            }
            if (manySGCalcsInWell == null)
            {
                manySGCalcsInWell = false;
            }
            // For a kinetic calculation the export-times choice is inverted. exportTimes is
            // non-null at this point, so the ?? operand is not reached: true becomes false and
            // false becomes true.
            if (resultNode.Calculation.Item.IsKinetic)
            {
                exportTimes = (!exportTimes) ?? true;
            }

            // This must come before InitializeValues, whose final OrderResults call branches on
            // _isCuvette.
            _isCuvette = session.PlateLayout.Plates.First().PlateTemplate.Type ==PlateTemplateType.Cuvette;
            // Fills in the wavelength bounds, step, per-well measurement count, ordered plates,
            // plate height and iteration count, and assigns _wellsTotal.
            InitializeValues(session, resultNode, ref isEmissionSpectrum, ref startWavelength, ref realStartWavelength, ref endWavelength, ref stepSize, out measurementCountPerWell, out plates, out wellCountY, out iterationCount, measurementResults, exportTimes.Value, orderByRows.Value, calculation);

            // _resultsAtWell starts as the whole list so that it is not null before the extract
            // methods narrow it to a single column.
            _resultsAtWell = _wellsTotal;
            iterationCountPerWell = iterationCount;
            // With exported times and a single iteration, each well is written twice: first as a
            // column of elapsed times, then as a column of values. The per-well loop therefore
            // runs timeMultiplier = 2 passes.
            if (exportTimes.Value && iterationCount == 1)
            {
                timeMultiplier = 2;
            }

            // This skips output only when there are no results or when start and end are both 0. A
            // 400..400 range still writes a single-wavelength table, while 0..0 writes nothing.
            if (_wellsTotal.Count > 0 && ((startWavelength != endWavelength) || (startWavelength == endWavelength && endWavelength != 0)))
            {
                //Calculation or Measurement
                //Find wavelength at which is caclulation or measurment
                string text = String.Empty;
                // Chooses the heading. Wavelength pairs with a fixed emission wavelength use the
                // excitation-range format with the fixed value, other pairs use the emission-range
                // format, an unpaired range gives a plain range, and equal bounds give a single
                // calculation wavelength.
                if (resultNode.Calculation.Item.WavelengthInfo.HasWavelengthPairs && resultNode.Calculation.Item.WavelengthInfo.FixedWavelengthType == WavelengthType.Emission)
                {
                    text = String.Format(Reporting.ResultWavelengthExRangeFormat, startWavelength, endWavelength, resultNode.Calculation.Item.WavelengthInfo.Wavelength);
                }
                else if (resultNode.Calculation.Item.WavelengthInfo.HasWavelengthPairs)
                {
                    text = String.Format(Reporting.ResultWavelengthEmRangeFormat, startWavelength, endWavelength, resultNode.Calculation.Item.WavelengthInfo.Wavelength);
                }
                else if (startWavelength != endWavelength)
                {
                    text = String.Format(Reporting.ResultWavelengthRangeFormat, Reporting.ResultWavelength, startWavelength, endWavelength);
                }
                else
                {
                    text = String.Format(Reporting.CalculationWavelengthFormat, startWavelength);
                }

                // The heading takes one row and a blank spacer takes the next, which is why the
                // body starts two rows lower.
                WriteExport(row, tab, text, null, true, false, TabsPerRow, false);
                WriteExport(row + 1, tab, " ", null, true, false, 0, true);


                row += 2;

                #region Result headers
                // Collects each sample group id once, in order of first appearance as _wellsTotal
                // is walked; within one result the groups are visited by name. ExtractPlate uses
                // this list as the repetition order when one well holds several group
                // calculations.
                List<Guid> availableSGroups = new List<Guid>();
                foreach (var sg in _wellsTotal.Select(x => x.SampleGroups)) 
	            {
                    foreach (var item in sg.OrderBy(x => x.Name)) 
	                {
		                    if(!availableSGroups.Contains(item.Id))
                                availableSGroups.Add(item.Id);
	                }	
	            }
                
                // TitleCol receives the wavelength label and then each distinct wavelength in
                // ascending order. With exported times on a single iteration it also gets a blank
                // and the time-base label, matching the extra time column.
                TitleCol.Add(Reporting.ResultWavelength);

                //Export all wavelength that are used in the measurement   
                foreach (var wavelength in measurementResults.Select(x => isEmissionSpectrum ? x.EmissionWavelength : x.ExcitationWavelength).Distinct().OrderBy(x => x).ToList())
                {                    
                    TitleCol.Add(wavelength.ToString());
                }
                if (exportTimes.HasValue && iterationCount == 1 && exportTimes.Value)
                {
                    TitleCol.Add(" ");
                    TitleCol.Add(Reporting.ResultKineticTimeBase);
                }

                // Plates, and cuvettes with several sample-group calculations, go through the
                // well-grid layout. Other cuvette results use the cuvette layout. The choice looks
                // only at the first result's plate template.
                if(measurementResults.First().Plate.PlateTemplate.Type != PlateTemplateType.Cuvette || (manySGCalcsInWell != null && manySGCalcsInWell.Value))
                {
                    ExtractPlate(ref row, ref tab, measurementResults, exportTimes, orderByRows, manySGCalcsInWell, 
                        iterationCount, ref iterationCountPerWell, timeMultiplier, isEmissionSpectrum, realStartWavelength, endWavelength, ref stepSize,
                        measurementCountPerWell, wellCountY, plates, ref wellsAvailable, newHeaderStyle, availableSGroups);
                }
                else
                {
                    ExtractCuvette(ref row, ref tab, measurementResults, exportTimes, 
                        iterationCount, ref iterationCountPerWell, timeMultiplier, isEmissionSpectrum, realStartWavelength, endWavelength, ref stepSize,
                        measurementCountPerWell, wellCountY, plates, ref wellsAvailable, newHeaderStyle);
                }
                #endregion
            }
        }
        /// <summary>
        /// Writes each plate as a heading plus one or more blocks. A block covers one iteration
        /// with a column per well, or, for kinetic data without exported times, one well with a
        /// column per iteration. Inside a block, totalIndex walks _wellsTotal in its sorted order
        /// and advances as cells are written, so the order built by OrderResults and the column
        /// order in wellsAvailable must agree. row, tab and iterationCountPerWell are passed by ref
        /// and left where the last block ended.
        /// </summary>
        private void ExtractPlate(ref int row, ref int tab, List<Results> measurementResults, bool? exportTimes, bool? orderByRows, bool? manySGCalcsInWell, int iterationCount, ref int iterationCountPerWell, int timeMultiplier, bool isEmissionSpectrum, int realStartWavelength, int endWavelength, ref int stepSize, int measurementCountPerWell, int wellCountY, List<Plate> plates, ref List<Well> wellsAvailable, ResultBase.StyleData headerStyle, List<Guid> availableSGroups)
        {
            int totalIndex = 0;
            int index = 0;
            LinkedList<int> plateWavelengths;
            int iterationPlateCount;
            int blockStart = 0;
            int wellIndex = 0;
            double firstMeasurementTime = -1;
            List<Results> validWellResults = new List<Results>();
            // plateTab keeps the column where this plate's output starts; blocks and group
            // headings are measured from it.
            int plateTab = tab;
            int blockStartTab = 0;

            #region multiple plates
            //multiple plates have the same wavelength range
            for (int platecounting = 0; platecounting < plates.Count; platecounting++)
            {
                // Counts the results on this plate at the iteration of the current result. Divided
                // by measurementCountPerWell this gives the wells per block: 40 results at 10
                // wavelengths per well give 4 columns.
                int wellInPlateCount = measurementResults.Where(x => x.Plate.Id == plates[platecounting].Id && x.Iteration == _wellsTotal[totalIndex].Iteration).Count();
                // Distinct wells with any result on this plate; their count is the target size for
                // wellsAvailable.
                List<Well> validWells = measurementResults.Where(x => x.Plate.Id == plates[platecounting].Id).Select(x => x.Well).Distinct().ToList();
                Plate currentPlate = plates[platecounting];
                // Ascending distinct wavelengths on this plate. Only wavelengths in this set
                // produce rows, so a sparse scan adds no empty lines.
                plateWavelengths = new LinkedList<int>(measurementResults.Where(x => x.Plate.Id == currentPlate.Id).Select(x => isEmissionSpectrum ? x.EmissionWavelength : x.ExcitationWavelength).Distinct().OrderBy(x => x));
                WriteExport(row, plateTab, currentPlate.Name, headerStyle, true, false, TabsPerRow, false);

                WriteExport(row + 1, plateTab, " ", null, true, false, 0, true);
                row = row + 2;
                int rowPlateTime = row;
                iterationPlateCount = 0;
                blockStartTab = plateTab;

                // Fills wellsAvailable with each well of the plate once, in the order the wells
                // first appear in _wellsTotal, and stops when it holds as many wells as
                // validWells. The lookup steps through the plate's results in _wellsTotal by
                // position, so those results must cover every well in validWells before the list
                // runs out.
                int wellPosition = 0;
                wellsAvailable.Clear();
                while (wellsAvailable.Count < validWells.Count()) 
                {
                    if (!wellsAvailable.Contains(_wellsTotal.Where(x => x.Plate.Id == currentPlate.Id).ToList()[wellPosition].Well))
                    {
                        wellsAvailable.Add(_wellsTotal.Where(x => x.Plate.Id == currentPlate.Id).ToList()[wellPosition].Well);
                    }
                    wellPosition++; 
                }

                // OrderBy is stable, so the second key becomes the primary one. With orderByRows
                // the wells are sorted by WellLocationY and then WellLocationX; otherwise by X and
                // then Y. This sets the column order for well headings and for the value checks
                // below.
                wellsAvailable = orderByRows.Value ? wellsAvailable.OrderBy(x => x.WellLocationX).OrderBy(x => x.WellLocationY).ToList() : wellsAvailable.OrderBy(x => x.WellLocationY).OrderBy(x => x.WellLocationX).ToList();
                // One pass per plate normally; with several sample-group calculations in a well,
                // one pass for each group id collected by the caller.
                int repetitions = 0;
                if (!manySGCalcsInWell.Value)
                {
                    repetitions = 1;
                }
                else
                {
                    repetitions = availableSGroups.Count;
                }
                bool raise = true;
                for (int groupID = 0; groupID < repetitions; groupID++)
                {
                    if (manySGCalcsInWell.Value)
                    {

                        // Restricts _wellsTotal to results in this group and moves totalIndex,
                        // index and wellIndex to the group's first result on the current plate.
                        // Every later lookup by totalIndex then starts inside this plate and
                        // group.
                        _wellsTotal = OrderResults(iterationCount, measurementResults, exportTimes.Value, orderByRows.Value, isEmissionSpectrum, availableSGroups[groupID]);
                        for (int i = 0; i < _wellsTotal.Count; i++)
                        {
                            if (_wellsTotal[i].Plate.Id == currentPlate.Id)
                            {
                                index = totalIndex = wellIndex = i;
                                break;
                            }
                        }
                        // Each group restarts at the plate's first column.
                        tab = plateTab;
                        blockStartTab = tab;

                        // Writes the group's name once, taken from the first result whose sample
                        // carries this group, followed by a spacer row. rowPlateTime moves down
                        // with it so the blocks start under the group name.
                        foreach (List<SampleGroup> item in _wellsTotal.Select(x => x.Sample.Groups))
	                    {
		                    SampleGroup sg = item.SingleOrDefault(x => x.Id == availableSGroups[groupID]);
                            if(sg != null)
                            {
                                WriteExport(row, plateTab, sg.Name, headerStyle, true, false, 0, true);
                                WriteExport(row + 1, plateTab, " ", null, true, false, 0, true);
                                row = row + 2;
                                rowPlateTime = row;
                                break;
                            }
	                    }
                    }

                    int headerWellIndex = 0;
                    validWellResults.Clear();
                    // validWellResults holds the earliest result of each well on this plate.
                    // Elapsed times in cells are measured against it, so a well's own first time
                    // reads 0.
                    foreach (Guid wellId in measurementResults.Where(x => x.Plate.Id == currentPlate.Id).Select(x => x.Well.Id).Distinct())
                    {
                        validWellResults.Add(measurementResults.Where(x => x.Well.Id == wellId && x.Plate.Id == currentPlate.Id).OrderBy(x => x.MeasurementTime).First());
                    }

                    // Block count. Kinetic data without exported times gets one block per well,
                    // with iterations as columns. Every other case gets one block per iteration,
                    // with wells as columns.
                    if (iterationCount > 1 && !exportTimes.Value)
                    {
                        iterationPlateCount = validWells.Count();
                    }
                    else
                    {
                        iterationPlateCount = iterationCount;
                    }
                    for (int iterations = 0; iterations < iterationPlateCount; iterations++)                 	
			        {
                        // The block's column offset is rebuilt from zero each time and then
                        // shifted by plateTab or blockStartTab.
                        tab = 0;
                        int columnStart = tab;
                        // Distinct iterations of the current well on this plate; used as the
                        // column count of a kinetic per-well block.
                        iterationCountPerWell = _wellsTotal.Where(x => x.Plate.Id == currentPlate.Id && x.Well.Id == _wellsTotal[totalIndex].Well.Id).Select(x => x.Iteration).Distinct().Count();

                        // With several iterations every block goes back up to rowPlateTime, so
                        // blocks sit side by side instead of stacked. With one iteration the
                        // single block starts at plateTab, one row lower.
                        if (iterationCount > 1)
                        {
                            if (_wellsTotal.Count > totalIndex)
                            {
                                row = rowPlateTime;
                                if (iterations > 0)
                                {
                                    if (iterationCount > 1 && !exportTimes.Value)
                                    {

                                        // The next block starts after this block's columns plus a
                                        // two-column gap. Starting from the previous block's start
                                        // column (blockStartTab) makes the offsets add up across blocks.
                                        tab += iterationCount + 2;
                                        // In the single-group layout, a block made of one well is
                                        // shifted one further column.
                                        if (wellInPlateCount / measurementCountPerWell == 1 && !manySGCalcsInWell.Value)
                                        {
                                            tab = tab + 1;
                                        }
                                    }
                                    else if(manySGCalcsInWell.Value && iterationCount > 1 && exportTimes.Value)
                                    {
                                        // With several group calculations and exported times, each
                                        // block spans one column per well in wellsAvailable.
                                        tab += wellsAvailable.Count + 2;
                                    }
                                    else
                                    {
                                        // Otherwise a block spans the wells-per-block count plus a
                                        // two-column gap: 4 wells give tab 6, and if the previous
                                        // block started at column 1, adding blockStartTab gives 7.
                                        tab += wellInPlateCount / measurementCountPerWell + 2;
                                    }


                                    tab += blockStartTab;
                                }
                                else
                                {
                                    // The first block of a plate or group starts at the plate's
                                    // column.
                                    tab += plateTab;
                                }

                                columnStart += tab;
                                blockStartTab = columnStart;

                                string text = String.Empty;
                                if(exportTimes.Value)
                                {
                                    // Block heading with exported times: the earliest time of this
                                    // iteration on the plate minus the earliest time in the whole
                                    // list, so 125 s and 5 s give 120 s.
                                    double time = _wellsTotal.Where(x => x.Plate.Id == currentPlate.Id && x.Iteration == iterations).OrderBy(x => x.MeasurementTime).First().MeasurementTime;
                                    text = String.Format(Reporting.ResultKineticTimeFormat, ResultFormatter.FormatTime(time - _wellsTotal.OrderBy(x => x.MeasurementTime).First().MeasurementTime));
                                }
                                else
                                {
                                    // Block heading per well. For a single-measurement step it is
                                    // the sample name alone. Otherwise it is the sample name with
                                    // the well name in parentheses, or just the well name when the
                                    // well has no replicate sample. headerWellIndex then moves to
                                    // the next well for the next block.
                                    string name = ResultsCommon.GetWellName(currentPlate.PlateTemplate.WellCountY, wellsAvailable[headerWellIndex]);


                                    Well currentWell = wellsAvailable[headerWellIndex];
                                    if (currentWell != null && _wellsTotal.First().StepType == StepType.SingleMeasurement)
                                    {
                                        text = currentWell.Replicate.Sample.Name;                                            
                                    }
                                    else if (currentWell != null && currentWell.Replicate != null && currentWell.Replicate.Sample != null)
                                    {
                                        text = String.Format("{0} ({1})", currentWell.Replicate.Sample.Name, name);
                                    }
                                    else
                                    {
                                        text = name;
                                    }
                                    

                                    headerWellIndex++;
                                }

                                WriteExport(row, tab, text, headerStyle, true, false, 0, true);
                                row = row + 1;
                            }
                        }
                        else
                        {                            
                            // With one iteration there is no block heading; the block begins one
                            // row down at the plate column.
                            tab = plateTab;
                            columnStart = tab;
                            row = row + 1;
                        }

                        // One sub-table per entry of Results.Data, where each entry is a label
                        // (Item1) and a value (Item2). The count is taken from the first result,
                        // and data[dataIndex] is read for every result, so each result's Data
                        // needs at least that many entries.
                        for (int dataIndex = 0; dataIndex < _wellsTotal.First().Data.Count; dataIndex++)
				        {
                            tab = columnStart;
                            wellIndex = 0;
                            // Recomputed because totalIndex may have moved to another iteration
                            // since the plate started.
                            wellInPlateCount = _wellsTotal.Where(x => x.Plate.Id == currentPlate.Id && x.Iteration == _wellsTotal[totalIndex].Iteration).Count();
                            if(_wellsTotal.First().Data.Count > 1)
                            {
                                // With several data entries, each later entry walks the same
                                // results again. Writing caps totalIndex at the last index, so it
                                // is first bumped to Count and then wellInPlateCount is subtracted
                                // to land back at the block start: with 40 results, 39 becomes 40
                                // and then 0.
                                if (totalIndex + 1 == _wellsTotal.Count)
                                {
                                    totalIndex++;
                                }

                                if(dataIndex > 0)
                                {
                                    totalIndex = totalIndex - wellInPlateCount;
                                }

                                // Clamped at 0 for a block that held fewer results than
                                // wellInPlateCount.
                                if (totalIndex < 0)
                                {
                                    totalIndex = 0;
                                }
                                // Writes the data entry's label above its sub-table, followed by a
                                // spacer row.
                                WriteExport(row, plateTab, _wellsTotal.First().Data[dataIndex].Item1, headerStyle, true, false, 0, true);
                                WriteExport(row + 1, plateTab, " ", null, true, false, 0, true);

                                row = row + 2;
                            }
						
                        
                            // Sets the column range of this block. Several group calculations with
                            // one iteration or with exported times cover all wells from 0. Kinetic
                            // data without times covers iterationCountPerWell columns from
                            // blockStart. Otherwise the range covers wells per block: blockStart 4
                            // with 40 results at 10 per well gives reps 4 to 7.
                            int startIndex = blockStart;
                            int endIndex = 0;
                            if (manySGCalcsInWell.Value && (iterationCount <= 1 || (iterationCount > 1 && exportTimes.Value)))
                            {
                                startIndex = 0;
                                endIndex = wellsAvailable.Count;
                            }
                            else if (iterationCount > 1 && !exportTimes.Value)
                            {
                                endIndex = blockStart + iterationCountPerWell;
                            }
                            else
                            {
                                endIndex = blockStart + wellInPlateCount / measurementCountPerWell;
                            }

                            // wellCounter counts columns from 0 alongside rep and indexes
                            // wellsAvailable for the checks after each column.
                            int wellCounter = 0;
                            for (int rep = startIndex; rep < endIndex; rep++)
                            {
                                int startTimes = 0;
                                raise = true;
                                // _resultsAtWell becomes the results of the well and iteration at
                                // totalIndex, sorted by wavelength so index can step through them
                                // row by row. With group calculations, only results of the current
                                // group are kept.
                                if (manySGCalcsInWell.Value)
                                {
                                    _resultsAtWell = _wellsTotal.Where(x => x.SampleGroups.Any(y => y.Id == availableSGroups[groupID]))
                                        .Where(x => x.Plate.Id == currentPlate.Id && x.Iteration == _wellsTotal[totalIndex].Iteration && x.Well.Id == _wellsTotal[totalIndex].Well.Id)
                                        .OrderBy(x => isEmissionSpectrum ? x.EmissionWavelength : x.ExcitationWavelength).ToList();
                                }
                                else
                                {
                                    _resultsAtWell = _wellsTotal.Where(x => x.Plate.Id == currentPlate.Id && x.Iteration == _wellsTotal[totalIndex].Iteration && x.Well.Id == _wellsTotal[totalIndex].Well.Id)
                                        .OrderBy(x => isEmissionSpectrum ? x.EmissionWavelength : x.ExcitationWavelength).ToList();
                                }
                                // index counts the rows already taken from _resultsAtWell and
                                // restarts for each column.
                                index = 0;

                                // Runs once per column, or twice when timeMultiplier is 2: a time
                                // column first, then a value column. The block's first column
                                // holds wavelength labels and is not counted as a pass, so it gets
                                // an extra turn of this loop.
                                while (startTimes < timeMultiplier)
                                {
                                    int row_temp = row;

                                    if (raise)
                                    {
                                        StartRowIndex = row;

                                        // Walks the wavelength grid from one step below
                                        // realStartWavelength up to endWavelength, and only grid
                                        // points found in plateWavelengths produce rows. Start
                                        // 400, end 420 and step 10 visit 390, 400, 410 and 420. A
                                        // wavelength that is off this grid is not written.
                                        for (int i = realStartWavelength - stepSize; i <= endWavelength; i = i + stepSize)
                                        {
                                            // When start and end are equal, the step is forced to
                                            // 1 after the first visit so the loop ends on the next
                                            // increment; a step of 0 would never advance i.
                                            // stepSize is passed by ref, so the change stays in
                                            // the caller.
                                            if (realStartWavelength == endWavelength)
                                            {
                                                stepSize = 1;
                                            }
                                            if (plateWavelengths.Contains(i))
                                            {
                                                // The first matching wavelength also writes the
                                                // column heading on the block's top row. row_temp
                                                // then moves down so the wavelength's own cell goes
                                                // below the heading.
                                                if (row_temp == row)
                                                {
                                                    // The top-left cell of the block labels the
                                                    // wavelength column.
                                                    if (rep == startIndex && tab == columnStart)
                                                    {
                                                        WriteExport(row, tab, Reporting.ResultWavelength, headerStyle, true, false, 0, true);

                                                    }
                                                    else if (_wellsTotal.Count > totalIndex)
                                                    {
                                                        // Kinetic per-well block: each column is headed by
                                                        // the elapsed time of the result at totalIndex since
                                                        // the earliest result in the list.
                                                        if (iterationCount > 1 && !exportTimes.Value)
                                                        {
                                                            string text = String.Format(Reporting.ResultKineticSampleTimeFormat, ResultFormatter.FormatTime(_wellsTotal[totalIndex].MeasurementTime - _wellsTotal.OrderBy(x => x.MeasurementTime).First().MeasurementTime));
                                                            WriteExport(row, tab, text, headerStyle, true, false, 0, true);
                                                        }
                                                        else if (startTimes == 1 && exportTimes.Value || (startTimes == 0 && exportTimes == false) || (iterationCount > 1 && exportTimes.Value))
                                                        {
                                                            int xCoord = wellsAvailable[wellIndex].WellLocationX;
                                                            int yCoord = wellsAvailable[wellIndex].WellLocationY;
                                                            // The plate's own well at the same coordinates
                                                            // supplies the replicate and sample for the heading.
                                                            Well wellSample = plates.Single(x => x.Id == currentPlate.Id).Wells.Single(x => x.WellLocationX == xCoord && x.WellLocationY == yCoord);
                                                            String name = ResultsCommon.GetWellName(wellCountY, wellsAvailable[wellIndex]);
                                                            wellIndex++;

                                                            // The heading is written only if the column's
                                                            // results belong to that well. Otherwise raise is
                                                            // cleared, the rest of the column is skipped and the
                                                            // tab does not advance.
                                                            if (_resultsAtWell.First().Well.WellLocationX == xCoord && _resultsAtWell.First().Well.WellLocationY == yCoord)
                                                            {
                                                                ResultBase.StyleData boldHeader = new ResultBase.StyleData() { StyleType = ResultBase.StyleType.AlignCenter, Bold = true };
                                                                if (_wellsTotal.First().StepType == StepType.SingleMeasurement)
                                                                {
                                                                    WriteExport(row, tab, wellSample.Replicate.Sample.Name, boldHeader, true, false, 0, true);
                                                                }
                                                                else if (wellSample.Replicate != null && wellSample.Replicate.Sample != null)
                                                                {
                                                                    WriteExport(row, tab, String.Format("{0} ({1})", wellSample.Replicate.Sample.Name, name), boldHeader, true, false, 0, true);
                                                                }
                                                                else
                                                                {
                                                                    WriteExport(row, tab, name, boldHeader, true, false, 0, true);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                raise = false;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // First timed pass: the column is headed as
                                                            // measurement time, and firstMeasurementTime is
                                                            // reset for this well.
                                                            firstMeasurementTime = -1;
                                                            WriteExport(row, tab, Reporting.ResultMeasurementTimeS, headerStyle, true, false, 0, true);

                                                        }
                                                    }
                                                    row_temp++;
                                                }
                                                if (raise)
                                                {
                                                    // The block's first column holds the wavelength
                                                    // values themselves, right-aligned.
                                                    if (tab == columnStart)
                                                    {
                                                        ResultBase.StyleData wavelength = new ResultBase.StyleData() { StyleType = ResultBase.StyleType.AlignRight };
                                                        
                                                        WriteExport(row_temp, tab, i.ToString(), wavelength, true, false, 0, true);
                                                    }
                                                    else
                                                    {
                                                        // A wavelength that the plate has but this well
                                                        // lacks gets a blank cell, so rows stay aligned
                                                        // across columns.
                                                        if (_resultsAtWell.Select(x => isEmissionSpectrum ? x.EmissionWavelength : x.ExcitationWavelength).Contains(i))
                                                        {
                                                            
                                                            // Skips the heading row, and stops once all of the
                                                            // column's results have been used.
                                                            if (row_temp != row && _resultsAtWell.Count > index)
                                                            {
                                                                var data = _resultsAtWell[index].Data;
                                                                String comment = " ";
                                                                // GetBackColor returns the cell colour and a
                                                                // comment. A comment that is not blank is written in
                                                                // place of the value.
                                                                Color color = ResultsCommon.GetBackColor(_resultsAtWell[index], out comment);

                                                                // wellIndex has already moved past the well named in
                                                                // the heading, so the value is checked against the
                                                                // entry one before it, or entry 0 when nothing was
                                                                // advanced. Per-well kinetic blocks use
                                                                // headerWellIndex in the same way.
                                                                int check = iterationCount > 1 && !exportTimes.Value ? headerWellIndex : wellIndex;
                                                                // Value pass: writes the data entry's value with
                                                                // style flags for saturated or disabled results,
                                                                // then advances index and totalIndex. totalIndex is
                                                                // capped at the last index, which the data-entry
                                                                // rewind above depends on.
                                                                if (startTimes == 1 && exportTimes.Value || (startTimes == 0 && exportTimes == false) || (iterationCount > 1))
                                                                {
                                                                    if (_resultsAtWell[index].Well.Id == wellsAvailable[check == 0 ? check : check - 1].Id)
                                                                    {
                                                                        ResultBase.StyleData wavelength = new ResultBase.StyleData() { StyleType = ResultBase.StyleType.AlignRight, Saturation = _resultsAtWell[index].Saturated, Disabled = _resultsAtWell[index].Disabled, IsBackColor = true, BackColor = color };
                                                                        if (!String.IsNullOrEmpty(comment) && !String.IsNullOrWhiteSpace(comment))
                                                                        {
                                                                            WriteExport(row_temp, tab, comment, wavelength, true, false, 0, true);
                                                                        }
                                                                        else
                                                                        {
                                                                            // The number of decimal digits in the value's own
                                                                            // text sets the displayed precision.
                                                                            WriteExport(row_temp, tab, data[dataIndex].Item2.ToString(), ResultFormatter.CountDecimalDigits(data[dataIndex].Item2.ToString(), 0), wavelength, true, false, 0, true);
                                                                        }

                                                                        index++;
                                                                        if (totalIndex + 1 < _wellsTotal.Count)
                                                                        {
                                                                            totalIndex++;
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // Time pass: writes the elapsed time of this result
                                                                    // since the same well's earliest result, with 2
                                                                    // digits. index advances even when the well check
                                                                    // fails, which keeps it in step with the rows.
                                                                    if (_resultsAtWell[index].Well.Id == wellsAvailable[check].Id)
                                                                    {
                                                                        if (firstMeasurementTime == -1)
                                                                        {
                                                                            firstMeasurementTime = _wellsTotal[totalIndex].MeasurementTime;
                                                                        }
                                                                        double currentTime = _resultsAtWell[index].MeasurementTime;
                                                                        double time = currentTime - validWellResults.Where(x => x.Plate.Id == currentPlate.Id && x.Well.Id == _resultsAtWell[index].Well.Id).First().MeasurementTime; 
                                                                        ResultBase.StyleData wavelength = new ResultBase.StyleData() { StyleType = ResultBase.StyleType.AlignRight, Saturation = _resultsAtWell[index].Saturated, Disabled = _resultsAtWell[index].Disabled };
                                                                        WriteExport(row_temp, tab, ResultFormatter.FormatTime(time), 2, wavelength, true, false, 0, true);

                                                                    }
                                                                    index++;
                                                                }
                                                            }

                                                        }
                                                        else
                                                        {
                                                            WriteExport(row_temp, tab, " ", null, true, false, 0, true);
                                                        }
                                                    }

                                                    row_temp++;
                                                }
                                            }
                                        }
                                        // Without exported times, a blank cell closes the column
                                        // below the last wavelength row.
                                        if (exportTimes.HasValue && exportTimes.Value == false)
                                        {
                                            WriteExport(row_temp, tab, " ", null, true, false, 0, true);
                                        }
                                        // Only columns other than the label column count as
                                        // passes.
                                        if (tab > columnStart)
                                        {
                                            startTimes++;
                                            // After a pass, index is rewound by the column's
                                            // result count so the value pass reads the same
                                            // results again. After the time pass it also writes,
                                            // below a spacer, the well's earliest measurement
                                            // time.
                                            if (timeMultiplier == 2 && raise && _resultsAtWell.First().Well.Id == wellsAvailable[wellCounter].Id)
                                            {
                                                if (exportTimes.HasValue && exportTimes.Value && startTimes == 1)
                                                {
                                                    //write most left down corner
                                                    ResultBase.StyleData wavelength = new ResultBase.StyleData() { StyleType = ResultBase.StyleType.AlignRight };
                                                    WriteExport(row_temp + 1, tab, " ", null, true, false, 0, true);
                                                    row_temp++;
                                                    WriteExport(row_temp, tab, ResultFormatter.FormatTime(validWellResults.Where(x => x.Well.Id == _resultsAtWell.First().Well.Id).First().MeasurementTime), 2, wavelength, true, false, 0, true);
                                                }
                                                index -= _resultsAtWell.Count();
                                            }
                                        }
                                        else if (exportTimes.HasValue && exportTimes.Value && tab == columnStart && iterationCount == 1)
                                        {
                                            WriteExport(row_temp + 1, tab, " ", null, true, false, 0, true);
                                            row_temp++;
                                            WriteExport(row_temp, tab, Reporting.ResultKineticTimeBase, null, true, false, 0, true);
                                            row_temp++;
                                            WriteExport(row_temp, tab, " ", null, true, false, 0, true);
                                            
                                        }

                                        // The tab moves only for columns that were written, so a
                                        // skipped well leaves no gap.
                                        if (raise)
                                        {            
                                            tab = tab + 1;
                                        }
                                    }
                                }
                                // When a column was dropped during a timed export, the tab steps
                                // back one and that cell is blanked.
                                if (exportTimes.HasValue && exportTimes.Value && _resultsAtWell.First().Well.Id != wellsAvailable[wellCounter].Id && (!raise))
                                {
                                    tab = tab - 1;
                                    WriteExport(row, tab, " ", null, true, false, 0, true);
                                                              
                                }
                                wellCounter++;
                            }
                            if (exportTimes.HasValue && exportTimes.Value && raise == false)
                            {
                                WriteExport(row, tab, " ", null, true, false, 0, true);
                            }
                            // The row moves down by the number of plate wavelengths plus 3, and by
                            // 2 more with times. The next sub-table therefore starts below the
                            // heading, the wavelength rows and a gap.
                            if (exportTimes.HasValue && exportTimes.Value)
                            {                                
                                row = row + 2;                                
                            }
                            row = row + plateWavelengths.Count();

                            
                            row = row + 3;
                            UpdateStartRow();
                        }
                        

                        // blockStart moves past this block's share. For per-well kinetic blocks
                        // that is measurementCountPerWell × iterationCountPerWell; otherwise it is
                        // the block's result count wellInPlateCount.
                        if (iterationCount > 1 && !exportTimes.Value)
                        {
                            blockStart = blockStart + (measurementCountPerWell * iterationCountPerWell);
                        }
                        else
                        {
                            blockStart = blockStart + wellInPlateCount;
                        }                       
                        UpdateStartRow();
                        ColToLeft = true;
                    }
                }

                // The next plate starts again from all results, not from the last group's.
                _wellsTotal = OrderResults(iterationCount, measurementResults, exportTimes.Value, orderByRows.Value, isEmissionSpectrum);
            }
            #endregion
        }
        /// <summary>
        /// Writes cuvette results and uses only the first well of each plate for column checks.
        /// Without exported times, iterationCount is replaced by the number of cuvettes, so the
        /// outer loop runs once per cuvette; with exported times it runs once per iteration.
        /// Columns are laid side by side from firstTab, one per cuvette or iteration instead of one
        /// per well. totalIndex, index and _resultsAtWell play the same roles as in ExtractPlate.
        /// </summary>
        private void ExtractCuvette(ref int row, ref int tab, List<Results> measurementResults, bool? exportTimes, int iterationCount, ref int iterationCountPerWell, int timeMultiplier, bool isEmissionSpectrum, int realStartWavelength, int endWavelength, ref int stepSize, int measurementCountPerWell, int wellCountY, List<Plate> plates, ref List<Well> wellsAvailable, ResultBase.StyleData headerStyle)
        {
            int totalIndex = 0;
            LinkedList<int> plateWavelengths;

            int index = 0;
            double firstMeasurementTime = -1;
            List<Results> validWellResults = new List<Results>();
            // firstTab marks the wavelength label column, and rowTime is the row every block
            // heading returns to.
            int firstTab = tab;
            int rowTime = row;
            bool raise = false;
            int wellInPlateCount = 1;
            if (!exportTimes.Value)
                 iterationCount = plates.Count;

            #region multiple plates
            //multiple plates have the same wavelength range
            for (int platecounting = 0; platecounting < iterationCount; platecounting++ )
            {
                // Timed kinetic export: one heading per iteration, showing elapsed time since the
                // earliest result; each later iteration moves one column right.
                if (iterationCount > 1 && exportTimes.Value)
                {
                    wellInPlateCount = measurementResults.Where(x => x.Iteration == platecounting).Count();
                    if (_wellsTotal.Count > totalIndex)
                    {
                        row = rowTime;
                        
                        if (platecounting > 0)
                        {
                            if (iterationCount > 1 && !exportTimes.Value)
                            {

                                tab += iterationCount + 2;
                                if (wellInPlateCount / measurementCountPerWell == 1)
                                {
                                    tab = tab + 1;
                                }
                            }
                            else
                            {
                                tab = tab + 1;
                            }
                            
                        }

                        String text = String.Empty;
                        double iterationTime = _wellsTotal.Where(x => x.Iteration == platecounting).OrderBy(x => x.MeasurementTime).First().MeasurementTime;
                        text = String.Format(Reporting.ResultKineticTimeFormat, ResultFormatter.FormatTime(iterationTime - _wellsTotal.OrderBy(x => x.MeasurementTime).First().MeasurementTime));
                        WriteExport(row, tab, text, headerStyle, true, false, 0, true);

                        row = row + 1;
                    }
                }
                else if (iterationCount > 1)
                {
                    wellInPlateCount = measurementResults.Where(x => x.Iteration == platecounting).Count();
                    if (_wellsTotal.Count > totalIndex)
                    {
                        row = rowTime;

                        if (platecounting > 0)
                        {
                            tab = tab + 1;                            
                        }

                        String text = String.Empty;

                        Well currentWell = measurementResults.Where(x => x.Iteration == _wellsTotal[totalIndex].Iteration && x.Plate.Id == plates[platecounting].Id).First().Well;
                        if (currentWell != null && _wellsTotal.First().StepType == StepType.SingleMeasurement)
                        {
                            text = currentWell.Replicate.Sample.Name;
                        }
                        else if (currentWell != null && currentWell.Replicate != null && currentWell.Replicate.Sample != null)
                        {
                            text = String.Format("{0} ({1})", currentWell.Replicate.Sample.Name, plates[platecounting].Name);
                        }

                        if (tab == 0)
                        {
                            WriteExport(row, tab + 1, text, headerStyle, true, false, 0, true);
                        }
                        else
                        {
                            WriteExport(row, tab, text, headerStyle, true, false, 0, true);
                        }
                        row = row + 1;
                    }
                }
                // Kinetic data without times repeats the inner loop once per distinct iteration
                // but always on the outer loop's cuvette. Other cases visit each plate in order.
                int firstPlateIndex = 0;
                int plateCount = plates.Count;
                if(iterationCount > 1 && !exportTimes.Value)
                {
                    plateCount = _wellsTotal.Select(x => x.Iteration).Distinct().Count();
                }
                for (int plate = firstPlateIndex; plate < plateCount; plate++) 
                {
                    Plate currentPlate;
                    if (iterationCount > 1 && !exportTimes.Value)
                    {
                        currentPlate = plates[platecounting];
                    }
                    else
                    {
                        currentPlate = plates[plate];
                    }
                    wellInPlateCount = measurementResults.Where(x => x.Plate.Id == currentPlate.Id && x.Iteration == _wellsTotal[totalIndex].Iteration).Count();
                    plateWavelengths = new LinkedList<int>(measurementResults.Where(x => x.Plate.Id == currentPlate.Id).Select(x => isEmissionSpectrum ? x.EmissionWavelength : x.ExcitationWavelength).Distinct().OrderBy(x => x));
                    wellsAvailable.Clear();
                    // Only the cuvette's first well is kept, and the heading and corner checks
                    // compare against it.
                    wellsAvailable.Add(_wellsTotal.Where(x => x.Plate.Id == currentPlate.Id).ToList().First().Well);
                    validWellResults.Clear();
                    foreach (Guid wellId in measurementResults.Where(x => x.Plate.Id == currentPlate.Id).Select(x => x.Well.Id).Distinct())
                    {
                        validWellResults.Add(measurementResults.Where(x => x.Well.Id == wellId && x.Plate.Id == currentPlate.Id).OrderBy(x => x.MeasurementTime).First());
                    }
                    iterationCountPerWell = _wellsTotal.Where(x => x.Plate.Id == currentPlate.Id && x.Well.Id == _wellsTotal[totalIndex].Well.Id).Select(x => x.Iteration).Distinct().Count();
                    // Unlike the plate layout, the column takes every result of this cuvette at
                    // the current iteration, sorted by wavelength.
                    _resultsAtWell = _wellsTotal.Where(x => x.Plate.Id == currentPlate.Id && x.Iteration == _wellsTotal[totalIndex].Iteration).OrderBy(x => isEmissionSpectrum ? x.EmissionWavelength : x.ExcitationWavelength).ToList();

                    raise = true;
                    index = 0;
                    // One pass per data entry, as in ExtractPlate. Here, though, totalIndex is
                    // rewound by one per entry instead of by a block size, and index is reset to 0
                    // after each entry when there are several.
                    for (int dataIndex = 0; dataIndex < _wellsTotal.First().Data.Count; dataIndex++)
				    {
                        Results currentResult;
                        int startTimes = 0;
                        if (totalIndex < _wellsTotal.Count)
                        {
                            currentResult = _wellsTotal[totalIndex];
                        }
                        else
                        {
                            currentResult = _wellsTotal.Last();
                        }
                        wellInPlateCount = _wellsTotal.Where(x => x.Plate.Id == currentPlate.Id && x.Iteration == currentResult.Iteration).Count();
                        if (_wellsTotal.First().Data.Count > 1)
                        {
                            if (totalIndex + 1 == _wellsTotal.Count)
                            {
                                totalIndex++;
                            }
                            if(dataIndex > 0)
                            {
                                totalIndex--;
                            }
                            if (totalIndex < 0)
                            {
                                totalIndex = 0;
                            }

                            // The entry label is written for every entry except the first entry on
                            // later plates. Only the first entry of the first plate moves the row
                            // down two.
                            if((dataIndex == 0 && plate == 0) || dataIndex > 0)
                            {
                                if (tab == 0 && (!exportTimes.Value))
                                {
                                    WriteExport(row, tab + 1, _wellsTotal.First().Data[dataIndex].Item1, headerStyle, true, false, 0, true);
                                }
                                else
                                {
                                    WriteExport(row, tab, _wellsTotal.First().Data[dataIndex].Item1, headerStyle, true, false, 0, true);
                                    
                                }
                                
                            }
                            if (dataIndex == 0 && plate == 0)
                            {
                                row = row + 2;   
                            }

                        }


                        // Same pass structure as ExtractPlate: the label column first, then one
                        // pass, or a time pass and a value pass when timeMultiplier is 2.
                        while (startTimes < timeMultiplier)
                        {

                            int row_temp = row;

                            if (raise)
                            {
                                StartRowIndex = row;

                                for (int i = realStartWavelength - stepSize; i <= endWavelength; i = i + stepSize)
                                {
                                    if (realStartWavelength == endWavelength)
                                    {
                                        stepSize = 1;
                                    }
                                    if (plateWavelengths.Contains(i))
                                    {
                                        if (row_temp == row)
                                        {

                                            if (plate == firstPlateIndex && tab == firstTab)
                                            {
                                                WriteExport(row, tab, Reporting.ResultWavelength, headerStyle, true, false, 0, true);
                                            }
                                            
                                            else
                                            {
                                                if (totalIndex < _wellsTotal.Count)
                                                {
                                                    currentResult = _wellsTotal[totalIndex];
                                                }
                                                else
                                                {
                                                    currentResult = _wellsTotal.Last();
                                                }
                                                if (iterationCount > 1 && !exportTimes.Value)
                                                {
                                                    // The heading is the earliest time on the result's
                                                    // cuvette, relative to the earliest result overall.
                                                    string text = String.Format(Reporting.ResultKineticSampleTimeFormat, ResultFormatter.FormatTime(_wellsTotal.Where(x => x.Plate.Id == currentResult.Plate.Id).Min(x => x.MeasurementTime) - _wellsTotal.OrderBy(x => x.MeasurementTime).First().MeasurementTime));
                                                    WriteExport(row, tab, text, headerStyle, true, false, 0, true);
                                                }
                                                else if (startTimes == 1 && exportTimes.Value || (startTimes == 0 && exportTimes == false) || (iterationCount > 1 && exportTimes.Value))
                                                {
                                                    // Cuvette headings are written only for the first
                                                    // data entry. The text is the cuvette name, followed
                                                    // in parentheses by the sample of the cuvette's
                                                    // first well when the current result has a named
                                                    // sample.
                                                    if (dataIndex == 0)
                                                    {
                                                        int xCoord = wellsAvailable.First().WellLocationX;
                                                        int yCoord = wellsAvailable.First().WellLocationY;
                                                        Well wellSample = plates.Single(x => x.Id == currentPlate.Id).Wells.Single(x => x.WellLocationX == xCoord && x.WellLocationY == yCoord);
                                                        if (_resultsAtWell.First().Well.WellLocationX == xCoord && _resultsAtWell.First().Well.WellLocationY == yCoord)
                                                        {
                                                            ResultBase.StyleData boldHeader = new ResultBase.StyleData() { StyleType = ResultBase.StyleType.AlignCenter, Bold = true };
                                                            String text = currentPlate.Name;
                                                            
                                                            if (currentResult.Sample != null && (!String.IsNullOrEmpty(currentResult.Sample.Name)))
                                                                text += String.Format(" ({0})", currentPlate.Wells.First().Replicate.Sample.Name);
                                                            if (wellSample.Replicate != null && wellSample.Replicate.Sample != null)
                                                                WriteExport(row, tab, text, boldHeader, true, false, 0, true);
                                                            else
                                                                WriteExport(row, tab, text, boldHeader, true, false, 0, true);
                                                        }
                                                        else
                                                        {
                                                            raise = false;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    if (dataIndex == 0)
                                                    {
                                                        firstMeasurementTime = -1;
                                                        WriteExport(row, tab, Reporting.ResultMeasurementTimeS, headerStyle, true, false, 0, true);
                                                    }
                                                }
                                            }
                                            row_temp++;
                                        }
                                        if (raise)
                                        {
                                            if (tab == firstTab)
                                            {
                                                ResultBase.StyleData wavelength = new ResultBase.StyleData() { StyleType = ResultBase.StyleType.AlignRight };
                                                WriteExport(row_temp, tab, i.ToString(), wavelength, true, false, 0, true);
                                            }
                                            else
                                            {
                                                if (_resultsAtWell.Select(x => isEmissionSpectrum ? x.EmissionWavelength : x.ExcitationWavelength).Contains(i))
                                                {
                                                    if (row_temp != row && _resultsAtWell.Count > index)
                                                    {
                                                        var data = _resultsAtWell[index].Data;
                                                        

                                                        String comment = " ";
                                                        Color color = ResultsCommon.GetBackColor(_resultsAtWell[index], out comment);

                                                        // Values are written on the second timed pass, on
                                                        // the untimed pass, for kinetic data, and for every
                                                        // data entry after the first. The time column is
                                                        // filled only for the first entry.
                                                        if(exportTimes.Value && (startTimes == 1) || startTimes == 0 && !exportTimes.Value || iterationCount > 1 || dataIndex > 0)
                                                        {
                                                            ResultBase.StyleData wavelength = new ResultBase.StyleData()
                                                            {
                                                                StyleType = ResultBase.StyleType.AlignRight,
                                                                Saturation = _resultsAtWell[index].Saturated,
                                                                Disabled = _resultsAtWell[index].Disabled,
                                                                IsBackColor = true,
                                                                BackColor = color
                                                            };

                                                            if (!String.IsNullOrEmpty(comment) && !String.IsNullOrWhiteSpace(comment))
                                                            {
                                                                WriteExport(row_temp, tab, comment, wavelength, true, false, 0, true);
                                                            }
                                                            else
                                                            {
                                                                WriteExport(row_temp, tab, data[dataIndex].Item2.ToString(), ResultFormatter.CountDecimalDigits(data[dataIndex].Item2.ToString(), 0), wavelength, true, false, 0, true);
                                                            }
                                               
                                                            index++;
                                                            if (totalIndex + 1 < _wellsTotal.Count)
                                                            {
                                                                totalIndex++;
                                                            }
                                                        }
                                                        else if (dataIndex == 0)
                                                        {
                                                            if (firstMeasurementTime == -1)
                                                            {
                                                                firstMeasurementTime = currentResult.MeasurementTime;
                                                            }
                                                            double currentTime = _resultsAtWell[index].MeasurementTime;
                                                            double time = currentTime - validWellResults.Where(x => x.Plate.Id == currentPlate.Id && x.Well.Id == _resultsAtWell[index].Well.Id).First().MeasurementTime; 
                                                            ResultBase.StyleData wavelength = new ResultBase.StyleData() { StyleType = ResultBase.StyleType.AlignRight, Saturation = _resultsAtWell[index].Saturated, Disabled = _resultsAtWell[index].Disabled };
                                                            WriteExport(row_temp, tab, ResultFormatter.FormatTime(time), 2, wavelength, true, false, 0, true);

                                                            index++;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    WriteExport(row_temp, tab, " ", null, true, false, 0, true);
                                                }
                                            }

                                            row_temp++;
                                        }
                                    }
                                }
                                if (exportTimes.HasValue && exportTimes.Value == false)
                                {
                                    WriteExport(row_temp, tab, " ", null, true, false, 0, true);
                                }
                                if (tab > firstTab)
                                {
                                    startTimes++;
                                    // The index rewind and corner time apply only to the first
                                    // data entry of a timed export.
                                    if (timeMultiplier == 2 && raise && (_resultsAtWell.First().Well.Id == wellsAvailable.First().Id) && dataIndex == 0)
                                    {
                                        if (exportTimes.HasValue && exportTimes.Value && startTimes == 1)
                                        {
                                            //write most left down corner
                                            ResultBase.StyleData wavelength = new ResultBase.StyleData() { StyleType = ResultBase.StyleType.AlignRight };
                                            WriteExport(row_temp + 1, tab, " ", null, true, false, 0, true);
                                            row_temp++;
                                            WriteExport(row_temp, tab, ResultFormatter.FormatTime(validWellResults.Where(x => x.Well.Id == _resultsAtWell.First().Well.Id).First().MeasurementTime), 2, wavelength, true, false, 0, true);
                                        }
                                        index -= _resultsAtWell.Count();
                                    }
                                }
                                else if (exportTimes.HasValue && exportTimes.Value && tab == firstTab && iterationCount == 1 && (dataIndex == 0))
                                {
                                    row_temp++;
                                    WriteExport(row_temp, tab, Reporting.ResultKineticTimeBase, null, true, false, 0, true);
                                    row_temp++;
                                    WriteExport(row_temp, tab, " ", null, true, false, 0, true);

                                }

                                // With exported times, the tab moves on every pass of the first
                                // entry but only after even-numbered passes of later entries.
                                // Without times it moves after each written column.
                                if (raise && exportTimes.HasValue && exportTimes.Value && ((dataIndex == 0) || (dataIndex > 0 && (startTimes % 2 == 0))))
                                {
                                    tab = tab + 1;
                                }
                                if (raise && exportTimes.HasValue && !exportTimes.Value)
                                {
                                    tab = tab + 1;
                                }
                            }
                        }
                        // With several data entries, the next entry reads its column from the
                        // first result again.
                        if (_wellsTotal.First().Data.Count > 1)
                        {
                            index = 0;
                        }
                        // When a timed column was dropped, the tab steps back one and that cell is
                        // blanked.
                        if (exportTimes.HasValue && exportTimes.Value && _resultsAtWell.First().Well.Id != wellsAvailable.First().Id && (!raise))
                        {
                            tab = tab - 1;
                            WriteExport(row, tab, " ", null, true, false, 0, true);
                                                              
                        }
                    }

                    if (exportTimes.HasValue && exportTimes.Value && raise == false)
                    {
                        WriteExport(row, tab, " ", null, true, false, 0, true);
                    }                       
                }

                UpdateStartRow();
                ColToLeft = true;
            }
            #endregion
        }
        /// <summary>
        /// Derives the wavelength range and step in three stages. First it uses the result node's
        /// wavelength format and any spectral reduction ancestor, then calculation data for
        /// calculated spectra, and finally, if start, end and step are all still 0, the minimum and
        /// maximum of the results themselves. realStartWavelength is where the row loop begins and
        /// falls back to startWavelength. The method also computes the layout counts and assigns
        /// _wellsTotal, so _isCuvette must be set first.
        /// </summary>
        private void InitializeValues(Session session, ResultTreeNode resultNode, ref bool isEmissionSpectrum, 
            ref int startWavelength, ref int realStartWavelength, ref int endWavelength, ref int stepSize,
            out int measurementCountPerWell, out List<Plate> plates, out int wellCountY, out int iterationCount, 
            List<Results> results, bool exportTimes, bool orderByRows, bool calculation)
        {
            WavelengthInfo wavelengthInfo = resultNode.Calculation.Item.WavelengthInfo;
            // The spectral reduction ancestor, if there is one, supplies the reduced wavelength
            // range.
            SpectralReductionStep red = (resultNode.Calculation.Step.GetAncestor(StepType.SpectralReduction, true) as SpectralReductionStep);
            if (wavelengthInfo.WavelengthFormat != WavelengthFormat.Table)
            {
                isEmissionSpectrum = wavelengthInfo.IsEmissionSpectrum;
                // A range whose reduction ancestor has both bounds takes the reduced bounds.
                // realStartWavelength comes from the measurement step's own start, so the row loop
                // steps from the scanned start.
                if (wavelengthInfo.WavelengthFormat == WavelengthFormat.Range && red != null && red.StartWavelength.HasValue && red.EndWavelength.HasValue)
                {
                    startWavelength = red.StartWavelength.Value;
                    endWavelength = red.EndWavelength.Value;
                    if (results.First().MeasurementStep is FluorometricSpectrumMeasurementStep)
                    {
                        realStartWavelength = ((FluorometricSpectrumMeasurementStep)results.First().MeasurementStep).StartWavelength.Value;
                    }
                    else if (results.First().MeasurementStep is LuminometricSpectrumMeasurementStep)
                    {
                        realStartWavelength = ((LuminometricSpectrumMeasurementStep)results.First().MeasurementStep).StartWavelength;
                    }
                    else if (results.First().MeasurementStep is TRFSpectrumMeasurementStep)
                    {
                        realStartWavelength = ((TRFSpectrumMeasurementStep)results.First().MeasurementStep).StartWavelength.Value;
                    }
                    else if (results.First().MeasurementStep is PhotometricSpectrumMeasurementStep)
                    {
                        realStartWavelength = ((PhotometricSpectrumMeasurementStep)results.First().MeasurementStep).StartWavelength.Value;
                    }
                }
                else if (!isEmissionSpectrum)
                {
                    startWavelength = results.OrderBy(x => x.ExcitationWavelength).First().ExcitationWavelength;
                    endWavelength = results.OrderBy(x => x.ExcitationWavelength).Last().ExcitationWavelength;
                }
                else
                {
                    startWavelength = results.OrderBy(x => x.EmissionWavelength).First().EmissionWavelength;
                    endWavelength = results.OrderBy(x => x.EmissionWavelength).Last().EmissionWavelength;
                }
                // The step comes from the emission or excitation spectrum settings, matching the
                // direction chosen above.
                stepSize = isEmissionSpectrum ? wavelengthInfo.EmissionSpectrum.StepSize : wavelengthInfo.ExcitationSpectrum.StepSize;
            }
            else
            {
                // Table format: the step comes from the first result's measurement step, and with
                // a linear-combination reduction that step's start becomes realStartWavelength.
                if (results.First().MeasurementStep is FluorometricSpectrumMeasurementStep)
                {
                    FluorometricSpectrumMeasurementStep step = results.First().MeasurementStep as FluorometricSpectrumMeasurementStep;
                    if (step != null)
                    {
                        stepSize = step.StepSize.Value;
                    }
                    if (red != null && red.CalculationType == CalculationType.LinearCombination)
                    {
                        realStartWavelength = step.StartWavelength.Value;
                    }

                }
                else if (results.First().MeasurementStep is LuminometricSpectrumMeasurementStep)
                {
                    LuminometricSpectrumMeasurementStep step = results.First().MeasurementStep as LuminometricSpectrumMeasurementStep;
                    if (step != null)
                    {
                        stepSize = step.StepSize;
                    }
                    if (red != null && red.CalculationType == CalculationType.LinearCombination)
                    {
                        realStartWavelength = step.StartWavelength;
                    }
                }
                else if (results.First().MeasurementStep is TRFSpectrumMeasurementStep)
                {
                    TRFSpectrumMeasurementStep step = results.First().MeasurementStep as TRFSpectrumMeasurementStep;
                    if (step != null)
                    {
                        stepSize = step.StepSize.Value;
                    }
                    if (red != null && red.CalculationType == CalculationType.LinearCombination)
                    {
                        realStartWavelength = step.StartWavelength.Value;
                    }
                }
                else if (results.First().MeasurementStep is PhotometricSpectrumMeasurementStep)
                {
                    PhotometricSpectrumMeasurementStep step = results.First().MeasurementStep as PhotometricSpectrumMeasurementStep;
                    if (step != null)
                    {
                        stepSize = step.StepSize.Value;
                    }
                    if (red != null && red.CalculationType == CalculationType.LinearCombination)
                    {
                        realStartWavelength = step.StartWavelength.Value;
                    }
                }
                // Named entries in the first result's CustomCalculationData override start, end
                // and direction. The values are cast directly, so StartWavelength and
                // EndWavelength must be stored as Int32 and WavelengthType as the enum.
                if (results.First().CustomCalculationData.Count > 0)
                {
                    foreach (Tuple<String, Object> item in results.First().CustomCalculationData)
                    {
                        if (item.Item1.CompareTo("StartWavelength") == 0)
                        {
                            startWavelength = (Int32)item.Item2;
                        }
                        else if (item.Item1.CompareTo("EndWavelength") == 0)
                        {
                            endWavelength = (Int32)item.Item2;
                        }
                        else if (item.Item1.CompareTo("WavelengthType") == 0)
                        {
                            if ((WavelengthType)item.Item2 == WavelengthType.Emission)
                            {
                                isEmissionSpectrum = true;
                            }
                            else
                            {
                                isEmissionSpectrum = false;
                            }
                        }
                    }
                }
                else if (red != null && red.CalculationType == CalculationType.LinearCombination && wavelengthInfo.WavelengthFormat == WavelengthFormat.Table)
                {
                    startWavelength = red.StartWavelength.Value;
                    endWavelength = red.EndWavelength.Value;
                }
            }
            // A realStartWavelength of 0 is treated as unset.
            if (realStartWavelength == 0)
            {
                realStartWavelength = startWavelength;
            }

            CalculationType cType = CalculationType.None;
            // For calculations, the last CalculationType entry in the first result's data decides
            // any step or range adjustment.
            if (calculation)
            {
                foreach (Tuple<string, object> item in results.First().CustomCalculationData)
                {
                    if (item.Item1.CompareTo("CalculationType") == 0)
                    {
                        cType = (CalculationType)item.Item2;
                    }
                }
                // For a subtraction spectrum with no step, the step spans the two wavelengths: 400
                // and 450 give 50, and the row loop visits 350, 400 and 450.
                if (cType == CalculationType.SubtractionSpectrum)
                {
                    // - measurement: substraction spectra of PER =WL1 - WL2 //
                    if(stepSize == 0)
                        stepSize = endWavelength - startWavelength;
                }
                // A sum spectrum collapses the range to its start, giving a single-wavelength
                // table.
                if (cType == CalculationType.SumSpectrum)
                {
                    // + measurement: sum spectra of PER ==WL1 + WL2 //
                    endWavelength = startWavelength;
                }
            }
            
            // Counts the results sharing the first result's well and iteration, which is the row
            // count of one well's column: a well read at 10 wavelengths gives 10.
            measurementCountPerWell = results.Where(x => x.Well == results.First().Well && x.Iteration == results.First().Iteration).Count();
            // Distinct plates sorted by PlateNumber; the extract methods walk them in this order,
            // which matches the PlateNumber key in OrderResults.
            plates = results.Select(x => x.Plate).Distinct().OrderBy(x => x.PlateNumber).ToList();
            wellCountY = results.First().Plate.PlateTemplate.WellCountY;
            iterationCount = results.Select(x => x.Iteration).Distinct().Count();

            // Fallback when nothing set a range: the range is the min and max of the results, and
            // the step is their difference. A single wavelength such as 450..450 gives a step of
            // 0, which is raised to 1.
            if (startWavelength == 0 && endWavelength == 0 && stepSize == 0)
            {
                isEmissionSpectrum = wavelengthInfo.IsEmissionSpectrum;
                if (isEmissionSpectrum)
                {
                    startWavelength = results.Select(x => x.EmissionWavelength).Min();
                    endWavelength = results.Select(x => x.EmissionWavelength).Max();
                }
                else
                {
                    startWavelength = results.Select(x => x.ExcitationWavelength).Min();
                    endWavelength = results.Select(x => x.ExcitationWavelength).Max();
                }
                stepSize = endWavelength - startWavelength;
                if (stepSize == 0)
                {
                    stepSize = 1;
                }
            }
            // The list is ordered with the final emission flag, so a direction changed by
            // calculation data or by the fallback also changes the wavelength key.
            _wellsTotal = OrderResults(iterationCount, results, exportTimes, orderByRows, isEmissionSpectrum);
        }
        /// <summary>
        /// Returns the results sorted for export. Each OrderBy is stable and re-sorts the whole
        /// sequence, so the last key is the primary one. For a plate with one iteration and
        /// orderByRows, the order is PlateNumber, Iteration, WellLocationY, WellLocationX, then
        /// wavelength. A non-empty sampleGroup keeps only results whose SampleGroups contain that
        /// id; the default Guid is Guid.Empty and means no filter.
        /// </summary>
        private List<Results> OrderResults(int iterationCount, List<Results> results, bool exportTimes, bool orderByRows, bool isEmissionLocal, Guid sampleGroup = new Guid()) 
        {
            if (!_isCuvette) 
            {
                if (sampleGroup == Guid.Empty)
                {
                    // Single iteration or timed export: iteration outranks well position, so each
                    // iteration's wells form a contiguous run that one block walks through.
                    if (iterationCount == 1 || iterationCount > 1 & exportTimes)
                    {
                        if (orderByRows)
                        {
                            return results.OrderBy(x => isEmissionLocal ? x.EmissionWavelength : x.ExcitationWavelength).OrderBy(x => x.Well.WellLocationX).OrderBy(x => x.Well.WellLocationY).OrderBy(x => x.Iteration).OrderBy(x => x.Plate.PlateNumber).ToList();
                        }
                        else
                        {
                            return results.OrderBy(x => isEmissionLocal ? x.EmissionWavelength : x.ExcitationWavelength).OrderBy(x => x.Well.WellLocationY).OrderBy(x => x.Well.WellLocationX).OrderBy(x => x.Iteration).OrderBy(x => x.Plate.PlateNumber).ToList();
                        }
                    }
                    else
                    {
                        // Kinetic data without times: well position outranks iteration, so each
                        // well's iterations are contiguous, matching one block per well.
                        if (orderByRows)
                        {
                            return results.OrderBy(x => isEmissionLocal ? x.EmissionWavelength : x.ExcitationWavelength).OrderBy(x => x.Iteration).OrderBy(x => x.Well.WellLocationX).OrderBy(x => x.Well.WellLocationY).OrderBy(x => x.Plate.PlateNumber).ToList();
                        }
                        else
                        {
                            return results.OrderBy(x => isEmissionLocal ? x.EmissionWavelength : x.ExcitationWavelength).OrderBy(x => x.Iteration).OrderBy(x => x.Well.WellLocationY).OrderBy(x => x.Well.WellLocationX).OrderBy(x => x.Plate.PlateNumber).ToList();
                        }
                    }

                }
                else
                {
                    // Same orderings as above, applied after filtering to the requested sample
                    // group.
                    if (iterationCount == 1 || iterationCount > 1 & exportTimes)
                    {
                        if (orderByRows)
                        {
                            return results.Where(x => x.SampleGroups.FirstOrDefault(y => y.Id == sampleGroup) != null).OrderBy(x => isEmissionLocal ? x.EmissionWavelength : x.ExcitationWavelength).OrderBy(x => x.Well.WellLocationX).OrderBy(x => x.Well.WellLocationY).OrderBy(x => x.Iteration).OrderBy(x => x.Plate.PlateNumber).ToList();
                        }
                        else
                        {
                            return results.Where(x => x.SampleGroups.FirstOrDefault(y => y.Id == sampleGroup) != null).OrderBy(x => isEmissionLocal ? x.EmissionWavelength : x.ExcitationWavelength).OrderBy(x => x.Well.WellLocationY).OrderBy(x => x.Well.WellLocationX).OrderBy(x => x.Iteration).OrderBy(x => x.Plate.PlateNumber).ToList();
                        }
                    }
                    else
                    {
                        if (orderByRows)
                        {
                            return results.Where(x => x.SampleGroups.FirstOrDefault(y => y.Id == sampleGroup) != null).OrderBy(x => isEmissionLocal ? x.EmissionWavelength : x.ExcitationWavelength).OrderBy(x => x.Iteration).OrderBy(x => x.Well.WellLocationX).OrderBy(x => x.Well.WellLocationY).OrderBy(x => x.Plate.PlateNumber).ToList();
                        }
                        else
                        {
                            return results.Where(x => x.SampleGroups.FirstOrDefault(y => y.Id == sampleGroup) != null).OrderBy(x => isEmissionLocal ? x.EmissionWavelength : x.ExcitationWavelength).OrderBy(x => x.Iteration).OrderBy(x => x.Well.WellLocationY).OrderBy(x => x.Well.WellLocationX).OrderBy(x => x.Plate.PlateNumber).ToList();
                        }
                    }
                }
            }
            else 
            {
                // Cuvettes have no well-location keys, so the order is plate number, then
                // iteration, then wavelength.
                if (sampleGroup == Guid.Empty)
                {
                    return results.OrderBy(x => isEmissionLocal ? x.EmissionWavelength : x.ExcitationWavelength).OrderBy(x => x.Iteration).OrderBy(x => x.Plate.PlateNumber).ToList();
                }
                else
                {
                    return results.Where(x => x.SampleGroups.FirstOrDefault(y => y.Id == sampleGroup) != null).OrderBy(x => isEmissionLocal ? x.EmissionWavelength : x.ExcitationWavelength).OrderBy(x => x.Iteration).OrderBy(x => x.Plate.PlateNumber).ToList();
                }
            }
        }
    }
}
