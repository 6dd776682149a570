/*
 * Builds a PDF of a session report and returns it as a byte array, assembling one C1PrintDocument
 * from sections chosen and ordered by a list of export types. The base-class override forwards to
 * the full overload with no export types, so it yields an empty array. The full overload first
 * resets static values on ExportHelper, then sets the page layout and a page header, and appends
 * each requested section in list order. It then saves the document, reloads it into a fresh
 * instance and hands that to ExportHelper.SaveAndReadTempPdfFile, whose stream supplies the
 * returned bytes.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using C1.C1Preview;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Reporting
{
    public class PdfExport : Platform.Reporting.PdfExport, Brimerel.MIP.Reader.Domain.IPdfProvider
    {
        /// <summary>
        /// Passes null for the export types and all other extra inputs, so the full overload skips
        /// every section and returns a zero-length array.
        /// </summary>
        public override byte[] GetSessionsAsByteArray(
            IDomainTypeCatalog catalog,
            List<Platform.Domain.Session> sessions,
            IList<AuditTrailSession> auditTrailSessions,
            IList<SessionSignature> sessionSignatures,
            ISessionService platformSessionService)
        {
            return this.GetSessionsAsByteArray(catalog, sessions, auditTrailSessions, sessionSignatures,
                platformSessionService,
                null, null, null, null, null, false);
        }

        /// <summary>
        /// When exportTypes has entries, sessions must hold at least one session, because the
        /// header and most sections use sessions[0]. A Results entry also needs calcResults to be a
        /// ResultTree. A null or empty exportTypes returns an empty array.
        /// </summary>
        public byte[] GetSessionsAsByteArray(IDomainTypeCatalog catalog, List<Platform.Domain.Session> sessions,
            IList<AuditTrailSession> auditTrailSessions, IList<SessionSignature> sessionSignatures,
            ISessionService platformSessionService, List<ReportExportType> exportTypes, ReportExportUiData uiData,
            IList<ExecutionLog> runLog, IResultTree calcResults, SummaryResponse summaryResponse, bool isDde)
        {
            // Runs before the emptiness check, so the static helper values are replaced even when
            // nothing is exported.
            InitializeHelperStaticValues(uiData, isDde);

            if ((exportTypes != null) && (exportTypes.Count > 0))
            {
                var isFirstResultExport = true;
                var doc = new C1PrintDocument("Session export");
                // Custom tag delimiters; CreateHeader builds its page-number tags from these
                // properties, so they must be set before the header is created.
                doc.TagOpenParen = "@@#[";
                doc.TagCloseParen = "]#@@";
                // Fonts are embedded as subsets containing only the glyphs used.
                doc.FontProcessingOptions.FontHandling = FontHandling.Embed;
                doc.FontProcessingOptions.EmbeddedFontsGlyphsBuildMode = EmbeddedFontsGlyphsBuildMode.SubsetFont;

                // Landscape applies only when the list is exactly one LayoutLandscapeOrientation
                // entry; for example, [General, LayoutLandscapeOrientation] stays portrait.
                // Landscape uses 10 mm bottom and 8 mm top margins, portrait 8 mm and 4 mm.
                if (exportTypes.Count == 1 && exportTypes[0].Type == ExportReportType.LayoutLandscapeOrientation)
                {
                    doc.PageLayout.PageSettings.Landscape = true;
                    doc.PageLayout.PageSettings.BottomMargin = new Unit(10, UnitTypeEnum.Millimeter);
                    doc.PageLayout.PageSettings.TopMargin = new Unit(8, UnitTypeEnum.Millimeter);
                }
                else
                {
                    doc.PageLayout.PageSettings.Landscape = false;
                    doc.PageLayout.PageSettings.BottomMargin = new Unit(8, UnitTypeEnum.Millimeter);
                    doc.PageLayout.PageSettings.TopMargin = new Unit(4, UnitTypeEnum.Millimeter);
                }
                doc.PageLayout.PageSettings.PaperKind = PaperKind.A4;
                doc.PageLayout.PageSettings.LeftMargin = new Unit(15, UnitTypeEnum.Millimeter);
                doc.PageLayout.PageSettings.RightMargin = new Unit(15, UnitTypeEnum.Millimeter);

                // The header shows the first session's name on every page.
                doc.PageLayout.PageHeader = CreateHeader(sessions[0], doc);

                // Sections are appended in list order; a repeated type appends its section again.
                for (var exportItr = 0; exportItr < exportTypes.Count; exportItr++)
                {
                    // A single-space row separates each section from the previous one, except
                    // before the first section and before a Summary section.
                    if (exportItr > 0 && exportTypes[exportItr].Type != ExportReportType.Summary)
                    {
                        var emptyRow = new RenderTable();
                        emptyRow.Cells[0, 0].Text = " ";
                        doc.Body.Children.Add(emptyRow);
                    }
                    switch (exportTypes[exportItr].Type)
                    {
                        case ExportReportType.General:
                            General.ExportGeneral.CreateGeneralExport(doc, uiData);
                            break;
                        case ExportReportType.Session:
                            Session.ExportSession.CreateSessionExport(sessions[0], doc, uiData);
                            break;
                        case ExportReportType.Instrument:
                            Instrument.ExportInstrumentInfo.CreateInstrumentExport(sessions[0], doc);
                            break;
                        case ExportReportType.Protocol:
                            Protocol.PdfProtocol.CreateProtocolExport(sessions[0], doc);
                            break;
                        case ExportReportType.RunLog:
                            RunLog.ExportRunLog.CreateSessionExport(sessions[0], doc, runLog, platformSessionService);
                            break;
                        case ExportReportType.Results:
                            // Finds the result node matching this entry's ResultGuid among the
                            // direct children of the tree. If calcResults is null, reading
                            // Children throws; a non-ResultTree value makes the cast throw.
                            var collection = new Results.ResultCollection(true);
                            var resultNode = collection.GetResultNode(exportTypes[exportItr].ResultGuid,
                                ((ResultTree)calcResults).Children);
                            collection.InitializeCollections(resultNode);
                            var exportResults = new Results.ExportResults();
                            exportResults.CreateResultsExport(sessions[0], exportTypes[exportItr], doc, resultNode,
                                collection.ResultsList, isFirstResultExport, 0, 0);
                            // Only the first Results entry in the list is exported with the
                            // first-export flag set; later ones get false.
                            isFirstResultExport = false;
                            break;
                        case ExportReportType.AuditTrail:
                            AuditTrail.ExportAuditTrail.CreateSessionExport(auditTrailSessions, doc);
                            break;
                        case ExportReportType.Signatures:
                            Signatures.ExportSignatures.CreateSessionExport(sessionSignatures, doc);
                            break;
                        case ExportReportType.Layout:
                        // Both layout types render the same section; orientation is decided only
                        // by the check before the loop.
                        case ExportReportType.LayoutLandscapeOrientation:
                            Layout.PdfLayout.CreateLayoutExport(sessions[0], doc);
                            break;
                        case ExportReportType.Summary:
                            var summary = new Summary.SummaryPdf(summaryResponse, doc);
                            summary.ExtractResultsSummary(0, true);
                            break;
                    }

                    // Trailing empty rows are trimmed after every section, so the next section's
                    // spacer follows real content.
                    ExportHelper.TrimLastPageEmptyRows(doc);
                }

                // The document is serialized into this stream, and a reloaded copy, not the
                // original, is handed to SaveAndReadTempPdfFile.
                using (var tempFileStream = new MemoryStream())
                {
                    using (var tempResultStream = ExportHelper.SaveAndReadTempPdfFile(ReReadC1PrintDocument(tempFileStream, doc)))
                    {
                        // The original document's generated pages and content are discarded only
                        // after the PDF bytes have been produced from the reloaded copy.
                        doc.ClearGeneratedPages();
                        doc.Clear();

                        return tempResultStream.ToArray();
                    }
                }
            }

            return new byte[0];
        }

        /// <summary>
        /// Saves doc into the caller's stream, copies the bytes out, and loads them into a new
        /// document from a second stream built on that copy. The returned instance is independent
        /// of doc, so clearing doc afterwards does not affect it.
        /// </summary>
        private static C1PrintDocument ReReadC1PrintDocument(MemoryStream ms, C1PrintDocument doc)
        {
            doc.Save(ms);
            var content = ms.ToArray();
            var reloaded = new C1.C1Preview.C1PrintDocument();
            ms = new MemoryStream(content);
            reloaded.Load(ms);

            return reloaded;
        }

        /// <summary>
        /// Sets static state on ExportHelper that persists until the next call; the icon map is
        /// rebuilt from scratch each time.
        /// </summary>
        private static void InitializeHelperStaticValues(ReportExportUiData uiData, bool isDde)
        {
            ExportHelper.SaveUIData(uiData, isDde);            

            // Maps each protocol step type to an icon name. Several types share an icon, for
            // example AbsoluteQuantification reuses the absorbance measurement icon and Inject
            // uses the dispense icon. A step type not listed here has no entry.
            ExportHelper.ProtocolStepTypeToIconSourceMap = new Dictionary<StepType, string>()
            {
                { StepType.KineticLoop, "Kinetic_loop_16" },
                { StepType.Spectral, "Absorbance_spectrum_16" },
                { StepType.AbsorbanceMeasurement, "Absorbance_measurement_16" },
                { StepType.AbsoluteQuantification, "Absorbance_measurement_16" },
                { StepType.FluorescenceMeasurement, "Fluorescence_measurement_16" },
                { StepType.FluorescenceMeasurementKinetic, "Fluorescence_measurement_16" },
                { StepType.FluorescenceSpectrum, "Fluorescence_spectrum_16" },
                { StepType.TimeResolvedFluorescenceMeasurement, "TRF_measurement_16" },
                { StepType.BinningTimeResolvedFluorescence, "TRF_measurement_16" },
                { StepType.TimeResolvedFluorescenceSpectrum, "TRF_spectrum_16" },
                { StepType.LuminescenceMeasurement, "Luminescence_measurement_16" },
                { StepType.LuminescenceSpectrum, "Luminescence_spectrum_16" },
                { StepType.ExecutionBlock, "Execution_block_16" },
                { StepType.Pause, "Pause_16" },
                { StepType.Shake, "Shake_16" },
                { StepType.Inject, "Dispense_16" },
                { StepType.RunPlateIn, "Run_plate_in_16" },
                { StepType.RunPlateOut, "Run_plate_out_16" },
                { StepType.ScanArea, "Area_16" },
                { StepType.AlphaMeasurement, "Alpha_measurement_16" },
                { StepType.CellOccupancyMeasurement, "PLC_Absorbance_measurement_16" },
                { StepType.ArithmeticAverage, "Average_16" },
                { StepType.BlankSubtraction, "Blank_substraction_16" },
                { StepType.Classification, "Classification_16" },
                { StepType.UsrDefinedMathFunction, "DilutionFactor_16" },
                { StepType.DoseResponse, "Dose_response_16" },
                { StepType.ExportGraph, "Graph_16" },
                { StepType.Kinetics, "Kinetics_16" },
                { StepType.Multipoint, "Multipoint_16" },
                { StepType.Normalization, "Normalization_16" },
                { StepType.PathLengthCorrection, "Pathlenght_correction_16" },
                { StepType.DilutionFactorCalculation, "PreCalc_16" },
                { StepType.QualColc, "Quality_control_16" },
                { StepType.SpectralExpression, "Spectral_16" },
                { StepType.StdCurve, "Standard_curve_16" },
                { StepType.ExpressionCalculation, "User_defined_equation_16" },
                { StepType.MergeData, "Merge_data_16" }
            };
        }

        /// <summary>
        /// Builds a two-row, two-column table sized to its content. Row 0 holds the session name at
        /// 16 pt on the left and a right-aligned page counter. Row 1 is a blank 6 pt row with a
        /// bold top border that draws a rule under the header.
        /// </summary>
        private static RenderTable CreateHeader(Platform.Domain.Session session, C1PrintDocument doc)
        {
            var renderTable = new RenderTable(doc);
            renderTable.Width = Unit.Auto;
            renderTable.Cells[0, 0].Text = session.Name;
            renderTable.Cells[0, 0].Style.FontSize = 16;
            // With the delimiters set earlier this produces " @@#[PageNo]#@@ / @@#[PageCount]#@@".
            // The document replaces these tags with the current page number and the page total, so
            // the cell reads the label followed by, for example, " 2 / 5".
            var pageHeader = string.Format(" {0}PageNo{1} / {0}PageCount{1}", doc.TagOpenParen, doc.TagCloseParen);
            renderTable.Cells[0, 1].Text = Reporting.PageHeaderPageNo + pageHeader;
            renderTable.Cells[0, 1].Style.TextAlignHorz = AlignHorzEnum.Right;

            // Both cells of the second row get the border, so the rule spans the full header
            // width.
            for (var colItr = 0; colItr < 2; colItr++)
            {
                renderTable.Cells[1, colItr].Text = " ";
                renderTable.Cells[1, colItr].Style.Borders.Top = LineDef.DefaultBold;
                renderTable.Cells[1, colItr].Style.FontSize = 6;
            }

            return renderTable;
        }
    }
}
