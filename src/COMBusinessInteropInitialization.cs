#region Using Directives

using System;
using System.Collections;

using TrackIt.Core.Configuration;

#endregion

namespace TrackIt.Business.COMInterop
{
    /// <summary>
    /// Initialization of the COM Business Interop layer.
    /// </summary>
    public partial class COMBusinessInterop
    {
        #region Constructors

        /// <summary>
        /// Lets the runtime find the component assemblies beside this one.
        /// </summary>
        static COMBusinessInterop()
        {
            AppDomain.CurrentDomain.AssemblyResolve += LoadComponentAssembly;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes the COM Business Interop layer with the given application settings.
        /// </summary>
        public void Initialize(Hashtable applicationSettings)
        {
            try
            {
                RampComponentConfiguration.Initialize(applicationSettings);
                InitializeLogging();
            }
            catch (Exception exception)
            {
                ExceptionHelper.HandleInitializationException(exception);
            }
        }

        #endregion
    }
}
