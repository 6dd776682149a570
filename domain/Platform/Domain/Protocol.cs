using System;
using System.Collections.Generic;

namespace Brimerel.MIP.Platform.Domain
{
    /// <summary>
    /// Order in which the steps of a protocol are carried out over the wells.
    /// </summary>
    public enum MeasurementOrder
    {
        PlateByPlate,
        WellByWell
    }

    /// <summary>
    /// The root of a session's protocol step tree, with the settings that apply to the whole run.
    /// </summary>
    public class Protocol : ProtocolStep
    {
        public override StepType Type => StepType.ProtocolRoot;

        public MeasurementOrder? MeasurementOrder { get; set; }

        public TimeSpan? WellInterval { get; set; }

        public bool UseSettleDelay { get; set; }

        /// <summary>
        /// Temperature to monitor in tenths of a degree Celsius; null when not monitored.
        /// </summary>
        public int? MonitoringTemperature { get; set; }

        public bool CheckGasAtmosphere { get; set; }

        /// <summary>
        /// Every step below the root, in tree order.
        /// </summary>
        public IEnumerable<Step> Steps
        {
            get
            {
                var steps = new List<Step>();
                GetChildren(null, steps, false, false, false);
                return steps;
            }
        }
    }
}
