using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations
{
    public enum GraphCalculationType
    {
        XYData,
        LineGraph,
        BarGraph
    }

    /// <summary>
    /// How the curve of one fit group is drawn.
    /// </summary>
    public class CurveFitGraphSetting
    {
        public SampleGroup SampleGroup { get; set; }

        public string Title { get; set; }

        public ScaleType XScale { get; set; }

        public ScaleType YScale { get; set; }

        public bool ShowReplicates { get; set; }

        public bool ShowUnknowns { get; set; }
    }

    /// <summary>
    /// A point of a graph calculation's series; XValue is a number or a category name.
    /// </summary>
    public interface IGraphChartData
    {
        string SeriesName { get; }

        object XValue { get; }

        double YValue { get; }
    }

    public class GraphChartData : IGraphChartData
    {
        public string SeriesName { get; set; }

        public object XValue { get; set; }

        public double YValue { get; set; }
    }

    public class GraphCalculationData
    {
        public GraphCalculationType GraphType { get; set; }

        public List<IGraphChartData> Data { get; set; } = new List<IGraphChartData>();
    }

    /// <summary>
    /// The series of a graph step.
    /// </summary>
    public class Graph : CalculationBase
    {
        public GraphCalculationData Data { get; set; } = new GraphCalculationData();
    }

    /// <summary>
    /// Counts the values of each category of a classification.
    /// </summary>
    public class Classification : CalculationBase
    {
        /// <summary>
        /// The limit value each category's formula gave, keyed by the step's limits.
        /// </summary>
        public Dictionary<CutoffLimit, double> CutoffLimitValues { get; set; } = new Dictionary<CutoffLimit, double>();
    }

    /// <summary>
    /// Values of the target groups normalised to the reference sample B0.
    /// </summary>
    public class Normalization : CalculationBase
    {
        public Replicate B0 { get; set; }

        public List<SampleGroup> TargetGroups { get; set; } = new List<SampleGroup>();
    }

    public class MultipointReduction : CalculationBase
    {
        public CalculationType CalculationType { get; set; }
    }

    /// <summary>
    /// A spectrum reduced to one value a well, in the range StartWavelength..EndWavelength.
    /// </summary>
    public class SpectralReduction : CalculationBase
    {
        public CalculationType CalculationType { get; set; }

        public WavelengthType WavelengthType { get; set; }

        public int StartWavelength { get; set; }

        public int EndWavelength { get; set; }

        public double Threshold { get; set; }

        /// <summary>
        /// The reference replicate of a ratio between spectra; null when there is none.
        /// </summary>
        public Replicate Reference { get; set; }

        public int Window { get; set; }

        public List<SampleGroup> SampleGroups { get; set; } = new List<SampleGroup>();
    }

    public enum RateUnit
    {
        PerSecond,
        PerMinute,
        PerHour
    }

    public enum KineticChangeType
    {
        Increasing,
        Decreasing
    }

    public enum ReactionType
    {
        Absolute,
        Relative
    }

    /// <summary>
    /// The readings of a kinetic loop reduced to one value a well. Readings are zero-based.
    /// </summary>
    public class KineticReduction : CalculationBase
    {
        public CalculationType CalculationType { get; set; }

        public bool UseZeroBase { get; set; }

        public bool FromBeginning { get; set; }

        public int Reading { get; set; }

        public int ReadingsBegin { get; set; }

        public int ReadingsEnd { get; set; }

        public ReactionType ReactionType { get; set; }

        public RateUnit RateUnit { get; set; }

        public int KineticWindow { get; set; }

        public KineticChangeType KineticChangeType { get; set; }

        public double ChangeValue { get; set; }

        public int NumberOfReadings { get; set; }
    }
}
