using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimerel.MIP.Reader.Reporting.Results
{
    /// <summary>
    /// Writes the list form of the endpoint results: per plate (or once for cuvettes) a bold
    /// header row and then one row per entry of _endpointCollection.
    /// </summary>
    partial class ResultEndPoint
    {
        /// <summary>
        /// The name the ratio column is looked up by in the saved grid settings. CalculationDataType
        /// has no member for it, so a settings file without this name gets the column appended.
        /// </summary>
        private const string LIST_RATIO_COLUMN = "Ratio";

        /// <summary>
        /// Writes the header row of one list block and works out its columns. In default order the
        /// columns are Plate, Well, Sample, Group, Type, then excitation and emission wavelength when
        /// the results carry a wavelength, then the ratio when the values are a ratio, then one
        /// column per entry of the results' Data. With saved grid settings the visible saved
        /// columns come first in their saved order, hidden ones are left out, and columns the
        /// settings don't name follow in default order. The columns are written side by side from
        /// startCol, without gaps.
        /// </summary>
        /// <param name="row">The row the header is written to; moved to the row after it.</param>
        /// <param name="wellsTotal">All results of the list, ordered by plate and time.</param>
        /// <param name="resultNode">The result node.</param>
        /// <param name="calculation">Whether the results are calculated results.</param>
        /// <param name="isSingleWavelength">Whether the measurement used one wavelength.</param>
        /// <param name="startCol">The first column of the list.</param>
        /// <param name="startRow">Set to the row of this header.</param>
        /// <param name="boldStyle">The style of the header cells.</param>
        /// <param name="isCuvette">Cuvette results make one block of all results.</param>
        /// <param name="plate">The plate name of this block (empty for cuvettes).</param>
        /// <param name="tabWavelengthEx">The excitation wavelength column, or null when not written.</param>
        /// <param name="tabWavelengthEm">The emission wavelength column, or null when not written.</param>
        /// <param name="tabRatio">The ratio column, or null when not written.</param>
        /// <param name="isRatio">Whether the values are a ratio.</param>
        /// <param name="existsWavelength">Whether the wavelength columns are written.</param>
        /// <param name="colCount">The number of columns of the header.</param>
        private void WriteListHeaders(ref int row, List<Results> wellsTotal, ResultTreeNode resultNode, bool calculation, bool isSingleWavelength, int startCol, ref int startRow, StyleData boldStyle, bool isCuvette, string plate, out UITabInfo tabWavelengthEx, out UITabInfo tabWavelengthEm, out UITabInfo tabRatio, out bool isRatio, out bool existsWavelength, out int colCount)
        {
            var blockResults = GetListBlockResults(wellsTotal, isCuvette, plate);
            var firstResult = blockResults.First();

            // A wavelength of 0 means "not used", so the wavelength columns are written only when
            // a result of the block has one in use; the values keep their 0 for the other one.
            existsWavelength = blockResults.Any(x => x.ExcitationWavelength != 0 || x.EmissionWavelength != 0);
            isRatio = calculation && IsListRatio(firstResult);

            var columns = GetListColumns(firstResult, existsWavelength, isRatio);
            tabWavelengthEx = GetListColumnTab(columns, CalculationDataType.WaveLengthEx.ToString());
            tabWavelengthEm = GetListColumnTab(columns, CalculationDataType.WaveLengthEm.ToString());
            tabRatio = GetListColumnTab(columns, LIST_RATIO_COLUMN);
            colCount = columns.Count;

            startRow = row;
            // In default order GetFixedColumn hands out the columns one after the other from here.
            _listExportTab = startCol;
            foreach (var column in columns)
            {
                var col = GetFixedColumn(column.Item1, startCol, 0, _defaultOrder, ref _listExportTab);
                WriteExport(row, col, GetListHeaderText(column, firstResult), boldStyle);
            }
            row++;
        }

        /// <summary>
        /// Writes one list row for one entry of _endpointCollection, in the columns of its block's
        /// header. The values are right aligned and struck out when the result is saturated
        /// (black) or disabled (grey), with the category colour as back colour where there is one.
        /// </summary>
        /// <param name="row">The row to write to; moved to the next row.</param>
        /// <param name="wellsTotal">All results of the list, ordered by plate and time.</param>
        /// <param name="resultNode">The result node.</param>
        /// <param name="startCol">The first column of the list.</param>
        /// <param name="startRow">The row of the block's header; not changed here.</param>
        /// <param name="isCuvette">Cuvette results make one block of all results.</param>
        /// <param name="replicate">The entry of _endpointCollection to write.</param>
        /// <param name="tabWavelengthEx">The excitation wavelength column from the header.</param>
        /// <param name="tabWavelengthEm">The emission wavelength column from the header.</param>
        /// <param name="tabRatio">The ratio column from the header.</param>
        /// <param name="isRatio">Whether the values are a ratio, from the header.</param>
        /// <param name="existsWavelength">Whether the wavelength columns exist, from the header.</param>
        /// <param name="colCount">The number of columns of the block; grows when a row has more values than the header.</param>
        private void WriteListResults(ref int row, List<Results> wellsTotal, ResultTreeNode resultNode, int startCol, ref int startRow, bool isCuvette, ResultData replicate, ref UITabInfo tabWavelengthEx, UITabInfo tabWavelengthEm, UITabInfo tabRatio, bool isRatio, bool existsWavelength, ref int colCount)
        {
            // The block is found again from the entry's plate, so the columns are the header's.
            var blockResults = GetListBlockResults(wellsTotal, isCuvette, replicate.Plate);
            var firstResult = blockResults.First();
            var columns = GetListColumns(firstResult, existsWavelength, isRatio);

            _listExportTab = startCol;
            foreach (var column in columns)
            {
                var key = column.Item1.Name;
                var tab = column.Item1;
                string value = null;
                StyleData style = null;

                if (column.Item2 >= 0)
                {
                    if (column.Item2 < replicate.Data.Count)
                    {
                        var entry = replicate.Data[column.Item2];
                        value = entry.Item2;
                        style = GetListValueStyle(replicate, entry.Item3);
                    }
                }
                else if (key == CalculationDataType.Plate.ToString())
                {
                    value = replicate.Plate;
                }
                else if (key == CalculationDataType.Well.ToString())
                {
                    value = replicate.Well;
                }
                else if (key == CalculationDataType.SampleName.ToString())
                {
                    value = replicate.Sample;
                }
                else if (key == CalculationDataType.SampleGroup.ToString())
                {
                    value = replicate.Group;
                }
                else if (key == CalculationDataType.Type.ToString())
                {
                    value = replicate.Type;
                }
                else if (key == CalculationDataType.WaveLengthEx.ToString())
                {
                    tab = tabWavelengthEx ?? tab;
                    value = replicate.WavelengthEx;
                }
                else if (key == CalculationDataType.WaveLengthEm.ToString())
                {
                    tab = tabWavelengthEm ?? tab;
                    value = replicate.WavelengthEm;
                }
                else if (key == LIST_RATIO_COLUMN)
                {
                    tab = tabRatio ?? tab;
                    value = GetListRatioText(firstResult);
                }

                // GetFixedColumn is called for every column, written or not, so that in default
                // order each value lands under its header.
                var col = GetFixedColumn(tab, startCol, 0, _defaultOrder, ref _listExportTab);
                if (style != null)
                {
                    WriteExport(row, col, value, ResultFormatter.CountDecimalDigits(value, 0), style, true, false, 0);
                }
                else
                {
                    WriteExport(row, col, value);
                }
            }

            row++;
        }

        /// <summary>
        /// The results of one list block: those on the named plate, or all results for cuvettes or
        /// when no result has that plate name.
        /// </summary>
        private static List<Results> GetListBlockResults(List<Results> wellsTotal, bool isCuvette, string plate)
        {
            if (!isCuvette)
            {
                var plateResults = wellsTotal.Where(x => x.Plate != null && string.Equals(x.Plate.Name, plate, StringComparison.Ordinal)).ToList();
                if (plateResults.Count > 0)
                {
                    return plateResults;
                }
            }
            return wellsTotal;
        }

        /// <summary>
        /// Whether the values of a calculated result are a ratio: a ratio calculation step, or a
        /// calculation whose CalculationType is Ratio.
        /// </summary>
        private static bool IsListRatio(Results result)
        {
            if (result.StepType == StepType.CalcRatio)
            {
                return true;
            }
            return result.CustomCalculationData != null &&
                   result.CustomCalculationData.Any(x => x.Item1 == "CalculationType" && x.Item2 is CalculationType && (CalculationType)x.Item2 == CalculationType.Ratio);
        }

        /// <summary>
        /// The text of the ratio column: the wavelengths of the two data sources, for example
        /// "485/535 / 485/590", or their names when they have no wavelength; empty when the result
        /// does not name them.
        /// </summary>
        private static string GetListRatioText(Results result)
        {
            string wavelengthA = null;
            string wavelengthB = null;
            string sourceA = null;
            string sourceB = null;
            if (result.CustomCalculationData != null)
            {
                foreach (var property in result.CustomCalculationData)
                {
                    if (property.Item2 == null)
                    {
                        continue;
                    }
                    switch (property.Item1)
                    {
                        case "DataSourceWavelengthA":
                            wavelengthA = property.Item2.ToString();
                            break;
                        case "DataSourceWavelengthB":
                            wavelengthB = property.Item2.ToString();
                            break;
                        case "DataSourceA":
                            sourceA = property.Item2.ToString();
                            break;
                        case "DataSourceB":
                            sourceB = property.Item2.ToString();
                            break;
                    }
                }
            }

            if (wavelengthA != null && wavelengthB != null)
            {
                return $"{wavelengthA} / {wavelengthB}";
            }
            if (sourceA != null && sourceB != null)
            {
                return $"{sourceA} / {sourceB}";
            }
            return string.Empty;
        }

        /// <summary>
        /// The columns of a list block in the order they are written. Item1 is the column, named by
        /// its key (a CalculationDataType name, LIST_RATIO_COLUMN or the Data label), with Index
        /// its offset from the first column; Item2 is the index into Data for value columns and -1
        /// for the others.
        /// </summary>
        private List<Tuple<UITabInfo, int>> GetListColumns(Results firstResult, bool existsWavelength, bool isRatio)
        {
            var keys = new List<Tuple<string, int>>
            {
                Tuple.Create(CalculationDataType.Plate.ToString(), -1),
                Tuple.Create(CalculationDataType.Well.ToString(), -1),
                Tuple.Create(CalculationDataType.SampleName.ToString(), -1),
                Tuple.Create(CalculationDataType.SampleGroup.ToString(), -1),
                Tuple.Create(CalculationDataType.Type.ToString(), -1)
            };
            if (existsWavelength)
            {
                keys.Add(Tuple.Create(CalculationDataType.WaveLengthEx.ToString(), -1));
                keys.Add(Tuple.Create(CalculationDataType.WaveLengthEm.ToString(), -1));
            }
            if (isRatio)
            {
                keys.Add(Tuple.Create(LIST_RATIO_COLUMN, -1));
            }
            for (var i = 0; i < firstResult.Data.Count; i++)
            {
                keys.Add(Tuple.Create(firstResult.Data[i].Item1, i));
            }

            var ordered = keys;
            if (!_defaultOrder)
            {
                var saved = new List<Tuple<Tuple<string, int>, int>>();
                var unsaved = new List<Tuple<string, int>>();
                foreach (var key in keys)
                {
                    var info = FindListColumnInfo(key.Item1);
                    if (info == null)
                    {
                        unsaved.Add(key);
                    }
                    else if (info.Visible)
                    {
                        saved.Add(Tuple.Create(key, info.Index));
                    }
                }
                // OrderBy is stable, so columns that share a saved index keep their default order.
                ordered = saved.OrderBy(x => x.Item2).Select(x => x.Item1).Concat(unsaved).ToList();
            }

            return ordered.Select((x, i) => Tuple.Create(new UITabInfo { Name = x.Item1, Visible = true, Index = i }, x.Item2)).ToList();
        }

        /// <summary>
        /// The saved grid column of that name, or null. The sample column may be saved as Sample
        /// or as SampleName.
        /// </summary>
        private UITabInfo FindListColumnInfo(string name)
        {
            var info = _uiColInfo.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.Ordinal));
            if (info == null && name == CalculationDataType.SampleName.ToString())
            {
                info = _uiColInfo.FirstOrDefault(x => string.Equals(x.Name, CalculationDataType.Sample.ToString(), StringComparison.Ordinal));
            }
            return info;
        }

        /// <summary>
        /// The column of a descriptive key, or null when the block has no such column.
        /// </summary>
        private static UITabInfo GetListColumnTab(List<Tuple<UITabInfo, int>> columns, string key)
        {
            return columns.Where(x => x.Item2 < 0 && x.Item1.Name == key).Select(x => x.Item1).FirstOrDefault();
        }

        /// <summary>
        /// The header text of a list column.
        /// </summary>
        private static string GetListHeaderText(Tuple<UITabInfo, int> column, Results firstResult)
        {
            if (column.Item2 >= 0)
            {
                return firstResult.Data[column.Item2].Item1;
            }

            var key = column.Item1.Name;
            if (key == CalculationDataType.Plate.ToString())
            {
                return Reporting.ProtocolPlate;
            }
            if (key == CalculationDataType.Well.ToString())
            {
                return Reporting.ResultWell;
            }
            if (key == CalculationDataType.SampleName.ToString())
            {
                return Reporting.ResultSample;
            }
            if (key == CalculationDataType.SampleGroup.ToString())
            {
                return Reporting.ResultGroup;
            }
            if (key == CalculationDataType.Type.ToString())
            {
                return Reporting.Type;
            }
            if (key == CalculationDataType.WaveLengthEx.ToString())
            {
                return $"{Reporting.ResultWavelength} [{Reporting.ResultExcitation}]";
            }
            if (key == CalculationDataType.WaveLengthEm.ToString())
            {
                return $"{Reporting.ResultWavelength} [{Reporting.ResultEmission}]";
            }
            return Reporting.CalculationCalcTypeRatio;
        }

        /// <summary>
        /// The style of a value cell, as the table form writes it: right aligned, struck out when
        /// saturated or disabled, with the category colour as back colour when there is one.
        /// </summary>
        private static StyleData GetListValueStyle(ResultData replicate, System.Windows.Media.Color backColor)
        {
            var style = new StyleData { StyleType = StyleType.AlignRight, Saturation = replicate.Saturated, Disabled = replicate.Disabled };
            if (backColor != new System.Windows.Media.Color())
            {
                style.IsBackColor = true;
                style.BackColor = backColor;
            }
            return style;
        }
    }
}
