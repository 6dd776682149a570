/*
 * Exports the example session in four formats into a folder named on the command line, then prints
 * each file's size. Every exporter gets the same session, run log, audit trail, signatures and
 * service. Only the XML export also gets the Layout section. All four reports are built in memory
 * before the first file is written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.Reporting;

namespace Example
{
    /// <summary>
    /// Writes the XML, Excel, PDF and text reports of the example session into the folder given on
    /// the command line, with the report sections that run here.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exactly one argument is accepted; any other count prints the usage and exits with
            // code 2.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Example.exe <output folder>");
                return 2;
            }

            // Creates the folder and any missing parents; an existing folder is used as it is.
            Directory.CreateDirectory(args[0]);
            var sessions = new List<Brimerel.MIP.Platform.Domain.Session> { HostSession.Create() };
            // The run log and audit trail come from the same session object that is exported, so
            // the run log's step Id matches its protocol.
            var runLog = HostSession.RunLog(sessions[0]);
            var auditTrail = HostSession.AuditTrail(sessions[0]);
            var signatures = HostSession.Signatures();
            var service = new HostSession.SessionService();
            var sections = new[]
            {
                ExportReportType.General, ExportReportType.Session, ExportReportType.Instrument, ExportReportType.Protocol,
                ExportReportType.RunLog, ExportReportType.AuditTrail, ExportReportType.Signatures
            };
            // Wraps each section type in a ReportExportType, so the seven sections give seven
            // entries, and eight for XML.
            Func<ExportReportType[], List<ReportExportType>> choice = types => types.Select(x => new ReportExportType { Type = x }).ToList();

            var creator = new ReportingProviderCreator();
            var reports = new Dictionary<string, byte[]>
            {
                ["report.xml"] = creator.Create<IXmlProvider>().GetSessionsAsByteArray(null, sessions, auditTrail, signatures, service,
                    choice(sections.Concat(new[] { ExportReportType.Layout }).ToArray()), HostSession.UiData(), runLog, null, null, false),
                ["report.xlsx"] = creator.Create<IExcelProvider>().GetSessionsAsByteArray(null, sessions, auditTrail, signatures, service,
                    choice(sections), HostSession.UiData(), runLog, null, null, false),
                ["report.pdf"] = creator.Create<IPdfProvider>().GetSessionsAsByteArray(null, sessions, auditTrail, signatures, service,
                    choice(sections), HostSession.UiData(), runLog, null, null, false),
                ["report.txt"] = creator.Create<ITxtProvider>().GetSessionsAsByteArray(null, sessions, auditTrail, signatures, service,
                    choice(sections), HostSession.UiData(), runLog, null, null, false)
            };

            foreach (var report in reports)
            {
                // A file of the same name already in the folder is overwritten.
                File.WriteAllBytes(Path.Combine(args[0], report.Key), report.Value);
                Console.WriteLine("{0}: {1} bytes", report.Key, report.Value.Length);
            }

            return 0;
        }
    }
}
