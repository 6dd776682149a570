using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimerel.MIP.Platform.Domain
{
    /// <summary>
    /// A measurement session: the protocol, plate layout and instrument it was set up with and
    /// when it ran.
    /// </summary>
    public class Session
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Version of the application the session ran with.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Start of the run in UTC; null while the session has not run.
        /// </summary>
        public DateTime? ExecutionStart { get; set; }

        public User User { get; set; }

        public Instrument Instrument { get; set; }

        public Protocol Protocol { get; set; }

        public PlateLayout PlateLayout { get; set; }

        /// <summary>
        /// The protocol step with the given id, or null when the protocol has none.
        /// </summary>
        public ProtocolStep GetProtocolStep(Guid stepId)
        {
            return FindStep(stepId) as ProtocolStep;
        }

        /// <summary>
        /// The calculation step with the given id, or null when there is none. Calculations hang
        /// below the steps whose results they use.
        /// </summary>
        public Step GetResultStep(Guid stepId)
        {
            Step step = FindStep(stepId);
            return step is ProtocolStep ? null : step;
        }

        private Step FindStep(Guid stepId)
        {
            if (Protocol == null)
            {
                return null;
            }

            var steps = new List<Step>();
            Protocol.GetChildren(null, steps, false, true, false);
            return steps.FirstOrDefault(x => x.Id == stepId);
        }
    }

    public class User
    {
        public string Name { get; set; }
    }
}
