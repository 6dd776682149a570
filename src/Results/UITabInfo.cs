namespace Brimerel.MIP.Reader.Reporting.Results
{
    /// <summary>
    /// Name, visibility and position of one tab in the results view.
    /// </summary>
    public class UITabInfo
    {
        #region Public Functions

        /// <summary>
        /// Initializes a new instance of the <see cref="UITabInfo"/> class.
        /// </summary>
        public UITabInfo()
        {
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [visible].
        /// </summary>
        /// <value>
        /// <c>true</c> if [visible]; otherwise, <c>false</c>.
        /// </value>
        public bool Visible { get; set; }

        /// <summary>
        /// Gets or sets the index.
        /// </summary>
        /// <value>
        /// The index.
        /// </value>
        public int Index { get; set; }

        #endregion
    }
}
