/*
 * Writes kinetic end-point reader results as grids of reads by wells through the base class's
 * WriteExport, with one block per plate, wavelength, optional sample group and data field.
 * ExtractKineticEndPointData picks the layout: cuvette sessions go to Cuvette, which groups by
 * excitation wavelength and sample group and hands each data field to CuvetteIndividuals or
 * CuvetteAverages. Plate sessions use InitializeValues for the read range and OrderResults for a
 * sorted list that a running index walks through in step with nested plate, wavelength,
 * sample-group, field and read loops. The _isCuvette field is set at the start of
 * ExtractKineticEndPointData and read by OrderResults, so OrderResults relies on that call having
 * run first. Times are shown relative to each well's or cuvette's earliest reading, either
 * averaged per read row or beside each value, followed by a time-base row of absolute start times.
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
    /// Extract Reader KineticEndPoint Results
    /// </summary>
    public class ResultKineticEndPoint : ResultBase
    {
        private ResultsCommon _resultsCommon;
        /// <summary>
        /// Set by ExtractKineticEndPointData from the session's first plate template before any
        /// other work; OrderResults reads it to choose between plate sort keys (plate, wavelength,
        /// read, well position) and cuvette sort keys (wavelength, read, plate number).
        /// </summary>
        private bool _isCuvette;

        /// <summary>
        /// The KineticEndpoint report.
        /// </summary>
        /// <param name="target">The target object to write</param>
        public ResultKineticEndPoint(object target)
            : base(target, true, 15)
        {
            _resultsCommon = new ResultsCommon(target);
            // Passed to WriteExport together with the wavelength and plate-name headings of the
            // plate layout and the wavelength heading of the cuvette layout.
            TabsPerRow = 6;
        }

        /// <summary>
        /// Extracts the kinetic endpoint data.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="row">The row.</param>
        /// <param name="tab">The tab.</param>
        /// <param name="resultNode">The result node.</param>
        /// <param name="measurementResults">The measurement results.</param>
        /// <param name="individualTime">
        /// Should the measure time period for a row of wells be on their own line instead of behind each well value. 
        /// </param>
        /// <param name="orderByRows">
        /// Should the measurement results be ordered rows or columns first.
        /// </param>
        /// <param name="manySGCalcsInWell">
        /// Should the calculations be taken from many Sample Group Wells or a single one.
        /// </param>
        public void ExtractKineticEndPointData(
            Session session,
            int row,
            int tab,
            ResultTreeNode resultNode,
            List<Results> measurementResults,
            bool? individualTime = false,
            bool? orderByRows = true,
            bool? manySGCalcsInWell = false)
        {
            // Decided from the first plate of the session layout alone; the cuvette path writes
            // its own layout and returns at once, so none of the plate counters below are used for
            // cuvettes.
            _isCuvette = session.PlateLayout.Plates.First().PlateTemplate.Type == PlateTemplateType.Cuvette;
            if (_isCuvette)
            {
                Cuvette(row, tab, measurementResults, individualTime);
                return;
            }

            int wellCountMeasurments = 0;
            int wellCounter = 0;
            // Index into orderedResults of the next result to write. The value loop advances it by
            // one per written cell and it carries over between plates and wavelengths unless the
            // sample-group search repositions it, so the loops depend on orderedResults being
            // sorted in the same plate, wavelength, read and well order that they run in.
            int measurementCounter = 0;
            int wellCountY = 0;
            int iterationStart = 0;
            int iterationCount = 0;
            int columnsPerWell = 1;
            // Column of the read-number cells; tab moves right across the well columns and is set
            // back to hTab + 1 at the start of each data-field block and each read row.
            int hTab = tab;
            // Counts results consumed within the current data-field block so that the block can be
            // replayed for the next field by the rewind after the time base.
            int measurementCounterCorrect = 0;
            List<Results> orderedResults;

            // order well on plate - depending on setting used
            List<Well> wells = new List<Well>();

            // Whether the results are calculations is judged from the first result alone. The list
            // must hold at least one result, because First throws InvalidOperationException on an
            // empty sequence, both here and in InitializeValues.
            bool isCalculation = measurementResults.First().Calculation;
            StyleData bold = new StyleData { Bold = true };



            // Nulls are replaced by the parameter defaults so that the .Value reads further down
            // cannot throw InvalidOperationException.
            if (!individualTime.HasValue)
            {
                individualTime = false;
            }

            if (!orderByRows.HasValue)
            {
                orderByRows = true;
            }

            if (!manySGCalcsInWell.HasValue)
            {
                manySGCalcsInWell = false;
            }

            List<Plate> plates;
            // Fills the iteration range and the plate list from the results themselves;
            // iterationCount comes back as the highest read number plus one, so it works as an
            // exclusive upper bound for the read loop.
            InitializeValues(session, resultNode, ref wellCountMeasurments, ref wellCountY, ref iterationStart, ref iterationCount, out plates, measurementResults);

            // get results from session based on selected well from the results tree
            if (measurementResults.Count > 0)
            {
                // wavelength can repeat if we have many data extractions (which is the case in Absorbance Fluorescence)
                Brimerel.MIP.Reader.ResultDataStructures.WavelengthInfo wavelengthInfo = resultNode.Calculation.Item.WavelengthInfo;

                // First sort, with no sample-group filter. Example with row ordering, two reads
                // and wells at (x=0,y=0) and (x=1,y=0): plate 1, lowest wavelength, then read 0 at
                // x=0, read 0 at x=1, read 1 at x=0, read 1 at x=1, which is exactly the order the
                // value loop consumes.
                orderedResults = OrderResults(measurementResults, orderByRows.Value, iterationCount);
                // Holds one baseline result per well for the current data-field block: the
                // earliest result with a non-NaN time for the current wavelength. Relative times
                // are measured from it and the time-base row prints its absolute time.
                List<Results> measurementResultRow = new List<Results>();
                List<int> wavelengths = new List<int>();
                List<WavelengthPair> wavelengthsPairs = new List<WavelengthPair>();

                // Number of wavelength passes per plate; it stays 1 when the results carry no
                // wavelengths or the node lists none.
                int totalWavelength = 1;
                int currentWells = 0;

                // Create title Columns
                TitleCol.Add(Reporting.ResultKineticReading);
                // One title per distinct read, numbered from 1: reads 0, 1 and 2 give the titles
                // 1, 2 and 3 after the reading label.
                foreach (int iteration in measurementResults.Select(x => x.Iteration).Distinct().OrderBy(x => x).ToList())
                {
                    TitleCol.Add((iteration + 1).ToString());
                }

                // A spacer and the time-base label, matching the time-base row written after each
                // individual-time block.
                if (individualTime.HasValue && individualTime.Value)
                {
                    TitleCol.Add(" ");
                    TitleCol.Add(Reporting.ResultKineticTimeBase);
                }

                CalculationType calculationType = CalculationType.Signal;
                if (isCalculation)
                {
                    // The calculation type is looked up by key in the first ordered result's
                    // custom data; without a CalculationType entry it stays Signal.
                    foreach (Tuple<string, object> item in orderedResults.First().CustomCalculationData)
                    {
                        if (item.Item1.CompareTo("CalculationType") ==  0 )
                        {
                            calculationType = (CalculationType)item.Item2;
                            break;
                        }
                    }

                    // These calculation types are written as a single read: with iterationCount at
                    // 1 the read loop runs from iterationStart up to 1, and the read-number and
                    // average-time headings, which need more than one read, are not written. The
                    // orderedResults list above was sorted before this change.
                    if (calculationType == CalculationType.PercentageToControl
                        || calculationType == CalculationType.StandardDeviation)
                    {
                        iterationCount = 1;
                    }

                }

                if (isCalculation)
                {
                    // For calculations the wavelength lists and the pass count are filled by
                    // ResultsCommon from the ordered results, not taken from the node.
                    ResultsCommon.WavelengthsFromCalculation(orderedResults, ref wavelengths, ref wavelengthsPairs, ref totalWavelength);
                }
                else if (measurementResults.First().EmissionWavelength == 0 && measurementResults.First().ExcitationWavelength == 0)
                {
                    // Neither wavelength is set on the first result: one pass, and the pass
                    // heading later shows the first data field's label instead of a wavelength.
                    totalWavelength = 1;
                }
                else if (wavelengthInfo.Wavelengths != null)
                {
                    // wavelengths now refers to the node's own list, so Sort reorders that list in
                    // place. Ascending order matches the excitation and emission keys of
                    // OrderResults; for example [590, 450] becomes [450, 590] and pass w = 0
                    // writes 450.
                    wavelengths = wavelengthInfo.Wavelengths;
                    wavelengths.Sort();
                    totalWavelength = wavelengths.Count;
                }
                else if (wavelengthInfo.WavelengthPairs != null && wavelengthInfo.WavelengthPairs.Count > 0)
                {
                    // Pairs are copied in excitation then emission order, the same order as the
                    // OrderResults keys, so pass w lines up with the block of results the running
                    // index reaches next.
                    wavelengthsPairs = wavelengthInfo.WavelengthPairs.OrderBy(item => item.Ex).ThenBy(item => item.Em).ToList();
                    totalWavelength = wavelengthsPairs.Count;
                }

                if (individualTime.Value)
                {
                    // With individual times a well takes a time column followed by a value column.
                    columnsPerWell = 2;
                }

                // Sample-group ids in order of first appearance over the ordered results, with
                // each result's groups taken by name. Example: a first result in group B and a
                // second in A and B give [B, A], so pass g = 0 is B.
                List<Guid> availableSGroups = new List<Guid>();
                foreach (var sampleGroups in orderedResults.Select(x => x.SampleGroups))
                {
                    foreach (var sampleGroup in sampleGroups.OrderBy(x => x.Name))
                    {
                        if (!availableSGroups.Contains(sampleGroup.Id))
                        {
                            availableSGroups.Add(sampleGroup.Id);
                        }
                    }
                }

                for (int p = 0; p < plates.Count; p++)
                {
                    Plate plate = plates[p];

                    // Wells come from the results, not from the plate template, so a well with no
                    // result on this plate gets no column.
                    IEnumerable<Well> plateWells = measurementResults.Where(x => x.Plate.Id == plate.Id)
                        .Select(x => x.Well)
                        .Distinct();

                    wells.Clear();
                    // Has to match the well keys used by OrderResults: the value loop compares the
                    // result at the running index with wells[n] position by position.
                    if (orderByRows.Value)
                    {
                        wells = plateWells.OrderBy(x => x.WellLocationY).ThenBy(x => x.WellLocationX).ToList();
                    }
                    else
                    {
                        wells = plateWells.OrderBy(x => x.WellLocationX).ThenBy(x => x.WellLocationY).ToList();
                    }

                    currentWells = wells.Count();

                    for (int w = 0; w < totalWavelength; w++)
                    {
                        // Sample-group passes per wavelength: one when the option is off,
                        // otherwise one per collected group, and each pass writes its own
                        // headings.
                        int maxSampleGroupRow = 0;
                        // manySGCalcsInWell: Should the calculations be taken from many Sample Group Wells or a single one.
                        // every value of sample group will be in different rows and will start new plates (important to define as well if this option is used)
                        if (!manySGCalcsInWell.Value)
                        {
                            maxSampleGroupRow = 1;
                        }
                        else
                        {
                            maxSampleGroupRow = availableSGroups.Count;
                        }

                        for (int g = 0; g < maxSampleGroupRow; g++)
                        {
                            // Cleared per group pass so that the rewind after a data field
                            // subtracts only what this pass consumed.
                            measurementCounterCorrect = 0;
                            if (manySGCalcsInWell.Value)
                            {
                                // Re-sorted to the results of group g alone, so the running index
                                // from the previous pass no longer fits this list and is searched
                                // for below.
                                orderedResults = OrderResults(measurementResults, orderByRows.Value, iterationCount, availableSGroups[g]);

                                // Moves measurementCounter to the first result on this plate that
                                // has the current pass's wavelength; with a single wavelength it
                                // takes the plate's first result. If nothing matches,
                                // measurementCounter keeps its earlier value.
                                for (int j = 0; j < orderedResults.Count; j++)
                                {
                                    if (orderedResults[j].Plate.Id == plate.Id)
                                    {
                                        if ((totalWavelength > 1))
                                        {
                                            if (wavelengthInfo.Wavelengths != null)
                                            {
                                                if (wavelengthInfo.HasEmissionWavelengths)
                                                {
                                                    // Emission-only lists match on emission with
                                                    // excitation 0; the branch below does the reverse
                                                    // for excitation-only lists.
                                                    if (orderedResults[j].EmissionWavelength != wavelengths[w] || orderedResults[j].ExcitationWavelength != 0)
                                                    {
                                                        continue;
                                                    }

                                                    measurementCounter = j;
                                                    break;
                                                }
                                                else if (orderedResults[j].ExcitationWavelength != wavelengths[w] || orderedResults[j].EmissionWavelength != 0)
                                                {
                                                    continue;
                                                }

                                                measurementCounter = j;
                                                break;
                                            }

                                            // Pairs have to match on both excitation and emission.
                                            if ((wavelengthInfo.WavelengthPairs == null) || (wavelengthInfo.WavelengthPairs.Count <= 0)
                                                || orderedResults[j].EmissionWavelength != wavelengthsPairs[w].Em || orderedResults[j].ExcitationWavelength != wavelengthsPairs[w].Ex)
                                            {
                                                continue;
                                            }

                                            measurementCounter = j;
                                            break;
                                        }

                                        measurementCounter = j;
                                        break;
                                    }
                                }
                            }

                            string addingTitle = string.Empty;

                            // Label for group g: the name of the first group with that id found
                            // among the samples' groups, or empty if none; it is printed only when
                            // manySGCalcsInWell is set.
                            foreach (var sampleGroups in orderedResults.Where(x => x.Sample != null).Select(x => x.Sample.Groups))
                            {
                                SampleGroup sampleGroup = sampleGroups.SingleOrDefault(x => x.Id == availableSGroups[g]);
                                if (sampleGroup is SampleGroup)
                                {
                                    addingTitle = sampleGroup.Name;
                                    break;
                                }
                            }

                            // Pass heading: the first data field's label when there are no
                            // wavelengths, otherwise the single wavelength or the
                            // excitation/emission pair for pass w.
                            if (measurementResults.First().EmissionWavelength == 0 && measurementResults.First().ExcitationWavelength == 0)
                            {
                                WriteExport(row, tab, orderedResults.First().Data.First().Item1);
                            }
                            else
                            {
                                string wavelength = string.Empty;
                                if (wavelengthInfo.Wavelengths != null)
                                {
                                    wavelength = string.Format(Reporting.ResultWavelengthFormat, Reporting.ResultWavelength, wavelengths[w].ToString());
                                }
                                else if ((wavelengthInfo.WavelengthPairs != null) && (wavelengthInfo.WavelengthPairs.Count > 0))
                                {
                                    wavelength = string.Format(Reporting.ResultWavelengthsFormat, wavelengthsPairs[w].Ex.ToString(), wavelengthsPairs[w].Em.ToString());
                                }

                                if (!string.IsNullOrEmpty(wavelength))
                                {
                                    WriteExport(row, tab, wavelength, null, true, false, TabsPerRow, false);
                                }
                            }

                            // Each heading takes two rows, its text and a blank row, hence the
                            // steps of two.
                            WriteExport(row + 1, tab, " ");
                            row += 2;

                            // display selected plate name
                            WriteExport(row, tab, plate.Name, bold, true, false, TabsPerRow, false);

                            WriteExport(row + 1, tab, " ");

                            row += 2;

                            if (manySGCalcsInWell.Value)
                            {
                                // Then a row with the SG name
                                WriteExport(row, tab, string.Format(Reporting.SampleGroup, addingTitle), bold);
                                WriteExport(row + 1, tab, " ");
                                row += 2;
                            }

                            // One block per data field j. Results hold their fields in Data,
                            // indexed by j, so the same results are written once per field, with
                            // the running index rewound between blocks.
                            for (int j = 0; j < orderedResults.First().Data.Count; j++)
                            {
                                wellCounter = 0;
                                // Add measurement / Channel title
                                if (orderedResults.First().Data.Count > 1)
                                {
                                    // The field label is written only when there is more than one
                                    // field.
                                    WriteExport(row, tab, orderedResults.First().Data[j].Item1, bold);
                                    WriteExport(row + 1, hTab, " ");
                                    row += 2;
                                }

                                // Well headers start right of the read-number column, which
                                // the value rows fill even with a single read.
                                tab = hTab + 1;
                                if (iterationCount > 1)
                                {
                                    // add measurement time option
                                    WriteExport(row, hTab, Reporting.ResultKineticReading, bold);

                                    // In averaged mode the first column right of the read numbers
                                    // holds the average time, so the well headers shift one column
                                    // further right.
                                    if (!individualTime.Value)
                                    {
                                        WriteExport(row, tab, Reporting.ResultKineticAvgTimeSec, bold);
                                        tab++;
                                    }
                                }

                                // Rebuilt per block. Example: a well read at 12.0, 42.0 and 72.0
                                // gets the 12.0 result as baseline, so its second read shows 30.0;
                                // a well with no timed result for this wavelength gets no
                                // baseline.
                                measurementResultRow.Clear();
                                foreach (var well in wells.Select(x => x.Id).Distinct())
                                {
                                    Results firstResult = null;

                                    // find the first result for well
                                    if (totalWavelength == 1)
                                    {
                                        firstResult = orderedResults.Where(x => x.Well.Id == well && !double.IsNaN(x.MeasurementTime)).OrderBy(x => x.MeasurementTime).FirstOrDefault();
                                    }
                                    else if (wavelengthInfo.Wavelengths != null)
                                    {
                                        if (wavelengthInfo.HasEmissionWavelengths) // fluorescence
                                        {
                                            firstResult = orderedResults.Where(x => x.Well.Id == well && x.EmissionWavelength == wavelengths[w] && x.ExcitationWavelength == 0 && !double.IsNaN(x.MeasurementTime)).OrderBy(x => x.MeasurementTime).FirstOrDefault();
                                        }
                                        else if (wavelengths.Count > 0)
                                        {
                                            firstResult = orderedResults.Where(x => x.Well.Id == well && x.ExcitationWavelength == wavelengths[w] && x.EmissionWavelength == 0 && !double.IsNaN(x.MeasurementTime)).OrderBy(x => x.MeasurementTime).FirstOrDefault();
                                        }
                                        else
                                        {
                                            firstResult = orderedResults.Where(x => x.Well.Id == well && !double.IsNaN(x.MeasurementTime)).OrderBy(x => x.MeasurementTime).FirstOrDefault();
                                        }
                                    }
                                    else if ((wavelengthInfo.WavelengthPairs != null) && (wavelengthInfo.WavelengthPairs.Count > 0))
                                    {
                                        firstResult = orderedResults.Where(x => x.Well.Id == well && x.EmissionWavelength == wavelengthsPairs[w].Em && x.ExcitationWavelength == wavelengthsPairs[w].Ex && !double.IsNaN(x.MeasurementTime)).OrderBy(x => x.MeasurementTime).FirstOrDefault();
                                    }
                                    else
                                    {
                                        firstResult = orderedResults.Where(x => x.Well.Id == well && !double.IsNaN(x.MeasurementTime)).OrderBy(x => x.MeasurementTime).FirstOrDefault();
                                    }

                                    if (firstResult != null)
                                    {
                                        measurementResultRow.Add(firstResult);
                                    }
                                }

                                wellCounter = 0;

                                // record row for later insert
                                StartRowIndex = row;
                                // Header slots: in individual mode even slots are time headings
                                // and odd slots well names, so 3 wells give time, well 1, time,
                                // well 2, time, well 3; otherwise 3 slots with names. wellCounter
                                // advances only on name slots.
                                int totalWells = currentWells * columnsPerWell;

                                // add title header for each measurement + plate combination
                                for (int i = 0; i < totalWells; i++)
                                {
                                    if (currentWells > wellCounter)
                                    {
                                        Well currentWell = wells[wellCounter];
                                        // Well names come from ResultsCommon, using the template
                                        // row count found by InitializeValues.
                                        string name = ResultsCommon.GetWellName(wellCountY, currentWell);
                                        if (individualTime.Value && (i % 2) == 0)
                                        {
                                            WriteExport(row, tab, Reporting.ResultMeasurementTimeS, bold);
                                        }
                                        else
                                        {
                                            StyleData centeredBold = new StyleData()
                                            {
                                                StyleType = ResultBase.StyleType.AlignCenter,
                                                Bold = true
                                            };

                                            if (orderedResults.First().StepType == StepType.ReplicateMeasurement)
                                            {
                                                // This assumes replicate measurements always
                                                // have a replicate sample on every well; a missing
                                                // one throws here.
                                                WriteExport(row, tab, currentWell.Replicate.Sample.Name, centeredBold);
                                            }
                                            else if (currentWell.Replicate != null && currentWell.Replicate.Sample != null)
                                            {
                                                // Replicate sample name with the well name in
                                                // brackets; wells without a replicate sample show
                                                // the well name alone.
                                                WriteExport(row, tab, string.Format("{0} ({1})", currentWell.Replicate.Sample.Name, name), centeredBold);
                                            }
                                            else
                                            {
                                                WriteExport(row, tab, name, centeredBold);
                                            }

                                            wellCounter++;
                                        }

                                        tab++;
                                    }
                                }

                                // Values start on the row after the headers.
                                row++;

                                // measurement result per wave length
                                for (int m = iterationStart; m < iterationCount; m++)
                                {
                                    // Stops at the end of the list; a read whose next result lies
                                    // on another plate writes nothing and adds no row.
                                    if (orderedResults.Count > measurementCounter)
                                    {
                                        Results currentResult = orderedResults[measurementCounter];
                                        if (currentResult.Plate.Id == plate.Id)
                                        {
                                            // Colour and text come from the result that starts
                                            // this read row and are used for every value cell of
                                            // the row in averaged mode; the individual-time branch
                                            // does not use them.
                                            Color wellColor = ResultsCommon.GetBackColor(currentResult, out string wellText);

                                            double averageMeasurementtime = 0;
                                            bool haveWell = false;
                                            int readNumber = 0;

                                            tab = hTab + 1;
                                            // Averaged mode: one value column per well, with the
                                            // average time written at hTab + 1 after the row's
                                            // values are known.
                                            if (!individualTime.Value)
                                            {
                                                if (iterationCount > 1)
                                                {
                                                    // offset for average measurement time
                                                    tab++;
                                                }

                                                int averageCounter = 0;

                                                // Walks the wells in column order while the running
                                                // index walks the sorted results. A result that is
                                                // not this read's result for wells[n] leaves a blank
                                                // column and is compared again with the next well.
                                                // Example: read 0 has results for wells 0 and 2 of
                                                // 3, so well 0 is written, well 1 stays blank and
                                                // well 2 is written.
                                                for (int n = 0; n < currentWells; n++)
                                                {
                                                    if (orderedResults.Count > measurementCounter)
                                                    {
                                                        currentResult = orderedResults[measurementCounter];
                                                        // For the Title calculation type the read and well
                                                        // checks are skipped and the next result is written
                                                        // in the current well column.
                                                        if ((currentResult.Iteration == m && currentResult.Well.Id == wells[n].Id) || (isCalculation && calculationType == CalculationType.Title))
                                                        {
                                                            haveWell = true;
                                                            readNumber = currentResult.Iteration;
                                                            StyleData item = new ResultBase.StyleData
                                                            {
                                                                StyleType = StyleType.AlignRight,
                                                                Saturation = currentResult.Saturated,
                                                                Disabled = currentResult.Disabled,
                                                                IsBackColor = true,
                                                                BackColor = wellColor
                                                            };

                                                            // A non-blank text from GetBackColor replaces the
                                                            // numeric value in the cell.
                                                            if (!string.IsNullOrEmpty(wellText) && !string.IsNullOrWhiteSpace(wellText))
                                                            {
                                                                WriteExport(row, tab, wellText, item);
                                                            }
                                                            else
                                                            {
                                                                // The digit count passed with the value is worked
                                                                // out by ResultFormatter from the value's own string
                                                                // form.
                                                                WriteExport(row, tab, currentResult.Data[j].Item2.ToString(), ResultFormatter.CountDecimalDigits(currentResult.Data[j].Item2.ToString(), 0), item);
                                                            }

                                                            tab++;

                                                            // Only wells with a baseline and a non-NaN time
                                                            // count toward the average. Example: times 42 and 44
                                                            // against baselines 12 and 14 add 30 and 30, so
                                                            // averageCounter 2 gives 30 for the row.
                                                            if (measurementResultRow.FirstOrDefault(x => x.Plate.Id == currentResult.Plate.Id && x.Well.Id == currentResult.Well.Id) != null)
                                                            {
                                                                if (!double.IsNaN(currentResult.MeasurementTime))
                                                                {
                                                                    averageMeasurementtime += (currentResult.MeasurementTime - measurementResultRow.First(x => x.Plate.Id == currentResult.Plate.Id && x.Well.Id == currentResult.Well.Id).MeasurementTime);
                                                                    averageCounter++;
                                                                }
                                                            }

                                                            // Both counters advance per written cell; the second
                                                            // one is what the block rewinds.
                                                            measurementCounter++;
                                                            measurementCounterCorrect++;
                                                        }
                                                        else
                                                        {
                                                            tab++;
                                                        }
                                                    }
                                                }

                                                // The non-short-circuit & on two bools gives the
                                                // same result as &&; the average lands at hTab + 1,
                                                // left of the well values.
                                                if (iterationCount > 1 & haveWell)
                                                {
                                                    StyleData item = new StyleData
                                                    {
                                                        StyleType = StyleType.AlignRight
                                                    };

                                                    WriteExport(row, (hTab + 1), ResultFormatter.FormatTime(averageMeasurementtime / averageCounter), 2, item);
                                                }
                                            }
                                            else
                                            {
                                                // Individual mode: per well, the time since that
                                                // well's baseline and then the value, or two blank
                                                // columns when the result at the running index is
                                                // not this read for wells[n].
                                                for (int n = 0; n < currentWells; n++)
                                                {
                                                    if (orderedResults.Count > measurementCounter)
                                                    {
                                                        currentResult = orderedResults[measurementCounter];
                                                        // measurementResultRow already holds the baselines,
                                                        // so the current result is added only while there
                                                        // are fewer baselines than wells.
                                                        if (measurementResultRow.Count < currentWells)
                                                        {
                                                            measurementResultRow.Add(currentResult);
                                                        }

                                                        // Compares Well references, not ids, unlike the
                                                        // averaged branch; a different instance for the same
                                                        // well is treated as a gap, and so is a read number
                                                        // missing from the results.
                                                        if (currentResult.Iteration == m && currentResult.Well == wells[n])
                                                        {
                                                            haveWell = true;
                                                            readNumber = currentResult.Iteration;

                                                            StyleData item = new StyleData
                                                            {
                                                                StyleType = StyleType.AlignRight,
                                                                Saturation = currentResult.Saturated,
                                                                Disabled = currentResult.Disabled
                                                            };

                                                            // N/A stays when the result or its well's baseline
                                                            // has no time; the baseline is looked up by well id.
                                                            string measurementTimeStr = "N/A";
                                                            if (!double.IsNaN(currentResult.MeasurementTime))
                                                            {
                                                                Results startResult = measurementResultRow.FirstOrDefault(x => x.Well.Id == currentResult.Well.Id);
                                                                if (startResult != null && !double.IsNaN(startResult.MeasurementTime))
                                                                {
                                                                    measurementTimeStr = ResultFormatter.FormatTime(currentResult.MeasurementTime - startResult.MeasurementTime);
                                                                }
                                                            }

                                                            WriteExport(row, tab, measurementTimeStr, 2, item);
                                                            tab++;
                                                            WriteExport(row, tab, currentResult.Data[j].Item2.ToString(), ResultFormatter.CountDecimalDigits(currentResult.Data[j].Item2.ToString(), 0), item);
                                                            tab++;
                                                            measurementCounter++;
                                                            measurementCounterCorrect++;
                                                        }
                                                        else
                                                        {
                                                            tab += 2;
                                                        }
                                                    }
                                                }
                                            }

                                            // A read row is kept only if some well had a value:
                                            // the 1-based read number goes in hTab and a blank
                                            // cell closes the row before row advances.
                                            if (haveWell)
                                            {
                                                // column for Read in
                                                WriteExport(row, hTab, (readNumber + 1).ToString());
                                                WriteExport(row, tab, " ");
                                                row++;
                                            }
                                        }
                                    }
                                }

                                // output time base
                                tab = hTab;
                                // Time-base row for individual mode: under each well's time
                                // column, that well's absolute baseline time.
                                if (individualTime.Value)
                                {
                                    // Slot k takes its well from the k-th result of this plate in
                                    // orderedResults; when the list is sorted with the read key,
                                    // those first results are one read in well order. The baseline
                                    // is then looked up by plate and well id.
                                    List<Results> timeBaseWells = orderedResults.Where(x => x.Plate.Id == plate.Id).ToList();
                                    int timeBaseIndex = 0;

                                    row++;
                                    WriteExport(row, tab, Reporting.ResultKineticTimeBase);
                                    // Runs once per well: i steps by columnsPerWell (2 here), so
                                    // each start time lands on a well's time column. For example,
                                    // with 3 wells i is 1, 3 and 5.
                                    for (int i = 1; i <= currentWells * columnsPerWell; i += columnsPerWell)
                                    {
                                        StyleData item = new StyleData
                                        {
                                            StyleType = StyleType.AlignRight,
                                            Saturation = false,
                                            Disabled = false
                                        };

                                        // Slots past the end of orderedResults are left empty;
                                        // slots past the plate's own results print N/A.
                                        if (orderedResults.Count > timeBaseIndex)
                                        {
                                            string measurementTimeStr = "N/A";
                                            if (timeBaseIndex < timeBaseWells.Count)
                                            {
                                                Results startResult = measurementResultRow.FirstOrDefault(x => x.Plate.Id == timeBaseWells[timeBaseIndex].Plate.Id && x.Well.Id == timeBaseWells[timeBaseIndex].Well.Id);
                                                if (startResult != null && !double.IsNaN(startResult.MeasurementTime))
                                                {
                                                    // The absolute time of the baseline, not a
                                                    // difference, is what the time base shows.
                                                    measurementTimeStr = ResultFormatter.FormatTime(startResult.MeasurementTime);
                                                }
                                            }

                                            WriteExport(row, tab + i, measurementTimeStr, 2, item);
                                        }

                                        timeBaseIndex++;
                                    }

                                    row++;
                                }

                                // Two blank rows separate this block from the next.
                                WriteExport(row, tab, " ");
                                row++;
                                WriteExport(row, tab, " ");
                                row++;

                                // Rewinds the running index by what this block consumed so the
                                // next data field rewrites the same results. Example: 3 wells by 2
                                // reads consume 6, so field 1 starts where field 0 did. After the
                                // last field the index stays advanced, and the next wavelength,
                                // group or plate continues from there.
                                if (orderedResults.First().Data.Count > 1 && j < orderedResults.First().Data.Count - 1)
                                {
                                    measurementCounter -= measurementCounterCorrect;
                                    measurementCounterCorrect = 0;
                                }

                                // Called once per data-field block, after the block that began
                                // when StartRowIndex was set to its header row.
                                UpdateStartRow();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Specialized version for cuvettes.
        /// </summary>
        /// <param name="row">The active row.</param>
        /// <param name="tab">The active tab.</param>
        /// <param name="measurementResults">The measurement results.</param>
        /// <param name="individualTime">
        /// Should the measure time period for a row of wells be on their own line instead of behind each well value. 
        /// </param>
        private void Cuvette(int row, int tab, List<Results> measurementResults, bool? individualTime = false)
        {
            // An empty or null list writes nothing here, not even title columns.
            if (measurementResults == null || measurementResults.Count == 0)
            {
                return;
            }

            // A null flag counts as off.
            bool showIndividualTime = individualTime.HasValue && individualTime.Value;

            // Create title Columns
            TitleCol.Add(Reporting.ResultKineticReading);
            foreach (int iteration in measurementResults.Select(x => x.Iteration).Distinct().OrderBy(x => x).ToList())
            {
                TitleCol.Add((iteration + 1).ToString());
            }

            if (individualTime.HasValue && individualTime.Value)
            {
                TitleCol.Add(" ");
                TitleCol.Add(Reporting.ResultKineticTimeBase);
            }

            // The field count comes from the first result; later results are indexed by the same
            // field positions.
            int dataFieldCount = measurementResults.First().Data.Count;
            bool showTime = true;
            // Replicate steps, judged by the first result, get no average-time column or time base
            // in averaged mode; the individual-time writer does not look at this flag.
            if (measurementResults.First().Step.Type == StepType.ReplicateMeasurement)
            {
                showTime = false;
            }

            StyleData bold = new StyleData { Bold = true };
            // Start column, used for the blank cell after field labels; tab comes back unchanged
            // from CuvettePseudoPlate because both writers reset it to their start column before
            // returning.
            int columnTab = tab;
            // Blocks are grouped by excitation wavelength alone, lowest first, so results that
            // differ only in emission share a block.
            foreach (var wlGroup in measurementResults.GroupBy(r => r.ExcitationWavelength).OrderBy(g => g.Key))
            {
                string wavelength = string.Format(Reporting.ResultWavelengthFormat, Reporting.ResultWavelength, wlGroup.Key.ToString());
                if (!string.IsNullOrEmpty(wavelength))
                {
                    WriteExport(row, tab, wavelength, null, true, false, TabsPerRow, false);
                }

                WriteExport(row + 1, tab, " ");
                row += 2;
                // Distinct groups, by name. Headings are printed when the results fall into more
                // than one block: two or more groups, or one group plus results with no sample or
                // group. Example: group A plus ungrouped results gives an A block and an N/A
                // block, both headed.
                IEnumerable<SampleGroup> sampleGroups = wlGroup.SelectMany(x => x.SampleGroups).Distinct().OrderBy(x => x.Name);
                bool hasNoSampleEntries = wlGroup.Any(x => x.Sample == null || x.SampleGroups == null || x.SampleGroups.Count == 0);
                bool showSgInfo = false;
                if (sampleGroups.Count() > 1 || (hasNoSampleEntries && sampleGroups.Count() == 1))
                {
                    showSgInfo = true;
                }

                foreach (SampleGroup sampleGroup in sampleGroups)
                {
                    if (showSgInfo)
                    {
                        WriteExport(row, tab, string.Format(Reporting.SampleGroup, sampleGroup.Name), bold);
                        WriteExport(row + 1, tab, " ");
                        row += 2;
                    }

                    // A result that belongs to several groups is written again in each of those
                    // groups' blocks.
                    IEnumerable<Results> filteredResults = wlGroup.Where(x => x.SampleGroups.Any(s => s.Id == sampleGroup.Id));
                    for (int i = 0; i < dataFieldCount; i++)
                    {
                        // record row for later insert
                        StartRowIndex = row;

                        // Label row only when the results hold more than one field.
                        if (dataFieldCount > 1)
                        {
                            WriteExport(row, tab, filteredResults.First().Data[i].Item1, bold);
                            WriteExport(row + 1, columnTab, " ");
                            row += 2;
                        }

                        CuvettePseudoPlate(i, ref row, ref tab, filteredResults, showIndividualTime, showTime);
                        UpdateStartRow();
                    }
                }

                // Results without a sample or group go in a final block, headed N/A when headings
                // are shown.
                if (hasNoSampleEntries)
                {
                    if (showSgInfo)
                    {
                        WriteExport(row, tab, string.Format(Reporting.SampleGroup, "N/A"), bold);
                        WriteExport(row + 1, tab, " ");
                        row += 2;
                    }

                    IEnumerable<Results> filteredResults = wlGroup.Where(x => x.Sample == null || x.SampleGroups == null || x.SampleGroups.Count == 0);
                    for (int i = 0; i < dataFieldCount; i++)
                    {
                        // record row for later insert
                        StartRowIndex = row;

                        if (dataFieldCount > 1)
                        {
                            WriteExport(row, tab, filteredResults.First().Data[i].Item1, bold);
                            WriteExport(row + 1, columnTab, " ");
                            row += 2;
                        }

                        CuvettePseudoPlate(i, ref row, ref tab, filteredResults, showIndividualTime, showTime);
                        UpdateStartRow();
                    }
                }
            }
        }

        /// <summary>
        /// Writes a single pseudo plate (including Time) for a single datafield of a cuvette kinetic.
        /// </summary>
        /// <param name="datafield">The datafield to write.</param>
        /// <param name="row">The current row place.</param>
        /// <param name="tab">The current tab place.</param>
        /// <param name="results">The results to use.</param>
        /// <param name="individualTime">Write time as a value behind each reading.</param>
        /// <param name="showTime">Should time be included.</param>
        private void CuvettePseudoPlate(int datafield, ref int row, ref int tab, IEnumerable<Results> results, bool individualTime, bool showTime)
        {
            // Individual mode writes times whatever showTime says.
            if (individualTime)
            {
                CuvetteIndividuals(datafield, ref row, ref tab, results);
            }
            else
            {
                CuvetteAverages(datafield, ref row, ref tab, results, showTime);
            }
        }

        /// <summary>
        /// Adds a cuvette pseudo plate where each reading gets its own time stamp.
        /// </summary>
        /// <param name="datafield">The datafield in all results to show.</param>
        /// <param name="row">The row for to start the title.</param>
        /// <param name="tab">The tab for the current reading.</param>
        /// <param name="results">The results to fill into this pseudo plate.</param>
        private void CuvetteIndividuals(int datafield, ref int row, ref int tab, IEnumerable<Results> results)
        {
            // Start column of the read numbers; tab is reset to it for each read row and before
            // returning.
            int columnTab = tab;
            StyleData bold = new StyleData { Bold = true };
            WriteExport(row, tab, Reporting.ResultKineticReading, bold);
            tab++;

            // Get a sorted collection of waves for this plate by iteration (row).
            var rows = from r in results
                       group r by r.Iteration into g
                       orderby g.Key
                       select g;

            // Write the title columns with all plates.
            bool firstInteration = true;
            // Start time per plate number, taken from the first read; each cuvette acts as a plate
            // with a time column and a value column. Later reads must hold only plates seen in the
            // first read, since the indexer throws KeyNotFoundException for a number with no
            // entry.
            Dictionary<int, double> startTimes = new Dictionary<int, double>();
            foreach (var wave in rows)
            {
                // Headers come from the first read, in plate-number order: a time heading, then
                // the plate name with the sample name in brackets when there is a sample.
                if (firstInteration)
                {
                    firstInteration = false;
                    foreach (var result in wave.OrderBy(x => x.Plate.PlateNumber))
                    {
                        startTimes[result.Plate.PlateNumber] = result.MeasurementTime;
                        WriteExport(row, tab, Reporting.ResultMeasurementTimeS, bold);
                        tab++;
                        StyleData sampleBold = new StyleData { StyleType = StyleType.AlignCenter, Bold = true };
                        string plateName = result.Sample == null ? result.Plate.Name : $"{result.Plate.Name} ({result.Sample.Name})";
                        WriteExport(row, tab, plateName, sampleBold);
                        tab++;
                    }

                    row++;
                }

                tab = columnTab;
                // Read number, 1-based, then per plate the time since its first read and the
                // value. Example: a plate first read at 5.0 and read again at 65.0 shows 60.0.
                WriteExport(row, tab, (wave.Key + 1).ToString());
                tab++;
                // Plate-number order keeps each reading under the header written for its plate.
                foreach (var reading in wave.OrderBy(x => x.Plate.PlateNumber))
                {
                    StyleData item = new StyleData { StyleType = StyleType.AlignRight, Saturation = reading.Saturated, Disabled = reading.Disabled };
                    WriteExport(row, tab, ResultFormatter.FormatTime(reading.MeasurementTime - startTimes[reading.Plate.PlateNumber]), 2, item);
                    tab++;
                    WriteExport(row, tab, reading.Data[datafield].Item2.ToString(), ResultFormatter.CountDecimalDigits(reading.Data[datafield].Item2.ToString(), 0), item);
                    tab++;
                }

                row++;
            }

            // Blank cell after the last column, then the time-base row below.
            WriteExport(row, tab, " ");
            row++;
            tab = columnTab;
            WriteExport(row, tab, Reporting.ResultKineticTimeBase);
            tab++;

            // Absolute start times by plate number; two steps per plate put each one under that
            // plate's time column, starting at columnTab + 1.
            foreach (var start in startTimes.OrderBy(o => o.Key))
            {
                StyleData timeData = new StyleData { StyleType = StyleType.AlignRight, Saturation = false, Disabled = false };
                WriteExport(row, tab, ResultFormatter.FormatTime(start.Value), 2, timeData);
                tab++;
                tab++;
            }

            row++;
            WriteExport(row, tab, " ");
            row++;
            // tab returns to the start column so the caller's position is unchanged.
            tab = columnTab;
        }

        /// <summary>
        /// Adds a cuvette pseudo plate where each reading gets an axerage timestamp.
        /// </summary>
        /// <param name="datafield">The datafield in all results to show.</param>
        /// <param name="row">The row for to start the title.</param>
        /// <param name="tab">The tab for the current reading.</param>
        /// <param name="results">The results to fill into this pseudo plate.</param>
        /// <param name="showTime">Should the average timestamp be written.</param>
        private void CuvetteAverages(int datafield, ref int row, ref int tab, IEnumerable<Results> results, bool showTime)
        {
            // Start column of the read numbers; tab is reset to it for each read row and at the
            // end.
            int columnTab = tab;
            StyleData bold = new StyleData { Bold = true };
            WriteExport(row, tab, Reporting.ResultKineticReading, bold);
            tab++;

            // Get a sorted collection of waves for this plate by iteration (row).
            var rows = from r in results
                       group r by r.Iteration into g
                       orderby g.Key
                       select g;

            // Write the title columns with all plates.
            bool firstInteration = true;
            Dictionary<int, double> startTimes = new Dictionary<int, double>();
            foreach (var wave in rows)
            {
                if (firstInteration)
                {
                    firstInteration = false;
                    // Header layout: read number at columnTab, average time at columnTab + 1 when
                    // shown, then one column per plate.
                    if (showTime)
                    {
                        WriteExport(row, tab, Reporting.ResultKineticAvgTimeSec, bold);
                        tab++;
                    }

                    // The plate columns.
                    foreach (var result in wave.OrderBy(x => x.Plate.PlateNumber))
                    {
                        if (showTime)
                        {
                            // Start times are recorded only when time is shown, and are read back
                            // only under the same condition.
                            startTimes[result.Plate.PlateNumber] = result.MeasurementTime;
                        }

                        StyleData sampleBold = new StyleData { StyleType = StyleType.AlignCenter, Bold = true };
                        // Replicate steps show the sample name alone, so their results need a
                        // Sample.
                        if (result.Step.Type == StepType.ReplicateMeasurement)
                        {
                            WriteExport(row, tab, $"{result.Sample.Name}", sampleBold);
                        }
                        else
                        {
                            string plateName = result.Sample == null ? result.Plate.Name : $"{result.Plate.Name} ({result.Sample.Name})";
                            WriteExport(row, tab, plateName, sampleBold);
                        }

                        tab++;
                    }

                    row++;
                }

                tab = columnTab;
                WriteExport(row, tab, (wave.Key + 1).ToString());
                tab++;

                // Skips the average-time column; it is filled once the row's average is known.
                if (showTime)
                {
                    tab++;
                }

                // Average of each plate's time since its first read. Example: starts 5.0 and 7.0
                // with read times 35.0 and 37.5 give (30.0 + 30.5) / 2 = 30.25.
                int timeCount = 0;
                double timeTotal = 0;
                foreach (var reading in wave.OrderBy(x => x.Plate.PlateNumber))
                {
                    StyleData item = new StyleData { StyleType = StyleType.AlignRight, Saturation = reading.Saturated, Disabled = reading.Disabled };
                    if (showTime)
                    {
                        timeTotal += reading.MeasurementTime - startTimes[reading.Plate.PlateNumber];
                        timeCount++;
                    }

                    WriteExport(row, tab, reading.Data[datafield].Item2.ToString(), ResultFormatter.CountDecimalDigits(reading.Data[datafield].Item2.ToString(), 0), item);
                    tab++;
                }

                if (showTime)
                {
                    WriteExport(row, columnTab + 1, ResultFormatter.FormatTime(timeTotal / timeCount), 2, new StyleData { StyleType = StyleType.AlignRight });
                }

                row++;
            }

            // tab goes back to the start column before the blank row.
            tab = columnTab;
            WriteExport(row, tab, " ");
            row++;

            // The time base starts two columns right of the start, under the first plate column,
            // and takes one column per plate.
            if (showTime)
            {
                WriteExport(row, tab, Reporting.ResultKineticTimeBase);
                tab++;
                tab++;

                foreach (var start in startTimes.OrderBy(o => o.Key))
                {
                    StyleData timeData = new StyleData { StyleType = StyleType.AlignRight, Saturation = false, Disabled = false };
                    WriteExport(row, tab, ResultFormatter.FormatTime(start.Value), 2, timeData);
                    tab++;
                }

                tab = columnTab;
                row++;
                WriteExport(row, tab, " ");
                row++;
            }

            WriteExport(row, tab, " ");
            row++;
        }

        /// <summary>
        /// Gets the results ordered by the supplied setting.
        /// </summary>
        /// <param name="measurementResults">The results to order.</param>
        /// <param name="orderByRows">Whether to order by rows instead of columns.</param>
        /// <param name="iterationCount">The total number of iterations.</param>
        /// <param name="sampleGroup">A sample group to filter by.</param>
        /// <returns>The ordered results.</returns>
        private List<Results> OrderResults(List<Results> measurementResults, bool orderByRows, int iterationCount, Guid sampleGroup = default(Guid))
        {
            // Plate keys: plate number, then excitation and emission, then read when there is more
            // than one, then well row and column or column and row. The read key precedes the well
            // keys so a read's wells are consecutive, as the value loop expects. A non-empty
            // sampleGroup keeps only results whose SampleGroups list that id.
            List<Results> result;

            if (_isCuvette == false)
            {
                if (sampleGroup == Guid.Empty)
                {
                    if (iterationCount > 1)
                    {
                        if (orderByRows)
                        {
                            result = measurementResults.OrderBy(x => x.Plate.PlateNumber)
                                .ThenBy(x => x.ExcitationWavelength)
                                .ThenBy(x => x.EmissionWavelength)
                                .ThenBy(x => x.Iteration)
                                .ThenBy(x => x.Well.WellLocationY)
                                .ThenBy(x => x.Well.WellLocationX)
                                .ToList();
                        }
                        else
                        {
                            result = measurementResults.OrderBy(x => x.Plate.PlateNumber)
                                .ThenBy(x => x.ExcitationWavelength)
                                .ThenBy(x => x.EmissionWavelength)
                                .ThenBy(x => x.Iteration)
                                .ThenBy(x => x.Well.WellLocationX)
                                .ThenBy(x => x.Well.WellLocationY)
                                .ToList();
                        }
                    }
                    else
                    {
                        if (orderByRows)
                        {
                            result = measurementResults.OrderBy(x => x.Plate.PlateNumber)
                                .ThenBy(x => x.ExcitationWavelength)
                                .ThenBy(x => x.EmissionWavelength)
                                .ThenBy(x => x.Well.WellLocationY)
                                .ThenBy(x => x.Well.WellLocationX)
                                .ToList();
                        }
                        else
                        {
                            result = measurementResults.OrderBy(x => x.Plate.PlateNumber)
                                .ThenBy(x => x.ExcitationWavelength)
                                .ThenBy(x => x.EmissionWavelength)
                                .ThenBy(x => x.Well.WellLocationX)
                                .ThenBy(x => x.Well.WellLocationY)
                                .ToList();
                        }
                    }
                }
                else
                {
                    if (iterationCount > 1)
                    {
                        if (orderByRows)
                        {
                            result = measurementResults
                            .Where(x => x.SampleGroups.Where(y => y.Id == sampleGroup).FirstOrDefault() != null)
                            .OrderBy(x => x.Plate.PlateNumber)
                            .ThenBy(x => x.ExcitationWavelength)
                            .ThenBy(x => x.EmissionWavelength)
                            .ThenBy(x => x.Iteration)
                            .ThenBy(x => x.Well.WellLocationY)
                            .ThenBy(x => x.Well.WellLocationX)
                            .ToList();
                        }
                        else
                        {
                            result = measurementResults
                                .Where(x => x.SampleGroups.Where(y => y.Id == sampleGroup).FirstOrDefault() != null)
                                .OrderBy(x => x.Plate.PlateNumber)
                                .ThenBy(x => x.ExcitationWavelength)
                                .ThenBy(x => x.EmissionWavelength)
                                .ThenBy(x => x.Iteration)
                                .ThenBy(x => x.Well.WellLocationX)
                                .ThenBy(x => x.Well.WellLocationY)
                                .ToList();
                        }
                    }
                    else
                    {
                        if (orderByRows)
                        {
                            result = measurementResults
                                .Where(x => x.SampleGroups.Where(y => y.Id == sampleGroup).FirstOrDefault() != null)
                                .OrderBy(x => x.Plate.PlateNumber)
                                .ThenBy(x => x.ExcitationWavelength)
                                .ThenBy(x => x.EmissionWavelength)
                                .ThenBy(x => x.Well.WellLocationY)
                                .ThenBy(x => x.Well.WellLocationX)
                                .ToList();
                        }
                        else
                        {
                            result = measurementResults
                                .Where(x => x.SampleGroups.Where(y => y.Id == sampleGroup).FirstOrDefault() != null)
                                .OrderBy(x => x.Plate.PlateNumber)
                                .ThenBy(x => x.ExcitationWavelength)
                                .ThenBy(x => x.EmissionWavelength)
                                .ThenBy(x => x.Well.WellLocationX)
                                .ThenBy(x => x.Well.WellLocationY)
                                .ToList();
                        }
                    }
                }
            }
            else
            {
                // Cuvette order puts plate number last, since the plates are the columns:
                // wavelength, read, then plate.
                if (sampleGroup == Guid.Empty)
                {
                    if (iterationCount > 1)
                    {
                        result = measurementResults
                            .OrderBy(x => x.ExcitationWavelength)
                            .ThenBy(x => x.EmissionWavelength)
                            .ThenBy(x => x.Iteration)
                            .ThenBy(x => x.Plate.PlateNumber)
                            .ToList();
                    }
                    else
                    {
                        result = measurementResults
                            .OrderBy(x => x.ExcitationWavelength)
                            .ThenBy(x => x.EmissionWavelength)
                            .ThenBy(x => x.Plate.PlateNumber)
                            .ToList();
                    }
                }
                else
                {
                    if (iterationCount > 1)
                    {
                        result = measurementResults
                            .Where(x => x.SampleGroups.Where(y => y.Id == sampleGroup).FirstOrDefault() != null)
                            .OrderBy(x => x.ExcitationWavelength)
                            .ThenBy(x => x.EmissionWavelength)
                            .ThenBy(x => x.Iteration)
                            .ThenBy(x => x.Plate.PlateNumber)
                            .ToList();
                    }
                    else
                    {
                        result = measurementResults
                            .Where(x => x.SampleGroups.Where(y => y.Id == sampleGroup).FirstOrDefault() != null)
                            .OrderBy(x => x.ExcitationWavelength)
                            .ThenBy(x => x.EmissionWavelength)
                            .ThenBy(x => x.Plate.PlateNumber)
                            .ToList();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the results properties for a set of results.
        /// </summary>
        /// <param name="session">The session to use.</param>
        /// <param name="resultNode">The results node to use.</param>
        /// <param name="measurementCountPerWell">The number of results in a single plate well.</param>
        /// <param name="wellCountY">The number of rows to display.</param>
        /// <param name="iterationStart">The minumum read number (title index).</param>
        /// <param name="iterationCount">The highest read number + 1 (title index).</param>
        /// <param name="plates">The plates in the results.</param>
        /// <param name="results">The results to use.</param>
        private void InitializeValues(
            Session session,
            ResultTreeNode resultNode,
            ref int measurementCountPerWell,
            ref int wellCountY,
            ref int iterationStart,
            ref int iterationCount,
            out List<Plate> plates,
            List<Results> results)
        {
            // Counts results that share the first result's Well reference.
            Well someWell = results.First().Well;
            measurementCountPerWell = results.Where(x => x.Well == someWell).Count();
            // Plates in number order; this is the order of the plate blocks in the output.
            plates = results.Select(x => x.Plate).Distinct().OrderBy(x => x.PlateNumber).ToList();
            // Read numbers may not start at 0; the read loop starts at this minimum and runs
            // through the highest read, so gaps between read numbers lose no reads.
            iterationStart = results.Select(x => x.Iteration).Distinct().Min();
            // Example: reads 2, 3 and 4 give iterationStart 2 and iterationCount 5, so the read
            // loop runs m = 2, 3 and 4.
            iterationCount = results.Select(x => x.Iteration).Distinct().Max() + 1;
            // Row count of the first result's plate template, used for the well names of all
            // plates.
            wellCountY = results.First().Plate.PlateTemplate.WellCountY;
        }
    }
}
