// Stand-in for the commercial WPF chart renderer (DevExpress.Xpf.Charts), written for this project:
// the XY diagram, its axes and ranges, the series and their markers. It draws nothing; it only
// holds what the reports set and read.
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media;

namespace DevExpress.Xpf.Charts
{
    /// <summary>A two-dimensional XY diagram: its series and its X and Y axes.</summary>
    public class XYDiagram2D : Control
    {
        /// <summary>Name of the data member that tells the series apart.</summary>
        public string SeriesDataMember { get; set; }

        public Collection<Series> Series { get; } = new Collection<Series>();

        /// <summary>The X axis; the diagram starts with its own.</summary>
        public AxisX2D AxisX { get; set; } = new AxisX2D();

        /// <summary>The Y axis; the diagram starts with its own.</summary>
        public AxisY2D AxisY { get; set; } = new AxisY2D();

        /// <summary>The Y axis in use: the one assigned, or the diagram's own one when none is.</summary>
        public AxisY2D ActualAxisY
        {
            get { return AxisY ?? (_ownAxisY ?? (_ownAxisY = new AxisY2D())); }
        }

        private AxisY2D _ownAxisY;
    }

    public class AxisX2D : Control
    {
        public AxisTitle Title { get; set; }

        public bool GridLinesVisible { get; set; }

        public bool Logarithmic { get; set; }

        public double LogarithmicBase { get; set; } = 10;
    }

    public class AxisY2D : Control
    {
        public AxisTitle Title { get; set; }

        public bool Logarithmic { get; set; }

        public double LogarithmicBase { get; set; } = 10;

        /// <summary>The whole span of the axis; null leaves it to the data.</summary>
        public Range WholeRange { get; set; }

        /// <summary>The span shown; null leaves it to the data.</summary>
        public Range VisualRange { get; set; }
    }

    /// <summary>An axis title; its text is the Content.</summary>
    public class AxisTitle : ContentControl
    {
    }

    /// <summary>A span of axis values.</summary>
    public class Range
    {
        public double MinValue { get; set; } = double.NaN;

        public double MaxValue { get; set; } = double.NaN;
    }

    /// <summary>
    /// A series of the chart. Its points come from DataSource: each item's property named by
    /// ArgumentDataMember gives the argument (X) and the one named by ValueDataMember the value (Y).
    /// </summary>
    public abstract class Series : Control
    {
        public object DataSource { get; set; }

        public string ArgumentDataMember { get; set; }

        public string ValueDataMember { get; set; }
    }

    /// <summary>A series of a two-dimensional XY diagram, drawn with Brush when one is set.</summary>
    public abstract class XYSeries2D : Series
    {
        public Brush Brush { get; set; }
    }

    /// <summary>Points joined by a line.</summary>
    public class LineSeries2D : XYSeries2D
    {
        public double MarkerSize { get; set; } = 7;
    }

    /// <summary>Points drawn as markers of MarkerModel's shape; circles unless set.</summary>
    public class PointSeries2D : XYSeries2D
    {
        public double MarkerSize { get; set; } = 7;

        public Marker2DModel MarkerModel { get; set; } = new CircleMarker2DModel();
    }

    /// <summary>Bars, the bars of several series side by side.</summary>
    public class BarSideBySideSeries2D : XYSeries2D
    {
    }

    /// <summary>The shape of a point marker.</summary>
    public abstract class Marker2DModel
    {
    }

    public class CircleMarker2DModel : Marker2DModel
    {
    }

    public class SquareMarker2DModel : Marker2DModel
    {
    }

    public class RingMarker2DModel : Marker2DModel
    {
    }
}
