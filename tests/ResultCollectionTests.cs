/*
 * Builds a three-level result tree over the first plate of a host session (absorbance measurement,
 * then blank subtraction under it, then a standard curve under that) and checks how
 * ResultCollection finds nodes in it and turns one node into report rows. xUnit makes a new
 * instance for each test, so the constructor rebuilds the tree and session every time and no test
 * sees another's changes. The UI data saved first is held in static report settings, so it must be
 * in place before any collection formats a value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    /// The rules by which the result tree is searched and turned into report rows.
    /// </summary>
    public class ResultCollectionTests
    {
        /// <summary>
        /// A fresh session per test instance; plate, steps and samples all come from its layout and
        /// protocol.
        /// </summary>
        private readonly Session session = HostSession.Create();
        private readonly ResultTree tree = new ResultTree();
        private readonly ResultTreeNode measurement;
        private readonly ResultTreeNode blank;
        private readonly ResultTreeNode curve;
        private readonly Plate plate;

        public ResultCollectionTests()
        {
            var ui = HostSession.UiData();
            // The calculation-node test expects calculated values under this setting to show two
            // decimals (0.456789 as 0.46), while measured values keep three.
            ui.CalculatedDataNumberFormatType = "Rounded";
            ExportHelper.SaveUIData(ui, false);
            plate = session.PlateLayout.Plates[0];

            // Single throws unless the protocol holds exactly one photometric filter measurement
            // step.
            var absorbance = session.Protocol.Steps.OfType<PhotometricFilterMeasurementStep>().Single();
            // Two values, so wells 0 and 1 each get one measured row.
            measurement = new ResultTreeNode { Step = absorbance, Calculation = Rows(absorbance, 0.123456, 1.5) };
            // The measurement-row test expects the data label "abs" for this technology type.
            measurement.Calculation.Item.TechnologyType = MeasurementSuperTechnologyType.Absorbance;
            tree.Children.Add(measurement);

            var blankStep = new CalculationStep(StepType.BlankSubtraction) { Name = "Blanked" };
            // One value, so only well 0 gets a blanked row.
            blank = measurement.AddChild(new ResultTreeNode { Step = blankStep, Calculation = Rows(blankStep, 0.456789) });

            var curveStep = new StandardCurveStep { Name = "Std curve", FitType = CurveFitTypes.Linear, XAxisTransformation = ScaleType.Logarithmic };
            var group = new SampleGroup { Name = "Curve" };
            var fit = new StandardCurve { Step = curveStep, PlateLayout = session.PlateLayout, FitGroups = { group } };
            // The same sample of well 1 serves as both standard and target under the one fit
            // group's Id; only the target row carries a plate.
            var standard = plate.Wells[1].GetFirstSample();
            fit.StandardRows[group.Id] = new List<CurveFitResultRow> { new CurveFitResultRow { Sample = standard, Value = 0.8 } };
            fit.TargetRows[group.Id] = new List<CurveFitResultRow> { new CurveFitResultRow { Sample = standard, Plate = plate, Value = 2.25 } };
            // The curve sits two levels below the tree's top children (measurement, then blank),
            // so any lookup for it has to descend through nested children.
            curve = blank.AddChild(new ResultTreeNode { Step = curveStep, Calculation = fit });
        }

        /// <summary>
        /// Puts value i on well i of the first plate, with that well's first sample; for example
        /// (0.123456, 1.5) fills wells 0 and 1. The plate must have at least as many wells as
        /// values.
        /// </summary>
        private CalculationBase Rows(Step step, params double[] values)
        {
            var calculation = new CalculationBase { Step = step, PlateLayout = session.PlateLayout };
            for (int i = 0; i < values.Length; i++)
            {
                Well well = plate.Wells[i];
                calculation.Item.ResultData.Add(new ResultRow { Plate = plate, Well = well, Sample = well.GetFirstSample(), Value = values[i] });
            }

            return calculation;
        }

        [Fact]
        public void NodesAreFoundByGuidAndByNameThroughNestedChildren()
        {
            var collection = new ResultCollection(false);

            Assert.Same(curve, collection.GetResultNode(curve.Step.Id, tree.Children));
            Assert.Same(blank, collection.GetResultNode("Blanked", tree.Children));
            // An unknown Guid is expected to give back a node whose Step is null, not a null node.
            Assert.Null(collection.GetResultNode(Guid.NewGuid(), tree.Children).Step);
            // Name lookup is case-sensitive: "blanked" does not find "Blanked".
            Assert.Null(collection.GetResultNode("blanked", tree.Children).Step);
        }

        [Fact]
        public void MeasurementNodeGivesOneFormattedRowAWell()
        {
            var collection = new ResultCollection(false);
            collection.InitializeCollections(measurement);

            // One row for each of the two wells that hold a value.
            Assert.Equal(2, collection.ResultsList.Count);
            var first = collection.ResultsList[0];
            Assert.False(first.Calculation);
            Assert.Null(first.MeasurementStep);
            Assert.Same(plate.Wells[0], first.Well);
            Assert.Equal("abs", first.Data.Single().Item1);
            // 0.123456 is expected as 0.123 with three decimals in the current culture.
            Assert.Equal(0.123.ToString("F3"), first.Data.Single().Item2);
        }

        [Fact]
        public void CalculationNodeFindsItsMeasurementAndUsesTheCalculatedFormat()
        {
            var collection = new ResultCollection(false);
            collection.InitializeCollections(blank);

            var row = collection.ResultsList.Single();
            // The blank row's MeasurementStep is the step of its parent measurement node.
            Assert.True(row.Calculation);
            Assert.Same(measurement.Step, row.MeasurementStep);
            Assert.Equal("blankSubstracted", row.Data.Single().Item1);
            Assert.Equal(0.46.ToString("F2"), row.Data.Single().Item2);
        }

        [Fact]
        public void StandardCurveNodeStartsWithItsSettingsThenAddsTheTargetRows()
        {
            var collection = new ResultCollection(false);
            collection.InitializeCollections(curve);

            Assert.Equal(2, collection.ResultsList.Count);
            var settings = collection.ResultsList[0].CustomCalculationData.ToDictionary(x => x.Item1, x => x.Item2);
            Assert.Equal(CurveFitTypes.Linear, settings["FitType"]);
            // The step sets no concentration transformation, and the settings row is expected to
            // report Linear.
            Assert.Equal(ScaleType.Linear, settings["ConcentrationTransformation"]);
            // The unit entry is a Guid/name pair; only the name is checked.
            Assert.Equal("mg/l", ((Tuple<Guid, string>)settings["unit"]).Item2);
            Assert.Same(measurement.Step, collection.ResultsList[0].MeasurementStep);
            // The settings row comes first, so the target row for well 1 is second.
            Assert.Same(plate.Wells[1], collection.ResultsList[1].Well);
        }

        [Fact]
        public void StandardCurveNodeBuiltTwiceGivesTheSameRowsAndKeepsItsData()
        {
            // The first collection is thrown away. If building rows wrote into the curve's own
            // ResultData, this second build would see extra rows and the count and emptiness
            // checks would fail.
            new ResultCollection(false).InitializeCollections(curve);
            var collection = new ResultCollection(false);
            collection.InitializeCollections(curve);

            Assert.Equal(2, collection.ResultsList.Count);
            Assert.Empty(curve.Calculation.Item.ResultData);
        }
    }
}
