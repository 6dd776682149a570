/*
 * Classifies step types by looking them up in two fixed sets: one of types that measure the plate
 * and one of calculations that reduce several values of a well to one. Each extension method only
 * checks its own set, so a type listed in neither set is treated as neither a measurement nor a
 * reduction. The sets are built once, when the class is first used, and are never changed
 * afterwards. Supporting a new measurement or reduction type therefore means adding it to the
 * right set here.
 */
using System.Collections.Generic;

namespace Brimerel.MIP.Platform.Domain
{
    public static class StepTypeExtensions
    {
        /// <summary>
        /// Only membership in this set makes IsMeasurementStepType true, so a measuring step type
        /// left out of the list is not reported as a measurement.
        /// </summary>
        private static readonly HashSet<StepType> MeasurementStepTypes = new HashSet<StepType>
        {
            StepType.AlphaFilterMeasurement, StepType.AlphaMeasurement, StepType.AlphaScreenMeasurement,
            StepType.AlphaScreenAlphaFullEnergyMeasurementStep, StepType.PhotometricFilterMeasurement,
            StepType.PhotometricMultipleChromatic, StepType.PhotometricSpectrumMeasurement,
            StepType.RatioPhotometricMeasurement, StepType.AbsorbanceMeasurement, StepType.AbsoluteQuantification,
            StepType.CellOccupancyMeasurement, StepType.FluorometricMeasurement, StepType.FluorometricFilterMeasurement,
            StepType.FluorometricMultiWavelengthMeasurement, StepType.FluorometricSpectrumMeasurement,
            StepType.FluorescenceMeasurement, StepType.FluorescenceMeasurementKinetic,
            StepType.FluorescenceIntensityMeasurement, StepType.FluorescenceEndpointMeasurement,
            StepType.FluorescenceAreaScanMeasurement, StepType.FluorescenceSpectrum,
            StepType.LuminometricMeasurement, StepType.LuminometricSpectrumMeasurement,
            StepType.LuminescenceMeasurement, StepType.LuminescenceSpectrum, StepType.LuminescenceSpectrumScanMeasurement,
            StepType.TRFFilterMeasurement, StepType.TRFMultiWavelengthMeasurement, StepType.TRFSpectrumMeasurement,
            StepType.TrfMeasurement, StepType.TrfEndpointMeasurement, StepType.TrfEnduranceMeasurement,
            StepType.TrfScanGainMeasurement, StepType.TrfScanWavelengthMeasurement,
            StepType.TimeResolvedFluorescenceMeasurement, StepType.TimeResolvedFluorescenceSpectrum,
            StepType.BinningTimeResolvedFluorescence, StepType.SpectralScanMeasurement, StepType.SingleMeasurement,
            StepType.ReplicateMeasurement, StepType.CrossMeasurement, StepType.ChromatographyScan,
            StepType.ReadAreaFromImage, StepType.ReadWellFromImage, StepType.DetectColonies, StepType.CellularAnalysis
        };

        /// <summary>
        /// Reduction types are kept in a set of their own, and KineticAverage counts as a reduction
        /// here.
        /// </summary>
        private static readonly HashSet<StepType> ReductionStepTypes = new HashSet<StepType>
        {
            StepType.Reduction, StepType.SpectralReduction, StepType.SpectralScanReduction,
            StepType.MultipointReduction, StepType.KineticAverage
        };

        /// <summary>
        /// True for the types of steps that measure the plate.
        /// </summary>
        public static bool IsMeasurementStepType(this StepType type)
        {
            // This is a hash lookup, so it gives false for any unlisted value, including an
            // integer cast to StepType that names no member.
            return MeasurementStepTypes.Contains(type);
        }

        /// <summary>
        /// True for calculations that reduce several values of a well to one.
        /// </summary>
        public static bool IsReductionStep(this StepType type)
        {
            // Like the measurement check, this gives false for every type not in the reduction
            // set.
            return ReductionStepTypes.Contains(type);
        }
    }
}
