/*
 * Flattens a measurement session's protocol into ordered report rows, each holding a key label, a
 * value string and two indent columns: one for the key and one for the value. Initialize must run
 * first, because it stores the instrument product ID, the translation switch and the value-column
 * offset in static fields that every later call reads. ProtocolHeader fills one row table with
 * protocol-wide options. ProcessProtocols walks the protocol's steps, writes each step's name row,
 * then dispatches on the step type to private writers that append rows through AddData. All
 * writers share the static indent counter _tab and the two result dictionaries, which each build
 * clears and returns by reference, so builds must not overlap. With translations on, labels and
 * yes/no values come from resource strings; with them off, fixed English keys and raw values are
 * written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.Domain.Resources;

namespace Brimerel.MIP.Reader.Reporting.Protocol
{
    using Session = Brimerel.MIP.Platform.Domain.Session;

    /// <summary>
    /// Base Protocol.
    /// </summary>
    internal static class BaseProtocol
    {
        /// <summary>
        /// timespan parser.
        /// </summary>
        private const string TIMESPANPARSE = "hh\\:mm\\:ss\\.f";

        /// <summary>
        /// Letters used to name the well rows.
        /// </summary>
        private const string AdjacentLetters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        /// <summary>
        /// Holds the tab value.
        /// </summary>
        private static int _tab;

        /// <summary>
        /// Holds value if system should run in translations mode.
        /// </summary>
        private static bool _translations;

        /// <summary>
        /// Holds the tab value.
        /// </summary>
        private static int _valueTab;

        /// <summary>
        /// Holds the product ID of the instrument.
        /// </summary>
        private static short _instrumentProductId;

        /// <summary>
        /// Protocol data list for header definitions.
        /// </summary>
        private static Dictionary<int, Tuple<Tuple<string, string>, Tuple<int, int>>> _protocolHeaderData =
            new Dictionary<int, Tuple<Tuple<string, string>, Tuple<int, int>>>();

        /// <summary>
        /// Protocol data list for step definitions.
        /// </summary>
        private static Dictionary<Tuple<Tuple<int, bool>, StepType>, Tuple<Tuple<string, string>, Tuple<int, int>>>
            _protocolData =
                new Dictionary<Tuple<Tuple<int, bool>, StepType>, Tuple<Tuple<string, string>, Tuple<int, int>>>();

        /// <summary>
        /// Initializes the base protocol class.
        /// </summary>
        /// <param name="session">Session object.</param>
        /// <param name="translations">Indicates if translations should be applied.</param>
        public static void Initialize(Session session, bool translations = true, int tabSize = 3)
        {
            // Assign the product ID of the connected instrument.
            _instrumentProductId = session.Instrument.InstrumentType.ProductId;

            // Both values live in statics that every row writer reads. Changing them between
            // ProtocolHeader and ProcessProtocols makes the two tables use different labels or
            // column offsets.
            _translations = translations;
            // _valueTab is both the gap between a row's key column and its value column and the
            // per-level indent for nested steps. With the default of 3, a header row written at
            // _tab 1 gets columns (1, 4).
            _valueTab = tabSize;
        }

        /// <summary>
        /// Processes the header of the current protocol
        /// </summary>
        /// <param name="session">Session.</param>
        public static Dictionary<int, Tuple<Tuple<string, string>, Tuple<int, int>>> ProtocolHeader(Session session)
        {
            // Always start clean and clear the protocol data.
            _protocolHeaderData.Clear();

            // Reset because _tab is shared with ProcessProtocols; a value left over from an
            // earlier build that threw part way would shift every header row.
            _tab = 0;

            // The extra settings are read once here and used only by the gas control module check
            // further down.
            var settings = session.Instrument.GetExtraSettings();

            // Modify tab here.
            _tab++;

            // Only READER 3 and READER 4 support setting of an execution order.
            if (_instrumentProductId == 3001 ||
                _instrumentProductId == 3020 ||
                _instrumentProductId == 374 ||
                _instrumentProductId == 392)
            {
                // The optional rows in this block are written only when the protocol carries a
                // value, so unset options leave no placeholder row in the header.
                if (session.Protocol.MeasurementOrder.HasValue)
                {
                    // The order value is printed with its own ToString form; with translations
                    // off, the key is the fixed English name.
                    AddHeaderData(_translations ? Reader_Domain.ProtocolRootExecutionOrderGroup : "MeasurementOrder",
                        session.Protocol.MeasurementOrder.Value.ToString());
                }

                if (session.Protocol.WellInterval.HasValue)
                {
                    // Total milliseconds are rounded before being cast to int. For example, an
                    // interval of 1234.6 ms prints as "1235". Math.Round on a double uses
                    // round-half-to-even, so exactly 2.5 ms prints as "2".
                    AddHeaderData(
                        _translations ? Reporting.ProtocolWellInterval : "WellInterval",
                        ((int) Math.Round(session.Protocol.WellInterval.Value.TotalMilliseconds)).ToString());
                }

                // Nested conditional: the outer test picks true or false from UseSettleDelay, and
                // the inner test picks the resource text or the literal English word.
                var readyState = session.Protocol.UseSettleDelay
                    ? _translations ? Reporting.True : "True" // Settle Delay required.
                    : _translations ? Reporting.False : "False"; // Settle Delay not required.

                // Unlike the two optional rows above, this row is always written for the listed
                // product IDs, even when no settle delay is used.
                AddHeaderData(_translations ? Reader_Domain.ProtocolRootSettleDelayLabel : "UseSettleDelay", readyState);
            }

            // Explicitly check for Monitoring Temperature values.
            // Older protocols may have this option disabled but still carry a former/active temperature.
            if (session.Protocol.MonitoringTemperature.HasValue)
            {
                // Value is given as x.y °C, where x.y is stored in the protocol as (x.y * 10 °C)
                AddHeaderData(_translations ? Reporting.ProtocolCheckTemperature : "CheckTemperature",
                    (session.Protocol.MonitoringTemperature.Value/10.0).ToString());
            }
            else
            {
                // No value is given. 
                AddHeaderData(_translations ? Reporting.ProtocolCheckTemperature : "CheckTemperature",
                    _translations ? Reporting.False : "False");
            }

            // Products 3001 and 3020 can hold the gas control module.
            if (_instrumentProductId == 3001 || _instrumentProductId == 3020)
            {
                // Gas atmosphere is only supported with the Gas Control Module.
                if (settings.IsGasControlModuleInstalled)
                {
                    // Written only for the two product IDs tested above and only when the settings
                    // report the module installed; otherwise the header has no gas row at all.
                    var readyState = session.Protocol.CheckGasAtmosphere
                        ? _translations ? Reporting.True : "True"
                        : _translations ? Reporting.False : "False";

                    // Like every header row, this one is written at _tab 1, so its key sits in
                    // column 1 and its value in column 1 + _valueTab.
                    AddHeaderData(_translations ? Reporting.ProtocolGasAtmosphere : "CheckGasAtmosphere", readyState);
                }
            }

            // Restore tab.
            _tab--;

            // The returned dictionary is the static field itself, so the next ProtocolHeader call
            // clears what the caller holds. Keys are 0, 1, 2 and so on in the order the rows were
            // added.
            return _protocolHeaderData;
        }

        /// <summary>
        /// Processes the protocol of the specified session.
        /// </summary>
        /// <param name="session">The session.</param>
        public static Dictionary<Tuple<Tuple<int, bool>, StepType>, Tuple<Tuple<string, string>, Tuple<int, int>>>
            ProcessProtocols(
            Session session)
        {
            // Always start clean and clear the protocol data.
            _protocolData.Clear();

            // Start at indent 0. Each step below adds its nesting offset and the detail indent,
            // then removes both again, so _tab is back to 0 after every step unless a writer
            // throws.
            _tab = 0;

            // Receives the protocol's steps from GetChildren. The loop writes rows in the order of
            // this list, so the report order follows it.
            var allSteps = new List<Step>();

            // The loop reads each collected step's Parent links to decide its indent.
            session.Protocol.GetChildren(null, allSteps, false, true, false);

            // An index loop over the flattened list; entries that are not ProtocolStep instances
            // are skipped and write no row.
            for (var i = 0; i < allSteps.Count; i++)
            {
                var step = allSteps[i] as ProtocolStep;
                if (step != null)
                {
                    // Indent by nesting depth. A step with a parent but no grandparent is shifted
                    // by one _valueTab, and anything deeper by two. Only two levels are told
                    // apart, so a great-grandchild is indented like a grandchild. With _valueTab
                    // 3, name rows land in column 0, 3 or 6.
                    if (allSteps[i].Parent != null)
                    {
                        // The grandparent test must match the one on exit below, so the offset
                        // added here is exactly the one removed after the step's rows.
                        if (allSteps[i].Parent.Parent != null)
                        {
                            _tab += _valueTab*2;
                        }
                        else
                        {
                            _tab += _valueTab;
                        }
                    }
                    // The name row is the only row per step whose key carries the step's own type;
                    // all other rows use the default StepType.Unknown. A consumer can therefore
                    // find where each step begins by looking for a known type.
                    AddData(allSteps[i].Name, string.Empty, 0, 0, false, allSteps[i].Type);
                    // Steps other than the root and measurement containers get an empty row
                    // directly under their name row.
                    if (allSteps[i].Type != StepType.ProtocolRoot && allSteps[i].Type != StepType.ProtocolMeasurement)
                        AddData(string.Empty, "");
                    // Detail rows sit one column right of the name row. For a top-level step with
                    // _valueTab 3, details get key column 1 and value column 4, and rows written
                    // with keyTabAdds 1 get key column 2.
                    _tab++;

                    // Each case passes the step through an as cast, so the Type value must match
                    // the runtime class. A failed cast passes null, and the writer then throws on
                    // its first member access. Types with no case here get no detail rows, only
                    // the duration row written after the switch.
                    switch (allSteps[i].Type)
                    {
                        // Type-specific writers run before the shared MeasurementStep writer, so
                        // lag time, sampling time, filter interval and point lists always close a
                        // measurement's block.
                        case StepType.AlphaFilterMeasurement:
                            AlphaFilterMeasurementStep(allSteps[i] as AlphaFilterMeasurementStep);
                            MeasurementStep(allSteps[i] as MeasurementStep);
                            break;
                        // Area steps only describe a well selection and get none of the
                        // measurement rows.
                        case StepType.Area:
                            AreaStep(allSteps[i] as AreaDefinitionStep);
                            break;
                        // Dispense steps get only their own rows plus the common duration row.
                        case StepType.Dispense:
                            DispenseStep(allSteps[i] as DispenseStep);
                            break;
                        // Fluorometric filter steps skip FluorometricMeasurementStep, so they get
                        // no optics, bandwidth or dynamic range rows.
                        case StepType.FluorometricFilterMeasurement:
                            FluorometricFilterMeasurementStep(allSteps[i] as FluorometricFilterMeasurementStep);
                            MeasurementStep(allSteps[i] as MeasurementStep);
                            break;
                        // Three writers in turn: the wavelength pairs, then the shared
                        // fluorometric optics, bandwidth and dynamic range rows, then the general
                        // measurement rows.
                        case StepType.FluorometricMultiWavelengthMeasurement:
                            FluorometricMultiWLMeasurementStep(allSteps[i] as FluorometricMultiWLMeasurementStep);
                            FluorometricMeasurementStep(allSteps[i] as FluorometricMeasurementStep);
                            MeasurementStep(allSteps[i] as MeasurementStep);
                            break;
                        // Same chain as the multi-wavelength case, with the scan range and fixed
                        // wavelength written first.
                        case StepType.FluorometricSpectrumMeasurement:
                            FluorometricSpectrumMeasurementStep(allSteps[i] as FluorometricSpectrumMeasurementStep);
                            FluorometricMeasurementStep(allSteps[i] as FluorometricMeasurementStep);
                            MeasurementStep(allSteps[i] as MeasurementStep);
                            break;
                        // Loop steps get only their own settings; their child steps come later in
                        // the list and are indented under them by the parent test above.
                        case StepType.KineticLoop:
                            KineticLoopStep(allSteps[i] as KineticLoopStep);
                            break;
                        // The luminometric writer adds its own dynamic range through
                        // AddLuminoDynamicRange before the general rows.
                        case StepType.LuminometricMeasurement:
                            LuminometricMeasurementStep(allSteps[i] as LuminometricMeasurementStep);
                            MeasurementStep(allSteps[i] as MeasurementStep);
                            break;
                        case StepType.LuminometricSpectrumMeasurement:
                            LuminometricSpectrumMeasurementStep(allSteps[i] as LuminometricSpectrumMeasurementStep);
                            MeasurementStep(allSteps[i] as MeasurementStep);
                            break;
                        case StepType.Pause:
                            PauseStep(allSteps[i] as PauseStep);
                            break;
                        // The photometric filter path writes technology, mode and filters, then
                        // the path-length row, then the general measurement rows.
                        case StepType.PhotometricFilterMeasurement:
                            PhotometricFilterMeasurementStep(allSteps[i] as PhotometricFilterMeasurementStep);
                            PhotometricMeasurementStep(allSteps[i] as PhotometricFilterMeasurementStep);
                            MeasurementStep(allSteps[i] as MeasurementStep);
                            break;
                        // The multi-chromatic case writes wavelengths, transmittance and mode,
                        // then the path-length row.
                        case StepType.PhotometricMultipleChromatic:
                            PhotometricMultiWavelengthMeasurementStep(allSteps[i] as PhotometricMultiWavelengthMeasurementStep);
                            PhotometricMeasurementStep(allSteps[i] as PhotometricMeasurementStep);
                            MeasurementStep(allSteps[i] as MeasurementStep);
                            break;
                        case StepType.PhotometricSpectrumMeasurement:
                            PhotometricSpectrumMeasurementStep(allSteps[i] as PhotometricSpectrumMeasurementStep);
                            PhotometricMeasurementStep(allSteps[i] as PhotometricMeasurementStep);
                            MeasurementStep(allSteps[i] as MeasurementStep);
                            break;
                        // Ratio measurements reuse the multi-wavelength writer but skip
                        // PhotometricMeasurementStep, so they get no path-length correction row.
                        case StepType.RatioPhotometricMeasurement:
                            PhotometricMultiWavelengthMeasurementStep(allSteps[i] as PhotometricMultiWavelengthMeasurementStep);
                            MeasurementStep(allSteps[i] as MeasurementStep);
                            break;
                        case StepType.Shake:
                            ShakeStep(allSteps[i] as ShakeStep);
                            break;
                        // TRF filter steps go straight to MeasurementStep without
                        // TRFMeasurementStep, so they get no optics or bandwidth rows. Their
                        // dynamic range row comes from AddLuminoDynamicRange inside
                        // TRFFilterMeasurementStep.
                        case StepType.TRFFilterMeasurement:
                            TRFFilterMeasurementStep(allSteps[i] as TRFFilterMeasurementStep);
                            MeasurementStep(allSteps[i] as MeasurementStep);
                            break;
                        // Same three-level chain as the fluorometric multi-wavelength case, with
                        // per-pair delay and integration rows.
                        case StepType.TRFMultiWavelengthMeasurement:
                            TRFMultiWLMeasurementStep(allSteps[i] as TRFMultiWLMeasurementStep);
                            TRFMeasurementStep(allSteps[i] as TRFMeasurementStep);
                            MeasurementStep(allSteps[i] as MeasurementStep);
                            break;
                        case StepType.TRFSpectrumMeasurement:
                            TRFSpectrumMeasurementStep(allSteps[i] as TRFSpectrumMeasurementStep);
                            TRFMeasurementStep(allSteps[i] as TRFMeasurementStep);
                            MeasurementStep(allSteps[i] as MeasurementStep);
                            break;
                        // Well loop steps, like kinetic loops, write only their own settings;
                        // their children follow in the list.
                        case StepType.WellLoop:
                            WellLoopStep(allSteps[i] as WellLoopStep);
                            break;
                    }

                    // Every step, including types without a case above, ends its detail block with
                    // its optional duration row.
                    ProtocolStep(allSteps[i] as ProtocolStep);
                    // Undo in reverse order: first the detail indent, then the nesting offset,
                    // using the same parent test as on entry so the two always balance.
                    _tab--;
                    if (allSteps[i].Parent != null)
                    {
                        if (allSteps[i].Parent.Parent != null)
                        {
                            _tab -= _valueTab*2;
                        }
                        else
                        {
                            _tab -= _valueTab;
                        }
                    }
                    // An empty separator row after each step, written at the restored indent.
                    AddData(string.Empty, "");
                }
            }

            // As with the header, the returned dictionary is the shared static field, and the next
            // ProcessProtocols call clears it.
            return _protocolData;
        }

        /// <summary>
        /// Adds a key-value pair together with the key- and value column (0, 1) and a boolean flag (used for existinguisher between multi values and single values and the display type.
        /// </summary>
        /// <param name="key">The giving key</param>
        /// <param name="value">The giving value</param>
        /// <param name="keyTabAdds">If keyTab increase is required send this value.</param>
        /// <param name="valueTabAdds">If valueTab increase is required send this value</param>
        /// <param name="isMultiValue">Flag to set multivalue entry.</param>
        /// <param name="type">The type of the current step to add data for.</param>
        private static void AddData(string key, string value = "", int keyTabAdds = 0, int valueTabAdds = 0,
            bool isMultiValue = false, StepType type = StepType.Unknown)
        {
            // Key and value are stored as given; callers pass either a resource string or an
            // English literal, chosen by _translations.
            var keyValueData = new Tuple<string, string>(key, value);
            // The key column is the current indent plus keyTabAdds, and the value column is always
            // _valueTab further right plus valueTabAdds. Example: _tab 4, _valueTab 3 and
            // keyTabAdds 1 give columns (5, 7).
            var tabData = new Tuple<int, int>(_tab + keyTabAdds, _tab + _valueTab + valueTabAdds);
            // The row index is the row count before insertion, so indices run 0, 1, 2 and so on in
            // call order. Convert.ToUInt16 throws OverflowException once the table already holds
            // 65536 rows.
            var id = new Tuple<int, bool>(Convert.ToUInt16(_protocolData.Count), isMultiValue);

            // Because the index part is new for every row, this indexer assignment always adds and
            // never replaces. Sorting by the index recovers the write order, since Dictionary does
            // not promise an enumeration order.
            _protocolData[new Tuple<Tuple<int, bool>, StepType>(id, type)] = new Tuple<Tuple<string, string>, Tuple<int, int>>(keyValueData, tabData);
        }

        /// <summary>
        /// Adds a key-value pair together with the key- and value column (0, 1) and a boolean flag (used for existinguisher between multi values and single values and the display type.
        /// </summary>
        /// <param name="key">The giving key</param>
        /// <param name="value">The giving value</param>
        /// <param name="keyTabAdds">If keyTab increase is required send this value.</param>
        /// <param name="valueTabAdds">If valueTab increase is required send this value</param>
        private static void AddHeaderData(string key, string value = "", int keyTabAdds = 0, int valueTabAdds = 0)
        {
            // Header rows use the same key and value layout as step rows.
            var keyValueData = new Tuple<string, string>(key, value);
            // The same column rule as in AddData, using the _tab value that ProtocolHeader sets to
            // 1.
            var tabData = new Tuple<int, int>(_tab + keyTabAdds, _tab + _valueTab + valueTabAdds);

            // Header rows are keyed only by their insertion index and carry no multi-value flag or
            // step type. The same 65535-row limit from Convert.ToUInt16 applies.
            _protocolHeaderData[Convert.ToUInt16(_protocolHeaderData.Count)] =
                new Tuple<Tuple<string, string>, Tuple<int, int>>(keyValueData, tabData);
        }

        #region ******************************************* Step Method Implementations *******************************************

        /// <summary>
        /// Writes every filter as an indented group, then a fixed excitation wavelength, the three
        /// timing values and their sum. ExcitationTime, Delay and IntegrationTime are read through
        /// .Value, so each must be set or InvalidOperationException is thrown.
        /// </summary>
        private static void AlphaFilterMeasurementStep(AlphaFilterMeasurementStep step)
        {
            // A group header row with an empty value; the filter rows below pass keyTabAdds 1 so
            // they sit one column right of it.
            AddData(_translations ? Reader_Domain.LuminometricMultipleFiltersGroup : "Filters");

            foreach (var filter in step.GetFilters())
            {
                AddData(_translations ? Reader_Domain.LuminometricFilterItemName : "Name", filter.Name, 1);
                AddData(_translations ? Reader_Domain.LuminometricFilterItemWavelength : "Wavelength",
                    filter.Wavelength.ToString(), 1);
                AddData(_translations ? Reader_Domain.LuminometricFilterItemBandwidth : "Bandwidth",
                    filter.Bandwidth.ToString(), 1);
                AddData(_translations ? Reader_Domain.LuminometricFilterItemPosition : "Position",
                    filter.FilterPosition.ToString(), 1);
            }
            
            // A constant 680 is written as the excitation wavelength; it is not read from the
            // step.
            AddData(_translations ? Reporting.ExcitationWavelength : "ExcitationWavelength",
                    680.ToString());
            AddData(_translations ? Reporting.AlphaFilterExcitationTime : "ExcitationTime",
                step.ExcitationTime.Value.TotalMilliseconds.ToString());
            AddData(_translations ? Reporting.AlphaFilterDelay : "Delay",
                step.Delay.Value.TotalMilliseconds.ToString());
            AddData(_translations ? Reporting.AlphaFilterIntegrationTime : "IntegrationTime",
                step.IntegrationTime.Value.TotalMilliseconds.ToString());

            // Measurement time is the sum of the three phases in milliseconds, e.g. 180 + 20 + 100
            // prints "300". MeasurementStep, which runs after this writer, adds a second row with
            // the same label when SamplingTime is set.
            var measurementTime = step.ExcitationTime.Value.TotalMilliseconds +
                                  step.Delay.Value.TotalMilliseconds +
                                  step.IntegrationTime.Value.TotalMilliseconds;
            AddData(_translations ? Reporting.ProtocolMeasurementTime : "MeasurementTime",
                measurementTime.ToString());

            // No aperture row at all when the flag is unset. With translations off, the value is
            // the bool's own "True" or "False".
            if (step.UseSmallerAperture.HasValue)
            {
                if (step.UseSmallerAperture.Value)
                {
                    AddData(_translations ? Reporting.AlphaFilterUseSmallerAperture : "UseSmallerAperture",
                        _translations ? Reporting.True : step.UseSmallerAperture.Value.ToString());
                }
                else
                {
                    AddData(_translations ? Reporting.AlphaFilterUseSmallerAperture : "UseSmallerAperture",
                        _translations ? Reporting.False : step.UseSmallerAperture.Value.ToString());
                }
            }
        }

        /// <summary>
        /// Writes the plate name, the number of selected wells, and then either one compact range
        /// such as "A1-B3" for a full rectangle or one coordinate row per well. WellLocations must
        /// not be empty, since element 0, First and Last are all read.
        /// </summary>
        private static void AreaStep(AreaDefinitionStep step)
        {
            AddData(_translations ? Reporting.ProtocolPlate : "Plate", step.WellLocations[0].Plate.Name);
            var area = string.Empty;
            // The second OrderBy becomes the primary key, and because the sort is stable the
            // earlier X order survives as the tie-break. Wells therefore end up row by row by Y,
            // then left to right by X: First is the left-most well of the top row and Last the
            // right-most well of the bottom row.
            var orderedWellLocations =
                step.WellLocations.OrderBy(x => x.Coordinate.X)
                    .OrderBy(y => y.Coordinate.Y)
                    .ToList();
            var areaIncomplete = false;
            var topLeft = orderedWellLocations.First().Coordinate;
            var bottomRight = orderedWellLocations.Last().Coordinate;
            // The box spanned by the first and last well. Example: wells at X 0 to 2 in rows Y 0
            // and 1 give first (0,0) and last (2,1), so columnLength 3 and rowLength 2.
            var columnLength = (bottomRight.X - topLeft.X) + 1;
            var rowLength = (bottomRight.Y - topLeft.Y) + 1;
            // The flag is set when the well count differs from the box size, meaning the selection
            // is not a full rectangle.
            if ((columnLength*rowLength) != orderedWellLocations.Count)
            {
                // E.g. five wells inside that 3 by 2 box give 6 against 5, so each well is listed
                // singly instead of as a range.
                areaIncomplete = true;
            }

            // The count row and the range or coordinate rows that follow are all flagged
            // multi-value.
            AddData(_translations ? Reporting.AreaStepCoordinateSelection : "Selection",
                orderedWellLocations.Count.ToString(), 0, 0, true);

            if (!areaIncomplete)
            {
                // With fewer than 26 plate rows, each row index maps straight to one letter, Y 0
                // being "A".
                if (step.WellLocations[0].Plate.PlateTemplate.WellCountY < AdjacentLetters.Length)
                {
                    // A label is the row letter followed by the 1-based column. First (0,0) and
                    // last (2,1) give "A1-B3".
                    area = string.Format("{0}{1}-{2}{3}", AdjacentLetters[orderedWellLocations.First().Coordinate.Y],
                        orderedWellLocations.First().Coordinate.X + 1,
                        AdjacentLetters[orderedWellLocations.Last().Coordinate.Y], orderedWellLocations.Last().Coordinate.X + 1);
                }
                else
                {
                    // Plates with 26 or more rows need two-letter labels for rows past Z, built
                    // separately for the first and last well.
                    var firstRowLabel = string.Empty;

                    if (orderedWellLocations.First().Coordinate.Y < AdjacentLetters.Length)
                    {
                        firstRowLabel = string.Format("{0}", AdjacentLetters[orderedWellLocations.First().Coordinate.Y]);
                    }
                    else
                    {
                        // Rows at index 26 and above get "A" plus the letter for Y minus 26, so Y
                        // 26 is "AA" and Y 27 is "AB". Y must stay below 52, or the index leaves
                        // the letter string and IndexOutOfRangeException is thrown.
                        firstRowLabel = string.Format("{0}{1}", AdjacentLetters[0],
                            AdjacentLetters[orderedWellLocations.First().Coordinate.Y - AdjacentLetters.Length]);
                    }

                    var lastRowLabel = string.Empty;

                    // Same rule for the last well's row.
                    if (orderedWellLocations.Last().Coordinate.Y < AdjacentLetters.Length)
                    {
                        lastRowLabel = string.Format("{0}", AdjacentLetters[orderedWellLocations.Last().Coordinate.Y]);
                    }
                    else
                    {
                        lastRowLabel = string.Format("{0}{1}", AdjacentLetters[0],
                            AdjacentLetters[orderedWellLocations.Last().Coordinate.Y - AdjacentLetters.Length]);
                    }

                    // Same layout as the short form, e.g. first (0,0) and last (11,27) give
                    // "A1-AB12".
                    area = string.Format("{0}{1}-{2}{3}", firstRowLabel,
                        orderedWellLocations.First().Coordinate.X + 1,
                        lastRowLabel, orderedWellLocations.Last().Coordinate.X + 1);
                }

                // The range row is indented one column under the selection count row.
                AddData(_translations ? Reporting.AreaStepCoordinateRange : "Range", area, 1, 0, true);
            }
            else
            {
                // Non-rectangular selection: the same letter rules as above, applied to each well
                // in the sorted order.
                if (step.WellLocations[0].Plate.PlateTemplate.WellCountY < AdjacentLetters.Length)
                {
                    foreach (var wellLocation in orderedWellLocations)
                    {
                        // E.g. a well at Y 2, X 4 prints "C5".
                        AddData(_translations ? Reporting.AreaStepCoordinate : "Coordinate",
                            string.Format("{0}{1}", AdjacentLetters[wellLocation.Coordinate.Y],
                                (wellLocation.Coordinate.X + 1)), 1, 0, true);
                    }
                }
                else
                {
                    foreach (var wellLocation in orderedWellLocations)
                    {
                        // Per-well choice between a one-letter and a two-letter row label.
                        if (wellLocation.Coordinate.Y < AdjacentLetters.Length)
                        {
                            area = string.Format("{0}{1}", AdjacentLetters[wellLocation.Coordinate.Y],
                                (wellLocation.Coordinate.X + 1));
                        }
                        else
                        {
                            // The same two-letter scheme as the range labels; a well at Y 30, X 0
                            // prints "AE1".
                            area = string.Format("{0}{1}{2}", AdjacentLetters[0],
                                AdjacentLetters[wellLocation.Coordinate.Y - AdjacentLetters.Length],
                                (wellLocation.Coordinate.X + 1));
                        }
                        AddData(_translations ? Reporting.AreaStepCoordinate : "Coordinate",
                            area, 1, 0, true);
                    }
                }
            }
        }

        /// <summary>
        /// Writes dispenser, volume, an optional reading index, tip position, speed and the
        /// prime-tip flag, all at the step's detail indent.
        /// </summary>
        private static void DispenseStep(DispenseStep step)
        {
            AddData(_translations ? Reporting.ProtocolDispenser : "Dispenser", step.Dispenser.ToString());
            AddData(_translations ? Reporting.ProtocolDispenseVolume : "Volume", step.Volume.ToString());

            // The reading index is written only when ExportHelper.IsKineticSource reports true for
            // this step.
            if (ExportHelper.IsKineticSource(step))
            {
                AddData(_translations ? Reporting.DispenseViewMeasurementIteration : "DispenseAtReading", step.MeasurementIteration.ToString());
            }

            // For product IDs 374 and 392 the stored position goes through
            // ConvertDispenserTipPositionToAscent before printing; other products print the stored
            // enum or value directly.
            if (_instrumentProductId == 374 ||
                _instrumentProductId == 392)
            {
                AddData(_translations ? Reader_Domain.DispenseViewPositionGroup : "Position", Domain.ExtensionMethods.ConvertDispenserTipPositionToAscent(step.Position).ToString());
            }
            else
            {
                AddData(_translations ? Reader_Domain.DispenseViewPositionGroup : "Position", step.Position.ToString());
            }
            // SelectedSpeed is printed with its own ToString form, translated or not.
            AddData(_translations ? Reader_Domain.DispenseViewDispensingSpeedGroup : "DispensingSpeed", step.SelectedSpeed.ToString());

            // With translations on, the resource yes/no text is used; otherwise the bool prints as
            // "True" or "False".
            if (step.PrimeTip)
            {
                AddData(_translations ? Reader_Domain.DispenseViewAutomaticPrimeTipLabel : "AutomaticPrimeTip", _translations ? Reporting.True : step.PrimeTip.ToString());
            }
            else
            {
                AddData(_translations ? Reader_Domain.DispenseViewAutomaticPrimeTipLabel : "AutomaticPrimeTip", _translations ? Reporting.False : step.PrimeTip.ToString());
            }
        }

        /// <summary>
        /// Shared by the fluorometric multi-wavelength and spectrum steps: optics side, excitation
        /// bandwidth and dynamic range, in that order.
        /// </summary>
        private static void FluorometricMeasurementStep(FluorometricMeasurementStep step)
        {
            // Any reading type other than Top is reported as Bottom.
            if (step.Reading == ReadingType.Top)
            {
                AddData(_translations ? Reader_Domain.FluorometricOpticsGroup : "Optics",
                    _translations ? Reader_Domain.FluorometricOpticsTop : "Top");
            }
            else
            {
                AddData(_translations ? Reader_Domain.FluorometricOpticsGroup : "Optics",
                    _translations ? Reader_Domain.FluorometricOpticsBottom : "Bottom");
            }

            // A Narrow bandwidth prints as "5" and every other selection as "12".
            if (step.ExcitationBandwidth == BandwidthSelection.Narrow)
            {
                AddData(_translations ? Reader_Domain.FluorometricExcitationBandwidthGroup : "ExcitationBandwidth",
                    _translations ? Reader_Domain.FluorometricExcitationBandwidth5 : "5");
            }
            else
            {
                AddData(_translations ? Reader_Domain.FluorometricExcitationBandwidthGroup : "ExcitationBandwidth",
                    _translations ? Reader_Domain.FluorometricExcitationBandwidth12 : "12");
            }

            // Uses the fluorometric dynamic range switch, which knows five levels.
            AddDynamicRange(step.DynamicRange);
        }

        /// <summary>
        /// The fixed side decides the label: a fixed excitation wavelength is reported as an
        /// emission spectrum, and a fixed emission wavelength as an excitation spectrum. Any other
        /// type writes no Type row but still writes the range and the fixed wavelength.
        /// </summary>
        private static void FluorometricSpectrumMeasurementStep(FluorometricSpectrumMeasurementStep step)
        {
            if (step.FixedWavelengthType == WavelengthType.Excitation)
            {
                AddData(_translations ? Reader_Domain.FluorometricSpectrumWavelengthTypeGroup : "Type", _translations ? Reader_Domain.FluorometricSpectrumWavelengthTypeEmission : "Emission Spectrum");
            }
            else if (step.FixedWavelengthType == WavelengthType.Emission)
            {
                AddData(_translations ? Reader_Domain.FluorometricSpectrumWavelengthTypeGroup : "Type", _translations ? Reader_Domain.FluorometricSpectrumWavelengthTypeExcitation : "Excitation Spectrum");
            }
            // A range header with an empty value, followed by start, end and step rows one column
            // under it.
            AddData(_translations ? Reader_Domain.WavelengthScanningHeader : "WavelengthRange");
            AddData(_translations ? Reporting.ProtocolWavelengthStart : "Start", step.StartWavelength.ToString(), 1);
            AddData(_translations ? Reporting.ProtocolWavelengthEnd : "End", step.EndWavelength.ToString(), 1);
            AddData(_translations ? Reporting.ProtocolWavelengthStepSize : "Step", step.StepSize.ToString(), 1);
            // The fixed wavelength returns to the step's own indent rather than sitting under the
            // range header.
            AddData(_translations ? Reporting.ProtocolFixedWavelength : "FixedWavelenght",
                step.FixedWavelength.ToString());
        }

        /// <summary>
        /// Writes the beam type, then one block per filter pair.
        /// </summary>
        private static void FluorometricFilterMeasurementStep(FluorometricFilterMeasurementStep step)
        {
            // Any beam other than Normal prints as Small.
            if (step.Beam == BeamType.Normal)
            {
                AddData(_translations ? Reader_Domain.FluorometricBeam : "Beam",
                    _translations ? Reporting.FluorometricFilterBeamNormal : "Normal");
            }
            else
            {
                AddData(_translations ? Reader_Domain.FluorometricBeam : "Beam",
                    _translations ? Reporting.FluorometricFilterBeamSmall : "Small");
            }

            // Pairs are sorted by excitation position, then emission position, so the report order
            // does not depend on the order of the collection.
            foreach (
                var pair in step.Filters.OrderBy(x => x.ExcitationPosition).ThenBy(x => x.EmissionPosition))
            {
                // Each pair gets its own header row, with its four values indented one column
                // beneath.
                AddData(_translations ? Reporting.FluorometricFilterPairHeader : "FilterPair");
                AddData(_translations ? Reporting.FilterPairExcitationPosition : "ExcitationPosition",
                    pair.ExcitationPosition.ToString(), 1);
                AddData(_translations ? Reporting.ExcitationWavelength : "ExcitationWavelength",
                    pair.ExcitationWavelength.ToString(), 1);
                AddData(_translations ? Reporting.FilterPairEmissionPosition : "EmissionPosition",
                    pair.EmissionPosition.ToString(), 1);
                AddData(_translations ? Reporting.EmissionWavelength : "EmissionWavelength",
                    pair.EmissionWavelength.ToString(), 1);
            }
        }

        /// <summary>
        /// Writes one block per wavelength pair; an empty list writes nothing for this step.
        /// </summary>
        private static void FluorometricMultiWLMeasurementStep(FluorometricMultiWLMeasurementStep step)
        {
            foreach (var pair in step.Wavelengths)
            {
                // The header row is repeated for every pair, not written once for the group.
                AddData(_translations ? Reader_Domain.FluorometricMultiWavelengthSelectionHeader : "Wavelengths");
                AddData(_translations ? Reader_Domain.FluorometricMultiWavelengthListViewExcitation : "Excitation",
                    pair.ExcitationWavelength.ToString(), 1);
                AddData(_translations ? Reader_Domain.FluorometricMultiWavelengthListViewEmission : "Emission",
                    pair.EmissionWavelength.ToString(), 1);
            }
        }

        /// <summary>
        /// Writes reading count, optional total time, interval, and the background shake settings
        /// when background shaking is on.
        /// </summary>
        private static void KineticLoopStep(KineticLoopStep step)
        {
            AddData(_translations ? Reader_Domain.KineticLoopLoopCountMode : "NoOfReadings", step.LoopCount.ToString());
            if(step.TotalDuration.HasValue)
            {
                // The nullable TimeSpan prints through its value's default format, e.g.
                // "00:05:00".
                AddData(_translations ? Reader_Domain.KineticLoopTotalTimeMode : "TotalTime", step.TotalDuration.ToString());
            }
            // IterationInterval is printed with its own ToString form.
            AddData(_translations ? Reporting.ProtocolKineticInterval : "KineticInterval",
                step.IterationInterval.ToString());

            // Shake rows appear only when BackGroundShake is set and true; unset or false writes
            // none of them.
            if (step.BackGroundShake.HasValue)
            {
                if (step.BackGroundShake.Value)
                {
                    var continuousSpeed = _translations
                        ? Reader_Domain.ShakeViewShakingTypeContinuous
                        : "Continuous"; // Label used by the UI to indicate a continuous shaking.
                    var pulsedSpeed = _translations
                        ? Reader_Domain.ShakeViewShakingTypeInterval
                        : "Pulsed"; // Label used by the UI to indicate a pulsed shaking.

                    // An unset IsContinuousShake counts as pulsed, so the on and off times below
                    // are written for it as well.
                    AddData(_translations ? Reader_Domain.ShakeViewShakingTypeGroup : "ShakingType",
                        !step.IsContinuousShake.HasValue || !step.IsContinuousShake.Value
                            ? pulsedSpeed
                            : continuousSpeed);

                    // Do not show this information if performing a continuous shake.
                    if (!step.IsContinuousShake.HasValue || !step.IsContinuousShake.Value)
                    {
                        AddData(_translations ? Reporting.ProtocolShakeOnTime : "ShakingOn",
                            step.ShakeOnTime.ToString());
                        AddData(_translations ? Reporting.ProtocolShakeOffTime : "ShakingOff",
                            step.ShakeOffTime.ToString());
                    }

                    // For these four product IDs, speed is a named level or a custom frequency;
                    // every other product uses a force level plus rpm.
                    if (_instrumentProductId == 1510 || _instrumentProductId == 1530 || _instrumentProductId == 1540 ||
                        _instrumentProductId == 357)
                    {
                        if (step.ShakeSpeed.HasValue)
                        {
                            var shakeSpeedLabel = _translations
                                ? Reader_Domain.ShakeViewSpeedGroup
                                : "ShakeSpeed";
                            // A ShakeSpeed value outside these three cases writes no speed row.
                            switch (step.ShakeSpeed.Value)
                            {
                                case ShakeSpeed.Low:
                                    AddData(shakeSpeedLabel,
                                        _translations ? Reader_Domain.ShakeViewSpeedLow : step.ShakeSpeed.ToString());
                                    break;
                                case ShakeSpeed.Medium:
                                    AddData(shakeSpeedLabel,
                                        _translations ? Reader_Domain.ShakeViewSpeedMedium : step.ShakeSpeed.ToString());
                                    break;
                                case ShakeSpeed.High:
                                    AddData(shakeSpeedLabel,
                                        _translations ? Reader_Domain.ShakeViewSpeedHigh : step.ShakeSpeed.ToString());
                                    break;
                            }
                        }
                        else
                        {
                            // Without a named speed, a custom header is written with the frequency
                            // times 60 beneath it; a frequency of 10 prints "600".
                            AddData(_translations ? Reporting.ProtocolShakeTimeCustom : "ShakeSpeedCustom");
                            AddData(_translations ? Reporting.ProtocolShakeSpeed : "Speed",
                                (step.ShakeFrequency*60).ToString(), 1);
                        }
                    }
                    else
                    {
                        // For the other products, an unset ShakeForce means no speed or force rows
                        // at all.
                        if (step.ShakeForce.HasValue)
                        {
                            var shakeSpeedLabel = _translations
                                ? Reader_Domain.ShakeViewSpeedAndForceGroup
                                : "ShakeSpeedAndForce";
                            // A force value outside these three cases writes no level row, but the
                            // rpm row below is still written.
                            switch (step.ShakeForce.Value)
                            {
                                case ShakingForce.Low:
                                    AddData(shakeSpeedLabel,
                                        _translations ? Brimerel.MIP.Reader.Domain.Resources.Reader_Domain.ShakeViewSpeedLow : step.ShakeForce.ToString());
                                    break;
                                case ShakingForce.Medium:
                                    AddData(shakeSpeedLabel,
                                        _translations ? Brimerel.MIP.Reader.Domain.Resources.Reader_Domain.ShakeViewSpeedMedium : step.ShakeForce.ToString());
                                    break;
                                case ShakingForce.High:
                                    AddData(shakeSpeedLabel,
                                        _translations ? Brimerel.MIP.Reader.Domain.Resources.Reader_Domain.ShakeViewSpeedHigh : step.ShakeForce.ToString());
                                    break;
                            }
                            // The rpm comes from GetShakeSpeedRpm and is indented one column under
                            // the level row.
                            AddData(_translations ? Reporting.ProtocolShakeSpeed : "Speed",
                                step.GetShakeSpeedRpm().ToString(), 1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the optics type, the filter list for filter optics, and for most products the
        /// aperture flag and luminometric dynamic range.
        /// </summary>
        private static void LuminometricMeasurementStep(LuminometricMeasurementStep step)
        {
            // Normal optics prints as Normal; anything else is reported as filter optics.
            if (step.Normal)
            {
                AddData(_translations ? Reader_Domain.LuminometricOpticsTypeGroup : "Optics",
                    _translations ? Reader_Domain.LuminometricOpticsTypeNormal : "Normal");
            }
            else
            {
                AddData(_translations ? Brimerel.MIP.Reader.Domain.Resources.Reader_Domain.LuminometricOpticsTypeGroup : "Optics",
                    _translations ? Brimerel.MIP.Reader.Domain.Resources.Reader_Domain.LuminometricOpticsTypeFilter : "Filters");
            }

            // The filter list appears only for filter optics.
            if (!step.Normal)
            {
                AddData(_translations ? Brimerel.MIP.Reader.Domain.Resources.Reader_Domain.LuminometricMultipleFiltersGroup : "Filters");
                foreach (var filter in step.GetFilters())
                {
                    // For product IDs 392 and 374, each filter gets only wavelength and position
                    // rows; name and bandwidth are left out.
                    if (_instrumentProductId != 392 &&
                        _instrumentProductId != 374)
                    {
                        AddData(
                            _translations ? Brimerel.MIP.Reader.Domain.Resources.Reader_Domain.LuminometricFilterItemName : "Name",
                            filter.Name, 1);
                    }
                    AddData(
                        _translations
                            ? Brimerel.MIP.Reader.Domain.Resources.Reader_Domain.LuminometricFilterItemWavelength
                            : "Wavelength", filter.Wavelength.ToString(), 1);

                    if (_instrumentProductId != 392 &&
                        _instrumentProductId != 374)
                    {
                        AddData(
                            _translations
                                ? Brimerel.MIP.Reader.Domain.Resources.Reader_Domain.LuminometricFilterItemBandwidth
                                : "Bandwidth", filter.Bandwidth.ToString(), 1);
                    }
                    AddData(
                        _translations ? Brimerel.MIP.Reader.Domain.Resources.Reader_Domain.LuminometricFilterItemPosition : "Position",
                        filter.FilterPosition.ToString(), 1);
                }
            }

            // For product IDs 374 and 392, neither the aperture row nor the dynamic range row is
            // written.
            if (_instrumentProductId != 374 && _instrumentProductId != 392)
            {
                if (step.UseSmallerAperture)
                {
                    AddData(_translations ? Reporting.AlphaFilterUseSmallerAperture : "UseSmallerAperture",
                        _translations ? Reporting.True : step.UseSmallerAperture.ToString());
                }
                else
                {
                    AddData(_translations ? Reporting.AlphaFilterUseSmallerAperture : "UseSmallerAperture",
                        _translations ? Reporting.False : step.UseSmallerAperture.ToString());
                }

                // Uses the luminometric switch, whose levels differ from the fluorometric one.
                AddLuminoDynamicRange(step.LuminoModuleDynamicRange);
            }
        }

        /// <summary>
        /// Writes the range block like the photometric spectrum writer, then the dynamic range
        /// through the fluorometric switch AddDynamicRange rather than AddLuminoDynamicRange.
        /// </summary>
        private static void LuminometricSpectrumMeasurementStep(LuminometricSpectrumMeasurementStep step)
        {
            AddData(_translations ? Reader_Domain.WavelengthScanningHeader : "WavelengthRange");
            AddData(_translations ? Reporting.ProtocolWavelengthStart : "Start", step.StartWavelength.ToString(), 1);
            AddData(_translations ? Reporting.ProtocolWavelengthEnd : "End", step.EndWavelength.ToString(), 1);
            AddData(_translations ? Reporting.ProtocolWavelengthStepSize : "Step", step.StepSize.ToString(), 1);

            AddDynamicRange(step.DynamicRange);
        }

        /// <summary>
        /// General rows written after every measurement writer: lag time, sampling time, filter
        /// interval and measurement points, each only when set.
        /// </summary>
        private static void MeasurementStep(MeasurementStep step)
        {
            if (step.LagTime.HasValue)
            {
                // TIMESPANPARSE prints hours, minutes, seconds and tenths, so 90.25 s prints
                // "00:01:30.2". Days are not part of the format, so 25 hours prints "01:00:00.0".
                AddData(_translations ? Reporting.ProtocolLagTime : "LagTime",
                    step.LagTime.Value.ToString(TIMESPANPARSE));
            }
            if (step.SamplingTime.HasValue)
            {
                // Sampling time prints as total milliseconds under the same label the alpha writer
                // uses for its summed time.
                AddData(_translations ? Reporting.ProtocolMeasurementTime : "MeasurementTime",
                    step.SamplingTime.Value.TotalMilliseconds.ToString());
            }

            if (step.FilterInterval.HasValue)
            {
                // The interval uses the same hours-to-tenths format as the lag time, under the
                // English key "WavelengthInterval".
                AddData(_translations ? Reporting.ProtocolMeasurementInterval : "WavelengthInterval",
                    step.FilterInterval.Value.ToString(TIMESPANPARSE));
            }

            // Multipoint and fluoro-spot-equivalent steps write the same point list. The second
            // flag is checked only when IsMultipoint is false, and a null value counts as false.
            if (step.IsMultipoint)
            {
                AddData(_translations ? Reader_Domain.MultipointSelectionLabel : "MultiplePointsPerWell", string.Empty,
                    0, 0, true);
                // Points are sorted by Y, then X, since the second OrderBy is the primary key.
                // Each prints as "X: …, Y: …" one column in, flagged multi-value.
                foreach (var point in step.WellPoints.OrderBy(x => x.X).OrderBy(y => y.Y).ToList())
                {
                    AddData(_translations ? Reporting.AreaStepCoordinate : "Coordinate",
                        string.Format("X: {0}, Y: {1}", point.X, point.Y), 1, 0, true);
                }
            }
            else if (step.IsFluoroSpotEquivalentMeasurement == true)
            {
                AddData(_translations ? Reader_Domain.MultipointSelectionLabel : "MultiplePointsPerWell", string.Empty, 0, 0, true);
                foreach (var point in step.WellPoints.OrderBy(x => x.X).OrderBy(y => y.Y).ToList())
                {
                    AddData(_translations ? Reporting.AreaStepCoordinate : "Coordinate", string.Format("X: {0}, Y: {1}", point.X, point.Y), 1, 0, true);
                }
            }
        }

        /// <summary>
        /// Writes how the pause ends, its time when not waiting for the user, and the message.
        /// </summary>
        private static void PauseStep(PauseStep step)
        {
            var continuationText = _translations ? Reader_Domain.PauseViewContinuationGroup : "Continuation";

            // An unset UserAction counts as time-expired.
            if (step.UserAction.HasValue && step.UserAction.Value)
            {
                AddData(continuationText,
                    _translations ? Reader_Domain.PauseViewContinuationUserAction : "User Action");
            }
            else
            {
                // With translations on, the key joins the continuation resource and the
                // time-format note with a space; with them off, the key is "TimeExpired". The
                // value is PauseTime's own ToString form.
                AddData(
                    _translations
                        ? string.Format("{0} {1}", Reader_Domain.PauseViewContinuationTimeExpired,
                            Reporting.ProtocolPauseTimeFormat)
                        : "TimeExpired", step.PauseTime.ToString());
            }

            // The message row is always written, even when the message is empty.
            AddData(_translations ? Reporting.ProtocolPauseMessage : "Message", step.Message);
        }

        /// <summary>
        /// Writes the technology row, the measurement mode and the filter list.
        /// </summary>
        private static void PhotometricFilterMeasurementStep(PhotometricFilterMeasurementStep step)
        {
            if (_translations)
            {
                AddData(Reporting.ProtocolStepMeasurementTechnology, Reporting.TechnologyTypePhotometric);
            }
            else
            {
                AddData("MeasurementTechnology", "Photometric");
            }
           
            // ContinuousMode maps to Fast and otherwise to Normal, whereas the multi-wavelength
            // and spectrum writers call the non-fast mode Precision.
            var mode = step.ContinuousMode
                ? _translations ? Reader_Domain.MeasurementModeFast : "Fast"
                : _translations ? Reader_Domain.MeasurementModeNormal : "Normal";
            AddData(_translations ? Reader_Domain.MeasurementModeGroup : "MeasurementMode", mode);
            // A filter header with an empty value; each filter's rows sit one column in.
            AddData(_translations ? Reporting.ProtocolPhotometricFilter : "Filter");

            foreach (var filter in step.GetFilters())
            {
                AddData(_translations ? Reader_Domain.PhotometricFilterItemName : "Name", filter.Name, 1);
                AddData(_translations ? Reader_Domain.PhotometricFilterItemWavelength : "Wavelength",
                    filter.Wavelength.ToString(), 1);
                AddData(_translations ? Reader_Domain.PhotometricFilterItemPosition : "Position",
                    filter.FilterPosition.ToString(), 1);
            }


        }

        /// <summary>
        /// Writes the path-length correction flag for the photometric filter, multi-chromatic and
        /// spectrum steps; ratio steps never reach it.
        /// </summary>
        private static void PhotometricMeasurementStep(PhotometricMeasurementStep step)
        {
            var pathLengthLabelCaption = _translations
                ? Reader_Domain.PathLengthCorrectionLabel
                : "PathlengthCorrection";
            if (step.PathLenghtCorrection)
            {
                AddData(pathLengthLabelCaption,
                    _translations ? Reporting.True : step.PathLenghtCorrection.ToString());
            }
            else
            {
                AddData(pathLengthLabelCaption,
                    _translations ? Reporting.False : step.PathLenghtCorrection.ToString());
            }
        }

        /// <summary>
        /// Writes one wavelength row per entry at the step's indent with no group header, then the
        /// transmittance flag, then the mode for three product IDs.
        /// </summary>
        private static void PhotometricMultiWavelengthMeasurementStep(PhotometricMultiWavelengthMeasurementStep step)
        {
            foreach (var pair in step.Wavelengths)
            {
                AddData(_translations ? Reader_Domain.PhotometricFilterItemWavelength : "Wavelength",
                        pair.Wavelength.ToString());
            }
            var useTransmittance = step.UseTransmittance
                ? _translations ? Reporting.True : "True"
                : _translations ? Reporting.False : "False";
            AddData(_translations ? Reporting.ProtocolUseTransmittance : "UseTransmittance", useTransmittance);

            // The mode row is written only for product IDs 1510, 1540 and 1530.
            if (_instrumentProductId == 1510 ||
                _instrumentProductId == 1540 ||
                _instrumentProductId == 1530)
            {
                var mode = step.ContinuousMode
                    ? _translations ? Reader_Domain.MeasurementModeFast : "Fast"
                    : _translations ? Reader_Domain.MeasurementModePrecision : "Precision";
                AddData(_translations ? Reader_Domain.MeasurementModeGroup : "MeasurementMode", mode);
            }
        }

        /// <summary>
        /// Runs for every ProtocolStep. The duration prints in the default TimeSpan format, not the
        /// hours-to-tenths format used elsewhere.
        /// </summary>
        private static void ProtocolStep(ProtocolStep step)
        {
            if (step.Duration.HasValue)
            {
                AddData(_translations ? Reporting.ProtocolStepDuration : "StepDuration",
                        step.Duration.Value.ToString());
            }
        }

        /// <summary>
        /// Writes the same range block as the other spectrum writers, plus the mode for three
        /// product IDs.
        /// </summary>
        private static void PhotometricSpectrumMeasurementStep(PhotometricSpectrumMeasurementStep step)
        {
            AddData(_translations ? Reader_Domain.WavelengthScanningHeader : "WavelengthRange");
            AddData(_translations ? Reporting.ProtocolWavelengthStart : "Start", step.StartWavelength.ToString(), 1);
            AddData(_translations ? Reporting.ProtocolWavelengthEnd : "End", step.EndWavelength.ToString(), 1);
            AddData(_translations ? Reporting.ProtocolWavelengthStepSize : "Step", step.StepSize.ToString(), 1);

            // Same product check and Fast or Precision wording as the multi-wavelength writer.
            if (_instrumentProductId == 1510 ||
                _instrumentProductId == 1540 ||
                _instrumentProductId == 1530)
            {
                var mode = step.ContinuousMode
                    ? _translations ? Reader_Domain.MeasurementModeFast : "Fast"
                    : _translations ? Reader_Domain.MeasurementModePrecision : "Precision";
                AddData(_translations ? Reader_Domain.MeasurementModeGroup : "MeasurementMode", mode);
            }
        }

        /// <summary>
        /// Writes duration, shaking type, pulsed on and off details, and then either speed or force
        /// depending on the product.
        /// </summary>
        private static void ShakeStep(ShakeStep step)
        {
            if (step.ShakeDuration.HasValue)
            {
                AddData(_translations ? Reader_Domain.ShakeViewDurationLabel : "Duration", step.ShakeDuration.ToString());
            }

            // Without a ShakeType, neither the type row nor the pulsed details are written.
            if (step.ShakeType.HasValue)
            {
                var continuousSpeed = _translations
                    ? Brimerel.MIP.Reader.Domain.Resources.Reader_Domain.ShakeViewShakingTypeContinuous
                    : "Continuous"; // Label used by the UI to indicate a continuous shaking.
                var pulsedSpeed = _translations
                    ? Brimerel.MIP.Reader.Domain.Resources.Reader_Domain.ShakeViewShakingTypeInterval
                    : "Pulsed"; // Label used by the UI to indicate a pulsed shaking.

                // Steady prints the continuous label and any other value the pulsed label,
                // although the on and off rows below need exactly Pulsed.
                AddData(_translations ? Reader_Domain.ShakeViewShakingTypeGroup : "ShakingType",
                        step.ShakeType.HasValue && step.ShakeType == Domain.ShakeType.Steady
                            ? continuousSpeed
                            : pulsedSpeed);

                if (step.ShakeType.HasValue && step.ShakeType.Value == ShakeType.Pulsed)
                {
                    AddData(_translations ? Reporting.ProtocolShakeOnTime : "ShakingOn",
                            step.OnTime.ToString());
                    AddData(_translations ? Reporting.ProtocolShakeOffTime : "ShakingOff",
                            step.OffTime.ToString());

                    // EndsWithShakingOff is true only when ShakeEnd is set and equals Off; an
                    // unset ShakeEnd counts as false.
                    var shakingStateValue = (_translations
                        ? step.ShakeEnd.HasValue && step.ShakeEnd.Value == ShakeEndType.Off
                            ? Reporting.True : Reporting.False
                        : step.ShakeEnd.HasValue && step.ShakeEnd.Value == ShakeEndType.Off
                            ? "True" : "False");

                    AddData(_translations ? Reader_Domain.ShakeViewEndWithShakingOffLabel : "EndsWithShakingOff", shakingStateValue);
                }
            }

            // The same product split as in KineticLoopStep: named speed or custom frequency for
            // these four IDs, force plus rpm otherwise.
            if (_instrumentProductId == 1510 || _instrumentProductId == 1530 || _instrumentProductId == 1540 ||
                _instrumentProductId == 357)
            {
                if (step.Speed.HasValue)
                {
                    var shakeSpeedLabel = _translations
                                ? Brimerel.MIP.Reader.Domain.Resources.Reader_Domain.ShakeViewSpeedGroup
                        : "ShakeSpeed";
                    // A Speed value outside these three cases writes no row.
                    switch (step.Speed.Value)
                    {
                        case Domain.ShakeSpeed.Low:
                            AddData(shakeSpeedLabel, _translations ? Brimerel.MIP.Reader.Domain.Resources.Reader_Domain.ShakeViewSpeedLow : step.Speed.ToString());
                            break;
                        case Domain.ShakeSpeed.Medium:
                            AddData(shakeSpeedLabel, _translations ? Brimerel.MIP.Reader.Domain.Resources.Reader_Domain.ShakeViewSpeedMedium : step.Speed.ToString());
                            break;
                        case Domain.ShakeSpeed.High:
                            AddData(shakeSpeedLabel, _translations ? Brimerel.MIP.Reader.Domain.Resources.Reader_Domain.ShakeViewSpeedHigh : step.Speed.ToString());
                            break;
                    }
                }
                else
                {
                    // A custom speed prints the frequency times 60 one column under its header,
                    // e.g. 15 prints "900".
                    AddData(_translations ? Reporting.ProtocolShakeTimeCustom : "ShakeSpeedCustom");
                    AddData(_translations ? Reporting.ProtocolShakeSpeed : "Speed",
                                (step.Frequency * 60).ToString(), 1);
                }
            }
            else
            {
                // When Force is unset for the other products, no speed or force rows are written.
                if (step.Force.HasValue)
                {
                    var shakeSpeedLabel = _translations
                                ? Brimerel.MIP.Reader.Domain.Resources.Reader_Domain.ShakeViewSpeedAndForceGroup
                        : "ShakeSpeedAndForce";
                    switch (step.Force.Value)
                    {
                        case Domain.ShakingForce.High:
                            AddData(shakeSpeedLabel,
                                _translations ? Reader_Domain.ShakeViewSpeedHigh : step.Force.ToString());
                            break;
                        case Domain.ShakingForce.Low:
                            AddData(shakeSpeedLabel,
                                _translations ? Reader_Domain.ShakeViewSpeedLow : step.Force.ToString());
                            break;
                        case Domain.ShakingForce.Medium:
                            AddData(shakeSpeedLabel,
                                _translations ? Reader_Domain.ShakeViewSpeedMedium : step.Force.ToString());
                            break;
                    }

                    // The rpm comes from GetShakeSpeedRpm and sits one column under the level row.
                    AddData(_translations ? Reporting.ProtocolShakeSpeed : "Speed",
                        step.GetShakeSpeedRpm().ToString(), 1);
                }
            }
        }

        /// <summary>
        /// Works like the fluorometric spectrum writer, but the translated range header names the
        /// scanned side in brackets, and the fixed wavelength row names the fixed side. With
        /// translations off, the plain keys are used.
        /// </summary>
        private static void TRFSpectrumMeasurementStep(TRFSpectrumMeasurementStep step)
        {
            // A fixed excitation wavelength means an emission scan, so the range header is tagged
            // with emission.
            if (step.FixedWavelengthType == WavelengthType.Excitation)
            {
                AddData(_translations ? Reader_Domain.FluorometricSpectrumWavelengthTypeGroup : "Type", _translations ? Reader_Domain.FluorometricSpectrumWavelengthTypeEmission : "Emission Spectrum");
                AddData(_translations ? string.Format("{0} [{1}]", Reader_Domain.WavelengthScanningHeader, Reporting.ResultEmission) : "WavelengthRange");
            }
            else if (step.FixedWavelengthType == WavelengthType.Emission)
            {
                AddData(_translations ? Reader_Domain.FluorometricSpectrumWavelengthTypeGroup : "Type", _translations ? Reader_Domain.FluorometricSpectrumWavelengthTypeExcitation : "Excitation Spectrum");
                AddData(_translations ? string.Format("{0} [{1}]", Reader_Domain.WavelengthScanningHeader, Reporting.ResultExcitation) : "WavelengthRange");
            }
            // The start, end and step rows are written even when the fixed type is neither
            // excitation nor emission, and then they have no header above them.
            AddData(_translations ? Reporting.ProtocolWavelengthStart : "Start", step.StartWavelength.ToString(), 1);
            AddData(_translations ? Reporting.ProtocolWavelengthEnd : "End", step.EndWavelength.ToString(), 1);
            AddData(_translations ? Reporting.ProtocolWavelengthStepSize : "Step", step.StepSize.ToString(), 1);

            // The fixed wavelength row appears only for an excitation or emission type.
            if (step.FixedWavelengthType == WavelengthType.Excitation)
            {
                AddData(_translations ? string.Format("{0} [{1}]", Reporting.ProtocolFixedWavelength, Reporting.ResultExcitation) : "FixedWavelenght", step.FixedWavelength.ToString());
            }
            else if (step.FixedWavelengthType == WavelengthType.Emission)
            {
                AddData(_translations ? string.Format("{0} [{1}]", Reporting.ProtocolFixedWavelength, Reporting.ResultEmission) : "FixedWavelenght", step.FixedWavelength.ToString());
            }
            // Delay and integration print with their own ToString forms at the step's indent.
            AddData(_translations ? Reporting.ProtocolDelayTime : "DelayTime", step.Delay.ToString());
            AddData(_translations ? Reporting.ProtocolIntegrationTime : "IntegrationTime", step.Integration.ToString());
        }

        /// <summary>
        /// Writes the same optics, bandwidth and dynamic range rows as FluorometricMeasurementStep,
        /// for the TRF multi-wavelength and spectrum steps.
        /// </summary>
        private static void TRFMeasurementStep(TRFMeasurementStep step)
        {
            if (step.Reading == ReadingType.Top)
            {
                AddData(_translations ? Reader_Domain.FluorometricOpticsGroup : "Optics",
                        _translations ? Reader_Domain.FluorometricOpticsTop : "Top");
            }
            else
            {
                AddData(_translations ? Reader_Domain.FluorometricOpticsGroup : "Optics",
                        _translations ? Reader_Domain.FluorometricOpticsBottom : "Bottom");
            }

            if (step.ExcitationBandwidth == BandwidthSelection.Narrow)
            {
                AddData(_translations ? Reader_Domain.FluorometricExcitationBandwidthGroup : "ExcitationBandwidth",
                        _translations ? Reader_Domain.FluorometricExcitationBandwidth5 : "5");
            }
            else
            {
                AddData(_translations ? Reader_Domain.FluorometricExcitationBandwidthGroup : "ExcitationBandwidth",
                        _translations ? Reader_Domain.FluorometricExcitationBandwidth12 : "12");
            }

            AddDynamicRange(step.DynamicRange);
        }

        /// <summary>
        /// Writes the dynamic range first using the luminometric switch, then an optional filters
        /// header, a fixed excitation row, and one block per filter pair.
        /// </summary>
        private static void TRFFilterMeasurementStep(TRFFilterMeasurementStep step)
        {
            AddLuminoDynamicRange(step.DynamicRange);
            // The header depends on Filters having entries, while the loop below iterates
            // GetFilters().
            if (step.Filters.Count > 0)
            {
                AddData(_translations ? Reader_Domain.LuminometricMultipleFiltersGroup : "Filters");
            }
            // A constant "334" excitation row, written even when the step has no filters.
            AddData(_translations ? string.Format("{0} [{1}]", Reporting.FilterPairExcitationFilter, Reporting.NanoMeter) : "ExcitationFilter", "334");

            foreach (var filterPair in step.GetFilters())
            {
                // A pair's missing excitation or emission filter is skipped, but the pair's delay
                // and integration rows are still written.
                if(filterPair.ExcitationFilter != null)
                {
                    AddData(_translations ? Reporting.FilterPairExcitationFilter : "ExcitationFilter");
                    AddData(_translations ? Reader_Domain.LuminometricFilterItemName : "Name", filterPair.ExcitationFilter.Name, 1);
                    AddData(_translations ? Reader_Domain.LuminometricFilterItemWavelength : "Wavelength", filterPair.ExcitationFilter.Wavelength.ToString(), 1);
                    AddData(_translations ? Reader_Domain.LuminometricFilterItemBandwidth : "Bandwidth", filterPair.ExcitationFilter.Bandwidth.ToString(), 1);
                    AddData(_translations ? Reader_Domain.LuminometricFilterItemPosition : "Position", filterPair.ExcitationFilter.FilterPosition.ToString(), 1);
                }

                if(filterPair.EmissionFilter != null)
                {
                    AddData(_translations ? Reporting.FilterPairEmissionFilter : "EmissionFilter");
                    AddData(_translations ? Reader_Domain.LuminometricFilterItemName : "Name", filterPair.EmissionFilter.Name, 1);
                    AddData(_translations ? Reader_Domain.LuminometricFilterItemWavelength : "Wavelength", filterPair.EmissionFilter.Wavelength.ToString(), 1);
                    AddData(_translations ? Reader_Domain.LuminometricFilterItemBandwidth : "Bandwidth", filterPair.EmissionFilter.Bandwidth.ToString(), 1);
                    AddData(_translations ? Reader_Domain.LuminometricFilterItemPosition : "Position", filterPair.EmissionFilter.FilterPosition.ToString(), 1);
                }

                // Delay and integration belong to the pair and sit one column in, like the filter
                // rows.
                AddData(_translations ? Reporting.FilterPairDelay : "Delay", filterPair.Delay.ToString(), 1);
                AddData(_translations ? Reporting.FilterPairIntegration : "Integration", filterPair.Integration.ToString(), 1);
                // An empty key and value row separates one pair from the next.
                AddData(string.Empty); 
            }
        }

        /// <summary>
        /// Like the fluorometric multi-wavelength writer, plus per-pair delay and integration rows;
        /// a header row repeats for each pair.
        /// </summary>
        private static void TRFMultiWLMeasurementStep(TRFMultiWLMeasurementStep step)
        {
            foreach (var pair in step.Wavelengths)
            {
                AddData(_translations ? Reader_Domain.FluorometricMultiWavelengthSelectionHeader : "Wavelengths");
                AddData(_translations ? Reader_Domain.FluorometricMultiWavelengthListViewExcitation : "Excitation",
                        pair.ExcitationWavelength.ToString(), 1);
                AddData(_translations ? Reader_Domain.FluorometricMultiWavelengthListViewEmission : "Emission",
                        pair.EmissionWavelength.ToString(), 1);
                AddData(_translations ? Reporting.ProtocolDelayTime : "DelayTime", pair.Delay.ToString(), 1);
                AddData(_translations ? Reporting.ProtocolIntegrationTime : "IntegrationTime", pair.Integration.ToString(), 1);
            }
        }

        /// <summary>
        /// Writes the well count and, when set, the block interval in the hours-to-tenths format.
        /// </summary>
        private static void WellLoopStep(WellLoopStep step)
        {
            AddData(_translations ? Reporting.ProtocolBlockWellCount : "WellCount", step.WellCount.ToString());

            if (step.BlockInterval.HasValue)
            {
                AddData(_translations ? Reporting.ProtocolBlockInterval : "BlockInterval",
                    step.BlockInterval.Value.ToString(TIMESPANPARSE));
            }
        }

        #endregion

        #region ***** Dynamic range settings for fluorometric and luminometric steps *****

        /// <summary>
        /// Adds the current fluorometric step's dynamic range.
        /// </summary>
        /// <param name="type">The type of the dynamic range.</param>
        private static void AddDynamicRange(DynamicRangeType type)
        {
            // The same key label is used for every level.
            var keywordDynamicRange = _translations ? Reporting.ProtocolDynamicRange : "DynamicRange";

            // A value outside these five cases writes no dynamic range row.
            switch (type)
            {
                case DynamicRangeType.Auto: // Auto Adjust
                    AddData(keywordDynamicRange,
                            _translations ? Reader_Domain.DynamicRangeAutomatic : "Automatic");
                    break;
                case DynamicRangeType.High: // High
                    AddData(keywordDynamicRange,
                            _translations ? Reader_Domain.DynamicRangeHigh : "High");
                    break;
                case DynamicRangeType.Low: // Low
                    AddData(keywordDynamicRange,
                            _translations ? Reader_Domain.DynamicRangeLow : "Low");
                    break;
                case DynamicRangeType.MediumHigh: // MediumHigh
                    AddData(keywordDynamicRange,
                            _translations ? Reader_Domain.DynamicRangeMediumHigh : "Medium High");
                    break;
                case DynamicRangeType.MediumLow: // MediumLow
                    AddData(keywordDynamicRange,
                            _translations ? Reader_Domain.DynamicRangeMediumLow : "Medium Low");
                    break;
            }
        }

        /// <summary>
        /// Adds the current luminometric step's dynamic range.
        /// </summary>
        /// <param name="type">The type of the dynamic range.</param>
        private static void AddLuminoDynamicRange(LuminometricDynamicRangeType type)
        {
            // Same key label as the fluorometric switch, so both kinds of step report under one
            // name.
            var keywordDynamicRange = _translations ? Reporting.ProtocolDynamicRange : "DynamicRange";

            // Four levels are handled; any other value writes no row.
            switch (type)
            {
                case LuminometricDynamicRangeType.Auto: // Auto Adjust
                    AddData(keywordDynamicRange,
                            _translations ? Reader_Domain.DynamicRangeAutomatic : "Automatic");
                    break;
                case LuminometricDynamicRangeType.High: // High
                    AddData(keywordDynamicRange,
                            _translations ? Reader_Domain.DynamicRangeHigh : "High");
                    break;
                case LuminometricDynamicRangeType.Low: // Low
                    AddData(keywordDynamicRange,
                            _translations ? Reader_Domain.DynamicRangeLow : "Low");
                    break;
                case LuminometricDynamicRangeType.Medium: // Medium
                    AddData(keywordDynamicRange,
                            _translations ? Reader_Domain.DynamicRangeMedium : "Medium");
                    break;
            }
        }

        #endregion
    }
}
