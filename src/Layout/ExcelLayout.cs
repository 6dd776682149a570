/*
 * Writes a plate layout into an Excel sheet. CreateLayoutExport walks the session's plates in
 * plate-number order. For each plate it either places a single cuvette well in a band of up to ten
 * side by side, or draws a full plate block with column numbers, merged row labels and one
 * three-row stack per well. DrawWell fills each stack with the replicate name, sorted group names
 * and a dilution or concentration line, then calls SetStyle per row for borders and a sample-type
 * fill. Wells without a replicate become a merged blank cell instead. A running sheet row is
 * pushed down by each plate or band.
 */
using System;
using System.Linq;
using C1.WPF.Excel;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Reader.Reporting.Layout
{
    using Session = Brimerel.MIP.Platform.Domain.Session;

    internal static class ExcelLayout
    {
        #region CharSetUp
        /// <summary>
        /// Each well stack takes this many sheet rows: replicate name, group names, then dilution
        /// or concentration.
        /// </summary>
        private const int CELLHEIGHT = 3;
        /// <summary>
        /// Used to place the cuvette name at band start plus five and to start the next band six
        /// rows lower.
        /// </summary>
        private const int CUVETTEHEIGHT = 4;
        /// <summary>
        /// Cuvettes placed side by side before the layout wraps to a new band.
        /// </summary>
        private const int MAXCUVETTESROW = 10;
        /// <summary>
        /// Row-label alphabet; rows past its length are labelled with an A prefix.
        /// </summary>
        private const string ROWLET = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        #endregion

        #region LayoutExport
        public static void CreateLayoutExport(Session session, XLSheet sheet, int row = 0)
        {
            // locStartHorz is the running sheet row: it starts at the caller's row and every plate
            // block or full cuvette band moves it down.
            var locStartHorz = row;
            // plateLeft is only ever set to 0, so every block is anchored at the first column.
            var plateLeft = 0;
            // Counts completed cuvette bands; it pulls the column offset back to the left edge for
            // each new band.
            var currentRow = 0;

            var plates = session.PlateLayout.Plates.OrderBy(x => x.PlateNumber).ToList();

            for (var plateIndex = 0; plateIndex < plates.Count; plateIndex++)
            {
                // The session's default template, not the plate's own, chooses the cuvette path
                // for every plate.
                if (session.PlateLayout.DefaultPlateTemplate.Type == PlateTemplateType.Cuvette)
                {
                    // Gives odd columns two apart, restarting each band: index 0 gives 1 and index
                    // 9 gives 19; after the wrap currentRow is 1, so index 10 gives 21 - 20 = 1.
                    var cuvetOffset = ((plateIndex + 1) * 2) - currentRow * MAXCUVETTESROW * 2 - 2 + 1;
                    // The cuvette name goes below the drawn cuvette, on the band's last row.
                    sheet[locStartHorz + CUVETTEHEIGHT + 1, plateLeft + cuvetOffset].Value = plates[plateIndex].Name;
                    //cuvettes plates only have 1 well
                    var well = plates[plateIndex].Wells[0];
                    var cellRow = locStartHorz + 1;
                    var cellCol = well.WellLocationX + cuvetOffset;
                    // With WellLocationY 0 this is band start plus two; DrawWell styles from one
                    // row above, so the cuvette spans band start plus one to plus four.
                    var wellRow = (well.WellLocationY * CELLHEIGHT) + cellRow + 1;
                    DrawWell(sheet, well, cellCol, wellRow, true);
                    // Wraps after every tenth cuvette (indexes 9, 19, ...), so the next one starts
                    // at column 1 of a band six rows lower.
                    if (plateIndex > 0 && (plateIndex + 1) % MAXCUVETTESROW == 0)
                    {
                        currentRow++;
                        plateLeft = 0;
                        locStartHorz += CUVETTEHEIGHT + 2;
                    }
                }
                else
                {
                    sheet[locStartHorz, plateLeft].Value = Reporting.PlateName;
                    sheet[locStartHorz, plateLeft + 1].Value = plates[plateIndex].Name;
                    locStartHorz++;
                    sheet[locStartHorz, plateLeft].Value = Reporting.PlateTemplate;
                    sheet[locStartHorz, plateLeft + 1].Value = plates[plateIndex].PlateTemplate.Name;

                    // One blank row follows the template row; startHorz is the column-number row
                    // and the well grid starts one row below it.
                    var startHorz = locStartHorz + 2;
                    // A single centred style object is shared by this plate's column numbers and
                    // row labels.
                    var cellStyle = new XLStyle(sheet.Book);
                    cellStyle.AlignHorz = XLAlignHorzEnum.Center;
                    cellStyle.AlignVert = XLAlignVertEnum.Center;

                    // Column numbers start at sheet column 1 because column 0 holds the row
                    // labels.
                    for (var cellLeft = 1; cellLeft <= plates[plateIndex].PlateTemplate.WellCountX; cellLeft++)
                    {
                        sheet[startHorz, cellLeft].Style = cellStyle;
                        sheet[startHorz, cellLeft].Value = cellLeft;
                    }

                    // Plates with fewer rows than letters get single letters; taller plates take
                    // the else branch.
                    if (plates[plateIndex].PlateTemplate.WellCountY < ROWLET.Length)
                    {
                        for (var cellUp = 0; cellUp < plates[plateIndex].PlateTemplate.WellCountY; cellUp++)
                        {
                            var labelRow = startHorz + (cellUp * CELLHEIGHT) + 1;
                            sheet[labelRow, 0].Value = ROWLET[cellUp].ToString();
                            // Each label is merged over its three well rows so it stands centred
                            // beside them.
                            sheet.MergedCells.Add(new XLCellRange(labelRow, labelRow + 2, 0, 0));
                            sheet[labelRow, 0].Style = cellStyle;
                        }
                    }
                    else
                    {
                        for (var cellUp = 0; cellUp < plates[plateIndex].PlateTemplate.WellCountY; cellUp++)
                        {
                            var labelRow = startHorz + (cellUp * CELLHEIGHT) + 1;
                            string rowName;
                            if (cellUp < ROWLET.Length)
                            {
                                rowName = $"{ROWLET[cellUp]}";
                            }
                            else
                            {
                                // Index 26 becomes AA and index 27 becomes AB.
                                rowName = $"{ROWLET[0]}{ROWLET[cellUp - ROWLET.Length]}";
                            }

                            sheet[labelRow, 0].Value = rowName;
                            sheet.MergedCells.Add(new XLCellRange(labelRow, labelRow + 2, 0, 0));
                            sheet[labelRow, 0].Style = cellStyle;
                        }
                    }

                    foreach (var well in plates[plateIndex].Wells)
                    {
                        // WellLocationX is zero-based; adding 1 keeps column 0 free for labels.
                        var cellCol = well.WellLocationX + 1;
                        var cellRow = (well.WellLocationY * CELLHEIGHT) + startHorz + 1;
                        DrawWell(sheet, well, cellCol, cellRow);
                    }
                    // Moves past the grid plus a gap: for an 8-row plate starting at row r, name
                    // is r, template r+1, header r+3, wells r+4 to r+27, and the next plate starts
                    // at r+30.
                    locStartHorz += (plates[plateIndex].PlateTemplate.WellCountY * CELLHEIGHT) + 5;
                }
            }
            // Two rows below the last block a single space is written into column 0.
            locStartHorz += 2;
            sheet[locStartHorz, 0].Value = " ";
        }

        /// <summary>
        /// cellRow is the top row of the well's three-row stack; cuvette mode also styles a cap row
        /// above it.
        /// </summary>
        private static void DrawWell(XLSheet sheet, Well well, int cellTab, int cellRow, bool cuvette = false)
        {
            // Only wells with a replicate get text, and the first sample supplies groups, type and
            // values.
            if (well.Replicate != null)
            {
                string line1 = string.Empty;
                // Group names are sorted and joined with the comma separator, so groups B and A
                // read A, separator, B.
                foreach (var group in well.GetFirstSample().Groups.OrderBy(x => x.Name).ToList())
                {
                    if (!string.IsNullOrEmpty(line1))
                    {
                        line1 += Brimerel.MIP.Reader.Reporting.Reporting.CommaSeparator;
                    }

                    line1 += group.Name;
                }

                var line2 = string.Empty;
                // Unknowns show 1:dilution, standards and QCs show concentration and unit, and
                // blanks or any other type leave the third row empty.
                switch (well.GetFirstSample().SampleType)
                {
                    case SampleType.Unknown:
                        line2 = $"1:{well.GetFirstSample().Dilution:G29}";
                        break;
                    case SampleType.Standard:
                    case SampleType.QC:
                        line2 = $"{well.GetFirstSample().Concentration:G29} {well.GetFirstSample().Unit}";
                        break;
                    case SampleType.Blank:
                        break;
                }

                sheet[cellRow, cellTab].Value = well.Replicate.Name;
                sheet[cellRow + 1, cellTab].Value = line1;
                sheet[cellRow + 2, cellTab].Value = line2;

                if (cuvette)
                {
                    // The cuvette outline starts one row above the text; SetStyle gives that cap
                    // row no fill.
                    SetStyle(sheet, cellRow - 1, cellTab, BorderStyle.CuvetteTop, well.GetFirstSample().SampleType);
                    SetStyle(sheet, cellRow, cellTab, BorderStyle.CuvetteMiddle, well.GetFirstSample().SampleType);
                    SetStyle(sheet, cellRow + 1, cellTab, BorderStyle.CuvetteMiddle, well.GetFirstSample().SampleType);
                    SetStyle(sheet, cellRow + 2, cellTab, BorderStyle.CuvetteBottom, well.GetFirstSample().SampleType);
                    return;
                }

                SetStyle(sheet, cellRow, cellTab, BorderStyle.Top, well.GetFirstSample().SampleType);
                SetStyle(sheet, cellRow + 1, cellTab, BorderStyle.Middle, well.GetFirstSample().SampleType);
                SetStyle(sheet, cellRow + 2, cellTab, BorderStyle.Bottom, well.GetFirstSample().SampleType);

                return;
            }

            // A well without a replicate becomes one merged three-row cell with no text or border.
            sheet.MergedCells.Add(new XLCellRange(cellRow, cellRow + 2, cellTab, cellTab));
        }

        /// <summary>
        /// Builds a new style for every cell, so borders and fill are set per cell.
        /// </summary>
        private static void SetStyle(XLSheet sheet, int row, int cell, BorderStyle borderStyle, SampleType sampleType)
        {
            var style = new XLStyle(sheet.Book);

            switch (borderStyle)
            {
                case BorderStyle.CuvetteTop:
                    style.BorderLeft = XLLineStyleEnum.Medium;
                    style.BorderRight = XLLineStyleEnum.Medium;
                    style.BorderBottom = XLLineStyleEnum.Thin;
                    break;
                case BorderStyle.CuvetteMiddle:
                    style.BorderLeft = XLLineStyleEnum.Medium;
                    style.BorderRight = XLLineStyleEnum.Medium;
                    break;
                case BorderStyle.CuvetteBottom:
                    style.BorderBottom = XLLineStyleEnum.Medium;
                    style.BorderLeft = XLLineStyleEnum.Medium;
                    style.BorderRight = XLLineStyleEnum.Medium;
                    break;
                case BorderStyle.Top:
                    style.BorderTop = XLLineStyleEnum.Thin;
                    style.BorderLeft = XLLineStyleEnum.Thin;
                    style.BorderRight = XLLineStyleEnum.Thin;
                    break;
                case BorderStyle.Middle:
                    style.BorderLeft = XLLineStyleEnum.Thin;
                    style.BorderRight = XLLineStyleEnum.Thin;
                    break;
                case BorderStyle.Bottom:
                    style.BorderBottom = XLLineStyleEnum.Thin;
                    style.BorderLeft = XLLineStyleEnum.Thin;
                    style.BorderRight = XLLineStyleEnum.Thin;
                    break;
            }

            // Every kind except CuvetteTop gets the light colour of the sample type, converted to
            // a WPF colour.
            if (borderStyle != BorderStyle.CuvetteTop)
            {
                var color = Helpers.GetLightSampleColor(sampleType, null);
                style.BackColor = System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
            }

            sheet[row, cell].Style = style;
        }

        #region Nested type: BorderStyle

        private enum BorderStyle
        {
            Top = 0,
            Middle = 1,
            Bottom = 2,
            CuvetteTop = 3,
            CuvetteMiddle = 4,
            CuvetteBottom = 5
        }

        #endregion
    }
        #endregion
}
