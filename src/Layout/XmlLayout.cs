using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using System.Xml;

namespace Brimerel.MIP.Reader.Reporting.Layout
{
    using Session = Brimerel.MIP.Platform.Domain.Session;

    /// <summary>
    /// static helper class to Export Plate Layout to XML
    /// </summary>
    internal static class XmlLayout
    {
        #region constants

        // pre selection of pdf elements, may be variable
        private const int CELLHEIGHT = 3;

        // cuvette height is accumulate by replicates for the table so than max cell height is sufficient
        private const int CUVETTEHEIGHT = 4;

        // maximum number of written cuvettes at single row
        private const int MAXCUVETTESROW = 10;

        #endregion

        #region static methods

        /// <summary>
        /// Create XML Layout Export.
        /// </summary>
        /// <param name="session">type Session to identify plates and wells</param>
        /// <param name="writer">type XMLWriter to create the file</param>
        public static void CreateLayoutExport(Session session, XmlWriter writer)
        {
            // Get plate layout and set XLS settings
            List<Plate> plates = session.PlateLayout.Plates.OrderBy(x => x.PlateNumber).ToList();

            // if there is no plate we do not need to create a XML
            if (plates.Count > 0)
                {
                // Plates with at least 26 rows, one per letter A to Z, are flagged as big plates.
                // This changes how the well header is written.
                bool isBigPlate;

                // initialize plate frame with own settings
                if (plates[0].PlateTemplate.WellCountY < ExportHelper.ALPHABETS.Length)
                {
                    // set orientation to default
                    isBigPlate = false;
                }
                else
                {
                    isBigPlate = true;
                }

                // there should not be empty plates
                // head information we have to add plates to the file
                writer.WriteStartElement("Plates");

                for (int i = 0; i < plates.Count; i++)
                    {
                    // new xml plate
                    writer.WriteStartElement("Plate");
                    writer.WriteAttributeString("name", plates[i].Name);
                    writer.WriteElementString("PlateTemplate", plates[i].PlateTemplate.Name);

                    // The template type comes from the layout's default template, not from each
                    // plate's own template.
                    if (session.PlateLayout.DefaultPlateTemplate.Type == PlateTemplateType.Cuvette)
                        {
                        // special case the wells are organized not in rows for cuvette plates
                        // the information is in the row loop so we do not need to loop again
                        Well w = plates[i].Wells[0];
                        WriteWell(writer, w, w.WellLocationY, plates[i].PlateTemplate.WellCountY, isBigPlate, true);
                        }

                    else
                        {
                        // The second OrderBy replaces the first as the primary key, so wells are
                        // sorted by row and then by column within each row.
                        List<Well> orderedWells = plates[i].Wells.OrderBy(x => x.WellLocationX).OrderBy(x => x.WellLocationY).ToList();

                        // we have to add data to multiple children and have to write
                        // the start here
                        writer.WriteStartElement("Wells");

                        foreach (Well well in orderedWells)
                            {
                            WriteWell(writer, well, well.WellLocationY, plates[i].PlateTemplate.WellCountY, isBigPlate);
                            }

                        // close well element
                        writer.WriteEndElement();
                        }

                    // close Plate element
                    writer.WriteEndElement();
                    }

                // close plate element
                writer.WriteEndElement();
                }
            }

        /// <summary>
        /// Write Well into XML
        /// </summary>
        /// <param name="writer">type XMLWriter</param>
        /// <param name="well">type Well to export</param>
        /// <param name="wellRow">type Row to identivy if new row needs to be shifted down</param>
        /// <param name="rowCount">type int representing max Row count to identify header orientation</param>
        /// <param name="bigPlate">type bool for header orientation if plate is too big</param>
        /// <param name="cuvette">true if cuvette style is included</param>
        private static void WriteWell(XmlWriter writer, Well well, int wellRow, int rowCount, bool bigPlate, bool cuvette = false)
        {
            // Wells without a replicate write nothing at all, not even the well element.
            if (well.Replicate != null)
                {
                if (!cuvette)
                    {
                    // InsertXMLWell opens an element that stays open and is closed at the end of
                    // this method. The two cuvette checks must agree.
                    ExportHelper.InsertXMLWell(writer, well, bigPlate);
                    }

                // insert sample element
                writer.WriteStartElement("Sample");
                writer.WriteAttributeString("name", well.Replicate.Name);
                // All sample data is taken from the well's first sample. Other samples in the same
                // well are not exported.
                writer.WriteElementString("Type", well.GetFirstSample().SampleType.ToString());

                // The Groups element is written only when there is at least one group. Groups are
                // sorted by name so the output order stays stable.
                if (well.GetFirstSample().Groups.Count > 0)
                    {
                    writer.WriteStartElement("Groups");

                    // order the groups
                    foreach (SampleGroup group in well.GetFirstSample().Groups.OrderBy(x => x.Name).ToList())
                        {
                        writer.WriteStartElement("SampleGroup");
                        writer.WriteAttributeString("name", group.Name);
                        writer.WriteEndElement();
                        }
                writer.WriteEndElement();
                    }

                switch (well.GetFirstSample().SampleType)
                    {
                    case SampleType.Unknown:
                    writer.WriteStartElement("Dilution");
                    // The G29 format prints the decimal without trailing zeros, so a dilution of
                    // 10.0 is written as "1:10".
                    writer.WriteElementString("value", string.Format("1:{0}", well.GetFirstSample().Dilution.ToString("G29")));
                    writer.WriteEndElement();
                    break;

                    case SampleType.Control:
                    case SampleType.Standard:

                    // Controls and standards record a concentration, with a unit only when one is
                    // set. Any other sample type, blanks included, writes neither a dilution nor a
                    // concentration.
                    writer.WriteStartElement("Concentration");
                    writer.WriteElementString("value", well.GetFirstSample().Concentration.ToString("G29"));

                    if (!string.IsNullOrEmpty(well.GetFirstSample().Unit))
                        {
                        writer.WriteElementString("unit", well.GetFirstSample().Unit);
                        }

                    writer.WriteEndElement();
                    break;

                    default:
                    break;
                    }

                // close Sample element
                writer.WriteEndElement();

                if (!cuvette)
                    {
                    // close Replicate element
                    writer.WriteEndElement();
                    }
                }
            }

        #endregion
        }
    }
