/*
 * Tests the report exporters that the reporting creator hands out for XML, Excel, PDF, text and
 * Excel verification. Each test builds output from the fixture's sessions and reads it back with
 * XmlDocument, EPPlus or PdfPig. xUnit builds a new instance for each test, so the sessions list
 * starts again with one session every time. Renaming a session, adding a second one or clearing
 * plate wells therefore touches only the test that does it. The Xml, Excel and Pdf helpers differ
 * only in the provider interface they request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Example;
using OfficeOpenXml;
using UglyToad.PdfPig;
using Xunit;
using IExcelProvider = Brimerel.MIP.Reader.Domain.IExcelProvider;
using IPdfProvider = Brimerel.MIP.Reader.Domain.IPdfProvider;
using ITxtProvider = Brimerel.MIP.Reader.Domain.ITxtProvider;
using IXmlProvider = Brimerel.MIP.Reader.Domain.IXmlProvider;
using ReportingProviderCreator = Brimerel.MIP.Reader.Reporting.ReportingProviderCreator;

namespace ReportingTests
{
    /// <summary>
    /// What the host asks of the library, through the providers it gets from the creator.
    /// </summary>
    public class ExportTests
    {
        private readonly ReportingProviderCreator creator = new ReportingProviderCreator();
        /// <summary>
        /// Holds one session at the start of every test; VerificationMatchesWholeSessionNames adds
        /// a second, and the Xml, Excel and Pdf helpers read the audit trail and run log from the
        /// first.
        /// </summary>
        private readonly List<Session> sessions = new List<Session> { HostSession.Create() };
        private readonly HostSession.SessionService service = new HostSession.SessionService();

        public ExportTests()
        {
            Render.WaitForDisplay();
        }

        /// <summary>
        /// Keeps the argument order, which the XML test depends on; no arguments gives an empty
        /// list, not null, so a test that needs null sections passes null itself, as
        /// XmlWithoutSectionsIsThePlatformDefaultAndReadsBack does.
        /// </summary>
        private static List<ReportExportType> Sections(params ExportReportType[] types)
        {
            return types.Select(x => new ReportExportType { Type = x }).ToList();
        }

        /// <summary>
        /// Excel and Pdf pass these same arguments, so any difference between the three outputs
        /// comes from the provider alone.
        /// </summary>
        private byte[] Xml(List<ReportExportType> sections)
        {
            return creator.Create<IXmlProvider>().GetSessionsAsByteArray(null, sessions, HostSession.AuditTrail(sessions[0]), HostSession.Signatures(), service,
                sections, HostSession.UiData(), HostSession.RunLog(sessions[0]), null, null, false);
        }

        private byte[] Excel(List<ReportExportType> sections)
        {
            return creator.Create<IExcelProvider>().GetSessionsAsByteArray(null, sessions, HostSession.AuditTrail(sessions[0]), HostSession.Signatures(), service,
                sections, HostSession.UiData(), HostSession.RunLog(sessions[0]), null, null, false);
        }

        private byte[] Pdf(List<ReportExportType> sections)
        {
            return creator.Create<IPdfProvider>().GetSessionsAsByteArray(null, sessions, HostSession.AuditTrail(sessions[0]), HostSession.Signatures(), service,
                sections, HostSession.UiData(), HostSession.RunLog(sessions[0]), null, null, false);
        }

        /// <summary>
        /// Loading from a stream lets XmlDocument detect the encoding from the bytes, including a
        /// byte order mark.
        /// </summary>
        private static XmlDocument Parse(byte[] xml)
        {
            var document = new XmlDocument();
            document.Load(new MemoryStream(xml));
            return document;
        }

        [Fact]
        public void CreatorGivesOneExporterForBothNamesOfEachProvider()
        {
            // Each exporter is reachable through both interface names, the Platform.Domain one and
            // the aliased Reader.Domain one, and both give the same concrete type.
            Assert.IsType<Brimerel.MIP.Reader.Reporting.XmlExport>(creator.Create<Brimerel.MIP.Platform.Domain.IXmlProvider>());
            Assert.IsType<Brimerel.MIP.Reader.Reporting.XmlExport>(creator.Create<IXmlProvider>());
            Assert.IsType<Brimerel.MIP.Reader.Reporting.ExcelExport>(creator.Create<Brimerel.MIP.Platform.Domain.IExcelProvider>());
            Assert.IsType<Brimerel.MIP.Reader.Reporting.ExcelExport>(creator.Create<IExcelProvider>());
            Assert.IsType<Brimerel.MIP.Reader.Reporting.PdfExport>(creator.Create<Brimerel.MIP.Platform.Domain.IPdfProvider>());
            Assert.IsType<Brimerel.MIP.Reader.Reporting.PdfExport>(creator.Create<IPdfProvider>());
            Assert.IsType<Brimerel.MIP.Reader.Reporting.TxtExport>(creator.Create<Brimerel.MIP.Platform.Domain.ITxtProvider>());
            Assert.IsType<Brimerel.MIP.Reader.Reporting.TxtExport>(creator.Create<ITxtProvider>());
            Assert.IsType<Brimerel.MIP.Reader.Reporting.ExcelVerification>(creator.Create<IExcelVerificationProvider>());
            // Import is not a provider of its own: Create throws for IImportProvider, yet the XML
            // exporter implements it, as the cast in
            // XmlWithoutSectionsIsThePlatformDefaultAndReadsBack shows.
            Assert.Throws<NotSupportedException>(() => creator.Create<IImportProvider>());
        }

        [Fact]
        public void XmlReportHoldsThePickedSectionsInTheirOrder()
        {
            // Sections are requested as Signature, SessionInfo, Log, Layout and must come back as
            // SessionSignatures, SessionInformation, RunLog, Plates: the request order, not a
            // fixed one.
            var session = Parse(Xml(Sections(ExportReportType.Signature, ExportReportType.SessionInfo, ExportReportType.Log, ExportReportType.Layout)))
                .SelectSingleNode("/Sessions/Session[@name='Assay 7']");

            Assert.Equal(new[] { "SessionSignatures", "SessionInformation", "RunLog", "Plates" }, session.ChildNodes.Cast<XmlNode>().Select(x => x.Name));
            Assert.Equal("Ann Analyst", session.SelectSingleNode("SessionInformation/SessionUser").InnerText);
        }

        [Fact]
        public void XmlWithoutSectionsIsThePlatformDefaultAndReadsBack()
        {
            // With null sections the session element carries only its name attribute and has no
            // children, yet it still reads back with its start time.
            byte[] xml = Xml(null);
            var session = Parse(xml).SelectSingleNode("/Sessions/Session");

            Assert.Equal("Assay 7", session.Attributes["name"].Value);
            Assert.False(session.HasChildNodes);
            // Encoding.UTF8.GetString keeps a byte order mark as the character U+FEFF, so it is
            // trimmed before the text goes to the importer.
            var read = ((IImportProvider)creator.Create<IXmlProvider>()).GetExportData(Encoding.UTF8.GetString(xml).TrimStart('\uFEFF'));
            Assert.Equal(HostSession.Start, read.Sessions.Single().ExecutionStart);
        }

        [Fact]
        public void ExcelReportHasOneSheetASection()
        {
            using (var package = new ExcelPackage(new MemoryStream(Excel(Sections(ExportReportType.General, ExportReportType.InstrumentInfo, ExportReportType.Audit)))))
            {
                var sheets = package.Workbook.Worksheets;
                Assert.Equal(new[] { "General information", "Instrument information", "Audit trail" }, sheets.Select(x => x.Name));
                Assert.Equal("SN-100", sheets[2].Cells["E6"].Text);
                Assert.Equal("Changed volume", sheets[3].Cells["E8"].Text);
            }
        }

        [Fact]
        public void TemplateWithoutIndexSheetGivesItsErrorMessage()
        {
            string template = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            using (var package = new ExcelPackage())
            {
                package.Workbook.Worksheets.Add("Results");
                package.SaveAs(new FileInfo(template));
            }

            byte[] bytes;
            string error;
            // The template has a Results sheet but no index sheet, so the fill must fail with an
            // empty array, not null, and the resource message.
            bool filled = creator.Create<IExcelProvider>().TryGetSessionsToTemplateAsByteArray(null, sessions, null, null,
                new List<ReportExportType> { new ReportExportType { Type = ExportReportType.Measurement, ResultGuid = Guid.NewGuid() } },
                HostSession.UiData(), null, null, null, false, template, out bytes, out error);
            // Deleted before the asserts, so a failing assert still leaves no file behind.
            File.Delete(template);

            Assert.False(filled);
            Assert.Empty(bytes);
            Assert.Equal(Brimerel.MIP.Reader.Domain.Resources.Reader_Domain.ExcelTemplateErrorMissingAutoLoadingIndexSheet, error);
        }

        [Fact]
        public void PdfReportHasTheSessionAndPageNumbersInItsHeader()
        {
            var pages = Render.PdfText(Pdf(Sections(ExportReportType.Session, ExportReportType.Protocol, ExportReportType.Signatures)));

            Assert.Equal(2, pages.Count);
            // For the page at index 0 this expects "Page 1 / 2", and for index 1 "Page 2 / 2".
            Assert.All(pages, page => Assert.Contains("Page " + (pages.IndexOf(page) + 1) + " / 2", page));
            Assert.All(pages, page => Assert.Contains("Assay 7", page));
            Assert.Contains("ELISA run", pages[0]);
            // The comment text may fall on either page, so all pages are searched together.
            Assert.Contains("Looks good", string.Join(" ", pages));
        }

        [Fact]
        public void PdfIsLandscapeOnlyForTheLandscapeLayoutAlone()
        {
            sessions[0].PlateLayout.Plates[0].Wells.Clear();

            using (var landscape = PdfDocument.Open(Pdf(Sections(ExportReportType.LayoutLandscapeOrientation))))
            using (var portrait = PdfDocument.Open(Pdf(Sections(ExportReportType.LayoutLandscapeOrientation, ExportReportType.Session))))
            {
                // The landscape layout alone gives a page wider than tall; adding the Session
                // section makes page 1 portrait.
                Assert.True(landscape.GetPage(1).Width > landscape.GetPage(1).Height);
                Assert.True(portrait.GetPage(1).Width < portrait.GetPage(1).Height);
            }
        }

        [Fact]
        public void TextReportIsTheSectionsAsTabSeparatedText()
        {
            byte[] text = creator.Create<ITxtProvider>().GetSessionsAsByteArray(null, sessions, null, HostSession.Signatures(), service,
                Sections(ExportReportType.Session, ExportReportType.Signatures), HostSession.UiData(), null, null, null, false);
            // Each line is one row with its columns split by tabs: "\tSession name\t\t\tAssay 7"
            // has the label in column 2 and the value in column 5, and the Print name line has its
            // label in column 3.
            var lines = Encoding.UTF8.GetString(text).Split(new[] { "\r\n" }, StringSplitOptions.None);

            Assert.Contains("\tSession name\t\t\tAssay 7", lines);
            Assert.Contains("\t\tPrint name\t\tAnn Analyst", lines);
        }

        [Fact]
        public void TextReportWithoutSectionsIsEmpty()
        {
            // The overload without sections gives an empty array, whereas the XML exporter given
            // null sections still writes each session.
            Assert.Empty(creator.Create<ITxtProvider>().GetSessionsAsByteArray(null, sessions, null, HostSession.Signatures(), service));
        }

        /// <summary>
        /// Each array becomes one row of the first sheet from A1: a session name, a name such as
        /// "Absorbance 1" or "Pause 1", a sheet and a cell address. Results B2 holds a marker text,
        /// so a test can see whether a fill changed it.
        /// </summary>
        private static byte[] Template(params object[][] rows)
        {
            using (var package = new ExcelPackage())
            {
                package.Workbook.Worksheets.Add("EB4B52EA-E629-4529").Cells["A1"].LoadFromArrays(rows);
                package.Workbook.Worksheets.Add("Results").Cells["B2"].Value = "Template text";
                return package.GetAsByteArray();
            }
        }

        private bool Verify(params object[][] rows)
        {
            return creator.Create<IExcelVerificationProvider>().VerifyExcelFile(sessions, Template(rows));
        }

        [Fact]
        public void VerificationMatchesWholeSessionNames()
        {
            // "Assay 1" is a prefix of "Assay 10", so matching only the start of the name could
            // pair a row with the wrong session.
            sessions[0].Name = "Assay 10";
            sessions.Add(HostSession.Create());
            sessions[1].Name = "Assay 1";

            Assert.True(Verify(new object[] { "Assay 10", "Absorbance 1", "Results", "B2" }, new object[] { "Assay 1", "Absorbance 1", "Results", "C2" }));
        }

        [Fact]
        public void VerificationOfAnIncompleteRowIsFalse()
        {
            // The first call pairs a complete row with one that lacks its second column, so a
            // single incomplete row makes the whole file fail.
            Assert.False(Verify(new object[] { "Assay 7", "Absorbance 1", "Results", "B2" }, new object[] { "Assay 7", null, "Results", "B2" }));
            Assert.False(Verify(new object[] { "Assay 7", "Absorbance 1", null, "B2" }));
        }

        [Fact]
        public void VerificationFillSkipsAMappedStepWithoutResultsAndKeepsItsSheet()
        {
            // The tree holds only the measurement step, while the template maps "Pause 1", so the
            // fill has no results for the mapped step and must leave Results B2 as it was.
            var tree = new Brimerel.MIP.Reader.ResultDataStructures.ResultTree();
            tree.Children.Add(new Brimerel.MIP.Reader.ResultDataStructures.ResultTreeNode { Step = sessions[0].Protocol.Steps.OfType<PhotometricFilterMeasurementStep>().Single() });
            byte[] filled = creator.Create<IExcelVerificationProvider>().ExportResults(sessions, tree, HostSession.UiData(),
                Template(new object[] { "Assay 7", "Pause 1", "Results", "B2" }), false);

            using (var result = new ExcelPackage(new MemoryStream(filled)))
            {
                Assert.Equal("Template text", result.Workbook.Worksheets["Results"].Cells["B2"].Text);
            }
        }

        [Fact]
        public void VerificationWorkbookNeedsItsMetadataSheet()
        {
            var verification = creator.Create<IExcelVerificationProvider>();
            using (var package = new ExcelPackage())
            {
                package.Workbook.Worksheets.Add("Results");
                // Assert.Throws in xUnit requires the exact type, so this passes only when
                // System.Exception itself is thrown, not a subclass.
                Assert.Throws<Exception>(() => verification.VerifyExcelFile(sessions, package.GetAsByteArray()));
            }
        }
    }
}
