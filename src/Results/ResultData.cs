using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Brimerel.MIP.Reader.Reporting.Results
{
    /// <summary>
    /// One well's result record: where it sits on the plate, the wavelengths it was measured at,
    /// and display data entries carrying a color.
    /// </summary>
    public class ResultData
    {
        #region Public Functions

        /// <summary>
        /// Initializes a new instance of the <see cref="ResultData"/> class.
        /// </summary>
        public ResultData()
        {
            // Starts empty rather than null so callers can add entries at once.
            Data = new List<System.Tuple<string,string,Color>>();
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the plate.
        /// </summary>
        /// <value>
        /// The plate.
        /// </value>
        public string Plate { get; set; }

        /// <summary>
        /// Gets or sets the well.
        /// </summary>
        /// <value>
        /// The well.
        /// </value>
        public string Well { get; set; }

        /// <summary>
        /// Gets or sets the group.
        /// </summary>
        /// <value>
        /// The group.
        /// </value>
        public string Group { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the sample.
        /// </summary>
        /// <value>
        /// The sample.
        /// </value>
        public string Sample { get; set; }

        /// <summary>
        /// Gets or sets the wavelength ex.
        /// </summary>
        /// <value>
        /// The wavelength ex.
        /// </value>
        public string WavelengthEx { get; set; }

        /// <summary>
        /// Gets or sets the wavelength em.
        /// </summary>
        /// <value>
        /// The wavelength em.
        /// </value>
        public string WavelengthEm { get; set; }


        /// <summary>
        /// Gets or sets the measurement time.
        /// </summary>
        /// <value>
        /// The measurement time.
        /// </value>
        public string MeasurementTime { get; set; }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public List<Tuple<string,string,Color>> Data { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is saturated.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is saturated; otherwise, <c>false</c>.
        /// </value>
        public bool Saturated { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is disabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is disabled; otherwise, <c>false</c>.
        /// </value>
        public bool Disabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is transmittance.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is transmittance; otherwise, <c>false</c>.
        /// </value>
        public bool Transmittance { get; set; }

        /// <summary>
        /// Compares the specified source.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="toCheck">The data to check.</param>
        /// <returns></returns>
        public bool Compare(ResultData source,ResultData toCheck)
        {
            // Each field on source must be non-null or CompareTo throws; a null field on toCheck
            // compares as unequal.
            if (source.Plate.CompareTo(toCheck.Plate) == 0 &&
                source.Well.CompareTo(toCheck.Well) == 0 &&
                source.Group.CompareTo(toCheck.Group) == 0 &&
                source.Type.CompareTo(toCheck.Type) == 0 &&
                source.Sample.CompareTo(toCheck.Sample) == 0 &&
                source.WavelengthEx.CompareTo(toCheck.WavelengthEx) == 0 &&
                source.WavelengthEm.CompareTo(toCheck.WavelengthEm) == 0)
            {
                return true;
            }
            return false;
        }

        #endregion
    }
}
