/*
 * Exercises the interop's email calls. SendEmail queues Message rows, and
 * ProcessEmailRequestMessage and ProcessEmailRequestMessage2 turn an incoming mail into an
 * incident plus a queued reply. The localized summaries must store nothing. The system log calls
 * write SystemLog rows, and email notes merge cc addresses on a work order. Incoming-mail tests
 * first insert an EmailRequestPolicy row keyed on the support mailbox, which sets the new
 * incident's type fields. Counts of WorkOrder and Message rows after failing calls show that
 * nothing is left behind.
 */
using System;
using System.Linq;

using Xunit;

namespace TrackIt.Business.COMInterop.Tests
{
    public class EmailTests : InteropTestBase
    {
        /// <summary>
        /// The support mailbox is the address that EmailRequestPolicy rows are keyed on.
        /// </summary>
        private const string Support = "support@example.com";
        /// <summary>
        /// The requester's address; in one test it also matches a Users row.
        /// </summary>
        private const string Jane = "jane@example.com";

        [Fact]
        public void SendEmailQueuesHtmlMessageFromGivenOrConfiguredSender()
        {
            int given = Interop.SendEmail("boss@example.com", "a@example.com", "Hi", "Body");
            // An empty sender falls back to EmailNotificationFromAddress, which the base class
            // passed to Initialize.
            int configured = Interop.SendEmail("", "a@example.com", "Hi", "Body");

            Assert.True(given > 0);
            Assert.Equal("boss@example.com", Execute("SELECT FromAddress FROM Message WHERE Id = @p0", given));
            // The plain body is wrapped in html and body tags, and the message is queued with
            // status Pending.
            Assert.Equal("helpdesk@example.com|a@example.com|Hi|<html><body>Body</body></html>|Pending",
                         Execute("SELECT FromAddress || '|' || ToAddress || '|' || Subject || '|' || Body || '|' || Status FROM Message WHERE Id = @p0", configured));
        }

        [Fact]
        public void SendEmailWithoutToAddressReturnsMinusOneAndQueuesNothing()
        {
            // Without a recipient, SendEmail returns -1 instead of a message id.
            Assert.Equal(-1, Interop.SendEmail("boss@example.com", "", "Hi", "Body"));
            Assert.Equal(0L, Count("Message"));
        }

        [Fact]
        public void ProcessEmailRequestMessageCreatesIncidentAndQueuesStatusMessage()
        {
            // The policy row for the support mailbox fixes Type, SubType, Category and Priority of
            // incidents mailed to it.
            Execute("INSERT INTO EmailRequestPolicy (ToAddress, Type, SubType, Category, Priority) VALUES (@p0, 'Hardware', 'Laptop', 'Screen', 'High')", Support);
            // This user's address equals the sender's, so the incident should take its requestor
            // id and name from this row rather than from the display name passed in.
            long userId = (long)Execute("INSERT INTO Users (Name, WindowsAccount, EmailAddress) VALUES ('Jane Doe', 'jdoe', @p0) RETURNING Id", Jane);
            // Attachments come as two parallel arrays paired by index: the file names, and the
            // contents as arrays of boxed bytes from ToComArray.
            Login().ProcessEmailRequestMessage("Jane", Jane, "Support", Support, "Screen broken", "It flickers",
                                               new object[] { "a.txt", "b.bin" },
                                               new object[] { ToComArray(new byte[] { 1, 2 }), ToComArray(new byte[] { 3, 4, 5 }) });

            // Only one work order exists, so the scalar query returns its id. Convert handles the
            // boxed long.
            int id = Convert.ToInt32(Execute("SELECT Id FROM WorkOrder"));
            IWorkOrderWrapper incident = Interop.GetWorkOrder(id, false);
            Assert.Equal("Screen broken", incident.Summary);
            Assert.Equal("It flickers", incident.Description);
            Assert.Equal("Hardware/Laptop/Screen/High", string.Join("/", incident.Type, incident.SubType, incident.Category, incident.Priority));
            Assert.Equal((int)userId, incident.RequestorId);
            // The requestor name comes from the matched user, not from the display name "Jane"
            // given in the call.
            Assert.Equal("Jane Doe", incident.RequestorName);
            Assert.Equal(Jane, incident.RequestorReplyBackAddres);
            Assert.Equal(new[] { "a.txt", "b.bin" }, incident.AttachmentInfos.Select(info => ((IAttachmentInfo)info).Name));
            incident.Dispose();
            // The second attachment is read back by name with the bytes given at its index.
            Assert.Equal(new byte[] { 3, 4, 5 }, (byte[])Interop.GetWorkOrderAttachment(id, "b.bin"));

            // Exactly one message is queued: the status reply to the requester.
            Assert.Equal(1L, Count("Message"));
            // The reply goes from the configured sender to the requester, with the subject
            // prefixed by "RE: ".
            Assert.Equal("helpdesk@example.com|jane@example.com|RE: Screen broken", Execute("SELECT FromAddress || '|' || ToAddress || '|' || Subject FROM Message"));
            string body = (string)Execute("SELECT Body FROM Message");
            Assert.StartsWith("<html><body>", body);
            Assert.Contains("created Incident " + id + ".", body);
            Assert.Contains("Jane Doe", body);
            // The reply ends with a rule followed by the incident's description.
            Assert.EndsWith("<hr />It flickers</body></html>", body);
        }

        [Fact]
        public void ProcessEmailRequestMessageMatchesPolicyByAnyToAddressAndAppliesPolicies()
        {
            // This policy leaves SubType unset; the Policy and SkillRouting rows then let the test
            // check that policy and routing also run on the new incident.
            Execute("INSERT INTO EmailRequestPolicy (ToAddress, Type, Category, Priority) VALUES (@p0, 'Software', 'Mail', 'Low')", Support);
            Execute("INSERT INTO Policy (Name, SLAName, Type, DueHours, PendingDueAlarmHours, OverdueAlarmHours) VALUES ('P', 'Gold', 'Software', 8, 1, 2)");
            Execute("INSERT INTO SkillRouting (Category, Technician) VALUES ('Mail', 'jsmith')");
            // The To field holds two addresses in "; " form, one in a different case. The policy
            // is still found, so each address is compared without regard to case. The sender
            // matches no user, and both attachment arrays are null.
            Login().ProcessEmailRequestMessage("Stranger", "who@example.com", null, "sales@example.com; SUPPORT@example.com", "No mail", "Help", null, null);

            IWorkOrderWrapper incident = Interop.GetWorkOrder(Convert.ToInt32(Execute("SELECT Id FROM WorkOrder")), false);
            Assert.Equal("Software", incident.Type);
            Assert.Equal("Gold", incident.SLAName);
            Assert.Equal("jsmith", incident.AssignedTechnician);
            Assert.Equal("Stranger", incident.RequestorName);
            // An unknown sender leaves RequestorId null, while the name and reply address come
            // from the mail.
            Assert.True(incident.IsIntegerNull(incident.RequestorId));
            Assert.Equal("who@example.com", incident.RequestorReplyBackAddres);
            incident.Dispose();
            // The reply to the sender names the technician chosen by skill routing.
            Assert.Contains("jsmith", (string)Execute("SELECT Body FROM Message WHERE ToAddress = 'who@example.com'"));
        }

        [Fact]
        public void ProcessEmailRequestMessageWithUnpairedAttachmentsFailsAndCreatesNothing()
        {
            Login();
            object[] oneFile = { ToComArray(new byte[] { 1 }) };
            // Each call mismatches names and contents: names without data, data without names, two
            // names for one file, and one name with an empty array for the second variant.
            Action[] calls =
            {
                () => Interop.ProcessEmailRequestMessage("J", Jane, null, Support, "s", "b", new object[] { "a.txt" }, null),
                () => Interop.ProcessEmailRequestMessage("J", Jane, null, Support, "s", "b", null, oneFile),
                () => Interop.ProcessEmailRequestMessage("J", Jane, null, Support, "s", "b", new object[] { "a.txt", "b.txt" }, oneFile),
                () => Interop.ProcessEmailRequestMessage2("J", Jane, null, Support, null, "c@example.com", "s", "b", new object[] { "a.txt" }, new object[0])
            };

            foreach (Action call in calls)
            {
                // Every mismatch must fail, and the counts below show each failure leaves no
                // incident or message behind.
                Assert.Throws<COMBusinessInteropException>(call);
            }

            Assert.Equal(0L, Count("WorkOrder"));
            Assert.Equal(0L, Count("Message"));
        }

        [Fact]
        public void ProcessEmailRequestMessage2KeepsCcAddressesOnIncident()
        {
            Login().ProcessEmailRequestMessage2("Jane", Jane, null, Support, "Ann; Bob", "ann@example.com; bob@example.com", "s", "b", null, null);

            // The cc addresses given in "; " form are stored joined by ";" with no spaces.
            Assert.Equal("ann@example.com;bob@example.com", Execute("SELECT NotificationCcAddress FROM WorkOrder"));
            Assert.Equal(1L, Count("Message"));
        }

        [Fact]
        public void GetLocalizedEmailSummaryReturnsLabelledLinesAndStoresNothing()
        {
            string summary = Login().GetLocalizedEmailSummary("Jane", Jane, "Support", Support, "Screen broken", "It flickers", new object[] { "a.txt", "b.bin" });
            string summary2 = Interop.GetLocalizedEmailSummary2("Jane", Jane, null, Support, "Bob", "bob@example.com", "Screen broken", "It flickers", null);

            string nl = Environment.NewLine;
            // Each header line ends in Environment.NewLine. An empty Cc still gets its label.
            Assert.StartsWith("From: Jane <jane@example.com>" + nl + "To: Support <support@example.com>" + nl + "Cc: " + nl + "Subject: Screen broken" + nl, summary);
            Assert.Contains(nl + "Attachments: a.txt; b.bin" + nl, summary);
            Assert.EndsWith(nl + "It flickers", summary);
            Assert.Contains(nl + "Cc: Bob <bob@example.com>" + nl, summary2);
            // With a null To name, the address stands in for the name.
            Assert.Contains(nl + "To: support@example.com <support@example.com>" + nl, summary2);
            // Building summaries writes neither work orders nor messages.
            Assert.Equal(0L, Count("WorkOrder"));
            Assert.Equal(0L, Count("Message"));
        }

        [Fact]
        public void EmailRequestSystemLogMessagesStoreEventTypeParametersAndDetails()
        {
            Login();
            // The parameters mix a string, a null and an int.
            Interop.CreateEmailRequestSystemLogStatusMessage(11, new object[] { "a", null, 3 }, "status");
            Interop.CreateEmailRequestSystemLogInfoMessage(12, null, "info");
            Interop.CreateEmailRequestSystemLogErrorMessage(13, new object[] { "x" }, null);

            // The inner query orders by Id, so group_concat joins the rows in insertion order. A
            // null Details column shows as '-'.
            string rows = (string)Execute("SELECT group_concat(Context || '|' || EventType || '|' || MessageMetadataId || '|' || Parameters || '|' || IFNULL(Details, '-'), ';') " +
                                          "FROM (SELECT * FROM SystemLog ORDER BY Id)");
            // Parameters are stored as a JSON array of strings, with null as "" and null
            // parameters as []. Each method has its own EventType, and all use the Email context.
            Assert.Equal("Email|StatusNotification|11|[\"a\",\"\",\"3\"]|status;Email|InformationalError|12|[]|info;Email|Error|13|[\"x\"]|-", rows);
        }

        [Fact]
        public void AddEmailMessageWorkOrderNoteMergesCcAddressesWithoutRepeats()
        {
            Login();
            int id = CreateIncident("Printer");
            // The first flag shows up as IsPrivate in the note rows below.
            Interop.AddEmailMessageWorkOrderNote(id, "first", true, true, "a@example.com;b@example.com");
            Interop.AddEmailMessageWorkOrderNote(id, "second", false, false, "b@example.com;c@example.com");
            Interop.AddEmailMessageWorkOrderNote(id, "third", false, false, null);

            string cc = (string)Execute("SELECT NotificationCcAddress FROM WorkOrder WHERE Id = @p0", id);
            // The merged cc order is not fixed, so it is sorted before comparing. The repeated
            // address appears once, and a null cc leaves the list as it was.
            Assert.Equal(new[] { "a@example.com", "b@example.com", "c@example.com" }, cc.Split(';').OrderBy(a => a));
            // No lock token is left on the work order after adding notes.
            Assert.Equal(DBNull.Value, Execute("SELECT LockToken FROM WorkOrder WHERE Id = @p0", id));
            Assert.Equal("first|1|Save;second|0|Save;third|0|Save",
                         Execute("SELECT group_concat(Text || '|' || IsPrivate || '|' || State, ';') FROM (SELECT * FROM WorkOrderNote WHERE Kind = 'EmailMessageWorkOrderNote' ORDER BY Id)"));
        }

        [Fact]
        public void ProcessEmailRequestMessageThatFailsLeavesNoAttachmentFile()
        {
            // With no sender the status message cannot be queued: the incident is rolled back,
            // and its id, with any file stored under it, goes to the next incident.
            Login();
            Assert.Throws<COMBusinessInteropException>(() => Interop.ProcessEmailRequestMessage("J", "", null, Support, "s", "b", new object[] { "a.txt" }, new object[] { ToComArray(new byte[] { 9 }) }));

            Assert.Equal(0L, Count("WorkOrder"));
            int id = CreateIncident("Other");
            // The reused id has no stored "a.txt", so the lookup fails.
            Assert.Throws<COMBusinessInteropException>(() => Interop.GetWorkOrderAttachment(id, "a.txt"));
        }

        private long Count(string table)
        {
            // The table name is concatenated into the SQL, so it must be a fixed name from the
            // test, never a value.
            return (long)Execute("SELECT COUNT(*) FROM " + table);
        }
    }
}
