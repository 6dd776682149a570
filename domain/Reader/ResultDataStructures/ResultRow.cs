using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Reader.ResultDataStructures
{
    /// <summary>
    /// One result of a measurement or calculation for a well of a sample.
    /// </summary>
    public class ResultRow
    {
        public Sample Sample { get; set; }
    }

    /// <summary>
    /// A result of a curve fit calculation.
    /// </summary>
    public class CurveFitResultRow : ResultRow
    {
    }
}
