using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations
{
    /// <summary>
    /// The result of a measurement or calculation step: its result rows and the errors met while
    /// calculating them.
    /// </summary>
    public class CalculationBase
    {
        public Step Step { get; set; }

        public ResultItem Item { get; set; } = new ResultItem();

        /// <summary>
        /// The plate layout the results were calculated for.
        /// </summary>
        public PlateLayout PlateLayout { get; set; }

        public List<CalculationError> Errors { get; set; } = new List<CalculationError>();
    }

    /// <summary>
    /// A problem met while calculating the results of a step.
    /// </summary>
    public class CalculationError
    {
        public Guid StepId { get; set; }

        /// <summary>
        /// The fit group the error belongs to; Guid.Empty for the whole step.
        /// </summary>
        public Guid SampleGroup { get; set; }

        public string Message { get; set; }
    }
}
