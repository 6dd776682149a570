/*
 * Writes result values and styles into one of three report backends picked at construction: a C1
 * XLSheet, an EPPlus worksheet, or a C1 preview RenderTable. It also extracts, sorts and
 * column-maps the result rows that feed those writes. The WriteExport and WriteSummaryExport
 * methods parse numeric strings so spreadsheets receive numbers with a decimal format. On the
 * table path they shift rows by StartRow and columns by StartCol, and wrap wide rows into blocks
 * labelled from TitleCol, properties that callers set. Styling goes through the instance SetStyle,
 * which dispatches to one of three static overloads and can spread a style across a row.
 * Spreadsheet values pass through InsertData or InsertWorksheetData, which keep a bounding box of
 * written cells, while ExtractSortingXmlData reads saved grid settings into column info and a sort
 * field for SortList.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Media;
using System.Xml.Linq;

using C1.WPF.Excel;

using OfficeOpenXml;
using OfficeOpenXml.Style;

using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Calculations;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.Domain.Resources;
using Brimerel.MIP.Reader.ResultDataStructures;

using Color = System.Windows.Media.Color;

namespace Brimerel.MIP.Reader.Reporting.Results
{
    /// <summary>
    /// Base class containing common handlers
    /// </summary>
    public class ResultBase
    {
        /// <summary>
        /// SortList compares its sortOrder argument to these two strings with CompareTo; for a
        /// recognized field, any other non-empty order string matches neither branch and yields an
        /// empty list.
        /// </summary>
        public const string ASCENDING = "Ascending";
        public const string DESCENDING = "Descending";

        /// <summary>
        /// The backends honour different subsets: both spreadsheet overloads of SetStyle handle
        /// AlignCenter, AlignRight, VerticalLine and BorderAll, the RenderTable overload handles
        /// VerticalLine, BorderAll and the four light-border values, and None and Transparent
        /// change nothing in any of them.
        /// </summary>
        public enum StyleType
        {
            None,
            AlignCenter,
            AlignRight,
            Transparent,
            VerticalLine,
            BorderAll,
            BorderAllLight,
            BorderTopRightBottomLight,
            BorderLeftRightBottomLight,
            BorderRightBottomLight
        }

        /// <summary>
        /// Line makes the instance SetStyle repeat the style from column 0 across the row, but only
        /// when Saturation, Disabled or Extrapolated is set; otherwise Line behaves like Cell.
        /// </summary>
        public enum StyleScope
        {
            Cell,
            Line
        }

        /// <summary>
        /// Formatting request handed to SetStyle. Disabled takes precedence over Saturation because
        /// they are tested with else-if, and Extrapolated adds italics on top of either. Bold and
        /// FontSize are read only by the RenderTable overload.
        /// </summary>
        public class StyleData
        {
            #region Constructor

            public StyleData()
            {
                StyleType = StyleType.None;
                StyleScope = StyleScope.Cell;
                // Bold and FontSize are not set here and keep false and 0; a FontSize of 0 tells
                // the RenderTable overload to leave the cell's font size alone.
                IsBackColor = IsFontColor = Extrapolated = Disabled = Saturation = false;
                // new Color() equals default(Color), which the EPPlus overload treats as no fill
                // even when IsBackColor is true.
                FontColor = BackColor = new Color();
            }

            #endregion//Constructor

            #region Properties

            public StyleType StyleType
            {
                get;
                set;
            }

            public StyleScope StyleScope
            {
                get;
                set;
            }

            /// <summary>
            /// Marks a saturated reading: every backend strikes the text through and colours it
            /// black, unless Disabled is also set.
            /// </summary>
            public bool Saturation
            {
                get;
                set;
            }

            /// <summary>
            /// Disabled text is struck through and drawn grey (0x81, 0x80, 0x81) in every backend,
            /// overriding any FontColor.
            /// </summary>
            public bool Disabled
            {
                get;
                set;
            }

            /// <summary>
            /// Rendered in italics in every backend, combined with whatever font the other flags
            /// chose.
            /// </summary>
            public bool Extrapolated
            {
                get;
                set;
            }

            /// <summary>
            /// Gates BackColor; without it all three overloads ignore BackColor.
            /// </summary>
            public bool IsBackColor
            {
                get;
                set;
            }

            /// <summary>
            /// Gates FontColor; the Disabled and Saturation colours are applied later in each
            /// overload and win over it.
            /// </summary>
            public bool IsFontColor
            {
                get;
                set;
            }

            public bool Bold
            {
                get;
                set;
            }

            public Color BackColor
            {
                get;
                set;
            }

            public Color FontColor
            {
                get;
                set;
            }

            public int FontSize
            {
                get;
                set;
            }

            #endregion//Properties
        }

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="target">Reporting block (XLSheet, ExcelWorksheet or C1Report RenderTable)</param>
        /// <param name="pdfWordWrap">Pdf word wrap</param>
        /// <param name="pdfLineLength">Pdf line length</param>
        public ResultBase(object target, Boolean pdfWordWrap = true, int pdfLineLength = 15)
        {
            // The runtime type of the target picks the backend. Only one of Sheet, Worksheet and Table
            // is set, and a target of any other type leaves all three null, so every write then
            // does nothing.
            if (target != null)
            {
                if (target is XLSheet)
                {
                    Sheet = target as XLSheet;
                }
                else if (target is ExcelWorksheet)
                {
                    Worksheet = target as ExcelWorksheet;
                }
                else if (target is C1.C1Preview.RenderTable)
                {
                    Table = target as C1.C1Preview.RenderTable;
                }
            }
            // The title lists start empty, which keeps the table path from wrapping into blocks
            // until a caller fills TitleCol.
            TitleCol = new List<string>();
            TitleCol2 = new List<string>();
            PdfWordWrap = pdfWordWrap;
            PdfMaxLineLength = pdfLineLength;
            ColToLeft = false;
            // A table write whose shifted column reaches this value is moved into a further block
            // of rows; see WriteExport.
            TabsPerRow = 7;
            // -1 marks an edge as not yet known; UpdateMosts takes the first written cell for all
            // four.
            RowTopmost = -1;
            RowBottommost = -1;
            ColLeftmost = -1;
            ColRightmost = -1;
            // Although the property is static, each construction replaces it with a new StyleData
            // that only sets a red font colour, so all instances share the most recently created
            // one.
            ErrorStyle = new StyleData() { IsFontColor = true, FontColor = Colors.Red };
        }

        #endregion//Constructors

        #region Properties

        public static StyleData ErrorStyle
        {
            get;
            private set;
        }

        public XLSheet Sheet
        {
            get;
            set;
        }

        /// <summary>
        /// The EPPlus worksheet.
        /// </summary>
        public ExcelWorksheet Worksheet
        {
            get;
            set;
        }

        public C1.C1Preview.RenderTable Table
        {
            get;
            set;
        }

        /// <summary>
        /// Row labels for the table path: in WriteExport, entry row - StartRowIndex goes into
        /// column 0 of each wrapped block, and the list's length sets how many rows a block is
        /// pushed down.
        /// </summary>
        public List<String> TitleCol { get; set; }

        /// <summary>
        /// Second label column, read only by WriteSummaryExport, which writes it into table column
        /// 1.
        /// </summary>
        public List<String> TitleCol2 { get; set; }

        /// <summary>
        /// One-shot flag: the next table write records its own column as StartCol and clears the
        /// flag, so that column lands in table column 0.
        /// </summary>
        public bool ColToLeft { get; set; }

        /// <summary>
        /// Subtracted from every caller column on the table path; spreadsheet writes ignore it.
        /// </summary>
        public int StartCol { get; set; }

        /// <summary>
        /// Added to every caller row on the table path, so writes can land below rows already in
        /// the table; UpdateStartRow sets it to the table's row count.
        /// </summary>
        public int StartRow { get; set; }

        /// <summary>
        /// Width of the first block in WriteExport; column 0 of each later block holds a title, so
        /// later blocks carry TabsPerRow - 1 data columns.
        /// </summary>
        public int TabsPerRow { get; set; }

        /// <summary>
        /// The caller row that corresponds to TitleCol[0]; title lookups subtract it from the row
        /// number.
        /// </summary>
        public int StartRowIndex { get; set; }

        /// <summary>
        /// Class-wide switch: WriteExport wraps only when this and its own pdfWordWrap argument are
        /// both true, while WriteSummaryExport checks only this.
        /// </summary>
        public bool PdfWordWrap
        {
            get;
            set;
        }

        /// <summary>
        /// Values longer than this many characters are passed to ExportHelper.TruncateWithBreaks
        /// before they go into the table.
        /// </summary>
        public int PdfMaxLineLength
        {
            get;
            set;
        }

        /// <summary>
        /// These four form the bounding box of cells written through InsertData and
        /// InsertWorksheetData; each is -1 until the first write, and table writes do not move
        /// them.
        /// </summary>
        public int RowTopmost
        {
            get;
            private set;
        }

        public int RowBottommost
        {
            get;
            private set;
        }

        public int ColLeftmost
        {
            get;
            private set;
        }

        public int ColRightmost
        {
            get;
            private set;
        }

        #endregion//Properties

        #region Public static methods

        /// <summary>
        /// Works on the cell's existing XLStyle when there is one, otherwise on a new style of the
        /// same workbook, and assigns it back at the end. Fonts are layered: an IsFontColor font
        /// first, then a Disabled or Saturation font replaces it whole, dropping that colour, and
        /// last Extrapolated rebuilds the current font as italic.
        /// </summary>
        public static void SetStyle(XLSheet sheet, int row, int col, StyleData styleData)
        {
            var style = sheet[row, col].Style ?? new XLStyle(sheet.Book);
            if (styleData.IsBackColor)
            {
                style.BackColor = styleData.BackColor;
            }

            switch (styleData.StyleType)
            {
                case StyleType.AlignCenter:
                    style.AlignHorz = XLAlignHorzEnum.Center;
                    break;
                case StyleType.AlignRight:
                    style.AlignHorz = XLAlignHorzEnum.Right;
                    break;
                case StyleType.VerticalLine:
                    style.BorderRight = XLLineStyleEnum.Thin;
                    break;
                case StyleType.BorderAll:
                    style.BorderBottom = XLLineStyleEnum.Thin;
                    style.BorderTop = XLLineStyleEnum.Thin;
                    style.BorderRight = XLLineStyleEnum.Thin;
                    style.BorderLeft = XLLineStyleEnum.Thin;
                    style.AlignHorz = XLAlignHorzEnum.Right;
                    break;
                default:
                    break;
            }

            // Arial 10 in FontColor; built on every call but used only when IsFontColor is set.
            var font = new XLFont("Arial", 10, styleData.FontColor);
            if (styleData.IsFontColor)
            {
                style.Font = font;
            }

            // Both fonts are Arial 10, struck out and neither bold nor italic, matching the
            // argument order used for the italic copy below; they differ only in colour, grey for
            // Disabled and black for Saturation.
            var strickeOutFontDisabled = new XLFont("Arial", 10, false, false, true, XLFontScript.Normal, XLUnderlineStyle.None, Color.FromRgb(0x81, 0x80, 0x81));
            var strickeOutFontSaturated = new XLFont("Arial", 10, false, false, true, XLFontScript.Normal, XLUnderlineStyle.None, Color.FromRgb(0x00, 0x00, 0x00));

            if (styleData.Disabled)
            {
                style.Font = strickeOutFontDisabled;
            }
            else if (styleData.Saturation)
            {
                style.Font = strickeOutFontSaturated;
            }
            if (styleData.Extrapolated)
            {
                // The font is rebuilt rather than edited: every property of the current font is
                // copied and only italic is set to true.
                var italicFontMap = new XLFont(style.Font.FontName, style.Font.FontSize, style.Font.Bold, true, style.Font.Strikeout, style.Font.Script, style.Font.Underline, style.Font.Color);
                style.Font = italicFontMap;
            }
            // This assignment attaches a newly created style to the cell; when the cell already
            // had a style, the same object is stored again.
            sheet[row, col].Style = style;
        }

        /// <summary>
        /// Edits the range's style in place, so nothing is written back. Unlike the XLSheet
        /// overload, it resets the font to Arial 10 on every call, even with no font flag set. The
        /// Disabled or Saturation colour is applied after FontColor and overwrites it.
        /// </summary>
        public static void SetStyle(ExcelRange cell, StyleData styleData)
        {
            switch (styleData.StyleType)
            {
                case StyleType.AlignCenter:
                    cell.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    break;
                case StyleType.AlignRight:
                    cell.Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                    break;
                case StyleType.VerticalLine:
                    cell.Style.Border.Right.Style = ExcelBorderStyle.Thin;
                    break;
                case StyleType.BorderAll:
                    cell.Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                    cell.Style.Border.Top.Style = ExcelBorderStyle.Thin;
                    cell.Style.Border.Right.Style = ExcelBorderStyle.Thin;
                    cell.Style.Border.Left.Style = ExcelBorderStyle.Thin;
                    cell.Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                    break;
                default:
                    break;
            }
            cell.Style.Font.Name = "Arial";
            cell.Style.Font.Size = 10;
            if (styleData.IsFontColor)
            {
                // EPPlus SetColor takes a System.Drawing colour, so the WPF colour goes through
                // DrawingColorFromMediaColor first.
                cell.Style.Font.Color.SetColor(styleData.FontColor.DrawingColorFromMediaColor());
            }
            if (styleData.Disabled)
            {
                cell.Style.Font.Strike = true;
                cell.Style.Font.Color.SetColor(Color.FromRgb(0x81, 0x80, 0x81).DrawingColorFromMediaColor());
            }
            else if (styleData.Saturation)
            {
                cell.Style.Font.Strike = true;
                cell.Style.Font.Color.SetColor(Color.FromRgb(0x00, 0x00, 0x00).DrawingColorFromMediaColor());
            }
            if (styleData.Extrapolated)
            {
                cell.Style.Font.Italic = true;
            }
            if (styleData.IsBackColor)
            {
                var c = styleData.BackColor;
                // A default(Color) background, as the StyleData constructor sets, leaves the fill
                // untouched even with IsBackColor set.
                if (!c.Equals(default(Color)))
                {
                    // The solid pattern is set before the colour because EPPlus needs a fill
                    // pattern for a background colour to apply.
                    cell.Style.Fill.PatternType = ExcelFillStyle.Solid;
                    cell.Style.Fill.BackgroundColor.SetColor(styleData.BackColor.DrawingColorFromMediaColor());
                }
            }
        }

        /// <summary>
        /// Writes straight into the cell's RenderTable style. Colours are set first so the Disabled
        /// and Saturation branches can override the text colour afterwards, and a nonzero FontSize
        /// is the only way this overload changes the size.
        /// </summary>
        public static void SetStyle(C1.C1Preview.RenderTable table, int row, int tab, StyleData styleData)
        {
            // Light grey line at the default line width, shared by the four light-border cases.
            var light = new C1.C1Preview.LineDef(C1.C1Preview.Unit.LineWidth, Color.FromRgb(200, 200, 200));
            if (styleData.IsFontColor)
            {
                table.Cells[row, tab].Style.TextColor = styleData.FontColor;
            }
            if (styleData.IsBackColor)
            {
                table.Cells[row, tab].Style.BackColor = styleData.BackColor;
            }
            switch (styleData.StyleType)
            {
                case StyleType.VerticalLine:
                    table.Cells[row, tab].Style.Borders.Right = C1.C1Preview.LineDef.Default;
                    break;
                case StyleType.BorderAll:
                    table.Cells[row, tab].Style.Borders.Bottom = C1.C1Preview.LineDef.Default;
                    table.Cells[row, tab].Style.Borders.Top = C1.C1Preview.LineDef.Default;
                    table.Cells[row, tab].Style.Borders.Right = C1.C1Preview.LineDef.Default;
                    table.Cells[row, tab].Style.Borders.Left = C1.C1Preview.LineDef.Default;
                    // The spreadsheet overloads right-align BorderAll cells; the table centres
                    // them both ways.
                    table.Cells[row, tab].Style.TextAlignVert = C1.C1Preview.AlignVertEnum.Center;
                    table.Cells[row, tab].Style.TextAlignHorz = C1.C1Preview.AlignHorzEnum.Center;
                    break;
                case StyleType.BorderAllLight:
                    table.Cells[row, tab].Style.Borders.Bottom = light;
                    table.Cells[row, tab].Style.Borders.Top = light;
                    table.Cells[row, tab].Style.Borders.Right = light;
                    table.Cells[row, tab].Style.Borders.Left = light;
                    break;
                case StyleType.BorderLeftRightBottomLight:
                    table.Cells[row, tab].Style.Borders.Bottom = light;
                    table.Cells[row, tab].Style.Borders.Right = light;
                    table.Cells[row, tab].Style.Borders.Left = light;
                    break;
                case StyleType.BorderTopRightBottomLight:
                    table.Cells[row, tab].Style.Borders.Bottom = light;
                    table.Cells[row, tab].Style.Borders.Top = light;
                    table.Cells[row, tab].Style.Borders.Right = light;
                    break;
                case StyleType.BorderRightBottomLight:
                    table.Cells[row, tab].Style.Borders.Bottom = light;
                    table.Cells[row, tab].Style.Borders.Right = light;
                    break;
                default:
                    break;
            }
            if (styleData.Disabled)
            {
                table.Cells[row, tab].Style.FontStrikeout = true;
                table.Cells[row, tab].Style.TextColor = Color.FromRgb(0x81, 0x80, 0x81);
            }
            else if (styleData.Saturation)
            {
                table.Cells[row, tab].Style.FontStrikeout = true;
                table.Cells[row, tab].Style.TextColor = Color.FromRgb(0x00, 0x00, 0x00);
            }
            if (styleData.Extrapolated)
            {
                table.Cells[row, tab].Style.FontItalic = true;
            }
            // Unconditional: a style with Bold false clears bold set earlier, such as the bold
            // WriteSummaryExport gives header cells just before it applies its style.
            table.Cells[row, tab].Style.FontBold = styleData.Bold;
            if (styleData.FontSize != 0)
            {
                table.Cells[row, tab].Style.FontSize = styleData.FontSize;
            }
        }
        #endregion//Public static methods

        #region Public methods

        /// <summary>
        /// Returns false and leaves StartRow alone for spreadsheet backends; for a table, later
        /// writes start at the first row after those it already holds.
        /// </summary>
        public Boolean UpdateStartRow()
        {
            if (Table == null)
            {
                return false;
            }
            StartRow = Table.Rows.Count;
            return true;
        }

        /// <summary>
        /// Writes one value with a caller-chosen decimal count to whichever backend is set. A null
        /// value writes and styles nothing. decimalCount -1 skips number formatting; any other
        /// count builds the format, e.g. 3 gives "0.000". onlyToExcel suppresses only the table
        /// write.
        /// </summary>
        public void WriteExport(int row, int col, String value, int decimalCount, StyleData styleData = null,
            Boolean whiteSpacePrefix = true, Boolean onlyToExcel = false, int spanRows = 0, Boolean pdfWordWrap = true, StepType pdfStepTypeToIcon = StepType.None)
        {
            if (value == null)
            {
                return;
            }

            if (Sheet != null)
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    double res;
                    // Spaces are stripped only for parsing, so digits grouped with spaces still
                    // parse. A value equal to Reporting.NaN stays text even if it would parse.
                    // Numbers are stored as double, text as given.
                    if (Double.TryParse(value.Replace(" ", string.Empty), NumberStyles.Any, ExportHelper.NumberFormat, out res) && string.Compare(value, Reporting.NaN) != 0)
                    {
                        InsertData(row, col, res);
                    }
                    else
                    {
                        InsertData(row, col, value);
                    }
                    // A fresh style replaces whatever style the cell had. The number format must
                    // be set before styleData, because SetStyle builds on the cell's current style
                    // and keeps this format. Values containing an uppercase 'E' get no format, so
                    // scientific notation is kept.
                    var style = new XLStyle(Sheet.Book);
                    if ((decimalCount != -1) && (!value.Contains('E')))
                    {

                        style.Format = GetDecimalStringFormat(decimalCount);
                    }
                    Sheet[row, col].Style = style;
                }

                // For whitespace-only values the data write is skipped, but styleData is still
                // applied.
                if (styleData != null)
                {
                    SetStyle(row, col, styleData);
                }
            }
            else if (Worksheet != null)
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    double res;
                    if (Double.TryParse(value.Replace(" ", string.Empty), NumberStyles.Any, ExportHelper.NumberFormat, out res) && string.Compare(value, Reporting.NaN) != 0)
                    {
                        InsertWorksheetData(row, col, res);
                    }
                    else
                    {
                        InsertWorksheetData(row, col, value);
                    }
                    // EPPlus keeps the cell's other style settings; only the number format is set
                    // here.
                    var cell = Worksheet.Cells[row, col];
                    if ((decimalCount != -1) && (!value.Contains('E')))
                    {
                        cell.Style.Numberformat.Format = GetDecimalStringFormat(decimalCount);
                    }
                }

                if (styleData != null)
                {
                    SetStyle(Worksheet.Cells[row, col], styleData);
                }
            }
            else if ((Table != null) && (!onlyToExcel))
            {
                if (ColToLeft)
                {
                    StartCol = col;
                    ColToLeft = false;
                }
                // Table coordinates: the caller's column is made relative to StartCol and the row
                // is pushed down by StartRow.
                int actualCol = col - StartCol;
                int actualRow = row + StartRow;
                String pdfValue = string.Empty;
                // The broken text is what gets written and what the blank tests below check.
                if ((value.Length > PdfMaxLineLength) && PdfWordWrap && pdfWordWrap)
                {
                    pdfValue = ExportHelper.TruncateWithBreaks(value, PdfMaxLineLength, false, true);
                }
                else
                {
                    pdfValue = value;
                }
                // Wrapping into blocks happens only with titles present and non-blank text;
                // otherwise the cell is written at its unshifted position, however far right that
                // is.
                if (TitleCol.Count > 0 && (!string.IsNullOrEmpty(pdfValue.Trim())))
                {
                    int rows = actualCol/TabsPerRow;
                    if (actualCol >= TabsPerRow)
                    {
                        int tabsPerRow = TabsPerRow - 1;
                        // Worked example with TabsPerRow 7 and three titles: shifted column 7
                        // gives rowDivider 1, so it lands in column 1, 3 * 1 + 1 = 4 rows down.
                        // Column 12 gives 1 and column 6; column 13 gives 2, column 1 and 7 rows
                        // down. Later blocks therefore hold columns 1 to 6.
                        int rowDivider = (actualCol - 1) / tabsPerRow;
                        actualCol -= rowDivider * tabsPerRow;
                        actualRow += (TitleCol.Count * rowDivider) + 1;
                        // The title for this block row is TitleCol[row - StartRowIndex]; on the
                        // row of the last title the value gets a trailing line break and space,
                        // adding an extra line to the written text.
                        int titleRowIndex = row - StartRowIndex;
                        
                        if(titleRowIndex == TitleCol.Count -1)
                        {
                            pdfValue = pdfValue + "\n ";                            
                        }
                        
                        if (TitleCol.Count > titleRowIndex)
                        {
                            // The title is written only when column 0 of the block row is still
                            // blank, so an existing label is kept.
                            if (string.IsNullOrEmpty(Table.Cells[actualRow, 0].Text.Trim()))
                            {
                                Table.Cells[actualRow, 0].Text = whiteSpacePrefix ? "  " + TitleCol[titleRowIndex] : TitleCol[titleRowIndex];
                            }
                            // if the sample/test name occupies more than a single row then the data row will be spanned across them.
                            if (spanRows > 0)
                            {
                                Table.Cells[actualRow, 0].SpanCols = spanRows;
                            }
                        }
                        else if (styleData != null)
                        {
                            // Rows past the last title get no label; their column-0 cell only
                            // receives styleData.
                            SetStyle(actualRow, 0, styleData);
                        }
                    }
                }
                if (pdfStepTypeToIcon != StepType.None)
                {
                    // A step type without an icon gets an empty icon cell.
                    var iconImageFromResource = ExportHelper.GetStepIcon(pdfStepTypeToIcon);
                    // The icon takes the computed cell and the value moves one column to the
                    // right.
                    Table.Cells[actualRow, actualCol].Image = (Image)iconImageFromResource;
                    ++actualCol;
                }

                // Text goes only into a blank cell, so the first write to a table cell wins; later
                // values for the same cell are dropped, but their styleData is still applied
                // below.
                if (string.IsNullOrEmpty(Table.Cells[actualRow, actualCol].Text.Trim()))
                {
                    Table.Cells[actualRow, actualCol].Text = whiteSpacePrefix ? "  " + pdfValue : pdfValue;
                }

                // if the sample/test name occupies more than a single row then the data row will be spanned across them.
                if (spanRows > 0)
                {
                    // spanRows is applied as a column span of the value cell.
                    Table.Cells[actualRow, actualCol].SpanCols = spanRows;
                }

                if (styleData != null)
                {
                    SetStyle(actualRow, actualCol, styleData);
                }
            }
        }

        /// <summary>
        /// Like the other WriteExport, but the decimal format comes from the value itself, and text
        /// never overwrites a non-empty spreadsheet cell. A null value does nothing; a
        /// whitespace-only value fails to parse and is written as text only into an empty cell.
        /// </summary>
        public void WriteExport(int row, int tab, String value, StyleData styleData = null,
            Boolean whiteSpacePrefix = true, Boolean onlyToExcel = false, int spanCols = 0, Boolean pdfWordWrap = true, StepType pdfStepTypeToIcon = StepType.None)
        {
            if (value == null)
            {
                return;
            }

            if (Sheet != null)
            {
                double res;
                if (Double.TryParse(value.Replace(" ", string.Empty), NumberStyles.Any, ExportHelper.NumberFormat, out res) && string.Compare(value, Reporting.NaN) != 0)
                {
                    // Whole numbers are stored as Int64 so they show without decimals;
                    // Convert.ToInt64 throws for values outside its range, e.g. 1e20, and those
                    // are stored as double.
                    if (res % 1 == 0)
                    {
                        try
                        {
                            var intValue = Convert.ToInt64(res);
                            InsertData(row, tab, intValue);
                        }
                        catch (Exception)
                        {
                            InsertData(row, tab, res);
                        }
                    }
                    else
                    {
                        InsertData(row, tab, res);
                    }
                    var style = new XLStyle(Sheet.Book);
                    // Only fractional values get a format, with as many decimals as
                    // ResultFormatter.CountDecimalDigits finds in the value's decimal text; whole
                    // numbers keep the fresh, unformatted style.
                    if ((res % 1 != 0) && (!value.Contains('E')))
                    {
                        style.Format = GetDecimalStringFormat(ResultFormatter.CountDecimalDigits(Convert.ToDecimal(res).ToString(), 0));
                    }
                    Sheet[row, tab].Style = style;
                }
                else if ((!string.IsNullOrEmpty(value) && (Sheet[row, tab].Value != null && string.IsNullOrEmpty(Sheet[row, tab].Value.ToString())))
                         || Sheet[row, tab].Value == null)
                {
                    // Text goes in only when the cell has no value or an empty-string value, so an
                    // earlier value in the cell is kept.
                    InsertData(row, tab, value);
                }

                if (styleData != null)
                {
                    SetStyle(row, tab, styleData);
                }
            }
            else if (Worksheet != null)
            {
                double res;
                if (Double.TryParse(value.Replace(" ", string.Empty), NumberStyles.Any, ExportHelper.NumberFormat, out res) && string.Compare(value, Reporting.NaN) != 0)
                {
                    if (res % 1 == 0)
                    {
                        try
                        {
                            var intValue = Convert.ToInt64(res);
                            InsertWorksheetData(row, tab, intValue);
                        }
                        catch (Exception)
                        {
                            InsertWorksheetData(row, tab, res);
                        }
                    }
                    else
                    {
                        InsertWorksheetData(row, tab, res);
                    }
                    if ((res % 1 != 0) && (!value.Contains('E')))
                    {
                        Worksheet.Cells[row, tab].Style.Numberformat.Format = GetDecimalStringFormat(ResultFormatter.CountDecimalDigits(Convert.ToDecimal(res).ToString(), 0));
                    }
                }
                else if ((!string.IsNullOrEmpty(value) && (Worksheet.Cells[row, tab].Value != null && string.IsNullOrEmpty(Worksheet.Cells[row, tab].Value.ToString())))
                         || Worksheet.Cells[row, tab].Value == null)
                {
                    InsertWorksheetData(row, tab, value);
                }

                if (styleData != null)
                {
                    SetStyle(Worksheet.Cells[row, tab], styleData);
                }
            }
            else if ((Table != null) && (!onlyToExcel))
            {
                if (ColToLeft)
                {
                    StartCol = tab;
                    ColToLeft = false;
                }
                int actualCol = tab - StartCol;
                int actualRow = row + StartRow;
                String pdfValue = string.Empty;
                if ((value.Length > PdfMaxLineLength) && PdfWordWrap && pdfWordWrap)
                {
                    pdfValue = ExportHelper.TruncateWithBreaks(value, PdfMaxLineLength, false, true);
                }
                else
                {
                    pdfValue = value;
                }

                // When the original, unwrapped value equals the last title under CompareTo, the
                // written text gets a trailing line break and space.
                if (TitleCol.Count > 0 && (!string.IsNullOrEmpty(TitleCol.Last().Trim())))
                {
                    if (TitleCol.Last().CompareTo(value) == 0)
                    {
                        pdfValue = pdfValue + "\n ";   
                    }
                }

                if (TitleCol.Count > 0 && (!string.IsNullOrEmpty(pdfValue.Trim())))
                {
                    int rows = actualCol / TabsPerRow;
                    // Same block arithmetic as the other WriteExport, e.g. column 7 of a 7-wide
                    // row goes to column 1 one block down; only the title handling differs.
                    if (actualCol >= TabsPerRow)
                    {
                        int tabsPerRow = TabsPerRow - 1;
                        int rowDivider = (actualCol - 1) / tabsPerRow;
                        actualCol -= rowDivider * tabsPerRow;
                        actualRow += (TitleCol.Count * rowDivider) + 1;
                        int titleRowIndex = row - StartRowIndex;
                        if (TitleCol.Count > titleRowIndex)
                        {
                            if (string.IsNullOrEmpty(Table.Cells[actualRow, 0].Text.Trim()))
                            {
                                Table.Cells[actualRow, 0].Text = whiteSpacePrefix ? "  " + TitleCol[titleRowIndex] : TitleCol[titleRowIndex];
                                // The first title of each block is bolded when it is written.
                                if (titleRowIndex == 0)
                                {
                                    Table.Cells[actualRow, 0].Style.FontBold = true;
                                }
                            }
                            // if the sample/test name occupies more than a single row then the data row will be spanned across them.
                            if (spanCols > 0)
                            {
                                Table.Cells[actualRow, 0].SpanCols = spanCols;
                            }
                        }
                        else if (styleData != null)
                        {
                            SetStyle(actualRow, 0, styleData);
                        }
                    }
                }

                if (pdfStepTypeToIcon != StepType.None)
                {
                    var iconImageFromResource = ExportHelper.GetStepIcon(pdfStepTypeToIcon);
                    Table.Cells[actualRow, actualCol].Image = (Image)iconImageFromResource;
                    ++actualCol;
                }

                // As in the other overload, only a blank cell receives text, while styleData is
                // applied either way.
                if (string.IsNullOrEmpty(Table.Cells[actualRow, actualCol].Text.Trim()))
                {
                    Table.Cells[actualRow, actualCol].Text = whiteSpacePrefix ? "  " + pdfValue : pdfValue;
                }

                // if the sample/test name occupies more than a single row then the data row will be spanned across them.
                if (spanCols > 0)
                {
                    Table.Cells[actualRow, actualCol].SpanCols = spanCols;
                }

                if (styleData != null)
                {
                    SetStyle(actualRow, actualCol, styleData);
                }
            }
        }

        /// <summary>
        /// Summary-table variant. Spreadsheets get the same number handling as the second
        /// WriteExport, but a blank value skips both the write and the style. The table path uses a
        /// fixed layout with two label columns and writes unconditionally, overwriting earlier
        /// text.
        /// </summary>
        public void WriteSummaryExport(int row, int col, String value, Color color = new Color(), bool header = false, int spanColumns = 0, StyleData style = null)
        {
            if (Sheet != null)
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        double res;
                        if (Double.TryParse(value.Replace(" ", string.Empty), NumberStyles.Any, ExportHelper.NumberFormat, out res) && string.Compare(value, Reporting.NaN) != 0)
                        {
                            if (res % 1 == 0)
                            {
                                try
                                {
                                    var intValue = Convert.ToInt64(res);
                                    InsertData(row, col, intValue);
                                }
                                catch (Exception)
                                {
                                    InsertData(row, col, res);
                                }
                            }
                            else
                            {
                                InsertData(row, col, res);
                            }
                            var sheetStyle = new XLStyle(Sheet.Book);
                            // double.IsNaN guards the decimal format: NaN % 1 is NaN, which
                            // differs from 0, and Convert.ToDecimal throws on NaN.
                            if ((res % 1 != 0) && !double.IsNaN(res) && (!value.Contains('E')))
                            {
                                sheetStyle.Format = GetDecimalStringFormat(ResultFormatter.CountDecimalDigits(Convert.ToDecimal(res).ToString(), 0));
                            }
                            Sheet[row, col].Style = sheetStyle;
                        }
                        else
                        {
                            InsertData(row, col, value);
                        }
                    }
                    if (style != null)
                    {
                        SetStyle(row, col, style);
                    }
                }
            }
            else if (Worksheet != null)
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        double res;
                        if (Double.TryParse(value.Replace(" ", string.Empty), NumberStyles.Any, ExportHelper.NumberFormat, out res) && string.Compare(value, Reporting.NaN) != 0)
                        {
                            if (res % 1 == 0)
                            {
                                try
                                {
                                    var intValue = Convert.ToInt64(res);
                                    InsertWorksheetData(row, col, intValue);
                                }
                                catch (Exception)
                                {
                                    InsertWorksheetData(row, col, res);
                                }
                            }
                            else
                            {
                                InsertWorksheetData(row, col, res);
                            }
                            if ((res % 1 != 0) && !double.IsNaN(res) && (!value.Contains('E')))
                            {
                                Worksheet.Cells[row, col].Style.Numberformat.Format = GetDecimalStringFormat(ResultFormatter.CountDecimalDigits(Convert.ToDecimal(res).ToString(), 0));
                            }
                        }
                        else
                        {
                            InsertWorksheetData(row, col, value);
                        }
                    }
                    if (style != null)
                    {
                        SetStyle(Worksheet.Cells[row, col], style);
                    }
                }
            }
            else if (Table != null)
            {
                if (ColToLeft)
                {
                    StartCol = col;
                    ColToLeft = false;
                }
                int actualCol = col - StartCol;
                int actualRow = row + StartRow;
                String pdfValue = string.Empty;
                // A null value becomes an empty string here, so the table still receives a
                // two-space cell and any styling.
                if (value == null)
                {
                    value = string.Empty;
                }
                // One Replace pass turns each pair of spaces into one, so longer runs are only
                // shortened, e.g. four spaces become two; CRLF line breaks become spaces before
                // wrapping.
                value = value.Replace("  ", " ").Replace("\r\n", " ");
                // Unlike WriteExport, there is no per-call switch; only PdfWordWrap decides.
                if ((value.Length > PdfMaxLineLength) && PdfWordWrap)
                {
                    pdfValue = ExportHelper.TruncateWithBreaks(value, PdfMaxLineLength, false, true);
                }
                else
                {
                    pdfValue = value;
                }
                if (TitleCol.Count > 0)
                {
                    int sampleExportRow = TitleCol.Count;
                    int rows = actualCol / 7;
                    // Fixed layout independent of TabsPerRow: columns 0 and 1 hold labels, and
                    // later blocks take five data columns. With three titles, column 7 gives
                    // rowDivider (7 - 2) / 5 = 1, so column 2 and (3 + 1) * 1 + 2 = 6 rows down.
                    // Column 11 stays in that block at column 6; column 12 goes to column 2, 10
                    // rows down.
                    if (actualCol >= 7)
                    {
                        int tabsPerRow = 5;
                        int rowDivider = (actualCol - 2) / tabsPerRow;
                        actualCol -= rowDivider * tabsPerRow;
                        actualRow += (sampleExportRow + 1) * rowDivider + 2;
                        // Header rows sit one row lower than the data rows of the same block.
                        if (header)
                        {
                            ++actualRow;
                        }
                        if (actualCol >= 2)
                        {
                            // Both StartRowIndex and the row after it map to TitleCol[0]; row
                            // StartRowIndex + 2 maps to TitleCol[1], and so on.
                            int titleIndex = row - StartRowIndex;
                            if (row > StartRowIndex)
                            {
                                --titleIndex;
                            }
                            if (TitleCol.Count > titleIndex)
                            {
                                if (titleIndex == 0)
                                {
                                    Table.Cells[actualRow, 0].Style.FontBold = true;
                                }
                                var appValue = "  " + TitleCol[titleIndex];
                                // The last title gets a trailing line break and space and spans
                                // two rows.
                                if (titleIndex == TitleCol.Count - 1)
                                {
                                    appValue = appValue + "\n ";   
                                    Table.Cells[actualRow, 0].SpanRows = 2;
                                }
                                // Labels overwrite column 0 each time, unlike WriteExport, which
                                // fills only an empty label cell.
                                Table.Cells[actualRow, 0].Text = appValue;
                            }
                            if (TitleCol2.Count > titleIndex)
                            {
                                if (titleIndex == 0)
                                {
                                    Table.Cells[actualRow, 1].Style.FontBold = true;
                                }
                                // TitleCol2 is indexed the same way and goes into column 1; it may
                                // hold fewer entries than TitleCol.
                                Table.Cells[actualRow, 1].Text = "  " + TitleCol2[titleIndex];
                            }
                        }
                    }
                }

                // The value is always written with a two-space prefix and replaces any earlier
                // text in the cell.
                Table.Cells[actualRow, actualCol].Text = "  " + pdfValue;

                // if the sample/test name occupies more than a single row then the data row will be spanned across them.
                if (spanColumns > 0)
                {
                    Table.Cells[actualRow, actualCol].SpanCols = spanColumns;
                }
                // A bold label in column 0 makes each value on that row bold, so values beside the
                // first title follow it; a style applied next can still clear this through
                // StyleData.Bold.
                if (header || Table.Cells[actualRow, 0].Style.FontBold)
                {
                    Table.Cells[actualRow, actualCol].Style.FontBold = true;
                }
                if (style != null)
                {
                    SetStyle(actualRow, actualCol, style);
                }
            }
        }

        /// <summary>
        /// Reads the content of the given line.
        /// Handles XLSheets and C1Reports
        /// </summary>
        public String ReadContent(int row, int cell)
        {
            if (Sheet != null)
            {
                return Sheet[row, cell].Text;
            }

            return Table.Cells[row, cell].Text;
        }

        /// <summary>
        /// Dispatches to the matching static overload. With a table backend, row and cell are table
        /// coordinates, which is what the WriteExport methods pass.
        /// </summary>
        public void SetStyle(int row, int cell, StyleData styleData)
        {
            if (Sheet != null)
            {
                SetStyle(Sheet, row, cell, styleData);
            }
            else if (Worksheet != null)
            {
                SetStyle(Worksheet.Cells[row, cell], styleData);
            }
            else
            {
                SetStyle(Table, row, cell, styleData);
            }
            // For a Line-scoped flagged style the whole row is restyled, including the cell just
            // styled.
            if (styleData.StyleScope == StyleScope.Line)
            {
                if (styleData.Saturation || styleData.Disabled || styleData.Extrapolated)
                {
                    // The do-while always styles column 0, then moves right while the next cell
                    // has text and stops at the first empty one. Text in columns 0 to 3 and none
                    // in 4 restyles 0 to 3; a gap at column 2 stops after column 1. The EPPlus
                    // check counts whitespace-only text as empty; the other two count only the
                    // empty string.
                    var columnIndex = 0;
                    do
                    {
                        if (Sheet != null)
                        {
                            SetStyle(Sheet, row, columnIndex, styleData);
                        }
                        else if (Worksheet != null)
                        {
                            SetStyle(Worksheet.Cells[row, columnIndex], styleData);
                        }
                        else
                        {
                            SetStyle(Table, row, columnIndex, styleData);
                        }
                        ++columnIndex;
                    }
                    while ((Sheet != null ? Sheet[row, columnIndex].Text != string.Empty 
                    : Worksheet != null?!string.IsNullOrWhiteSpace(Worksheet.Cells[row, columnIndex].Text) : Table.Cells[row, columnIndex].Text != string.Empty));
                }
            }
        }

        /// <summary>
        /// Reads saved grid settings XML. Returns true when no sort could be determined; returns
        /// false when a sort field was read or grouping is turned off. Column info found along the
        /// way is appended to tabInfoList, which is not cleared. fieldName and sortOrder start
        /// empty and stay empty unless read.
        /// </summary>
        public Boolean ExtractSortingXmlData(String xmlData, out String fieldName, out String sortOrder, ref List<UITabInfo> tabInfoList, Guid sgId = new Guid(), int sortOrderIndex = 1)
        {
            fieldName = string.Empty;
            sortOrder = string.Empty;
            Boolean groupingEnabled = true;
            int sgIdbasedIndex = -1;
            // A null or empty document returns true with both outputs empty.
            if (!string.IsNullOrEmpty(xmlData))
            {
                // The default Guid.Empty skips the step-grid lookup and uses the second XmlData
                // element of the whole document.
                if (sgId != Guid.Empty)
                {
                    var doc = new System.Xml.XmlDocument();
                    doc.LoadXml(xmlData);
                    Boolean sgFound = false;
                    // Only the first StepGridSettings element is read; its inner XML is loaded as
                    // its own document and, on a match, replaces xmlData for everything below.
                    var sgNodes = doc.GetElementsByTagName("StepGridSettings");
                    if (!string.IsNullOrEmpty(sgNodes[0].InnerXml))
                    {
                        var sgDocument = new System.Xml.XmlDocument();
                        sgDocument.LoadXml(sgNodes[0].InnerXml);
                        foreach (System.Xml.XmlElement keyElement in sgDocument.GetElementsByTagName("d2p1:Key"))
                        {
                            // The index is counted from -1 and raised for every key, so on a match
                            // it is the key's position. It then selects among the XmlData
                            // elements below.
                            ++sgIdbasedIndex;
                            // Keys are compared with the Guid's default text form. A match on the
                            // third d2p1:Key sets the index to 2, selecting the third XmlData
                            // element.
                            if (keyElement.InnerText.CompareTo(sgId.ToString()) == 0)
                            {
                                sgFound = true;
                                xmlData = sgNodes[0].InnerXml;
                                break;
                            }
                        }
                    }
                    // With no matching key the method returns true at once and leaves tabInfoList
                    // untouched.
                    if (!sgFound)
                    {
                        groupingEnabled = true;
                        return groupingEnabled;
                    }
                }
                // Both lookups match by local name, so namespace prefixes on XmlData and
                // IsGroupingEnabled do not matter; only the first IsGroupingEnabled is read.
                var xmlDataElements = System.Xml.Linq.XDocument.Parse(xmlData).Descendants().Where(x => x.Name.LocalName.CompareTo("XmlData") == 0).ToList();
                var isGroupingEnabled = System.Xml.Linq.XDocument.Parse(xmlData).Descendants().Where(x => x.Name.LocalName.CompareTo("IsGroupingEnabled") == 0).FirstOrDefault();
                if (isGroupingEnabled != null)
                {
                    // A true flag returns at once without reading columns or sort. A false flag
                    // sets the result to false, and it stays false even when no sort info is found
                    // later, unless the selected XmlData element is missing.
                    groupingEnabled = Convert.ToBoolean(isGroupingEnabled.Value);
                    if (groupingEnabled)
                    {
                        return true;
                    }
                }
                // -1 (no step grid id) selects the second XmlData element.
                if (sgIdbasedIndex == -1)
                {
                    sgIdbasedIndex = 1;
                }
                // Too few XmlData elements for the chosen index means no sort, and the result is
                // true.
                if (xmlDataElements.Count > sgIdbasedIndex)
                {
                    var xmlDataElement = xmlDataElements[sgIdbasedIndex];
                    if (xmlDataElement != null)
                    {
                        // The element's text is itself XML and is parsed anew for each lookup
                        // below.
                        if (!string.IsNullOrEmpty(xmlDataElement.Value))
                        {
                            int tabIndex = 1;
                            System.Collections.Generic.IEnumerable<System.Xml.Linq.XElement> tabInfoValues;
                            // Columns are read as Item1, Item2 and so on, matched by each
                            // element's first attribute, stopping at the first missing number;
                            // with Item1 to Item4 present and Item5 absent, four entries are
                            // added. Each item must carry Name, VisibleIndex and Visible, since
                            // First() throws otherwise and nothing here catches it.
                            do
                            {
                                tabInfoValues
                                    = System.Xml.Linq.XDocument.Parse(xmlDataElement.Value).Descendants().Where(x => x.FirstAttribute.Value.CompareTo("Item" + tabIndex) == 0);
                                if (tabInfoValues != null && tabInfoValues.Count() > 0)
                                {
                                    UITabInfo uiTabInfo = new UITabInfo();
                                    uiTabInfo.Name = tabInfoValues.Descendants().Where(x => x.FirstAttribute.Value.CompareTo("Name") == 0).Select(x => x.Value).First();
                                    uiTabInfo.Index = Convert.ToInt16(tabInfoValues.Descendants().Where(x => x.FirstAttribute.Value.CompareTo("VisibleIndex") == 0).Select(x => x.Value).First());
                                    uiTabInfo.Visible = Convert.ToBoolean(tabInfoValues.Descendants().Where(x => x.FirstAttribute.Value.CompareTo("Visible") == 0).Select(x => x.Value).First());
                                    tabInfoList.Add(uiTabInfo);
                                }
                                ++tabIndex;
                            } while (tabInfoValues.Count() > 0);
                            // The SortInfo element is the one whose first attribute is "SortInfo"
                            // and whose last attribute equals sortOrderIndex as text, e.g.
                            // sortOrderIndex 2 needs a last attribute of "2".
                            var sortingElement = System.Xml.Linq.XDocument.Parse(xmlDataElement.Value).Descendants()
                                .Where(x => x.FirstAttribute.Value.CompareTo("SortInfo") == 0 &&
                                     x.LastAttribute.Value.CompareTo(sortOrderIndex.ToString()) == 0);
                            if (sortingElement != null && sortingElement.Count() > 0)
                            {
                                try
                                {
                                    // Field name and order are both taken at position
                                    // sortOrderIndex - 1 among the matches. If the order lookup
                                    // fails after the name was read, the exception is swallowed:
                                    // fieldName stays set, sortOrder empty, and the result
                                    // unchanged.
                                    fieldName = sortingElement.Descendants()
                                        .Where(x => x.FirstAttribute.Value.CompareTo("FieldName") == 0).Select(x => x.Value).ElementAt(sortOrderIndex - 1);
                                    sortOrder = sortingElement.Descendants()
                        .Where(x => x.FirstAttribute.Value.CompareTo("SortOrder") == 0).Select(x => x.Value).ElementAt(sortOrderIndex - 1);
                                    groupingEnabled = false;
                                }
                                catch (Exception)
                                { }
                            }
                        }
                    }
                    else
                    {
                        groupingEnabled = true;
                    }
                }
                else
                {
                    groupingEnabled = true;
                }
            }
            return groupingEnabled;
        }

        /// <summary>
        /// Flattens each well into one ResultData. A null Plate gives an empty plate name. A null
        /// Well leaves the well name unset, and a non-null Well also reads
        /// Plate.PlateTemplate.WellCountY. Cross-measurement wells get no data entries.
        /// </summary>
        public List<ResultData> ExtractResults(List<Results> wellsTotal)
        {
            List<ResultData> result = new List<ResultData>();
            foreach (var well in wellsTotal)
            {
                ResultData data = new ResultData();

                data.WavelengthEm = well.EmissionWavelength.ToString();
                data.WavelengthEx = well.ExcitationWavelength.ToString();
                data.Group = SampleGroups(well);
                data.MeasurementTime = ResultFormatter.FormatTime(well.MeasurementTime);
                data.Disabled = well.Disabled;
                data.Saturated = well.Saturated;
                data.Transmittance = well.Transmittance;
                if (well.Plate != null)
                {
                    data.Plate = well.Plate.Name;
                }
                else
                {
                    data.Plate = string.Empty;
                }
                if (well.Well != null)
                {
                    data.Well = ResultsCommon.GetWellName(well.Plate.PlateTemplate.WellCountY, well.Well);
                }
                if (well.Sample != null)
                {
                    data.Type = CommonHelpers.GetLocalizedSampleType(well.Sample.SampleType);
                    data.Sample = well.Sample.Name;
                }
                //none kinetic and fitting
                if (well.StepType != StepType.CrossMeasurement)
                {
                    foreach (var entry in well.Data)
                    {
                        String colorType = string.Empty;
                        // GetBackColor is given only the well, so each entry of one well gets the
                        // same colour and colorType.
                        Color backColor = ResultsCommon.GetBackColor(well, out colorType);
                        // A non-empty colorType, or any chromatography scan, puts the colorType
                        // string in place of each entry's value text; otherwise the entry's Item2
                        // is stored as text.
                        if (string.IsNullOrEmpty(colorType) && well.StepType != StepType.ChromatographyScan)
                        {
                            data.Data.Add(new Tuple<string, String, Color>(entry.Item1, entry.Item2.ToString(), backColor));
                        }
                        else
                        {
                            data.Data.Add(new Tuple<string, String, Color>(entry.Item1, colorType, backColor));
                        }
                    }
                }
                result.Add(data);
            }
            return result;
        }

        /// <summary>
        /// Curve-fit rows: Plate and Sample must be set, since both are read unconditionally. Each
        /// row gets exactly two data entries with default colours: index 0 holds the parent value
        /// and index 1 the fitted concentration. Index 1 is the entry SortList reads for
        /// FittedConcentration when stepType is End.
        /// </summary>
        public List<ResultData> ExtractResults(List<CurveFitResultRow> wellsTotal, CurveFitBase calculation)
        {
            List<ResultData> result = new List<ResultData>();
            foreach (var well in wellsTotal)
            {
                ResultData data = new ResultData();

                data.Plate = well.Plate.Name;
                data.Type = CommonHelpers.GetLocalizedSampleType(well.Sample.SampleType);
                data.Sample = well.Sample.Name;
                data.MeasurementTime = ResultFormatter.FormatTime(well.MeasurementTime);
                data.Disabled = well.Disabled;
                data.Saturated = well.Saturated;

                if (well.Well != null)
                {
                    data.Well = ResultsCommon.GetWellName(well.Plate.PlateTemplate.WellCountY, well.Well);
                }
                else
                {
                    Plate p;
                    // Without a well, the row is named after the sample's top-left well in the
                    // calculation's plate layout.
                    data.Well = ResultsCommon.GetWellName(well.Plate.PlateTemplate.WellCountY, well.Sample.GetTopLeftWell(calculation.PlateLayout, out p));
                }

                data.Data.Add(new Tuple<string, string, Color>(CalculationDataType.Value.ToString(), well.ParentValue.ToString(), new Color()));
                data.Data.Add(new Tuple<string, string, Color>(CalculationDataType.FittedConcentration.ToString(), well.FittedConcentration.ToString(), new Color()));
                result.Add(data);
            }
            return result;
        }

        /// <summary>
        /// Returns a new ordered list, or the input list itself when fieldName or sortOrder is
        /// empty. Most branches sort by measurement time first and then by the chosen key. LINQ's
        /// OrderBy is stable, so rows with equal keys keep their time order, and descending sorts
        /// put later times first among ties. A final stable plate sort then makes plate the outer
        /// key.
        /// </summary>
        public List<ResultData> SortList(String fieldName, String sortOrder, List<ResultData> resultData, Boolean isCuvette, StepType stepType = StepType.None)
        {
            List<ResultData> result = new List<ResultData>();
            if (!String.IsNullOrEmpty(fieldName) && !String.IsNullOrEmpty(sortOrder))
            {
                if (fieldName.CompareTo(CalculationDataType.Well.ToString()) == 0)
                {
                    if (sortOrder.CompareTo(ASCENDING) == 0)
                    {
                        // Well names sort as text, so numbers inside them compare digit by digit,
                        // e.g. "A10" before "A2".
                        result = resultData.OrderBy(x => x.Well).ToList();
                    }
                    else if (sortOrder.CompareTo(DESCENDING) == 0)
                    {
                        result = resultData.OrderByDescending(x => x.Well).ToList();
                    }
                }
                else if (fieldName.CompareTo(CalculationDataType.MeasurementTime.ToString()) == 0)
                {
                    if (sortOrder.CompareTo(ASCENDING) == 0)
                    {
                        result = resultData.OrderBy(x => Convert.ToDouble(x.MeasurementTime)).ToList();
                    }
                    else if (sortOrder.CompareTo(DESCENDING) == 0)
                    {
                        result = resultData.OrderByDescending(x => Convert.ToDouble(x.MeasurementTime)).ToList();
                    }
                }
                else if (fieldName.CompareTo(CalculationDataType.SampleGroup.ToString()) == 0)
                {
                    // For SampleGroup, Type, SampleName and both wavelengths the key is compared
                    // as a string, so wavelengths sort as text, e.g. "1000" before "450".
                    if (sortOrder.CompareTo(ASCENDING) == 0)
                    {
                        result = resultData.OrderBy(x => Convert.ToDouble(x.MeasurementTime))
                            .OrderBy(x => x.Group).ToList();
                    }
                    else if (sortOrder.CompareTo(DESCENDING) == 0)
                    {
                        result = resultData.OrderByDescending(x => Convert.ToDouble(x.MeasurementTime))
                            .OrderByDescending(x => x.Group).ToList();
                    }
                }
                else if (fieldName.CompareTo(CalculationDataType.Type.ToString()) == 0)
                {
                    if (sortOrder.CompareTo(ASCENDING) == 0)
                    {
                        result = resultData.OrderBy(x => Convert.ToDouble(x.MeasurementTime))
                            .OrderBy(x => x.Type).ToList();
                    }
                    else if (sortOrder.CompareTo(DESCENDING) == 0)
                    {
                        result = resultData.OrderByDescending(x => Convert.ToDouble(x.MeasurementTime))
                            .OrderByDescending(x => x.Type).ToList();
                    }
                }
                else if (fieldName.CompareTo(CalculationDataType.SampleName.ToString()) == 0)
                {
                    if (sortOrder.CompareTo(ASCENDING) == 0)
                    {
                        result = resultData.OrderBy(x => Convert.ToDouble(x.MeasurementTime))
                            .OrderBy(x => x.Sample).ToList();
                    }
                    else if (sortOrder.CompareTo(DESCENDING) == 0)
                    {
                        result = resultData.OrderByDescending(x => Convert.ToDouble(x.MeasurementTime))
                            .OrderByDescending(x => x.Sample).ToList();
                    }
                }
                else if (fieldName.CompareTo(CalculationDataType.WaveLengthEx.ToString()) == 0)
                {
                    if (sortOrder.CompareTo(ASCENDING) == 0)
                    {
                        result = resultData.OrderBy(x => Convert.ToDouble(x.MeasurementTime))
                            .OrderBy(x => x.WavelengthEx).ToList();
                    }
                    else if (sortOrder.CompareTo(DESCENDING) == 0)
                    {
                        result = resultData.OrderByDescending(x => Convert.ToDouble(x.MeasurementTime))
                            .OrderByDescending(x => x.WavelengthEx).ToList();
                    }
                }
                else if (fieldName.CompareTo(CalculationDataType.WaveLengthEm.ToString()) == 0)
                {
                    if (sortOrder.CompareTo(ASCENDING) == 0)
                    {
                        result = resultData.OrderBy(x => Convert.ToDouble(x.MeasurementTime))
                            .OrderBy(x => x.WavelengthEm).ToList();
                    }
                    else if (sortOrder.CompareTo(DESCENDING) == 0)
                    {
                        result = resultData.OrderByDescending(x => Convert.ToDouble(x.MeasurementTime))
                            .OrderByDescending(x => x.WavelengthEm).ToList();
                    }
                }
                else if (fieldName.CompareTo(CalculationDataType.ElapsedTime.ToString()) == 0)
                {
                    if (sortOrder.CompareTo(ASCENDING) == 0)
                    {
                        result = resultData.OrderBy(x => Convert.ToDouble(x.MeasurementTime)).ToList();
                    }
                    else if (sortOrder.CompareTo(DESCENDING) == 0)
                    {
                        result = resultData.OrderByDescending(x => Convert.ToDouble(x.MeasurementTime)).ToList();
                    }
                }
                else if ((fieldName.CompareTo(CalculationDataType.ActualValue.ToString()) == 0) ||
                         (fieldName.CompareTo(CalculationDataType.CalculatedValue.ToString()) == 0) ||
                         (fieldName.CompareTo(CalculationDataType.BlankSubtracted.ToString()) == 0) ||
                         (fieldName.CompareTo(CalculationDataType.PlatformTemperature.ToString()) == 0) ||
                         (fieldName.CompareTo(CalculationDataType.DualValue.ToString()) == 0) ||
                         (fieldName.CompareTo(CalculationDataType.FittedConcentration.ToString()) == 0 && stepType == StepType.End))
                {
                    // Value-like fields sort numerically on the second data entry, Data[1].Item2;
                    // FittedConcentration joins this group only for stepType End.
                    if (sortOrder.CompareTo(ASCENDING) == 0)
                    {
                        result = resultData.OrderBy(x => Convert.ToDouble(x.MeasurementTime)).OrderBy(x => Convert.ToDouble(x.Data[1].Item2)).ToList();
                    }
                    else if (sortOrder.CompareTo(DESCENDING) == 0)
                    {
                        result = resultData.OrderByDescending(x => Convert.ToDouble(x.MeasurementTime)).OrderByDescending(x => Convert.ToDouble(x.Data[1].Item2)).ToList();
                    }
                }
                else if (((fieldName.CompareTo(CalculationDataType.RawMeasurementValue.ToString()) == 0) ||
                    (fieldName.CompareTo(CalculationDataType.FittedConcentration.ToString()) == 0)) && stepType != StepType.End)
                {
                    // Raw values, and fitted concentration outside End steps, sort numerically on
                    // the third entry, Data[2].Item2.
                    if (sortOrder.CompareTo(ASCENDING) == 0)
                    {
                        result = resultData.OrderBy(x => Convert.ToDouble(x.MeasurementTime)).OrderBy(x => Convert.ToDouble(x.Data[2].Item2)).ToList();
                    }
                    else if (sortOrder.CompareTo(DESCENDING) == 0)
                    {
                        result = resultData.OrderByDescending(x => Convert.ToDouble(x.MeasurementTime)).OrderByDescending(x => Convert.ToDouble(x.Data[2].Item2)).ToList();
                    }
                }
                else if (fieldName.CompareTo(CalculationDataType.Error.ToString()) == 0)
                {
                    // Error sorts by the first entry's Item2 text when any row has non-empty text
                    // there, and otherwise by time alone.
                    if (resultData.Count(x => !string.IsNullOrEmpty(x.Data.First().Item2)) > 0)
                    {
                        if (sortOrder.CompareTo(ASCENDING) == 0)
                        {
                            result = resultData.OrderBy(x => Convert.ToDouble(x.MeasurementTime)).OrderBy(x => x.Data.First().Item2.ToString()).ToList();
                        }
                        else if (sortOrder.CompareTo(DESCENDING) == 0)
                        {
                            result = resultData.OrderByDescending(x => Convert.ToDouble(x.MeasurementTime)).OrderByDescending(x => x.Data.First().Item2.ToString()).ToList();
                        }
                    }
                    else
                    {
                        if (sortOrder.CompareTo(ASCENDING) == 0)
                        {
                            result = resultData.OrderBy(x => Convert.ToDouble(x.MeasurementTime)).ToList();
                        }
                        else if (sortOrder.CompareTo(DESCENDING) == 0)
                        {
                            result = resultData.OrderByDescending(x => Convert.ToDouble(x.MeasurementTime)).ToList();
                        }
                    }
                }
                else if (fieldName.CompareTo(CalculationDataType.Warning.ToString()) == 0)
                {
                    // Warning tests the first entry's Item1 for presence but, like Error, orders
                    // by that entry's Item2 text.
                    if (resultData.Count(x => !string.IsNullOrEmpty(x.Data.First().Item1)) > 0)
                    {
                        if (sortOrder.CompareTo(ASCENDING) == 0)
                        {
                            result = resultData.OrderBy(x => Convert.ToDouble(x.MeasurementTime)).OrderBy(x => x.Data.First().Item2.ToString()).ToList();
                        }
                        else if (sortOrder.CompareTo(DESCENDING) == 0)
                        {
                            result = resultData.OrderByDescending(x => Convert.ToDouble(x.MeasurementTime)).OrderByDescending(x => x.Data.First().Item2.ToString()).ToList();
                        }
                    }
                    else
                    {
                        if (sortOrder.CompareTo(ASCENDING) == 0)
                        {
                            result = resultData.OrderBy(x => Convert.ToDouble(x.MeasurementTime)).ToList();
                        }
                        else if (sortOrder.CompareTo(DESCENDING) == 0)
                        {
                            result = resultData.OrderByDescending(x => Convert.ToDouble(x.MeasurementTime)).ToList();
                        }
                    }
                }
                else
                {
                    // Any other field sorts numerically on a data entry, and the first row decides
                    // which. When it has more than one entry and Transmittance set, every row is
                    // sorted on the second-to-last index, e.g. four entries give Data[2].
                    // Otherwise each row's own last entry is used.
                    if (resultData.First().Data.Count() > 1 && resultData.First().Transmittance)
                    {
                        int wlLastAbsIndex = resultData.First().Data.Count() - 1;
                        if (sortOrder.CompareTo(ASCENDING) == 0)
                        {
                            result = resultData.OrderBy(x => Convert.ToDouble(x.MeasurementTime)).OrderBy(
                                x => Convert.ToDouble(x.Data[wlLastAbsIndex - 1].Item2.ToString())).ToList();
                        }
                        else if (sortOrder.CompareTo(DESCENDING) == 0)
                        {
                            result = resultData.OrderByDescending(x => Convert.ToDouble(x.MeasurementTime)).OrderByDescending(
                                x => Convert.ToDouble(x.Data[wlLastAbsIndex - 1].Item2.ToString())).ToList();
                        }
                    }
                    else
                    {
                        if (sortOrder.CompareTo(ASCENDING) == 0)
                        {
                            result = resultData.OrderBy(x => Convert.ToDouble(x.MeasurementTime)).OrderBy(x => Convert.ToDouble(x.Data.Last().Item2)).ToList();
                        }
                        else if (sortOrder.CompareTo(DESCENDING) == 0)
                        {
                            result = resultData.OrderByDescending(x => Convert.ToDouble(x.MeasurementTime)).OrderByDescending(x => Convert.ToDouble(x.Data.Last().Item2)).ToList();
                        }
                    }

                }
                // Non-cuvette results end up ordered by plate ascending, keeping the order above
                // within each plate. Cuvette results are regrouped by plate only when sorting by
                // MeasurementTime, in the same direction; other cuvette sorts keep the order
                // above.
                if (!isCuvette || (isCuvette && (fieldName.CompareTo(CalculationDataType.MeasurementTime.ToString()) == 0 && sortOrder.CompareTo(ASCENDING) == 0)))
                {
                    result = result.OrderBy(x => x.Plate).ToList();
                }
                else if (isCuvette)
                {
                    if (fieldName.CompareTo(CalculationDataType.MeasurementTime.ToString()) == 0 && sortOrder.CompareTo(DESCENDING) == 0)
                    {
                        result = result.OrderByDescending(x => x.Plate).ToList();
                    }
                }
            }
            else
            {
                result = resultData;
            }
            return result;
        }

        /// <summary>
        /// Quality-control rows: the last OrderBy is the primary key, then measurement time, with
        /// RuleIndex, always ascending, as the final tie-break. Other field names give an empty
        /// list, and an empty field or order returns the input list itself.
        /// </summary>
        public List<QualityControlResultRow> SortList(String fieldName, String sortOrder, List<QualityControlResultRow> resultData)
        {
            List<QualityControlResultRow> result = new List<QualityControlResultRow>();
            if (!String.IsNullOrEmpty(fieldName) && !String.IsNullOrEmpty(sortOrder))
            {
                if (fieldName.CompareTo(CalculationDataType.SampleName.ToString()) == 0)
                {
                    if (sortOrder.CompareTo(ASCENDING) == 0)
                    {
                        result = resultData.OrderBy(x => x.RuleIndex).OrderBy(x => Convert.ToDouble(x.MeasurementTime))
                            .OrderBy(x => x.Tag).ToList();
                    }
                    else if (sortOrder.CompareTo(DESCENDING) == 0)
                    {
                        result = resultData.OrderBy(x => x.RuleIndex).OrderByDescending(x => Convert.ToDouble(x.MeasurementTime))
                            .OrderByDescending(x => x.Tag).ToList();
                    }
                }
                else if (fieldName.CompareTo(CalculationDataType.Value.ToString()) == 0)
                {
                    if (sortOrder.CompareTo(ASCENDING) == 0)
                    {
                        result = resultData.OrderBy(x => x.RuleIndex).OrderBy(x => Convert.ToDouble(x.MeasurementTime))
                            .OrderBy(x => x.Value.Value).ToList();
                    }
                    else if (sortOrder.CompareTo(DESCENDING) == 0)
                    {
                        result = resultData.OrderBy(x => x.RuleIndex).OrderByDescending(x => Convert.ToDouble(x.MeasurementTime))
                            .OrderByDescending(x => x.Value.Value).ToList();
                    }
                }
                else if (fieldName.CompareTo(CalculationDataType.HasPassed.ToString()) == 0)
                {
                    if (sortOrder.CompareTo(ASCENDING) == 0)
                    {
                        result = resultData.OrderBy(x => x.RuleIndex).OrderBy(x => Convert.ToDouble(x.MeasurementTime))
                            .OrderBy(x => x.Passed).ToList();
                    }
                    else if (sortOrder.CompareTo(DESCENDING) == 0)
                    {
                        result = resultData.OrderBy(x => x.RuleIndex).OrderByDescending(x => Convert.ToDouble(x.MeasurementTime))
                            .OrderByDescending(x => x.Passed).ToList();
                    }
                }
            }
            else
            {
                result = resultData;
            }
            return result;
        }

        /// <summary>
        /// Maps a UI column to an export column. With defaultOrder the counter is post-incremented:
        /// listExportTab 4 returns 4 and leaves 5. Otherwise column.Index is offset from origTab:
        /// with colFix 3, Index 1 gives origTab + 1 and Index 4 gives origTab + 3, and with colFix
        /// 1 or 0 the offset is Index - colFix.
        /// </summary>
        public int GetFixedColumn(UITabInfo column, int origTab, int colFix, Boolean defaultOrder, ref int listExportTab)
        {
            if (defaultOrder)
            {
                listExportTab++;
                return listExportTab - 1;
            }
            else
            {
                if (colFix > 1)
                {
                    if (column.Index < colFix - 1)
                    {
                        return origTab + column.Index;
                    }
                    else
                    {
                        return origTab + column.Index - 1;
                    }
                }
                else
                {
                    return origTab + column.Index - colFix;
                }
            }
        }

        /// <summary>
        /// All spreadsheet writes go through here or InsertWorksheetData so that the bounding box of written
        /// cells stays current.
        /// </summary>
        public void InsertData(int row, int col, object value)
        {
            Sheet[row, col].Value = value;
            UpdateMosts(row, col);
        }

        public void InsertWorksheetData(int row, int col, object value)
        {
            Worksheet.Cells[row, col].Value = value;
            UpdateMosts(row, col);
        }

        /// <summary>
        /// Grows the box to include the cell, treating a negative edge as unset. Writes at (5, 2)
        /// then (3, 7) give top 3, bottom 5, left 2, right 7.
        /// </summary>
        public void UpdateMosts(int row, int col)
        {
            if (RowTopmost < 0 || RowTopmost > row)
            {
                RowTopmost = row;
            }
            if (RowBottommost < 0 || RowBottommost < row)
            {
                RowBottommost = row;
            }
            if (ColLeftmost < 0 || ColLeftmost > col)
            {
                ColLeftmost = col;
            }
            if (ColRightmost < 0 || ColRightmost < col)
            {
                ColRightmost = col;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Builds a number format with decCount zeros after the point: 0 gives "0", 2 gives "0.00",
        /// and a negative count also gives "0".
        /// </summary>
        private string GetDecimalStringFormat(int decCount)
        {
            var sb = new StringBuilder();
            sb.Append("0");
            if (decCount > 0)
            {
                sb.Append(".");
            }
            for (var i = 0; i < decCount; i++)
            {
                sb.Append("0");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Joins the well's sample group names with ", " and no trailing separator, e.g. "A, B"; a
        /// well with no groups gives an empty string.
        /// </summary>
        private String SampleGroups(Results currentWell)
        {
            var sampleGroups = new StringBuilder();
            var sampleGroupsCount = currentWell.SampleGroups.Count;
            foreach (SampleGroup sampleGroup in currentWell.SampleGroups)
            {
                sampleGroups.Append(sampleGroup.Name);
                if (--sampleGroupsCount > 0)
                {
                    sampleGroups.Append(", ");
                }
            }
            return sampleGroups.ToString();
        }
        #endregion
    }
}
