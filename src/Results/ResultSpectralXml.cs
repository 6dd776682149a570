/*
 * Writes spectral measurement results to an XmlWriter as nested Plate, optional Iteration, Wells
 * and per-well Result elements, one Result per measured wavelength that falls on a fixed
 * wavelength grid. ExtractSpectrumData first calls InitializeValues to work out whether the
 * spectrum runs over emission or excitation wavelengths, the grid's start, end and step, the
 * plates and the number of iterations. It then walks plates, optional sample-group passes,
 * iterations and wells, and calls OrderResults to get each well's results sorted by the active
 * wavelength. The element nesting is opened and closed inside the method, so the caller only needs
 * the writer positioned where Plate elements may appear.
 */
namespace Brimerel.MIP.Reader.Reporting.Results
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;

    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.Reader.ResultDataStructures;

    /// <summary>
    /// This class is used to prepare data for spectral xml export.
    /// </summary>
    internal static class ResultSpectralXml
    {
        #region methods

        /// <summary>
        /// Entry point of the export. measurementResults must not be empty, because First() on it
        /// throws before any check runs. When manySGCalcsInWell is true, each plate's wells are
        /// written once per distinct sample group instead of once.
        /// </summary>
        public static void ExtractSpectrumData(Session session, XmlWriter writer, ResultTreeNode resultNode, List<Results> measurementResults, bool manySGCalcsInWell)
        {
            // determine the type of spectrum (excitation/emission)
            var isEmissionSpectrum = false;
            // These hold the grid limits. InitializeValues overwrites them through ref before they
            // are read.
            var startWavelength = 0;
            var realStartWavelength = 0;
            var endWavelength = 0;
            var stepSize = 0;
            var nofTotalIterations = 1;
            // totalIndex counts the wells and results handled in the current sample-group pass. It
            // is reset at the start of each pass.
            var totalIndex = 0;
            var wellIndex = 0;
            // -1 marks that no base time has been taken for the current well yet. It is set from
            // the first Result written and reset to -1 after each well.
            var basetime = -1.0;
            int measurementCountPerWell, wellCountY;
            List<Results> wellsTotal;
            // This is a bool taken from the first result. InitializeValues reads the
            // CalculationType entry of the custom calculation data only when it is true.
            var calculation = measurementResults.First().Calculation;
            var plates = new List<Plate>();
            // All grid values, the sorted result list (wellsTotal), the ordered plates and the
            // iteration count come from this call, so it must run before anything below.
            InitializeValues(session, resultNode, ref isEmissionSpectrum, ref startWavelength, ref realStartWavelength, ref endWavelength, ref stepSize, out measurementCountPerWell, out wellsTotal, out plates, out wellCountY, out nofTotalIterations, measurementResults, calculation);

            // validate
            if (wellsTotal.Count <= 0)
            {
                // With no results, nothing is written at all, not even a Plate element.
                return;
            }

            // Both ends at zero means InitializeValues found no range. The export stops without
            // writing anything.
            if (startWavelength == endWavelength && endWavelength == 0)
            {
                return;
            }

            // calculate headers and find total total
            // unfortunately it is not possible to cleanly calculate the number of different sample groups by filtering the measurement Results
            var availableSampleGroups = new List<Guid>();
            // Collects distinct sample group ids in order of first appearance, in wellsTotal
            // order. Each result's groups are taken by name. Example: a first result with groups
            // {B, A} and a second with {A, C} give the list A, B, C. The passes below index this
            // list by sampleGroupIndex.
            foreach (var sampleGroups in wellsTotal.Select(x => x.SampleGroups))
            {
                foreach (var sampleGroup in sampleGroups.OrderBy(x => x.Name))
                {
                    if (!availableSampleGroups.Contains(sampleGroup.Id))
                    {
                        availableSampleGroups.Add(sampleGroup.Id);
                    }
                }
            }

            // plates comes ordered by PlateNumber, so Plate elements appear in that order.
            foreach (var currentPlate in plates)
            {
                var timeDifference = measurementResults.Where(x => x.Plate.Id == currentPlate.Id).OrderBy(x => x.MeasurementTime).First().MeasurementTime;
                var wellsAvailable = new List<Well>();
                var measurementResultsOfPlate = measurementResults.Where(x => x.Plate.Id == currentPlate.Id).ToList();
                // These are the plate's distinct wells under the default equality for Well. The
                // loop below relies on the same equality through Contains.
                var plateMeasurementResults = measurementResults.Where(x => x.Plate.Id == currentPlate.Id).Select(x => x.Well).Distinct().ToList();

                // write plate attributes
                writer.WriteStartElement("Plate");
                writer.WriteAttributeString("name", currentPlate.Name);

                // reset wellsAvailable
                var index = 0;
                wellsAvailable.Clear();
                // Copies the plate's wells in order of first appearance among its results. The
                // loop ends once every distinct well is found, and each one occurs in
                // measurementResultsOfPlate, so index never runs past that list.
                while (wellsAvailable.Count < plateMeasurementResults.Count())
                {
                    if (!wellsAvailable.Contains(measurementResultsOfPlate[index].Well))
                    {
                        wellsAvailable.Add(measurementResultsOfPlate[index].Well);
                    }

                    index++;
                }

                var numberOfSampleGroupCalcs = 1;

                // Without per-sample-group calculations there is a single pass over all results.
                if (manySGCalcsInWell)
                {
                    numberOfSampleGroupCalcs = availableSampleGroups.Count;
                }

                for (var sampleGroupIndex = 0; sampleGroupIndex < numberOfSampleGroupCalcs; sampleGroupIndex++)
                {
                    List<Results> resultsThisSampleGroup = new List<Results>();
                    if (manySGCalcsInWell)
                    {
                        // With a sample group id, OrderResults keeps only the plate's results that
                        // belong to that group, across every well and iteration. The call at the
                        // start of each well later narrows this to one well and iteration.
                        resultsThisSampleGroup = OrderResults(totalIndex, isEmissionSpectrum, measurementResults, currentPlate, 0, null, availableSampleGroups[sampleGroupIndex]);
                    }
                    else
                    {
                        // Here the full list is passed on, and OrderResults filters by plate,
                        // iteration and well.
                        resultsThisSampleGroup = measurementResults;
                    }

                    totalIndex = 0;
                    var wellResults = new List<Results>();
                    // For each well on the plate, keeps its earliest result. Its MeasurementTime
                    // is the origin for the well's basetime attribute and for each Result's time.
                    foreach (var well in measurementResults.Where(x => x.Plate.Id == currentPlate.Id).Select(x => x.Well.Id).Distinct())
                    {
                        wellResults.Add(measurementResults.Where(x => x.Well.Id == well && x.Plate.Id == currentPlate.Id).OrderBy(x => x.MeasurementTime).First());
                    }

                    // iterate over all iterations
                    for (var i = 0; i < nofTotalIterations; i++)
                    {
                        wellIndex = 0;

                        // write iteration attributes
                        if (nofTotalIterations > 1)
                        {
                            // The value attribute is 1-based: iteration 0 is written as value 1.
                            writer.WriteStartElement("Iteration");
                            writer.WriteAttributeString("value", (i + 1).ToString());
                            // The iteration time is this plate's earliest result in the iteration,
                            // minus the earliest result across all plates. Example: 130 s minus
                            // 100 s is written as a time of 30 s.
                            var iterationTime = wellsTotal.Where(x => x.Plate.Id == currentPlate.Id && x.Iteration == i).OrderBy(x => x.MeasurementTime).First().MeasurementTime;
                            writer.WriteAttributeString("time", ResultFormatter.FormatTime(iterationTime - wellsTotal.OrderBy(x => x.MeasurementTime).First().MeasurementTime));
                        }

                        // order to only get one iteration
                        writer.WriteStartElement("Wells");
                        for (var wellNumber = 0; wellNumber < wellsAvailable.Count; wellNumber++)
                        {
                            // true means the well header has not been written yet. It is cleared
                            // after the first Result's header is written.
                            var headerDone = true;
                            var resultIndex = 0;
                            // resultsAtWell is sorted by the same wavelength that
                            // wavelengthsToInclude lists in ascending order, and both hold only
                            // this iteration's results. So resultIndex, moved on to the grid
                            // wavelength being written, stays paired with it.
                            List<Results> resultsAtWell = OrderResults(totalIndex, isEmissionSpectrum, resultsThisSampleGroup, currentPlate, i, wellsAvailable[wellIndex]);
                            // These are the distinct active wavelengths of this well, ascending. A
                            // Result is written only for grid points found in this list.
                            List<int> wavelengthsToInclude = resultsAtWell.Select(x => isEmissionSpectrum ? x.EmissionWavelength : x.ExcitationWavelength).Distinct().OrderBy(x => x).ToList();

                            if (resultsAtWell.Count > 0)
                            {
                                // The loop walks a fixed grid from one step below
                                // realStartWavelength up to endWavelength, and writes a Result
                                // only where the well really has that wavelength. Example:
                                // realStart 400, step 10, end 450 tries 390, 400, …, 450. A
                                // measured 405 is never written because it is off the grid, and
                                // resultIndex is moved past it. stepSize must be positive or the loop
                                // never advances.
                                for (var wavelength = realStartWavelength - stepSize; wavelength <= endWavelength; wavelength += stepSize)
                                {
                                    if (wavelengthsToInclude.Contains(wavelength))
                                    {
                                        // The grid wavelength is in the list, so some result has
                                        // exactly that wavelength. This skip over smaller or
                                        // off-grid wavelengths therefore stops inside
                                        // resultsAtWell.
                                        while ((isEmissionSpectrum ? resultsAtWell[resultIndex].EmissionWavelength : resultsAtWell[resultIndex].ExcitationWavelength) < wavelength)
                                        {
                                            resultIndex++;
                                        }

                                        // The header is written once per well, just before its
                                        // first Result. A well whose wavelengths all miss the grid
                                        // gets no header and no Results.
                                        if (headerDone)
                                        {
                                            // we always have results here so it's ok to print the sample group when having an well attribute
                                            ExportHelper.InsertXMLWell(writer, resultsAtWell[resultIndex].Well, measurementResultsOfPlate.First().Plate.PlateTemplate.WellCountY >= ExportHelper.ALPHABETS.Length);
                                            // basetime is the well's earliest MeasurementTime on
                                            // this plate, formatted, taken from wellResults.
                                            writer.WriteAttributeString("basetime", ResultFormatter.FormatTime(wellResults.Where(x => x.Well.Id == resultsAtWell[resultIndex].Well.Id && x.Plate.Id == resultsAtWell[resultIndex].Plate.Id).First().MeasurementTime));
                                            var xCoord = resultsAtWell[resultIndex].Well.WellLocationX;
                                            var yCoord = resultsAtWell[resultIndex].Well.WellLocationY;
                                            // Looks up the plate's own well at the same
                                            // coordinates. Single throws if none or more than one
                                            // well matches.
                                            var currentWell = currentPlate.Wells.Single(x => x.WellLocationX == xCoord && x.WellLocationY == yCoord);
                                            // Sample and group names are written only when the
                                            // well has a replicate with a sample. Group names are
                                            // sorted alphabetically.
                                            if (currentWell.Replicate != null && currentWell.Replicate.Sample != null)
                                            {
                                                writer.WriteStartElement("Sample");
                                                writer.WriteAttributeString("name", currentWell.Replicate.Name);
                                                writer.WriteStartElement("Groups");
                                                foreach (var sampleGroup in resultsAtWell[resultIndex].SampleGroups.OrderBy(x => x.Name).ToList())
                                                {
                                                    writer.WriteStartElement("SampleGroup");
                                                    writer.WriteAttributeString("name", sampleGroup.Name);
                                                    writer.WriteEndElement();
                                                }

                                                writer.WriteEndElement();
                                                writer.WriteEndElement();
                                            }

                                            headerDone = false;
                                        }

                                        writer.WriteStartElement("Result");

                                        // Wavelength pairs write both wavelengths. Otherwise only
                                        // the spectrum's active wavelength is written.
                                        if (resultNode.Calculation.Item.WavelengthInfo.HasWavelengthPairs)
                                        {
                                            writer.WriteAttributeString("wavelength_ex", resultsAtWell[resultIndex].ExcitationWavelength.ToString());
                                            writer.WriteAttributeString("wavelength_em", resultsAtWell[resultIndex].EmissionWavelength.ToString());
                                        }
                                        else if (isEmissionSpectrum)
                                        {
                                            writer.WriteAttributeString("wavelength_em", resultsAtWell[resultIndex].EmissionWavelength.ToString());
                                        }
                                        else if (resultsAtWell.Count > resultIndex)
                                        {
                                            writer.WriteAttributeString("wavelength_ex", resultsAtWell[resultIndex].ExcitationWavelength.ToString());
                                        }

                                        // Every Data pair, the time, the saturated flag and the
                                        // disabled flag are written only while resultIndex is
                                        // still inside resultsAtWell.
                                        if (resultsAtWell.Count > resultIndex)
                                        {
                                            if (resultsAtWell[resultIndex].Data.Count > 0)
                                            {
                                                // write all calcData attributes to Result Tag (for fluo polarization)
                                                for (var dataAttributes = 0; dataAttributes < resultsAtWell[resultIndex].Data.Count; dataAttributes++)
                                                {
                                                    // Each Data entry becomes its own attribute, with
                                                    // Item1 as the name and Item2 as text. The names
                                                    // must therefore be valid XML attribute names.
                                                    writer.WriteAttributeString(resultsAtWell[resultIndex].Data[dataAttributes].Item1, resultsAtWell[resultIndex].Data[dataAttributes].Item2.ToString());
                                                }
                                            }

                                            if (basetime == -1)
                                            {
                                                basetime = resultsAtWell[resultIndex].MeasurementTime;
                                            }

                                            // The time is relative to this well's first
                                            // measurement. Example: a result at 125 s in a well
                                            // first measured at 100 s is written as 25 s.
                                            var time = resultsAtWell[resultIndex].MeasurementTime - wellResults.Where(x => x.Well.Id == resultsAtWell[resultIndex].Well.Id).First().MeasurementTime;
                                            writer.WriteAttributeString("time", ResultFormatter.FormatTime(time));
                                            // Booleans are written in lowercase, as "true" or
                                            // "false".
                                            writer.WriteAttributeString("saturated", resultsAtWell[resultIndex].Saturated.ToString().ToLower());
                                            writer.WriteAttributeString("disabled", resultsAtWell[resultIndex].Disabled.ToString().ToLower());
                                            // Moving past the written result means that, when two
                                            // results share a wavelength, only the first is
                                            // written. The skip loop at the next grid point passes
                                            // over the other.
                                            resultIndex++;
                                            totalIndex++;
                                        }

                                        writer.WriteEndElement();
                                    }
                                }

                                // Resets the marker so the next well takes its own base time.
                                basetime = -1.0;
                                // Writes the one end element for the well header, only if a header
                                // was written.
                                if (!headerDone)
                                {
                                    writer.WriteEndElement();
                                }
                            }
                            else
                            {
                                // One could omit an well that is not used by the first iteration, but used in another
                                // iteration (for a spectrum that uses other wavelengths for the second iteration) but we don't.
                                // The results are just empty.
                                resultIndex++;
                                totalIndex++;
                            }

                            wellIndex++;
                        }

                        // Closes Wells. The next check closes Iteration only when one was opened.
                        writer.WriteEndElement();
                        if (nofTotalIterations > 1)
                        {
                            writer.WriteEndElement();
                        }
                    }
                }

                // Closes the Plate element after all sample-group passes and iterations.
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Only get the results the user is interested in
        /// </summary>
        /// <param name="totalIndex">index of the measurements done</param>
        /// <param name="isEmissionSpectrum">bool if wavelength calculation is emission</param>
        /// <param name="wellsTotal">all the measurement Results</param>
        /// <param name="currentPlate">current plate</param>
        /// <param name="iteration">current iteration</param>
        /// <param name="well">current well</param>
        /// <param name="sampleGroup">current SampleGroch</param>
        /// <returns>only the values the user is interested in</returns>
        private static List<Results> OrderResults(int totalIndex, bool isEmissionSpectrum, List<Results> wellsTotal, Plate currentPlate, int iteration, Well well, Guid sampleGroup = new Guid())
        {
            // The default sampleGroup, new Guid(), equals Guid.Empty, so leaving it out takes the
            // plate, iteration and well filter. In that branch well must not be null. Both
            // branches sort by the active wavelength with a stable OrderBy, so results with equal
            // wavelengths keep their input order.
            List<Results> resultsAtWell;
            if (sampleGroup == Guid.Empty)
            {
                resultsAtWell = wellsTotal.Where(x => x.Plate.Id == currentPlate.Id && x.Iteration == iteration && x.Well.Id == well.Id).OrderBy(x => (isEmissionSpectrum ? x.EmissionWavelength : x.ExcitationWavelength)).ToList();
            }
            else
            {
                // The group branch keeps results whose SampleGroups contain the id and that belong
                // to the plate. iteration and well are not applied here.
                resultsAtWell = wellsTotal.Where(x => x.SampleGroups.Where(y => y.Id == sampleGroup).FirstOrDefault() != null).Where(x => x.Plate.Id == currentPlate.Id).OrderBy(x => (isEmissionSpectrum ? x.EmissionWavelength : x.ExcitationWavelength)).ToList();
            }

            return resultsAtWell;
        }

        /// <summary>
        /// Initializes Values for ExtractSpectrumData
        /// </summary>
        /// <param name="session">session for reductionstep</param>
        /// <param name="resultNode">result node for reductionstep</param>
        /// <param name="isEmissionSpectrum">type of spectrum(excitation/emission</param>
        /// <param name="startWavelength">startvalue of spectrum</param>
        /// <param name="realStartWavelength">startvalue of measurement</param>
        /// <param name="endWavelength">endvalue of spectrum</param>
        /// <param name="stepSize">stepsize of spectrum</param>
        /// <param name="measurementCountPerWell">how many measurements were done per well</param>
        /// <param name="wellsTotal">all the measurement Results</param>
        /// <param name="plates">all the plates measured in this spectrum</param>
        /// <param name="wellCountY">number of wells in y</param>
        /// <param name="iterationCount">number of iterations</param>
        /// <param name="results">all the results</param>
        /// <param name="calculation">brimerel wavelength</param>
        private static void InitializeValues(Session session, ResultTreeNode resultNode, ref bool isEmissionSpectrum, ref int startWavelength, ref int realStartWavelength, ref int endWavelength, ref int stepSize, out int measurementCountPerWell, out List<Results> wellsTotal, out List<Plate> plates, out int wellCountY, out int iterationCount, List<Results> results, bool calculation)
        {
            // determine the type of spectrum (excitation/emission)
            var wavelengthInfo = resultNode.Calculation.Item.WavelengthInfo;
            // The spectrum direction comes from the wavelength info. For a luminometric spectrum
            // step, it is replaced by whether emission wavelengths exist.
            isEmissionSpectrum = wavelengthInfo.IsEmissionSpectrum;
            if (results.First().MeasurementStep is LuminometricSpectrumMeasurementStep)
            {
                isEmissionSpectrum = wavelengthInfo.HasEmissionWavelengths;
            }

            // determine limits of the spectrum
            if (wavelengthInfo.WavelengthFormat != WavelengthFormat.SingleEmissionAndExcitationWavelength)
            {
                if (isEmissionSpectrum)
                {
                    // Ordering and taking First and Last gives the minimum and maximum. Example:
                    // measured 400, 420 and 410 give start 400 and end 420.
                    startWavelength = results.OrderBy(x => x.EmissionWavelength).First().EmissionWavelength;
                    endWavelength = results.OrderBy(x => x.EmissionWavelength).Last().EmissionWavelength;
                    stepSize = wavelengthInfo.EmissionSpectrum.StepSize;
                }
                else
                {
                    startWavelength = results.OrderBy(x => x.ExcitationWavelength).First().ExcitationWavelength;
                    endWavelength = results.OrderBy(x => x.ExcitationWavelength).Last().ExcitationWavelength;
                    stepSize = wavelengthInfo.ExcitationSpectrum.StepSize;
                }

                // For the dual monochromator format, the grid start is the measurement step's
                // configured start wavelength. For nullable starts, .Value throws when the value
                // is missing.
                if (wavelengthInfo.WavelengthFormat == WavelengthFormat.SpectrumWithDualMonochromator)
                {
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
            }
            else
            {
                // For a single emission and excitation wavelength, the step size comes from the
                // measurement step. The range is read from the first result's custom calculation
                // data below.
                Step currentMeasurementStep = null;
                // The spectral reduction step is found by walking up from the calculation's step.
                // Its CalculationType decides whether the measurement start wavelength is used.
                var calculationStep = resultNode.Calculation.Step.GetAncestor(StepType.SpectralReduction, true) as SpectralReductionStep;

                if (results.First().MeasurementStep is FluorometricSpectrumMeasurementStep)
                {
                    currentMeasurementStep = results.First().MeasurementStep as FluorometricSpectrumMeasurementStep;

                    // assign step size as single value
                    if (currentMeasurementStep != null)
                    {
                        stepSize = ((FluorometricSpectrumMeasurementStep)currentMeasurementStep).StepSize.Value;
                    }

                    // used as starting wavelength for intermediate results bead
                    if (calculationStep.CalculationType == CalculationType.IntermediateResultsBead)
                    {
                        realStartWavelength = ((FluorometricSpectrumMeasurementStep)currentMeasurementStep).StartWavelength.Value;
                    }
                }
                else if (results.First().MeasurementStep is LuminometricSpectrumMeasurementStep)
                {
                    currentMeasurementStep = results.First().MeasurementStep as LuminometricSpectrumMeasurementStep;

                    // assign step size as single value
                    if (currentMeasurementStep != null)
                    {
                        stepSize = ((LuminometricSpectrumMeasurementStep)currentMeasurementStep).StepSize;
                    }

                    // used as starting wavelength for intermediate results bead
                    if (calculationStep.CalculationType == CalculationType.IntermediateResultsBead)
                    {
                        realStartWavelength = ((LuminometricSpectrumMeasurementStep)currentMeasurementStep).StartWavelength;
                    }
                }
                else if (results.First().MeasurementStep is TRFSpectrumMeasurementStep)
                {
                    currentMeasurementStep = results.First().MeasurementStep as TRFSpectrumMeasurementStep;

                    // assign step size as single value
                    if (currentMeasurementStep != null)
                    {
                        stepSize = ((TRFSpectrumMeasurementStep)currentMeasurementStep).StepSize.Value;
                    }

                    // used as starting wavelength for intermediate results bead
                    if (calculationStep.CalculationType == CalculationType.IntermediateResultsBead)
                    {
                        realStartWavelength = ((TRFSpectrumMeasurementStep)currentMeasurementStep).StartWavelength.Value;
                    }
                }
                else if (results.First().MeasurementStep is PhotometricSpectrumMeasurementStep)
                {
                    currentMeasurementStep = results.First().MeasurementStep as PhotometricSpectrumMeasurementStep;

                    // assign step size as single value
                    if (currentMeasurementStep != null)
                    {
                        stepSize = ((PhotometricSpectrumMeasurementStep)currentMeasurementStep).StepSize.Value;
                    }

                    // used as starting wavelength for intermediate results bead
                    if (calculationStep.CalculationType == CalculationType.IntermediateResultsBead)
                    {
                        realStartWavelength = ((PhotometricSpectrumMeasurementStep)currentMeasurementStep).StartWavelength.Value;
                    }
                }

                var isEmission = false;
                var fixedWavelength = 0;
                // Only the first result's custom data is read. Each value is cast straight to int
                // or bool, so the stored value must be of exactly that type.
                foreach (var customCalData in results.First().CustomCalculationData)
                {
                    if (customCalData.Item1.CompareTo("FixedWavelength") == 0)
                    {
                        fixedWavelength = (int)customCalData.Item2;
                    }
                    else if (customCalData.Item1.CompareTo("IsEmission") == 0)
                    {
                        isEmission = (bool)customCalData.Item2;
                    }
                    else if (customCalData.Item1.CompareTo("StartWavelength") == 0)
                    {
                        startWavelength = (int)customCalData.Item2;
                    }
                    else if (customCalData.Item1.CompareTo("EndWavelength") == 0)
                    {
                        endWavelength = (int)customCalData.Item2;
                    }
                }

                // A nonzero fixed wavelength replaces one end of the range: the start for
                // emission, otherwise the end. Example: range 400 to 600 with a fixed emission
                // wavelength of 450 becomes 450 to 600.
                if (fixedWavelength != 0)
                {
                    if (isEmission)
                    {
                        startWavelength = fixedWavelength;
                    }
                    else
                    {
                        endWavelength = fixedWavelength;
                    }
                }
            }

            // With no separate measurement start, the grid starts at the range start. Example:
            // start 400 gives realStart 400, so the grid begins at 400 minus step.
            if (realStartWavelength == 0)
            {
                realStartWavelength = startWavelength;
            }

            // for ultraFluor
            var ratioCalculationType = CalculationType.Ratio;
            if (calculation)
            {
                foreach (var customCalData in results.First().CustomCalculationData)
                {
                    if (customCalData.Item1.CompareTo("CalculationType") == 0)
                    {
                        ratioCalculationType = (CalculationType)customCalData.Item2;
                    }
                }

                switch (ratioCalculationType)
                {
                    // Without a step, one step spans the whole range, so the grid visits only the
                    // two ends. Example: 480 and 520 give step 40; a range of one wavelength
                    // gives step 1, so the grid still advances.
                    case CalculationType.MultipleFluorescenceRatios:
                        if (stepSize == 0)
                        {
                            stepSize = Math.Max(endWavelength - startWavelength, 1);
                        }

                        break;
                    case CalculationType.IntermediateResultsBeadRatio:
                        // The range collapses to one wavelength, so the grid only tries start
                        // minus step and start.
                        endWavelength = startWavelength;
                        break;
                }
            }

            // Counts the results with the same well, under the == operator, and the same iteration
            // as the first result.
            measurementCountPerWell = results.Count(x => x.Well == results.First().Well && x.Iteration == results.First().Iteration);
            // Plates are made distinct and ordered by PlateNumber, and this sets the order of
            // Plate elements in the export.
            plates = results.Select(x => x.Plate).Distinct().OrderBy(x => x.PlateNumber).ToList();

            // set wellCountY
            wellCountY = results.First().Plate.PlateTemplate.WellCountY;

            // When nothing set the range, it is taken from the data. The direction is re-read from
            // the wavelength info, which drops the luminometric override. The step then spans the
            // whole range, for example 480 to 520 gives 40. A single wavelength gives 1, so the
            // grid still advances.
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

            // sorted list of all results, easier to create loops
            var isEmissionLocal = isEmissionSpectrum;
            // Each OrderBy re-sorts the whole sequence, and the sort is stable, so the last key
            // applied is the primary one. The result is ordered by plate name, then iteration,
            // then Y, then X, then wavelength.
            wellsTotal = results.OrderBy(x => isEmissionLocal ? x.EmissionWavelength : x.ExcitationWavelength).
                OrderBy(x => x.Well.WellLocationX).OrderBy(x => x.Well.WellLocationY).OrderBy(x => x.Iteration).OrderBy(x => x.Plate.Name).ToList();

            // Counts the distinct iteration values. ExtractSpectrumData loops from 0 to this count
            // and treats the values as consecutive indexes.
            iterationCount = results.Select(x => x.Iteration).Distinct().Count();
        }
        #endregion methods
    }
}
