namespace Brimerel.MIP.Reader.Reporting
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml;
    using C1.WPF.Excel;
    using Platform.Domain;
    using C1.C1Preview;
    using Results;
    using Export = C1.C1Preview.Export;

    /// <summary>
    /// Helper Class for Exporting.
    /// </summary>
    public static class ExportHelper
    {
        #region Constants

        /// <summary>
        /// Font size of the main title.
        /// </summary>
        public const int MAINTITLEFONTSIZE = 12;

        /// <summary>
        /// Font size of the titles.
        /// </summary>
        public const int TITLEFONTSIZE = 11;

        /// <summary>
        /// Font size of the rae and other steps values.
        /// </summary>
        public const int RAFONTSIZE = 10;

        /// <summary>
        /// Font size of the all other text.
        /// </summary>
        public const int FONTSIZE = 8;

        /// <summary>
        /// Maximum characters allowed in the excel tab name.
        /// </summary>
        public const int EXCELSHEETMAXLENGTH = 31;

        /// <summary>
        /// Empty string.
        /// </summary>
        public const string EMPTY = " ";

        /// <summary>
        /// Contains ALPHABETS
        /// </summary>
        public const string ALPHABETS = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        /// <summary>
        /// Date Time Format
        /// </summary>
        public const string DATETIMEFORMAT = "G";

        /// <summary>
        /// Defines the font used in the reports.
        /// </summary>
        public const string FONT = "arial";

        /// <summary>
        /// Date Format of the Temporary files
        /// </summary> 
        public const string TEMPFILEDATEFORMAT = "MMM ddd d yyyy HH-mm-ss-fffffff";

        #endregion // Constants
        #region Fields

        /// <summary>
        /// A dictionary that maps protocol step types to icon source paths.
        /// Each protocol step type has some set images that need to be added in the pdf.
        /// Those image paths are defined in this dictionary.
        /// </summary>
        private static Dictionary<StepType, string> protocolStepTypeToIconSourceMap;

        #endregion // Fields
        #region Enumerations

        /// <summary>
        /// Kinds of sample data a custom formula variable can refer to.
        /// </summary>
        public enum CustomFormulaVariableType
        {
            AllSamples,
            SampleAverage,
            SampleReplicate
        }

        #endregion // Enumerations
        #region Properties

        #region Public

        /// <summary>
        /// Gets the photometric data number format.
        /// </summary>
        /// <value>The photometric data number format.</value>
        public static int PhotometricDataNumberFormat { get; private set; }

        /// <summary>
        /// Gets the number format of the AlphaScreen Data
        /// </summary>
        /// <value>The alpha screen data number format.</value>
        public static int AlphaScreenDataNumberFormat { get; private set; }

        /// <summary>
        /// Gets the fluorometric data number format.
        /// </summary>
        /// <value>The fluorometric data number format.</value>
        public static int FluorometricDataNumberFormat { get; private set; }

        /// <summary>
        /// Gets the luminescence data number format.
        /// </summary>
        /// <value>The luminescence data number format.</value>
        public static int LuminescenceDataNumberFormat { get; private set; }

        /// <summary>
        /// Gets the TRF data number format.
        /// </summary>
        public static int TrfDataNumberFormat { get; private set; }

        /// <summary>
        /// Gets the calculated data number format.
        /// </summary>
        /// <value>
        /// The calculated data number format.
        /// </value>
        public static int CalculatedDataNumberFormat { get; private set; }

        /// <summary>
        /// Gets the calculated data number format type.
        /// </summary>
        /// <value>
        /// The calculated data number format type.
        /// </value>
        public static string CalculatedDataNumberFormatType { get; private set; }

        /// <summary>
        /// Gets the name of the laboratory.
        /// </summary>
        /// <value>
        /// The name of the laboratory.
        /// </value>
        public static string LaboratoryName { get; private set; }

        /// <summary>
        /// Gets the laboratory address.
        /// </summary>
        /// <value>
        /// The laboratory address.
        /// </value>
        public static string LaboratoryAddress { get; private set; }

        /// <summary>
        /// Gets the laboratory phone number.
        /// </summary>
        /// <value>
        /// The laboratory phone number.
        /// </value>
        public static string LaboratoryPhoneNumber { get; private set; }

        /// <summary>
        /// Gets the laboratory email.
        /// </summary>
        /// <value>
        /// The laboratory email.
        /// </value>
        public static string LaboratoryEmail { get; private set; }

        /// <summary>
        /// Gets a value indicating whether [optical response compensation].
        /// </summary>
        /// <value>
        /// <c>true</c> if [optical response compensation]; otherwise, <c>false</c>.
        /// </value>
        public static bool OpticalResponseCompensation { get; private set; }

        /// <summary>
        /// Gets a value indicating whether [IS a DDE export].
        /// </summary>
        /// <value>
        /// <c>true</c> if [IS a DDE export]; otherwise, <c>false</c>.
        /// </value>
        public static bool IsDde { get; private set; }

        /// <summary>
        /// Gets or sets the protocol step type to icon source map.
        /// </summary>
        /// <value>
        /// The protocol step type to icon source map.
        /// </value>
        public static Dictionary<StepType, string> ProtocolStepTypeToIconSourceMap
        {
            get
            {
                return ExportHelper.protocolStepTypeToIconSourceMap;
            }

            set
            {
                ExportHelper.protocolStepTypeToIconSourceMap = value;
            }
        }

        /// <summary>
        /// The icon of a step type in PDF reports; null for a type without an entry in
        /// ProtocolStepTypeToIconSourceMap.
        /// </summary>
        public static object GetStepIcon(StepType stepType)
        {
            string iconName;
            return ProtocolStepTypeToIconSourceMap.TryGetValue(stepType, out iconName) ? Reader.Domain.Resources.Reader_Domain.ResourceManager.GetObject(iconName) : null;
        }

        /// <summary>
        /// Gets the number format.
        /// </summary>
        /// <value>
        /// The number format.
        /// </value>
        public static NumberFormatInfo NumberFormat { get; private set; }

        #endregion Public

        #endregion // Properties
        #region Methods

        #region Public
        #region Excel & Pdf Export

        #region PDF

        /// <summary>
        /// Generals the type of the PDF export data.
        /// </summary>
        /// <param name="doc">The document.</param>
        /// <param name="row">The row.</param>
        /// <param name="exportData">The export data.</param>
        public static void GeneralPdfExport(C1.C1Preview.C1PrintDocument doc, int row, Dictionary<int, Tuple<Tuple<string, string>, Tuple<int, int>>> exportData, bool allowBreaks = false, bool truncateStrings = true)
        {
            // Each entry places a label (Item1.Item1) in column Item2.Item1 and a value
            // (Item1.Item2) in column Item2.Item2, all on the current row. Entries are taken in
            // dictionary enumeration order.
            RenderTable table = new RenderTable();
            table.Width = Unit.Auto;
            table.ColumnSizingMode = TableSizingModeEnum.Auto;

            foreach (var data in exportData)
            {
                // Labels in columns 0, 3, 6 and so on get the main title size; labels in other
                // columns get the body size.
                if (data.Value.Item2.Item1 % 3 == 0 && !string.IsNullOrEmpty(data.Value.Item1.Item1))
                {
                    table.Cells[row, data.Value.Item2.Item1].Style.FontSize = MAINTITLEFONTSIZE;
                }
                else if (string.IsNullOrEmpty(data.Value.Item1.Item1))
                {
                    // An empty label gets a single space first, but the next line overwrites it
                    // with the empty label value.
                    table.Cells[row, data.Value.Item2.Item1].Text = EMPTY;
                }
                else
                {
                    table.Cells[row, data.Value.Item2.Item1].Style.FontSize = FONTSIZE;
                }
                table.Cells[row, data.Value.Item2.Item1].Text = data.Value.Item1.Item1;

                if (truncateStrings)
                {
                    // The value is indented by three spaces before wrapping at 45 characters, so
                    // the indent counts toward the limit.
                    table.Cells[row, data.Value.Item2.Item2].Text = ExportHelper.TruncateWithBreaks(string.Format("   {0}", data.Value.Item1.Item2), 45, allowBreaks, true);
                    table.Cells[row, data.Value.Item2.Item2].Style.FontSize = FONTSIZE;
                }
                else
                {
                    if (data.Value.Item1.Item2 != null)
                    {
                        // Each line of the value takes its own row. Carriage returns are removed
                        // so that "\r\n" and "\n" split the same way.
                        var lines = data.Value.Item1.Item2.Replace("\r", string.Empty).Split('\n');
                        foreach (var line in lines)
                        {
                            table.Cells[row, data.Value.Item2.Item2].Text = line;
                            table.Cells[row, data.Value.Item2.Item2].Style.FontSize = FONTSIZE;
                            row++;
                        }
                        // Undoes the last increment in the loop, so the shared row++ below moves
                        // to just past the final line.
                        row--;
                    }
                }

                row++;
            }

            // Both assignments write the same cell. The post-increment changes only the local row,
            // so one blank row ends the table.
            table.Cells[row, 0].Text = EMPTY;
            table.Cells[row++, 0].Text = EMPTY;

            doc.Body.Children.Add(table);
        }

        #endregion // PDF
        #region EXCEL

        /// <summary>
        /// Generals the type of the excel export data.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <param name="row">The row.</param>
        /// <param name="generalData">The general data.</param>
        public static int GeneralExcelExport(XLSheet sheet, ref int row, Dictionary<int, Tuple<Tuple<string, string>, Tuple<int, int>>> generalData, bool breaksToNewLines = false)
        {
            // Returns the next free row and also advances the caller's row through ref; both end
            // one row past the last one written.
            foreach (var data in generalData)
            {
                sheet[row, data.Value.Item2.Item1].Value = data.Value.Item1.Item1;

                // Unless line splitting was asked for, a multi-line value stays in one cell with
                // its line breaks.
                if (!breaksToNewLines || string.IsNullOrEmpty(data.Value.Item1.Item2))
                {
                    sheet[row, data.Value.Item2.Item2].Value = data.Value.Item1.Item2;
                }
                else
                {
                    var lines = data.Value.Item1.Item2.Replace("\r", string.Empty).Split('\n');
                    foreach (var line in lines)
                    {
                        sheet[row, data.Value.Item2.Item2].Value = line;
                        row++;
                    }

                    row--;
                }

                row++;
            }

            return row;
        }

        /// <summary>
        /// Generals the type of the xml export data.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="elementCounter">The element counter.</param>
        /// <param name="generalData">The general data.</param>
        public static int GeneralXmlExport(XmlWriter writer, int elementCounter, Dictionary<int, Tuple<Tuple<string, string>, Tuple<int, int>>> generalData)
        {
            // Entries with label column 0 open an element that stays open; other entries with a
            // name write a simple element. Entries with an empty name are skipped. Names must be
            // valid XML names or XmlWriter throws.
            foreach (var data in generalData)
            {
                if (data.Value.Item2.Item1 != 0 && !string.IsNullOrEmpty(data.Value.Item1.Item1))
                {
                    writer.WriteElementString(data.Value.Item1.Item1, data.Value.Item1.Item2);
                }
                else if (data.Value.Item2.Item1 == 0 && !string.IsNullOrEmpty(data.Value.Item1.Item1))
                {
                    writer.WriteStartElement(data.Value.Item1.Item1);
                    elementCounter++;
                }
            }

            // Closes every element this call opened plus the elementCounter passed in, so the
            // return value is always 0 and the caller's own open elements are closed too.
            for (; elementCounter > 0; elementCounter--)
            {
                writer.WriteEndElement();
            }

            return elementCounter;
        }

        #endregion // EXCEL
        #region EXCEL & PERF

        /// <summary>
        /// Autoes the size columns.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <param name="skipStrings">Cell values that are ignored when measuring.</param>
        public static void AutoSizeColumns(XLSheet sheet, List<string> skipStrings = null)
        {
            bool allow = true;
            // A Graphics object for the desktop window (handle zero) is used only to measure text
            // in screen pixels; it is disposed when done.
            using (Graphics gfx = Graphics.FromHwnd(IntPtr.Zero))
            {
                for (int j = 0; j < sheet.Columns.Count; j++)
                {
                    // get widest value
                    var wid = -1;

                    for (int i = 0; i < sheet.Rows.Count; i++)
                    {
                        allow = true;
                        // Resets the skip flag for each cell, so a match on one cell does not
                        // exclude the following cells.
                        var v = sheet[i, j].Value;
                        if (v != null)
                        {
                            var cstr = v.ToString();

                            if (skipStrings != null)
                            {
                                foreach (var str in skipStrings)
                                {
                                    if (cstr.CompareTo(str) == 0)
                                    {
                                        allow = false;
                                    }
                                }
                            }

                            if (allow)
                            {
                                var style = sheet[i, j].Style;
                                if (style != null && style.Format.Length > 0 && (v is IFormattable))
                                {
                                    // Numbers and dates are measured in their displayed form,
                                    // using the cell's Excel format converted to a .NET format in
                                    // the current culture.
                                    var fmt = C1.WPF.Excel.XLStyle.FormatXLToDotNet(style.Format);
                                    cstr = ((IFormattable)v).ToString(fmt, CultureInfo.CurrentCulture);
                                }

                                var font = sheet.Book.DefaultFont;
                                if (style != null && style.Font != null)
                                {
                                    font = style.Font;
                                }

                                // A new System.Drawing font is created for every measured cell and
                                // is disposed once the cell is measured.
                                System.Drawing.Font flowFont = new System.Drawing.Font(font.FontName, font.SizeInPoints);
                                // The added "X" gives one character of padding so the text is not
                                // flush with the column edge.
                                System.Drawing.Size sz = System.Drawing.Size.Ceiling(gfx.MeasureString(cstr + "X", flowFont));
                                flowFont.Dispose();

                                if (sz.Width > wid)
                                {
                                    wid = sz.Width;
                                }
                            }
                        }
                    }

                    // set new column size
                    if (wid > -1)
                    {
                        sheet.Columns[j].Width = C1XLBook.PixelsToTwips(wid);
                    }
                }
            }
        }
        #endregion EXCEL & PERF
        #region XML

        /// <summary>
        /// Inserts the XML well.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="well">The well.</param>
        public static void InsertXMLWell(XmlWriter writer, Well well, bool bigPlate)
        {
            // The row letter comes from WellLocationY (0 gives "A"). On large plates rows past 26
            // get two letters, so 26 gives "AA" and 27 gives "AB". Without bigPlate, a Y of 26 or
            // more throws IndexOutOfRangeException.
            string row = string.Empty;
            int col = 0;

            if (!bigPlate || well.WellLocationY < ALPHABETS.Length)
            {
                row = ALPHABETS[well.WellLocationY].ToString();
            }
            else
            {
                row = string.Format("{0}{1}", ALPHABETS[0], ALPHABETS[well.WellLocationY - ALPHABETS.Length]);
            }

            // Columns are written 1-based.
            col = well.WellLocationX + 1;

            // The Coordinate element stays open; the caller must write its content and close it.
            writer.WriteStartElement("Coordinate");
            writer.WriteAttributeString("column", col.ToString());
            writer.WriteAttributeString("row", row);
        }

        #endregion // XML

        #region Shared Methods - SAVE/READ files

        #region Shared Method: SaveAndReadTempExcelFile
        /// <summary>
        /// Round-trips through a temporary file because the book is saved to a path here. The file
        /// name uses a timestamp down to ten-millionths of a second to avoid clashing with
        /// concurrent exports. The returned stream is positioned at its end.
        /// </summary>
        public static MemoryStream SaveAndReadTempExcelFile(C1XLBook book)
        {
            string name = DateTime.Now.ToString(TEMPFILEDATEFORMAT);
            string filePath = Path.GetTempPath() + "temporarySkanitExport " + name + ".xlsx";
            book.Save(filePath);

            // Open temp file, copy it into memoryStream and delete it
            MemoryStream streamOut = new MemoryStream();

            using (FileStream sourceStream = File.OpenRead(filePath))
            {
                sourceStream.CopyTo(streamOut);
            }

            // An exception during save or copy skips this delete, and the temporary file is left
            // behind.
            File.Delete(filePath);

            return streamOut;
        }
        #endregion

        #region Shared Method: SaveAndReadTempPdfFile
        /// <summary>
        /// Same temporary-file round trip as the Excel version, for PDF output; the returned stream
        /// is also positioned at its end.
        /// </summary>
        public static MemoryStream SaveAndReadTempPdfFile(C1PrintDocument pdf)
        {
            string name = DateTime.Now.ToString(TEMPFILEDATEFORMAT);
            string filePath = Path.GetTempPath() + "temporarySkanitExport " + name + ".pdf";

            Export.PdfExportProvider prov = new Export.PdfExportProvider();

            pdf.Export(filePath, prov, OutputRange.All, true);

            // Open temp file, copy it into memoryStream and delete it
            MemoryStream streamOut = new MemoryStream();

            using (FileStream sourceStream = File.OpenRead(filePath))
            {
                sourceStream.CopyTo(streamOut);
            }

            File.Delete(filePath);

            return streamOut;
        }
        #endregion

        #endregion

        #region Shared Method: TRUNCATE
        /// <summary>
        /// Truncates the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="maxLength">Maximum length.</param>
        public static string Truncate(this string value, int maxLength)
        {
            // Throws NullReferenceException on a null value. The "..." suffix makes the result up
            // to maxLength + 3 characters long, or shorter after the trim.
            if (value.Length > maxLength)
            {
                return value.Substring(0, maxLength).Trim() + "...";
            }

            return value;
        }

        /// <summary>
        /// Null or empty input gives string.Empty. Text longer than maxLength is wrapped, not cut.
        /// </summary>
        public static string TruncateWithBreaks(string text, int maxLength, bool allowBreaks = false, bool allowSpacesInBeginning = true)
        {
            string newtext = string.Empty;

            if (!string.IsNullOrEmpty(text))
            {
                if (text.Length <= maxLength)
                {
                    newtext = text;
                }
                else
                {
                    newtext = GetTextWithNewLines(text, maxLength, allowBreaks, allowSpacesInBeginning);
                }
            }

            return newtext;
        }
        #endregion

        #region Shared Method: DATA METHODS

        /// <summary>
        /// Saves the UI data.
        /// </summary>
        /// <param name="uiData">The UI data.</param>
        public static void SaveUIData(ReportExportUiData uiData, bool isDde)
        {
            // Captures the current culture's number format at export time, so later formatting
            // follows the thread's culture at this moment.
            NumberFormat = CultureInfo.CurrentCulture.NumberFormat;

            // The short export overloads pass no UI data; the other settings then stay as they are.
            if (uiData == null)
            {
                IsDde = isDde;
                return;
            }

            PhotometricDataNumberFormat = uiData.PhotometricDataNumberFormat;
            AlphaScreenDataNumberFormat = uiData.AlphaScreenDataNumberFormat;
            FluorometricDataNumberFormat = uiData.FluorometricDataNumberFormat;
            LuminescenceDataNumberFormat = uiData.LuminescenceDataNumberFormat;
            TrfDataNumberFormat = uiData.TrfDataNumberFormat;
            CalculatedDataNumberFormat = uiData.CalculatedDataNumberFormat;
            CalculatedDataNumberFormatType = uiData.CalculatedDataNumberFormatType;

            LaboratoryAddress = uiData.LaboratoryAddress;
            LaboratoryEmail = uiData.LaboratoryEmail;
            LaboratoryName = uiData.LaboratoryName;
            LaboratoryPhoneNumber = uiData.LaboratoryPhoneNumber;

            OpticalResponseCompensation = uiData.OpticalResponseCompensation;

            // These are process-wide static settings, so two exports running at the same time
            // overwrite each other's values.
            IsDde = isDde;
        }

        #endregion

        #region Shared Method: DELETE USELESS EMPTY LAST PAGE

        /// <summary>
        /// Pdf documents are ugly because there are always empty rows at the end of last
        /// page because of the calculation of the table size. We need to delete them.
        /// </summary>
        /// <param name="doc">The document.</param>
        public static void TrimLastPageEmptyRows(C1.C1Preview.C1PrintDocument doc)
        {
            // Only the last RenderTable in the body is trimmed. Working from its bottom row
            // upward, the walk stops at the first row that holds visible text.
            C1.C1Preview.RenderObjectCollection collection = doc.Body.Children;
            int lastTableIndex = -1;

            for (int i = collection.Count - 1; i >= 0; i--)
            {
                if (collection[i] is C1.C1Preview.RenderTable)
                {
                    lastTableIndex = i;
                    break;
                }
            }

            if (lastTableIndex != -1)
            {
                for (int row = ((C1.C1Preview.RenderTable)collection[lastTableIndex]).Rows.Count - 1; row >= 0; row--)
                {
                    bool delete = false;
                    for (int col = ((C1.C1Preview.RenderTable)collection[lastTableIndex]).Cols.Count - 1; col >= 0; col--)
                    {
                        if (!string.IsNullOrWhiteSpace(((C1.C1Preview.RenderTable)collection[lastTableIndex]).Cells[row, col].Text))
                        {
                            return;
                        }

                        // A row counts as padding only when some cell contains whitespace, such as
                        // the EMPTY placeholder. Rows with only empty cells are passed over
                        // without being cleared.
                        if (string.IsNullOrWhiteSpace(((C1.C1Preview.RenderTable)collection[lastTableIndex]).Cells[row, col].Text)
                            && ((C1.C1Preview.RenderTable)collection[lastTableIndex]).Cells[row, col].Text.Length > 0)
                        {
                            delete = true;
                        }
                    }

                    if (delete)
                    {
                        for (int col = ((C1.C1Preview.RenderTable)collection[lastTableIndex]).Cols.Count - 1; col >= 0; col--)
                        {
                            ((C1.C1Preview.RenderTable)collection[lastTableIndex]).Cells[row, col].Text = string.Empty;
                        }
                    }
                }
            }
        }

        #endregion // Shared Method: DELETE USELESS EMPTY LAST PAGE

        /// <summary>
        /// True when the step itself or one of its ancestors is a kinetic loop; the true argument
        /// includes the step itself in the search.
        /// </summary>
        public static bool IsKineticSource(Step step)
        {
            return step != null && step.GetAncestor(StepType.KineticLoop, true) != null;
        }

        /// <summary>
        /// Returns the sample unit only when every row shares the same non-blank unit; otherwise,
        /// or for an empty list, it returns string.Empty. A null list throws.
        /// </summary>
        public static string GetCurveXUnit(List<ResultDataStructures.CurveFitResultRow> list)
        {
            ResultDataStructures.CurveFitResultRow firstResult = list.FirstOrDefault();

            if (firstResult != null)
            {
                string unit = firstResult.Sample.Unit;
                foreach (ResultDataStructures.CurveFitResultRow result in list)
                {
                    if (unit != result.Sample.Unit)
                    {
                        return string.Empty;
                    }
                }

                if (string.IsNullOrWhiteSpace(unit))
                {
                    return string.Empty;
                }

                return unit;
            }
            return string.Empty;
        }

        #endregion // Excel & Pdf Export
        #endregion // Public
        #region Shared Methods

        /// <summary>
        /// Insert a '\n' character inside the string every given amount of characters
        /// placing them inbetween the nearest spaces.
        /// </summary>
        /// <param name="value">String to insert breaks in</param>
        /// <param name="charactersToWrapAt">Number of characters in each line</param>
        /// <remarks>Not fit for really long one word sentences (they will be added to the lines as is)</remarks>
        private static string GetTextWithNewLines(string value = "", int charactersToWrapAt = 35, bool allowBreaks = false, bool allowSpacesInBeginning = true)
        {
            // Null and whitespace-only input is returned as it is.
            if (string.IsNullOrWhiteSpace(value))
            {
                return value;
            }

            // Only one pass is made, so four spaces become two, not one.
            value = value.Replace("  ", " ");

            if (!allowBreaks)
            {
                // replacing \r and \n gave us unwanted symbols in gui, but works pritty fine in exports
                if (allowSpacesInBeginning)
                {
                    // Only the exact Environment.NewLine sequence ("\r\n" on Windows) is replaced;
                    // a lone "\n" or "\r" stays.
                    value = value.Replace(Environment.NewLine, " ");
                }
                else
                {
                    value = value.Replace(Environment.NewLine, string.Empty);
                }
            }
            else
            {
                string fVal = string.Empty;

                if (allowSpacesInBeginning)
                {
                    // With breaks allowed, each "\r" marks a line. Each line is wrapped on its own
                    // through TruncateWithBreaks, with breaks turned off to stop the recursion.
                    fVal = value.Replace("\n", "  ");
                }
                else
                {
                    fVal = value.Replace("\n", string.Empty);
                }

                string[] sms = fVal.Split('\r');

                string result = string.Empty;

                if (allowSpacesInBeginning)
                {
                    result += " ";
                }

                for (int i = 0; i < sms.Length; i++)
                {
                    result += ExportHelper.TruncateWithBreaks(sms[i], charactersToWrapAt, false, allowSpacesInBeginning);
                    if (i < sms.Length - 1)
                    {
                        result += allowSpacesInBeginning ? "\n " : "\n";
                    }
                }
                return result;
            }

            string[] words = value.Split(' '); // SLOW
            var sb = new StringBuilder();
            var subLineSb = new StringBuilder();
            var parsedLines = new List<string>();

            foreach (string w in words)
            {
                if (w.Length > charactersToWrapAt)
                {
                    // Any word longer than the limit is cut into limit-sized pieces. For a limit
                    // of 3, "abcdefg" gives "abc", "def" and "g".
                    foreach (var s in Regex.Replace(w, @".{" + charactersToWrapAt + "}", "$0\n").Split('\n'))
                    { // SLOW
                        parsedLines.Add(s);
                    }
                }
                else
                {
                    parsedLines.Add(w);
                }
            }

            foreach (string w in parsedLines)
            {
                string cW = w;
                bool allowSkip = false;

                if (cW.Length > charactersToWrapAt)
                {
                    cW = Regex.Replace(cW, @".{" + charactersToWrapAt + "}", "$0\n    "); // SLOW
                    allowSkip = true;
                }

                // A word joins the current line when the line length plus the word plus one
                // separating space fits the limit.
                if ((subLineSb.Length + cW.Length) + 1 <= charactersToWrapAt || allowSkip)
                {
                    sb.AppendFormat(" {0}", cW);
                    subLineSb.AppendFormat(" {0}", cW);
                }
                else
                {
                    // Only the first word, while nothing is written yet, is appended with no
                    // break and no space.
                    if (sb.Length == 0)
                    {
                        sb.Append(cW);
                        subLineSb.Append(cW);
                    }
                    else
                    {
                        subLineSb.Clear();
                        if (allowSpacesInBeginning)
                        {
                            // A wrapped line starts with four spaces of indent, or two when
                            // leading spaces are not allowed.
                            sb.AppendFormat("{0}    {1}", Environment.NewLine, cW);
                            subLineSb.AppendFormat(" {0}", cW);
                        }
                        else
                        {
                            sb.AppendFormat("{0}  {1}", Environment.NewLine, cW);
                            subLineSb.AppendFormat(" {0}", cW);
                        }
                    }
                }
            }

            if (!allowSpacesInBeginning && sb.Length > 0 && sb[0] == ' ')
            {
                // Removes the leading space added before the first word; a first word as long as
                // the limit is appended without one.
                sb = sb.Remove(0, 1);
            }

            return sb.ToString();
        }

        #endregion // Shared Methods
        #endregion // Methods
    }
}
