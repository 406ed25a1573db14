namespace TrackIt.Core.BOM.Administration
{
    /// <summary>
    /// A reference to a department number.
    /// </summary>
    public class DepartmentNumberInfo
    {
        #region Fields

        private readonly string _number;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the reference from the number.
        /// </summary>
        public DepartmentNumberInfo(string number)
        {
            _number = number;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the number.
        /// </summary>
        public string Number
        {
            get
            {
                return _number;
            }
        }

        #endregion
    }
}
