/*
 * Writes multipoint measurement results as nested XML. The nesting is Plate, then a Wavelength
 * element for each excitation/emission pair, then Wells with a Coordinate for each well, then a
 * MultiPoint and Result for each point. ExtractMultiPointData sorts the results into one flat list
 * and passes it to CreateList. CreateList walks that list with a single index that advances once
 * per point and is never reset. The output lines up only when the list's sort order matches the
 * loop nesting of plate, wavelength pair, well and point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Reporting.Results
{
    using Session = Brimerel.MIP.Platform.Domain.Session;

    /// <summary>
    /// Holds no state; every call gets its data through its parameters.
    /// </summary>
    internal static class ResultMultiPointXml
    {
        /// <summary>
        /// Writes nothing when measurementResults is empty, so the later First() calls always have
        /// an element.
        /// </summary>
        public static void ExtractMultiPointData(Session session, XmlWriter writer,
            ResultTreeNode resultNode,
            List<Results> measurementResults)
        {
            var plateIndex = 0;
            if (measurementResults.Count > 0)
            {
                // Counts the results that share the first result's Well, across every plate and
                // wavelength.
                var measurementCountPerWell =
                    measurementResults
                        .Where(x => x.Well == measurementResults.First().Well)
                        .Count();
                // Plates come out in PlateNumber order, which is the order the Plate elements are
                // written.
                var plates = measurementResults.Select(x => x.Plate).Distinct()
                    .OrderBy(x => x!.PlateNumber).ToList();

                // The row count for row naming is taken from the first result's plate template and
                // used for every plate.
                var wellCountY = measurementResults.First().Plate!.PlateTemplate!.WellCountY;
                // LINQ OrderBy is stable and each call re-sorts the whole sequence, so the last
                // key is the primary one. The effective order is plate number, excitation,
                // emission, well Y, well X descending, point Y, point X.
                var wellsTotal = measurementResults
                    .OrderBy(x => x.MultipointCoordinateX)
                    .OrderBy(x => x.MultipointCoordinateY)
                    .OrderByDescending(x => x.Well.WellLocationX)
                    .OrderBy(x => x.Well.WellLocationY)
                    .OrderBy(x => x.EmissionWavelength)
                    .OrderBy(x => x.ExcitationWavelength)
                    .OrderBy(x => x.Plate!.PlateNumber)
                    .ToList();
                CreateList(session, writer, ref plateIndex, measurementCountPerWell, wellCountY, wellsTotal,
                    plates!, resultNode.Calculation.Item.WavelengthInfo, measurementResults);
            }
        }

        /// <summary>
        /// plateIndex is advanced by each plate's result count, but nothing in this method reads
        /// it.
        /// </summary>
        private static void CreateList(Session session, XmlWriter writer, ref int plateIndex,
            int measurementCountPerWell,
            int wellCountY, List<Results> wellsTotal, List<Plate> plates, WavelengthInfo wavelengthInfo,
            List<Results> measurementResults)
        {
            // The pairs are ordered by excitation, then emission, matching the wavelength keys in
            // wellsTotal. This lets currentWellIndex walk wellsTotal in the same order as the
            // plate, wavelength, well and point loops.
            var wavelengthsPairs = wavelengthInfo.WavelengthPairs.OrderBy(x => x.Ex).ThenBy(x => x.Em).ToList();
            var wavelengthPairCount = wavelengthsPairs.Count;
            // This index runs over wellsTotal through all plates and pairs, so it must end each
            // plate exactly at that plate's last entry.
            var currentWellIndex = 0;
            // Whether the first result is a calculation decides how Data is written for every
            // result.
            var isCalculated = measurementResults.First().Calculation;
            // Holds the earliest result of each well for the current plate and pair, and is
            // rebuilt for each pair.
            var runTimes = new List<Results>();
            
            for (var p = 0; p < plates.Count; p++)
            {
                // Plates are matched by Id here, while the list was sorted by PlateNumber.
                var plateResultCount = wellsTotal.Where(x => x.Plate.Id == plates[p].Id).Count();
                var plate = plates[p];
                // Counts the distinct point coordinates over all plates, not just this plate.
                var multiPointCount = wellsTotal.Select(x => new
                    {
                        X = x.MultipointCoordinateX,
                        Y = x.MultipointCoordinateY
                    }
                ).Distinct().Count();
                writer.WriteStartElement("Plate");
                writer.WriteAttributeString("name", plate.Name);
                for (var w = 0; w < wavelengthPairCount; w++)
                {
                    if (wavelengthInfo.WavelengthPairs is not null && wavelengthInfo.WavelengthPairs.Count > 0)
                    {
                        writer.WriteStartElement("Wavelength");
                        writer.WriteAttributeString("ex",
                            wavelengthsPairs[w].Ex
                                .ToString());
                        writer.WriteAttributeString("em",
                            wavelengthsPairs[w].Em
                                .ToString());
                        runTimes.Clear();
                        // Takes the earliest MeasurementTime for each well on this plate at this
                        // pair. First() throws if a well has no result at the pair.
                        foreach (var well in measurementResults
                            .Where(x => x.Plate.Id == plate.Id)
                            .Select(x => x.Well.Id).Distinct())
                        {
                            runTimes.Add(measurementResults
                                .Where(x => x.Well.Id == well
                                            && x.Plate.Id == plate.Id
                                            && x.ExcitationWavelength == wavelengthsPairs[w].Ex
                                            && x.EmissionWavelength == wavelengthsPairs[w].Em)
                                .OrderBy(x => x.MeasurementTime).First());
                        }
                    }

                    writer.WriteStartElement("Wells");
                    // With 96 wells, 4 points and 2 pairs the plate has 768 results, and 768 / 4 /
                    // 2 gives 96 wells per pair. Integer division drops any remainder, so the
                    // counts divide evenly only when every well has the same points at every pair.
                    for (var well = 0; well < plateResultCount / multiPointCount / wavelengthPairCount; well++)
                    {
                        // This is the well's first point; it supplies the coordinate and sample
                        // data before the point loop reads the same index again.
                        var currentWell = wellsTotal[currentWellIndex];
                        var resultWell = currentWell.Well;
                        writer.WriteStartElement("Coordinate");
                        // Columns are written 1-based from the zero-based WellLocationX.
                        writer.WriteAttributeString("column", (resultWell.WellLocationX + 1).ToString());
                        writer.WriteAttributeString("row", ResultsCommon.GetWellNameChars(wellCountY, resultWell.WellLocationY));
                        // basetime is the earliest measurement of this well at the current pair,
                        // taken from runTimes.
                        writer.WriteAttributeString("basetime",
                            ResultFormatter.FormatTime(runTimes.Where(x =>
                                Equals(x.Well.Id, resultWell.Id) &&
                                Equals(x.Plate.Id, currentWell.Plate.Id)).First().MeasurementTime));
                        // The Sample element is written only when the well has a replicate with a
                        // sample.
                        if (resultWell.Replicate is not null && resultWell.Replicate.Sample is not null)
                        {
                            writer.WriteStartElement("Sample");
                            writer.WriteAttributeString("name", resultWell.Replicate.Name);
                            writer.WriteStartElement("Groups");
                            // Groups are written sorted by name.
                            foreach (var sampleGroup in resultWell.GetFirstSample().Groups.OrderBy(x => x.Name).ToList())
                            {
                                writer.WriteStartElement("SampleGroup");
                                writer.WriteAttributeString("name", sampleGroup.Name);
                                writer.WriteEndElement();
                            }

                            writer.WriteEndElement();
                            writer.WriteEndElement();
                        }

                        for (var mp = 0; mp < multiPointCount; mp++)
                        {
                            // When the index has run past the list, that point writes nothing and
                            // the index does not advance.
                            if (wellsTotal.Count > currentWellIndex)
                            {
                                currentWell = wellsTotal[currentWellIndex];
                                writer.WriteStartElement("MultiPoint");
                                writer.WriteAttributeString("x", currentWell.MultipointCoordinateX.ToString());
                                writer.WriteAttributeString("y", currentWell.MultipointCoordinateY.ToString());
                                if (wellsTotal.Count > currentWellIndex)
                                {
                                    currentWell = wellsTotal[currentWellIndex];
                                    writer.WriteStartElement("Result");
                                    // The values are lower-cased after ToString before they are
                                    // written.
                                    writer.WriteAttributeString("saturated", currentWell.Saturated.ToString().ToLower());
                                    writer.WriteAttributeString("disabled", currentWell.Disabled.ToString().ToLower());
                                    // runTimes holds only the current plate and pair, so matching
                                    // on well Id alone is enough. The time is the measurement's
                                    // offset from that well's earliest time.
                                    writer.WriteAttributeString("time",
                                        ResultFormatter.FormatTime((currentWell.MeasurementTime -
                                                                    runTimes
                                                                        .Where(x => Equals(x.Well.Id,
                                                                            currentWell.Well.Id)).First()
                                                                        .MeasurementTime)));
                                    // A plain measurement writes the first Data value under the
                                    // name value.
                                    if (!isCalculated)
                                    {
                                        writer.WriteAttributeString("value", currentWell.Data.First().Item2.ToString());
                                    }
                                    else
                                    {
                                        // A calculated result writes each Data tuple as an
                                        // attribute named by Item1.
                                        foreach (var val in currentWell.Data)
                                        {
                                            writer.WriteAttributeString(val.Item1, val.Item2.ToString());
                                        }
                                    }

                                    writer.WriteEndElement();
                                }

                                // Moves to the next entry of wellsTotal once per point written,
                                // keeping the index in step with the sort order.
                                currentWellIndex++;
                                writer.WriteEndElement();
                            }
                        }

                        writer.WriteEndElement();
                    }

                    // Closes Wells, then the Wavelength element of this pair.
                    writer.WriteEndElement();
                    if (wavelengthInfo.WavelengthPairs is not null && wavelengthInfo.WavelengthPairs.Count > 0)
                    {
                        writer.WriteEndElement();
                    }
                }

                // Advances plateIndex by this plate's result count before the Plate element is
                // closed.
                plateIndex = plateIndex + plateResultCount;
                writer.WriteEndElement();
            }
        }
    }
}
