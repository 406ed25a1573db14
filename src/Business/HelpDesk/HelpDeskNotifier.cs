using System.Collections.Generic;

using TrackIt.Core.BOM.Administration;
using TrackIt.Core.BOM.HelpDesk;
using TrackIt.Core.DataAccess;
using TrackIt.Utility.Common;

namespace TrackIt.Business.HelpDesk
{
    /// <summary>
    /// Finds who is notified of a work order.
    /// </summary>
    public static class HelpDeskNotifier
    {
        /// <summary>
        /// Returns whether the work order's assigned technician is a known technician, and that
        /// technician.
        /// </summary>
        public static bool TryGetTechnician(DBSession dbSession, WorkOrder workOrder, out Technician technician)
        {
            technician = null;

            if (workOrder.AssignedTechnician == null || ValueUtility.IsEmptyOrNullString(workOrder.AssignedTechnician.Name))
            {
                return false;
            }

            List<Dictionary<string, object>> rows = dbSession.Query("SELECT Name, FullName, EmailAddress FROM Technician WHERE Name = @p0", workOrder.AssignedTechnician.Name);

            if (rows.Count > 0)
            {
                technician = new Technician { Name = (string)rows[0]["Name"], FullName = (string)rows[0]["FullName"], EmailAddress = (string)rows[0]["EmailAddress"] };
            }

            return technician != null;
        }
    }
}
