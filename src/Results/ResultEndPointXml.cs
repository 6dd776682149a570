/*
 * Writes endpoint measurement results, such as absorbance or intensity values, to XML as Plate,
 * Wells, Coordinate, Sample and Result elements. ExtractEndPointData sorts the results so that
 * each plate's entries sit in one contiguous run, in well order and then wavelength order. It also
 * takes the earliest measurement time as the time baseline and hands everything to CreateList.
 * CreateList works out how many consecutive results belong to one well and walks each plate's run
 * in steps of that size. The plateIndex offset, passed by ref, carries the start of the next
 * plate's run from one plate to the next.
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
    /// This class is responsible to create XML result for Endpoint Experiments, like Absorbance and Intesnity.
    /// </summary>
    internal static class ResultEndPointXml
    {
        /// <summary>
        /// Entry point for one result node; when measurementResults is empty, nothing at all is
        /// written to the writer.
        /// </summary>
        public static void ExtractEndPointData(Session session, XmlWriter writer, ResultTreeNode resultNode, List<Results> measurementResults)
        {
            int plateIndex = 0;
            int measurementCountPerWell;

            int wellCountY = 0;
            List<Results> wellsTotal;
            List<Plate> plates;

            if (measurementResults.Count > 0)
            {
                // Counts how many results share the first result's Well, so with two wavelengths
                // per well this gives 2.
                measurementCountPerWell = measurementResults.Where(x => x.Well == measurementResults.First().Well).Count();

                // A null plate sorts as number 0, which lets plate-less results still produce a
                // single Plate element.
                plates = measurementResults.Select(x => x.Plate).Distinct().OrderBy(x => x != null ? x.PlateNumber : 0).ToList();

                // Chained OrderBy calls are stable, so the last key becomes the primary sort and
                // earlier keys break ties, giving excitation first, then emission.
                wellsTotal = measurementResults.OrderBy(x => x.EmissionWavelength).OrderBy(x => x.ExcitationWavelength).ToList();

                if (measurementResults.First().Plate != null)
                {
                    // Stays 0 when results have no plate; it is only used to build row names.
                    wellCountY = measurementResults.First().Plate.PlateTemplate.WellCountY;
                
                    // Key priority in the sort below is plate number, then row Y, then column X,
                    // then excitation, then emission. A sample without a well uses its top-left
                    // well's location, and a result without a sample sorts at 0.
                    Plate tempPlate;

                    //results per Sample top left Corner and plate sorted by ex/em
                    wellsTotal = measurementResults.OrderBy(x => x.EmissionWavelength).OrderBy(x => x.ExcitationWavelength).OrderBy(x=> x.Sample != null ? x.Well != null ? x.Well.WellLocationX : x.Sample.GetTopLeftWell(resultNode.Calculation.PlateLayout, out tempPlate).WellLocationX : 0).OrderBy(x=> x.Sample != null ? x.Well != null ? x.Well.WellLocationY : x.Sample.GetTopLeftWell(resultNode.Calculation.PlateLayout, out tempPlate).WellLocationY : 0).OrderBy(x => x.Plate.PlateNumber).ToList();
                }

                // Earliest measurement time, subtracted later so that written times start at zero.
                double timeSubstraction = measurementResults.OrderBy(x => x.MeasurementTime).First().MeasurementTime;

                CreateList(session, writer, ref plateIndex, measurementCountPerWell, wellCountY, wellsTotal, plates, resultNode.Calculation.Item.WavelengthInfo, measurementResults, timeSubstraction);
            }
        }

        /// <summary>
        /// Writes into XML.
        /// </summary>
        /// <param name="writer">The document where to add the XML nodes.</param>
        /// <param name="plateIndex">The index of the current plate. </param>
        /// <param name="wellsTotal">The wells to take the results out.</param>
        /// <param name="plates">The total amount of plates.</param>
        private static void CreateList(Session session, XmlWriter writer,
            ref int plateIndex, int measurementCountPerWell, int wellCountY,
            List<Results> wellsTotal, List<Plate> plates, WavelengthInfo wavelengthInfo,
            List<Results> measurementResults, double timeSubstraction)
        {
            List<int> wavelengths = new List<int>();
            List<WavelengthPair> wavelengthPairs = new List<WavelengthPair>();

            // The stride: how many consecutive entries in wellsTotal belong to one well, one per
            // wavelength or wavelength pair.
            int measurementCountPerCalculation = 1;

            bool isCalculation = measurementResults.First().Calculation;

            if (isCalculation)
            {
                ResultsCommon.WavelengthsFromCalculation(wellsTotal, ref wavelengths, ref wavelengthPairs, ref measurementCountPerCalculation);
            }
            else if (measurementResults.First().EmissionWavelength == 0 && measurementResults.First().ExcitationWavelength == 0)
            {
                measurementCountPerCalculation = 1;
            }
            else if (wavelengthInfo.Wavelengths != null)
            {
                wavelengths = wavelengthInfo.Wavelengths;
                // Sort works in place, so the list held by wavelengthInfo is reordered as well.
                wavelengths.Sort();
                measurementCountPerCalculation = wavelengths.Count;
            }
            else if (wavelengthInfo.WavelengthPairs != null && wavelengthInfo.WavelengthPairs.Count > 0)
            {
                wavelengthPairs = wavelengthInfo.WavelengthPairs.OrderBy(x => x.Ex).ToList();
                measurementCountPerCalculation = wavelengthPairs.Count;
            }

            // A blank step always writes each result as its own well entry.
            if (wellsTotal.First().StepType == StepType.Blank)
                measurementCountPerCalculation = 1;

            for (int i = 0; i < plates.Count; i++)
            {
                Plate plate = plates[i];

                int wellCount;

                if (plate != null)
                {
                    // Counts this plate's results, which the sort made contiguous in wellsTotal.
                    wellCount = wellsTotal.Where(x => x.Plate.Id == plates[i].Id).Count();
                }
                else
                {
                    wellCount = wellsTotal.Count;
                }

                writer.WriteStartElement("Plate");
                if (plate != null)
                {
                    writer.WriteAttributeString("name", plate.Name);
                }
                writer.WriteStartElement("Wells");

                // For example, 96 results on a plate with stride 2 give k = 0, 2, …, 94, so 48
                // wells are written with two Result elements each.
                for (int k = 0; k < wellCount; k += measurementCountPerCalculation)
                {
                    // Converts the plate-local index into a position in wellsTotal by adding the
                    // offset of all earlier plates.
                    int actualWell = k + plateIndex;

                    string rowName = string.Empty;

                    Results well = new Results();

                    // When the index runs past the end, nothing is written for this step.
                    if (wellsTotal.Count > actualWell)
                    {
                        well = wellsTotal[actualWell];
                    }

                    if (wellsTotal.Count > actualWell)
                    {
                        if (well.Well != null)
                        {

                            int row = well.Well.WellLocationY;

                            rowName = ResultsCommon.GetWellNameChars(wellCountY, row);

                            // Opened only when the result has a well; it is closed after the
                            // Result elements, so they nest inside it. Results without a well are
                            // written directly under Wells.
                            writer.WriteStartElement("Coordinate");
                            // Column is written 1-based, while the row is converted to letters
                            // from the zero-based Y.
                            writer.WriteAttributeString("column", (well.Well.WellLocationX + 1).ToString());
                            writer.WriteAttributeString("row", rowName);

                            int xCoord = well.Well.WellLocationX;
                            int yCoord = well.Well.WellLocationY;

                            // Single throws unless exactly one well on the plate matches the
                            // coordinates.
                            Well currentWell = plate.Wells.Single(x => x.WellLocationX == xCoord && x.WellLocationY == yCoord);

                            if (currentWell.Replicate != null)
                            {
                                if (currentWell.Replicate.Sample != null)
                                {
                                    writer.WriteStartElement("Sample");
                                    writer.WriteAttributeString("name", currentWell.Replicate.Name);
                                    writer.WriteStartElement("Groups");

                                    // Group names are sorted, so groups are written in
                                    // alphabetical order.
                                    foreach (SampleGroup group in currentWell.GetFirstSample().Groups.OrderBy(x => x.Name).ToList())
                                    {
                                        writer.WriteStartElement("SampleGroup");
                                        writer.WriteAttributeString("name", group.Name);
                                        writer.WriteEndElement();
                                    }
                                    writer.WriteEndElement();
                                    writer.WriteEndElement();
                                }
                            }
                        }


                        for (int j = 0; j < measurementCountPerCalculation; j++)
                        {
                            if (wellsTotal.Count > actualWell + j)
                            {
                                writer.WriteStartElement("Result");
                                // Booleans are lowercased to "true" or "false".
                                writer.WriteAttributeString("saturated", wellsTotal[actualWell + j].Saturated.ToString().ToLower());
                                writer.WriteAttributeString("disabled", wellsTotal[actualWell + j].Disabled.ToString().ToLower());

                                if (well.StepType != StepType.MeasureAllWells)
                                {
                                    // Written relative to the earliest measurement time;
                                    // MeasureAllWells steps write no time.
                                    writer.WriteAttributeString("time", ResultFormatter.FormatTime(wellsTotal[actualWell + j].MeasurementTime - timeSubstraction));
                                }

                                if (!isCalculation)
                                {
                                    // The first Data tuple is written as "value". Any further
                                    // tuples become attributes named by their own labels, with the
                                    // tuple count taken from the first result.
                                    writer.WriteAttributeString("value", wellsTotal[actualWell + j].Data.First().Item2.ToString());
                                    if (wellsTotal.First().Data.Count > 1)
                                    {
                                        for (int k1 = 1; k1 < wellsTotal.First().Data.Count; k1++)
                                        {
                                            writer.WriteAttributeString(wellsTotal[actualWell + j].Data[k1].Item1, wellsTotal[actualWell + j].Data[k1].Item2.ToString());
                                        }
                                    }
                                }
                                else
                                {
                                    foreach (Tuple<string, object> tuple in wellsTotal[actualWell + j].Data)
                                    {
                                        // For a "category" entry, the color name from GetBackColor
                                        // is written instead of the stored value.
                                        if (tuple.Item1.CompareTo("category") == 0)
                                        {
                                            string colorname = string.Empty;

                                            ResultsCommon.GetBackColor(wellsTotal[actualWell + j], out colorname);

                                            writer.WriteAttributeString(tuple.Item1, colorname);
                                        }
                                        else
                                        {
                                            // Wavelength entries are skipped because wavelength_ex
                                            // and wavelength_em are written below. Spaces become
                                            // underscores because XML attribute names cannot
                                            // contain spaces.
                                            if (tuple.Item1.CompareTo("Wavelength") != 0)
                                                writer.WriteAttributeString(tuple.Item1.Replace(" ", "_"), tuple.Item2.ToString());
                                        }
                                    }
                                }

                                writer.WriteAttributeString("wavelength_ex", wellsTotal[actualWell + j].ExcitationWavelength.ToString());
                                writer.WriteAttributeString("wavelength_em", wellsTotal[actualWell + j].EmissionWavelength.ToString());
                                writer.WriteEndElement();
                            }
                        }

                        if (well.Well != null)
                        {
                            writer.WriteEndElement();
                        }
                    }
                }
                // Moves the offset past this plate's run so the next plate starts at its first
                // result.
                plateIndex += wellCount;

                // Closes Wells; the next line closes Plate.
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }
    }
}
