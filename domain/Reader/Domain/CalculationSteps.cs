using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Calculations;

namespace Brimerel.MIP.Reader.Domain
{
    /// <summary>
    /// Scale of a curve axis, and the transformation of curve fit data. The curve settings name
    /// the logarithmic scale by two more names; each is the same value.
    /// </summary>
    public enum ScaleType
    {
        Linear,
        Logarithmic,
        Reciprocal,

        LN = Logarithmic,
        Log = Logarithmic
    }

    /// <summary>
    /// What a calculation step computes from its source values.
    /// </summary>
    public enum CalculationType
    {
        None,
        Calculation,
        Signal,
        Title,
        Average,
        Avg,
        Median,
        StdDev,
        StandardDeviation,
        Max,
        FirstMax,
        MaxMinDiff,
        Slope,
        SlopeIntercept,
        FlatSlope,
        CalculatedTime,
        CustomKineticWindow,
        Threshold,
        VisualThreshold,
        Fluctuation,
        Ratio,
        Division,
        Multiplication,
        Substraction,
        LinearCombination,
        PercentageToControl,
        FindWavelength,
        ValueAtWavelength,
        SumSpectrum,
        SubtractionSpectrum,
        GainCalculation,
        IntermediateResultsBead,
        IntermediateResultsBeadRatio,
        MultipleFluorescenceRatios,
        Iudr,
        k1,
        k1Plus2,
        k1Minus2
    }

    /// <summary>
    /// A calculation made on the results of its parent step. Calculation kinds without settings of
    /// their own use this class with their step type.
    /// </summary>
    public class CalculationStep : Step
    {
        private readonly StepType type;

        public CalculationStep(StepType type)
        {
            this.type = type;
        }

        public override StepType Type => type;

        public override bool CanHaveResults()
        {
            return true;
        }
    }

    /// <summary>
    /// Reduces several values of a well (readings, points or wavelengths) to one.
    /// </summary>
    public class ReductionStep : CalculationStep
    {
        public ReductionStep()
            : this(StepType.Reduction)
        {
        }

        protected ReductionStep(StepType type)
            : base(type)
        {
        }

        public CalculationType CalculationType { get; set; }
    }

    /// <summary>
    /// Reduces a spectrum, optionally to the range StartWavelength..EndWavelength.
    /// </summary>
    public class SpectralReductionStep : ReductionStep
    {
        public SpectralReductionStep()
            : base(StepType.SpectralReduction)
        {
        }

        public int? StartWavelength { get; set; }

        public int? EndWavelength { get; set; }
    }

    /// <summary>
    /// Combines data source A with data source B (or with Factor) by CalculationType.
    /// </summary>
    public class BasicCalculationStep : CalculationStep
    {
        public BasicCalculationStep()
            : base(StepType.BasicCalculation)
        {
        }

        public CalculationType CalculationType { get; set; }

        public Step DataSourceA { get; set; }

        public Step DataSourceB { get; set; }

        public int ExcitationWavelengthA { get; set; }

        public int EmissionWavelengthA { get; set; }

        public int ExcitationWavelengthB { get; set; }

        public int EmissionWavelengthB { get; set; }

        public double Factor { get; set; }
    }

    /// <summary>
    /// Settings shared by the curve fit steps.
    /// </summary>
    public abstract class CurveFitStep : CalculationStep
    {
        protected CurveFitStep(StepType type)
            : base(type)
        {
        }

        public CurveFitTypes FitType { get; set; }

        public ScaleType XAxisTransformation { get; set; }

        public ScaleType YAxisTransformation { get; set; }

        public List<CurveFitGraphSetting> GraphSettings { get; set; } = new List<CurveFitGraphSetting>();
    }

    public class StandardCurveStep : CurveFitStep
    {
        public StandardCurveStep()
            : base(StepType.StandardCurve)
        {
        }

        public bool Extrapolate { get; set; }

        public bool ForceThroughOrigin { get; set; }

        public bool HasFixedUpperLimit { get; set; }

        public bool IsFixedUpperLimitAuto { get; set; }

        public double? FixedUpperLimitValue { get; set; }

        public bool HasFixedLowerLimit { get; set; }

        public bool IsFixedLowerLimitAuto { get; set; }

        public double? FixedLowerLimitValue { get; set; }
    }

    public class DoseResponseStep : CurveFitStep
    {
        public DoseResponseStep()
            : base(StepType.DoseCurve)
        {
        }
    }

    /// <summary>
    /// Draws the results of its source as a graph.
    /// </summary>
    public class GraphStep : CalculationStep
    {
        public GraphStep()
            : base(StepType.Graph)
        {
        }

        public string GraphTitle { get; set; }

        public string XTitle { get; set; }

        public string YTitle { get; set; }

        public int? ExcitationWavelength { get; set; }

        public int? EmissionWavelength { get; set; }
    }

    /// <summary>
    /// Corrects absorbance to a 1 cm path length, optionally calculating concentrations with
    /// FormulaFactor (or the default formula) in Unit.
    /// </summary>
    public class PathlengthCorrectionStep : CalculationStep
    {
        public PathlengthCorrectionStep()
            : base(StepType.PathlengthCorrection)
        {
        }

        public double? KFactor { get; set; }

        /// <summary>
        /// Path length in centimetres; null when it is measured.
        /// </summary>
        public double? PathLength { get; set; }

        public bool CalculateConcentrations { get; set; }

        public bool UseDefaultFormula { get; set; }

        public double FormulaFactor { get; set; }

        public string Unit { get; set; }

        /// <summary>
        /// True when child calculations use the corrected absorbance, false for the concentration.
        /// </summary>
        public bool UseAbsInSubCalculations { get; set; }
    }

    /// <summary>
    /// Normalises values to reference groups, as a ratio or as inhibition.
    /// </summary>
    public class NormalizationStep : CalculationStep
    {
        public NormalizationStep()
            : base(StepType.Normalization)
        {
        }

        public bool IsRatio { get; set; }
    }

    /// <summary>
    /// A category limit of a classification: values meeting Formula get CategoryName and Color
    /// (an ARGB value); limits are tried in OrderNum order.
    /// </summary>
    public class CutoffLimit
    {
        public int OrderNum { get; set; }

        public string CategoryName { get; set; }

        public int Color { get; set; }

        public string Formula { get; set; }
    }

    public class ClassificationStep : CalculationStep
    {
        public ClassificationStep()
            : base(StepType.SumClassification)
        {
        }

        public List<CutoffLimit> CutOffLimits { get; set; } = new List<CutoffLimit>();

        public List<SampleGroup> SampleGroups { get; set; } = new List<SampleGroup>();
    }

    /// <summary>
    /// A variable of a custom formula: the values of DataSourceStep at a wavelength, for all
    /// samples, one sample's average or one replicate.
    /// </summary>
    public class FormulaVariable
    {
        public string Name { get; set; }

        public Step DataSourceStep { get; set; }

        public int ExcitationWavelength { get; set; }

        public int EmissionWavelength { get; set; }

        public Sample Sample { get; set; }

        public Replicate Replicate { get; set; }
    }

    public class CustomFormulaStep : CalculationStep
    {
        public CustomFormulaStep()
            : base(StepType.CustomCalculation)
        {
        }

        public string Formula { get; set; }

        public List<FormulaVariable> Variables { get; set; } = new List<FormulaVariable>();

        public List<SampleGroup> SampleGroups { get; set; } = new List<SampleGroup>();
    }

    /// <summary>
    /// Merges the results of several steps into one.
    /// </summary>
    public class MergeDataStep : CalculationStep
    {
        public MergeDataStep()
            : base(StepType.Merge)
        {
        }

        public List<Step> Steps { get; set; } = new List<Step>();
    }

    /// <summary>
    /// A quality control rule with the texts and colours (ARGB values) that show its outcome.
    /// </summary>
    public class QCItem
    {
        public string Rule { get; set; }

        public string TextPassed { get; set; }

        public string TextFailed { get; set; }

        public int ColorPassed { get; set; }

        public int ColorFailed { get; set; }
    }

    /// <summary>
    /// Checks the results of its source against quality control rules.
    /// </summary>
    public class QualityControlStep : CalculationStep
    {
        public QualityControlStep()
            : base(StepType.QcSettings)
        {
        }

        public List<QCItem> QCItems { get; set; } = new List<QCItem>();
    }
}
