using System;
using System.Linq;
using System.Runtime.InteropServices;
using TrackIt.Core.DataAccess;
using TrackIt.Core.BOM.HelpDesk;
using TrackIt.Utility.Common;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.Localization;
using TrackIt.Core.BOM.Common;
using TrackIt.Utility.Common.Logging;

namespace TrackIt.Business.COMInterop
{
    /// <summary>
    /// Represents the work order wrapper object that will wrap both the Assignment and Incident objects.
    /// </summary>
    [Guid("94FCB704-C9E3-4650-A840-519D89731A02")]
    [ClassInterface(ClassInterfaceType.None)]
    public class WorkOrderWrapper : IWorkOrderWrapper, IDisposable
    {
        #region Fields

        private bool _isDisposed;
        private WorkOrder _workOrder;
        private DBSession _dbSession;
        private bool _isWorkOrderAttachedToSession;

        #endregion

        #region Constructors

        public WorkOrderWrapper()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkOrderWrapper"/> class.
        /// </summary>
        /// <param name="dbSession">The db session.</param>
        /// <param name="workOrder">The work order.</param>
        /// <param name="isWorkOrderAttachedToSession">Whether the work order is attached to the session.</param>
        public WorkOrderWrapper(DBSession dbSession, WorkOrder workOrder, bool isWorkOrderAttachedToSession)
        {
            _dbSession = dbSession;
            _workOrder = workOrder;
            _isWorkOrderAttachedToSession = isWorkOrderAttachedToSession;
        }
        #endregion

        #region IWorkOrderWrapper Members

        #region General WorkOrder members

        /// <summary>
        /// Gets the id of the work order.
        /// </summary>
        /// <value>The id.</value>
        public int Id
        {
            get
            {
                return _workOrder.Id;
            }
        }

        /// <summary>
        /// Gets whether the object is an Assignment or not.
        /// </summary>
        /// <value>The is assignment.</value>
        public bool IsAssignment
        { 
            get
            {
               return _workOrder is Assignment;
            }    
        }

        /// <summary>
        /// Gets whether the object is an Incident or not.
        /// </summary>
        /// <value>The is incident.</value>
        public bool IsIncident
        {
            get { return _workOrder is Incident; }
        }

        #region Requestor

        /// <summary>
        /// Gets or sets the id of the requestor.
        /// </summary>
        /// <value>The id of the requestor.</value>
        public int RequestorId
        {
            get
            {
                // Errors from reading the user id go to the shared exception handlers. If those
                // return, the sentinel value is returned.
                int value = TypeUtility.NullInteger;

                try
                {
                    if (IsRequestorUserDefined())
                    {
                        value = _workOrder.Requestor.User.Id;
                    }
                }
                catch (BaseException exception)
                {
                    ExceptionHelper.HandleBaseException(exception);
                }
                catch (Exception exception)
                {
                    ExceptionHelper.HandleException(exception);
                }

                return value;
            }
            set
            {
                SetRequestor(value.ValueToNullable());
            }
        }

        /// <summary>
        /// Gets or sets the reply back address of the requestor.
        /// </summary>
        /// <value>The reply back address.</value>
        public string RequestorReplyBackAddres
        {
            get
            {
                return _workOrder.Requestor.ReplyBack.Address;
            }
            set
            {
                _workOrder.Requestor.ReplyBack.Address = value;
            }
        }

        /// <summary>
        /// Gets or sets the phone number associated to the requestor.
        /// </summary>
        /// <value>The phone number.</value>
        public string RequestorPhoneNumber
        {
            get
            {
                return _workOrder.Requestor.Phone.Number;
            }
            set
            {
                _workOrder.Requestor.Phone.Number = value;
            }
        }

        /// <summary>
        /// Gets or sets the phone extension associated to the requestor.
        /// </summary>
        /// <value>The phone extension.</value>
        public string RequestorPhoneExtension
        {
            get
            {
                return _workOrder.Requestor.Phone.Extension;
            }
            set
            {
                _workOrder.Requestor.Phone.Extension = value;
            }
        }

        /// <summary>
        /// Gets or sets the reqestor's entered date.
        /// </summary>
        /// <value>The Reqestor entered date.</value>
        public DateTime ReqestorEnteredDate
        {
            get
            {
                return _workOrder.Requestor.EnteredDate.NullableToValue<DateTime>();
            }
            set
            {
                _workOrder.Requestor.EnteredDate = value.ValueToNullable<DateTime>();
            }
        }

        /// <summary>
        /// Gets or sets the name of the work order's requestor.
        /// </summary>
        /// <value>The name of the requestor.</value>
        public string RequestorName
        {
            get
            {
                return _workOrder.Requestor.Name;
            }
            set
            {
                _workOrder.Requestor.Name = value;
            }
        }
        
        #endregion

        /// <summary>
        /// Gets or sets the id of the asset associated with the work order.
        /// </summary>
        /// <value>The id of the asset.</value>
        public int AssetId
        {
            get
            {
                return _workOrder.AssetId.NullableToValue<int>();
            }
            set
            {
                _workOrder.AssetId = value.ValueToNullable<int>();
            }
        }

        #region WorkOrder line items

        /// <summary>
        /// Gets or sets the invoice department.
        /// </summary>
        /// <value>The invoice department.</value>
        public string InvoiceDepartment
        {
            get
            {
                string value = null;
                DepartmentInfo department = _workOrder.Invoice.LineItems[0].Department;
                if (department != null && department.Name != null)
                {
                    value = department.Name;
                }
                return value;
            }
            set
            {
                // Replaces the whole DepartmentInfo with one built from the name alone; any other
                // department data on the line item is not carried over.
                _workOrder.Invoice.LineItems[0].Department = new DepartmentInfo(value);
            }
        }

        /// <summary>
        /// Gets or sets the invoice department number.
        /// </summary>
        /// <value>The invoice department number.</value>
        public string InvoiceDepartmentNumber
        {
            get
            {
                String value = null;
                DepartmentNumberInfo departmentNumber = _workOrder.Invoice.LineItems[0].DepartmentNumber;
                if (departmentNumber != null && departmentNumber.Number != null)
                {
                    value = departmentNumber.Number;
                }
                return value;
            }
            set
            {
                _workOrder.Invoice.LineItems[0].DepartmentNumber = new DepartmentNumberInfo(value);
            }
        }

        /// <summary>
        /// Gets or sets the invoice location.
        /// </summary>
        /// <value>The invoice location.</value>
        public string InvoiceLocation
        {
            get
            {
                String value = null;

                LocationInfo location = _workOrder.Invoice.LineItems[0].Location;
                if (location != null && location.Name != null)
                {
                    value = location.Name;
                }

                return value;
            }
            set
            {
                _workOrder.Invoice.LineItems[0].Location = new LocationInfo(value);
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets the status of the work order.
        /// </summary>
        /// <value>The id of the Status.</value>
        public int StatusId
        {
            get { return _workOrder.Status.Id; }
            set
            {
                SetStatus(value.ValueToNullable<int>());
            }
        }

        /// <summary>
        /// Gets the localized name of the status.
        /// </summary>
        /// <value>The name of the localized status.</value>
        public string StatusLocalizedName
        {
            get { return _workOrder.Status.LocalizedName; }
        }

        /// <summary>
        /// Gets or sets the work order summary.
        /// </summary>
        /// <value>The work order summary.</value>
        public string Summary
        {
            get { return _workOrder.Summary; }
            set { _workOrder.Summary = value; }
        }

        /// <summary>
        /// Gets the work order description.
        /// </summary>
        /// <value>The work order description.</value>
        public string Description
        {
            get { return _workOrder.Description; }
        }

        /// <summary>
        /// Gets the work order resolution.
        /// </summary>
        /// <value>The work order resolution.</value>
        public string Resolution
        {
            get { return _workOrder.Resolution; }
        }

        /// <summary>
        /// Gets or sets the type of the work order.
        /// </summary>
        /// <value>The type of the work order.</value>
        public string Type
        {
            get 
            {
                string result = "";
                if (_workOrder.Type != null && 
                    _workOrder.Type.Name.IsNotEmptyOrNullString())
                {
                    result = _workOrder.Type.Name;
                }
                return result;
            }
            set 
            {
                _workOrder.Type = new WorkOrderTypeInfo(value);
            }
        }

        /// <summary>
        /// Gets or sets the sub type
        /// </summary>
        /// <value>The sub type.</value>
        public string SubType
        {
            get 
            {
                string result = "";
                if (_workOrder.SubType != null &&
                    _workOrder.SubType.Name.IsNotEmptyOrNullString())
                {
                    result = _workOrder.SubType.Name;
                }
                return result;
            }
            set 
            {
                _workOrder.SubType = new WorkOrderTypeInfo(value); 
            }
        }

        /// <summary>
        /// Gets or sets the category
        /// </summary>
        /// <value>The category.</value>
        public string Category
        {
            get 
            { 
                string result = "";
                if (_workOrder.Category != null &&
                    _workOrder.Category.Name.IsNotEmptyOrNullString())
                {
                    result = _workOrder.Category.Name;
                }
                return result; 
            }
            set 
            { 
                _workOrder.Category = new WorkOrderTypeInfo(value); 
            }
        }

        #region Work order dates

        /// <summary>
        /// Gets or sets the policy due date.
        /// </summary>
        /// <value>The policy due date.</value>
        public DateTime PolicyDueDate
        {
            get
            {
                return _workOrder.PolicyDueDate.NullableToValue<DateTime>();
            }
            set
            {
                _workOrder.PolicyDueDate = value.ValueToNullable<DateTime>();
            }
        }

        /// <summary>
        /// Gets or sets the policy pending due alarm date.
        /// </summary>
        /// <value>The policy pending due alarm date.</value>
        public DateTime PolicyPendingDueAlarmDate
        {
            get
            {
                return _workOrder.PolicyPendingDueAlarmDate.NullableToValue<DateTime>();
            }
            set
            {
                _workOrder.PolicyPendingDueAlarmDate = value.ValueToNullable<DateTime>();
            }
        }

        /// <summary>
        /// Gets or sets the policy overdue alarm date.
        /// </summary>
        /// <value>The policy overdue alarm date.</value>
        public DateTime PolicyOverdueAlarmDate
        {
            get
            {
                return _workOrder.PolicyOverdueAlarmDate.NullableToValue<DateTime>();
            }
            set
            {
                _workOrder.PolicyOverdueAlarmDate = value.ValueToNullable<DateTime>();
            }
        }

        /// <summary>
        /// Gets or sets the expected completion date.
        /// </summary>
        /// <value>The expected complete date.</value>
        public DateTime ExpectedCompletionDate
        {
            get
            {
                return _workOrder.ExpectedCompletionDate.NullableToValue<DateTime>();
            }
            set
            {
                _workOrder.ExpectedCompletionDate = value.ValueToNullable<DateTime>();
            }
        }

        /// <summary>
        /// Gets or sets the expected completion pending due alarm date.
        /// </summary>
        /// <value>The expected completion pending due alarm date.</value>
        public DateTime ExpectedCompletionPendingDueAlarmDate
        {
            get
            {
                return _workOrder.ExpectedCompletionPendingDueAlarmDate.NullableToValue<DateTime>();
            }
            set
            {
                _workOrder.ExpectedCompletionPendingDueAlarmDate = value.ValueToNullable<DateTime>();
            }
        }

        /// <summary>
        /// Gets or sets the expected completion overdue alarm date.
        /// </summary>
        /// <value>The expected completion overdue alarm date.</value>
        public DateTime ExpectedCompletionOverdueAlarmDate
        {
            get
            {
                return _workOrder.ExpectedCompletionOverdueAlarmDate.NullableToValue<DateTime>();
            }
            set
            {
                _workOrder.ExpectedCompletionOverdueAlarmDate = value.ValueToNullable<DateTime>();
            }
        }

        /// <summary>
        /// Gets or sets the assigned date.
        /// </summary>
        /// <value>The assigned date.</value>
        public DateTime AssignedDate
        {
            get
            {
                return _workOrder.AssignedDate.NullableToValue<DateTime>();
            }
            set
            {
                _workOrder.AssignedDate = value.ValueToNullable<DateTime>();
            }
        }

        /// <summary>
        /// Gets or sets the entered completion date.
        /// </summary>
        /// <value>The entered completion date.</value>
        public DateTime EnteredCompletionDate
        {
            get
            {
                return _workOrder.EnteredCompletionDate.NullableToValue<DateTime>();
            }
            set
            {
                _workOrder.EnteredCompletionDate = value.ValueToNullable<DateTime>();
            }
        }

        #endregion

        /// <summary>
        /// Gets the name of the work order lifecycle policy.
        /// </summary>
        /// <value>The name of the work order lifecycle policy.</value>
        public string WorkOrderLifecyclePolicyName
        {
            get { return _workOrder.WorkOrderLifecyclePolicyName; }
        }

        /// <summary>
        /// Gets the name of the SLA.
        /// </summary>
        /// <value>The name of the SLA.</value>
        public string SLAName
        {
            get { return _workOrder.SLAName; }
        }

        #region Audit Log

        /// <summary>
        /// Gets or sets the created by.
        /// </summary>
        /// <value>The created by.</value>
        public string CreatedBy
        {
            get 
            {
                string result = "";
                if (_workOrder.CreatedBy != null &&
                    _workOrder.CreatedBy.Name.IsNotEmptyOrNullString())
                {
                    result = _workOrder.CreatedBy.Name;
                }
                return result; 
            }
            set 
            { 
                _workOrder.CreatedBy = new TechnicianInfo(value); 
            }
        }

        /// <summary>
        /// Gets or sets the created date.
        /// </summary>
        /// <value>The created date.</value>
        public DateTime CreatedDate
        {
            get
            {
                return _workOrder.CreatedDate.NullableToValue<DateTime>();
            }
            set 
            {
                _workOrder.CreatedDate = value.ValueToNullable<DateTime>();
            }
        }

        /// <summary>
        /// Gets or sets the last modified by.
        /// </summary>
        /// <value>The last modified by.</value>
        public string LastModifiedBy
        {
            get 
            {
                String result = "";
                if (_workOrder.LastModifiedBy != null &&
                    _workOrder.LastModifiedBy.Name.IsNotEmptyOrNullString())
                {
                    result = _workOrder.LastModifiedBy.Name;
                }
                return result; 
            }
            set 
            {
                _workOrder.LastModifiedBy = new TechnicianInfo(value); 
            }
        }

        /// <summary>
        /// Gets or sets the last modified date.
        /// </summary>
        /// <value>The last modified date.</value>
        public DateTime LastModifiedDate
        {
            get
            {
                return _workOrder.LastModifiedDate.NullableToValue<DateTime>();
            }
            set
            {
                _workOrder.LastModifiedDate = value.ValueToNullable<DateTime>();
            }
        }

        /// <summary>
        /// Gets or sets the completed status by.
        /// </summary>
        /// <value>The completed status by.</value>
        public string CompletedStatusBy
        {
            get 
            {
                String result = "";
                if (_workOrder.CompletedStatusBy != null &&
                    _workOrder.CompletedStatusBy.Name.IsNotEmptyOrNullString())
                {
                    result = _workOrder.CompletedStatusBy.Name;
                }
                return result;
            }
            set 
            {
                _workOrder.CompletedStatusBy = new TechnicianInfo(value); 
            }
        }

        /// <summary>
        /// Gets or sets the completed status date.
        /// </summary>
        /// <value>The completed status date.</value>
        public DateTime CompletedStatusDate
        {
            get
            {
                return _workOrder.CompletedStatusDate.NullableToValue<DateTime>();
            }
            set
            {
                _workOrder.CompletedStatusDate = value.ValueToNullable<DateTime>();
            }
        }

        /// <summary>
        /// Gets or sets the completed elapsed timespan.
        /// </summary>
        /// <value>The completed elapsed timespan.</value>
        public string CompletedElapsedTimespan
        {
            get 
            {
                return _workOrder.CompletedElapsedTimespan;
            }
            set
            {
                _workOrder.CompletedElapsedTimespan = value;
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets the priority.
        /// </summary>
        /// <value>The priority.</value>
        public string Priority
        {
            get 
            {
                string result = "";
                if (_workOrder.Priority != null &&
                    _workOrder.Priority.Name.IsNotEmptyOrNullString())
                {
                    result = _workOrder.Priority.Name;
                }
                return result; 
            }
            set 
            {
                _workOrder.Priority = new PriorityInfo(value); 
            }
        }

        /// <summary>
        /// Gets or sets the assigned technician.
        /// </summary>
        /// <value>The assigned technician.</value>
        public string AssignedTechnician
        {
            get 
            {
                string result = "";
                if (_workOrder.AssignedTechnician != null &&
                    _workOrder.AssignedTechnician.Name.IsNotEmptyOrNullString())
                {
                    result = _workOrder.AssignedTechnician.Name;
                }
                return result; 
            }
            set 
            {
                _workOrder.AssignedTechnician = new TechnicianInfo(value); 
            }
        }

        /// <summary>
        /// User Defined Field 1 (DateTime)
        /// </summary>
        /// <value>The UDF date1.</value>
        public DateTime UDFDate1
        { 
            get 
            {
                return ((DateTime?)_workOrder.UserDefinedFields[UserDefinedFieldType.DateTime][0].Value).NullableToValue<DateTime>();
            }
            set
            {
                _workOrder.UserDefinedFields[UserDefinedFieldType.DateTime][0].Value = value.ValueToNullable<DateTime>();
            }
        }

        /// <summary>
        /// User Defined Field 2 (DateTime)
        /// </summary>
        public DateTime UDFDate2
        {
            get
            {
                return ((DateTime?)_workOrder.UserDefinedFields[UserDefinedFieldType.DateTime][1].Value).NullableToValue<DateTime>();
            }
            set
            {
                _workOrder.UserDefinedFields[UserDefinedFieldType.DateTime][1].Value = value.ValueToNullable<DateTime>();
            }
        }

        /// <summary>
        /// User Defined Field 3 (DateTime)
        /// </summary>
        public DateTime UDFDate3
        {
            get
            {
                return ((DateTime?)_workOrder.UserDefinedFields[UserDefinedFieldType.DateTime][2].Value).NullableToValue<DateTime>();
            }
            set
            {
                _workOrder.UserDefinedFields[UserDefinedFieldType.DateTime][2].Value = value.ValueToNullable<DateTime>();
            }
        }


        /// <summary>
        /// User Defined Field 4 (DateTime)
        /// </summary>
        public DateTime UDFDate4
        {
            get
            {
                return ((DateTime?)_workOrder.UserDefinedFields[UserDefinedFieldType.DateTime][3].Value).NullableToValue<DateTime>();
            }
            set
            {
                _workOrder.UserDefinedFields[UserDefinedFieldType.DateTime][3].Value = value.ValueToNullable<DateTime>();
            }
        }

        /// <summary>
        /// User Defined Field 1 (Double)
        /// </summary>
        /// <value>The UDF double1.</value>
        public double UDFDouble1
        { 
            get 
            {
                return ((double?)_workOrder.UserDefinedFields[UserDefinedFieldType.Double][0].Value).NullableToValue<double>();
            }
            set
            {
                _workOrder.UserDefinedFields[UserDefinedFieldType.Double][0].Value = value.ValueToNullable<double>();
            }
        }

        /// <summary>
        /// User Defined Field 1 (Integer)
        /// </summary>
        /// <value>The UDF Integer1 value.</value>
        public int UDFInteger1
        {
            get
            { 
                return ((int?)_workOrder.UserDefinedFields[UserDefinedFieldType.Integer][0].Value).NullableToValue<int>();
            }
            set
            {
                _workOrder.UserDefinedFields[UserDefinedFieldType.Integer][0].Value = value.ValueToNullable<int>();
            }
        }

        /// <summary>
        /// User Defined Field 1 (Lookup)  This UDF stores data as a String.
        /// </summary>
        /// <value>The UDF Lookup1 value.</value>
        public string UDFLookup1
        {
            get
            { 
                return (string)_workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][0].Value;
            }
            set
            {
                _workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][0].Value = value;
            }
        }

        /// <summary>
        /// User Defined Field 2 (Lookup)  This UDF stores data as a String.
        /// </summary>
        /// <value>The UDF Lookup2 value.</value>
        public string UDFLookup2
        {
            get
            {
                return (string)_workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][1].Value;
            }
            set
            {
                _workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][1].Value = value;
            }
        }

        /// <summary>
        /// User Defined Field 3 (Lookup)  This UDF stores data as a String.
        /// </summary>
        /// <value>The UDF Lookup3 value.</value>
        public string UDFLookup3
        {
            get
            {
                return (string)_workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][2].Value;
            }
            set
            {
                _workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][2].Value = value;
            }
        }

        /// <summary>
        /// User Defined Field 4 (Lookup)  This UDF stores data as a String.
        /// </summary>
        /// <value>The UDF Lookup4 value.</value>
        public string UDFLookup4
        {
            get
            {
                return (string)_workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][3].Value;
            }
            set
            {
                _workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][3].Value = value;
            }
        }

        /// <summary>
        /// User Defined Field 5 (Lookup)  This UDF stores data as a String.
        /// </summary>
        /// <value>The UDF Lookup5 value.</value>
        public string UDFLookup5
        {
            get
            {
                return (string)_workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][4].Value;
            }
            set
            {
                _workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][4].Value = value;
            }
        }

        /// <summary>
        /// User Defined Field 6 (Lookup)  This UDF stores data as a String.
        /// </summary>
        /// <value>The UDF Lookup6 value.</value>
        public string UDFLookup6
        {
            get
            {
                return (string)_workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][5].Value;
            }
            set
            {
                _workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][5].Value = value;
            }
        }

        /// <summary>
        /// User Defined Field 7 (Lookup)  This UDF stores data as a String.
        /// </summary>
        /// <value>The UDF Lookup7 value.</value>
        public string UDFLookup7
        {
            get
            {
                return (string)_workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][6].Value;
            }
            set
            {
                _workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][6].Value = value;
            }
        }

        /// <summary>
        /// User Defined Field 8 (Lookup)  This UDF stores data as a String.
        /// </summary>
        /// <value>The UDF Lookup8 value.</value>
        public string UDFLookup8
        {
            get
            {
                return (string)_workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][7].Value;
            }
            set
            {
                _workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][7].Value = value;
            }
        }

        /// <summary>
        /// User Defined Field 1 (String)
        /// </summary>
        /// <value>The user defined string1.</value>
        public string UDFString1
        { 
            get 
            {
                return (string)_workOrder.UserDefinedFields[UserDefinedFieldType.String][0].Value;
            }
            set
            {
                _workOrder.UserDefinedFields[UserDefinedFieldType.String][0].Value = value;
            }
        }

        /// <summary>
        /// User Defined Field 2 (String)
        /// </summary>
        /// <value>The user defined string2.</value>
        public string UDFString2
        {
            get
            {
                return (string)_workOrder.UserDefinedFields[UserDefinedFieldType.String][1].Value;
            }
            set
            {
                _workOrder.UserDefinedFields[UserDefinedFieldType.String][1].Value = value;
            }
        }

        /// <summary>
        /// User Defined Field 3 (String)
        /// </summary>
        /// <value>The user defined string3.</value>
        public string UDFString3
        {
            get
            {
                return (string)_workOrder.UserDefinedFields[UserDefinedFieldType.String][2].Value;
            }
            set
            {
                _workOrder.UserDefinedFields[UserDefinedFieldType.String][2].Value = value;
            }
        }

        /// <summary>
        /// User Defined Field 4 (String)
        /// </summary>
        /// <value>The user defined string4.</value>
        public string UDFString4
        {
            get
            {
                return (string)_workOrder.UserDefinedFields[UserDefinedFieldType.String][3].Value;
            }
            set
            {
                _workOrder.UserDefinedFields[UserDefinedFieldType.String][3].Value = value;
            }
        }

        /// <summary>
        /// User Defined Field 5 (String)
        /// </summary>
        /// <value>The user defined string5.</value>
        public string UDFString5
        {
            get
            {
                return (string)_workOrder.UserDefinedFields[UserDefinedFieldType.String][4].Value;
            }
            set
            {
                _workOrder.UserDefinedFields[UserDefinedFieldType.String][4].Value = value;
            }
        }

        /// <summary>
        /// User Defined Field 6 (String)
        /// </summary>
        /// <value>The user defined string6.</value>
        public string UDFString6
        {
            get
            {
                return (string)_workOrder.UserDefinedFields[UserDefinedFieldType.String][5].Value;
            }
            set
            {
                _workOrder.UserDefinedFields[UserDefinedFieldType.String][5].Value = value;
            }
        }

        /// <summary>
        /// Gets the attachments.
        /// </summary>
        /// <value>The attachments.</value>
        public object[] AttachmentInfos
        {
            get 
            {
                // Each element is cast to BaseAttachment. Only its name and size are copied into
                // the AttachmentInfo given to COM clients.
                return _workOrder.Attachments.CollectionToObjectArray(delegate(object obj) 
                {
                    BaseAttachment attachment = (BaseAttachment)obj;
                    AttachmentInfo attachmentInfo = new AttachmentInfo(attachment.Name, attachment.Size);

                    return attachmentInfo;
                }); 
            }
        }
         
        /// <summary>
        /// Gets the issue description notes.
        /// </summary>
        /// <value>The issue description notes.</value>
        public object[] IssueDescriptionNotes
        {
            // COM clients receive object arrays of NoteInfo. The note collections themselves are
            // not exposed.
            get { return _workOrder.IssueDescriptionNotes.CollectionToObjectArray(ConvertNoteToNoteInfo); }
        }

        /// <summary>
        /// Gets the technician notes.
        /// </summary>
        /// <value>The technician notes.</value>
        public object[] TechnicianNotes
        {
            get { return _workOrder.TechnicianNotes.CollectionToObjectArray(ConvertNoteToNoteInfo); }
        }

        /// <summary>
        /// Gets the resolution notes.
        /// </summary>
        /// <value>The resolution notes.</value>
        public object[] ResolutionNotes
        {
             get { return _workOrder.ResolutionNotes.CollectionToObjectArray(ConvertNoteToNoteInfo); }
        }
        
        /// <summary>
        /// Gets the work order.
        /// </summary>
        /// <value>The work order.</value>
        public WorkOrder WorkOrder
        {
            get { return _workOrder; }
        }

        /// <summary>
        /// Gets the db session.
        /// </summary>
        /// <value>The db session.</value>
        public DBSession DBSession
        {
            get
            {
                return _dbSession;                
            }
        }

        /// <summary>
        /// The flag tells Dispose whether to detach the work order before closing the session.
        /// Changing it after construction changes what Dispose does.
        /// </summary>
        public bool IsWorkOrderAttachedToSession
        {
            get { return _isWorkOrderAttachedToSession; }
            set { _isWorkOrderAttachedToSession = value; }
        }

        /// <summary>
        /// COM clients cannot see .NET nullable types. These helpers expose the sentinel values
        /// that the getters use for "no value".
        /// </summary>
        public bool IsIntegerNull(int value)
        {
            return value.IsIntegerNull();
        }

        public bool IsDoubleNull(double value)
        {
            return value.IsDoubleNull();
        }

        public bool IsDateTimeNull(DateTime value)
        {
            return value.IsDateTimeNull();
        }

        public int GetNullInteger()
        {
            // The same value RequestorId returns when no requestor user is set.
            return TypeUtility.NullInteger;
        }

        public double GetNullDouble()
        {
            return TypeUtility.NullDouble;
        }

        public DateTime GetNullDateTime()
        {
            // Comes from TypeUtility, so the date sentinel is defined there rather than here.
            return TypeUtility.NullDateTime;
        }
        #endregion

        #region helpers

        /// <summary>
        /// This needs an open session, because the new status has to be looked up and applied
        /// through the help desk. Without one it throws before any work is done.
        /// </summary>
        private void SetStatus(int? statusId)
        {
            if (_dbSession == null || _dbSession.IsOpen == false)
            {
                throw new InvalidOperationException("The status can not be updated because the work order is not associated with a session.");
            }

            try
            {
                // The field is reassigned to the connected session and disposed at the end of the
                // block. The next status or requestor change, and Dispose, use that same object.
                using (_dbSession = _dbSession.Connect())
                {
                    using (TrackIt.Business.HelpDesk.HelpDesk helpDesk = TrackIt.Business.HelpDesk.HelpDeskFactory.GetInstance(_dbSession.Credentials))
                    {
                        // A null statusId is passed straight through, so the help desk decides
                        // what a missing id means.
                        WorkOrderStatus newStatus = helpDesk.GetWorkOrderStatus(_dbSession, statusId);

                        // The change is recorded under the full name of the session's signed-in
                        // user, not the work order's current assigned technician.
                        TechnicianInfo assignedTech = new TechnicianInfo(_dbSession.Credentials.FullName);
                        // The existing EnteredCompletionDate is passed back unchanged, so changing
                        // the status by itself never moves that date.
                        helpDesk.ChangeWorkOrderStatus(_dbSession, _workOrder, assignedTech, newStatus, null, _workOrder.EnteredCompletionDate);
                    }
                }
            }
            catch (BaseException exception)
            {
                ExceptionHelper.HandleBaseException(exception);
            }
            catch (Exception exception)
            {
                ExceptionHelper.HandleException(exception);
            }
        }

        /// <summary>
        /// This needs an open session, because a requestor id has to be resolved to a User record.
        /// Only the User link is changed; name, phone and reply-back fields are left as they are.
        /// </summary>
        private void SetRequestor(int? requestorId)
        {
            if (_dbSession == null || _dbSession.IsOpen == false)
            {
                throw new InvalidOperationException("The requestor can not be updated because the work order is not associated with a session.");
            }

            try
            {
                using (_dbSession = _dbSession.Connect())
                {
                    //if has no id, clear the requestor user
                    if (requestorId.HasValue == false)
                    {
                        // A null id only unlinks the user; the other requestor details stay in
                        // place. The RequestorId getter then returns TypeUtility.NullInteger.
                        _workOrder.Requestor.User = null;
                    }
                    //if has id, get user and associate to workorder requestor
                    else
                    {
                        using (Administration.Administration administration = Administration.AdministrationFactory.GetInstance(_dbSession.Credentials))
                        {
                            // The User returned by the lookup is assigned as it comes back, with
                            // no check of its own here.
                            User user = administration.GetUser(_dbSession, requestorId);
                            _workOrder.Requestor.User = user;
                        }
                    }
                }
            }
            catch (BaseException exception)
            {
                ExceptionHelper.HandleBaseException(exception);
            }
            catch (Exception exception)
            {
                ExceptionHelper.HandleException(exception);
            }
        }

        private bool IsRequestorUserDefined()
        {
            return _workOrder != null && _workOrder.Requestor != null && _workOrder.Requestor.User != null;
        }

        private object ConvertNoteToNoteInfo(Object obj)
        {
            // Each element must be a WorkOrderNote, or the cast throws.
            WorkOrderNote item = (WorkOrderNote)obj;

            string categoryText = null;
            // A note with no category gets a null category text instead of failing.
            if (item.Category != null)
            {
                categoryText = item.Category.LocalizedDescription;
            }
            NoteInfo noteInfo = new NoteInfo(categoryText, item.CreatedBy, item.CreatedDate, item.IsPrivate, item.LastModifiedBy, item.LastModifiedDate, item.Text);

            return noteInfo;
        }



        #endregion

        #region ITrackItWorkOrderWrapper Members


        /// <summary>
        /// Attempts to change the work order status based on a given localized status name.  Will return true if work order status is changed, false if not.
        /// </summary>
        /// <param name="localizedStatusName">Name of the status.</param>
        /// <returns>true if the status is changed, false if not.</returns>
        public bool TrySetStatusByLocalizedName(string localizedStatusName)
        {
            bool result = false;

            try
            {
                // The session check sits inside the try, so a missing or closed session is logged
                // by the catch below and the method returns false instead of throwing. SetStatus
                // and SetRequestor make the same check before their try, so there the
                // InvalidOperationException does reach the caller.
                if (_dbSession == null || _dbSession.IsOpen == false)
                {
                    throw new InvalidOperationException(string.Format("The status can not be updated because the work order is not associated with a session. localizedStatusName: {0}", localizedStatusName));
                }

                // Connect's result replaces the _dbSession field, and the using block disposes
                // that object when it ends. Any later call or Dispose then works on whatever
                // Connect returned, not on the session passed to the constructor.
                using (_dbSession = _dbSession.Connect())
                {
                    using (TrackIt.Business.HelpDesk.HelpDesk helpDesk = TrackIt.Business.HelpDesk.HelpDeskFactory.GetInstance(_dbSession.Credentials))
                    {
                        // The help desk decides whether the name matches a status. A false result
                        // with no exception means no change was made.
                        result = helpDesk.TrySetWorkOrderStatusByLocalizedName(_dbSession, _workOrder, localizedStatusName);
                    }
                }

            }
            catch (Exception ex)
            {
                // Every exception ends here, so COM callers only ever see the false result. The
                // log entry is the only place the cause is recorded.
                Log.Error(ex, "The status can not be updated by the given localizedStatusName of \"{0}\".", localizedStatusName);
            }
            return result;
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // GC.SuppressFinalize runs only if Dispose(true) returns normally. If it throws,
                // the finalizer still runs later and calls Dispose(false).
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            catch (BaseException exception)
            {
                // Errors from closing or detaching go to the shared handlers, so COM clients
                // calling Dispose get the same error treatment as other members.
                ExceptionHelper.HandleBaseException(exception);
            }
            catch (Exception exception)
            {
                ExceptionHelper.HandleException(exception);
            }
        }

        /// <summary>
        /// Follows the standard dispose pattern. It runs once, guarded by _isDisposed, and touches
        /// the session only when called from Dispose(), never from the finalizer.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (_isDisposed == false)
            {
                if (isDisposing == true)
                {
                    if (_dbSession != null)
                    {
                        // The work order is detached before the session closes, and only when it
                        // was attached to that session. Detaching after Close would act on a
                        // closed session.
                        if (_isWorkOrderAttachedToSession == true)
                        {
                            _dbSession.Detach(_workOrder);
                        }
                        // The session is closed even when the work order was never attached, so
                        // the wrapper always owns the session it was given.
                        _dbSession.Close();
                    }
                }
                // The flag is set on both paths, so a later Dispose() after finalization, or a
                // second Dispose(), does nothing.
                _isDisposed = true;
            }
        }

        ~WorkOrderWrapper()
        {
            // Passes false so no managed objects (session or work order) are touched during
            // finalization, when they may already have been collected.
            Dispose(false);
        }

        #endregion

        #endregion
    }
}
