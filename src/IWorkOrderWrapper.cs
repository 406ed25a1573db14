/*
 * Wraps one help-desk work order, either an incident or an assignment, as a dual COM interface so
 * clients can read and set its fields. Clients can also list its attachments and notes, test for
 * null values and dispose it. ICOMBusinessInterop's GetWorkOrder returns instances of it, and
 * CreateWorkOrder and UpdateWorkOrder accept them. WorkOrderWrapperFactory builds new ones, each
 * with a newly opened DBSession and not yet attached to it. Members marked ComVisible(false) give
 * .NET callers the underlying WorkOrder, its DBSession and the attachment flag, and COM clients
 * cannot see them.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;
using TrackIt.Core.BOM.HelpDesk;
using TrackIt.Core.DataAccess;

#endregion

namespace TrackIt.Business.COMInterop
{
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("31E5AE31-630A-4DDB-B591-4A5713176848")]
    public interface IWorkOrderWrapper
    {
        #region Fields

        /// <summary>
        /// Read-only. Together with IsAssignment and IsIncident it identifies the record and its
        /// kind, and none can be changed through the wrapper.
        /// </summary>
        [DispId(0x60020000)]
        int Id { get; }

        [DispId(0x60020001)]
        bool IsAssignment { get; }

        [DispId(0x60020002)]
        bool IsIncident { get; }

        [DispId(0x60020003)]
        int RequestorId { get; set; }

        /// <summary>
        /// Settable members below use scattered DispIds. Each value is fixed for compatibility, so
        /// new members must use numbers not already taken.
        /// </summary>
        [DispId(0x60020005)]
        string RequestorReplyBackAddres { get; set; }

        [DispId(0x60020007)]
        string RequestorPhoneNumber { get; set; }

        [DispId(0x60020009)]
        string RequestorPhoneExtension { get; set; }

        [DispId(0x6002000B)]
        DateTime ReqestorEnteredDate { get; set; }

        [DispId(0x6002000D)]
        int AssetId { get; set; }

        [DispId(0x6002000F)]
        string InvoiceDepartment { get; set; }

        [DispId(0x60020011)]
        string InvoiceDepartmentNumber { get; set; }

        [DispId(0x60020013)]
        string InvoiceLocation { get; set; }

        [DispId(0x60020015)]
        int StatusId { get; set; }

        /// <summary>
        /// Read-only display form of the status. To change the status, set StatusId or call
        /// TrySetStatusByLocalizedName.
        /// </summary>
        [DispId(0x60020017)]
        string StatusLocalizedName { get; }

        [DispId(0x60020018)]
        string Summary { get; set; }

        /// <summary>
        /// Description and Resolution are read-only here, unlike Summary.
        /// </summary>
        [DispId(0x6002001A)]
        string Description { get; }

        [DispId(0x6002001B)]
        string Resolution { get; }

        [DispId(0x6002001C)]
        string Type { get; set; }

        [DispId(0x6002001E)]
        string SubType { get; set; }

        [DispId(0x60020020)]
        string Category { get; set; }

        [DispId(0x60020022)]
        DateTime PolicyDueDate { get; set; }

        [DispId(0x60020024)]
        DateTime PolicyPendingDueAlarmDate { get; set; }

        [DispId(0x60020026)]
        DateTime PolicyOverdueAlarmDate { get; set; }

        [DispId(0x60020028)]
        DateTime ExpectedCompletionPendingDueAlarmDate { get; set; }

        [DispId(0x6002002A)]
        DateTime ExpectedCompletionOverdueAlarmDate { get; set; }

        [DispId(0x6002002C)]
        string WorkOrderLifecyclePolicyName { get; }

        [DispId(0x6002002D)]
        string SLAName { get; }

        [DispId(0x6002002E)]
        string CreatedBy { get; set; }

        [DispId(0x60020030)]
        DateTime CreatedDate { get; set; }

        [DispId(0x60020032)]
        string LastModifiedBy { get; set; }

        [DispId(0x60020034)]
        DateTime LastModifiedDate { get; set; }

        [DispId(0x60020036)]
        string CompletedStatusBy { get; set; }

        [DispId(0x60020038)]
        DateTime CompletedStatusDate { get; set; }

        [DispId(0x6002003A)]
        string CompletedElapsedTimespan { get; set; }

        [DispId(0x6002003C)]
        string Priority { get; set; }

        [DispId(0x6002003E)]
        string AssignedTechnician { get; set; }

        [DispId(0x60020040)]
        DateTime ExpectedCompletionDate { get; set; }

        [DispId(0x60020042)]
        DateTime AssignedDate { get; set; }

        [DispId(0x60020044)]
        DateTime EnteredCompletionDate { get; set; }

        [DispId(0x60020046)]
        DateTime UDFDate1 { get; set; }

        [DispId(0x60020048)]
        DateTime UDFDate2 { get; set; }

        [DispId(0x6002004A)]
        DateTime UDFDate3 { get; set; }

        [DispId(0x6002004C)]
        DateTime UDFDate4 { get; set; }

        [DispId(0x6002004E)]
        double UDFDouble1 { get; set; }

        [DispId(0x60020050)]
        int UDFInteger1 { get; set; }

        [DispId(0x60020052)]
        string UDFLookup1 { get; set; }

        [DispId(0x60020054)]
        string UDFLookup2 { get; set; }

        [DispId(0x60020056)]
        string UDFLookup3 { get; set; }

        [DispId(0x60020058)]
        string UDFLookup4 { get; set; }

        [DispId(0x6002005A)]
        string UDFLookup5 { get; set; }

        [DispId(0x6002005C)]
        string UDFLookup6 { get; set; }

        [DispId(0x6002005E)]
        string UDFLookup7 { get; set; }

        [DispId(0x60020060)]
        string UDFLookup8 { get; set; }

        [DispId(0x60020062)]
        string UDFString1 { get; set; }

        [DispId(0x60020064)]
        string UDFString2 { get; set; }

        [DispId(0x60020066)]
        string UDFString3 { get; set; }

        [DispId(0x60020068)]
        string UDFString4 { get; set; }

        [DispId(0x6002006A)]
        string UDFString5 { get; set; }

        [DispId(0x6002006C)]
        string UDFString6 { get; set; }


        /// <summary>
        /// These four lists are object[] so COM receives VARIANT arrays. The element types are not
        /// declared in this interface.
        /// </summary>
        [DispId(0x6002006E)]
        object[] AttachmentInfos { get; }

        [DispId(0x6002006F)]
        object[] IssueDescriptionNotes { get; }

        [DispId(0x60020070)]
        object[] TechnicianNotes { get; }

        [DispId(0x60020071)]
        object[] ResolutionNotes { get; }

        /// <summary>
        /// Hidden from COM. Gives .NET callers the underlying business object this wrapper fronts.
        /// </summary>
        [ComVisible(false)]
        WorkOrder WorkOrder { get; }

        /// <summary>
        /// Hidden from COM. For wrappers from WorkOrderWrapperFactory, this is the session opened
        /// when the wrapper was created.
        /// </summary>
        [ComVisible(false)]
        DBSession DBSession { get; }

        /// <summary>
        /// Hidden from COM. WorkOrderWrapperFactory sets it to false for newly built work orders.
        /// </summary>
        [ComVisible(false)]
        bool IsWorkOrderAttachedToSession { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// A COM int, double or DateTime cannot hold null. These helpers let a client test a value
        /// against, or obtain, the value the implementation treats as null for each type.
        /// </summary>
        [DispId(0X60020076)]
        bool IsIntegerNull(int value);

        [DispId(0X60020077)]
        bool IsDoubleNull(double value);

        [DispId(0X60020078)]
        bool IsDateTimeNull(DateTime value);

        [DispId(0X60020079)]
        int GetNullInteger();

        [DispId(0X6002007A)]
        double GetNullDouble();

        [DispId(0X6002007B)]
        DateTime GetNullDateTime();

        /// <summary>
        /// Exposed to COM so a client can release the wrapper's resources explicitly instead of
        /// waiting for finalization.
        /// </summary>
        [DispId(0X6002007C)]
        void Dispose();
        
        /// <summary>
        /// A property declared in the Methods region. It takes the next free DispId after Dispose.
        /// </summary>
        [DispId(0x6002007D)]
        string RequestorName { get; set; }

        /// <summary>
        /// Returns a bool rather than throwing, so a client can tell whether the given localized
        /// status name was accepted.
        /// </summary>
        [DispId(0x6002007E)]
        bool TrySetStatusByLocalizedName(string statusName);

        #endregion
    }
}
