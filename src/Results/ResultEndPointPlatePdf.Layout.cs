using C1.C1Preview;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Reporting.Results
{
    public partial class ResultEndPointPlatePdf
    {
        /// <summary>
        /// Draws the result grid of one plate for one wavelength and one value of the wells. A
        /// 1536-well plate is drawn a quarter at a time (bigLayoutPart 0 top left, 1 top right,
        /// 2 bottom left, 3 bottom right). The plate name and the wavelength are written above this
        /// table by CreateHeader, which also starts new pages, so the table itself only holds the
        /// column numbers on top, the row letters on the left and CELLHEIGHT rows a well: the
        /// sample name, then the value (see DrawWellPlate).
        /// </summary>
        /// <param name="tableHeight">Height of the table</param>
        /// <param name="plates">The plates that have results</param>
        /// <param name="plateIndex">Index of the plate to draw</param>
        /// <param name="resultNode">The result node, passed on to DrawWellPlate</param>
        /// <param name="resultIndex">Running result index, shared across the tables of the section</param>
        /// <param name="wavelengthCounter">Index into the wavelength lists built by InitializeWavelengths</param>
        /// <param name="resultInWell">Index of the value in each result's Data</param>
        /// <param name="bigLayoutPart">Quarter of a 1536-well plate</param>
        /// <returns>RenderTable object</returns>
        private RenderTable ProcessLayout(Unit tableHeight, List<Plate> plates, int plateIndex, ResultTreeNode resultNode, ref int resultIndex, int wavelengthCounter, int resultInWell, int bigLayoutPart = 0)
        {
            RenderTable table = new RenderTable();
            Plate plate = plates[plateIndex];
            int row = 0;

            table.Height = tableHeight;

            int wellXCount;
            int wellYCount;
            // Offsets of the quarter in the full plate, in wells.
            int appendIndexX = 0;
            int appendIndexY = 0;

            if (_bigLayout)
            {
                // A quarter shows half the columns and half the rows of the full template.
                wellXCount = plate.PlateTemplate.WellCountX / 2;
                wellYCount = plate.PlateTemplate.WellCountY / 2;

                if (bigLayoutPart == 1 || bigLayoutPart == 3)
                {
                    appendIndexX = wellXCount;
                }

                if (bigLayoutPart == 2 || bigLayoutPart == 3)
                {
                    appendIndexY = wellYCount;
                }
            }
            else
            {
                wellXCount = plate.PlateTemplate.WellCountX;
                wellYCount = plate.PlateTemplate.WellCountY;
            }

            // rowStart is the row of the column numbers: one row below the top row for up to 48
            // wells, two rows below for larger plates.
            int rowStart = row;

            if (_plateWellCount <= 48)
            {
                rowStart += 1;
            }
            else
            {
                rowStart += 2;
            }

            // Header for columns; right quarters keep the numbering of the full plate.
            for (var i = 1; i <= wellXCount; i++)
            {
                table.Cells[rowStart, i].Style.TextAlignHorz = AlignHorzEnum.Center;
                table.Cells[rowStart, i].Text = (i + appendIndexX).ToString();
                SetFontSize(table, TextType.Coordinate, rowStart, i);
            }

            // Plates with more than 24 wells leave an extra row between the column numbers and the
            // first well row.
            if (_plateWellCount > 24)
            {
                rowStart += 1;
            }

            // Header for rows, on the first of the CELLHEIGHT rows of each well row; lower quarters
            // keep the lettering of the full plate (Q to Z, then AA to AF on a 1536-well plate).
            for (var i = 0; i < wellYCount; i++)
            {
                int actualRow = rowStart + (i * CELLHEIGHT) + 1;
                table.Cells[actualRow, 0].Text = ResultsCommon.GetWellNameChars(plate.PlateTemplate.WellCountY, i + appendIndexY);
                table.Cells[actualRow, 0].Style.TextAlignHorz = AlignHorzEnum.Center;
                SetFontSize(table, TextType.Coordinate, actualRow, 0);
            }

            List<Results> resultsInPlate = GetLayoutResults(plate, resultNode, wavelengthCounter);

            // The wells of the plate (or of the quarter), row by row, left to right.
            List<Well> wells = plate.Wells
                .Where(x => x.WellLocationX >= appendIndexX && x.WellLocationX < appendIndexX + wellXCount
                    && x.WellLocationY >= appendIndexY && x.WellLocationY < appendIndexY + wellYCount)
                .OrderBy(x => x.WellLocationY)
                .ThenBy(x => x.WellLocationX)
                .ToList();

            foreach (Well well in wells)
            {
                // Column 0 holds the row letters, so well X 0 lands in table column 1; each well row
                // takes CELLHEIGHT table rows. Quarters are shifted to start at their own top left.
                int cellTab = well.WellLocationX + 1 - appendIndexX;
                int cellRow = ((well.WellLocationY - appendIndexY) * CELLHEIGHT) + rowStart + 1;

                DrawWellPlate(table, well, resultsInPlate, ref cellTab, ref cellRow, ref resultIndex, resultInWell, resultNode);
            }

            if (_plateWellCount > 6)
            {
                // A blank row in 8 pt below the last well row pads the table under the grid.
                int spacerRow = rowStart + (wellYCount * CELLHEIGHT) + 2;
                table.Cells[spacerRow, 0].Text = " ";
                table.Cells[spacerRow, 0].Style.FontSize = 8;
            }

            return table;
        }

        /// <summary>
        /// The results of one plate that belong to the table of the given wavelength index. The
        /// wavelength lists are built again with InitializeWavelengths, so the index means the same
        /// wavelength (or excitation/emission pair) as in the header written by CreateHeader. When
        /// only one table a plate is drawn, all results of the plate are used.
        /// </summary>
        private List<Results> GetLayoutResults(Plate plate, ResultTreeNode resultNode, int wavelengthCounter)
        {
            List<int> wavelengths = new List<int>();
            List<WavelengthPair> wavelengthPairs = new List<WavelengthPair>();
            int wavelengthCount = 1;

            InitializeWavelengths(ref wavelengths, ref wavelengthPairs, ref wavelengthCount,
                resultNode.Calculation.Item.WavelengthInfo, _resultsTotal.First().Calculation);

            IEnumerable<Results> resultsInPlate = _resultsTotal.Where(x => x.Plate != null && x.Plate.Id == plate.Id);

            if (wavelengthCount > 1)
            {
                // Pairs take priority over single wavelengths, as in the header.
                if (wavelengthPairs.Count > wavelengthCounter)
                {
                    WavelengthPair pair = wavelengthPairs[wavelengthCounter];
                    resultsInPlate = resultsInPlate.Where(x => x.ExcitationWavelength == pair.Ex && x.EmissionWavelength == pair.Em);
                }
                else if (wavelengths.Count > wavelengthCounter)
                {
                    // A single wavelength list holds the excitation wavelengths when no emission
                    // is used, else the emission wavelengths.
                    int wavelength = wavelengths[wavelengthCounter];
                    resultsInPlate = resultsInPlate.Where(x => (x.EmissionWavelength != 0 ? x.EmissionWavelength : x.ExcitationWavelength) == wavelength);
                }
            }

            return resultsInPlate.ToList();
        }
    }
}
