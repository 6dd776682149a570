using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Reader.ResultDataStructures
{
    /// <summary>
    /// One result of a measurement or calculation: the value for a well (or for a sample when the
    /// calculation works on samples), with where and when it was measured.
    /// </summary>
    public class ResultRow
    {
        public Plate Plate { get; set; }

        /// <summary>
        /// The well of the value; null for a value of a whole sample.
        /// </summary>
        public Well Well { get; set; }

        public Sample Sample { get; set; }

        public List<SampleGroup> SampleGroups { get; set; } = new List<SampleGroup>();

        public int ExcitationWavelength { get; set; }

        public int EmissionWavelength { get; set; }

        /// <summary>
        /// Seconds from the start of the run.
        /// </summary>
        public double MeasurementTime { get; set; }

        /// <summary>
        /// Zero-based reading of a kinetic loop.
        /// </summary>
        public int Iteration { get; set; }

        /// <summary>
        /// Point of a multipoint reading: its offset from the well centre in instrument units.
        /// </summary>
        public int WellPointX { get; set; }

        public int WellPointY { get; set; }

        public bool Saturated { get; set; }

        public bool Disabled { get; set; }

        public double? Value { get; set; }

        /// <summary>
        /// The value of the source row this value was calculated from.
        /// </summary>
        public double ParentValue { get; set; }

        public double? DilutionFactor { get; set; }
    }

    /// <summary>
    /// A value read off a fitted curve: the concentration for a signal, or for standards the
    /// fitted signal and the residual.
    /// </summary>
    public class CurveFitResultRow : ResultRow
    {
        public CurveFitRowType RowType { get; set; }

        public Guid FitGroup { get; set; }

        /// <summary>
        /// The concentration of a standard, or the one read off the curve for an unknown.
        /// </summary>
        public double Concentration { get; set; }

        /// <summary>
        /// The concentration the fitted curve gives for the row's signal.
        /// </summary>
        public double FittedConcentration { get; set; } = double.NaN;

        public double FittedSignal { get; set; } = double.NaN;

        public double? Residual { get; set; }

        public bool IsExtrapolated { get; set; }
    }

    /// <summary>
    /// The dose read off a dose response curve at one ED level.
    /// </summary>
    public class DoseResponseResultRow : CurveFitResultRow
    {
        public double EDLevel { get; set; }

        /// <summary>
        /// The signal of the fitted curve at the ED level.
        /// </summary>
        public double FittedEDSignal { get; set; } = double.NaN;
    }

    /// <summary>
    /// The mean of the replicates of one standard (Replicate names one of them).
    /// </summary>
    public class CurveFitAverageRow : CurveFitResultRow
    {
        public CurveFitAverageRow()
        {
            RowType = CurveFitRowType.Average;
        }

        public Replicate Replicate { get; set; }

        public double AVG { get; set; }

        public double CV { get; set; } = double.NaN;
    }

    /// <summary>
    /// Kinds of curve fit rows. The reports name the replicate and average rows by several names;
    /// each name is the same value.
    /// </summary>
    public enum CurveFitRowType
    {
        Replicate,
        Average,
        Unknown,

        Standard = Replicate,
        Actual = Replicate,
        Mean = Average,
        Normal = Average,
        Valid = Average,
        STD = Average
    }

    /// <summary>
    /// The mean of a sample's replicates with its standard deviation and coefficient of variation.
    /// </summary>
    public class AverageRowSDCVResultRow : ResultRow
    {
        public double? AVG { get; set; }

        public double? SD { get; set; }

        public double? CV { get; set; }
    }

    /// <summary>
    /// A kinetic reduction of a well's readings to one value (or mean, SD and CV).
    /// </summary>
    public class KineticReductionResultRow : AverageRowSDCVResultRow
    {
    }

    /// <summary>
    /// An absorbance corrected to a 1 cm path length.
    /// </summary>
    public class PLCResultRow : ResultRow
    {
        public double? BlankedAbs { get; set; }

        public double? CorrectedAbs { get; set; }

        public double? CalculatedConcentration { get; set; }
    }

    public class PhotometricResultRow : ResultRow
    {
        public double? Transmittance { get; set; }
    }

    /// <summary>
    /// The outcome of one quality control rule for one sample (Tag).
    /// </summary>
    public class QualityControlResultRow : ResultRow
    {
        public string Rule { get; set; }

        public string Tag { get; set; }

        /// <summary>
        /// Position of the rule in the quality control step.
        /// </summary>
        public int RuleIndex { get; set; }

        public bool Passed { get; set; }

        /// <summary>
        /// The colour (ARGB value) that shows the outcome.
        /// </summary>
        public int Color { get; set; }
    }
}
