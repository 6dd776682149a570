using System;
using System.Collections.Generic;
using System.Globalization;

namespace Brimerel.MIP.Platform.Domain
{
    public enum AuditTrailActionType
    {
        Created,
        Modified,
        Deleted,
        Undeleted,
        Archived,
        Imported,
        Exported,
        Signed,
        CommentOnly,
        Login,
        RunStarted,
        RunEnded,
        RunAborted
    }

    /// <summary>
    /// One audit trail record of a session: who did what and when, and how many fields of which
    /// item types it added, changed and deleted.
    /// </summary>
    public class AuditTrailSession
    {
        public Session Session { get; set; }

        /// <summary>
        /// Whether the record's checksum matched when it was read back.
        /// </summary>
        public bool Verified { get; set; }

        /// <summary>
        /// Time of the action in UTC.
        /// </summary>
        public DateTime Date { get; set; }

        public string UserFullName { get; set; }

        public AuditTrailActionType ActionType { get; set; }

        public string UserMessage { get; set; }

        public List<AuditTrailSessionAddedType> AddedTypes { get; set; } = new List<AuditTrailSessionAddedType>();

        public List<AuditTrailSessionChangedType> ChangedTypes { get; set; } = new List<AuditTrailSessionChangedType>();

        public List<AuditTrailSessionDeletedType> DeletedTypes { get; set; } = new List<AuditTrailSessionDeletedType>();
    }

    /// <summary>
    /// Number of fields of one item type touched by an audit trail record.
    /// </summary>
    public abstract class AuditTrailSessionType
    {
        public string TypeName { get; set; }

        public int FieldCount { get; set; }
    }

    public class AuditTrailSessionAddedType : AuditTrailSessionType
    {
    }

    public class AuditTrailSessionChangedType : AuditTrailSessionType
    {
    }

    public class AuditTrailSessionDeletedType : AuditTrailSessionType
    {
    }

    /// <summary>
    /// Shared formatting of audit trail and signature records.
    /// </summary>
    public abstract class AuditTrailXmlBase
    {
        /// <summary>
        /// A UTC time of a record in local time, in the current culture's general format.
        /// </summary>
        public static string AuditTimeString(DateTime date)
        {
            return DateTime.SpecifyKind(date, DateTimeKind.Utc).ToLocalTime().ToString("G", CultureInfo.CurrentCulture);
        }
    }

    public enum SignatureType
    {
        Reviewed,
        Approved
    }

    /// <summary>
    /// An electronic signature given to a session.
    /// </summary>
    public class SessionSignature
    {
        public string SessionName { get; set; }

        public bool Verified { get; set; }

        public string UserDomainName { get; set; }

        public string PrintName { get; set; }

        /// <summary>
        /// Time of signing in UTC.
        /// </summary>
        public DateTime Date { get; set; }

        public SignatureType Type { get; set; }

        /// <summary>
        /// True when the session was signed after its run, false when signed before it.
        /// </summary>
        public bool AfterRunSigned { get; set; }

        public string BehalfOf { get; set; }

        public string Comment { get; set; }
    }
}
