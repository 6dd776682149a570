using System;

namespace Brimerel.MIP.Reader.Domain
{
    /// <summary>
    /// The sections of a report. The exporters name some sections by two names; each pair is one
    /// section with one value.
    /// </summary>
    public enum ExportReportType
    {
        General,
        Session,
        Instrument,
        Protocol,
        RunLog,
        Results,
        Summary,
        AuditTrail,
        Signatures,
        Layout,
        LayoutLandscapeOrientation,
        CombinedResults,

        GeneralInfo = General,
        SessionInfo = Session,
        InstrumentInfo = Instrument,
        Log = RunLog,
        Measurement = Results,
        Audit = AuditTrail,
        Signature = Signatures
    }

    /// <summary>
    /// One section the user picked for a report, with the options of a results section.
    /// </summary>
    public class ReportExportType
    {
        public ExportReportType Type { get; set; }

        /// <summary>
        /// Id of the step whose results a results section exports.
        /// </summary>
        public Guid ResultGuid { get; set; }

        /// <summary>
        /// True to list the results row by row rather than as plates; null when the user made no
        /// choice.
        /// </summary>
        public bool? ExportList { get; set; }

        /// <summary>
        /// True to write the readings of kinetic and spectral results in rows rather than columns.
        /// </summary>
        public bool ExportRows { get; set; }

        /// <summary>
        /// True to write the measurement time of each reading.
        /// </summary>
        public bool ExportTimes { get; set; }

        /// <summary>
        /// The result grids' saved settings (sort column and order) as XML; null for the defaults.
        /// </summary>
        public string XmlData { get; set; }
    }

    /// <summary>
    /// The calculated results of a session, as the host hands them to the exporters.
    /// </summary>
    public interface IResultTree
    {
    }
}
