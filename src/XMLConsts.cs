/*
 * Defines the XML element names (fields ending in Elem) and attribute names (fields ending in
 * Attrib) used by the reporting code.
 */
namespace Brimerel.MIP.Reader.Reporting
{
    /// <summary>
    /// These are public const fields, so other assemblies copy their values at compile time and
    /// must be rebuilt after any change.
    /// </summary>
    public static class XMLConsts
    {
        public const string PlateElem = "Plate";
        public const string IterationElem = "Iteration";
        public const string WellsElem = "Wells";
        public const string WellElem = "Well";
        public const string ItemElem = "Item";
        public const string SampleElem = "Sample";
        public const string GroupsElem = "Groups";
        public const string SampleGroupElem = "SampleGroup";
        public const string ResultElem = "Result";
        public const string ResultsElem = "Results";
        /// <summary>
        /// The identifier is spelled WavelenghtElem, but the name written to XML is Wavelength.
        /// </summary>
        public const string WavelenghtElem = "Wavelength";
        /// <summary>
        /// Attribute names are lowercase, while element names are PascalCase.
        /// </summary>
        public const string NameAttrib = "name";
        public const string ValueAttrib = "value";
        public const string TimeAttrib = "time";
        public const string TypeAttrib = "type";
        public const string ExitationWaveLengthAttrib = "wavelength_ex";
        public const string EmissionWaveLengthAttrib = "wavelength_em";
        public const string SaturatedAttrib = "saturated";
        public const string DisabledAttrib = "disabled";
    }
}
