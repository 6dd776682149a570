using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Platform.Reporting
{
    /// <summary>
    /// Gives the exporter for a provider interface.
    /// </summary>
    public abstract class ReportingProviderCreator
    {
        public abstract T Create<T>() where T : class;
    }

    /// <summary>
    /// The platform's XML export: a Sessions element with one Session element a session, with its
    /// name and its run start (local time, general format).
    /// </summary>
    public class XmlExport : IXmlProvider, IImportProvider
    {
        public virtual byte[] GetSessionsAsByteArray(IDomainTypeCatalog catalog, List<Session> sessions, IList<AuditTrailSession> auditTrailSessions, IList<SessionSignature> sessionSignatures, ISessionService platformSessionService)
        {
            using (var stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, IndentChars = "\t" }))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("Sessions");
                    foreach (Session session in sessions)
                    {
                        writer.WriteStartElement("Session");
                        writer.WriteAttributeString("name", session.Name);
                        if (session.ExecutionStart.HasValue)
                        {
                            writer.WriteAttributeString("time", session.ExecutionStart.Value.ToLocalTime().ToString("G"));
                        }

                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }

                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads the sessions back from XML written by this export.
        /// </summary>
        public ExportData GetExportData(string xml)
        {
            var document = new XmlDocument { XmlResolver = null };
            document.LoadXml(xml);
            var data = new ExportData();
            foreach (XmlElement element in document.SelectNodes("/Sessions/Session"))
            {
                var session = new Session { Name = element.GetAttribute("name") };
                if (element.HasAttribute("time"))
                {
                    session.ExecutionStart = DateTime.Parse(element.GetAttribute("time"), CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal).ToUniversalTime();
                }

                data.Sessions.Add(session);
            }

            return data;
        }
    }

    /// <summary>
    /// The platform's Excel export, written by the product's own exporter.
    /// </summary>
    public abstract class ExcelExport : IExcelProvider
    {
        public abstract byte[] GetSessionsAsByteArray(IDomainTypeCatalog catalog, List<Session> sessions, IList<AuditTrailSession> auditTrailSessions, IList<SessionSignature> sessionSignatures, ISessionService platformSessionService);
    }

    /// <summary>
    /// The platform's PDF export, written by the product's own exporter.
    /// </summary>
    public abstract class PdfExport : IPdfProvider
    {
        public abstract byte[] GetSessionsAsByteArray(IDomainTypeCatalog catalog, List<Session> sessions, IList<AuditTrailSession> auditTrailSessions, IList<SessionSignature> sessionSignatures, ISessionService platformSessionService);
    }
}
