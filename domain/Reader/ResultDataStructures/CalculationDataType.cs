namespace Brimerel.MIP.Reader.ResultDataStructures
{
    /// <summary>
    /// Columns of the result grids, as named in their saved settings.
    /// </summary>
    public enum CalculationDataType
    {
        Plate,
        Well,
        Sample,
        SampleName,
        SampleGroup,
        Type,
        Value,
        ActualValue,
        RawMeasurementValue,
        BlankSubtracted,
        CalculatedValue,
        DualValue,
        Signal,
        Concentration,
        FittedConcentration,
        MeasurementTime,
        ElapsedTime,
        WaveLengthEx,
        WaveLengthEm,
        PlatformTemperature,
        HasPassed,
        Warning,
        Error
    }
}
