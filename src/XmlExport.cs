/*
 * Writes the selected report sections of a session as an indented XML document into memory and
 * returns its bytes. When no export types are given at all, the work goes to the base Platform XML
 * export instead. Otherwise the UI data is saved and a Sessions element holding one Session
 * element is opened. Each requested section then writes its own child content into that element
 * through the shared writer, in the order of the export type list. Only the first session in the
 * list is written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.Reporting.Results;
using Brimerel.MIP.Reader.ResultDataStructures;
using ExportResults = Brimerel.MIP.Reader.Reporting.Results.ExportResults;
using Session = Brimerel.MIP.Platform.Domain.Session;


namespace Brimerel.MIP.Reader.Reporting
{
    public class XmlExport : Platform.Reporting.XmlExport, Brimerel.MIP.Reader.Domain.IXmlProvider , Brimerel.MIP.Platform.Domain.IImportProvider
    {
        public override byte[] GetSessionsAsByteArray(IDomainTypeCatalog catalog, List<Platform.Domain.Session> sessions, IList<AuditTrailSession> auditTrailSessions, IList<SessionSignature> sessionSignatures, ISessionService platformSessionService)
        {
            // Passing null export types sends the call on to the base export through the else
            // branch of the long overload.
            return GetSessionsAsByteArray(catalog, sessions, auditTrailSessions, sessionSignatures, platformSessionService, null, null, null, null, null, false);
        }

        public byte[] GetSessionsAsByteArray(IDomainTypeCatalog catalog, List<Platform.Domain.Session> sessions, IList<AuditTrailSession> auditTrailSessions, IList<SessionSignature> sessionSignatures,
                                           ISessionService platformSessionService, List<ReportExportType> exportTypes,ReportExportUiData uiData, 
                                           IList<ExecutionLog> runLog, IResultTree calcResults, SummaryResponse summaryResponse, bool isDde)
        {
            byte[] returnByteArray;
            if (exportTypes != null)
            {
                
                using (MemoryStream stream = new MemoryStream())
                {
                    // Save uidata corresponding to report
                    ExportHelper.SaveUIData(uiData, isDde);

                    var setting = new XmlWriterSettings
                    {
                        Indent = true,
                        IndentChars = "\t"
                    };

                    // Disposing the writer flushes its buffered output into the stream, so the
                    // array is taken only after this block closes.
                    using (XmlWriter writer = XmlWriter.Create(stream, setting))
                    {
                        writer.WriteStartDocument();

                        writer.WriteStartElement("Sessions");

                        writer.WriteStartElement("Session");

                        // sessions must hold at least one element, and its name becomes the name
                        // attribute.
                        writer.WriteAttributeString("name", sessions[0].Name);

                        if (sessions[0].ExecutionStart != null)
                            writer.WriteAttributeString("time", sessions[0].ExecutionStart.Value.ToLocalTime().ToString("G"));

                        // Exports XML file based on selection given by user
                        if (exportTypes != null && exportTypes.Count > 0)
                        {
                            // Sections are written in list order, and a type that appears twice is
                            // written twice. Types that match no case below write nothing.
                            for (int i = 0; i < exportTypes.Count; i++)
                            {
                                switch (exportTypes[i].Type)
                                {
                                    case ExportReportType.GeneralInfo:
                                        General.ExportGeneral.CreateGeneralExport(writer, uiData);
                                        break;
                                    case ExportReportType.SessionInfo:
                                        Session.ExportSession.CreateSessionExport(sessions[0], writer,uiData);
                                        break;
                                    case ExportReportType.InstrumentInfo:
                                        Instrument.ExportInstrumentInfo.CreateSessionExport(sessions[0], writer);
                                        break;
                                    case ExportReportType.Protocol:
                                        Protocol.XmlProtocol.CreateProtocolExport(sessions[0], writer);
                                        break;
                                    case ExportReportType.RunLog:
                                        RunLog.ExportRunLog.CreateSessionExport(sessions[0], writer, runLog, platformSessionService);
                                        break;
                                    case ExportReportType.Results:
                                        ResultCollection resultCollection = new ResultCollection(false);
                                        // calcResults must be a ResultTree. The node found by the
                                        // entry's ResultGuid is used to fill the collection whose
                                        // ResultsList is exported.
                                        ResultTreeNode resultTreeNode = resultCollection.GetResultNode(exportTypes[i].ResultGuid, ((ResultTree)calcResults).Children);
                                        resultCollection.InitializeCollections(resultTreeNode);
                                        ExportResults exportResults = new ExportResults();
                                        exportResults.CreateResultsExport(sessions[0], writer, exportTypes[i], resultTreeNode, resultCollection.ResultsList);
                                        break;
                                    case ExportReportType.Summary:
                                        Summary.SummaryXml summary = new Summary.SummaryXml(sessions[0], summaryResponse);
                                        summary.ExtractResultsSummary(writer);
                                        break;
                                    case ExportReportType.AuditTrail:
                                        // The audit trail and signature sections use the lists
                                        // passed in rather than the first session.
                                        AuditTrail.ExportAuditTrail.CreateSessionExport(auditTrailSessions, writer);
                                        break;
                                    case ExportReportType.Signatures:
                                        Signatures.ExportSignatures.CreateSessionExport(sessionSignatures, writer);
                                        break;
                                    case ExportReportType.Layout:
                                        Layout.XmlLayout.CreateLayoutExport(sessions[0], writer);
                                        break;
                                }
                            }
                        }

                        // The two end calls close Session and then Sessions, matching the start
                        // calls above.
                        writer.WriteEndElement();

                        writer.WriteEndElement();

                        writer.WriteEndDocument();
                    }
                    returnByteArray = stream.ToArray();
                }
            }
            else
            {
                // A null list, unlike an empty one, skips the UI data save and uses the base
                // export.
                return base.GetSessionsAsByteArray(catalog, sessions, auditTrailSessions, sessionSignatures, platformSessionService);
            }

            return returnByteArray;
        }
        
    }
}
