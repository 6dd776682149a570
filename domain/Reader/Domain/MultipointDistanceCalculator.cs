using System;
using System.Linq;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Reader.Domain
{
    /// <summary>
    /// Spacing of the reading points of a multipoint measurement inside a well, in instrument
    /// units. The points lie on a square grid with pointCount points across the well bottom.
    /// </summary>
    public static class MultipointDistanceCalculator
    {
        /// <summary>
        /// Diameter of the normal and the small measurement beam, in instrument units.
        /// </summary>
        public const uint NormalBeamDiameter = 300;

        public const uint SmallBeamDiameter = 150;

        /// <summary>
        /// Spacing for a beam of the given kind: the beam stays inside the well bottom, so the
        /// points spread over the bottom diameter less one beam diameter. The plate and well
        /// heights do not change it for a beam that is parallel to the well walls.
        /// </summary>
        public static uint GetPointDistance(BeamType beam, uint pointCount, uint plateHeight, uint wellDepth, uint wellBottomDiameter)
        {
            return Spread(wellBottomDiameter, beam == BeamType.Small ? SmallBeamDiameter : NormalBeamDiameter, pointCount);
        }

        /// <summary>
        /// Spacing for instruments that read through a tray; the normal beam is used.
        /// </summary>
        public static uint GetPointDistance(uint pointCount, uint trayHeight, uint plateHeight, uint wellDepth, uint wellBottomDiameter, uint plateYOffset, uint plateXOffset)
        {
            return Spread(wellBottomDiameter, NormalBeamDiameter, pointCount);
        }

        /// <summary>
        /// Spacing of a fluorospot-equivalent reading: the points divide the bottom diameter into
        /// equal parts, each point in the middle of its part.
        /// </summary>
        public static uint CalculatePointDistanceFluorospotEquivalentMeasurement(uint wellBottomDiameter, uint pointCount)
        {
            return pointCount == 0 ? 0 : wellBottomDiameter / pointCount;
        }

        private static uint Spread(uint wellBottomDiameter, uint beamDiameter, uint pointCount)
        {
            if (pointCount < 2 || wellBottomDiameter <= beamDiameter)
            {
                return 0;
            }

            return (wellBottomDiameter - beamDiameter) / (pointCount - 1);
        }

        /// <summary>
        /// The number of reading points across the well of the measurement a step (or the
        /// calculation below it) belongs to: the columns of its point grid; 0 without one.
        /// </summary>
        public static int GetWellDiameterPointCount(this Session session, Guid stepId)
        {
            Step step = session.GetProtocolStep(stepId) ?? session.GetResultStep(stepId);
            var measurement = step?.GetAncestorOrSelf<MeasurementStep>();
            return measurement == null ? 0 : measurement.WellPoints.Select(x => x.X).Distinct().Count();
        }

        private static T GetAncestorOrSelf<T>(this Step step) where T : Step
        {
            for (; step != null; step = step.Parent)
            {
                if (step is T found)
                {
                    return found;
                }
            }

            return null;
        }
    }
}
