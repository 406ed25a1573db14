/*
 * Lets COM clients obtain blank work order wrappers, since COM cannot call constructors with
 * arguments. The shown WorkOrderWrapperFactory opens a DBSession per wrapper and sets the parent
 * incident for assignments.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;
using TrackIt.Core.DataAccess;

#endregion

namespace TrackIt.Business.COMInterop
{
    [Guid("E5B94C12-6D5E-4808-A24D-5F2535C991DF")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IWorkOrderWrapperFactory
    {
        [DispId(0x60020000)]
        IWorkOrderWrapper CreateIncidentWrapper();
        [DispId(0x60020001)]
        IWorkOrderWrapper CreateAssignmentWrapper(int parentIncident);
    }
}
