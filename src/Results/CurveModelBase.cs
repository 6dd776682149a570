/*
 * Renders a curve-fit chart offscreen into a PNG and places that image into whichever export
 * target is set: a C1 Excel sheet, an OfficeOpenXml worksheet, a C1 preview table, a render area
 * or a print document. Derived classes supply the series by overriding CreateChartModels, which
 * can use the CreateDxSeries helpers to bind x/y data to DevExpress 2D series. Each InsertChart
 * overload runs DrawCurve on its own STA thread and waits for it. DrawCurve builds the chart from
 * GraphSetting and the values given to Initialize, then leaves a rewound PNG stream in a shared
 * field that the overload reads afterwards. Further helpers turn 2xN arrays into points, reject
 * points that cannot be drawn on log axes, and widen y ranges.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Brimerel.MIP.Reader.Calculations;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using C1.WPF.Excel;
using C1.C1Preview;
using DevExpress.Xpf.Charts;
using OfficeOpenXml.Drawing;
using Color = System.Windows.Media.Color;
using Image = System.Drawing.Image;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Reader.Reporting.Results
{
    /// <summary>
    /// Base for chart results; CreateChartModels must be overridden, otherwise chart generation
    /// throws.
    /// </summary>
    public class CurveModelBase : ResultBase
    {
        #region member

        private string _xTitle;

        private string _yTitle;

        private string _graphTitle;

        /// <summary>
        /// Holds the PNG bytes from the latest DrawCurve call and is replaced on every draw;
        /// InsertChart reads it after the drawing thread has been joined.
        /// </summary>
        private MemoryStream _imageStream;

        /// <summary>
        /// The four bounds are null until SetMaxArea sets them together.
        /// </summary>
        private int? _rowTop;

        private int? _tabLeft;

        private int? _rowBottom;

        private int? _tabRight;

        /// <summary>
        /// Twelve brushes available as a series palette; readonly fixes only the list reference, so
        /// its entries can still be changed.
        /// </summary>
        public readonly List<SolidColorBrush> GroupColors = new List<SolidColorBrush>
            {
                Brushes.Blue,
                Brushes.Green,
                Brushes.Brown,
                Brushes.Magenta,
                Brushes.DarkTurquoise,
                Brushes.DarkOrange,
                Brushes.Gold,
                Brushes.Gray,
                Brushes.Black,
                Brushes.Olive,
                Brushes.DarkCyan,
                Brushes.MediumPurple
            };

        /// <summary>
        /// ExtraPolate makes CreateDxSeriesLine shrink the series markers by 2.
        /// </summary>
        public enum LineType
        {
            InterPolate,
            ExtraPolate
        }

        /// <summary>
        /// Circle leaves the series' existing marker model unchanged in CreateDxSeriesPoint.
        /// </summary>
        public enum MarkerType
        {
            Square,
            Donut,
            Circle
        }

        #endregion

        /// <summary>
        /// ResultsCommon is built from the same target object given to the base class.
        /// </summary>
        public CurveModelBase(object target, int pdfLineLength = 18) : base(target, true, pdfLineLength)
        {
            ResultsCommon = new ResultsCommon(target);
            HasNegativeLog = false;
        }

        public CurveFitBase Calculation { get; set; }

        public CurveFitGraphSetting GraphSetting { get; set; }

        public ChartControl ChartControl { get; set; }

        public ResultsCommon ResultsCommon { get; private set; }

        public string Unit { get; private set; }

        /// <summary>
        /// Set to true by IsPointInvalid when a negative value is dropped from a log axis; nothing
        /// in this class resets it except the constructor.
        /// </summary>
        public bool HasNegativeLog { get; set; }

        protected int? TabLeft { get { return _tabLeft; } }

        /// <summary>
        /// Titles and unit are read only when the chart is rendered, so this must be called before
        /// InsertChart to take effect; without it they are empty.
        /// </summary>
        public void Initialize(string unit, string xTitle = "", string yTitle = "", string graphTitle = "")
        {
            Unit = unit;
            _xTitle = xTitle;
            _yTitle = yTitle;
            _graphTitle = graphTitle;
        }

        public void SetMaxArea(int rowTop, int tabLeft, int rowBottom, int tabRight)
        {
            _rowTop = rowTop;
            _tabLeft = tabLeft;
            _rowBottom = rowBottom;
            _tabRight = tabRight;
        }

        /// <summary>
        /// Must run on an STA thread because it creates WPF controls; the InsertChart overloads
        /// start such a thread for it.
        /// </summary>
        private void DrawCurve()
        {
            RenderTargetBitmap chartBitmap = GenerateVisualChart();           
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(chartBitmap));
            _imageStream = new MemoryStream();
            encoder.Save(_imageStream);
            // Rewinds the stream so that Image.FromStream and the BitmapImage copies read from the
            // first byte rather than from the end.
            _imageStream.Seek(0, SeekOrigin.Begin);
        }

        /// <summary>
        /// Builds a 700x400 chart and renders it to a bitmap; the ChartControl property is non-null
        /// only while this runs.
        /// </summary>
        private RenderTargetBitmap GenerateVisualChart()
        {           
            //Prepare the chart
            ChartControl = new ChartControl
            {
                Width = 700,
                Height = 400,
                Background = Brushes.White,
                BorderBrush = Brushes.White,               
                Legend = new Legend
                    {
                        Visibility = Visibility.Visible
                    }
            };
            // An explicit graph title from Initialize wins; GraphSetting.Title is used only when
            // that title is empty, and no title is added when both are absent.
            if (GraphSetting != null && String.IsNullOrEmpty(_graphTitle))
            {
                ChartControl.Titles.Add(new Title
                {
                    Content = GraphSetting.Title,
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center
                });
            }
            else if (!string.IsNullOrEmpty(_graphTitle))
            {
                ChartControl.Titles.Add(new Title
                {
                    Content = _graphTitle,
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center
                });
            }
            // "SeriesId" matches the property set on each data model in CreateDXSeriesBase.
            var dxDiagram2D = new XYDiagram2D
            {
                SeriesDataMember = "SeriesId",
            };
            // Series are added before the axes are replaced, so the new Y axis copies whatever
            // ranges the diagram's axis has after the derived class ran.
            CreateChartModels(dxDiagram2D);
            var dxXAxis2D = new AxisX2D
            {
                GridLinesVisible = true,
            };
            var dxYAxis2D = new AxisY2D
            {
                WholeRange = dxDiagram2D.ActualAxisY.WholeRange,
                VisualRange = dxDiagram2D.ActualAxisY.VisualRange,
            };
            dxXAxis2D.LogarithmicBase = 10;
            dxYAxis2D.LogarithmicBase = 10;

            if (GraphSetting != null)
            {
                // Axes switch to logarithmic (base 10, set above) only when the scale is LN; with
                // no GraphSetting both stay linear.
                dxXAxis2D.Logarithmic = GraphSetting.XScale == Brimerel.MIP.Reader.Domain.ScaleType.LN;
                dxYAxis2D.Logarithmic = GraphSetting.YScale == Brimerel.MIP.Reader.Domain.ScaleType.LN;
            }

            dxDiagram2D.AxisX = dxXAxis2D;
            dxDiagram2D.AxisY = dxYAxis2D;

            dxDiagram2D.AxisY.Title = new AxisTitle { Content = _yTitle };
            // For example, Unit "mg" and x title "Conc" give the axis title "Conc [mg]"; an empty
            // unit adds nothing.
            string unit = !String.IsNullOrEmpty(this.Unit) ? " [" + this.Unit + "]" : String.Empty;
            dxDiagram2D.AxisX.Title = new AxisTitle { Content = _xTitle + unit };
            ChartControl.Diagram = dxDiagram2D;

            //Create a viewbox to render the chart
            var vb = new Viewbox
            {
                Child = ChartControl
            };
            // The viewbox is not part of any window, so measure, arrange and layout must be run by
            // hand before rendering.
            vb.Measure(new Size(700, 400));
            vb.Arrange(new Rect(new Size(700, 400)));
            vb.UpdateLayout();

            // At 96 DPI one device-independent unit is one pixel, so the bitmap matches the
            // 700x400 layout.
            var chartBitmap = new RenderTargetBitmap(700, 400, 96, 96, PixelFormats.Pbgra32);
            chartBitmap.Render(vb);
            ChartControl = null;
            return chartBitmap;
        }

        /// <summary>
        /// Targets are tried in the order Sheet, Worksheet, Table, and only the first one that is
        /// non-null receives the chart.
        /// </summary>
        public void InsertChart(int row, int col)
        {
            var thr = new System.Threading.Thread(DrawCurve) { IsBackground = true };
            thr.SetApartmentState(System.Threading.ApartmentState.STA);
            thr.Start();
            // Join blocks the caller until the PNG stream is ready.
            thr.Join();
            if (Sheet != null)
            {
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                // Decodes from a copy of the bytes so that _imageStream keeps its position; Freeze
                // makes the bitmap read-only.
                bitmap.StreamSource = new MemoryStream(_imageStream.ToArray());
                bitmap.EndInit();
                bitmap.Freeze();
                WriteableBitmap writeableBitmap = new WriteableBitmap(bitmap);

                // The C1 picture shape is sized in twips, so the pixel size is converted first.
                var height = C1XLBook.PixelsToTwips(writeableBitmap.Height);
                var width = C1XLBook.PixelsToTwips(writeableBitmap.Width);

                //Size in twips
                var rect = new Rect(new Size(width, height));
                var chart = new XLPictureShape(writeableBitmap, rect);
                InsertData(row, col, chart);
            }
            else if (Worksheet != null)
            {
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.StreamSource = new MemoryStream(_imageStream.ToArray());
                bitmap.EndInit();
                bitmap.Freeze();               
                var image = CommonHelpers.BitmapImage2Bitmap(bitmap);

                ExcelPicture pic = Worksheet.Drawings.AddPicture(Guid.NewGuid().ToString(), image);

                // With a right bound beyond col, the picture is stretched from column 1, one row
                // above row, to column _tabRight and row+20; otherwise it is placed at row/col at
                // its native pixel size.
                if (_tabRight != null && _tabRight > col)              
                {
                    pic.From.Column = 1;
                    pic.From.Row = row - 1;
                    //We always expecting the same width
                    pic.To.Column = _tabRight.Value;
                    pic.To.Row = row + 20;
                }
                else
                {
                    pic.SetPosition(row, 0, col, 0);
                    pic.SetSize(image.Width, image.Height);
                }               
                UpdateMosts(row, col);
            }
            else if (Table != null)
            {              
                // Reads the stream from position 0 as left by DrawCurve; the image cell spans 7
                // columns.
                Table.Cells[row, col].Image = Image.FromStream(_imageStream);
                Table.Cells[row, col].SpanCols = 7; 
            }
        }

        /// <summary>
        /// Same drawing step as the cell overload, but the PNG is appended as an image child of the
        /// given area.
        /// </summary>
        public void InsertChart(RenderArea area)
        {
            var thr = new System.Threading.Thread(DrawCurve) { IsBackground = true };
            thr.SetApartmentState(System.Threading.ApartmentState.STA);
            thr.Start();
            thr.Join();

            area.Children.Add(new RenderImage(System.Drawing.Image.FromStream(_imageStream)));
        }

        /// <summary>
        /// Appends the PNG to the end of the document body.
        /// </summary>
        public void InsertChart(C1PrintDocument doc)
        {
            var thr = new System.Threading.Thread(DrawCurve) { IsBackground = true };
            thr.SetApartmentState(System.Threading.ApartmentState.STA);
            thr.Start();
            thr.Join();
            doc.Body.Children.Add(new RenderImage(Image.FromStream(_imageStream)));
        }

        /// <summary>
        /// The double x values are boxed to objects, so the base helper always takes its numeric
        /// path for them.
        /// </summary>
        public Series CreateDxSeriesLine(SolidColorBrush color, IEnumerable<double> ydata, double[] xdata, bool useDefaultColor = false, int seriesId = 1, LineType type = LineType.InterPolate, string groupName = "")
        {
            var ser = new LineSeries2D();
            CreateDXSeriesBase(color, ydata, xdata.Cast<object>().ToArray(), seriesId, ser, useDefaultColor);
            if (type == LineType.ExtraPolate)
            {
                double oldMarkerSize = ser.MarkerSize;
                ser.MarkerSize = oldMarkerSize - 2;
            }
            return ser;
        }

        /// <summary>
        /// Square swaps in a square marker, and Donut a ring marker at size 13.
        /// </summary>
        public Series CreateDxSeriesPoint(SolidColorBrush color, IEnumerable<double> ydata, double[] xdata, bool useDefaultColor = false, int seriesId = 1, MarkerType type = MarkerType.Square)
        {
            var ser = new PointSeries2D();
            CreateDXSeriesBase(color, ydata, xdata.Cast<object>().ToArray(), seriesId, ser, useDefaultColor);
            Marker2DModel marker = ser.MarkerModel;
            if (type == MarkerType.Square)
            {
                marker = new SquareMarker2DModel();
            }
            if (type == MarkerType.Donut)
            {
                marker = new RingMarker2DModel();
                ser.MarkerSize = 13;
            }
            ser.MarkerModel = marker;
            return ser;
        }

        /// <summary>
        /// Object x values let the bars use category labels such as strings.
        /// </summary>
        public Series CreateDxSeriesBar(SolidColorBrush color, IEnumerable<double> ydata, object[] xdata, bool useDefaultColor = false, int seriesId = 1)
        {
            var ser = new BarSideBySideSeries2D();
            CreateDXSeriesBase(color, ydata, xdata, seriesId, ser, useDefaultColor);
            return ser;
        }

        /// <summary>
        /// Creates the chart models.
        /// </summary>
        /// <exception cref="System.Exception">This should be implemented in the child class</exception>
        protected virtual void CreateChartModels(XYDiagram2D dxDiagram2D)
        {
            throw new Exception("This should be implemented in the child class");
        }

        /// <summary>
        /// Writes a styled value, then advances tab by one so that consecutive calls fill adjacent
        /// columns of the same row.
        /// </summary>
        protected void InsertValue(int row, ref int tab, string value, CurveFitResultRow resultRow, int numberFormat = 0)
        {
            // Saturation, disabled and extrapolated flags of the row set the cell style; the
            // decimal count is taken from the text and numberFormat.
            var styleData = new StyleData { Saturation = resultRow.Saturated, Disabled = resultRow.Disabled, Extrapolated = resultRow.IsExtrapolated };
            WriteExport(row, tab, value, ResultFormatter.CountDecimalDigits(value, numberFormat), styleData);
            tab++;
        }

        /// <summary>
        /// Same as the overload above, but without the extrapolated flag or a decimal count.
        /// </summary>
        protected void InsertValue(int row, ref int tab, string value, Results resultRow)
        {
            var styleData = new StyleData { Saturation = resultRow.Saturated, Disabled = resultRow.Disabled };
            WriteExport(row, tab, value, styleData);
            tab++;
        }

        /// <summary>
        /// When the x and y counts differ, the series is left with no data source and no brush.
        /// </summary>
        private void CreateDXSeriesBase(SolidColorBrush color, IEnumerable<double> ydata, object[] xdata, int seriesId, XYSeries2D ser, bool useDefaultColor = true)
        {
            int index = 0;
            double[] arrayY = ydata as double[] ?? ydata.ToArray();
            if (arrayY.Count() == xdata.Count())
            {
                double ignoreDouble;
                // Only the first x value is tested: if it parses as a double, every x is converted
                // to double, otherwise all x values become string categories.
                if (xdata.FirstOrDefault() != null && double.TryParse(Convert.ToString(xdata.First()), out ignoreDouble))
                {
                    // index is a shared counter inside the lambda; ToList enumerates once in
                    // order, so y[i] pairs with x[i], e.g. x {1,2,3} and y {10,20,30} give (1,10),
                    // (2,20), (3,30).
                    var dxData = arrayY.Select(d => new ChartDataModel
                    {
                        XValue = Convert.ToDouble(xdata[index++]),
                        YValue = d,
                        SeriesId = seriesId,
                    }).ToList();
                    ser.DataSource = dxData;
                }
                else
                {
                    var dxStringData = arrayY.Select(d => new ChartDataStringModel()
                    {
                        XValue = Convert.ToString(xdata[index++]),
                        YValue = d,
                        SeriesId = seriesId,
                    }).ToList();
                    ser.DataSource = dxStringData;
                }
                ser.ValueDataMember = "YValue";
                ser.ArgumentDataMember = "XValue";
                // Callers pass false by default, so their color is applied unless they ask for the
                // chart's default.
                if (!useDefaultColor)
                {
                    ser.Brush = color;
                }
            }
        }

        /// <summary>
        /// Expects a [2,N] array with x values in row 0 and y values in row 1; any other value type
        /// gives an empty list.
        /// </summary>
        protected List<Point> ToPointList(object value)
        {
            var retval = new List<Point>();
            var doubleArray = value as double[,];
            if (doubleArray == null)
            {
                return retval;
            }
            // Length divided by Rank is N for a 2xN array; for example, 2x5 gives 10/2 = 5 points.
            var len = doubleArray.Length / doubleArray.Rank;
            for (int i = 0; i < len; i++)
            {
                retval.Add(new Point(doubleArray[0, i], doubleArray[1, i]));
            }
            return retval;
        }

        /// <summary>
        /// NaN on either axis is invalid; zero passes this check even on a log axis, and only
        /// negative values set HasNegativeLog.
        /// </summary>
        protected bool IsPointInvalid(AxisX2D axisX, AxisY2D axisY, double x, double y)
        {
            if (Double.IsNaN(x) || Double.IsNaN(y))
            {
                return true;
            }
            if (axisX != null && axisX.Logarithmic && x < 0)
            {
                HasNegativeLog = true;
                return true;
            }
            if (axisY != null && axisY.Logarithmic && y < 0)
            {
                HasNegativeLog = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// NaN in yMin or yMax counts as unset; an empty list leaves both unchanged.
        /// </summary>
        protected void SetYMinMax(ref double yMin, ref double yMax, List<Point> replicatesList)
        {
            if (replicatesList.Count > 0)
            {
                var tmpYMin = replicatesList.Min(x => x.Y);
                var tmpYMax = replicatesList.Max(x => x.Y);

                // A negative minimum is ignored, e.g. yMin NaN, yMax 5 and replicate Y values {-1,
                // 3, 8} leave yMin NaN and raise yMax to 8.
                if (tmpYMin >= 0)
                {
                    if (tmpYMin < yMin || Double.IsNaN(yMin))
                    {
                        yMin = tmpYMin;
                    }
                }

                if (tmpYMax > yMax || Double.IsNaN(yMax))
                {
                    yMax = tmpYMax;
                }
            }
        }
    }
}
