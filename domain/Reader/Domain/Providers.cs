/*
 * Interfaces for the reader's text, XML, PDF and Excel exporters, and for an Excel verification
 * workbook. Each exporter interface extends its platform counterpart with a GetSessionsAsByteArray
 * overload whose parameters are identical across all four. The overload adds the sections the user
 * picked, the run log, the calculated results and a summary, and returns the finished file as
 * bytes.
 */
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Reader.Domain
{
    /// <summary>
    /// The reader's text report: the platform export with the sections the user picked.
    /// </summary>
    public interface ITxtProvider : Platform.Domain.ITxtProvider
    {
        /// <summary>
        /// exportTypes names the sections to write; each results section carries the step id that
        /// selects its results in calcResults, plus its layout options.
        /// </summary>
        byte[] GetSessionsAsByteArray(IDomainTypeCatalog catalog, List<Session> sessions, IList<AuditTrailSession> auditTrailSessions, IList<SessionSignature> sessionSignatures,
            ISessionService platformSessionService, List<ReportExportType> exportTypes, ReportExportUiData uiData, IList<ExecutionLog> runLog, IResultTree calcResults,
            SummaryResponse summaryResponse, bool isDde);
    }

    /// <summary>
    /// Reader counterpart of the platform XML exporter, with the same parameters as the text
    /// overload.
    /// </summary>
    public interface IXmlProvider : Platform.Domain.IXmlProvider
    {
        /// <summary>
        /// Returns the XML document as bytes, built from the same inputs as the text report.
        /// </summary>
        byte[] GetSessionsAsByteArray(IDomainTypeCatalog catalog, List<Session> sessions, IList<AuditTrailSession> auditTrailSessions, IList<SessionSignature> sessionSignatures,
            ISessionService platformSessionService, List<ReportExportType> exportTypes, ReportExportUiData uiData, IList<ExecutionLog> runLog, IResultTree calcResults,
            SummaryResponse summaryResponse, bool isDde);
    }

    /// <summary>
    /// Reader counterpart of the platform PDF exporter.
    /// </summary>
    public interface IPdfProvider : Platform.Domain.IPdfProvider
    {
        /// <summary>
        /// Returns the PDF file as bytes.
        /// </summary>
        byte[] GetSessionsAsByteArray(IDomainTypeCatalog catalog, List<Session> sessions, IList<AuditTrailSession> auditTrailSessions, IList<SessionSignature> sessionSignatures,
            ISessionService platformSessionService, List<ReportExportType> exportTypes, ReportExportUiData uiData, IList<ExecutionLog> runLog, IResultTree calcResults,
            SummaryResponse summaryResponse, bool isDde);
    }

    /// <summary>
    /// Reader counterpart of the platform Excel exporter, with an extra template-based export.
    /// </summary>
    public interface IExcelProvider : Platform.Domain.IExcelProvider
    {
        /// <summary>
        /// Unlike TryGetSessionsToTemplateAsByteArray, this overload takes the platform session
        /// service and reports failure by no out error text.
        /// </summary>
        byte[] GetSessionsAsByteArray(IDomainTypeCatalog catalog, List<Session> sessions, IList<AuditTrailSession> auditTrailSessions, IList<SessionSignature> sessionSignatures,
            ISessionService platformSessionService, List<ReportExportType> exportTypes, ReportExportUiData uiData, IList<ExecutionLog> runLog, IResultTree calcResults,
            SummaryResponse summaryResponse, bool isDde);

        /// <summary>
        /// Fills the measurement results into the areas listed on the index sheet of the user's
        /// template; false with errorMsg when the template cannot be filled.
        /// </summary>
        bool TryGetSessionsToTemplateAsByteArray(IDomainTypeCatalog catalog, List<Session> sessions, IList<AuditTrailSession> auditTrailSessions, IList<SessionSignature> sessionSignatures,
            List<ReportExportType> exportTypes, ReportExportUiData uiData, IList<ExecutionLog> runLog, IResultTree calcResults, SummaryResponse summaryResponse,
            bool isDde, string templateFilePath, out byte[] sessionsByteArray, out string errorMsg);
    }

    /// <summary>
    /// Checks a verification workbook against the sessions and fills results into it.
    /// </summary>
    public interface IExcelVerificationProvider
    {
        /// <summary>
        /// verificationFileStream holds the workbook's bytes, not a stream object.
        /// </summary>
        bool VerifyExcelFile(List<Session> sessions, byte[] verificationFileStream);

        /// <summary>
        /// Takes the workbook bytes again and returns a new byte array with the results written
        /// into it.
        /// </summary>
        byte[] ExportResults(List<Session> sessions, IResultTree calcResults, ReportExportUiData uiData, byte[] verificationFileStream, bool isDde);
    }
}
