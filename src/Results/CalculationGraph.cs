using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using DevExpress.Xpf.Charts;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Calculations;
using Brimerel.MIP.Reader.ResultDataStructures;
using Brimerel.MIP.Reader.Domain;


namespace Brimerel.MIP.Reader.Reporting.Results
{
	internal class CalculationGraph : CurveModelBase
	{
		/// <summary>
		/// Graph calculation data.
		/// </summary>
		private Calculations.Graph _calculation;


		private List<string> _samples;

		private GraphCalculationType _graphType;

		private int _startRow;
		private int _graphColorItemStartRow;

		public CalculationGraph(object target)
			: base(target, 18)
		{
		}

		/// <summary>
		/// Extracts the curve data from the given calculation object.
		/// </summary>
		/// <param name="row">Excel row to start at.</param>
		/// <param name="resultNode">The result node.</param>
		/// <param name="measurementResults">List of results for the current plate.</param>
		/// <param name="tab">tab</param>
		/// <param name="graphColorItemStartRow">Excel row for the start of the graph color legend.</param>
		public void ExtractCurveData(int row, ResultDataStructures.ResultTreeNode resultNode, List<Brimerel.MIP.Reader.Reporting.Results.Results> measurementResults, int graphColorItemStartRow, int tab = 0)
		{
			_startRow = row;
			_graphColorItemStartRow = graphColorItemStartRow;
			_calculation = resultNode.Calculation as Calculations.Graph;
			GraphStep setupStep = _calculation.Step as GraphStep;
			GraphStep resultStep = resultNode.Step as GraphStep;


			// Initialize basic setup
			Initialize(string.Empty, setupStep.XTitle, setupStep.YTitle, resultStep.GraphTitle);
			_graphType = _calculation.Data.GraphType;

			// Distinct keeps first-appearance order, so this list fixes both the series order and
			// which legend row each series colours.
			_samples = _calculation.Data.Data.Select(x => x.SeriesName).Distinct().ToList();

			// Blank cells above and below keep the chart row separated from the surrounding report
			// content.
			WriteExport(row - 1, tab, " ");
			InsertChart(row, tab);
			WriteExport(row + 1, tab, " ");

			// move row to account for the graph
			row += 22;
		}

		/// <summary>
		/// Creates the diagram active series.
		/// </summary>
		/// <param name="dxDiagram2D">The diagram2d dx object.</param>
		protected override void CreateChartModels(XYDiagram2D dxDiagram2D)
		{
			List<IGraphChartData> orderedData = new List<IGraphChartData>();
			int headerItemCounter = 0;
			int Colorcounter = 0;

			switch (_graphType)
			{
				case GraphCalculationType.LineGraph:
					foreach (string sample in _samples)
					{
						// Points are sorted by X so the interpolated line is drawn left to right
						// instead of jumping back and forth.
						orderedData = _calculation.Data.Data.Where(x => x.SeriesName.CompareTo(sample) == 0).OrderBy(x => x.XValue).ToList();
						// Freezing makes the brush read-only, so it can be shared without change
						// tracking.
						SolidColorBrush col = new SolidColorBrush(ChartControl.Palette[Colorcounter]);
						if (col.CanFreeze)
							col.Freeze();
						dxDiagram2D.Series.Add(CreateDxSeriesLine(
							col
							, orderedData.Select(x => x.YValue).ToArray()
							, orderedData.Select(x => Convert.ToDouble(x.XValue)).ToArray(),
							false, 1, LineType.InterPolate));

						// Gives the legend cell for this series the same palette index as its
						// brush, then advances both counters, so the nth series matches the nth
						// legend row.
						SetHeaderLineColors(dxDiagram2D, ref headerItemCounter, ref Colorcounter);
						// increment headeritems to track what color in a row to apply
					}
					break;
				case GraphCalculationType.BarGraph:
					foreach (string wave in _calculation.Data.Data.Select(x => x.SeriesName).Distinct())
					{
						// Bars are sorted by X so categories appear in ascending order.
						orderedData = _calculation.Data.Data.Where(x => x.SeriesName.CompareTo(wave) == 0).OrderBy(x => x.XValue).ToList();
						dxDiagram2D.Series.Add(CreateDxSeriesBar(
							GroupColors[0]
							, orderedData.Select(x => x.YValue).ToArray()
							, orderedData.Select(x => x.XValue).ToArray(),
							true, 1));
						SetHeaderLineColors(dxDiagram2D, ref headerItemCounter, ref Colorcounter);
					}
					break;
			}
		}

		/// <summary>
		/// Sets the font colour of one legend cell to the current palette colour, then moves to the
		/// next row and colour.
		/// </summary>
		private void SetHeaderLineColors(XYDiagram2D dxDiagram2D, ref int headerItemCounter, ref int colorCounter)
		{
			// cell at the same position in second column for coloring
			ResultBase.StyleData style = new ResultBase.StyleData();
			style.IsFontColor = true;
			style.FontColor = ChartControl.Palette[colorCounter];
			// The legend sits one column right of the tab offset, or in column 1 when TabLeft is
			// null.
			ResultsCommon.SetStyle(_graphColorItemStartRow + headerItemCounter, (TabLeft ?? 0) + 1, style);

			headerItemCounter++;
			colorCounter++;

			if (colorCounter >= ChartControl.Palette.Count)
				colorCounter = 0;
		}
	}
}
