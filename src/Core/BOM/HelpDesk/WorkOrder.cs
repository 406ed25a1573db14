using System;
using System.Collections.Generic;
using System.Linq;

using TrackIt.Core.BOM.Administration;
using TrackIt.Core.BOM.Common;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A help desk work order: an incident or an assignment.
    /// </summary>
    public abstract class WorkOrder
    {
        #region Constructors

        /// <summary>
        /// Creates an empty work order with an empty requestor, one invoice line item and its
        /// user-defined fields.
        /// </summary>
        protected WorkOrder()
        {
            Requestor = new Requestor();
            Invoice = new Invoice();
            Invoice.LineItems.Add(new InvoiceLineItem());
            UserDefinedFields = new Dictionary<UserDefinedFieldType, UserDefinedField[]>
            {
                { UserDefinedFieldType.DateTime, CreateUserDefinedFields(4) },
                { UserDefinedFieldType.Double, CreateUserDefinedFields(1) },
                { UserDefinedFieldType.Integer, CreateUserDefinedFields(1) },
                { UserDefinedFieldType.Lookup, CreateUserDefinedFields(8) },
                { UserDefinedFieldType.String, CreateUserDefinedFields(6) }
            };
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the id; 0 until the work order is first saved.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the summary.
        /// </summary>
        public string Summary { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        public WorkOrderTypeInfo Type { get; set; }

        /// <summary>
        /// Gets or sets the subtype.
        /// </summary>
        public WorkOrderTypeInfo SubType { get; set; }

        /// <summary>
        /// Gets or sets the category.
        /// </summary>
        public WorkOrderTypeInfo Category { get; set; }

        /// <summary>
        /// Gets or sets the priority.
        /// </summary>
        public PriorityInfo Priority { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        public WorkOrderStatus Status { get; set; }

        /// <summary>
        /// Gets whether the status is a closed one.
        /// </summary>
        public bool IsClosed
        {
            get
            {
                return Status != null && Status.IsClosed;
            }
        }

        /// <summary>
        /// Gets or sets the requestor.
        /// </summary>
        public Requestor Requestor { get; set; }

        /// <summary>
        /// Gets or sets the id of the asset the work order is about.
        /// </summary>
        public int? AssetId { get; set; }

        /// <summary>
        /// Gets the invoice.
        /// </summary>
        public Invoice Invoice { get; private set; }

        /// <summary>
        /// Gets or sets the assigned technician.
        /// </summary>
        public TechnicianInfo AssignedTechnician { get; set; }

        /// <summary>
        /// Gets or sets the technician who created the work order.
        /// </summary>
        public TechnicianInfo CreatedBy { get; set; }

        /// <summary>
        /// Gets or sets the technician who last changed the work order.
        /// </summary>
        public TechnicianInfo LastModifiedBy { get; set; }

        /// <summary>
        /// Gets or sets the technician who closed the work order.
        /// </summary>
        public TechnicianInfo CompletedStatusBy { get; set; }

        /// <summary>
        /// Gets or sets the due date set by the lifecycle policy.
        /// </summary>
        public DateTime? PolicyDueDate { get; set; }

        /// <summary>
        /// Gets or sets the alarm date before the policy due date.
        /// </summary>
        public DateTime? PolicyPendingDueAlarmDate { get; set; }

        /// <summary>
        /// Gets or sets the alarm date after the policy due date.
        /// </summary>
        public DateTime? PolicyOverdueAlarmDate { get; set; }

        /// <summary>
        /// Gets or sets the expected completion date.
        /// </summary>
        public DateTime? ExpectedCompletionDate { get; set; }

        /// <summary>
        /// Gets or sets the alarm date before the expected completion date.
        /// </summary>
        public DateTime? ExpectedCompletionPendingDueAlarmDate { get; set; }

        /// <summary>
        /// Gets or sets the alarm date after the expected completion date.
        /// </summary>
        public DateTime? ExpectedCompletionOverdueAlarmDate { get; set; }

        /// <summary>
        /// Gets or sets the date the technician was assigned.
        /// </summary>
        public DateTime? AssignedDate { get; set; }

        /// <summary>
        /// Gets or sets the completion date entered on closing.
        /// </summary>
        public DateTime? EnteredCompletionDate { get; set; }

        /// <summary>
        /// Gets or sets the creation date.
        /// </summary>
        public DateTime? CreatedDate { get; set; }

        /// <summary>
        /// Gets or sets the date of the last change.
        /// </summary>
        public DateTime? LastModifiedDate { get; set; }

        /// <summary>
        /// Gets or sets the date the work order was closed.
        /// </summary>
        public DateTime? CompletedStatusDate { get; set; }

        /// <summary>
        /// Gets or sets the time from creation to closing, as d.hh:mm:ss.
        /// </summary>
        public string CompletedElapsedTimespan { get; set; }

        /// <summary>
        /// Gets or sets the name of the lifecycle policy that applies.
        /// </summary>
        public string WorkOrderLifecyclePolicyName { get; set; }

        /// <summary>
        /// Gets or sets the name of the service level agreement that applies.
        /// </summary>
        public string SLAName { get; set; }

        /// <summary>
        /// Gets or sets the addresses, separated by ';', that receive copies of notifications.
        /// </summary>
        public string NotificationCcAddress { get; set; }

        /// <summary>
        /// Gets the user-defined fields by type.
        /// </summary>
        public Dictionary<UserDefinedFieldType, UserDefinedField[]> UserDefinedFields { get; private set; }

        /// <summary>
        /// Gets the attachments.
        /// </summary>
        public List<WorkOrderAttachment> Attachments { get; } = new List<WorkOrderAttachment>();

        /// <summary>
        /// Gets the issue description notes.
        /// </summary>
        public List<IssueDescriptionWorkOrderNote> IssueDescriptionNotes { get; } = new List<IssueDescriptionWorkOrderNote>();

        /// <summary>
        /// Gets the technician notes.
        /// </summary>
        public List<TechnicianWorkOrderNote> TechnicianNotes { get; } = new List<TechnicianWorkOrderNote>();

        /// <summary>
        /// Gets the issue description and technician notes together.
        /// </summary>
        public List<WorkOrderNote> IssueDescriptionAndTechnicianNotes { get; } = new List<WorkOrderNote>();

        /// <summary>
        /// Gets the resolution notes.
        /// </summary>
        public List<ResolutionWorkOrderNote> ResolutionNotes { get; } = new List<ResolutionWorkOrderNote>();

        /// <summary>
        /// Gets the e-mail message notes.
        /// </summary>
        public List<EmailMessageWorkOrderNote> EmailMessageNotes { get; } = new List<EmailMessageWorkOrderNote>();

        /// <summary>
        /// Gets the texts of the issue description notes, a line each.
        /// </summary>
        public string Description
        {
            get
            {
                return String.Join(Environment.NewLine, IssueDescriptionNotes.Select(note => note.Text));
            }
        }

        /// <summary>
        /// Gets the texts of the resolution notes, a line each.
        /// </summary>
        public string Resolution
        {
            get
            {
                return String.Join(Environment.NewLine, ResolutionNotes.Select(note => note.Text));
            }
        }

        /// <summary>
        /// Gets or sets whether loading took the lock asked for.
        /// </summary>
        public bool WasLocked { get; set; }

        /// <summary>
        /// Gets or sets the name of the principal who holds the lock.
        /// </summary>
        public string LockedBy { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Returns every note of the work order once, whichever lists hold it.
        /// </summary>
        public IEnumerable<WorkOrderNote> GetAllNotes()
        {
            return IssueDescriptionNotes.Cast<WorkOrderNote>()
                                        .Concat(TechnicianNotes)
                                        .Concat(IssueDescriptionAndTechnicianNotes)
                                        .Concat(ResolutionNotes)
                                        .Concat(EmailMessageNotes)
                                        .Distinct();
        }

        private static UserDefinedField[] CreateUserDefinedFields(int count)
        {
            return Enumerable.Range(0, count).Select(index => new UserDefinedField()).ToArray();
        }

        #endregion
    }
}
