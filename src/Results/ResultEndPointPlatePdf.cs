/*
 * Renders end-point results into a C1 preview document as a series of small tables appended to
 * `_table.Document.Body.Children`. ExtractEndPointPlateData is the entry point. It reads the
 * layout mode from the session's plate layout: cuvettes, ordinary plates, or 1536-well plates
 * split into four quarters. It works out which wavelengths to report and adds a header table
 * before each layout table. A cursor into `_resultsTotal`, passed by ref, is advanced as results
 * are drawn, along with the header row and column counters. The drawing helpers SetStyle,
 * SetFontSize, StringMaxWidth and SpanCell all branch on `_cuvette`, `_plateWellCount` and
 * `_bigLayout`, so these fields must be set before any header or well is drawn.
 */
using C1.C1Preview;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.Reader.Reporting.Results
{
    using Session = Brimerel.MIP.Platform.Domain.Session;

    public partial class ResultEndPointPlatePdf
    {
        /// <summary>
        /// Each plate well takes this many table rows in the cuvette grid, because a cell's
        /// vertical position is computed as `WellLocationY * CELLHEIGHT`.
        /// </summary>
        private const int CELLHEIGHT = 2;
        /// <summary>
        /// Vertical size of one cuvette block. The plate name is written this many rows, plus two,
        /// below the block's top row, and a block row advances by twice this value.
        /// </summary>
        private const int CUVETTEHEIGHT = 4;
        /// <summary>
        /// Cuvettes per grid row. Together with PAGECUVETTEROWS this gives 4 × 3 = 12 cuvettes per
        /// cuvette table, which matches the literal 12 used in ProcessCuvettes.
        /// </summary>
        private const int MAXCUVETTESROW = 4;
        private const int PAGECUVETTEROWS = 3;

        /// <summary>
        /// Counts tables placed on the current page. CreateHeader forces a page break for plate
        /// layouts once it reaches 2, then resets it to 0.
        /// </summary>
        private int _tablesOnPage;
        /// <summary>
        /// Well count of the first plate's template. It drives header allowance, font sizes, label
        /// widths and column spans.
        /// </summary>
        private int _plateWellCount;
        /// <summary>
        /// True when the session's default plate template is a cuvette template. This switches
        /// every drawing helper to the cuvette styling.
        /// </summary>
        private bool _cuvette;
        /// <summary>
        /// Set only in the plate branch of ExtractEndPointPlateData, and true only for 1536-well
        /// plates, which are printed in four quarters.
        /// </summary>
        private bool _bigLayout = false;
        private Session _session;
        private RenderTable _table;
        /// <summary>
        /// All results to print. In cuvette mode it is replaced by a sorted copy, and the shared
        /// result index walks through it in that order.
        /// </summary>
        private List<Results> _resultsTotal;
        /// <summary>
        /// One-shot flag. CreateHeader emits a blank separator row if it is set, then clears it, so
        /// it affects only the first header produced by a call.
        /// </summary>
        private bool _separatorRequested;

        /// <summary>
        /// Stores the session, the target table (whose Document receives all output), and the
        /// results. No work happens until ExtractEndPointPlateData is called.
        /// </summary>
        public ResultEndPointPlatePdf(Session session, RenderTable table, List<Results> resultsTotal)
        {
            _session = session;
            _table = table;
            _resultsTotal = resultsTotal;
        }

        /// <summary>
        /// Appends the header and layout tables for one result node. Set addSeparator to true to
        /// put a blank row before the first header.
        /// </summary>
        public void ExtractEndPointPlateData(ResultTreeNode resultNode, bool addSeparator = false)
        {
            // Each distinct plate appears once, in the order of first appearance among the
            // results. Each plate or cuvette index used below refers to this list.
            List<Plate> resultPlates = _resultsTotal.Select(x => x.Plate).Distinct().ToList();
            Unit tableHeight;
            // Millimetres reserved for headers when sizing a layout table. Defaults to 54 and is
            // enlarged below for 6-, 12-, 24- and 384-well plates.
            var headerAllowanceMm = 54;
            _separatorRequested = addSeparator;
            _cuvette = _session.PlateLayout.DefaultPlateTemplate.Type == PlateTemplateType.Cuvette;
            // Only plate 0's template is read, so all plates are treated as having the same well
            // count.
            _plateWellCount = _session.PlateLayout.Plates[0].PlateTemplate.GetWellCount();


            if (_plateWellCount == 6)
            {
                headerAllowanceMm = 84;
            }
            else if (_plateWellCount == 12)
            {
                headerAllowanceMm = 60;
            }
            else if (_plateWellCount == 24 || _plateWellCount == 384)
            {
                headerAllowanceMm = 65;
            }

            // Usable page height, less the header allowance, divided by 2.2. For example, the 54
            // mm default becomes roughly 65 mm on a 297 mm page with 10 mm margins: (297 − 10 − 10
            // − 54 − 10) / 2.2 ≈ 96.8, assuming all values are in mm.
            tableHeight = new Unit((_table.Document.PageLayout.PageSettings.Height.Value
                                    - _table.Document.PageLayout.PageSettings.TopMargin.Value
                                    - _table.Document.PageLayout.PageSettings.BottomMargin.Value
                                    - new Unit(headerAllowanceMm, UnitTypeEnum.Mm).Value
                                    - _table.Document.PageLayout.PageSettings.BottomMargin.Value) / 2.2, UnitTypeEnum.Mm);

            // The header row and column counters are passed by ref into every CreateHeader call.
            // As a result, rows keep counting up across all headers of this call, and every header
            // after the first starts with a blank separator row.
            int headerRow = 0;
            int headerTab = 0;
            // Cursor into `_resultsTotal`. The draw routines advance it by ref as each result is
            // consumed, so results are matched to wells by their order.
            int resultIndex = 0;

            List<int> wavelengths = new List<int>();
            List<WavelengthPair> wavelengthPairs = new List<WavelengthPair>();
            // Stays 1 unless InitializeWavelengths finds several wavelengths. Each header indexes
            // the wavelength lists with values from 0 up to this count minus one.
            int wavelengthCount = 1;

            WavelengthInfo info = resultNode.Calculation.Item.WavelengthInfo;
            // The calculation flag and the other per-run properties are read from the first result
            // only. `_resultsTotal` therefore must not be empty.
            bool calculation = _resultsTotal.First().Calculation;
            InitializeWavelengths(ref wavelengths, ref wavelengthPairs, ref wavelengthCount, info, calculation);

            // A CalcGroup step counts as one table already on the page. This brings the page break
            // in CreateHeader forward.
            if (resultNode.Calculation.Step.Type == StepType.CalcGroup)
            {
                _tablesOnPage++;
            }

            // The chained OrderBy calls each re-sort the list, and LINQ ordering is stable. The
            // final order is by excitation wavelength, then emission wavelength, then plate
            // number, which is the order in which DrawWellCuvette consumes results.
            if (_cuvette)
            {
                //Order results accordingly to the appearance
                _resultsTotal = _resultsTotal.OrderBy(x => x.Plate.PlateNumber).OrderBy(x => x.EmissionWavelength).OrderBy(x => x.ExcitationWavelength).ToList();

                for (int wavelengthCounter = 0; wavelengthCounter < wavelengthCount; wavelengthCounter++)
                {
                    // Number of cuvette tables per wavelength: ceil(plates / 4 / 3). For example,
                    // 13 plates gives ceil(1.083) = 2 tables, holding 12 cuvettes and then 1.
                    for (int plateIndex = 0; plateIndex < Math.Ceiling(Convert.ToDouble(resultPlates.Count) / MAXCUVETTESROW / PAGECUVETTEROWS); plateIndex++)
                    {
                        // A resultInWell of 1 is passed so the header does not look like the first
                        // result of a well. In cuvette mode no plate name is printed in the
                        // header.
                        _table.Document.Body.Children.Add(CreateHeader(resultNode, resultPlates, wavelengths,
                            wavelengthPairs, ref headerRow, ref headerTab, plateIndex, wavelengthCounter, 1));
                        _table.Document.Body.Children.Add(ProcessCuvettes(tableHeight, resultPlates, plateIndex,
                            resultNode, ref resultIndex));
                    }
                }
            }
            else
            {
                //Set layout size
                if (_plateWellCount == 1536)
                {
                    // A 1536-well plate is drawn as four quarter tables, each with its own header,
                    // to keep cells readable.
                    _bigLayout = true;
                }
                else
                {
                    _bigLayout = false;
                }

                //For each plate
                for (int plateIndex = 0; plateIndex < resultPlates.Count(); plateIndex++)
                {
                    for (int wavelengthCounter = 0; wavelengthCounter < wavelengthCount; wavelengthCounter++)
                    {
                        // One pass per data entry of a well result. The count comes from the first
                        // result, so every result is assumed to have the same number of data
                        // entries.
                        for (int resultInWell = 0; resultInWell < _resultsTotal.First().Data.Count; resultInWell++)
                        {
                            //If layout is bigger then wells divide plate result into 4 separate parts represented by index (0;3)
                            if (_bigLayout)
                            {
                                for (int bigLayoutPart = 0; bigLayoutPart < 4; bigLayoutPart++)
                                {

                                    // If the first data entry's label equals
                                    // `Reporting.ResultWavelength`, each quarter gets a header
                                    // only on the first data pass. Otherwise each quarter gets a
                                    // header on every pass.
                                    if ((_resultsTotal.First().Data.First().Item1.CompareTo(Reporting.ResultWavelength) == 0 && resultInWell == 0)
                                        || _resultsTotal.First().Data.First().Item1.CompareTo(Reporting.ResultWavelength) != 0)
                                    {
                                        _table.Document.Body.Children.Add(CreateHeader(resultNode, resultPlates, wavelengths,
                                            wavelengthPairs, ref headerRow, ref headerTab, plateIndex, wavelengthCounter,
                                            resultInWell, bigLayoutPart));
                                    }

                                    // Each quarter gets its own layout table. The shared result
                                    // index carries on from quarter to quarter.
                                    _table.Document.Body.Children.Add(ProcessLayout(tableHeight, resultPlates,
                                        plateIndex, resultNode, ref resultIndex, wavelengthCounter, resultInWell, bigLayoutPart));

                                }
                            }
                            else
                            {
                                // Both branches of this test reduce to the inner check below, so a
                                // normal plate gets one header per plate and wavelength, before
                                // its first data pass.
                                if ((_resultsTotal.First().Data.First().Item1.CompareTo(Reporting.ResultWavelength) == 0 && resultInWell == 0)
                                    || _resultsTotal.First().Data.First().Item1.CompareTo(Reporting.ResultWavelength) != 0)
                                {
                                    if (resultInWell == 0)
                                    {
                                        _table.Document.Body.Children.Add(CreateHeader(resultNode, resultPlates, wavelengths,
                                            wavelengthPairs, ref headerRow, ref headerTab, plateIndex, wavelengthCounter,
                                            resultInWell));
                                    }
                                }

                                // A layout table is added for every data pass, even on passes that
                                // have no header.
                                _table.Document.Body.Children.Add(ProcessLayout(tableHeight, resultPlates,
                                    plateIndex, resultNode, ref resultIndex, wavelengthCounter, resultInWell));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the wavelength lists and count used by the headers. When the result is a ratio
        /// calculation, it narrows the output to a single wavelength taken from the first result.
        /// </summary>
        private void InitializeWavelengths(ref List<int> wavelengths, ref List<WavelengthPair> wavelengthsPairs, ref int wavelengthCount, WavelengthInfo wavelengthInfo, bool calculation)
        {
            //if not MultipleFixedWavelengths
            if (wavelengthInfo.WavelengthFormat != WavelengthFormat.MultipleFixedWavelengths)
            {
                //Fills the list of wavelengths in calculation resul
                ResultsCommon.WavelengthsFromCalculation(_resultsTotal, ref wavelengths, ref wavelengthsPairs, ref wavelengthCount);
            }
            else
            {
                // With multiple fixed wavelengths the lists stay as passed in, and one header pass
                // is made per plate.
                wavelengthCount = 1;
            }

            //Check first calculated results emission or excitation wavelength (if only one is in use)
            //and use it as wavelength to print
            if (calculation && _resultsTotal.First().StepType == StepType.CalcRatio)
            {
                // A ratio produces one value per well, so only one wavelength pass is made,
                // whatever was found above.
                wavelengthCount = 1;

                int wavelength = 0;
                // Emission is preferred. Excitation is used only when the emission value is 0. For
                // example, excitation 485 with emission 0 prints 485.
                if (_resultsTotal.First().EmissionWavelength == 0)
                {
                    wavelength = _resultsTotal.First().ExcitationWavelength;
                }
                else
                {
                    wavelength = _resultsTotal.First().EmissionWavelength;
                }

                // The list is cleared so that `wavelengths[0]` in CreateHeader is this single
                // wavelength, and any pairs are not used.
                wavelengths.Clear();
                wavelengths.Add(wavelength);
            }
        }

        /// <summary>
        /// Builds one header table. It may start with a separator row and may force a page break.
        /// It may add a wavelength line and, for plates, the plate name plus an optional
        /// fixed-wavelength line. The row counter is updated through `ref row` for the caller's
        /// next header.
        /// </summary>
        private RenderTable CreateHeader(ResultTreeNode resultNode, List<Plate> plates, List<int> wavelengths, List<WavelengthPair> wavelengthPairs, ref int row, ref int tab, int plateIndex, int wavelengthCounter, int resultInWell, int bigLayoutPart = 0)
        {
            var tableHeader = new RenderTable();
            bool calculation = _resultsTotal.First().Calculation;

            // Emission is the default. It is changed only for calculations with multiple fixed
            // wavelengths, below.
            WavelengthType wavelengthType = WavelengthType.Emission;

            //Create seporator
            if (row > 0 || _separatorRequested)
            {
                // Blank separator row. It is added for every header after the first in a run,
                // because row is then greater than 0, or when the caller requested one.
                tableHeader.Cells[row, tab].Text = " ";
                row = row + 1;
                //Seporator is created - disable request
                _separatorRequested = false;
            }


            //Create  new page if there is already 2 tables on page
            if ((_tablesOnPage >= 2) && (!_cuvette))
            {
                // The counter is reset here and nothing in this method increments it. In cuvette
                // mode no break is forced.
                _tablesOnPage = 0;
                tableHeader.BreakBefore = BreakEnum.Page;
            }

            //Print wavelegths when there is no single result for every well
            if (!calculation || _resultsTotal.First().EmissionWavelength != 0 || _resultsTotal.First().ExcitationWavelength != 0)
            {
                // The wavelength line is printed when the data is not calculated, or when the
                // first result carries a non-zero wavelength, and the format is not multiple fixed
                // wavelengths.
                if (resultNode.Calculation.Item.WavelengthInfo.WavelengthFormat != WavelengthFormat.MultipleFixedWavelengths)
                {
                    if (_cuvette)
                    {
                        // Cuvette headers get one blank row, plus a second blank row for every
                        // wavelength after the first.
                        tableHeader.Cells[row, tab].Text = " "; //Placeholder for 2lines well when data in on the verge of page change
                        row = row + 1;
                        if (wavelengthCounter > 0)
                        {
                            tableHeader.Cells[row, tab].Text = " "; //Placeholder for second wavelength header row
                            row = row + 1;
                        }
                    }

                    if (wavelengths.Count > 0 || wavelengthPairs.Count > 0)
                    {
                        var wavelengthHeader = string.Empty;
                        if (wavelengthPairs.Count > 0)
                        {
                            // A pair is preferred over a single wavelength. Both are indexed by
                            // wavelengthCounter, so the lists must hold at least wavelengthCount
                            // entries.
                            wavelengthHeader = string.Format(Reporting.ResultWavelengthsFormat, wavelengthPairs[wavelengthCounter].Ex.ToString(), wavelengthPairs[wavelengthCounter].Em.ToString());
                        }
                        else
                        {
                            wavelengthHeader = string.Format(Reporting.ResultWavelengthFormat, Reporting.ResultWavelength, wavelengths[wavelengthCounter].ToString());
                        }
                        tableHeader.Cells[row, tab].Text = " " + wavelengthHeader;
                    }
                    // Title font and column span are applied even when no wavelength text was
                    // written to this cell.
                    SetFontSize(tableHeader, TextType.Title, row, tab);
                    SpanCell(tableHeader, row, tab);

                    if (!_cuvette && (wavelengths.Count > 0 || wavelengthPairs.Count > 0))
                    {
                        // In plate mode a blank row follows the wavelength line, which separates
                        // it from the plate name.
                        row = row + 1;
                        tableHeader.Cells[row, tab].Text = " ";
                        row = row + 1;
                    }
                }
            }

            //Get type of wavelenth from results if calculations are involved
            if (calculation && resultNode.Calculation.Item.WavelengthInfo.WavelengthFormat == WavelengthFormat.MultipleFixedWavelengths)
            {
                // Reports whichever wavelength is fixed. If emission is constant and excitation
                // varies, it reports emission. If both are constant, it reports excitation. If
                // emission varies, it reports excitation.
                int distinctWavelengths = _resultsTotal.Select(x => x.EmissionWavelength).Distinct().Count();
                if (distinctWavelengths == 1)
                {
                    if (_resultsTotal.Select(x => x.ExcitationWavelength).Distinct().Count() > 1)
                    {
                        wavelengthType = WavelengthType.Emission;
                    }
                    else
                    {
                        wavelengthType = WavelengthType.Excitation;
                    }
                }
                else
                {
                    wavelengthType = WavelengthType.Excitation;
                }
            }

            //Print plate name and wavelengths if there isn't cuvette flag and print fixed wavelength if necessary
            if (!_cuvette)
            {
                // The leading space matches the indentation of the other header lines.
                string nameDataset = " " + plates[plateIndex].Name;

                if (_bigLayout)
                {
                    // Quarter index from ExtractEndPointPlateData: 0 top-left, 1 top-right, 2
                    // bottom-left, 3 bottom-right. Any other value leaves the name unchanged.
                    switch (bigLayoutPart)
                    {
                        case 0:
                            nameDataset += string.Format("{0} {1}", Reporting.CommaSeparator, Reporting.TopLeft);
                            break;
                        case 1:
                            nameDataset += string.Format("{0} {1}", Reporting.CommaSeparator, Reporting.TopRight);
                            break;
                        case 2:
                            nameDataset += string.Format("{0} {1}", Reporting.CommaSeparator, Reporting.BottomLeft);
                            break;
                        case 3:
                            nameDataset += string.Format("{0} {1}", Reporting.CommaSeparator, Reporting.BottomRight);
                            break;
                        default:
                            break;
                    }
                }

                tableHeader.Cells[row, tab].Text = nameDataset;
                SpanCell(tableHeader, row, tab);
                SetFontSize(tableHeader, TextType.Title, row, tab);
                row = row + 1;

                // The fixed-wavelength line is printed only when both wavelengths of the first
                // result are non-zero. The value also comes from that first result.
                if (resultNode.Calculation.Item.WavelengthInfo.WavelengthFormat == WavelengthFormat.MultipleFixedWavelengths
                    && _resultsTotal.First().EmissionWavelength != 0 && _resultsTotal.First().ExcitationWavelength != 0)
                {
                    if (wavelengthType == WavelengthType.Excitation)
                    {
                        tableHeader.Cells[row, tab].Text = string.Format(" {0} [{1}]: {2}", Reporting.ResultFixedWavelength, Reporting.ResultExcitation, _resultsTotal.First().ExcitationWavelength.ToString());
                    }
                    else
                    {
                        tableHeader.Cells[row, tab].Text = string.Format(" {0} [{1}]: {2}", Reporting.ResultFixedWavelength, Reporting.ResultEmission, _resultsTotal.First().EmissionWavelength.ToString());
                    }
                    row = row + 1;
                }
            }

            return tableHeader;
        }

        /// <summary>
        /// Draws up to twelve cuvettes as a 3 × 4 grid in one table. Each plate in the slice is
        /// treated as a single cuvette from its first well. Slots past the last plate are padded
        /// with invisible placeholders so the grid keeps its shape.
        /// </summary>
        private RenderTable ProcessCuvettes(Unit tableHeight, List<Plate> plates, int plateIndex, ResultTreeNode resultNode, ref int resultIndex)
        {
            RenderTable table = new RenderTable();
            // First plate in this page's slice. For example, plateIndex 1 starts at plate 12, and
            // with 13 plates size is 1.
            int plateNum = 12 * plateIndex;
            int size = (plates.Count - plateNum < 12) ? plates.Count - plateNum : 12;

            // Prepare the matrix of cuvettes
            int k = 12;
            int y = 0;
            int x = 0;
            bool visible = true;
            // All 12 slots are always visited, so every table has the same grid.
            for (int i = 0; i < k; i++)
            {
                // Same offset as plateNum, since MAXCUVETTESROW × PAGECUVETTEROWS is 12.
                int plateToWorkIndex = i + plateIndex * MAXCUVETTESROW * PAGECUVETTEROWS; // cuvette index, plate to be work on
                Well well;

                if (i < size)
                {
                    visible = true;
                    // The plate name goes below the cuvette block, at row y + 6.
                    table.Cells[y + CUVETTEHEIGHT + 2, x].Text = plates[plateToWorkIndex].Name;
                    well = plates[plateToWorkIndex].Wells[0];
                }
                else
                {
                    visible = false;
                    table.Cells[y + CUVETTEHEIGHT + 2, x].Text = " ";
                    // Placeholder slots borrow plate 0's first well only for its position. Nothing
                    // from it is drawn, because visible is false.
                    well = plates[0].Wells[0];
                }

                int horizontal = well.WellLocationX + x;
                // Grid position is the well's own location plus the slot offset. For example, a
                // well at (0, 0) in slot 1 of the top row gives column 2 and row 1.
                int vertical = well.WellLocationY * CELLHEIGHT + y + 1;

                DrawWellCuvette(table, plates, plateToWorkIndex, well, ref horizontal, ref vertical, ref resultIndex, visible);

                // After slots 3, 7 and 11 the column resets and y moves down by 8 rows. Other
                // slots move right by 2 columns.
                if ((i > 0) && ((i + 1) % MAXCUVETTESROW == 0)) // after each 4th cuvette column, here should be the next "main row"
                {
                    x = 0;
                    y = y + CUVETTEHEIGHT * 2; // 4 cuvettes, each with 4 rows + the name = (4 * 2). 2, because the function "WellLocationY * CELLHEIGHT + y + 1;" multiplies it by 2
                }
                else
                {
                    x = x + 2;
                }
            }

            return table;
        }

        /// <summary>
        /// Writes one plate well into two rows of the layout table: the sample name and style, then
        /// the value or category. It consumes the next result index. The net change to cellRow is 0
        /// when the well has a replicate and +1 when it does not.
        /// </summary>
        private void DrawWellPlate(RenderTable table, Well well, List<Results> resultsInPlate, ref int cellTab, ref int cellRow, ref int resultIndex, int resultInWell, ResultTreeNode resultTree)
        {
            Plate currentPlate;
            // A result without its own Well is matched through its sample's top-left well in the
            // calculation's plate layout. The first match wins.
            Results wellResult = resultsInPlate.FirstOrDefault(x => x.Well == null ? x.Sample.GetTopLeftWell(resultTree.Calculation.PlateLayout, out currentPlate).Equals(well) : x.Well.Equals(well));

            if (wellResult != null)
            {
                if (well.Replicate != null)
                {
                    int width = StringMaxWidth();
                    table.Cells[cellRow, cellTab].Text = well.Replicate.Sample.Name.Truncate(width);

                    var data = string.Empty;

                    // GetBackColor also returns data through out, but only the colour is used
                    // here.
                    Color backColor = ResultsCommon.GetBackColor(wellResult, out data);

                    // A colour other than the default Color value overrides the sample-type
                    // colour.
                    if (backColor != new Color())
                        SetStyle(table, cellRow, cellTab, well.GetFirstSample().SampleType, null, backColor, true);
                    else
                        SetStyle(table, cellRow, cellTab, well.GetFirstSample().SampleType);
                }
                else
                {
                    // A result for a well with no replicate is styled as empty, and no name is
                    // written.
                    SetStyle(table, cellRow, cellTab, SampleType.Empty);
                }

                //If not empty cell
                //Check if calculated result value collection contains Tuple that Item1 has property
                //"OrderNum" as string
                //Store order number for comparison
                //In the Tuple with the correct order number. Get result text.
                //If fails to get correct order number try anyways with Data
                cellRow = cellRow + 1;
                // Disabled or saturated classification results write no text in the value row.
                if (!wellResult.Disabled && !wellResult.Saturated && wellResult.StepType == StepType.CalcClassification)
                {
                    bool isCategoryFound = false;

                    // Entries are scanned in order. An "OrderNum" entry equal to the integer part
                    // of the first data value arms the flag, and the next "CategoryName" is
                    // printed. For example, with value 2 and entries (OrderNum 1, Low, OrderNum 2,
                    // High), "High" is printed.
                    foreach (var dataItem in wellResult.CustomCalculationData)
                    {
                        if (dataItem.Item1.CompareTo("OrderNum") == 0)
                        {
                            //Get value for the CatergoryName smart calculation concatenation.
                            if (!Double.IsNaN((Double)wellResult.Data.First().Item2)
                                && Convert.ToInt32(wellResult.Data.First().Item2) == Convert.ToInt32(dataItem.Item2))
                            {
                                isCategoryFound = true;
                            }
                        }

                        if ((dataItem.Item1.CompareTo("CategoryName") == 0
                            && isCategoryFound))
                        {
                            table.Cells[cellRow, cellTab].Text = dataItem.Item2.ToString();
                            // The flag is cleared so that only the category directly after the
                            // matching order number is printed.
                            isCategoryFound = false;
                        }
                    }
                }
                else if (wellResult.StepType != StepType.CalcClassification)
                {
                    // resultInWell selects which data entry this table shows. The value row gets
                    // strike-through for disabled or saturated results, but no border.
                    table.Cells[cellRow, cellTab].Text = wellResult.Data[resultInWell].Item2.ToString();
                    SetStyle(table, cellRow, cellTab, SampleType.Empty, wellResult, new Color(), false, false);
                }

                //If there is replicated Well fix cell row by subtracting 1. If there is no replicated Well continue.
                if (well.Replicate != null)
                {
                    // This returns to the name row only when one was written above.
                    cellRow = cellRow - 1;
                }

                //If there is result to join
                if (_resultsTotal.Count() > (resultIndex + 1))
                {
                    // The index stops at the last result and never runs past the list.
                    resultIndex = resultIndex + 1;
                }
            }
            else
            {
                // wellResult is null here, so only the empty styling is applied.
                SetStyle(table, cellRow, cellTab, SampleType.Empty, wellResult);
            }
        }

        /// <summary>
        /// Draws one cuvette: a blank top row, the sample name, then one "label: value" row per
        /// data entry of the current result. cellTab and cellRow arrive as the computed grid
        /// position. plateIndex is the index into plates, not the page index.
        /// </summary>
        private void DrawWellCuvette(RenderTable table, List<Plate> plates, int plateIndex, Well well, ref int cellTab, ref int cellRow, ref int resultIndex, bool visible = true)
        {
            //Set the width
            int maxLabelWidth = StringMaxWidth();

            // All wells received through this function exist in the plate layout: either used, or marked as not used. => It is enough to only check if there is replicated sample, if not, the well is unused.
            // Unused wells are filled with spaces.

            table.Cells[cellRow, cellTab].Text = " "; // skip one row

            // Visible slots get a five-row cuvette frame starting at cellRow. Invisible slots only
            // blank their rows.
            if (visible)
            {
                var sampleType = SampleType.Empty;
                string sampleName = " ";

                if (well.Replicate != null && well.Replicate.Sample != null)
                {
                    if (well.GetFirstSample() != null)
                    {
                        sampleType = well.GetFirstSample().SampleType;
                    }

                    sampleName = well.Replicate.Sample.Name.Truncate(maxLabelWidth);
                }

                // The sample name stays a single space when the well has no replicate sample.
                table.Cells[cellRow + 1, cellTab].Text = sampleName; // cell with sample name

                // styling
                SetStyle(table, cellRow, cellTab, sampleType); // Cell for sample name

                //Set result
                Int32 emissionWavelength = _resultsTotal[resultIndex].EmissionWavelength;
                // Wavelengths and iteration of the result at the cursor. The result is drawn only
                // if some result matches them for this plate, which depends on the sort applied in
                // ExtractEndPointPlateData.
                Int32 excitationWavelength = _resultsTotal[resultIndex].ExcitationWavelength;
                Int32 iteration = _resultsTotal[resultIndex].Iteration;

                // With no match, the cursor is not advanced and the cuvette shows only its name.
                if (_resultsTotal.Any(x => x.EmissionWavelength == emissionWavelength && x.ExcitationWavelength == excitationWavelength && x.Plate.Id == plates[plateIndex].Id && x.Iteration == iteration))
                {
                    for (var dataRow = 0; dataRow < _resultsTotal[resultIndex].Data.Count; dataRow++)
                    {
                        // Data rows start two rows below cellRow, under the blank row and the name
                        // row. Both label and value are cut to the cuvette label width of 25.
                        table.Cells[cellRow + dataRow + 2, cellTab].Text = String.Format("{0}: {1}", _resultsTotal[resultIndex].Data[dataRow].Item1.Truncate(maxLabelWidth), _resultsTotal[resultIndex].Data[dataRow].Item2.ToString().Truncate(maxLabelWidth));

                        // Each data row's colour comes from the result's own well. This can differ
                        // from the well passed in.
                        if (_resultsTotal[resultIndex].Well.GetFirstSample() != null)
                        {
                            sampleType = _resultsTotal[resultIndex].Well.GetFirstSample().SampleType;
                        }
                        else
                        {
                            sampleType = SampleType.Empty;
                        }

                        // Each data row restarts a five-row frame. The frames overlap, so the last
                        // one decides the borders of the lower rows.
                        SetStyle(table, cellRow + dataRow + 2, cellTab, sampleType, _resultsTotal[resultIndex], new Color(), false, false);
                    }

                    // The result is consumed once all its data rows are written.
                    resultIndex = resultIndex + 1;
                }
            }
            else // not visible
            {
                // The three rows an empty slot would use are blanked so placeholder slots take the
                // same space.
                table.Cells[cellRow + 1, cellTab].Text = " "; // cell with sample name should be empty
                table.Cells[cellRow + 2, cellTab].Text = " "; // cell with first text row
                table.Cells[cellRow + 3, cellTab].Text = " "; // cell with second text row
            }
        }

        /// <summary>
        /// Frames and colours a block of rows starting at row. Cuvettes get 5 rows with bold sides,
        /// plates get 2 rows with thin borders. Strike-through for a disabled or saturated result
        /// is applied to the first row only. With drawBorder false, only the strike-through step
        /// runs.
        /// </summary>
        private void SetStyle(RenderTable table, int row, int cell, SampleType sampleType, Results result = null, Color backColor = new Color(), bool useCustomBackColor = false, bool drawBorder = true)
        {
            int styleNumber = 0;
            if (drawBorder)
            {

                if (_cuvette)
                {
                    styleNumber = 5;
                }
                else
                {
                    styleNumber = 2;
                }

                // For plates, row 0 gets the top border and row 1 gets the bottom border. For
                // cuvettes, rows 0 and 4 get the top and bottom styles and rows 1 to 3 get the
                // middle style.
                for (int countStyle = 0; countStyle < styleNumber; countStyle++)
                {
                    BorderStyle borderStyle = BorderStyle.Middle;
                    if (_cuvette)
                    {
                        // styleNumber is 5
                        if (countStyle == 0)
                        {
                            borderStyle = BorderStyle.CuvetteTop;
                        }
                        else if (countStyle == styleNumber - 1)
                        {
                            borderStyle = BorderStyle.CuvetteBottom;
                        }
                        else
                        {
                            borderStyle = BorderStyle.CuvetteMiddle;
                        }
                    }
                    else
                    {
                        // styleNumber is 2
                        if (countStyle == 0)
                        {
                            borderStyle = BorderStyle.Top;
                        }
                        else if (countStyle == styleNumber - 1)
                        {
                            borderStyle = BorderStyle.Bottom;
                        }
                        else
                        {
                            borderStyle = BorderStyle.Middle;
                        }
                    }

                    // Font size is set per row only when borders are drawn.
                    SetFontSize(table, TextType.Cell, row + countStyle, cell);

                    //Sets empty cell border
                    switch (borderStyle)
                    {
                        case BorderStyle.CuvetteTop:
                            // The cuvette top row has bold sides and a thin bottom line, and it is
                            // skipped for background colour below.
                            table.Cells[row + countStyle, cell].Style.Borders.Left = LineDef.DefaultBold;
                            table.Cells[row + countStyle, cell].Style.Borders.Right = LineDef.DefaultBold;
                            table.Cells[row + countStyle, cell].Style.Borders.Bottom = LineDef.Default;
                            break;
                        case BorderStyle.CuvetteMiddle:
                            table.Cells[row + countStyle, cell].Style.Borders.Left = LineDef.DefaultBold;
                            table.Cells[row + countStyle, cell].Style.Borders.Right = LineDef.DefaultBold;
                            break;
                        case BorderStyle.CuvetteBottom:
                            table.Cells[row + countStyle, cell].Style.Borders.Bottom = LineDef.DefaultBold;
                            table.Cells[row + countStyle, cell].Style.Borders.Left = LineDef.DefaultBold;
                            table.Cells[row + countStyle, cell].Style.Borders.Right = LineDef.DefaultBold;
                            break;
                        case BorderStyle.Top:
                            table.Cells[row + countStyle, cell].Style.Borders.Top = LineDef.Default;
                            table.Cells[row + countStyle, cell].Style.Borders.Left = LineDef.Default;
                            table.Cells[row + countStyle, cell].Style.Borders.Right = LineDef.Default;
                            break;
                        case BorderStyle.Middle:
                            table.Cells[row + countStyle, cell].Style.Borders.Left = LineDef.Default;
                            table.Cells[row + countStyle, cell].Style.Borders.Right = LineDef.Default;
                            break;
                        case BorderStyle.Bottom:
                            table.Cells[row + countStyle, cell].Style.Borders.Bottom = LineDef.Default;
                            table.Cells[row + countStyle, cell].Style.Borders.Left = LineDef.Default;
                            table.Cells[row + countStyle, cell].Style.Borders.Right = LineDef.Default;
                            break;
                        default:
                            break;
                    }

                    //Sets cell background color with correct alpha
                    if (borderStyle != BorderStyle.CuvetteTop && sampleType != SampleType.Empty)
                    {
                        // Empty samples and the cuvette top row keep no background. Otherwise the
                        // custom colour is used, or the sample type's light colour.
                        if (useCustomBackColor)
                        {
                            table.Cells[row + countStyle, cell].Style.BackColor =
                            Color.FromArgb(backColor.A, backColor.R, backColor.G, backColor.B);
                        }
                        else
                        {
                            var cellColor = Helpers.GetLightSampleColor(sampleType);
                            table.Cells[row + countStyle, cell].Style.BackColor = Color.FromArgb(cellColor.A, cellColor.R, cellColor.G, cellColor.B);
                        }
                    }
                }
            }
            // A disabled result is greyed out and struck through. A saturated result stays black
            // and struck through. Disabled takes precedence.
            if (result != null)
            {
                //mark text of result as strikedthrough if is disabled
                if (result.Disabled)
                {
                    table.Cells[row, cell].Style.FontStrikeout = true;
                    table.Cells[row, cell].Style.TextColor = Color.FromRgb(129, 128, 129);
                }
                else if (result.Saturated)
                {
                    table.Cells[row, cell].Style.FontStrikeout = true;
                    table.Cells[row, cell].Style.TextColor = Color.FromRgb(0, 0, 0);
                }
            }
        }

        /// <summary>
        /// Picks font size, and line spacing for cells, from the plate's well count. Well counts
        /// not listed get no size. Cuvette text uses fixed sizes.
        /// </summary>
        private void SetFontSize(RenderTable table, TextType textType, int row, int cell)
        {
            if (!_cuvette)
            {
                switch (textType)
                {
                    case TextType.Title:
                    case TextType.Coordinate:
                        // Title and coordinate text get 12, 10 or 6 points by plate density.
                        switch (_plateWellCount)
                        {
                            case 6:
                            case 12:
                            case 24:
                                table.Cells[row, cell].Style.FontSize = 12f;
                                break;
                            case 48:
                            case 17:
                            case 96:
                                table.Cells[row, cell].Style.FontSize = 10f;
                                break;
                            case 384:
                            case 1536:
                                table.Cells[row, cell].Style.FontSize = 6f;
                                break;
                        }
                        break;
                    case TextType.Cell:
                        switch (_plateWellCount)
                        {
                            case 6:
                            case 12:
                                table.Cells[row, cell].Style.FontSize = 11f;
                                table.Cells[row, cell].Style.LineSpacing = 95f;
                                break;
                            case 24:
                                table.Cells[row, cell].Style.FontSize = 10f;
                                table.Cells[row, cell].Style.LineSpacing = 90f;
                                break;
                            case 48:
                                table.Cells[row, cell].Style.FontSize = 9f;
                                table.Cells[row, cell].Style.LineSpacing = 85f;
                                break;
                            case 96:
                            case 17:
                                table.Cells[row, cell].Style.FontSize = 7f;
                                table.Cells[row, cell].Style.LineSpacing = 73f;
                                break;
                            case 384:
                            case 1536:
                                table.Cells[row, cell].Style.FontSize = 5f;
                                table.Cells[row, cell].Style.LineSpacing = 75f;
                                break;
                            default:
                                break;
                        }
                        break;
                }
            }
            else
            {
                if (textType == TextType.Cell)
                {
                    table.Cells[row, cell].Style.FontSize = 8f;
                }
                else
                {
                    table.Cells[row, cell].Style.FontSize = 10f;
                }

                // In cuvette mode, line spacing is set for every text type.
                table.Cells[row, cell].Style.LineSpacing = 83f;
            }
        }

        /// <summary>
        /// Maximum characters for sample names and cuvette labels passed to Truncate. Denser plates
        /// get shorter labels.
        /// </summary>
        private int StringMaxWidth()
        {
            int labelWidth;
            if (_cuvette)
            {
                labelWidth = 25;
            }
            else
            {
                switch (_plateWellCount)
                {
                    case 6:
                        labelWidth = 70;
                        break;
                    case 12:
                        labelWidth = 32;
                        break;
                    case 24:
                        labelWidth = 25;
                        break;
                    case 48:
                    case 17:
                    case 96:
                        labelWidth = 20;
                        break;
                    case 384:
                    case 1536:
                        labelWidth = 8;
                        break;
                    default:
                        // Any well count not listed gives a width of 0.
                        labelWidth = 0;
                        break;
                }
            }
            return labelWidth;
        }

        /// <summary>
        /// Widens header cells over 3 columns on normal plates above 6 wells, or over 5 columns on
        /// 1536-well quarters. Plates with 6 or fewer wells get no span.
        /// </summary>
        private void SpanCell(RenderTable table, int row, int tab)
        {
            if (_plateWellCount > 6 && !_bigLayout)
            {
                table.Cells[row, tab].SpanCols = 3;
            }
            else if (_bigLayout)
            {
                table.Cells[row, tab].SpanCols = 5;
            }
        }

        /// <summary>
        /// Row roles used by SetStyle. The plain styles are for 2-row plate cells and the cuvette
        /// styles are for 5-row cuvette frames.
        /// </summary>
        private enum BorderStyle
        {
            Top,
            Middle,
            Bottom,
            CuvetteTop,
            CuvetteMiddle,
            CuvetteBottom
        }

        /// <summary>
        /// Kinds of text for SetFontSize. Title and Coordinate share sizes, and Cell also sets line
        /// spacing.
        /// </summary>
        private enum TextType
        {
            Title,
            Coordinate,
            Cell
        }
    }
}
