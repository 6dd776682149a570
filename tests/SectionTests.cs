/*
 * Renders each report section of a host session through the static section builders that the
 * exporters call, as XML, as an Excel sheet and as PDF text through the Render helpers, and checks
 * characteristic values in each output. The constructor waits for the display the Excel sections
 * measure text on, then saves UI data and the step icon map into static settings. That is why the
 * assembly runs tests one at a time. Some tests change the session or add steps before rendering,
 * and those changes stay within the test's own instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.Reporting;
using Brimerel.MIP.Reader.Reporting.AuditTrail;
using Brimerel.MIP.Reader.Reporting.General;
using Brimerel.MIP.Reader.Reporting.Instrument;
using Brimerel.MIP.Reader.Reporting.Layout;
using Brimerel.MIP.Reader.Reporting.Protocol;
using Brimerel.MIP.Reader.Reporting.RunLog;
using Brimerel.MIP.Reader.Reporting.Session;
using Brimerel.MIP.Reader.Reporting.Signatures;
using Example;
using Xunit;

namespace ReportingTests
{
    /// <summary>
    /// Each report section written as XML, as an Excel sheet and as PDF, the way the exporters call
    /// the section builders.
    /// </summary>
    public class SectionTests
    {
        /// <summary>
        /// New per test instance, so protocol steps added in one test do not reach another.
        /// </summary>
        private readonly Session session = HostSession.Create();

        public SectionTests()
        {
            // Must run before any Excel rendering, since those sections need the display.
            Render.WaitForDisplay();
            ExportHelper.SaveUIData(HostSession.UiData(), false);
            // Replaces the static map with this one entry, so every test starts from the same map.
            ExportHelper.ProtocolStepTypeToIconSourceMap = new Dictionary<StepType, string> { { StepType.KineticLoop, "Kinetic_loop_16" } };
        }

        /// <summary>
        /// True when a single line holds every given cell as a whole tab-separated value; the cells
        /// may sit in any order and need not be adjacent, but substrings do not count.
        /// </summary>
        private static bool HasRow(List<string> lines, params string[] cells)
        {
            return lines.Any(line => cells.All(cell => line.Split('\t').Contains(cell)));
        }

        [Fact]
        public void GeneralSectionShowsApplicationAndLaboratory()
        {
            var xml = Render.Xml(writer => ExportGeneral.CreateGeneralExport(writer, HostSession.UiData()));
            Assert.Equal("PlateApp 3.1 RE, ver. 3.1.7", xml.SelectSingleNode("/Report/GeneralInformation/SoftwareVersion").InnerText);
            Assert.Equal("Enzyme Lab", xml.SelectSingleNode("//LaboratoryInformation/LaboratoryName").InnerText);
            // The general section is expected to write no address element for this UI data.
            Assert.Null(xml.SelectSingleNode("//LaboratoryAddress"));

            var excel = Render.Excel(sheet => ExportGeneral.CreateGeneralExport(sheet, HostSession.UiData()));
            // Label and value must share one sheet row.
            Assert.True(HasRow(excel, "Software version", "PlateApp 3.1 RE, ver. 3.1.7"));
            Assert.True(HasRow(excel, "E-mail", "lab@example.org"));

            var pdf = Render.Pdf(doc => ExportGeneral.CreateGeneralExport(doc, HostSession.UiData()));
            Assert.Contains("Enzyme Lab", pdf[0]);
            Assert.Contains("Optical response compensation", pdf[0]);
        }

        [Fact]
        public void SessionSectionShowsNameDescriptionAndUser()
        {
            var xml = Render.Xml(writer => ExportSession.CreateSessionExport(session, writer, HostSession.UiData()));
            Assert.Equal("Assay 7", xml.SelectSingleNode("/Report/SessionInformation/SessionName").InnerText);
            // A run session reports its recorded version, here 3.1.2, not the application's 3.1.7.
            Assert.EndsWith("ver. 3.1.2", xml.SelectSingleNode("//SoftwareVersion").InnerText);

            var excel = Render.Excel(sheet => ExportSession.CreateSessionExport(session, sheet, HostSession.UiData()));
            Assert.True(HasRow(excel, "Session description", "ELISA run"));
            Assert.True(HasRow(excel, "Session user", "Ann Analyst"));

            var pdf = Render.Pdf(doc => ExportSession.CreateSessionExport(session, doc, HostSession.UiData()));
            Assert.Contains("Assay 7", pdf[0]);
            Assert.Contains("Ann Analyst", pdf[0]);
        }

        [Fact]
        public void UnrunSessionShowsCurrentApplicationVersion()
        {
            // With no execution start the version falls back to the current application's, and the
            // executed time is left out.
            session.ExecutionStart = null;
            var xml = Render.Xml(writer => ExportSession.CreateSessionExport(session, writer, HostSession.UiData()));
            Assert.EndsWith("ver. 3.1.7", xml.SelectSingleNode("//SoftwareVersion").InnerText);
            Assert.Null(xml.SelectSingleNode("//SessionExecutedTime"));
        }

        [Fact]
        public void InstrumentSectionShowsVersionModulesAndFilters()
        {
            var xml = Render.Xml(writer => ExportInstrumentInfo.CreateSessionExport(session, writer));
            var info = xml.SelectSingleNode("/Report/InstrumentInformation");
            Assert.Equal("2.05.12", info.SelectSingleNode("ESWVersion").InnerText);
            // The temperature is written with two decimals and a unit.
            Assert.Equal("37.00 °C", info.SelectSingleNode("InstrumentSetTemperature").InnerText);
            Assert.Equal("PM-7", info.SelectSingleNode("ModuleSerialNumber").InnerText);
            // XML writes module presence as Yes/No, while Excel shows True/False for the same
            // flags.
            Assert.Equal("Yes", xml.SelectSingleNode("//Dispenser").InnerText);
            Assert.Equal("No", xml.SelectSingleNode("//FluidicsModule").InnerText);

            var excel = Render.Excel(sheet => ExportInstrumentInfo.CreateSessionExport(session, sheet));
            Assert.True(HasRow(excel, "Module serial number", "PM-7"));
            Assert.True(HasRow(excel, "Dispenser 1", "True"));
            Assert.True(HasRow(excel, "Fluidics module", "False"));
            // Two separate checks: a row holding "Filter" and a row pairing "Bandwidth" with 10,
            // not necessarily the same row.
            Assert.True(HasRow(excel, "Filter") && HasRow(excel, "Bandwidth", "10"));

            // The PDF uses CreateInstrumentExport, while XML and Excel use CreateSessionExport.
            var pdf = Render.Pdf(doc => ExportInstrumentInfo.CreateInstrumentExport(session, doc));
            Assert.Contains("SN-100", pdf[0]);
            Assert.Contains("Photometer", pdf[0]);
        }

        [Fact]
        public void ProtocolSectionShowsStepsAndSettings()
        {
            var xml = Render.Xml(writer => XmlProtocol.CreateProtocolExport(session, writer));
            Assert.Equal("True", xml.SelectSingleNode("/Report/ProtocolSteps/UseSettleDelay").InnerText);
            // The loop is nested under the protocol's root step, and its own steps nest under it.
            var loop = xml.SelectSingleNode("//ProtocolStep[@name='ELISA protocol']/ProtocolStep[@name='Kinetic loop 1']");
            Assert.Equal("5", loop.SelectSingleNode("NoOfReadings").InnerText);
            Assert.Equal("F450", loop.SelectSingleNode("ProtocolStep[@name='Absorbance 1']/Filter/Name").InnerText);
            Assert.Equal("50", loop.SelectSingleNode("ProtocolStep[@name='Dispense 1']/Volume").InnerText);

            var excel = Render.Excel(sheet => ExcelProtocol.CreateProtocolExport(session, sheet));
            Assert.True(HasRow(excel, "Absorbance 1"));
            Assert.True(HasRow(excel, "Add reagent"));

            var pdf = Render.Pdf(doc => PdfProtocol.CreateProtocolExport(session, doc));
            Assert.Contains("Kinetic loop 1", pdf[0]);
            Assert.Contains("Dispense 1", pdf[0]);
        }

        [Fact]
        public void ProtocolHeaderShowsTheGasAtmosphereWhenTheGasModuleIsInstalled()
        {
            // Both the installed gas module and the protocol flag are set before rendering.
            session.Instrument.ExtraSettings.IsGasControlModuleInstalled = true;
            session.Protocol.CheckGasAtmosphere = true;

            var xml = Render.Xml(writer => XmlProtocol.CreateProtocolExport(session, writer));
            Assert.Equal("True", xml.SelectSingleNode("/Report/ProtocolSteps/CheckGasAtmosphere").InnerText);
        }

        [Fact]
        public void ProtocolXmlClosesEveryOpenGroupBeforeTheNextStep()
        {
            // A multipoint step, then an area selection of well (0,0) on plate 1, then a pause.
            // The test expects one Selection under the multipoint step's MultiplePointsPerWell.
            session.Protocol.AddChild(new PhotometricFilterMeasurementStep { Name = "Spots", IsMultipoint = true });
            session.Protocol.AddChild(new AreaDefinitionStep { WellLocations = { new WellLocation { Plate = session.PlateLayout.Plates[0], Coordinate = new WellCoordinate(0, 0) } } });
            session.Protocol.AddChild(new PauseStep { Name = "Pause 2" });

            var xml = Render.Xml(writer =>
            {
                XmlProtocol.CreateProtocolExport(session, writer);
                writer.WriteElementString("Next", string.Empty);
            });
            Assert.Equal(1, xml.SelectNodes("//ProtocolStep[@name='Spots']/MultiplePointsPerWell/Selection").Count);
            // Pause 2 must be a direct child of the protocol, not left inside Spots.
            Assert.NotNull(xml.SelectSingleNode("//ProtocolStep[@name='ELISA protocol']/ProtocolStep[@name='Pause 2']"));
            // Only found at Report level if every group the writer opened was closed.
            Assert.NotNull(xml.SelectSingleNode("/Report/Next"));
        }

        [Fact]
        public void ProtocolStepsFollowTheTreeWithTheirDepth()
        {
            // The expected depths step by 3 per tree level, the same value passed as the third
            // argument.
            BaseProtocol.Initialize(session, false, 3);
            var headings = BaseProtocol.ProcessProtocols(session)
                .Where(x => x.Key.Item2 != StepType.Unknown)
                .Select(x => x.Value.Item1.Item1 + "@" + x.Value.Item2.Item1)
                .ToList();

            // Pause 1 returns to depth 3 after the loop's children at 6, so order follows the
            // tree.
            Assert.Equal(new[] { "ELISA protocol@0", "Kinetic loop 1@3", "Absorbance 1@6", "Dispense 1@6", "Pause 1@3" }, headings);
        }

        [Fact]
        public void DispenseShowsItsReadingOnlyInsideAKineticLoop()
        {
            // Added directly under the protocol, outside the loop, so its MeasurementIteration of
            // 4 is expected not to appear.
            session.Protocol.AddChild(new DispenseStep { Name = "Dispense 2", Dispenser = 2, MeasurementIteration = 4 });
            var xml = Render.Xml(writer => XmlProtocol.CreateProtocolExport(session, writer));

            Assert.Equal("3", xml.SelectSingleNode("//ProtocolStep[@name='Dispense 1']/DispenseAtReading").InnerText);
            Assert.Null(xml.SelectSingleNode("//ProtocolStep[@name='Dispense 2']/DispenseAtReading"));
        }

        [Fact]
        public void RunLogIsOrderedByEntryTime()
        {
            var runLog = HostSession.RunLog(session);
            var service = new HostSession.SessionService();

            var xml = Render.Xml(writer => ExportRunLog.CreateSessionExport(session, writer, runLog, service));
            var events = xml.SelectNodes("/Report/RunLog/Log").Cast<XmlNode>().Select(x => x.Attributes["event"].Value);
            // Events are expected in entry-time order.
            Assert.Equal(new[] { "Run started", "Run ended" }, events);

            var excel = Render.Excel(sheet => ExportRunLog.CreateSessionExport(session, sheet, runLog, service));
            int started = excel.FindIndex(line => line.Contains("Run started"));
            // started > 0 requires a line above the entry, and the very next line must hold the
            // following entry.
            Assert.True(started > 0 && excel[started + 1].Contains("All plates done"));

            var pdf = Render.Pdf(doc => ExportRunLog.CreateSessionExport(session, doc, runLog, service));
            Assert.True(pdf[0].IndexOf("Plate 1 in", StringComparison.Ordinal) < pdf[0].IndexOf("All plates done", StringComparison.Ordinal));
        }

        [Fact]
        public void AuditTrailShowsActionsAndItemCounts()
        {
            var audit = HostSession.AuditTrail(session);

            var xml = Render.Xml(writer => ExportAuditTrail.CreateSessionExport(audit, writer));
            var record = xml.SelectSingleNode("/Report/AuditTrails/Session[@name='Assay 7']");
            Assert.Equal("Modified", record.SelectSingleNode("Details").InnerText);
            // Counts are written as attributes on one Add or Modify element per item type.
            Assert.Equal("3", record.SelectSingleNode("Add[@item='PauseStep']/@count").Value);
            Assert.Equal("2", record.SelectSingleNode("Modify[@item='DispenseStep']/@count").Value);

            var excel = Render.Excel(sheet => ExportAuditTrail.CreateSessionExport(audit, sheet));
            Assert.True(HasRow(excel, "Verified", "Pass"));
            Assert.True(HasRow(excel, "Comment", "Changed volume"));

            var pdf = Render.Pdf(doc => ExportAuditTrail.CreateSessionExport(audit, doc));
            Assert.Contains("DispenseStep", pdf[0]);
        }

        [Fact]
        public void AuditTrailXmlWritesAnEmptyUserNameAsAnItem()
        {
            var audit = HostSession.AuditTrail(session);
            // A null user name on the first record, then a second session's trail appended, gives
            // two Session records.
            audit[0].UserFullName = null;
            audit.AddRange(HostSession.AuditTrail(HostSession.Create()));

            var xml = Render.Xml(writer => ExportAuditTrail.CreateSessionExport(audit, writer));
            Assert.Equal(2, xml.SelectNodes("/Report/AuditTrails/Session").Count);
            // SelectSingleNode takes the first Session, the one with the null name, which must
            // still write an empty ModifiedBy element.
            Assert.Equal(string.Empty, xml.SelectSingleNode("/Report/AuditTrails/Session/ModifiedBy").InnerText);
        }

        [Fact]
        public void EmptyAuditTrailGivesOnlyTheHeading()
        {
            var none = new List<AuditTrailSession>();
            var xml = Render.Xml(writer => ExportAuditTrail.CreateSessionExport(none, writer));
            // With no records, only an empty AuditTrails element is written.
            Assert.Equal("<Report><AuditTrails /></Report>", xml.DocumentElement.OuterXml);
            // After blank lines are dropped, only the heading remains in the sheet.
            Assert.Equal(new[] { "Audit trail" }, Render.Excel(sheet => ExportAuditTrail.CreateSessionExport(none, sheet)).Where(x => x.Trim().Length > 0));
        }

        [Fact]
        public void SignaturesShowSignerStateAndComment()
        {
            var signatures = HostSession.Signatures();

            var xml = Render.Xml(writer => ExportSignatures.CreateSessionExport(signatures, writer));
            var signature = xml.SelectSingleNode("/Report/SessionSignatures/Session[@name='Assay 7']");
            // The C# literal escapes the backslash; the written value holds a single one.
            Assert.Equal("LAB\\ann", signature.SelectSingleNode("SignedBy").InnerText);
            Assert.Equal("SignedAfterRun", signature.SelectSingleNode("State").InnerText);
            // No on-behalf-of element is expected for this signature.
            Assert.Null(signature.SelectSingleNode("SignedBehalfOf"));

            var excel = Render.Excel(sheet => ExportSignatures.CreateSessionExport(signatures, sheet));
            Assert.True(HasRow(excel, "Type", "Approved"));
            // XML writes the state's enum name, while Excel shows it as spaced words.
            Assert.True(HasRow(excel, "State", "Signed after run"));

            var pdf = Render.Pdf(doc => ExportSignatures.CreateSessionExport(signatures, doc));
            Assert.Contains("Looks good", pdf[0]);
        }

        [Fact]
        public void XmlLayoutListsWellsByRowThenColumn()
        {
            var xml = Render.Xml(writer => XmlLayout.CreateLayoutExport(session, writer));
            // Each well becomes row letter plus column number, then its sample's name.
            var wells = xml.SelectNodes("/Report/Plates/Plate[@name='Plate 1']/Wells/Coordinate").Cast<XmlElement>()
                .Select(x => x.GetAttribute("row") + x.GetAttribute("column") + ":" + x.SelectSingleNode("Sample/@name").Value);

            // Five wells are expected, row A before row B and columns ascending within a row.
            Assert.Equal(new[] { "A1:Std1_1", "A2:Std1_2", "B1:Blank_1", "B3:Sample 1_1", "B4:Sample 1_2" }, wells);
            Assert.Equal("Curve", xml.SelectSingleNode("//Sample[@name='Std1_1']/Groups/SampleGroup/@name").Value);
            Assert.Equal("1:2", xml.SelectSingleNode("//Sample[@name='Sample 1_1']/Dilution/value").InnerText);
            Assert.Equal("2.5", xml.SelectSingleNode("//Sample[@name='Std1_1']/Concentration/value").InnerText);
            // The blank sample is expected to carry exactly one child node.
            Assert.Equal(1, xml.SelectSingleNode("//Sample[@name='Blank_1']").ChildNodes.Count);
        }
    }
}
