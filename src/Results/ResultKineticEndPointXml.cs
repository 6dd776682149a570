/*
 * Writes kinetic endpoint results as nested XML: one Plate element per plate, then per
 * sample-group repeat and per wavelength (or calculation) a Wavelength or calculation-named
 * element holding Wells, each well a Coordinate with optional Sample groups and one
 * Iteration/Result per iteration. ExtractKineticEndPointData gets plates, row count and iteration
 * count from InitializeValues, and a list sorted by OrderResults. A single running index walks
 * that sorted list, so the loop nesting must match the sort order exactly. Each well's base time
 * is its earliest measurement time for the current wavelength, and every iteration's time is
 * written relative to it.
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
    /// The Xml class of kinetic endpoint calculations.
    /// </summary>
    internal static class ResultKineticEndPointXml
    {
        /// <summary>
        /// The internal ExtractKineticEndPointData().
        /// </summary>
        /// <param name="session">The measurement session.</param>
        /// <param name="writer">The xml writer.</param>
        /// <param name="resultNode">The result tree node.</param>
        /// <param name="measurementResults">The results values.</param>
        /// <param name="manySGCalcsInWell">manySGCalcsInWell flag.</param>
        public static void ExtractKineticEndPointData(Session session, XmlWriter writer, ResultTreeNode resultNode, List<Results> measurementResults, bool? manySGCalcsInWell)
        {
            // Plate loop counter, declared outside the loop.
            int i;

            // Cursor into wellsTotal shared by all loops. Without many sample groups it is never
            // reset, so it carries on from plate to plate and wavelength to wavelength; this works
            // because the sort puts plate first, then wavelengths.
            int index = 0;
            int wellCountY = 0;
            int iterationsPerWell = 0;
            // A null flag is treated as false, giving one pass per plate over the full ordered
            // list.
            if (manySGCalcsInWell == null)
            {
                manySGCalcsInWell = false;
            }

            // Get measurement count per well, well count in y axis and iteration count
            InitializeValues(session, resultNode, out int measurementCountPerWell, out wellCountY, out iterationsPerWell, out var plates, measurementResults);
            // The first result's Calculation flag decides, for the whole set, whether wavelengths
            // come from the calculation and whether values come from custom data or the raw first
            // data entry.
            bool calculationAvailable = measurementResults.First().Calculation;

            if (measurementResults.Count > 0)
            {
                List<int> wavelengths = new List<int>();
                List<WavelengthPair> wavelengthsPairs = new List<WavelengthPair>();
                // Number of passes of the inner wavelength loop: one per wavelength or pair, or
                // one when there are none.
                int allWavelengths = 1;
                // Wavelength info of the node's calculation item; it also supplies the divisor for
                // the per-plate well count below.
                WavelengthInfo wavelengthInfo = resultNode.Calculation.Item.WavelengthInfo;

                // Full list in plate, excitation, emission, column, row, iteration order; replaced
                // per sample group when many groups share a well.
                List<Results> wellsTotal = OrderResults(measurementResults);

                // Reused for each wavelength pass; holds the earliest non-NaN result per well,
                // which gives the well's base time.
                List<Results> measurementInfos = new List<Results>();

                // Get list of Sample Groups
                List<Guid> plateSampleGroups = new List<Guid>();
                // Distinct sample group ids across all results, in order of first appearance in
                // the sorted list; each result's groups are visited by name, but the overall order
                // follows the results. Repeat k later selects group k from this list.
                foreach (List<SampleGroup> sampleGroups in wellsTotal.Select(x => x.SampleGroups))
                {
                    foreach (SampleGroup sample in sampleGroups.OrderBy(x => x.Name))
                    {
                         // Linear Contains check keeps each id once.
                         if (!plateSampleGroups.Contains(sample.Id))
                         {
                             plateSampleGroups.Add(sample.Id);
                         }
                    }
                }

                // ResultsCommon fills the wavelength list, pair list and count through ref
                // parameters.
                if (calculationAvailable)
                {
                    // Get wavelengths from calculation
                    ResultsCommon.WavelengthsFromCalculation(wellsTotal, ref wavelengths, ref wavelengthsPairs, ref allWavelengths);
                }
                else if (measurementResults.First().EmissionWavelength != 0 || measurementResults.First().ExcitationWavelength != 0)
                {
                    // Use wavelengths from input if no wavelengths in calculation
                    if (wavelengthInfo.Wavelengths != null)
                    {
                        // This assigns the same list object, so the in-place Sort also reorders
                        // the list held by wavelengthInfo.
                        wavelengths = wavelengthInfo.Wavelengths;
                        wavelengths.Sort();
                        allWavelengths = wavelengths.Count;
                    }
                    else if (wavelengthInfo.WavelengthPairs != null && wavelengthInfo.WavelengthPairs.Count > 0)
                    {
                        // Pairs are ordered by excitation, then emission, as the results are.
                        wavelengthsPairs = wavelengthInfo.WavelengthPairs.OrderBy(x => x.Ex).ThenBy(x => x.Em).ToList();
                        allWavelengths = wavelengthsPairs.Count;
                    }
                }
                else
                {
                    // Neither calculation nor wavelength read: a single pass.
                    allWavelengths = 1;
                }

                // Stays k1 when no CalculationType entry is found or no calculation is available.
                CalculationType type = CalculationType.k1;
                if (calculationAvailable)
                {
                    // Only the first sorted result's custom data is read; the first entry keyed
                    // "CalculationType" decides, and its value is cast to the enum.
                    foreach (Tuple<string, object> custom in wellsTotal.First().CustomCalculationData)
                    {
                        if (custom.Item1.CompareTo("CalculationType") == 0)
                        {
                            type = (CalculationType)custom.Item2;
                            break;
                        }
                    }

                    if (type == CalculationType.k1Plus2 || type == CalculationType.k1Minus2)
                    {
                        // These calculation types give one combined value per well, so one
                        // iteration is counted per well. This keeps the division for wellCount
                        // and the per-well loop consistent.
                        iterationsPerWell = 1;
                    }
                }

                // Plates come from InitializeValues in PlateNumber order, matching the primary
                // sort key of wellsTotal.
                for (i = 0; i < plates.Count; i++)
                {
                    Plate plate = plates[i];
                    // Entries on this plate divided by iterations and by wavelength count, with
                    // integer division. Example: 1920 entries, 10 iterations, 2 wavelengths give
                    // 1920 / 10 / 2 = 96 wells. The ordering by time does not affect the count.
                    int wellCount = wellsTotal.Where(x => x.Plate.Id == plate.Id).ToList().OrderBy(x => x.MeasurementTime).Count() / iterationsPerWell / (wavelengthInfo.HasNoWavelengths ? 1 : wavelengthInfo.HasWavelengthPairs ? wavelengthInfo.WavelengthPairs.Count : wavelengthInfo.Wavelengths.Count);

                    writer.WriteStartElement("Plate");
                    writer.WriteAttributeString("name", plate.Name);

                    int repeats = 0;
                    // One pass per plate unless many sample groups are computed in one well; then
                    // one pass per collected group.
                    if (!manySGCalcsInWell.Value)
                    {
                        repeats = 1;
                    }
                    else
                    {
                        repeats = plateSampleGroups.Count;
                    }

                    for (int k = 0; k < repeats; k++)
                    {
                        if (manySGCalcsInWell.Value)
                        {
                            // Switches to the list for group k and moves index to this plate's
                            // first entry in it. If no entry belongs to this plate, index keeps
                            // its previous value.
                            wellsTotal = OrderResults(measurementResults, plateSampleGroups[k]);
                            for (int l = 0; l < wellsTotal.Count; l++)
                            {
                                if (wellsTotal[l].Plate.Id == plate.Id)
                                {
                                    index = l;
                                    break;
                                }
                            }
                        }

                        // Each pass writes one Wavelength or calculation element with its own
                        // Wells subtree.
                        for (int j = 0; j < allWavelengths; j++)
                        {
                            // Wavelength read is decided from the first unsorted result, for every
                            // pass alike.
                            if (measurementResults.First().EmissionWavelength != 0 || measurementResults.First().ExcitationWavelength != 0)
                            {
                                // Indicates wavelength read
                                writer.WriteStartElement("Wavelength");

                                // Write out measurement time for each wavelength
                                measurementInfos.Clear();

                                // Single
                                if (wavelengthInfo.Wavelengths != null)
                                {
                                    // Emission is 0 so this is excitation read
                                    if (wellsTotal.First().EmissionWavelength == 0)
                                    {
                                        // Excitation-only read, so em is written as "0".
                                        writer.WriteAttributeString("ex", wavelengths[j].ToString());
                                        writer.WriteAttributeString("em", "0");

                                        // Get one value collection per well and pair wave lengths
                                        foreach (Guid wellId in measurementResults.Where(x => x.Plate.Id == plate.Id).Select(x => x.Well.Id).Distinct())
                                        {
                                            // Earliest non-NaN entry for this well at this
                                            // excitation; a well without one gets no basetime or
                                            // time attributes.
                                            var find = measurementResults.Where(x => x.Plate.Id == plate.Id && x.Well.Id == wellId && x.ExcitationWavelength == wavelengths[j] && x.EmissionWavelength == 0 && !double.IsNaN(x.MeasurementTime)).OrderBy(x => x.MeasurementTime);
                                            Results tempResult = find.FirstOrDefault();
                                            if (tempResult != null)
                                            {
                                                measurementInfos.Add(tempResult);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Emission-only read, so ex is written as "0".
                                        writer.WriteAttributeString("em", wavelengths[j].ToString());
                                        writer.WriteAttributeString("ex", "0");

                                        // Get one value collection per well and pair wave lengths
                                        foreach (Guid wellId in measurementResults.Where(x => x.Plate.Id == plate.Id).Select(x => x.Well.Id).Distinct())
                                        {
                                            var find = measurementResults.Where(x => x.Plate.Id == plate.Id && x.Well.Id == wellId && x.EmissionWavelength == wavelengths[j] && x.ExcitationWavelength == 0 && !double.IsNaN(x.MeasurementTime)).OrderBy(x => x.MeasurementTime);
                                            Results tempResult = find.FirstOrDefault();
                                            if (tempResult != null)
                                            {
                                                measurementInfos.Add(tempResult);
                                            }
                                        }
                                    }
                                }
                                else if (wavelengthInfo.WavelengthPairs != null && wavelengthInfo.WavelengthPairs.Count > 0)
                                {
                                    // Ratiometric
                                    writer.WriteAttributeString("ex", wavelengthsPairs[j].Ex.ToString());
                                    // Pair j comes from the list sorted by excitation then
                                    // emission, the same order as the results.
                                    writer.WriteAttributeString("em", wavelengthsPairs[j].Em.ToString());

                                    // Get one value collection per well and pair wave lengths
                                    foreach (Guid wellId in measurementResults.Where(x => x.Plate.Id == plate.Id).Select(x => x.Well.Id).Distinct())
                                    {
                                        // Both excitation and emission must match pair j.
                                        var find = measurementResults.Where(x => x.Plate.Id == plate.Id && x.Well.Id == wellId && x.ExcitationWavelength == wavelengthsPairs[j].Ex && x.EmissionWavelength == wavelengthsPairs[j].Em && !double.IsNaN(x.MeasurementTime)).OrderBy(x => x.MeasurementTime);
                                        Results tempResult = find.FirstOrDefault();
                                        if (tempResult != null)
                                        {
                                            measurementInfos.Add(tempResult);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Indicates at least one calculation
                                measurementInfos.Clear();
                                // The element name is the key of the first data entry of the first
                                // sorted result.
                                writer.WriteStartElement(wellsTotal.First().Data.First().Item1);

                                // Get one value collection per well
                                foreach (Guid wellId in measurementResults.Where(x => x.Plate.Id == plate.Id).Select(x => x.Well.Id).Distinct())
                                {
                                    // No wavelength filter here: the earliest non-NaN entry among
                                    // all of the well's entries is the base.
                                    var find = measurementResults.Where(x => x.Plate.Id == plate.Id && x.Well.Id == wellId && !double.IsNaN(x.MeasurementTime)).OrderBy(x => x.MeasurementTime);
                                    Results tempResult = find.FirstOrDefault();
                                    if (tempResult != null)
                                    {
                                        measurementInfos.Add(tempResult);
                                    }
                                }
                            }

                            writer.WriteStartElement("Wells");

                            // Each pass writes one well and consumes that well's iterations from
                            // index onward; the count guard stops output once the list is used up.
                            for (int wellNumber = 0; wellNumber < wellCount; wellNumber++)
                            {
                                if (wellsTotal.Count > index)
                                {
                                    Results currentWell = wellsTotal[index];
                                    // Row label comes from ResultsCommon using the plate row count
                                    // and this well's Y position.
                                    int wellCoorY = currentWell.Well.WellLocationY;

                                    // Write wellname
                                    string wellNameRow = ResultsCommon.GetWellNameChars(wellCountY, wellCoorY);
                                    writer.WriteStartElement("Coordinate");
                                    // Column is written 1-based.
                                    writer.WriteAttributeString("column", (currentWell.Well.WellLocationX + 1).ToString());
                                    writer.WriteAttributeString("row", wellNameRow);
                                    // Base time of this well on this plate for the current
                                    // wavelength.
                                    Results baseTimeWell = measurementInfos.Where(x => x.Plate.Id == currentWell.Plate.Id && x.Well.Id == currentWell.Well.Id).FirstOrDefault();
                                    if (baseTimeWell != null)
                                    {
                                        writer.WriteAttributeString("basetime", ResultFormatter.FormatTime(baseTimeWell.MeasurementTime));
                                    }

                                    int xCoord = currentWell.Well.WellLocationX;
                                    int yCoord = currentWell.Well.WellLocationY;
                                    // Single requires exactly one well of the plate at these
                                    // coordinates and throws otherwise; sample data is read from
                                    // the plate's own well.
                                    Well tempWell = plate.Wells.Single(x => x.WellLocationX == xCoord && x.WellLocationY == yCoord);

                                    // If there is associated sample, write sample and sample groups
                                    if (tempWell.Replicate != null && tempWell.Replicate.Sample != null)
                                    {
                                        // Sample name comes from the replicate; group names come
                                        // from the result and are sorted by name.
                                        writer.WriteStartElement("Sample");
                                        writer.WriteAttributeString("name", tempWell.Replicate.Name);
                                        writer.WriteStartElement("Groups");
                                        foreach (SampleGroup sampleGroup in currentWell.SampleGroups.OrderBy(x => x.Name).ToList())
                                        {
                                            writer.WriteStartElement("SampleGroup");
                                            writer.WriteAttributeString("name", sampleGroup.Name);
                                            writer.WriteEndElement();
                                        }

                                        writer.WriteEndElement();
                                        writer.WriteEndElement();
                                    }

                                    // Distinct iterations of this well at this wavelength on this
                                    // plate; this many consecutive sorted entries are written.
                                    // Example: 10 iterations give 10 Iteration elements and move
                                    // index on by 10.
                                    int wellLength = measurementResults.Where(x => x.Well == wellsTotal[index].Well && x.EmissionWavelength == wellsTotal[index].EmissionWavelength && x.ExcitationWavelength == wellsTotal[index].ExcitationWavelength && x.Plate.Id == wellsTotal[index].Plate.Id).Select(x => x.Iteration).Distinct().Count();

                                    // Get iteration value from well list
                                    for (int jj = 0; jj < wellLength; jj++)
                                    {
                                        if (wellsTotal.Count > index)
                                        {
                                            currentWell = wellsTotal[index];

                                            writer.WriteStartElement("Iteration");
                                            // Iteration is written 1-based.
                                            writer.WriteAttributeString("value", (currentWell.Iteration + 1).ToString());

                                            writer.WriteStartElement("Result");
                                            // Booleans are lowercased, giving "true" or "false".
                                            writer.WriteAttributeString("saturated", currentWell.Saturated.ToString().ToLower());
                                            writer.WriteAttributeString("disabled", currentWell.Disabled.ToString().ToLower());

                                            // Time relative to the well's base entry. Example:
                                            // base 12.0 and current 42.5 give 30.5 before
                                            // formatting. The lookup matches only by well id,
                                            // since measurementInfos holds entries of the current
                                            // plate only.
                                            Results time = measurementInfos.Where(x => x.Well.Id == currentWell.Well.Id).FirstOrDefault();
                                            if (time != null)
                                            {
                                                writer.WriteAttributeString("time", ResultFormatter.FormatTime(currentWell.MeasurementTime - time.MeasurementTime));
                                            }

                                            if (!calculationAvailable)
                                            {
                                                // Without a calculation only the first data entry is
                                                // written as the value.
                                                writer.WriteAttributeString("value", currentWell.Data.First().Item2.ToString());
                                            }
                                            else
                                            {
                                                // With a calculation every data entry becomes an
                                                // attribute named by its key, taken from the first
                                                // result matching this well, wavelengths, iteration
                                                // and plate.
                                                foreach (Tuple<string, object> customData in measurementResults.First(x => x.Well == wellsTotal[index].Well && x.EmissionWavelength == wellsTotal[index].EmissionWavelength && x.ExcitationWavelength == wellsTotal[index].ExcitationWavelength && x.Iteration == wellsTotal[index].Iteration && x.Plate.Id == wellsTotal[index].Plate.Id).Data)
                                                {
                                                    writer.WriteAttributeString(customData.Item1, customData.Item2.ToString());
                                                }
                                            }

                                            // Advancing here moves to the next iteration entry, or
                                            // to the next well's first entry after the last
                                            // iteration.
                                            index++;
                                            // Closes Result, then Iteration.
                                            writer.WriteEndElement();
                                            writer.WriteEndElement();
                                        }
                                    }

                                    // Closes Coordinate.
                                    writer.WriteEndElement();
                                }
                            }

                            // Closes Wells, then the Wavelength or calculation element.
                            writer.WriteEndElement();

                            writer.WriteEndElement();
                        }
                    }

                    // Closes Plate.
                    writer.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// The OrderResults().
        /// </summary>
        /// <param name="measurementResults">The measurement results.</param>
        /// <param name="sampleGroup">The sample group.</param>
        private static List<Results> OrderResults(List<Results> measurementResults, Guid sampleGroup = default)
        {
            List<Results> ret;
            // Without a group, or when any result has no sample groups, the full list is sorted;
            // so then every group repeat writes all results.
            if (sampleGroup == Guid.Empty || measurementResults.Where(x => x.SampleGroups.Count() == 0).Count() > 0)
            {
                // Order is plate number, then excitation, emission, column, row and finally
                // iteration: the order in which the writer walks plates, wavelengths, wells and
                // iterations. Changing it changes which entry index reaches next.
                ret = measurementResults.OrderBy(x => x.Plate.PlateNumber).ThenBy(x => x.ExcitationWavelength).ThenBy(x => x.EmissionWavelength).ThenBy(x => x.Well.WellLocationX).ThenBy(x => x.Well.WellLocationY).ThenBy(x => x.Iteration).ToList();
            }
            else
            {
                // Keeps only results that carry the given group, sorted in the same order as
                // above.
                ret = measurementResults.Where(x => x.SampleGroups.Where(y => y.Id == sampleGroup).FirstOrDefault() != null).OrderBy(x => x.Plate.PlateNumber).ThenBy(x => x.ExcitationWavelength).ThenBy(x => x.EmissionWavelength).ThenBy(x => x.Well.WellLocationX).ThenBy(x => x.Well.WellLocationY).ThenBy(x => x.Iteration).ToList();
            }

            return ret;
        }

        /// <summary>
        /// The InitializeValues().
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="resultNode">The result tree node.</param>
        /// <param name="measurementCountPerWell">The measurement count per well.</param>
        /// <param name="wellCountY">The well count in the Y.</param>
        /// <param name="iterationCount">The iteration count.</param>
        /// <param name="plates">The list of plates out.</param>
        /// <param name="results">The list of results.</param>
        private static void InitializeValues(Session session, ResultTreeNode resultNode, out int measurementCountPerWell, out int wellCountY, out int iterationCount, out List<Plate> plates, List<Results> results)
        {
            // The first result's well is the reference for the per-well count.
            Well someWell = results.First().Well;

            // Get measurement count per well
            measurementCountPerWell = results.Where(x => x.Well == someWell).Count();

            // Get unique plates list
            plates = results.Select(x => x.Plate).Distinct().OrderBy(x => x.PlateNumber).ToList();

            // Get well count in Y
            wellCountY = results.First().Plate.PlateTemplate.WellCountY;

            // Get iteration count
            iterationCount = results.Select(x => x.Iteration).Distinct().Count();
        }
    }
}
