namespace TrackIt.Core.BOM.Common
{
    /// <summary>
    /// A reference to another object by its name.
    /// </summary>
    public abstract class BaseInfo
    {
        #region Fields

        private readonly string _name;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the reference from the name.
        /// </summary>
        protected BaseInfo(string name)
        {
            _name = name;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
        }

        #endregion
    }
}
