using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations
{
    public enum CurveFitTypes
    {
        PointToPoint,
        Linear,
        LinearRegression,
        Quadratic,
        Cubic,
        Quartic,
        CubicSpline,
        FourPL,
        FivePL,
        LogLogit,
        CustomLogisticEquation,
        Hyperbola,
        OnePhaseExponentialAssociation,
        OnePhaseExponentialDecay
    }

    /// <summary>
    /// The fitted curve of one fit group: its equation as text, the generic equation with its
    /// coefficients, and the goodness of fit.
    /// </summary>
    public interface ICurveFit
    {
        string EquationString { get; }

        string GenericEquationString { get; }

        Dictionary<string, string> GenericEquationCoefficients { get; }

        double RSquared { get; }
    }

    public class CurveFit : ICurveFit
    {
        public string EquationString { get; set; }

        public string GenericEquationString { get; set; }

        public Dictionary<string, string> GenericEquationCoefficients { get; set; } = new Dictionary<string, string>();

        public double RSquared { get; set; }
    }

    /// <summary>
    /// The points of a fitted curve for drawing: double[2, n] arrays with X values in row 0 and Y
    /// values in row 1, inside the standards' range and beyond it.
    /// </summary>
    public interface IGraphData
    {
        object InterpolationCurve { get; }

        object ExtrapolationCurve { get; }
    }

    public class CurveGraphData : IGraphData
    {
        public object InterpolationCurve { get; set; }

        public object ExtrapolationCurve { get; set; }
    }

    /// <summary>
    /// A curve fit made by the host for each fit group (sample group) of its standards; the
    /// reports read the fitted curves, the standard rows they were fitted to and the rows read
    /// off them.
    /// </summary>
    public abstract class CurveFitBase : CalculationBase, ICurveFitCalculation
    {
        public List<SampleGroup> FitGroups { get; set; } = new List<SampleGroup>();

        public Dictionary<Guid, List<CurveFitResultRow>> StandardRows { get; set; } = new Dictionary<Guid, List<CurveFitResultRow>>();

        public Dictionary<Guid, ICurveFit> CurveFits { get; set; } = new Dictionary<Guid, ICurveFit>();

        public Dictionary<Guid, IGraphData> GraphData { get; set; } = new Dictionary<Guid, IGraphData>();

        /// <summary>
        /// True when values outside the standards' range are read off the extrapolated curve, as
        /// the standard curve step sets it.
        /// </summary>
        public bool Extrapolate => (Step as StandardCurveStep)?.Extrapolate ?? false;

        public int ExcitationWavelength { get; set; }

        public int EmissionWavelength { get; set; }

        /// <summary>
        /// The name of the fit group with the given id; empty when there is none.
        /// </summary>
        public string GetSampleGroupName(Guid sampleGroupId)
        {
            return FitGroups.Where(x => x.Id == sampleGroupId).Select(x => x.Name).FirstOrDefault() ?? string.Empty;
        }
    }

    /// <summary>
    /// Concentrations of the target samples read off a standard curve.
    /// </summary>
    public class StandardCurve : CurveFitBase
    {
        public Dictionary<Guid, List<CurveFitResultRow>> TargetRows { get; set; } = new Dictionary<Guid, List<CurveFitResultRow>>();
    }

    /// <summary>
    /// A dose response fit with the effective doses (ED levels) read off it.
    /// </summary>
    public class DoseResponse : CurveFitBase
    {
        public Dictionary<Guid, List<DoseResponseResultRow>> TargetRows { get; set; } = new Dictionary<Guid, List<DoseResponseResultRow>>();

        /// <summary>
        /// The ED levels asked for, in percent.
        /// </summary>
        public List<EDValue> EDValues { get; set; } = new List<EDValue>();
    }

    /// <summary>
    /// An effective dose level, in percent of the response range.
    /// </summary>
    public class EDValue
    {
        public double Value { get; set; }
    }
}
