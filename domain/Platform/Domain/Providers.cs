using System.Collections.Generic;

namespace Brimerel.MIP.Platform.Domain
{
    /// <summary>
    /// The host's catalogue of domain types, handed to the exporters.
    /// </summary>
    public interface IDomainTypeCatalog
    {
    }

    /// <summary>
    /// Sessions read back from an exported file.
    /// </summary>
    public class ExportData
    {
        public List<Session> Sessions { get; set; } = new List<Session>();
    }

    /// <summary>
    /// An exporter whose files can be read back.
    /// </summary>
    public interface IImportProvider
    {
        /// <summary>
        /// The sessions in an exported file's text; null when the format cannot be read back.
        /// </summary>
        ExportData GetExportData(string xml);
    }

    public interface ITxtProvider : IImportProvider
    {
        byte[] GetSessionsAsByteArray(IDomainTypeCatalog catalog, List<Session> sessions, IList<AuditTrailSession> auditTrailSessions, IList<SessionSignature> sessionSignatures, ISessionService platformSessionService);
    }

    public interface IXmlProvider
    {
        byte[] GetSessionsAsByteArray(IDomainTypeCatalog catalog, List<Session> sessions, IList<AuditTrailSession> auditTrailSessions, IList<SessionSignature> sessionSignatures, ISessionService platformSessionService);
    }

    public interface IExcelProvider
    {
        byte[] GetSessionsAsByteArray(IDomainTypeCatalog catalog, List<Session> sessions, IList<AuditTrailSession> auditTrailSessions, IList<SessionSignature> sessionSignatures, ISessionService platformSessionService);
    }

    public interface IPdfProvider
    {
        byte[] GetSessionsAsByteArray(IDomainTypeCatalog catalog, List<Session> sessions, IList<AuditTrailSession> auditTrailSessions, IList<SessionSignature> sessionSignatures, ISessionService platformSessionService);
    }
}
