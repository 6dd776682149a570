using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Brimerel.MIP.Platform.Domain
{
    /// <summary>
    /// The kind of a summary table. The XML report names the curve tables by a second name, and
    /// the PDF and XML reports name the general table Distribution and Parameter; each such name
    /// is one kind with one value.
    /// </summary>
    public enum SummaryItemType
    {
        Undefined,
        General,
        StandardCurve,
        DoseResponse,

        StandardCurveFit = StandardCurve,
        Distribution = General,
        Parameter = General,
        DoseResponseFit = DoseResponse
    }

    /// <summary>
    /// Keys of the fixed columns of summary rows.
    /// </summary>
    public enum ColumnType
    {
        PlateId,
        WellPosition,
        WellType,
        Group,
        ParameterName,
        ParameterValue
    }

    /// <summary>
    /// The results summary of a session as the host's summary view shows it: the replicate tables
    /// and, step by step, the tables of the calculations.
    /// </summary>
    public class SummaryResponse
    {
        public List<SummaryItem> Replicates { get; set; } = new List<SummaryItem>();

        public List<StepSummary> Steps { get; set; } = new List<StepSummary>();
    }

    public class StepSummary
    {
        public List<SummaryItem> Items { get; set; } = new List<SummaryItem>();
    }

    /// <summary>
    /// One summary table. Columns are (key, header) pairs; each row maps column keys to cells.
    /// </summary>
    public class SummaryItem
    {
        public string Name { get; set; }

        public SummaryItemType Type { get; set; }

        public List<Tuple<string, string>> FixedColumns { get; set; } = new List<Tuple<string, string>>();

        public List<Tuple<string, string>> StepColumns { get; set; } = new List<Tuple<string, string>>();

        public List<IDictionary<string, SummaryCell>> Rows { get; set; } = new List<IDictionary<string, SummaryCell>>();
    }

    public class SummaryCell
    {
        public object DisplayData { get; set; }

        public SummaryCellStyle Style { get; set; } = new SummaryCellStyle();
    }

    /// <summary>
    /// How a summary cell is shown; a null colour keeps the default. Strikethrough marks a
    /// disabled value, italic an extrapolated one.
    /// </summary>
    public class SummaryCellStyle
    {
        public Color? BackgroundColor { get; set; }

        public Color? ForegroundColor { get; set; }

        public bool Strikethrough { get; set; }

        public bool Italic { get; set; }
    }
}
