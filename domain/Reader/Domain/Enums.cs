namespace Brimerel.MIP.Reader.Domain
{
    /// <summary>
    /// Side of the plate the optics read from.
    /// </summary>
    public enum ReadingType
    {
        Top,
        Bottom
    }

    /// <summary>
    /// Excitation bandwidth of a monochromator: narrow is 5 nm, wide 12 nm.
    /// </summary>
    public enum BandwidthSelection
    {
        Narrow,
        Wide
    }

    /// <summary>
    /// The wavelength held fixed in a fluorometric spectrum scan.
    /// </summary>
    public enum WavelengthType
    {
        Excitation,
        Emission
    }

    public enum BeamType
    {
        Normal,
        Small
    }

    public enum DynamicRangeType
    {
        Auto,
        Low,
        MediumLow,
        MediumHigh,
        High
    }

    public enum LuminometricDynamicRangeType
    {
        Auto,
        Low,
        Medium,
        High
    }

    public enum ShakeSpeed
    {
        Low,
        Medium,
        High
    }

    public enum ShakingForce
    {
        Low,
        Medium,
        High
    }

    /// <summary>
    /// Steady shaking runs without a break; pulsed shaking alternates on and off times.
    /// </summary>
    public enum ShakeType
    {
        Steady,
        Pulsed
    }

    /// <summary>
    /// How pulsed shaking ends: on an on period or on an off period.
    /// </summary>
    public enum ShakeEndType
    {
        On,
        Off
    }
}
