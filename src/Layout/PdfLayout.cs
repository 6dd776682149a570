/*
 * Renders a session's plate layout into a C1PrintDocument as one RenderTable per plate, per
 * quadrant of a 1536-well plate, or per page of up to twelve cuvettes. CreateLayoutExport sorts
 * the plates and records the page orientation, cuvette mode, well count and quadrant mode in
 * static fields. It then calls ProcessLayout or ProcessCuvettes and appends each returned table to
 * the document body. Those builders give each well a fixed table position and pass it to DrawWell,
 * which writes the replicate, group and dilution text and calls SetStyle for borders and sample
 * colour. SetFontSize and StringMaxWidth choose sizes and text limits from the static fields, so
 * they depend on CreateLayoutExport having set those fields for the current export.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using C1.C1Preview;
using Brimerel.MIP.Platform.Domain;
using System.Drawing;
using System.Windows.Media;

namespace Brimerel.MIP.Reader.Reporting.Layout
{
    using Session = Brimerel.MIP.Platform.Domain.Session;

    internal static class PdfLayout
    {
        /// <summary>
        /// Entry point. It needs at least one plate, because the well count is read from Plates[0].
        /// It sets the shared static fields that every helper reads before any table is built.
        /// </summary>
        public static void CreateLayoutExport(Session session, C1PrintDocument doc)
        {
            // Sorting by PlateNumber fixes the print order. The builders index this sorted list,
            // so a plate's position in it decides whether it is even or odd and therefore where
            // page breaks fall.
            List<Plate> plates = session.PlateLayout.Plates.OrderBy(x => x.PlateNumber).ToList();
            _landscape = doc.PageLayout.PageSettings.Landscape;


            // working with the page height and substracting margins, spaces and other design components
            Unit plateHeight;
            if (_landscape)
            {
                // In landscape each table gets the whole printable height: the page height minus
                // both margins and another 12 mm, taken as millimetres.
                plateHeight = new Unit(doc.PageLayout.PageSettings.Height.Value 
                    - doc.PageLayout.PageSettings.TopMargin.Value
                            - new Unit(12, UnitTypeEnum.Mm).Value
                            - doc.PageLayout.PageSettings.BottomMargin.Value, UnitTypeEnum.Mm); 
            }
            else
            {
                // In portrait the same figure is halved so that two tables fit on one page. For
                // example, a 297 mm page with 20 mm margins gives 297 − 20 − 12 − 20 = 245, so
                // each table is 122.5 mm high.
                plateHeight = new Unit((doc.PageLayout.PageSettings.Height.Value 
                    - doc.PageLayout.PageSettings.TopMargin.Value
                            - new Unit(12, UnitTypeEnum.Mm).Value
                            - doc.PageLayout.PageSettings.BottomMargin.Value) / 2, UnitTypeEnum.Mm);
            }
            // Cuvette mode comes from the type of the layout's default template. The well count on
            // the next line comes from the template of Plates[0] in the unsorted list. Both values
            // apply to the whole export.
            _cuvette = session.PlateLayout.DefaultPlateTemplate.Type == PlateTemplateType.Cuvette;
            _plateWellCount = session.PlateLayout.Plates[0].PlateTemplate.GetWellCount();

            // Cuvette exports return before _bigLayout is assigned. Only ProcessLayout reads that
            // flag.
            if (_cuvette)
            {
                for (int pageIteration = 0; pageIteration < Math.Ceiling(Convert.ToDouble(plates.Count) / MAXCUVETTESROW / PAGECUVETTEROWS); pageIteration++)
                {
                    doc.Body.Children.
                        Add(ProcessCuvettes(plateHeight, plates, pageIteration));
                }
                return;
            }

            // A 1536-well plate is split into four quadrant tables: 0 is top-left, 1 top-right, 2
            // bottom-left and 3 bottom-right. Each shows half of the columns and half of the rows.
            if (_plateWellCount == 1536)
            {
                _bigLayout = true;
                // The loop runs over plates on the outside and quadrants on the inside, so a
                // plate's four quadrants are printed one after another.
                for (int printingPage = 0; printingPage < plates.Count; printingPage++)
                {
                    for (int indexOfQuad = 0; indexOfQuad < 4; indexOfQuad++)
                    {
                        doc.Body.Children.Add(ProcessLayout(plateHeight, plates, printingPage, indexOfQuad));
                    }
                }
            }
            else
            {
                _bigLayout = false;

                for (int printingPage = 0; printingPage < plates.Count; printingPage++)
                {
                   doc.Body.Children.Add(ProcessLayout(plateHeight, plates, printingPage));
                }
            }

            

        }


        /// <summary>
        /// Method for creating table layout report for MTP layout
        /// </summary>
        /// <param name="tableHeight">Height of the table</param>
        /// <param name="plates">List of all plates to print</param>
        /// <param name="plateIndex">Iteration index</param>
        /// <param name="bigLayoutPart">Quarter of a 1536 well plate</param>
        /// <returns>RenderTable object</returns>
        private static RenderTable ProcessLayout(Unit tableHeight, List<Plate> plates, int plateIndex, int bigLayoutPart = 0)
        {
            RenderTable table = new RenderTable();
            // row is this table's title row. It becomes 1 when the table shares a page with the
            // table before it.
            int row = 0;
            int col = 0;

            string plateName = plates[plateIndex].Name;

            // portrait/landscape mode require different page breaks
            if (_plateWellCount != 1536 && plateIndex % 2 == 0 || (_plateWellCount == 1536 && bigLayoutPart % 2 == 0 || _landscape))
            {
                // && binds tighter than ||, so a page break is forced for even-indexed plates, for
                // quadrants 0 and 2, and for every table in landscape. In portrait, odd plates and
                // quadrants 1 and 3 continue on the same page below the previous table.
                table.BreakBefore = BreakEnum.Page;
            }
            else
            {
                // A table that shares a page starts one row lower, which leaves a blank row
                // between it and the table above.
                row += 1;
            }

            // rowStart is the row for the column numbers. It is one row under the title for plates
            // of up to 48 wells, and two rows under it (with one blank row between) for larger
            // plates.
            int rowStart = row;

            if (_plateWellCount <= 48)
            {
                rowStart += 1;
            }
            else
            {
                rowStart += 2;
            }

            // The height comes from CreateLayoutExport: the full printable height or half of it,
            // depending on orientation.
            table.Height = tableHeight;

            int wellXCount, wellYCount;

            if (_bigLayout)
            {
                // In quadrant mode the plate name is followed by the separator and the quadrant's
                // label, so the four tables of one plate can be told apart.
                switch (bigLayoutPart)
                {                 
                    case 0:
                        {
                            plateName += $"{Reporting.CommaSeparator} {Reporting.TopLeft}";            //topLeft
                            break;
                        }
                    case 1:
                        {
                            plateName += $"{Reporting.CommaSeparator} {Reporting.TopRight}";           //topRight
                            break;
                        }
                    case 2:
                        {
                            plateName += $"{Reporting.CommaSeparator} {Reporting.BottomLeft}";         // bottomLeft
                            break;
                        }
                    case 3:                                                                         // bottomRight
                        {
                            plateName += $"{Reporting.CommaSeparator} {Reporting.BottomRight}";
                            break;
                        }
                }

                // Each quadrant takes half of the template's columns and rows, and integer
                // division drops an odd remainder. For example, a 48 × 32 template gives 24
                // columns and 16 rows per quadrant.
                wellXCount = plates[plateIndex].PlateTemplate.WellCountX / 2;
                wellYCount = plates[plateIndex].PlateTemplate.WellCountY / 2;
            }
            else
            {
                wellXCount = plates[plateIndex].PlateTemplate.WellCountX;
                wellYCount = plates[plateIndex].PlateTemplate.WellCountY;
            }

            // header for current plate
            table.Cells[row, col].Text = string.Format("{0}: {1}", Reporting.PlateName, plateName);
            // The title starts with a span of 2 columns. The later assignments below widen it to 3
            // columns above 6 wells and to 5 in quadrant mode, and the last assignment is the one
            // that applies.
            table.Cells[row, col].SpanCols = 2;
            SetFontSize(table, TextType.Title, row, col);

            if (!_bigLayout)
            {
                // In normal tables the template name starts in column 3. Its span grows with the
                // well count: 10 columns above 48 wells, 4 above 12, 2 above 6, and no span for 6
                // wells or fewer.
                table.Cells[row, col + 3].Text = string.Format("{0}: {1}", Reporting.PlateTemplate, plates[plateIndex].PlateTemplate.Name);
                SetFontSize(table, TextType.Title, row, col + 3);

                if (_plateWellCount > 48)
                {
                    table.Cells[row, col + 3].SpanCols = 10;
                }
                else if (_plateWellCount > 12)
                {
                    table.Cells[row, col + 3].SpanCols = 4;
                }
                else if (_plateWellCount > 6)
                {
                    table.Cells[row, col + 3].SpanCols = 2;
                }
            }
            else
            {
                // Quadrant tables put the template name at column 6, because their title spans
                // columns 0 to 4.
                table.Cells[row, col + 6].Text = string.Format("{0}: {1}", Reporting.PlateTemplate, plates[plateIndex].PlateTemplate.Name);
                SetFontSize(table, TextType.Title, row, col + 6);
            }

            if (_plateWellCount > 6 && !_bigLayout)
            {
                table.Cells[row, col].SpanCols = 3;
            }
            else if(_bigLayout)
            {
                table.Cells[row, col].SpanCols = 5;
            }

            // Only the first matching branch applies, acting on the cell at column 4 (column 6 in
            // quadrant mode). 24 and 17 wells get 3 columns, 48 wells 6, larger normal plates 10,
            // and quadrant tables 20.
            if (_plateWellCount == 24 || _plateWellCount == 17)
            {
                table.Cells[row, col + 4].SpanCols = 3;
            }
            else if (_plateWellCount == 48 && !_bigLayout)
            {
                table.Cells[row, col + 4].SpanCols = 6;
            }
            else if (_plateWellCount > 48 && !_bigLayout)
            {
                table.Cells[row, col + 4].SpanCols = 10;
            }
            else if (_bigLayout)
            {
                table.Cells[row, col + 6].SpanCols = 20;
            }


            // Header for columns
            for (var i = 1; i <= wellXCount; i++)
            {
                // Column numbers go in rowStart from table column 1, because column 0 holds the
                // row labels. Quadrants 1 and 3 add wellXCount so that numbering continues across
                // the plate; for example, column 1 of a 24-wide quadrant shows 25.
                if (_plateWellCount == 1536)
                {
                    if (bigLayoutPart == 1 || bigLayoutPart == 3)
                    {
                        table.Cells[rowStart, i].Style.TextAlignHorz = AlignHorzEnum.Center;
                        table.Cells[rowStart, i].Text = (i + wellXCount).ToString();
                        SetFontSize(table, TextType.Coordinate, rowStart, i);
                        continue;
                    }
                }
                table.Cells[rowStart, i].Style.TextAlignHorz = AlignHorzEnum.Center;
                table.Cells[rowStart, i].Text = (i).ToString();
                SetFontSize(table, TextType.Coordinate, rowStart, i);
            }

            // Plates with more than 24 wells get one empty row between the column numbers and the
            // first well. The row labels and the wells below both use the shifted rowStart, so
            // they stay aligned.
            if (_plateWellCount > 24)
            {
                rowStart += 1;
            }

            // Header for rows
            if (wellYCount < ExportHelper.ALPHABETS.Length && !_bigLayout)
            {
                // Each row of wells takes CELLHEIGHT table rows. The label for row i goes on the
                // first of them, at rowStart + i × 3 + 1, which is the same table row where a well
                // with WellLocationY = i is drawn.
                for (var i = 0; i < wellYCount; i++)
                {
                    int actualRow = rowStart + (i * CELLHEIGHT) + 1;
                    table.Cells[actualRow, 0].Text = ExportHelper.ALPHABETS[i].ToString();
                    table.Cells[actualRow, 0].Style.TextAlignHorz = AlignHorzEnum.Center;
                    SetFontSize(table, TextType.Coordinate, actualRow, 0);
                }
            }
            else
            {
                // This branch runs in quadrant mode or when the plate has at least as many rows as
                // ALPHABETS has entries. Labels that fall past the end of the array are built from
                // two entries.
                for (var i = 0; i < wellYCount; i++)
                {
                    if (_bigLayout)
                    {
                        // The bottom quadrants label their rows as the lower half of the plate, so
                        // they use index i + wellYCount. For example, local row 0 of a 16-row
                        // quadrant takes entry 16.
                        if (bigLayoutPart == 2 || bigLayoutPart == 3)
                        {
                            int lowerLabelRow = rowStart + (i * CELLHEIGHT) + 1;

                            string lowerRowLabel = string.Empty;


                            if (i + wellYCount < ExportHelper.ALPHABETS.Length)
                            {
                                lowerRowLabel = string.Format("{0}", ExportHelper.ALPHABETS[i + wellYCount]);
                            }
                            else
                            {
                                // Past the end of the array, the label is the first entry followed
                                // by the entry at the overflow offset. With an array length of L,
                                // index L + 2 becomes entry 0 then entry 2. This stays within the
                                // array only while the index is below 2L.
                                lowerRowLabel = string.Format("{0}{1}", ExportHelper.ALPHABETS[0],
                                ExportHelper.ALPHABETS[i - ExportHelper.ALPHABETS.Length + wellYCount]);
                            }

                            table.Cells[lowerLabelRow, 0].Text = lowerRowLabel; 
                            table.Cells[lowerLabelRow, 0].Style.TextAlignHorz = AlignHorzEnum.Center;
                            SetFontSize(table, TextType.Coordinate, lowerLabelRow, 0);

                            // continue skips the top-half labelling below, which would otherwise
                            // overwrite this cell.
                            continue;
                        }

                    } 

                    int labelRow = rowStart + (i * CELLHEIGHT) + 1;
                    string rowLabel = string.Empty;

                    if (i < ExportHelper.ALPHABETS.Length)
                    {
                        rowLabel = string.Format("{0}", ExportHelper.ALPHABETS[i]);
                    }
                    else
                    {
                        // Normal tables with more rows than ALPHABETS entries use the same
                        // two-entry scheme, counting from index i.
                        rowLabel = string.Format("{0}{1}", ExportHelper.ALPHABETS[0],
                            ExportHelper.ALPHABETS[i - ExportHelper.ALPHABETS.Length]);
                    }


                    table.Cells[labelRow, 0].Text = rowLabel;
                    table.Cells[labelRow, 0].Style.TextAlignHorz = AlignHorzEnum.Center;
                    SetFontSize(table, TextType.Coordinate, labelRow, 0);
                }
            }


            // LINQ OrderBy is a stable sort, and the second OrderBy becomes the primary key. The
            // wells therefore end up ordered by Y and then by X, row by row, so the last well is
            // on the bottom row.
            List<Well> wells = plates[plateIndex].Wells.OrderBy(x => x.WellLocationX).OrderBy(x => x.WellLocationY).ToList();

            // These offsets are subtracted from well locations so that a quadrant's wells start at
            // its own top-left cell. They stay 0 in normal tables.
            int appendIndexX = 0;
            int appendIndexY = 0;

            if (_bigLayout)
            {
                switch (bigLayoutPart)
                {
                    // Each case keeps only the wells that fall in its half of X and its half of Y,
                    // replacing the full list built above.
                    case 0:                                                  //topLeft
                        {
                            wells =
                            plates[plateIndex].Wells
                                .Where(x => x.WellLocationX < wellXCount && x.WellLocationY < wellYCount)
                                .OrderBy(x => x.WellLocationX)
                                .OrderBy(x => x.WellLocationY)
                                .ToList();
                            break;
                        }
                    case 1:                                                  //topRight
                        {
                            wells =
                            plates[plateIndex].Wells
                                .Where(x => x.WellLocationX >= wellXCount && x.WellLocationY < wellYCount)
                                .OrderBy(x => x.WellLocationX)
                                .OrderBy(x => x.WellLocationY)
                                .ToList();
                            // Right-hand quadrants shift X back by wellXCount. The lower quadrants
                            // below shift Y back by wellYCount in the same way.
                            appendIndexX = wellXCount;
                            break;
                        }
                    case 2:                                                  // bottomLeft
                        {
                            wells =
                            plates[plateIndex].Wells
                                .Where(x => x.WellLocationX < wellXCount && x.WellLocationY >= wellYCount)
                                .OrderBy(x => x.WellLocationX)
                                .OrderBy(x => x.WellLocationY)
                                .ToList();
                            appendIndexY = wellYCount;
                            break;
                        }
                    case 3:                                                   // bottomRight
                        {
                            wells =
                            plates[plateIndex].Wells
                                .Where(x => x.WellLocationX >= wellXCount && x.WellLocationY >= wellYCount)
                                .OrderBy(x => x.WellLocationX)
                                .OrderBy(x => x.WellLocationY)
                                .ToList();
                            appendIndexX = wellXCount;
                            appendIndexY = wellYCount;
                            break;
                        }
                }
            }

            int c = 0;
            int r = 0;
            foreach (Well well in wells)
            {
                // X is shifted by one because column 0 holds the row labels, and rows are
                // CELLHEIGHT apart below rowStart. For example, quadrant 3 in landscape (rowStart
                // ends at 3) with 24 × 16 halves places a well at X 30, Y 20 in column 30 + 1 − 24
                // = 7 and row 60 + 3 + 1 − 48 = 16.
                c = well.WellLocationX + 1 - appendIndexX;
                r = (well.WellLocationY * CELLHEIGHT) + rowStart + 1 - appendIndexY * CELLHEIGHT;

                DrawWell(table, well, ref c, ref r);
            }

            // After the loop, r holds the top row of the last well, which lies on the bottom row.
            // r + CELLHEIGHT is the first row below the grid, and the space written one row
            // further down adds a fixed gap under portrait grids. If there are no wells, r stays 0
            // and the spacer goes into row 4.
            if(_plateWellCount > 6 && !_landscape)
            {
                table.Cells[r + CELLHEIGHT + 1, 0].Text = " ";
                table.Cells[r + CELLHEIGHT + 1, 0].Style.FontSize = 8;

            }
            

            return table;
        }

        /// <summary>
        /// Builds one page of cuvettes; slots after the
        /// last plate are still drawn but hidden so every page keeps the same grid.
        /// </summary>
        private static RenderTable ProcessCuvettes(
            Unit tableHeight,
            List<Plate> plates,
            int pageIndex)
        {
            RenderTable table = new RenderTable();

            table.Height = tableHeight;

            // This is the index of the first plate on this page. A page has 12 slots (4 per row ×
            // 3 rows), so page 1 starts at plate 12.
            int plateCounter = PAGECUVETTEROWS * MAXCUVETTESROW * pageIndex;
            // left is the number of real cuvettes on this page, capped at 12. For example, 13
            // plates give 12 on page 0 and 1 on page 1.
            int left = plates.Count - plateCounter < PAGECUVETTEROWS * MAXCUVETTESROW ? plates.Count - plateCounter : PAGECUVETTEROWS * MAXCUVETTESROW;

            int maxCuvettes = PAGECUVETTEROWS * MAXCUVETTESROW;

            int row = 0, col = 0;
            bool visible = true;

            for (int counter = 0; counter < maxCuvettes; counter++)
            {
                int plateIndex = counter + pageIndex * MAXCUVETTESROW * PAGECUVETTEROWS;
                Well well;

                if (counter < left)
                {
                    visible = true;
                    // The plate name goes CUVETTEHEIGHT + 2 = 6 rows below the slot's top row. For
                    // a well at Y 0, DrawWell and SetStyle fill rows row + 1 to row + 5, so the
                    // name sits just under the cuvette.
                    table.Cells[row + CUVETTEHEIGHT + 2, col].Text = plates[plateIndex].Name;
                    
                    // Each cuvette plate is drawn from its first well only, so every plate shown
                    // needs at least one well.
                    well = plates[plateIndex].Wells[0];
                }
                else
                {
                    visible = false;
                    table.Cells[row + CUVETTEHEIGHT + 2, col].Text = " ";

                    // Hidden slots reuse the first plate's first well as a placeholder. Because
                    // visible is false, DrawWell writes blanks instead of that well's data and
                    // gives the slot no outline.
                    well = plates[0].Wells[0];
                }

                // The well's location offsets the slot's column and rows. For example, a well at
                // (0, 0) is drawn in the slot's own column, starting at row + 1.
                int cellindex = well.WellLocationX + col;
                int rowindex = (well.WellLocationY * CELLHEIGHT) + row + 1;

                DrawWell(table, well, ref cellindex, ref rowindex, visible);

                // After every fourth slot (counters 3, 7 and 11), the next row of cuvettes starts
                // at column 0, 2 × CUVETTEHEIGHT = 8 rows lower. Otherwise the column moves on by
                // 2, which leaves an empty column between cuvettes.
                if (counter > 0 && (counter + 1) % MAXCUVETTESROW == 0)
                {
                    col = 0;
                    row += CUVETTEHEIGHT * 2;
                }
                else
                {
                    col += 2;
                }
            }

            return table;
        }

        /// <summary>
        /// cellTab and cellRow give the top cell of the well. A well without a replicate gets only
        /// the outline, or blanks in a hidden cuvette slot.
        /// </summary>
        private static void DrawWell(RenderTable table, Well well, ref int cellTab, ref int cellRow, bool visible = true)
        {
            if (well.Replicate != null)
            {
                // Grouped
                string samples = string.Empty;
                // The group names of the first sample are sorted by name and joined with the
                // separator; no separator is placed before the first name.
                foreach (SampleGroup sampleGroup in well.GetFirstSample().Groups.OrderBy(x => x.Name).ToList())
                {
                    if (!string.IsNullOrEmpty(samples))
                    {
                        samples += Reporting.CommaSeparator;
                    }
                    samples += sampleGroup.Name;
                }

                // Rated
                string dilutionText = string.Empty;

                // The third text line depends on the sample type: a ratio for diluted samples, a
                // concentration with its unit for non-diluted samples and working standards, and
                // empty for linearity and any other type.
                switch (well.GetFirstSample().SampleType)
                {
                    case SampleType.Diluted:
                        {
                            // The G29 format prints the number without trailing zeros, so a
                            // dilution of 2.50 gives "1:2.5".
                            dilutionText = string.Format("1:{0}", well.GetFirstSample().Dilution.ToString("G29"));
                            break;
                        }
                    case SampleType.NonDiluted:
                    case SampleType.WorkingStandard:
                        {
                            dilutionText = string.Format("{0} {1}",
                                well.GetFirstSample().Concentration.ToString("G29"),
                                well.GetFirstSample().Unit);
                            break;
                        }
                    case SampleType.Linearity:
                        {
                            break;
                        }
                }

                // A cuvette leaves its top row blank; SetStyle draws that row as the open top with
                // no fill. The three text lines go in rows 1 to 3.
                if (_cuvette)
                {
                    int maxWidth = StringMaxWidth();

                    table.Cells[cellRow, cellTab].Text = " ";

                    if (visible)
                    {
                        table.Cells[cellRow + 1, cellTab].Text = ExportHelper.Truncate(well.Replicate.Name, maxWidth);
                        table.Cells[cellRow + 2, cellTab].Text = ExportHelper.Truncate(samples, maxWidth);
                        // The dilution line gets half the width, using integer division. For
                        // example, the portrait cuvette width of 19 allows 9 characters.
                        table.Cells[cellRow + 3, cellTab].Text = ExportHelper.Truncate(dilutionText, maxWidth / 2);
                        SetStyle(table, cellRow, cellTab, well.GetFirstSample().SampleType);
                    }
                    else
                    {
                        // Cleanup unvisible cells
                        table.Cells[cellRow + 1, cellTab].Text = " ";
                        // A hidden slot skips SetStyle, so it gets neither borders nor colour, but
                        // its rows still hold blanks.
                        table.Cells[cellRow + 2, cellTab].Text = " ";
                        table.Cells[cellRow + 3, cellTab].Text = " ";
                    }
                }
                else
                {
                    int maxWidth = StringMaxWidth();

                    // Plate wells use their three rows for the replicate, the groups and the
                    // dilution, each cut to the same width.
                    table.Cells[cellRow, cellTab].Text = ExportHelper.Truncate(well.Replicate.Name, maxWidth);
                    table.Cells[cellRow + 1, cellTab].Text = ExportHelper.Truncate(samples, maxWidth);
                    table.Cells[cellRow + 2, cellTab].Text = ExportHelper.Truncate(dilutionText, maxWidth);

                    SetStyle(table, cellRow, cellTab, well.GetFirstSample().SampleType);
                }
            }
            else
            {
                // A visible empty cuvette gets an uncoloured outline. A hidden one only has its
                // text rows blanked.
                if (_cuvette)
                {
                    if (visible)
                    {
                        SetStyle(table, cellRow, cellTab, SampleType.Undefined);
                    }
                    else
                    {
                        // Cleanup unvisible cells
                        table.Cells[cellRow + 1, cellTab].Text = " ";
                        table.Cells[cellRow + 2, cellTab].Text = " ";
                        table.Cells[cellRow + 3, cellTab].Text = " ";
                    }
                }
                else
                {
                    SetStyle(table, cellRow, cellTab, SampleType.Undefined);
                }
            }
        }

        private static void SetStyle(RenderTable table, int row, int cell, SampleType sampleType)
        {
            // The number of rows to style is CUVETTEHEIGHT + 1 = 5 for cuvettes, which covers the
            // blank top, the three text rows and one closing row. It is CELLHEIGHT = 3 for plate
            // wells.
            int height = 0;

            // BorderStyle e.g. Celltype
            if (_cuvette)
            {
                height = CUVETTEHEIGHT + 1;
            }
            else
            {
                height = CELLHEIGHT;
            }

            // The first row gets the top style, the last row the bottom style, and any rows
            // between get the middle style.
            for (int i = 0; i < height; i++)
            {
                BorderStyle borderStyle;

                if (_cuvette)
                {
                    if (i == 0)
                    {
                        borderStyle = BorderStyle.CuvetteTop;
                    }
                    else if (i == height - 1)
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
                    if (i == 0)
                    {
                        borderStyle = BorderStyle.Top;
                    }
                    else if (i == height - 1)
                    {
                        borderStyle = BorderStyle.Bottom;
                    }
                    else
                    {
                        borderStyle = BorderStyle.Middle;
                    }
                }

                // Fontsizes
                SetFontSize(table, TextType.Cell, row + i, cell);

                // Borders
                switch (borderStyle)
                {
                    // The cuvette's top row has bold sides and a thin bottom line but no top line,
                    // giving it an open top. The middle rows keep the bold sides, and the last row
                    // closes with a bold bottom line.
                    case BorderStyle.CuvetteTop:
                        {
                            table.Cells[row + i, cell].Style.Borders.Left = LineDef.DefaultBold;
                            table.Cells[row + i, cell].Style.Borders.Right = LineDef.DefaultBold;
                            table.Cells[row + i, cell].Style.Borders.Bottom = LineDef.Default;
                            break;
                        }
                    case BorderStyle.CuvetteMiddle:
                        {
                            table.Cells[row + i, cell].Style.Borders.Left = LineDef.DefaultBold;
                            table.Cells[row + i, cell].Style.Borders.Right = LineDef.DefaultBold;
                            break;
                        }
                    case BorderStyle.CuvetteBottom:
                        {
                            table.Cells[row + i, cell].Style.Borders.Bottom = LineDef.DefaultBold;
                            table.Cells[row + i, cell].Style.Borders.Left = LineDef.DefaultBold;
                            table.Cells[row + i, cell].Style.Borders.Right = LineDef.DefaultBold;
                            break;
                        }
                    // Plate wells are thin closed boxes: a top line on the first row, a bottom
                    // line on the last row, and side lines on every row.
                    case BorderStyle.Top:
                        {
                            table.Cells[row + i, cell].Style.Borders.Top = LineDef.Default;
                            table.Cells[row + i, cell].Style.Borders.Left = LineDef.Default;
                            table.Cells[row + i, cell].Style.Borders.Right = LineDef.Default;
                            break;
                        }
                    case BorderStyle.Middle:
                        {
                            table.Cells[row + i, cell].Style.Borders.Left = LineDef.Default;
                            table.Cells[row + i, cell].Style.Borders.Right = LineDef.Default;
                            break;
                        }

                    case BorderStyle.Bottom:
                        {
                            table.Cells[row + i, cell].Style.Borders.Bottom = LineDef.Default;
                            table.Cells[row + i, cell].Style.Borders.Left = LineDef.Default;
                            table.Cells[row + i, cell].Style.Borders.Right = LineDef.Default;
                            break;
                        }
                }

                // Cellcolors
                if (borderStyle != BorderStyle.CuvetteTop && sampleType != SampleType.Undefined)
                {
                    // Every row except a cuvette's top row is filled with the sample type's light
                    // colour; Undefined leaves no fill. The colour is converted from
                    // System.Drawing to System.Windows.Media by copying its alpha, red, green and
                    // blue values.
                    System.Drawing.Color color = sampleType.GetLightSampleColor();

                    table.Cells[row + i, cell].Style.BackColor = System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);

                }
            }
        }


        /// <summary>
        /// Sizes are chosen from the well count set at the start of the export. Well counts that
        /// are not listed leave the cell's style unchanged.
        /// </summary>
        private static void SetFontSize(RenderTable table, TextType textType, int row, int cell)
        {
            // Cuvette
            if (_cuvette)
            {
                // In cuvette mode every text type uses the same font size and line spacing, and
                // the text type is ignored.
                table.Cells[row, cell].Style.FontSize = 8;
                table.Cells[row, cell].Style.LineSpacing = 83;
                return;
            }

            // MTP
            switch (textType)
            {
                // Titles and coordinates use size 12 for 6, 12 and 24 wells, size 10 for 17, 48
                // and 96 wells, and size 5 for 384 and 1536 wells.
                case TextType.Title:
                case TextType.Coordinate:
                    {
                        switch (_plateWellCount)
                        {
                            case 6:
                                {
                                    table.Cells[row, cell].Style.FontSize = 12;
                                    break;
                                }
                            case 12:
                                {
                                    table.Cells[row, cell].Style.FontSize = 12;
                                    break;
                                }
                            case 24:
                                {
                                    table.Cells[row, cell].Style.FontSize = 12;
                                    break;
                                }
                            case 17:
                                {
                                    table.Cells[row, cell].Style.FontSize = 10;
                                    break;
                                }
                            case 48:
                                {
                                    table.Cells[row, cell].Style.FontSize = 10;
                                    break;
                                }
                            case 96:
                                {
                                    table.Cells[row, cell].Style.FontSize = 10;
                                    break;
                                }
                            case 384:
                                {
                                    table.Cells[row, cell].Style.FontSize = 5;
                                    break;
                                }
                            case 1536:
                                {
                                    table.Cells[row, cell].Style.FontSize = 5;
                                    break;
                                }
                        }
                        break;
                    }
                // Well text is smaller than the headers and has its own line spacing: size 11 for
                // up to 24 wells, 9 for 48 wells, 7 for 17 and 96 wells, and 5 for 384 and 1536
                // wells.
                case TextType.Cell:
                    {
                        switch (_plateWellCount)
                        {
                            case 6:
                                {
                                    table.Cells[row, cell].Style.FontSize = 11;
                                    table.Cells[row, cell].Style.LineSpacing = 95;
                                    break;
                                }
                            case 12:
                                {
                                    table.Cells[row, cell].Style.FontSize = 11;
                                    table.Cells[row, cell].Style.LineSpacing = 95;
                                    break;
                                }
                            case 24:
                                {
                                    table.Cells[row, cell].Style.FontSize = 11;
                                    table.Cells[row, cell].Style.LineSpacing = 95;
                                    break;
                                }
                            case 17:
                                {
                                    table.Cells[row, cell].Style.FontSize = 7;
                                    table.Cells[row, cell].Style.LineSpacing = 80;
                                    break;
                                }
                            case 48:
                                {
                                    table.Cells[row, cell].Style.FontSize = 9;
                                    table.Cells[row, cell].Style.LineSpacing = 85;
                                    break;
                                }
                            case 96:
                                {
                                    table.Cells[row, cell].Style.FontSize = 7;
                                    table.Cells[row, cell].Style.LineSpacing = 80;
                                    break;
                                }
                            case 384:
                                {
                                    table.Cells[row, cell].Style.FontSize = 5;
                                    table.Cells[row, cell].Style.LineSpacing = 75;
                                    break;
                                }
                            case 1536:
                                {
                                    table.Cells[row, cell].Style.FontSize = 5;
                                    table.Cells[row, cell].Style.LineSpacing = 75;
                                    break;
                                }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Returns the character limit that DrawWell passes to ExportHelper.Truncate. For each case
        /// the landscape value is larger than the portrait one, and an unlisted well count returns
        /// 0 in either orientation.
        /// </summary>
        private static int StringMaxWidth()
        {


            if (_landscape)
            {
                // The cuvette check comes before the well-count switch, so cuvette mode always
                // uses 48 here and 19 in portrait, whatever the well count.
                if (_cuvette)
                {
                    return 48;
                }

                switch (_plateWellCount)
                {
                    case 6:
                    {
                        return 75;
                    }
                    case 12:
                    {
                        return 50;
                    }
                    case 24:
                    {
                        return 37;
                    }
                    case 48:
                    {
                        return 30;
                    }
                    case 17:
                    case 96:
                    {
                        return 26;
                    }
                    case 384:
                    case 1536:
                    {
                        return 9;
                    }
                    default:
                    {
                        return 0;
                    }
                }
            }

            // The portrait limits follow, with 4 as the smallest for 384- and 1536-well plates.
            if (_cuvette)
            {
                return 19;
            }

            switch (_plateWellCount)
            {
                case 6:
                    {
                        return 40;
                    }
                case 12:
                    {
                        return 18;
                    }
                case 24:
                    {
                        return 14;
                    }
                case 17:
                case 48:
                case 96:
                    {
                        return 10;
                    }
                case 384:
                case 1536:
                    {
                        return 4;  // minumum-4
                    }
                default:
                    {
                        return 0;
                    }
            }
        }

        /// <summary>
        /// Marks which part of a well's or cuvette's run of rows a table row belongs to; SetStyle
        /// chooses that row's borders from it.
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
        /// The text role that SetFontSize uses to choose a size for plate layouts.
        /// </summary>
        private enum TextType
        {
            Title,
            Coordinate,
            Cell
        }

        /// <summary>
        /// Table rows per row of wells. Well and label positions are multiplied by it, and SetStyle
        /// outlines this many rows per well.
        /// </summary>
        private const int CELLHEIGHT = 3;

        /// <summary>
        /// SetStyle styles CUVETTEHEIGHT + 1 rows per cuvette. Names are placed CUVETTEHEIGHT + 2
        /// rows below the slot's top, and rows of cuvettes are 2 × CUVETTEHEIGHT apart.
        /// </summary>
        private const int CUVETTEHEIGHT = 4;

        // Cuvette per row
        private const int MAXCUVETTESROW = 4;

        // Templte definition of the page for cuvettes
        private const int PAGECUVETTEROWS = 3;

        // simple constant for recognition of needed extra cells (MTP only)
        private static int _plateWellCount;

        // flags
        private static bool _cuvette;

        /// <summary>
        /// Set only in plate exports, and true only for 1536 wells. It switches ProcessLayout to
        /// quadrant sizes, labels and spans.
        /// </summary>
        private static bool _bigLayout;

        /// <summary>
        /// Orientation read from the page settings. It decides the table height, whether every
        /// table starts a new page, the footer spacer and the text widths.
        /// </summary>
        private static bool _landscape;



    }
}
