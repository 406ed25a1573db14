/*
 * Carries out the help desk's work on a caller-owned DBSession and keeps no state of its own. Work
 * orders are loaded from their WorkOrder row, note rows, attachment rows and user-defined-field
 * rows. PersistWorkOrder only registers WriteWorkOrder with the session, so the write happens when
 * the caller runs SaveChanges. Status changes, closing and policy application only alter the
 * object in memory; ExecuteEmailRequestPolicy shows the full order: fill the incident, persist,
 * save, queue the reply, store the files, then persist again. Rule tables are matched by
 * FindFirstMatch, where the lowest Id whose non-empty criteria all match wins. Attachment bytes go
 * to file storage, keyed by owner id and name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

using TrackIt.Core.BOM.Administration;
using TrackIt.Core.BOM.Common;
using TrackIt.Core.BOM.HelpDesk;
using TrackIt.Core.BOM.Notification;
using TrackIt.Core.DataAccess;
using TrackIt.Core.FileStorage;
using TrackIt.Core.Localization;
using TrackIt.Core.SystemNotification;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Common;

namespace TrackIt.Business.HelpDesk
{
    /// <summary>
    /// The help desk's work orders, statuses, attachments, solutions and policies. Identity comes
    /// from the credentials of the database session passed in.
    /// </summary>
    public class HelpDesk : IDisposable
    {
        #region Fields

        /// <summary>
        /// Joins the Cc addresses stored in NotificationCcAddress; followed by a space, it also
        /// joins the address lists and attachment names in the summary text.
        /// </summary>
        private const string AddressSeparator = ";";
        /// <summary>
        /// Inline CSS for the paragraph that opens the status reply in ExecuteEmailRequestPolicy.
        /// </summary>
        private const string StatusMessageStyle = "font-family:Trebuchet MS,Arial;font-size:1.0em;color:rgb(255,0,0);font-weight:bold;margin:0 0 0.5em;padding:2px;line-height:1;font-style:italic";

        /// <summary>
        /// The stored WorkOrder columns, in the order of GetWorkOrderValues.
        /// </summary>
        private static readonly string[] WorkOrderColumns =
        {
            "Kind", "ParentIncidentId", "StatusId", "Summary", "Type", "SubType", "Category", "Priority", "AssignedTechnician",
            "RequestorUserId", "RequestorName", "RequestorReplyBackAddress", "RequestorPhoneNumber", "RequestorPhoneExtension", "RequestorEnteredDate",
            "AssetId", "InvoiceDepartment", "InvoiceDepartmentNumber", "InvoiceLocation",
            "PolicyDueDate", "PolicyPendingDueAlarmDate", "PolicyOverdueAlarmDate", "ExpectedCompletionDate", "ExpectedCompletionPendingDueAlarmDate",
            "ExpectedCompletionOverdueAlarmDate", "AssignedDate", "EnteredCompletionDate", "WorkOrderLifecyclePolicyName", "SLAName",
            "CreatedBy", "CreatedDate", "LastModifiedBy", "LastModifiedDate", "CompletedStatusBy", "CompletedStatusDate", "CompletedElapsedTimespan",
            "NotificationCcAddress"
        };

        /// <summary>
        /// SkillRouting column names. FindFirstMatch compares criterion i with value i, so this
        /// order must match the arguments that TryGetSkillRoutingTechnician passes.
        /// </summary>
        private static readonly string[] SkillRoutingCriteria = { "Requestor", "Department", "Location", "Type", "SubType", "Category", "Priority" };
        /// <summary>
        /// Policy column names, in the order of the type, subtype, category and priority values
        /// that HandlePolicyMatchingCriteriaChanged passes.
        /// </summary>
        private static readonly string[] PolicyCriteria = { "Type", "SubType", "Category", "Priority" };

        #endregion

        #region Work Order Methods

        /// <summary>
        /// Loads the work order with its notes, attachments and fields. With lockWorkOrder, the
        /// lock is taken when it is free or already this session's; WasLocked tells whether it
        /// was, and LockedBy names the holder.
        /// </summary>
        public WorkOrder GetWorkOrder(DBSession dbSession, int workOrderId, bool lockWorkOrder)
        {
            // The lock update, the row query and every nested query in ReadWorkOrder run inside
            // the scope that Connect returns, which is disposed on return or on a throw.
            using (dbSession.Connect())
            {
                // The conditional update changes exactly one row only when the lock is free or
                // already holds this session's token, so a repeated call from the same session
                // succeeds again. A lock held under another token, or a missing id, changes 0
                // rows. When lockWorkOrder is false, the && skips the update and wasLocked is
                // false.
                bool wasLocked = lockWorkOrder &&
                                 dbSession.Execute("UPDATE WorkOrder SET LockToken = @p1, LockedBy = @p2 WHERE Id = @p0 AND (LockToken IS NULL OR LockToken = @p1)",
                                                   workOrderId, dbSession.Credentials.Token, dbSession.Credentials.PrincipalName) == 1;
                // Read after the lock attempt, so the LockedBy value loaded into the work order
                // shows the holder after this call.
                List<Dictionary<string, object>> rows = dbSession.Query("SELECT * FROM WorkOrder WHERE Id = @p0", workOrderId);

                if (rows.Count == 0)
                {
                    // A missing id reaches here after the lock update matched nothing.
                    throw new ObjectNotFoundException("work order", workOrderId);
                }

                WorkOrder workOrder = ReadWorkOrder(dbSession, rows[0]);
                workOrder.WasLocked = wasLocked;

                return workOrder;
            }
        }

        /// <summary>
        /// Frees this session's lock on the work order at once.
        /// </summary>
        public void UnlockWorkOrder(DBSession dbSession, WorkOrder workOrder)
        {
            // Matching on the token leaves a lock held by another session untouched. The update
            // runs at once rather than through Persist.
            dbSession.Execute("UPDATE WorkOrder SET LockToken = NULL, LockedBy = NULL WHERE Id = @p0 AND LockToken = @p1", workOrder.Id, dbSession.Credentials.Token);
        }

        /// <summary>
        /// Fills a new work order's created date, creator and default status, and registers its
        /// write with the session: the row, new notes and attachments, and the user-defined
        /// fields.
        /// </summary>
        public void PersistWorkOrder(DBSession dbSession, WorkOrder workOrder)
        {
            // An Id of 0 marks a work order that has never been written; WriteWorkOrder sets the
            // Id when it inserts.
            if (workOrder.Id == 0)
            {
                // The ?? operator keeps any created date, creator or status the caller already
                // set.
                workOrder.CreatedDate = workOrder.CreatedDate ?? DateTime.Now;
                workOrder.CreatedBy = workOrder.CreatedBy ?? new TechnicianInfo(dbSession.Credentials.PrincipalName);
                // A null id makes GetWorkOrderStatus return the first status by Id that is not
                // closed.
                workOrder.Status = workOrder.Status ?? GetWorkOrderStatus(dbSession, null);
            }

            // The callback reads the work order only when the session runs it, so the object's
            // values at that time are the ones written.
            dbSession.Persist(workOrder, session => WriteWorkOrder(session, workOrder));
        }

        #endregion

        #region Status Methods

        /// <summary>
        /// Returns the status with the id, or for null the first status that is not closed.
        /// </summary>
        public WorkOrderStatus GetWorkOrderStatus(DBSession dbSession, int? statusId)
        {
            // Statuses come ordered by Id. With an id, the status must match it exactly; with
            // null, the first open status wins. For example, with statuses 1 closed and 2 open,
            // null gives 2.
            WorkOrderStatus status = GetWorkOrderStatuses(dbSession).FirstOrDefault(candidate => statusId.HasValue ? candidate.Id == statusId.Value : !candidate.IsClosed);

            if (status == null)
            {
                // Thrown both for an unknown id and, with null, when every status is closed.
                throw new ObjectNotFoundException("work order status", statusId);
            }

            return status;
        }

        /// <summary>
        /// Returns the first closed status.
        /// </summary>
        public WorkOrderStatus GetClosedWorkOrderStatus(DBSession dbSession)
        {
            // LINQ First throws InvalidOperationException when no status is marked closed.
            return GetWorkOrderStatuses(dbSession).First(status => status.IsClosed);
        }

        /// <summary>
        /// Sets the status. A closed status records who closed the work order and when, the
        /// entered completion date (given, else now) and the time since creation; an open one
        /// clears them. A given note is added to the resolution notes.
        /// </summary>
        public void ChangeWorkOrderStatus(DBSession dbSession, WorkOrder workOrder, TechnicianInfo changedBy, WorkOrderStatus status, ResolutionWorkOrderNote resolutionNote, DateTime? enteredCompletionDate)
        {
            // A single timestamp keeps the completion date, the default entered date and the
            // elapsed time consistent with each other.
            DateTime now = DateTime.Now;

            workOrder.Status = status;
            // A closed status fills these four fields and an open one clears them, so reopening a
            // work order erases the earlier completion data.
            workOrder.CompletedStatusBy = status.IsClosed ? changedBy : null;
            workOrder.CompletedStatusDate = status.IsClosed ? now : (DateTime?)null;
            // Parsed as IsClosed ? (enteredCompletionDate ?? now) : null, so a closed status
            // without a given date gets now.
            workOrder.EnteredCompletionDate = status.IsClosed ? enteredCompletionDate ?? now : (DateTime?)null;
            // For a work order created 2 days, 3 hours, 4 minutes and 5 seconds ago, this gives
            // "2.03:04:05". A null CreatedDate gives "0.00:00:00".
            workOrder.CompletedElapsedTimespan = status.IsClosed ? (now - (workOrder.CreatedDate ?? now)).ToString(@"d\.hh\:mm\:ss", CultureInfo.InvariantCulture) : null;

            if (resolutionNote != null)
            {
                // The note is only added to the list. Its Id is 0, so the next WriteWorkOrder
                // inserts it.
                workOrder.ResolutionNotes.Add(resolutionNote);
            }
        }

        /// <summary>
        /// Changes the incident to the closed status.
        /// </summary>
        public void CloseIncident(DBSession dbSession, Incident incident, WorkOrderStatus closedStatus, DateTime? enteredCompletionDate, TechnicianInfo closedBy, ResolutionWorkOrderNote resolutionNote)
        {
            // Nothing is written here; the caller has to persist the incident.
            ChangeWorkOrderStatus(dbSession, incident, closedBy, closedStatus, resolutionNote, enteredCompletionDate);
        }

        /// <summary>
        /// Changes the assignment to the closed status; with closeParent, its parent incident, if
        /// any, is closed and persisted too.
        /// </summary>
        public void CloseAssignment(DBSession dbSession, Assignment assignment, WorkOrderStatus closedStatus, DateTime? enteredCompletionDate, TechnicianInfo closedBy, ResolutionWorkOrderNote resolutionNote,
                                    bool closeParent)
        {
            // The assignment itself is not persisted here; only the parent is registered below.
            ChangeWorkOrderStatus(dbSession, assignment, closedBy, closedStatus, resolutionNote, enteredCompletionDate);

            // Without a parent id, closeParent has no effect.
            if (closeParent && assignment.ParentIncidentId.HasValue)
            {
                // Loads the parent without taking its lock.
                WorkOrder parent = GetWorkOrder(dbSession, assignment.ParentIncidentId.Value, false);

                // The parent gets the same closed status and closer but no resolution note. Its
                // own entered completion date is kept, or becomes now when it has none.
                ChangeWorkOrderStatus(dbSession, parent, closedBy, closedStatus, null, parent.EnteredCompletionDate);
                // Registers the parent's write with the session; the caller's SaveChanges writes
                // it together with the assignment.
                PersistWorkOrder(dbSession, parent);
            }
        }

        /// <summary>
        /// Changes the status to the one with the name, ignoring case; false when there is none.
        /// </summary>
        public bool TrySetWorkOrderStatusByLocalizedName(DBSession dbSession, WorkOrder workOrder, string localizedStatusName)
        {
            // Compares localized names in the current culture, ignoring case; the lowest Id wins
            // when names repeat.
            WorkOrderStatus status = GetWorkOrderStatuses(dbSession).FirstOrDefault(candidate => String.Equals(candidate.LocalizedName, localizedStatusName, StringComparison.CurrentCultureIgnoreCase));

            if (status != null)
            {
                // The closer is named from the session's FullName, and the existing entered
                // completion date is kept when the new status is closed.
                ChangeWorkOrderStatus(dbSession, workOrder, new TechnicianInfo(dbSession.Credentials.FullName), status, null, workOrder.EnteredCompletionDate);
            }

            return status != null;
        }

        #endregion

        #region Attachment And Solution Methods

        /// <summary>
        /// Stores the bytes of a work order's attachment.
        /// </summary>
        public void AddWorkOrderAttachment(DBSession dbSession, int workOrderId, string attachmentName, FileContent content)
        {
            // Writes only the bytes. The WorkOrderAttachment row is created separately, when the
            // work order is written.
            using (FileStorage fileStorage = FileStorageFactory.GetInstance(dbSession.Credentials))
            {
                // The path is built from the work order id and the attachment name, the same
                // scheme that ReadFile uses to read it back.
                fileStorage.Write(FileStoragePath.IncidentRepository, FileStoragePath.GetFileStoragePath(workOrderId, attachmentName), content);
            }
        }

        /// <summary>
        /// Reads the bytes of a work order's attachment.
        /// </summary>
        public FileContent GetWorkOrderAttachment(DBSession dbSession, int workOrderId, string attachmentName)
        {
            // Uses the incident repository, where AddWorkOrderAttachment writes, for every work
            // order kind.
            return ReadFile(dbSession, FileStoragePath.IncidentRepository, workOrderId, attachmentName);
        }

        /// <summary>
        /// Loads the solution with its attachment records.
        /// </summary>
        public Solution GetSolution(DBSession dbSession, int solutionId)
        {
            // A null scalar means no row, so a missing solution throws before any attachment query
            // runs.
            if (dbSession.ExecuteScalar(DBCommandType.Read, "SELECT Id FROM Solution WHERE Id = @p0", solutionId) == null)
            {
                throw new ObjectNotFoundException("solution", solutionId);
            }

            Solution solution = new Solution { Id = solutionId };
            // Only the name and size of each attachment are loaded, in Id order; the bytes are
            // read on demand through GetSolutionAttachment.
            solution.Attachments.AddRange(dbSession.Query("SELECT Name, Size FROM SolutionAttachment WHERE SolutionId = @p0 ORDER BY Id", solutionId)
                                                   .Select(row => new BaseAttachment { Name = (string)row["Name"], Size = Convert.ToInt32(row["Size"]) }));

            return solution;
        }

        /// <summary>
        /// Reads the bytes of a solution's attachment.
        /// </summary>
        public FileContent GetSolutionAttachment(DBSession dbSession, int solutionId, string attachmentName)
        {
            // Solution files live in their own repository, separate from work order files.
            return ReadFile(dbSession, FileStoragePath.SolutionRepository, solutionId, attachmentName);
        }

        #endregion

        #region Policy Methods

        /// <summary>
        /// Returns whether a skill routing rule matches, and the technician of the first one (by
        /// Id): empty criteria match anything, case is ignored.
        /// </summary>
        public bool TryGetSkillRoutingTechnician(DBSession dbSession, string requestor, string department, string location, string type, string subType, string category, string priority,
                                                 out string skillRoutingTechnician)
        {
            // The values must follow the order of SkillRoutingCriteria.
            Dictionary<string, object> rule = FindFirstMatch(dbSession, "SkillRouting", SkillRoutingCriteria, requestor, department, location, type, subType, category, priority);
            // The out value is null when no rule matches.
            skillRoutingTechnician = rule == null ? null : (string)rule["Technician"];

            return rule != null;
        }

        /// <summary>
        /// Returns whether routing should assign the matching rule's technician: a rule matches,
        /// its technician is not the assigned one, and the assignment is routing's to make (a new
        /// unsaved work order, no technician, or routing's own last choice still assigned).
        /// </summary>
        public bool ShouldApplySkillRoutingPolicy(DBSession dbSession, string requestor, string department, string location, string type, string subType, string category, string priority,
                                                  bool isWorkOrderNewAndUnsaved, bool hasSkillRoutingExecuted, string lastSkillRoutingTechnician, string assignedTechnician,
                                                  out string newSkillRoutingTechnician)
        {
            // Routing may assign in three cases: the work order is new and unsaved, no technician
            // is assigned, or routing ran before and its last choice is still the assigned
            // technician (compared ignoring case).
            bool isRoutingAssignment = isWorkOrderNewAndUnsaved ||
                                       ValueUtility.IsEmptyOrNullString(assignedTechnician) ||
                                       (hasSkillRoutingExecuted && String.Equals(assignedTechnician, lastSkillRoutingTechnician, StringComparison.OrdinalIgnoreCase));

            // The rule lookup is evaluated first, so the out value is set even when the result is
            // false. For example, a rule gives TechA, TechB is assigned and routing last chose
            // TechC: isRoutingAssignment is false, so the result is false and TechB stays.
            return TryGetSkillRoutingTechnician(dbSession, requestor, department, location, type, subType, category, priority, out newSkillRoutingTechnician) &&
                   !String.Equals(newSkillRoutingTechnician, assignedTechnician, StringComparison.OrdinalIgnoreCase) &&
                   isRoutingAssignment;
        }

        /// <summary>
        /// Assigns the technician of the matching skill routing rule, if any, now.
        /// </summary>
        public void ExecuteSkillRoutingPolicy(DBSession dbSession, WorkOrder workOrder)
        {
            // The first invoice line item supplies the department and location used for matching.
            InvoiceLineItem lineItem = workOrder.Invoice.LineItems[0];
            string technician;

            // A null info passes a null name. A null name only satisfies rule criteria that are
            // empty, since an empty criterion matches anything.
            if (TryGetSkillRoutingTechnician(dbSession, workOrder.Requestor.Name, lineItem.Department?.Name, lineItem.Location?.Name, workOrder.Type?.Name, workOrder.SubType?.Name,
                                             workOrder.Category?.Name, workOrder.Priority?.Name, out technician))
            {
                // Unlike ShouldApplySkillRoutingPolicy, this assigns the rule's technician
                // whenever a rule matches. With no match, the assignment is left unchanged.
                workOrder.AssignedTechnician = new TechnicianInfo(technician);
                workOrder.AssignedDate = DateTime.Now;
            }
        }

        /// <summary>
        /// Applies the first lifecycle policy (by Id) whose criteria match the work order: its
        /// names, the due date and both alarm dates; with no match they are cleared. Then runs
        /// skill routing.
        /// </summary>
        public void HandlePolicyMatchingCriteriaChanged(DBSession dbSession, WorkOrder workOrder)
        {
            // Matches on type, subtype, category and priority only.
            Dictionary<string, object> policy = FindFirstMatch(dbSession, "Policy", PolicyCriteria, workOrder.Type?.Name, workOrder.SubType?.Name, workOrder.Category?.Name, workOrder.Priority?.Name);
            // For example, DueHours 8 at 09:00 gives a due date of 17:00. PendingDueAlarmHours 2
            // then gives an alarm at 15:00, and OverdueAlarmHours 1 gives one at 18:00.
            DateTime? dueDate = policy == null ? (DateTime?)null : DateTime.Now.AddHours(Convert.ToDouble(policy["DueHours"]));

            // With no matching policy, all five policy fields are set to null rather than kept.
            workOrder.WorkOrderLifecyclePolicyName = policy == null ? null : (string)policy["Name"];
            workOrder.SLAName = policy == null ? null : (string)policy["SLAName"];
            workOrder.PolicyDueDate = dueDate;
            workOrder.PolicyPendingDueAlarmDate = policy == null ? null : dueDate.Value.AddHours(-Convert.ToDouble(policy["PendingDueAlarmHours"]));
            workOrder.PolicyOverdueAlarmDate = policy == null ? null : dueDate.Value.AddHours(Convert.ToDouble(policy["OverdueAlarmHours"]));

            // Routing runs on every call, after the policy fields are set.
            ExecuteSkillRoutingPolicy(dbSession, workOrder);
        }

        #endregion

        #region E-mail Request Methods

        /// <summary>
        /// Turns an incoming e-mail into a saved incident, with the matching e-mail request
        /// policy's classification, and queues a status message to the sender.
        /// </summary>
        public void ExecuteEmailRequestPolicy(DBSession dbSession, Message message)
        {
            string principalName = dbSession.Credentials.PrincipalName;
            // The subject becomes the summary, and the session's principal is named as the author
            // of the description note.
            Incident incident = new Incident { Summary = message.Subject };

            // An empty or null body adds no note.
            if (message.Body.IsNotEmptyOrNullString())
            {
                incident.IssueDescriptionNotes.Add(new IssueDescriptionWorkOrderNote(principalName) { Text = message.Body });
            }

            // Takes the first policy by Id whose ToAddress equals any To address, ignoring case;
            // Cc addresses are not considered. With no match, the incident stays unclassified.
            Dictionary<string, object> policy = dbSession.Query("SELECT * FROM EmailRequestPolicy ORDER BY Id")
                                                         .FirstOrDefault(row => message.ToAddresses.Any(to => String.Equals(to.Address, (string)row["ToAddress"], StringComparison.OrdinalIgnoreCase)));

            if (policy != null)
            {
                incident.Type = new WorkOrderTypeInfo((string)policy["Type"]);
                incident.SubType = new WorkOrderTypeInfo((string)policy["SubType"]);
                incident.Category = new WorkOrderTypeInfo((string)policy["Category"]);
                incident.Priority = new PriorityInfo((string)policy["Priority"]);
            }

            // The Administration is disposed after the lookup; it holds nothing, since the session
            // belongs to the caller.
            using (Administration.Administration administration = Administration.AdministrationFactory.GetInstance(dbSession.Credentials))
            {
                User user;

                // A sender whose address belongs to a user is linked to that user and named after
                // it; otherwise the display name from the message is used.
                if (administration.TryGetUserByEmailAddress(dbSession, message.FromAddress.Address, out user))
                {
                    incident.Requestor.User = user;
                    incident.Requestor.Name = user.Name;
                }
                else
                {
                    incident.Requestor.Name = message.FromAddress.DisplayName;
                }
            }

            // Replies go to the sender's address whether or not the sender is a known user.
            incident.Requestor.ReplyBack.Address = message.FromAddress.Address;

            // Two Cc addresses are stored as "a;b". With none, the field keeps its default.
            if (message.CcAddresses.Count > 0)
            {
                incident.NotificationCcAddress = String.Join(AddressSeparator, message.CcAddresses.Select(cc => cc.Address));
            }

            // Sets the policy dates and runs routing before the first save, so the stored row and
            // the reply both show the technician.
            HandlePolicyMatchingCriteriaChanged(dbSession, incident);

            // Saved first: the attachments are stored under the new id.
            PersistWorkOrder(dbSession, incident);
            // Running the registered write inserts the row and sets incident.Id, which the reply
            // text and the file paths below need.
            dbSession.SaveChanges();

            // The status message is queued before any file is written, so a refused one leaves
            // no file behind.
            string cultureName = dbSession.Credentials.CultureName;
            // The reply starts with a styled paragraph of labelled lines, then a rule, then the
            // original body.
            StringBuilder status = new StringBuilder();

            // Each line ends in a break except the last, which the closing paragraph tag follows.
            string lineFormat = "<b>{0}:</b> {1}<br/>";

            status.AppendFormat("<p style=\"{0}\">", StatusMessageStyle);
            // The status text is a localized format string with the new incident id filled in.
            AppendLabelledLine(status, lineFormat, cultureName, "EmailRequestStatusLabel", String.Format(LocalizedStrings.GetString("EmailRequestStatus", cultureName), incident.Id));
            AppendLabelledLine(status, lineFormat, cultureName, "EmailRequestType", incident.Type?.Name);
            AppendLabelledLine(status, lineFormat, cultureName, "EmailRequestCategory", incident.Category?.Name);
            AppendLabelledLine(status, lineFormat, cultureName, "EmailRequestRequestor", incident.Requestor.Name);
            AppendLabelledLine(status, "<b>{0}:</b> {1}", cultureName, "EmailRequestTechnician", incident.AssignedTechnician?.Name);
            status.Append("</p><hr />").Append(message.Body);

            // Sent from the configured notification address to the sender, with the localized
            // subject format wrapped around the original subject.
            Email.Send(dbSession,
                       Administration.Administration.ConfigurationManager.EmailNotificationConfiguration.FromAddress,
                       message.FromAddress.Address,
                       String.Format(LocalizedStrings.GetString("EmailRequestSubject", cultureName), message.Subject),
                       HtmlDecorator.WrapInHtml(status.ToString()));

            // Each file is stored under the new id, then recorded with Id 0 so that the next write
            // inserts its row.
            foreach (Attachment attachment in message.Attachments)
            {
                AddWorkOrderAttachment(dbSession, incident.Id, attachment.FileName, new FileContent(attachment.FileData));
                incident.Attachments.Add(new WorkOrderAttachment
                {
                    Name = attachment.FileName,
                    Size = attachment.FileData.Length,
                    CreatedBy = principalName,
                    CreationDate = DateTime.Now,
                    LastModifiedBy = principalName,
                    LastModifiedDate = DateTime.Now
                });
            }

            // Registers the attachment rows. This method does not call SaveChanges again, so the
            // caller's save writes them.
            PersistWorkOrder(dbSession, incident);
        }

        /// <summary>
        /// Returns labelled lines of the message's sender, recipients, subject, date and
        /// attachment names, then its body, with labels in the session's culture.
        /// </summary>
        public string BuildLocalizedEmailSummary(DBSession dbSession, Message message)
        {
            // The session's culture sets the labels and the date format.
            string cultureName = dbSession.Credentials.CultureName;
            StringBuilder summary = new StringBuilder();
            // Plain text, one labelled line per item, each ending in Environment.NewLine.
            string lineFormat = "{0}: {1}" + Environment.NewLine;

            AppendLabelledLine(summary, lineFormat, cultureName, "EmailSummaryFrom", FormatAddress(message.FromAddress));
            // Entries are formatted as "Name <address>" and joined with "; ". An empty list leaves
            // the value empty after the label.
            AppendLabelledLine(summary, lineFormat, cultureName, "EmailSummaryTo", String.Join(AddressSeparator + " ", message.ToAddresses.Select(FormatAddress)));
            AppendLabelledLine(summary, lineFormat, cultureName, "EmailSummaryCc", String.Join(AddressSeparator + " ", message.CcAddresses.Select(FormatAddress)));
            AppendLabelledLine(summary, lineFormat, cultureName, "EmailSummarySubject", message.Subject);
            // The date is formatted in the session's culture, not the current thread's.
            AppendLabelledLine(summary, lineFormat, cultureName, "EmailSummaryDate", message.CreateDate.ToString(CultureInfo.GetCultureInfo(cultureName)));
            AppendLabelledLine(summary, lineFormat, cultureName, "EmailSummaryAttachments", String.Join(AddressSeparator + " ", message.Attachments.Select(attachment => attachment.FileName)));
            // A blank line separates the labelled lines from the body.
            summary.AppendLine().Append(message.Body);

            return summary.ToString();
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases nothing: the database session belongs to the caller.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

        #region Private Methods

        private static void AppendLabelledLine(StringBuilder text, string format, string cultureName, string labelName, string value)
        {
            // The format's {0} receives the localized label and {1} the value; String.Format
            // prints a null value as empty.
            text.AppendFormat(format, LocalizedStrings.GetString(labelName, cultureName), value);
        }

        private static string FormatAddress(MessageAddress address)
        {
            return String.Format("{0} <{1}>", address.DisplayName, address.Address);
        }

        private static FileContent ReadFile(DBSession dbSession, string repository, int id, string attachmentName)
        {
            using (FileStorage fileStorage = FileStorageFactory.GetInstance(dbSession.Credentials))
            {
                // The FileStorage is disposed after the read returns.
                return fileStorage.Read(repository, FileStoragePath.GetFileStoragePath(id, attachmentName));
            }
        }

        /// <summary>
        /// Returns the first row (by Id) whose non-empty criteria all equal the values, ignoring
        /// case; null when none does.
        /// </summary>
        private static Dictionary<string, object> FindFirstMatch(DBSession dbSession, string table, string[] criteria, params string[] values)
        {
            // Loads every row of the table in Id order and filters in memory. The table name is
            // concatenated into the SQL; only the constant names used in this class are passed.
            // For example, a rule with only Category set to "Printer" matches any work order whose
            // category is "printer", whatever its other values are.
            return dbSession.Query("SELECT * FROM " + table + " ORDER BY Id")
                            .FirstOrDefault(row => Enumerable.Range(0, criteria.Length)
                                                             .All(index => ValueUtility.IsEmptyOrNullString((string)row[criteria[index]]) ||
                                                                           String.Equals((string)row[criteria[index]], values[index], StringComparison.OrdinalIgnoreCase)));
        }

        private static List<WorkOrderStatus> GetWorkOrderStatuses(DBSession dbSession)
        {
            // Ordered by Id, so "first" in every caller means the lowest Id.
            return dbSession.Query("SELECT Id, Name, IsClosed FROM WorkOrderStatus ORDER BY Id")
                            .Select(row => new WorkOrderStatus { Id = Convert.ToInt32(row["Id"]), LocalizedName = (string)row["Name"], IsClosed = Convert.ToBoolean(row["IsClosed"]) })
                            .ToList();
        }

        private static DateTime? ToDateTime(object value)
        {
            // Stored dates are parsed as invariant-culture text, and null stays null.
            return value == null ? (DateTime?)null : DateTime.Parse((string)value, CultureInfo.InvariantCulture);
        }

        private static int? ToInt32(object value)
        {
            return value == null ? (int?)null : Convert.ToInt32(value);
        }

        private static T ToInfo<T>(object name, Func<string, T> create) where T : class
        {
            // A null column gives a null info instead of one with a null name.
            return name == null ? null : create((string)name);
        }

        private WorkOrder ReadWorkOrder(DBSession dbSession, Dictionary<string, object> row)
        {
            int workOrderId = Convert.ToInt32(row["Id"]);
            // Kind holds the class name that GetWorkOrderValues writes. Assignment gets its parent
            // id; every other value becomes an Incident.
            WorkOrder workOrder = (string)row["Kind"] == nameof(Assignment) ? new Assignment { ParentIncidentId = ToInt32(row["ParentIncidentId"]) } : new Incident();
            // Department, number and location are stored on the first invoice line item, the one
            // GetWorkOrderValues reads.
            InvoiceLineItem lineItem = workOrder.Invoice.LineItems[0];

            workOrder.Id = workOrderId;
            // Throws ObjectNotFoundException when the stored status id no longer exists.
            workOrder.Status = GetWorkOrderStatus(dbSession, Convert.ToInt32(row["StatusId"]));
            workOrder.Summary = (string)row["Summary"];
            workOrder.Type = ToInfo(row["Type"], name => new WorkOrderTypeInfo(name));
            workOrder.SubType = ToInfo(row["SubType"], name => new WorkOrderTypeInfo(name));
            workOrder.Category = ToInfo(row["Category"], name => new WorkOrderTypeInfo(name));
            workOrder.Priority = ToInfo(row["Priority"], name => new PriorityInfo(name));
            workOrder.AssignedTechnician = ToInfo(row["AssignedTechnician"], name => new TechnicianInfo(name));

            using (Administration.Administration administration = Administration.AdministrationFactory.GetInstance(dbSession.Credentials))
            {
                // A null RequestorUserId gives a null user, and an id without a user row throws
                // ObjectNotFoundException.
                workOrder.Requestor.User = administration.GetUser(dbSession, ToInt32(row["RequestorUserId"]));
            }

            workOrder.Requestor.Name = (string)row["RequestorName"];
            workOrder.Requestor.ReplyBack.Address = (string)row["RequestorReplyBackAddress"];
            workOrder.Requestor.Phone.Number = (string)row["RequestorPhoneNumber"];
            workOrder.Requestor.Phone.Extension = (string)row["RequestorPhoneExtension"];
            workOrder.Requestor.EnteredDate = ToDateTime(row["RequestorEnteredDate"]);
            workOrder.AssetId = ToInt32(row["AssetId"]);
            lineItem.Department = ToInfo(row["InvoiceDepartment"], name => new DepartmentInfo(name));
            lineItem.DepartmentNumber = ToInfo(row["InvoiceDepartmentNumber"], number => new DepartmentNumberInfo(number));
            lineItem.Location = ToInfo(row["InvoiceLocation"], name => new LocationInfo(name));
            workOrder.PolicyDueDate = ToDateTime(row["PolicyDueDate"]);
            workOrder.PolicyPendingDueAlarmDate = ToDateTime(row["PolicyPendingDueAlarmDate"]);
            workOrder.PolicyOverdueAlarmDate = ToDateTime(row["PolicyOverdueAlarmDate"]);
            workOrder.ExpectedCompletionDate = ToDateTime(row["ExpectedCompletionDate"]);
            workOrder.ExpectedCompletionPendingDueAlarmDate = ToDateTime(row["ExpectedCompletionPendingDueAlarmDate"]);
            workOrder.ExpectedCompletionOverdueAlarmDate = ToDateTime(row["ExpectedCompletionOverdueAlarmDate"]);
            workOrder.AssignedDate = ToDateTime(row["AssignedDate"]);
            workOrder.EnteredCompletionDate = ToDateTime(row["EnteredCompletionDate"]);
            workOrder.WorkOrderLifecyclePolicyName = (string)row["WorkOrderLifecyclePolicyName"];
            workOrder.SLAName = (string)row["SLAName"];
            workOrder.CreatedBy = ToInfo(row["CreatedBy"], name => new TechnicianInfo(name));
            workOrder.CreatedDate = ToDateTime(row["CreatedDate"]);
            workOrder.LastModifiedBy = ToInfo(row["LastModifiedBy"], name => new TechnicianInfo(name));
            workOrder.LastModifiedDate = ToDateTime(row["LastModifiedDate"]);
            workOrder.CompletedStatusBy = ToInfo(row["CompletedStatusBy"], name => new TechnicianInfo(name));
            workOrder.CompletedStatusDate = ToDateTime(row["CompletedStatusDate"]);
            workOrder.CompletedElapsedTimespan = (string)row["CompletedElapsedTimespan"];
            workOrder.NotificationCcAddress = (string)row["NotificationCcAddress"];
            // Read from the row fetched after the lock attempt in GetWorkOrder.
            workOrder.LockedBy = (string)row["LockedBy"];

            // Notes are added in Id order, so every note list keeps the order in which the notes
            // were inserted.
            foreach (Dictionary<string, object> noteRow in dbSession.Query("SELECT * FROM WorkOrderNote WHERE WorkOrderId = @p0 ORDER BY Id", workOrderId))
            {
                ReadNote(workOrder, noteRow);
            }

            // The loaded attachments carry their row Ids, so WriteWorkOrder does not insert them
            // again.
            workOrder.Attachments.AddRange(dbSession.Query("SELECT * FROM WorkOrderAttachment WHERE WorkOrderId = @p0 ORDER BY Id", workOrderId)
                                                    .Select(attachmentRow => new WorkOrderAttachment
                                                    {
                                                        Id = Convert.ToInt32(attachmentRow["Id"]),
                                                        Name = (string)attachmentRow["Name"],
                                                        Size = Convert.ToInt32(attachmentRow["Size"]),
                                                        CreatedBy = (string)attachmentRow["CreatedBy"],
                                                        CreationDate = ToDateTime(attachmentRow["CreationDate"]).Value,
                                                        LastModifiedBy = (string)attachmentRow["LastModifiedBy"],
                                                        LastModifiedDate = ToDateTime(attachmentRow["LastModifiedDate"]).Value
                                                    }));

            // Only non-null fields have rows, since WriteWorkOrder skips nulls.
            foreach (Dictionary<string, object> fieldRow in dbSession.Query("SELECT FieldType, Position, Value FROM WorkOrderUserDefinedField WHERE WorkOrderId = @p0", workOrderId))
            {
                // FieldType is stored as the enum name that WriteWorkOrder writes.
                UserDefinedFieldType fieldType = Enum.Parse<UserDefinedFieldType>((string)fieldRow["FieldType"]);
                object value = fieldRow["Value"];

                // Types other than these three keep the value exactly as it was read.
                switch (fieldType)
                {
                    case UserDefinedFieldType.DateTime:
                        value = ToDateTime(value);
                        break;
                    case UserDefinedFieldType.Double:
                        value = Convert.ToDouble(value);
                        break;
                    case UserDefinedFieldType.Integer:
                        value = Convert.ToInt32(value);
                        break;
                }

                // Position is the field's index within the array for its type, as WriteWorkOrder
                // loops over it.
                workOrder.UserDefinedFields[fieldType][Convert.ToInt32(fieldRow["Position"])].Value = value;
            }

            return workOrder;
        }

        /// <summary>
        /// Adds the stored note to every list that its kind belongs to.
        /// </summary>
        private static void ReadNote(WorkOrder workOrder, Dictionary<string, object> row)
        {
            string createdBy = (string)row["CreatedBy"];
            WorkOrderNote note;

            // Kind is the note's class name, written by WriteWorkOrder.
            switch ((string)row["Kind"])
            {
                case nameof(IssueDescriptionWorkOrderNote):
                    IssueDescriptionWorkOrderNote issueDescriptionNote = new IssueDescriptionWorkOrderNote(createdBy);
                    workOrder.IssueDescriptionNotes.Add(issueDescriptionNote);
                    // The same object goes into two lists, so an issue description note also
                    // appears among the combined notes.
                    workOrder.IssueDescriptionAndTechnicianNotes.Add(issueDescriptionNote);
                    note = issueDescriptionNote;
                    break;
                case nameof(TechnicianWorkOrderNote):
                    TechnicianWorkOrderNote technicianNote = new TechnicianWorkOrderNote(createdBy);
                    workOrder.TechnicianNotes.Add(technicianNote);
                    workOrder.IssueDescriptionAndTechnicianNotes.Add(technicianNote);
                    note = technicianNote;
                    break;
                case nameof(ResolutionWorkOrderNote):
                    ResolutionWorkOrderNote resolutionNote = new ResolutionWorkOrderNote(createdBy);
                    workOrder.ResolutionNotes.Add(resolutionNote);
                    note = resolutionNote;
                    break;
                // Any other kind is read as an e-mail message note, whose State must parse as a
                // MessageNoteState.
                default:
                    EmailMessageWorkOrderNote emailMessageNote = new EmailMessageWorkOrderNote(createdBy, Enum.Parse<MessageNoteState>((string)row["State"]));
                    workOrder.EmailMessageNotes.Add(emailMessageNote);
                    note = emailMessageNote;
                    break;
            }

            // Setting the Id keeps WriteWorkOrder from inserting a loaded note again.
            note.Id = Convert.ToInt32(row["Id"]);
            note.Text = (string)row["Text"];
            note.IsPrivate = Convert.ToBoolean(row["IsPrivate"]);
            note.Category = ToInfo(row["Category"], description => new WorkOrderNoteCategory { LocalizedDescription = description });
            note.CreatedDate = ToDateTime(row["CreatedDate"]).Value;
            note.LastModifiedBy = (string)row["LastModifiedBy"];
            note.LastModifiedDate = ToDateTime(row["LastModifiedDate"]).Value;
        }

        private static object[] GetWorkOrderValues(WorkOrder workOrder)
        {
            // Department, number and location come from the first line item, the one ReadWorkOrder
            // fills.
            InvoiceLineItem lineItem = workOrder.Invoice.LineItems[0];

            // Values are bound as @p0 to @p36 by position, so this order must match
            // WorkOrderColumns. Kind is the class name, and ParentIncidentId is null for anything
            // that is not an Assignment.
            return new object[]
            {
                workOrder.GetType().Name, (workOrder as Assignment)?.ParentIncidentId, workOrder.Status.Id, workOrder.Summary, workOrder.Type?.Name, workOrder.SubType?.Name,
                workOrder.Category?.Name, workOrder.Priority?.Name, workOrder.AssignedTechnician?.Name,
                workOrder.Requestor.User?.Id, workOrder.Requestor.Name, workOrder.Requestor.ReplyBack.Address, workOrder.Requestor.Phone.Number, workOrder.Requestor.Phone.Extension,
                workOrder.Requestor.EnteredDate, workOrder.AssetId, lineItem.Department?.Name, lineItem.DepartmentNumber?.Number, lineItem.Location?.Name,
                workOrder.PolicyDueDate, workOrder.PolicyPendingDueAlarmDate, workOrder.PolicyOverdueAlarmDate, workOrder.ExpectedCompletionDate, workOrder.ExpectedCompletionPendingDueAlarmDate,
                workOrder.ExpectedCompletionOverdueAlarmDate, workOrder.AssignedDate, workOrder.EnteredCompletionDate, workOrder.WorkOrderLifecyclePolicyName, workOrder.SLAName,
                workOrder.CreatedBy?.Name, workOrder.CreatedDate, workOrder.LastModifiedBy?.Name, workOrder.LastModifiedDate, workOrder.CompletedStatusBy?.Name, workOrder.CompletedStatusDate,
                workOrder.CompletedElapsedTimespan, workOrder.NotificationCcAddress
            };
        }

        /// <summary>
        /// Inserts or updates the work order row (an insert sets Id), inserts its new notes and
        /// attachments and rewrites its user-defined fields.
        /// </summary>
        private static void WriteWorkOrder(DBSession dbSession, WorkOrder workOrder)
        {
            object[] values = GetWorkOrderValues(workOrder);

            // An Id of 0 means no row exists yet.
            if (workOrder.Id == 0)
            {
                // For the 37 columns, this builds placeholders @p0 through @p36 in column order.
                string sql = String.Format("INSERT INTO WorkOrder ({0}) VALUES ({1}) RETURNING Id",
                                           String.Join(", ", WorkOrderColumns), String.Join(", ", WorkOrderColumns.Select((column, index) => "@p" + index)));
                // RETURNING Id yields the new row's id, which the note, attachment and field rows
                // below use.
                workOrder.Id = Convert.ToInt32(dbSession.ExecuteScalar(DBCommandType.Write, sql, values));
            }
            else
            {
                // The id is bound to @p37, one past the last column index, and the Append below
                // places it at exactly that position.
                string sql = String.Format("UPDATE WorkOrder SET {0} WHERE Id = @p{1}",
                                           String.Join(", ", WorkOrderColumns.Select((column, index) => column + " = @p" + index)), WorkOrderColumns.Length);
                dbSession.Execute(sql, values.Append(workOrder.Id).ToArray());
            }

            // Only notes with Id 0 are inserted, and each gets its new Id, so writing the work
            // order again does not duplicate them. The list is copied before the loop sets the
            // Ids.
            foreach (WorkOrderNote note in workOrder.GetAllNotes().Where(candidate => candidate.Id == 0).ToList())
            {
                note.Id = Convert.ToInt32(dbSession.ExecuteScalar(DBCommandType.Write,
                    "INSERT INTO WorkOrderNote (WorkOrderId, Kind, Text, IsPrivate, Category, CreatedBy, CreatedDate, LastModifiedBy, LastModifiedDate, State) " +
                    "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9) RETURNING Id",
                    workOrder.Id, note.GetType().Name, note.Text, note.IsPrivate, note.Category?.LocalizedDescription, note.CreatedBy, note.CreatedDate, note.LastModifiedBy,
                    note.LastModifiedDate, (note as EmailMessageWorkOrderNote)?.State.ToString()));
            }

            // Same rule as for notes: only new attachments are inserted, and each receives its Id.
            foreach (WorkOrderAttachment attachment in workOrder.Attachments.Where(candidate => candidate.Id == 0))
            {
                attachment.Id = Convert.ToInt32(dbSession.ExecuteScalar(DBCommandType.Write,
                    "INSERT INTO WorkOrderAttachment (WorkOrderId, Name, Size, CreatedBy, CreationDate, LastModifiedBy, LastModifiedDate) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6) RETURNING Id",
                    workOrder.Id, attachment.Name, attachment.Size, attachment.CreatedBy, attachment.CreationDate, attachment.LastModifiedBy, attachment.LastModifiedDate));
            }

            // User-defined fields are deleted and rewritten in full on every write.
            dbSession.Execute("DELETE FROM WorkOrderUserDefinedField WHERE WorkOrderId = @p0", workOrder.Id);

            foreach (KeyValuePair<UserDefinedFieldType, UserDefinedField[]> fields in workOrder.UserDefinedFields)
            {
                for (int position = 0; position < fields.Value.Length; position++)
                {
                    // A null value writes no row, so clearing a field removes it from the store.
                    if (fields.Value[position].Value != null)
                    {
                        dbSession.Execute("INSERT INTO WorkOrderUserDefinedField (WorkOrderId, FieldType, Position, Value) VALUES (@p0, @p1, @p2, @p3)",
                                          workOrder.Id, fields.Key.ToString(), position, fields.Value[position].Value);
                    }
                }
            }
        }

        #endregion
    }
}
