/*
 * Describes the settings of the reader's measurement steps, with one class for each technology and
 * read mode, and each class names its StepType by overriding Type. Every step class here derives
 * from MeasurementStep, whose CanHaveResults returns true, so every measurement step may carry
 * results. Filter-based steps store their filters in any order and hand them out through
 * GetFilters, which returns a new list sorted by filter position. FluorometricMeasurementStep
 * gives reading side, excitation bandwidth and dynamic range to the multi-wavelength and spectrum
 * steps, including the TRF ones; the fluorometric and TRF filter steps derive from MeasurementStep
 * directly and have none of these.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Reader.Domain
{
    /// <summary>
    /// A step that measures the wells; the base of every measurement technology.
    /// </summary>
    public abstract class MeasurementStep : ProtocolStep
    {
        public TimeSpan? LagTime { get; set; }

        public TimeSpan? SamplingTime { get; set; }

        public TimeSpan? FilterInterval { get; set; }

        /// <summary>
        /// True when each well is read at the points of WellPoints.
        /// </summary>
        public bool IsMultipoint { get; set; }

        public bool? IsFluoroSpotEquivalentMeasurement { get; set; }

        public List<WellPoint> WellPoints { get; set; } = new List<WellPoint>();

        /// <summary>
        /// No class here overrides this again, so every measurement step reports that it can have
        /// results.
        /// </summary>
        public override bool CanHaveResults()
        {
            return true;
        }
    }

    /// <summary>
    /// A reading point inside a well, by column X and row Y of the point grid.
    /// </summary>
    public struct WellPoint
    {
        /// <summary>
        /// The point is immutable once built, and default(WellPoint) is (0, 0). Reading an element
        /// of WellPoints gives a copy, so a point is changed by replacing the list element.
        /// </summary>
        public WellPoint(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; }

        public int Y { get; }
    }

    /// <summary>
    /// An optical filter selected for a measurement; wavelength and bandwidth in nanometres.
    /// </summary>
    public class MeasurementFilter
    {
        public string Name { get; set; }

        public int Wavelength { get; set; }

        public int Bandwidth { get; set; }

        /// <summary>
        /// This is the sort key of GetFilters. OrderBy is stable, so filters with the same position
        /// keep their order in Filters.
        /// </summary>
        public int FilterPosition { get; set; }
    }

    /// <summary>
    /// Filters of a measurement, handed out in filter position order.
    /// </summary>
    public abstract class FilterMeasurementStep : MeasurementStep
    {
        public List<MeasurementFilter> Filters { get; set; } = new List<MeasurementFilter>();

        /// <summary>
        /// Each call builds a new list, so sorting or adding to it leaves Filters untouched, but
        /// the filter objects are the same ones. For example, positions 3, 1, 2 in Filters come
        /// back as 1, 2, 3.
        /// </summary>
        public List<MeasurementFilter> GetFilters()
        {
            return Filters.OrderBy(x => x.FilterPosition).ToList();
        }
    }

    public class AlphaFilterMeasurementStep : FilterMeasurementStep
    {
        public override StepType Type => StepType.AlphaFilterMeasurement;

        public TimeSpan? ExcitationTime { get; set; }

        public TimeSpan? Delay { get; set; }

        public TimeSpan? IntegrationTime { get; set; }

        public bool? UseSmallerAperture { get; set; }
    }

    public class LuminometricMeasurementStep : FilterMeasurementStep
    {
        public override StepType Type => StepType.LuminometricMeasurement;

        /// <summary>
        /// True for a reading without filters.
        /// </summary>
        public bool Normal { get; set; }

        public bool UseSmallerAperture { get; set; }

        public LuminometricDynamicRangeType LuminoModuleDynamicRange { get; set; }
    }

    public class LuminometricSpectrumMeasurementStep : MeasurementStep
    {
        public override StepType Type => StepType.LuminometricSpectrumMeasurement;

        public int StartWavelength { get; set; }

        public int EndWavelength { get; set; }

        public int StepSize { get; set; }

        public DynamicRangeType DynamicRange { get; set; }
    }

    public abstract class PhotometricMeasurementStep : MeasurementStep
    {
        public bool PathLenghtCorrection { get; set; }

        /// <summary>
        /// True to report transmittance beside absorbance.
        /// </summary>
        public bool UseTransmittance { get; set; }

        /// <summary>
        /// True for the fast mode that reads while the plate moves.
        /// </summary>
        public bool ContinuousMode { get; set; }
    }

    public class PhotometricFilterMeasurementStep : PhotometricMeasurementStep
    {
        public override StepType Type => StepType.PhotometricFilterMeasurement;

        /// <summary>
        /// This class derives from PhotometricMeasurementStep, not FilterMeasurementStep, so it
        /// keeps its own filter list and sorting method with the same rule.
        /// </summary>
        public List<MeasurementFilter> Filters { get; set; } = new List<MeasurementFilter>();

        public List<MeasurementFilter> GetFilters()
        {
            return Filters.OrderBy(x => x.FilterPosition).ToList();
        }
    }

    public class PhotometricWavelength
    {
        public int Wavelength { get; set; }
    }

    /// <summary>
    /// An absorbance reading at several wavelengths.
    /// </summary>
    public class PhotometricMultiWavelengthMeasurementStep : PhotometricMeasurementStep
    {
        public override StepType Type => StepType.PhotometricMultipleChromatic;

        public List<PhotometricWavelength> Wavelengths { get; set; } = new List<PhotometricWavelength>();
    }

    /// <summary>
    /// An absorbance reading at several wavelengths whose ratio is the result.
    /// </summary>
    public class RatioPhotometricMeasurementStep : PhotometricMultiWavelengthMeasurementStep
    {
        /// <summary>
        /// It inherits the Wavelengths list unchanged; only the step type differs from the
        /// multi-wavelength reading.
        /// </summary>
        public override StepType Type => StepType.RatioPhotometricMeasurement;
    }

    public class PhotometricSpectrumMeasurementStep : PhotometricMeasurementStep
    {
        public override StepType Type => StepType.PhotometricSpectrumMeasurement;

        public int? StartWavelength { get; set; }

        public int? EndWavelength { get; set; }

        public int? StepSize { get; set; }
    }

    public abstract class FluorometricMeasurementStep : MeasurementStep
    {
        public ReadingType Reading { get; set; }

        public BandwidthSelection ExcitationBandwidth { get; set; }

        public DynamicRangeType DynamicRange { get; set; }
    }

    /// <summary>
    /// It derives from MeasurementStep, so it has no reading side, bandwidth or dynamic range
    /// setting, and no GetFilters; its Filters list is returned in stored order.
    /// </summary>
    public class FluorometricFilterMeasurementStep : MeasurementStep
    {
        public override StepType Type => StepType.FluorometricFilterMeasurement;

        public BeamType Beam { get; set; }

        public List<FilterPair> Filters { get; set; } = new List<FilterPair>();
    }

    public class FluorometricWavelengthPair
    {
        public int ExcitationWavelength { get; set; }

        public int EmissionWavelength { get; set; }
    }

    public class FluorometricMultiWLMeasurementStep : FluorometricMeasurementStep
    {
        public override StepType Type => StepType.FluorometricMultiWavelengthMeasurement;

        public List<FluorometricWavelengthPair> Wavelengths { get; set; } = new List<FluorometricWavelengthPair>();
    }

    /// <summary>
    /// A fluorometric scan from StartWavelength to EndWavelength with the other wavelength fixed.
    /// </summary>
    public class FluorometricSpectrumMeasurementStep : FluorometricMeasurementStep
    {
        public override StepType Type => StepType.FluorometricSpectrumMeasurement;

        public WavelengthType FixedWavelengthType { get; set; }

        /// <summary>
        /// Holds the wavelength of the kind named by FixedWavelengthType; StartWavelength,
        /// EndWavelength and StepSize describe the scanned one.
        /// </summary>
        public int FixedWavelength { get; set; }

        public int? StartWavelength { get; set; }

        public int? EndWavelength { get; set; }

        public int? StepSize { get; set; }
    }

    /// <summary>
    /// Time-resolved fluorescence; delays and integration times in microseconds.
    /// </summary>
    public abstract class TRFMeasurementStep : FluorometricMeasurementStep
    {
    }

    public class TrfFilterPair
    {
        public MeasurementFilter ExcitationFilter { get; set; }

        public MeasurementFilter EmissionFilter { get; set; }

        public int Delay { get; set; }

        public int Integration { get; set; }
    }

    /// <summary>
    /// It derives from MeasurementStep rather than TRFMeasurementStep, and its dynamic range uses
    /// the four-value luminometric scale instead of DynamicRangeType.
    /// </summary>
    public class TRFFilterMeasurementStep : MeasurementStep
    {
        public override StepType Type => StepType.TRFFilterMeasurement;

        public LuminometricDynamicRangeType DynamicRange { get; set; }

        public List<TrfFilterPair> Filters { get; set; } = new List<TrfFilterPair>();

        /// <summary>
        /// The filter pairs in emission filter position order.
        /// </summary>
        public List<TrfFilterPair> GetFilters()
        {
            // A pair without an emission filter sorts as position 0. For example, emission
            // positions 3, none, 1 come back as none, 1, 3; the stable sort keeps ties in list
            // order.
            return Filters.OrderBy(x => x.EmissionFilter?.FilterPosition ?? 0).ToList();
        }
    }

    public class TrfWavelengthPair : FluorometricWavelengthPair
    {
        /// <summary>
        /// Each wavelength pair carries its own delay and integration, so pairs of one
        /// multi-wavelength step may differ in timing.
        /// </summary>
        public int Delay { get; set; }

        public int Integration { get; set; }
    }

    public class TRFMultiWLMeasurementStep : TRFMeasurementStep
    {
        public override StepType Type => StepType.TRFMultiWavelengthMeasurement;

        public List<TrfWavelengthPair> Wavelengths { get; set; } = new List<TrfWavelengthPair>();
    }

    public class TRFSpectrumMeasurementStep : TRFMeasurementStep
    {
        public override StepType Type => StepType.TRFSpectrumMeasurement;

        public WavelengthType FixedWavelengthType { get; set; }

        public int FixedWavelength { get; set; }

        public int? StartWavelength { get; set; }

        public int? EndWavelength { get; set; }

        public int? StepSize { get; set; }

        /// <summary>
        /// Unlike the multi-wavelength step, a spectrum scan has one delay and one integration for
        /// every wavelength it reads.
        /// </summary>
        public int Delay { get; set; }

        public int Integration { get; set; }
    }
}
