/*
 * Builds result nodes by hand, turns them into report rows with ResultCollection the way the
 * results export does, and runs one XML writer inside the Report element that Render.Xml provides.
 * Each expected value is read back from the rows' own formatted data rather than fixed strings, so
 * the tests follow the current number format. Kinetic, multipoint and spectral writers are
 * covered: per-well iteration order, closing of Plate and Wavelength elements, pairs that share an
 * excitation wavelength, and spectral grids with a shifted start, gaps or a single wavelength.
 * Spectral tests add a scan step to the session's protocol and hang the reduction node under a
 * node for that scan, mirroring the protocol tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Calculations;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.Reporting;
using Brimerel.MIP.Reader.Reporting.Results;
using Brimerel.MIP.Reader.ResultDataStructures;
using Example;
using Xunit;

namespace ReportingTests
{
    /// <summary>
    /// The XML result writers, given the report rows that ResultCollection makes of a result node,
    /// as the results export hands them on.
    /// </summary>
    public class ResultXmlTests
    {
        /// <summary>
        /// New per test instance, so protocol steps added by the spectral tests do not carry over.
        /// </summary>
        private readonly Session session = HostSession.Create();
        private readonly Plate plate;
        private readonly Step absorbance;

        public ResultXmlTests()
        {
            // Saved before any rows are formatted, since the report settings are static.
            ExportHelper.SaveUIData(HostSession.UiData(), false);
            plate = session.PlateLayout.Plates[0];
            absorbance = session.Protocol.Steps.OfType<PhotometricFilterMeasurementStep>().Single();
        }

        /// <summary>
        /// A new collection per call, so rows of different nodes never mix in one list.
        /// </summary>
        private static List<Results> Rows(ResultTreeNode node)
        {
            var collection = new ResultCollection(false);
            collection.InitializeCollections(node);
            return collection.ResultsList;
        }

        /// <summary>
        /// Mutates the given calculation (step, layout, appended rows) and returns a node not yet
        /// attached to any parent; callers use AddChild when the tree position matters.
        /// </summary>
        private ResultTreeNode Node(Step step, CalculationBase calculation, params ResultRow[] rows)
        {
            calculation.Step = step;
            calculation.PlateLayout = session.PlateLayout;
            calculation.Item.ResultData.AddRange(rows);
            return new ResultTreeNode { Step = step, Calculation = calculation };
        }

        [Fact]
        public void KineticXmlGivesEachWellItsOwnReadingsInIterationOrder()
        {
            var calculation = new CalculationBase();
            calculation.Item.IsKinetic = true;
            calculation.Item.WavelengthInfo.Wavelengths = new List<int> { 450 };
            // i % 2 alternates wells 0 and 1, and i / 2 gives iterations 0,0,1,1,2,2, so each well
            // gets three iterations; for example well 0 gets values 0, 2, 4.
            var node = Node(absorbance, calculation, Enumerable.Range(0, 6).Select(i => new ResultRow
            {
                Plate = plate, Well = plate.Wells[i % 2], ExcitationWavelength = 450, Iteration = i / 2, MeasurementTime = i, Value = i
            }).ToArray());
            var rows = Rows(node);

            var xml = Render.Xml(writer => ResultKineticEndPointXml.ExtractKineticEndPointData(session, writer, node, rows, false));

            var coordinates = xml.SelectNodes("/Report/Plate/Wavelength/Wells/Coordinate").Cast<XmlElement>().ToList();
            Assert.Equal(2, coordinates.Count);
            foreach (var coordinate in coordinates)
            {
                // The column attribute is one-based while WellLocationX is zero-based, which is
                // how each Coordinate is matched to its well.
                var well = rows.First(x => (x.Well.WellLocationX + 1).ToString() == coordinate.GetAttribute("column")).Well;
                // Result values in document order must equal that well's formatted data sorted by
                // Iteration.
                Assert.Equal(rows.Where(x => x.Well == well).OrderBy(x => x.Iteration).Select(x => x.Data.Single().Item2.ToString()),
                    coordinate.SelectNodes("Iteration/Result/@value").Cast<XmlAttribute>().Select(x => x.Value));
            }
        }

        [Fact]
        public void MultipointXmlClosesEachWavelengthPairAndPlate()
        {
            var calculation = new CalculationBase();
            calculation.Item.IsMultipoint = true;
            calculation.Item.WavelengthInfo.WavelengthPairs = new List<WavelengthPair> { new WavelengthPair(485, 520), new WavelengthPair(530, 590) };
            // Two pairs times two points gives four rows on well 1, valued Ex + point: 485, 486,
            // 530, 531.
            var node = Node(absorbance, calculation, calculation.Item.WavelengthInfo.WavelengthPairs.SelectMany(pair => new[] { 0, 1 }.Select(point => new ResultRow
            {
                Plate = plate, Well = plate.Wells[1], ExcitationWavelength = pair.Ex, EmissionWavelength = pair.Em, WellPointX = point, Value = pair.Ex + point
            })).ToArray());
            var rows = Rows(node);

            var xml = Render.Xml(writer =>
            {
                ResultMultiPointXml.ExtractMultiPointData(session, writer, node, rows);
                // Written after the writer returns; if a Plate or Wavelength element were left
                // open, Next would nest inside it and /Report/Next would not be found.
                writer.WriteElementString("Next", string.Empty);
            });

            // One Wavelength element per pair, in pair order.
            Assert.Equal(new[] { "485", "530" }, xml.SelectNodes("/Report/Plate/Wavelength/@ex").Cast<XmlAttribute>().Select(x => x.Value));
            Assert.Equal(4, xml.SelectNodes("/Report/Plate/Wavelength/Wells/Coordinate/MultiPoint").Count);
            Assert.NotNull(xml.SelectSingleNode("/Report/Next"));
        }

        [Fact]
        public void KineticAndMultipointXmlLabelPairsSharingAnExcitationByTheirOwnEmission()
        {
            // Both pairs share excitation 485 and differ only in emission; 590 is listed before
            // 520.
            var pairs = new List<WavelengthPair> { new WavelengthPair(485, 590), new WavelengthPair(485, 520) };
            var kinetic = new CalculationBase();
            kinetic.Item.IsKinetic = true;
            kinetic.Item.WavelengthInfo.WavelengthPairs = pairs;
            // Values are Em + iteration: 590, 591, 520, 521.
            var kineticNode = Node(absorbance, kinetic, pairs.SelectMany(pair => new[] { 0, 1 }.Select(i => new ResultRow
            {
                Plate = plate, Well = plate.Wells[1], ExcitationWavelength = pair.Ex, EmissionWavelength = pair.Em, Iteration = i, MeasurementTime = i, Value = pair.Em + i
            })).ToArray());
            var multipoint = new CalculationBase();
            multipoint.Item.IsMultipoint = true;
            multipoint.Item.WavelengthInfo.WavelengthPairs = pairs;
            // Same pairs as points 0 and 1, so both writers see identical wavelength data.
            var multipointNode = Node(absorbance, multipoint, pairs.SelectMany(pair => new[] { 0, 1 }.Select(point => new ResultRow
            {
                Plate = plate, Well = plate.Wells[1], ExcitationWavelength = pair.Ex, EmissionWavelength = pair.Em, WellPointX = point, Value = pair.Em + point
            })).ToArray());
            var kineticRows = Rows(kineticNode);
            var multipointRows = Rows(multipointNode);

            var xml = Render.Xml(writer =>
            {
                // The kinetic writer runs first, so the test takes the first two Wavelength
                // elements as kinetic and the next two as multipoint.
                ResultKineticEndPointXml.ExtractKineticEndPointData(session, writer, kineticNode, kineticRows, false);
                ResultMultiPointXml.ExtractMultiPointData(session, writer, multipointNode, multipointRows);
            });

            var wavelengths = xml.SelectNodes("/Report/Plate/Wavelength").Cast<XmlElement>().ToList();
            // Two Wavelength elements from each writer, one per pair.
            Assert.Equal(4, wavelengths.Count);
            foreach (var wavelength in wavelengths)
            {
                var rows = wavelengths.IndexOf(wavelength) < 2 ? kineticRows : multipointRows;
                // Matched by the em attribute: with only the shared excitation to go on, the 590
                // and 520 values could not be told apart.
                Assert.Equal(rows.Where(x => x.EmissionWavelength.ToString() == wavelength.GetAttribute("em")).Select(x => x.Data.Single().Item2.ToString()),
                    wavelength.SelectNodes(".//Result/@value").Cast<XmlAttribute>().Select(x => x.Value));
            }
        }

        [Fact]
        public void SpectralXmlStartsTheGridOfABeadReductionAtTheMeasuredStart()
        {
            // The scan measures 405, 415, 425, 435, 445. A grid started at the reduction's 410
            // would give 410, 420, 430; the expected 415 and 425 lie on the scan's own grid, which
            // is what the test name requires.
            var scan = session.Protocol.AddChild(new PhotometricSpectrumMeasurementStep { Name = "Spectrum", StartWavelength = 405, EndWavelength = 445, StepSize = 10 });
            var reductionStep = scan.AddChild(new SpectralReductionStep { Name = "Reduced", CalculationType = CalculationType.IntermediateResultsBead });
            // A node with no rows, used only as the parent, so the reduction node sits under its
            // scan as reductionStep does in the protocol.
            var scanNode = Node(scan, new CalculationBase());
            var reduction = new SpectralReduction { CalculationType = CalculationType.IntermediateResultsBead, StartWavelength = 410, EndWavelength = 430 };
            reduction.Item.WavelengthInfo.WavelengthFormat = WavelengthFormat.SingleEmissionAndExcitationWavelength;
            var node = scanNode.AddChild(Node(reductionStep, reduction,
                new ResultRow { Plate = plate, Well = plate.Wells[1], ExcitationWavelength = 415, Value = 0.4 },
                new ResultRow { Plate = plate, Well = plate.Wells[1], ExcitationWavelength = 425, Value = 0.5 }));
            var rows = Rows(node);

            var xml = Render.Xml(writer => ResultSpectralXml.ExtractSpectrumData(session, writer, node, rows, false));

            Assert.Equal(new[] { "415", "425" }, xml.SelectNodes("/Report/Plate/Wells/Coordinate/Result/@wavelength_ex").Cast<XmlAttribute>().Select(x => x.Value));
        }

        [Fact]
        public void SpectralXmlWritesEachIterationOnlyTheWavelengthsItMeasured()
        {
            // The scan's grid is 410, 420, 430.
            var scan = session.Protocol.AddChild(new PhotometricSpectrumMeasurementStep { Name = "Spectrum", StartWavelength = 410, EndWavelength = 430, StepSize = 10 });
            var calculation = new CalculationBase();
            calculation.Item.WavelengthInfo.ExcitationSpectrum = new SpectrumInfo { StartWavelength = 410, EndWavelength = 430, StepSize = 10 };
            // Iteration 0 holds only 410 and 430; iteration 1 holds all three, so 420 is missing
            // from the first iteration.
            var node = Node(scan, calculation, new[] { 410, 430, 410, 420, 430 }.Select((wavelength, i) => new ResultRow
            {
                Plate = plate, Well = plate.Wells[1], ExcitationWavelength = wavelength, Iteration = i < 2 ? 0 : 1, MeasurementTime = i, Value = i
            }).ToArray());
            var rows = Rows(node);

            var xml = Render.Xml(writer => ResultSpectralXml.ExtractSpectrumData(session, writer, node, rows, false));

            // Five results with no filler for 420 in iteration 0, each iteration keeping the
            // wavelengths it actually measured.
            Assert.Equal(new[] { "410", "430", "410", "420", "430" }, xml.SelectNodes("/Report/Plate/Iteration/Wells/Coordinate/Result").Cast<XmlElement>().Select(x => x.GetAttribute("wavelength_ex")));
        }

        [Fact]
        public void SpectralXmlWritesAFluorescenceRatioOfOneWavelengthWithoutAStepSize()
        {
            // Start equals end, so the spectrum has a single wavelength.
            var scan = session.Protocol.AddChild(new PhotometricSpectrumMeasurementStep { Name = "Spectrum", StartWavelength = 480, EndWavelength = 480, StepSize = 10 });
            var reductionStep = scan.AddChild(new SpectralReductionStep { Name = "Ratios", CalculationType = CalculationType.MultipleFluorescenceRatios });
            var scanNode = Node(scan, new CalculationBase());
            var reduction = new SpectralReduction { CalculationType = CalculationType.MultipleFluorescenceRatios, StartWavelength = 480, EndWavelength = 480 };
            // A default SpectrumInfo, so the reduction's spectrum carries no step size.
            reduction.Item.WavelengthInfo.ExcitationSpectrum = new SpectrumInfo();
            var node = scanNode.AddChild(Node(reductionStep, reduction, new ResultRow { Plate = plate, Well = plate.Wells[1], ExcitationWavelength = 480, Value = 1.5 }));
            var rows = Rows(node);

            var xml = Render.Xml(writer => ResultSpectralXml.ExtractSpectrumData(session, writer, node, rows, false));

            // Exactly one result at 480 is expected.
            Assert.Equal(new[] { "480" }, xml.SelectNodes("/Report/Plate/Wells/Coordinate/Result/@wavelength_ex").Cast<XmlAttribute>().Select(x => x.Value));
        }
    }
}
