using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Reader.Domain
{
    /// <summary>
    /// Repeats its child steps LoopCount times, one iteration every IterationInterval, optionally
    /// shaking the plate between readings.
    /// </summary>
    public class KineticLoopStep : ProtocolStep
    {
        public override StepType Type => StepType.KineticLoop;

        public int LoopCount { get; set; }

        public TimeSpan? TotalDuration { get; set; }

        public TimeSpan IterationInterval { get; set; }

        public bool? BackGroundShake { get; set; }

        public bool? IsContinuousShake { get; set; }

        public TimeSpan? ShakeOnTime { get; set; }

        public TimeSpan? ShakeOffTime { get; set; }

        public ShakeSpeed? ShakeSpeed { get; set; }

        /// <summary>
        /// Custom shaking frequency in Hz, used when no speed is selected.
        /// </summary>
        public int ShakeFrequency { get; set; }

        public ShakingForce? ShakeForce { get; set; }

        public int GetShakeSpeedRpm()
        {
            return ShakeSettings.Rpm(ShakeForce);
        }
    }

    /// <summary>
    /// Runs its child steps well by well for blocks of WellCount wells.
    /// </summary>
    public class WellLoopStep : ProtocolStep
    {
        public override StepType Type => StepType.WellLoop;

        public int WellCount { get; set; }

        public TimeSpan? BlockInterval { get; set; }
    }

    /// <summary>
    /// Waits for the user or for PauseTime, showing Message.
    /// </summary>
    public class PauseStep : ProtocolStep
    {
        public override StepType Type => StepType.Pause;

        public bool? UserAction { get; set; }

        public TimeSpan? PauseTime { get; set; }

        public string Message { get; set; }
    }

    public class ShakeStep : ProtocolStep
    {
        public override StepType Type => StepType.Shake;

        public TimeSpan? ShakeDuration { get; set; }

        public ShakeType? ShakeType { get; set; }

        public TimeSpan? OnTime { get; set; }

        public TimeSpan? OffTime { get; set; }

        public ShakeEndType? ShakeEnd { get; set; }

        public ShakeSpeed? Speed { get; set; }

        /// <summary>
        /// Custom shaking frequency in Hz, used when no speed is selected.
        /// </summary>
        public int Frequency { get; set; }

        public ShakingForce? Force { get; set; }

        public int GetShakeSpeedRpm()
        {
            return ShakeSettings.Rpm(Force);
        }
    }

    internal static class ShakeSettings
    {
        /// <summary>
        /// Shaker speed in revolutions per minute for a shaking force; 0 when none is set.
        /// </summary>
        internal static int Rpm(ShakingForce? force)
        {
            switch (force)
            {
                case ShakingForce.Low:
                    return 600;
                case ShakingForce.Medium:
                    return 900;
                case ShakingForce.High:
                    return 1200;
                default:
                    return 0;
            }
        }
    }

    /// <summary>
    /// Dispenses Volume microlitres with a dispenser, at reading MeasurementIteration when it runs
    /// inside a kinetic loop.
    /// </summary>
    public class DispenseStep : ProtocolStep
    {
        public override StepType Type => StepType.Dispense;

        public int Dispenser { get; set; }

        public int Volume { get; set; }

        public int MeasurementIteration { get; set; }

        /// <summary>
        /// Tip position, 1 (top) to ExtensionMethods.MaxDispenserTipPosition.
        /// </summary>
        public int Position { get; set; }

        /// <summary>
        /// Dispensing speed in microlitres per second.
        /// </summary>
        public int SelectedSpeed { get; set; }

        public bool PrimeTip { get; set; }
    }

    /// <summary>
    /// The wells of a plate that the child steps are run on.
    /// </summary>
    public class AreaDefinitionStep : ProtocolStep
    {
        public override StepType Type => StepType.Area;

        public List<WellLocation> WellLocations { get; set; } = new List<WellLocation>();
    }

    /// <summary>
    /// A well of a plate at zero-based column Coordinate.X and row Coordinate.Y.
    /// </summary>
    public class WellLocation
    {
        public Plate Plate { get; set; }

        public WellCoordinate Coordinate { get; set; }
    }

    public struct WellCoordinate
    {
        public WellCoordinate(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; }

        public int Y { get; }
    }
}
