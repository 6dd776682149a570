using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Reader.ResultDataStructures
{
    /// <summary>
    /// The summary table of one standard curve fit group.
    /// </summary>
    public class StandardCurveSummaryItem : SummaryItem
    {
        public ICurveFitCalculation StandardCurve { get; set; }

        public Guid SampleGroupId { get; set; }
    }

    public class DoseResponseSummaryItem : SummaryItem
    {
        public ICurveFitCalculation DoseResponse { get; set; }
    }

    /// <summary>
    /// A curve fit calculation as the summary reads it: its step and the standard rows of each
    /// fit group.
    /// </summary>
    public interface ICurveFitCalculation
    {
        Step Step { get; }

        Dictionary<Guid, List<CurveFitResultRow>> StandardRows { get; }
    }
}
