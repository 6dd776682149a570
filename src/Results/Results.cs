namespace Brimerel.MIP.Reader.Reporting.Results
{
	using System.Collections.Generic;

	using Brimerel.MIP.Platform.Domain;

	/// <summary>
	/// The results.
	/// </summary>
	public class Results
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Results"/> class.
		/// </summary>
		public Results()
		{
			// Data starts as an empty list rather than null, so callers can add named values or
			// enumerate it straight after construction. The setter can still replace it, including
			// with null. Each entry pairs a value name with an untyped value, and the same name
			// may appear more than once because a list does no key check.
			this.Data = new List<System.Tuple<string, object>>();
			// Custom calculation values are kept in their own list, separate from Data, and also
			// start empty. SampleGroups is never initialized here, so it stays null until a caller
			// assigns it.
			this.CustomCalculationData = new List<System.Tuple<string, object>>();
		}
		#region Properties

		/// <summary>
		/// Gets or sets the well.
		/// </summary>
		public Well Well { get; set; }

		/// <summary>
		/// Gets or sets the excitation wavelength.
		/// </summary>
		public int ExcitationWavelength { get; set; }

		/// <summary>
		/// Gets or sets the emission wavelength.
		/// </summary>
		public int EmissionWavelength { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether calculation.
		/// </summary>
		public bool Calculation { get; set; }

		/// <summary>
		/// Gets or sets the step type.
		/// </summary>
		public StepType StepType { get; set; }

		/// <summary>
		/// Gets or sets the measurement step.
		/// </summary>
		public Step MeasurementStep { get; set; }

		/// <summary>
		/// Gets or sets the step.
		/// </summary>
		public Step Step { get; set; }

		/// <summary>
		/// Gets or sets the iteration.
		/// </summary>
		public int Iteration { get; set; }

		/// <summary>
		/// Gets or sets the multipoint coordinate x.
		/// </summary>
		public int MultipointCoordinateX { get; set; }

		/// <summary>
		/// Gets or sets the multipoint coordinate y.
		/// </summary>
		public int MultipointCoordinateY { get; set; }

		/// <summary>
		/// Gets or sets the measurement time.
		/// </summary>
		public double MeasurementTime { get; set; }

		/// <summary>
		/// Gets or sets the plate.
		/// </summary>
		public Plate Plate { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether saturated.
		/// </summary>
		public bool Saturated { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether disabled.
		/// </summary>
		public bool Disabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether transmittance.
		/// </summary>
		public bool Transmittance { get; set; }

		/// <summary>
		/// Gets or sets the sample.
		/// </summary>
		public Sample Sample { get; set; }

		/// <summary>
		/// Gets or sets the sample groups.
		/// </summary>
		public List<SampleGroup> SampleGroups { get; set; }

		/// <summary>
		/// Gets or sets the data.
		/// </summary>
		public List<System.Tuple<string, object>> Data { get; set; }

		/// <summary>
		/// Gets or sets the custom calculation data.
		/// </summary>
		public List<System.Tuple<string, object>> CustomCalculationData { get; set; }        
		#endregion
	}
}
