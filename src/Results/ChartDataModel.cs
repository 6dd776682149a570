namespace Brimerel.MIP.Reader.Reporting.Results
{
    /// <summary>
    /// A point of a chart series with a numeric argument; SeriesId names the series.
    /// </summary>
    public class ChartDataModel
    {
        public double XValue { get; set; }

        public double YValue { get; set; }

        public int SeriesId { get; set; }
    }

    /// <summary>
    /// A point of a chart series whose argument is a category name.
    /// </summary>
    public class ChartDataStringModel
    {
        public string XValue { get; set; }

        public double YValue { get; set; }

        public int SeriesId { get; set; }
    }
}
