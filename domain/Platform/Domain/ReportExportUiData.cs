namespace Brimerel.MIP.Platform.Domain
{
    /// <summary>
    /// The user's report settings: application identity, laboratory details and the number of
    /// decimals shown for each kind of data.
    /// </summary>
    public class ReportExportUiData
    {
        public string ApplicationName { get; set; }

        public string ApplicationVersion { get; set; }

        public bool OpticalResponseCompensation { get; set; }

        public string LaboratoryName { get; set; }

        public string LaboratoryAddress { get; set; }

        public string LaboratoryPhoneNumber { get; set; }

        public string LaboratoryEmail { get; set; }

        public int PhotometricDataNumberFormat { get; set; }

        public int AlphaScreenDataNumberFormat { get; set; }

        public int FluorometricDataNumberFormat { get; set; }

        public int LuminescenceDataNumberFormat { get; set; }

        public int TrfDataNumberFormat { get; set; }

        public int CalculatedDataNumberFormat { get; set; }

        /// <summary>
        /// How calculated data is formatted, as a CalculatedDataNumberFormatType name.
        /// </summary>
        public string CalculatedDataNumberFormatType { get; set; } = "Rounded";
    }
}
