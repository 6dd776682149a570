using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.Reader.ResultDataStructures
{
    /// <summary>
    /// How the wavelengths of a result are laid out.
    /// </summary>
    public enum WavelengthFormat
    {
        None,
        Table,
        Range,
        SpectralScan,
        SpectrumWithDualMonochromator,
        MultipleFixedWavelengths,
        SingleEmissionAndExcitationWavelength,
        WavelengthsPairsEmCross,
        NonUvVis,
        BiologyPCR
    }

    /// <summary>
    /// An excitation and emission wavelength used together, in nanometres.
    /// </summary>
    public class WavelengthPair
    {
        public WavelengthPair(int ex, int em)
        {
            Ex = ex;
            Em = em;
        }

        public int Ex { get; set; }

        public int Em { get; set; }
    }

    /// <summary>
    /// The wavelengths a result was measured at: single wavelengths, excitation and emission
    /// pairs, or a spectrum scanned with one wavelength fixed at Wavelength.
    /// </summary>
    public class WavelengthInfo
    {
        public WavelengthFormat WavelengthFormat { get; set; }

        public List<int> Wavelengths { get; set; }

        public List<WavelengthPair> WavelengthPairs { get; set; }

        /// <summary>
        /// The fixed wavelength of a spectrum.
        /// </summary>
        public int Wavelength { get; set; }

        /// <summary>
        /// Which wavelength a spectrum holds fixed.
        /// </summary>
        public WavelengthType FixedWavelengthType { get; set; }

        public bool IsEmissionSpectrum { get; set; }

        public bool IsExcitationSpectrum { get; set; }

        public SpectrumInfo EmissionSpectrum { get; set; }

        public SpectrumInfo ExcitationSpectrum { get; set; }

        /// <summary>
        /// True when the result was measured at emission wavelengths (fluorescence).
        /// </summary>
        public bool HasEmissionWavelengths { get; set; }

        public bool HasWavelengthPairs => WavelengthPairs != null && WavelengthPairs.Count > 0;

        public bool HasNoWavelengths => !HasWavelengthPairs && (Wavelengths == null || Wavelengths.Count == 0);

        public bool IsSingleWavelength => !HasWavelengthPairs && Wavelengths != null && Wavelengths.Count == 1;
    }

    /// <summary>
    /// The scanned range of a spectrum, in nanometres.
    /// </summary>
    public class SpectrumInfo
    {
        public int StartWavelength { get; set; }

        public int EndWavelength { get; set; }

        public int StepSize { get; set; }
    }

    public enum MeasurementSuperTechnologyType
    {
        Unknown,
        Absorbance,
        Fluorescence,
        FluorescenceIntensity,
        Luminescence,
        AlphaScreen
    }

    /// <summary>
    /// The results of one step as rows, with the form of the measurement they come from.
    /// </summary>
    public class ResultItem
    {
        public List<ResultRow> ResultData { get; set; } = new List<ResultRow>();

        public WavelengthInfo WavelengthInfo { get; set; } = new WavelengthInfo();

        public MeasurementSuperTechnologyType TechnologyType { get; set; }

        /// <summary>
        /// Values of the expressions a quality control step evaluated, by expression.
        /// </summary>
        public Dictionary<string, List<double>> CalculatedExpressions { get; set; } = new Dictionary<string, List<double>>();

        public bool IsKinetic { get; set; }

        public bool IsMultipoint { get; set; }

        public bool IsSpectral { get; set; }

        public bool IsSingleWavelength => !IsSpectral && WavelengthInfo.IsSingleWavelength;

        /// <summary>
        /// True for a reading at several fixed wavelengths or wavelength pairs.
        /// </summary>
        public bool IsMultiWavelength => !IsSpectral && (WavelengthInfo.HasWavelengthPairs || (WavelengthInfo.Wavelengths != null && WavelengthInfo.Wavelengths.Count > 1));
    }
}
