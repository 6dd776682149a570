using System;
using System.Collections.Generic;

namespace Brimerel.MIP.Platform.Domain
{
    /// <summary>
    /// The instrument a session ran on, with its firmware version and installed modules.
    /// </summary>
    public class Instrument
    {
        public InstrumentType InstrumentType { get; set; }

        public string SerialNumber { get; set; }

        public int MajorVersion { get; set; }

        public int MinorVersion { get; set; }

        public int Build { get; set; }

        /// <summary>
        /// Incubator set point in tenths of a degree Celsius; 0 or Int32.MinValue when not set.
        /// </summary>
        public int IncubatorSetTemperature { get; set; }

        /// <summary>
        /// XML element whose attributes describe the communication link (e.g. an Ethernet
        /// converter's converterSerial and converterVersion); empty for a direct link.
        /// </summary>
        public string CommProtocol { get; set; }

        public List<InstrumentModule> InstrumentModules { get; set; } = new List<InstrumentModule>();

        public ExtraInstrumentSettings ExtraSettings { get; set; } = new ExtraInstrumentSettings();

        public ExtraInstrumentSettings GetExtraSettings()
        {
            return ExtraSettings;
        }
    }

    public class InstrumentType
    {
        public string Name { get; set; }

        public short ProductId { get; set; }
    }

    /// <summary>
    /// Settings of optional instrument hardware. Levels are in tenths of a percent; Int32.MinValue
    /// marks a level that is not set.
    /// </summary>
    public class ExtraInstrumentSettings
    {
        public bool IsGasControlModuleInstalled { get; set; }

        public int GasControlOxygenLevel { get; set; } = int.MinValue;

        public int GasControlCarbonDioxideLevel { get; set; } = int.MinValue;
    }

    public enum InstrumentModuleType
    {
        MeasurementModule,
        FluidicsModule,
        SpectroModule,
        Dispenser,
        DualScanDichroicsModule
    }

    /// <summary>
    /// Measurement technologies a module provides; a module can combine several.
    /// </summary>
    [Flags]
    public enum MeasurementMethods
    {
        None = 0,
        ABSTop = 1,
        ABSUltraBottom = 2,
        FluorescenceIntensityTop = 4,
        FluorescenceIntensityBottom = 8,
        AlphaTop = 16,
        AlphaBottom = 32
    }

    /// <summary>
    /// A module installed in the instrument, possibly holding sub-modules, filters and a plate
    /// carrier or adapter.
    /// </summary>
    public class InstrumentModule
    {
        public InstrumentModuleType InstrumentModuleType { get; set; }

        public MeasurementMethods MeasurementMethods { get; set; }

        public string Name { get; set; }

        public string SerialNumber { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Number of a dispenser module; null when the instrument has a single dispenser.
        /// </summary>
        public int? Dispenser { get; set; }

        public PlateCarrier PlateCarrier { get; set; }

        public PlateAdapter PlateAdapter { get; set; }

        public List<InstrumentModule> InstrumentModules { get; set; } = new List<InstrumentModule>();

        public List<FilterContainer> FilterContainers { get; set; } = new List<FilterContainer>();

        public List<FilterPairContainer> FilterPairContainers { get; set; } = new List<FilterPairContainer>();

        /// <summary>
        /// The module's name (its type when it has none), followed by its serial number when
        /// withSerialNumber is set.
        /// </summary>
        public string GetModuleDisplayName(bool withSerialNumber, short productId)
        {
            string name = string.IsNullOrEmpty(Name) ? InstrumentModuleType.ToString() : Name;
            return withSerialNumber ? string.Format("{0} ({1})", name, SerialNumber) : name;
        }
    }

    public enum PlateCarrierType
    {
        Plate,
        Cuvette
    }

    public class PlateCarrier
    {
        public string Name { get; set; }

        public PlateCarrierType Type { get; set; }
    }

    public class PlateAdapter
    {
        public string Name { get; set; }

        public int Number { get; set; }

        /// <summary>
        /// Height of the adapter's tray in millimetres.
        /// </summary>
        public decimal TrayZHeight { get; set; }
    }

    public class FilterContainer
    {
        public List<Filter> Filters { get; set; } = new List<Filter>();
    }

    /// <summary>
    /// An optical filter in a filter slide; wavelength and bandwidth in nanometres.
    /// </summary>
    public class Filter
    {
        public string Name { get; set; }

        public int Position { get; set; }

        public int Wavelength { get; set; }

        public int Bandwidth { get; set; }

        public DateTime InstallationDate { get; set; }
    }

    public class FilterPairContainer
    {
        public List<FilterPair> FilterPairs { get; set; } = new List<FilterPair>();
    }

    /// <summary>
    /// An excitation and emission filter used together; excitation position 0 marks a
    /// luminometric (emission only) filter.
    /// </summary>
    public class FilterPair
    {
        public int ExcitationPosition { get; set; }

        public int ExcitationWavelength { get; set; }

        public int EmissionPosition { get; set; }

        public int EmissionWavelength { get; set; }

        public double ScalingFactorNormal { get; set; }

        public double ScalingFactorSmall { get; set; }

        public DateTime InstallationDate { get; set; }
    }
}
