/*
 * Tests the work-order operations of the interop entry point against the database. These cover
 * creating incidents and assignments from wrappers, reading them back, locking and updating,
 * status changes, closing, notes, attachments, solutions and sender e-mail checks. Each test logs
 * in, builds work orders through the wrapper factory, then checks both the wrapper read back by
 * GetWorkOrder and the WorkOrder rows through Execute. Failures are compared by the code that
 * ErrorCodeOf takes from the thrown exception's message through GetErrorInfo.
 * LoginSecondTechnician supplies a competing session for the locking tests.
 */
using System;
using System.IO;

using Xunit;

namespace TrackIt.Business.COMInterop.Tests
{
    public class WorkOrderTests : InteropTestBase
    {
        [Fact]
        public void CreateIncidentStoresEveryWrapperFieldAndGetWorkOrderReturnsThem()
        {
            Login();
            // The time includes seconds, so the date fields must round-trip down to the second.
            DateTime day = new DateTime(2026, 3, 2, 9, 30, 15);
            int userId = AddUser("Jane Doe", "jdoe@example.com");
            // Every settable field of an unsaved incident is filled, so the read-back checks the
            // whole mapping.
            IWorkOrderWrapper wrapper = Interop.GetWorkOrderWrapperFactory().CreateIncidentWrapper();
            wrapper.Summary = "Printer jammed";
            wrapper.Type = "Hardware";
            wrapper.SubType = "Printer";
            wrapper.Category = "Jam";
            wrapper.Priority = "High";
            // RequestorId must name an existing user, which is why AddUser runs first; an unknown
            // id is rejected, as a later test shows.
            wrapper.RequestorId = userId;
            wrapper.RequestorName = "Jane";
            wrapper.RequestorReplyBackAddres = "reply@example.com";
            wrapper.RequestorPhoneNumber = "555-0100";
            wrapper.RequestorPhoneExtension = "42";
            wrapper.ReqestorEnteredDate = day;
            wrapper.AssetId = 7;
            wrapper.InvoiceDepartment = "IT";
            wrapper.InvoiceDepartmentNumber = "D-1";
            wrapper.InvoiceLocation = "HQ";
            wrapper.ExpectedCompletionDate = day.AddDays(1);
            wrapper.ExpectedCompletionPendingDueAlarmDate = day.AddDays(2);
            wrapper.ExpectedCompletionOverdueAlarmDate = day.AddDays(3);
            wrapper.AssignedDate = day.AddDays(4);
            wrapper.AssignedTechnician = TechnicianName;
            wrapper.UDFDate1 = day.AddDays(5);
            wrapper.UDFDate4 = day.AddDays(6);
            wrapper.UDFDouble1 = 2.5;
            wrapper.UDFInteger1 = 12;
            wrapper.UDFLookup1 = "l1";
            wrapper.UDFLookup8 = "l8";
            wrapper.UDFString1 = "s1";
            wrapper.UDFString6 = "42";
            // The description argument becomes the first issue-description note. The attachment
            // bytes go in as a COM array.
            int id = Interop.CreateWorkOrder(wrapper, "It is jammed", "a.txt", ToComArray(new byte[] { 1, 2, 3 }));
            wrapper.Dispose();

            // The returned id must be the one stored on the row.
            Assert.Equal((long)id, Execute("SELECT Id FROM WorkOrder WHERE Summary = 'Printer jammed'"));
            // The false argument reads without taking the lock.
            IWorkOrderWrapper read = Interop.GetWorkOrder(id, false);
            Assert.True(read.IsIncident);
            Assert.Equal(
                new object[] { "Printer jammed", "Hardware", "Printer", "Jam", "High", userId, "Jane", "reply@example.com", "555-0100", "42", day, 7, "IT", "D-1", "HQ" },
                new object[] { read.Summary, read.Type, read.SubType, read.Category, read.Priority, read.RequestorId, read.RequestorName, read.RequestorReplyBackAddres,
                               read.RequestorPhoneNumber, read.RequestorPhoneExtension, read.ReqestorEnteredDate, read.AssetId, read.InvoiceDepartment,
                               read.InvoiceDepartmentNumber, read.InvoiceLocation });
            Assert.Equal(
                new object[] { day.AddDays(1), day.AddDays(2), day.AddDays(3), day.AddDays(4), TechnicianName, day.AddDays(5), day.AddDays(6), 2.5, 12, "l1", "l8", "s1", "42" },
                new object[] { read.ExpectedCompletionDate, read.ExpectedCompletionPendingDueAlarmDate, read.ExpectedCompletionOverdueAlarmDate, read.AssignedDate,
                               read.AssignedTechnician, read.UDFDate1, read.UDFDate4, read.UDFDouble1, read.UDFInteger1, read.UDFLookup1, read.UDFLookup8,
                               read.UDFString1, read.UDFString6 });
            // A new incident starts at status 1, Open, with the logged-in technician as both
            // creator and last modifier.
            Assert.Equal(new object[] { 1, "Open", TechnicianName, TechnicianName }, new object[] { read.StatusId, read.StatusLocalizedName, read.CreatedBy, read.LastModifiedBy });
            Assert.False(read.IsDateTimeNull(read.CreatedDate));
            Assert.Equal("It is jammed", read.Description);
            // The description was stored as one public note by the technician.
            Assert.Equal(new[] { "It is jammed:False:" + TechnicianName }, Notes(read.IssueDescriptionNotes));
            // 3 is the attachment's byte count.
            Assert.Equal(new[] { "a.txt:3" }, Attachments(read.AttachmentInfos));
            read.Dispose();
        }

        [Fact]
        public void UnsetFieldsReadBackAsNullPlaceholders()
        {
            Login();
            IWorkOrderWrapper read = Interop.GetWorkOrder(CreateIncident("Bare"), false);

            // Unset dates, doubles and integers are not null but placeholder values recognized by
            // the IsDateTimeNull, IsDoubleNull and IsIntegerNull checks. Strings differ:
            // UDFString1 is null while Resolution is empty and TechnicianNotes is an empty array.
            Assert.All(new[] { read.UDFDate1, read.UDFDate2, read.UDFDate3, read.UDFDate4, read.ReqestorEnteredDate, read.ExpectedCompletionDate, read.CompletedStatusDate },
                       date => Assert.True(read.IsDateTimeNull(date)));
            Assert.True(read.IsDoubleNull(read.UDFDouble1));
            Assert.All(new[] { read.UDFInteger1, read.AssetId, read.RequestorId }, value => Assert.True(read.IsIntegerNull(value)));
            Assert.Null(read.UDFString1);
            Assert.Equal("", read.Resolution);
            Assert.Empty(read.TechnicianNotes);
            read.Dispose();
        }

        [Fact]
        public void FailedCreationRollsTheWorkOrderBack()
        {
            Login();
            IWorkOrderWrapper wrapper = Interop.GetWorkOrderWrapperFactory().CreateIncidentWrapper();
            wrapper.Summary = "Broken";

            // The second element is an int, not a byte: the attachment fails after the insert.
            Assert.Equal("1", ErrorCodeOf(() => Interop.CreateWorkOrder(wrapper, "desc", "a.txt", new object[] { (byte)1, 2 })));

            // The insert did run and gave the wrapper an Id, yet that work order no longer exists.
            Assert.NotEqual(0, wrapper.Id);
            Assert.False(Interop.IsExistingWorkorder(wrapper.Id));
            // Adding the two counts checks that both the work order and its description note were
            // rolled back.
            Assert.Equal(0L, Execute("SELECT (SELECT COUNT(*) FROM WorkOrder) + (SELECT COUNT(*) FROM WorkOrderNote)"));
            wrapper.Dispose();
        }

        [Fact]
        public void UnknownWorkOrderFailsAsNotFound()
        {
            Login();

            // A missing id gives code 2 whether or not a lock is asked for. IsExistingWorkorder
            // answers false instead of throwing.
            Assert.Equal("2", ErrorCodeOf(() => Interop.GetWorkOrder(99, false)));
            Assert.Equal("2", ErrorCodeOf(() => Interop.GetWorkOrder(99, true)));
            Assert.False(Interop.IsExistingWorkorder(99));
        }

        [Fact]
        public void LockHeldByAnotherSessionFailsWithTheHoldersName()
        {
            Login();
            int id = CreateIncident("Locked");
            // Reading with true takes the lock and records the holder in LockedBy.
            IWorkOrderWrapper mine = Interop.GetWorkOrder(id, true);
            Assert.Equal(TechnicianName, Execute("SELECT LockedBy FROM WorkOrder WHERE Id = @p0", id));
            COMBusinessInterop other = LoginSecondTechnician();

            // The competing session is refused with code 200 and a message naming the holder.
            COMBusinessInteropException exception = Assert.Throws<COMBusinessInteropException>(() => other.GetWorkOrder(id, true));
            IErrorInfo error = other.GetErrorInfo(exception.Message);
            Assert.Equal("200", error.ErrorCode);
            Assert.Contains(TechnicianName, error.Message);

            // Every locking call of the other session fails; unlocked reads and notes work.
            Assert.Equal("200", ErrorCodeOf(() => other.CloseIncident(id, null)));
            // The three-argument note overload fails on the lock here, while the four-argument
            // call below, with false last, succeeds.
            Assert.Equal("200", ErrorCodeOf(() => other.AddTechnicianWorkOrderNote(id, "locked out", false)));
            Assert.Equal("200", ErrorCodeOf(() => other.AddWorkOrderAttachment(id, "a.txt", ToComArray(new byte[] { 1 }))));
            other.AddTechnicianWorkOrderNote(id, "unlocked", false, false);
            Assert.Equal("Locked", other.GetWorkOrder(id, false).Summary);

            // The holder may lock again, and closing releases the lock.
            Interop.GetWorkOrder(id, true).Dispose();
            // Closing by the holder releases the lock, so the other session can now take it.
            Interop.CloseIncident(id, null);
            other.GetWorkOrder(id, true).Dispose();
            mine.Dispose();
        }

        [Fact]
        public void UpdateWorkOrderStoresChangesAndReleasesTheLock()
        {
            Login();
            int userId = AddUser("Jane Doe", "jdoe@example.com");
            int id = CreateIncident("Old");
            IWorkOrderWrapper wrapper = Interop.GetWorkOrder(id, true);
            wrapper.Summary = "New";
            wrapper.PolicyDueDate = new DateTime(2026, 5, 1);
            wrapper.UDFString3 = "u3";
            wrapper.RequestorId = userId;
            // The status is looked up by localized name: Pending is not accepted here, while
            // cLOSED matches Closed regardless of case.
            Assert.False(wrapper.TrySetStatusByLocalizedName("Pending"));
            Assert.True(wrapper.TrySetStatusByLocalizedName("cLOSED"));
            // Saving also releases the lock, which the next check confirms by finding both
            // LockToken and LockedBy empty.
            Interop.UpdateWorkOrder(wrapper);
            wrapper.Dispose();

            Assert.Equal(1L, Execute("SELECT LockToken IS NULL AND LockedBy IS NULL FROM WorkOrder WHERE Id = @p0", id));
            IWorkOrderWrapper read = Interop.GetWorkOrder(id, false);
            // Status 2 reads back as Closed.
            Assert.Equal(new object[] { "New", new DateTime(2026, 5, 1), "u3", userId, 2, "Closed" },
                         new object[] { read.Summary, read.PolicyDueDate, read.UDFString3, read.RequestorId, read.StatusId, read.StatusLocalizedName });
            Assert.True(Interop.IsWorkorderClosed(id));
            read.Dispose();
        }

        [Fact]
        public void StatusIdClosesAndReopensRecordingCompletion()
        {
            Login();
            int id = CreateIncident("Status");
            IWorkOrderWrapper wrapper = Interop.GetWorkOrder(id, false);

            // Setting StatusId to 2 fills the completion fields on the wrapper at once, before any
            // update. CompletedStatusBy holds the technician's display name here, not the login
            // name that CloseIncident records.
            wrapper.StatusId = 2;
            Assert.Equal("Closed", wrapper.StatusLocalizedName);
            Assert.Equal("John Smith", wrapper.CompletedStatusBy);
            Assert.False(wrapper.IsDateTimeNull(wrapper.CompletedStatusDate));
            Assert.False(wrapper.IsDateTimeNull(wrapper.EnteredCompletionDate));
            Assert.NotNull(wrapper.CompletedElapsedTimespan);
            Interop.UpdateWorkOrder(wrapper);
            Assert.True(Interop.IsWorkorderClosed(id));

            // Reopening with status 1 and saving clears all four completion columns.
            wrapper.StatusId = 1;
            Interop.UpdateWorkOrder(wrapper);
            Assert.Equal(1L, Execute("SELECT StatusId = 1 AND CompletedStatusBy IS NULL AND CompletedStatusDate IS NULL AND EnteredCompletionDate IS NULL " +
                                     "AND CompletedElapsedTimespan IS NULL FROM WorkOrder WHERE Id = @p0", id));
            // An unknown status id throws code 2 from the setter itself.
            Assert.Equal("2", ErrorCodeOf(() => wrapper.StatusId = 9));
            wrapper.Dispose();
        }

        [Fact]
        public void RequestorIdRejectsUnknownUsersAndClearsWithTheNullInteger()
        {
            Login();
            int userId = AddUser("Jane Doe", "jdoe@example.com");
            IWorkOrderWrapper wrapper = Interop.GetWorkOrder(Create(w => w.RequestorId = userId), false);

            // userId + 1 names no user, so the setter throws code 2 and keeps the previous value.
            Assert.Equal("2", ErrorCodeOf(() => wrapper.RequestorId = userId + 1));
            Assert.Equal(userId, wrapper.RequestorId);
            // The integer placeholder from GetNullInteger clears the requestor, which is saved as
            // a NULL RequestorUserId.
            wrapper.RequestorId = wrapper.GetNullInteger();
            Interop.UpdateWorkOrder(wrapper);
            Assert.Equal(1L, Execute("SELECT RequestorUserId IS NULL FROM WorkOrder WHERE Id = @p0", wrapper.Id));
            wrapper.Dispose();
        }

        [Fact]
        public void CloseIncidentWithOrWithoutResolutionNoteClosesIt()
        {
            Login();
            int withNote = CreateIncident("With note");
            int withoutNote = CreateIncident("Without note");
            Assert.False(Interop.IsWorkorderClosed(withNote));

            // With a note, the text becomes both the Resolution and a public resolution note. With
            // null, no resolution note is added.
            Interop.CloseIncident(withNote, "Replaced toner");
            Interop.CloseIncident(withoutNote, null);

            Assert.True(Interop.IsWorkorderClosed(withNote));
            Assert.True(Interop.IsWorkorderClosed(withoutNote));
            IWorkOrderWrapper read = Interop.GetWorkOrder(withNote, false);
            Assert.Equal("Replaced toner", read.Resolution);
            Assert.Equal(new[] { "Replaced toner:False:" + TechnicianName }, Notes(read.ResolutionNotes));
            Assert.Equal(TechnicianName, read.CompletedStatusBy);
            Assert.False(read.IsDateTimeNull(read.EnteredCompletionDate));
            read.Dispose();
            Assert.Empty(Interop.GetWorkOrder(withoutNote, false).ResolutionNotes);
            // Neither close leaves a work order locked.
            Assert.Equal(0L, Execute("SELECT COUNT(*) FROM WorkOrder WHERE LockToken IS NOT NULL"));
        }

        [Fact]
        public void CloseAssignmentClosesTheParentIncidentOnlyWhenAsked()
        {
            Login();
            int parent = CreateIncident("Parent");
            // Passing the parent id makes Create build assignments, and each row records its Kind
            // and parent.
            int first = Create(w => w.Summary = "First", parent);
            int second = Create(w => w.Summary = "Second", parent);
            Assert.Equal("Assignment," + parent, Execute("SELECT Kind || ',' || ParentIncidentId FROM WorkOrder WHERE Id = @p0", first));

            // With false, the parent stays open even after one of its assignments closes.
            Interop.CloseAssignment(first, "Done", false);
            Assert.True(Interop.IsWorkorderClosed(first));
            Assert.False(Interop.IsWorkorderClosed(parent));

            // With true, the parent incident is closed as well. A null resolution is allowed.
            Interop.CloseAssignment(second, null, true);
            Assert.True(Interop.IsWorkorderClosed(second));
            Assert.True(Interop.IsWorkorderClosed(parent));
        }

        [Fact]
        public void NotesOfEachKindAreAddedThroughBothOverloads()
        {
            Login();
            // The second CreateIncident argument becomes the first issue-description note.
            int id = CreateIncident("Notes", "first");

            // For issue-description and technician notes, the third argument is the private flag,
            // as the read-back shows: third and private are private, second and public are not.
            Interop.AddIssueDescriptionWorkOrderNote(id, "second", false);
            Interop.AddIssueDescriptionWorkOrderNote(id, "third", true, false);
            Interop.AddTechnicianWorkOrderNote(id, "private", true);
            Interop.AddTechnicianWorkOrderNote(id, "public", false, false);
            Interop.AddResolutionWorkOrderNote(id, "fixed");
            Interop.AddResolutionWorkOrderNote(id, "really", false);

            IWorkOrderWrapper read = Interop.GetWorkOrder(id, false);
            string by = ":" + TechnicianName;
            Assert.Equal(new[] { "first:False" + by, "second:False" + by, "third:True" + by }, Notes(read.IssueDescriptionNotes));
            Assert.Equal(new[] { "private:True" + by, "public:False" + by }, Notes(read.TechnicianNotes));
            Assert.Equal(new[] { "fixed:False" + by, "really:False" + by }, Notes(read.ResolutionNotes));
            // Description and Resolution are their note texts in order, joined with
            // Environment.NewLine.
            Assert.Equal(String.Join(Environment.NewLine, "first", "second", "third"), read.Description);
            Assert.Equal(String.Join(Environment.NewLine, "fixed", "really"), read.Resolution);
            // None of the note calls leaves the work order locked.
            Assert.Equal(1L, Execute("SELECT LockToken IS NULL FROM WorkOrder WHERE Id = @p0", id));
            read.Dispose();
        }

        [Fact]
        public void AddedAttachmentReturnsTheSameBytes()
        {
            Login();
            int id = CreateIncident("Attachments");
            byte[] bytes = { 0, 255, 7, 9 };

            Interop.AddWorkOrderAttachment(id, "log.bin", ToComArray(bytes));
            Interop.AddWorkOrderAttachment(id, "b.txt", ToComArray(new byte[] { 1 }), false);

            // The stored bytes come back unchanged, including 0 and 255.
            Assert.Equal(bytes, (byte[])Interop.GetWorkOrderAttachment(id, "log.bin"));
            // Attachments are listed in insertion order, with sizes in bytes.
            Assert.Equal(new[] { "log.bin:4", "b.txt:1" }, Attachments(Interop.GetWorkOrder(id, false).AttachmentInfos));
            Assert.Equal(1L, Execute("SELECT LockToken IS NULL FROM WorkOrder WHERE Id = @p0", id));
            // A name with no stored attachment gives code 2.
            Assert.Equal("2", ErrorCodeOf(() => Interop.GetWorkOrderAttachment(id, "missing.txt")));
        }

        [Fact]
        public void AttachmentNamesCannotReachOutsideTheStorageFolder()
        {
            Login();
            int id = CreateIncident("Escape");
            string outside = Path.Combine(Folder, "outside.txt");
            File.WriteAllBytes(outside, new byte[] { 1, 2 });

            // Reading is refused both for an absolute path and for a relative one that climbs out
            // with "..".
            Assert.Throws<COMBusinessInteropException>(() => Interop.GetWorkOrderAttachment(id, outside));
            Assert.Throws<COMBusinessInteropException>(() => Interop.GetWorkOrderAttachment(id, Path.Combine("..", "..", "..", "outside.txt")));
            // Writing may throw or not. The assertion below only requires that no file appears
            // outside the storage folder.
            try
            {
                Interop.AddWorkOrderAttachment(id, Path.Combine("..", "..", "..", "written.txt"), ToComArray(new byte[] { 3 }));
            }
            catch (COMBusinessInteropException)
            {
            }

            Assert.False(File.Exists(Path.Combine(Folder, "written.txt")));
        }

        [Fact]
        public void GetSolutionListsItsAttachmentsAndReturnsStoredFiles()
        {
            Login();
            // A solution row is inserted directly, together with two attachment rows. Only fix.txt
            // gets a file, placed under SolutionRepository and the solution id inside
            // StorageFolder.
            int solutionId = Convert.ToInt32(Execute("INSERT INTO Solution DEFAULT VALUES RETURNING Id"));
            Execute("INSERT INTO SolutionAttachment (SolutionId, Name, Size) VALUES (@p0, 'fix.txt', 3), (@p0, 'b.png', 2)", solutionId);
            string path = Path.Combine(StorageFolder, "SolutionRepository", solutionId.ToString(), "fix.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new byte[] { 4, 5, 6 });

            // The listing comes from the rows, so b.png is listed even though it has no file.
            Assert.Equal(new[] { "fix.txt:3", "b.png:2" }, Attachments(Interop.GetSolution(solutionId, false).AttachmentInfos));
            Assert.Equal(new byte[] { 4, 5, 6 }, (byte[])Interop.GetSolutionAttachment(solutionId, "fix.txt"));
            // Asking for the solution with true fails with code 1.
            Assert.Equal("1", ErrorCodeOf(() => Interop.GetSolution(solutionId, true)));
            Assert.Equal("2", ErrorCodeOf(() => Interop.GetSolution(solutionId + 1, false)));
            // b.png has a row but no file, which gives code 2.
            Assert.Equal("2", ErrorCodeOf(() => Interop.GetSolutionAttachment(solutionId, "b.png")));
        }

        [Fact]
        public void SenderIsValidatedAgainstTheRequestorsAddressIgnoringCase()
        {
            Login();
            int userId = AddUser("Jane Doe", "jdoe@example.com");
            int byUser = Create(w => { w.RequestorId = userId; w.RequestorReplyBackAddres = "reply@example.com"; });
            int byReplyBack = Create(w => w.RequestorReplyBackAddres = "reply@example.com");
            int byNobody = CreateIncident("Anonymous");

            // The comparison ignores case.
            Assert.True(Interop.ValidateSenderEMailForWorkorder(byUser, "JDoe@Example.COM"));
            // The user's address, when there is one, wins over the reply-back address.
            Assert.False(Interop.ValidateSenderEMailForWorkorder(byUser, "reply@example.com"));
            Assert.True(Interop.ValidateSenderEMailForWorkorder(byReplyBack, "REPLY@example.com"));
            Assert.False(Interop.ValidateSenderEMailForWorkorder(byReplyBack, "other@example.com"));
            // With neither a user address nor a reply-back address, even an empty sender is
            // rejected.
            Assert.False(Interop.ValidateSenderEMailForWorkorder(byNobody, ""));
        }

        [Fact]
        public void SenderIsValidatedAgainstTechnicianAndRequestorAsFlagged()
        {
            Login();
            int userId = AddUser("Jane Doe", "jdoe@example.com");
            int id = Create(w => { w.RequestorId = userId; w.AssignedTechnician = TechnicianName; });
            int unassigned = Create(w => w.RequestorId = userId);

            // The third argument allows the requestor's address and the fourth the assigned
            // technician's. Both together allow either, and neither rejects every sender. Case is
            // ignored.
            Assert.True(Interop.ValidateSenderEMailForWorkorder2(id, "JSMITH@example.com", false, true));
            Assert.False(Interop.ValidateSenderEMailForWorkorder2(id, "jsmith@example.com", true, false));
            Assert.True(Interop.ValidateSenderEMailForWorkorder2(id, "jdoe@EXAMPLE.com", true, false));
            Assert.False(Interop.ValidateSenderEMailForWorkorder2(id, "jdoe@example.com", false, true));
            Assert.True(Interop.ValidateSenderEMailForWorkorder2(id, "jdoe@example.com", true, true));
            Assert.True(Interop.ValidateSenderEMailForWorkorder2(id, "jsmith@example.com", true, true));
            Assert.False(Interop.ValidateSenderEMailForWorkorder2(id, "jsmith@example.com", false, false));
            // With no technician assigned, the technician's address matches nothing, even with
            // both flags set.
            Assert.False(Interop.ValidateSenderEMailForWorkorder2(unassigned, "jsmith@example.com", true, true));
        }

        [Fact]
        public void DisposeClosesTheWrapperSession()
        {
            Login();
            int id = CreateIncident("Kept");
            IWorkOrderWrapper read = Interop.GetWorkOrder(id, false);

            read.Dispose();
            // A second Dispose does not throw.
            read.Dispose();

            // After disposal the setter still runs, but saving throws and status lookup returns
            // false, so the row keeps its old summary.
            read.Summary = "Changed";
            Assert.Throws<COMBusinessInteropException>(() => Interop.UpdateWorkOrder(read));
            Assert.False(read.TrySetStatusByLocalizedName("Closed"));
            Assert.Equal("Kept", Execute("SELECT Summary FROM WorkOrder WHERE Id = @p0", id));
        }

        private int AddUser(string name, string emailAddress)
        {
            // The name is also used as the Windows account. RETURNING gives the new Id, and
            // Convert turns the returned object into an int.
            return Convert.ToInt32(Execute("INSERT INTO Users (Name, WindowsAccount, EmailAddress) VALUES (@p0, @p0, @p1) RETURNING Id", name, emailAddress));
        }

        private COMBusinessInterop LoginSecondTechnician()
        {
            // Adds a second technician and logs it in on its own instance, so its session competes
            // with the shared one.
            AddTechnician("mjones", "secret2", "Mary Jones", "mjones@example.com");
            COMBusinessInterop other = new COMBusinessInterop();
            other.OpenTechnicianClientSession("mjones", "secret2", "tests", false);
            return other;
        }

        /// <summary>
        /// Creates an incident, or an assignment of the given parent, with fields set by the caller.
        /// </summary>
        private int Create(Action<IWorkOrderWrapper> setFields, int? parentIncidentId = null)
        {
            IWorkOrderWrapperFactory factory = Interop.GetWorkOrderWrapperFactory();
            IWorkOrderWrapper wrapper = parentIncidentId.HasValue ? factory.CreateAssignmentWrapper(parentIncidentId.Value) : factory.CreateIncidentWrapper();
            setFields(wrapper);
            // The new work order is created with no description and no attachment.
            int id = Interop.CreateWorkOrder(wrapper, null, null, null);
            wrapper.Dispose();
            return id;
        }

        private string ErrorCodeOf(Action action)
        {
            return Interop.GetErrorInfo(Assert.Throws<COMBusinessInteropException>(action).Message).ErrorCode;
        }

        private static string[] Notes(object[] notes)
        {
            // Flattens each note to text:private:creator, so a whole list can be compared in one
            // assertion. For example, the note "first" becomes "first:False:" followed by the
            // technician's login name.
            return Array.ConvertAll(notes, note => ((INoteInfo)note).Text + ":" + ((INoteInfo)note).IsPrivate + ":" + ((INoteInfo)note).CreatedBy);
        }

        private static string[] Attachments(object[] attachments)
        {
            // Flattens each attachment to name:size, such as "a.txt:3" for a three-byte file.
            return Array.ConvertAll(attachments, attachment => ((IAttachmentInfo)attachment).Name + ":" + ((IAttachmentInfo)attachment).Size);
        }
    }
}
