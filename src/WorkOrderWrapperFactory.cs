#region Using Directives

using System;
using System.Runtime.InteropServices;
using TrackIt.Core.BOM.HelpDesk;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Utility.Common.Logging;

#endregion

namespace TrackIt.Business.COMInterop
{
    /// <summary>
    /// Since there is no constructors with parameter error message the way around to make it work in the COM environment was to write the following Wrapper Class
    /// </summary>
    [Guid("E0A6284A-4A5E-497B-9741-384BBC86C890")]
    [ClassInterface(ClassInterfaceType.None)]
    public class WorkOrderWrapperFactory : IWorkOrderWrapperFactory
    {
        #region Fields

        /// <summary>
        /// Stays null when COM creates the object through the parameterless constructor, so
        /// sessions are then opened with null credentials.
        /// </summary>
        private SecurityCredentials _credentials = null;

        #endregion

        #region Constructors

        /// <summary>
        /// COM activation needs a public parameterless constructor, so parameters cannot be passed
        /// at creation.
        /// </summary>
        public WorkOrderWrapperFactory()
        {
        }

        public WorkOrderWrapperFactory(SecurityCredentials credentials)
        {
            this._credentials = credentials;
        }

        #endregion

        #region IWorkOrderWrapperFactory Members

        public IWorkOrderWrapper CreateIncidentWrapper()
        {
            return this.CreateWorkOrderWrapper(new Incident());
        }

        public IWorkOrderWrapper CreateAssignmentWrapper(int parentIncidentId)
        {
            Assignment assignment = new Assignment();
            assignment.ParentIncidentId = parentIncidentId;
            return this.CreateWorkOrderWrapper(assignment);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Each wrapper gets its own newly opened DBSession, and the factory does not keep it.
        /// </summary>
        private IWorkOrderWrapper CreateWorkOrderWrapper(WorkOrder workOrder)
        {
            try
            {
                DBSession dbSession = DBSession.OpenNew(this._credentials);
                // A new work order is not attached to the session until CreateWorkOrder persists it.
                return new WorkOrderWrapper(dbSession, workOrder, false);
            }
            catch (Exception ex)
            {
                // The error is logged here before rethrowing, because a COM client only sees the
                // HRESULT and message.
                Log.Error(ex);
                throw;
            }
        }       

        #endregion
    }
}
