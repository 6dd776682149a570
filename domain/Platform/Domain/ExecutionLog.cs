using System;

namespace Brimerel.MIP.Platform.Domain
{
    public enum MessageType
    {
        Information,
        Warning,
        Error
    }

    /// <summary>
    /// One entry of a session's run log.
    /// </summary>
    public class ExecutionLog
    {
        /// <summary>
        /// Time of the entry in UTC.
        /// </summary>
        public DateTime EntryTime { get; set; }

        /// <summary>
        /// The protocol step the entry belongs to; Guid.Empty for run-wide entries.
        /// </summary>
        public Guid StepId { get; set; }

        /// <summary>
        /// A <see cref="Domain.MessageType"/> value.
        /// </summary>
        public int MessageType { get; set; }

        public string Event { get; set; }

        public string Info { get; set; }

        /// <summary>
        /// Entry time as shown to the user; set by <see cref="FillViewData"/>.
        /// </summary>
        public string TimeStamp { get; private set; }

        /// <summary>
        /// Fills the fields shown to the user: the entry time in local time and the current
        /// culture's general format.
        /// </summary>
        public void FillViewData(Session session, InstrumentCapability instrumentCapability)
        {
            TimeStamp = DateTime.SpecifyKind(EntryTime, DateTimeKind.Utc).ToLocalTime().ToString("G");
        }
    }
}
