/*
 * Exercises policy matching and skill routing through the interop, using Policy and SkillRouting
 * rows inserted by the helpers at the end. The tests show that criteria compare without regard to
 * case, and that a null or empty criterion in a rule matches any value. When several rows match,
 * the one inserted first wins. HandlePolicyMatchingCriteriaChanged only changes the wrapper, while
 * CreateWorkOrder stores policy and routing. ShouldApplySkillRoutingPolicy weighs whether the work
 * order is new, whether routing ran before, and the last routed and current technicians.
 */
using System;

using Xunit;

namespace TrackIt.Business.COMInterop.Tests
{
    public class PolicyTests : InteropTestBase
    {
        [Fact]
        public void HandlePolicyMatchingCriteriaChangedSetsFirstMatchingPolicyWithoutSaving()
        {
            Login();
            int id = CreateIncident("Printer jammed");
            // This row's category, Scanner, does not match.
            AddPolicy("Scanner", "S1", "Hardware", "Scanner", null, 1, 1, 1);
            // This row matches type, category and priority.
            AddPolicy("Standard", "Gold", "Hardware", "Printer", "High", 8, 2, 4);
            // This row also matches, but it is inserted later and so loses.
            AddPolicy("Later", "S3", "Hardware", null, null, 1, 1, 1);
            AddRouting(null, null, null, "Hardware", "alice");

            IWorkOrderWrapper wrapper = Interop.GetWorkOrder(id, false);
            wrapper.Type = "Hardware";
            // Lowercase "printer" still matches the rule's "Printer".
            wrapper.Category = "printer";
            wrapper.Priority = "High";
            DateTime before = DateTime.Now;
            Interop.HandlePolicyMatchingCriteriaChanged(wrapper);
            DateTime after = DateTime.Now;

            Assert.Equal("Standard", wrapper.WorkOrderLifecyclePolicyName);
            Assert.Equal("Gold", wrapper.SLAName);
            // The due date is the call time plus DueHours, which is 8 here.
            Assert.InRange(wrapper.PolicyDueDate, before.AddHours(8), after.AddHours(8));
            // The pending alarm falls PendingDueAlarmHours (2) before the due date, and the
            // overdue alarm falls OverdueAlarmHours (4) after it.
            Assert.Equal(wrapper.PolicyDueDate.AddHours(-2), wrapper.PolicyPendingDueAlarmDate);
            Assert.Equal(wrapper.PolicyDueDate.AddHours(4), wrapper.PolicyOverdueAlarmDate);
            Assert.Equal("alice", wrapper.AssignedTechnician);
            // Nothing is saved: the stored work order still has no policy and no technician.
            Assert.Equal(0L, Execute("SELECT COUNT(*) FROM WorkOrder WHERE WorkOrderLifecyclePolicyName IS NOT NULL OR AssignedTechnician IS NOT NULL"));

            wrapper.Type = "Network";
            // No policy matches type Network, so the policy fields are cleared to null.
            Interop.HandlePolicyMatchingCriteriaChanged(wrapper);

            Assert.Null(wrapper.WorkOrderLifecyclePolicyName);
            Assert.Null(wrapper.SLAName);
            Assert.True(wrapper.IsDateTimeNull(wrapper.PolicyDueDate));
            Assert.True(wrapper.IsDateTimeNull(wrapper.PolicyPendingDueAlarmDate));
            Assert.True(wrapper.IsDateTimeNull(wrapper.PolicyOverdueAlarmDate));
            wrapper.Dispose();
        }

        [Fact]
        public void CreateWorkOrderRoutesOnlyWhenCallerSetNoTechnician()
        {
            Login();
            AddPolicy("Standard", "Gold", "Hardware", null, null, 8, 2, 4);
            AddRouting(null, null, null, "Hardware", "alice");

            // With no technician set, routing assigns the rule's technician and an AssignedDate.
            int routed = Create("Hardware", null);
            int kept = Create("Hardware", "bob");

            Assert.Equal("alice", Execute("SELECT AssignedTechnician FROM WorkOrder WHERE Id = @p0", routed));
            Assert.NotNull(Execute("SELECT AssignedDate FROM WorkOrder WHERE Id = @p0", routed));
            Assert.Equal("Standard", Execute("SELECT WorkOrderLifecyclePolicyName FROM WorkOrder WHERE Id = @p0", routed));
            // A technician the caller set is kept, yet the policy is still applied.
            Assert.Equal("bob", Execute("SELECT AssignedTechnician FROM WorkOrder WHERE Id = @p0", kept));
            Assert.Equal("Standard", Execute("SELECT WorkOrderLifecyclePolicyName FROM WorkOrder WHERE Id = @p0", kept));
        }

        [Fact]
        public void TryGetSkillRoutingTechnicianReturnsFirstMatchingRule()
        {
            Login();
            // This rule requires requestor Ann, so the query for Zed skips it.
            AddRouting("Ann", null, null, "Hardware", "carol");
            // Department "IT" matches "it", and the empty location matches "HQ", so this rule wins
            // over the later one.
            AddRouting(null, "IT", "", "HARDWARE", "alice");
            AddRouting(null, null, null, "Hardware", "bob");

            Assert.True(Interop.TryGetSkillRoutingTechnician("Zed", "it", "HQ", "hardware", null, null, null, out string technician));
            Assert.Equal("alice", technician);
            // No rule has type Software, so the method returns false and sets technician to null.
            Assert.False(Interop.TryGetSkillRoutingTechnician("Ann", "IT", null, "Software", null, null, null, out technician));
            Assert.Null(technician);
        }

        [Fact]
        public void ShouldApplySkillRoutingPolicyOnlyWhenAssignmentIsRoutings()
        {
            Login();
            AddRouting(null, null, null, "Hardware", "alice");

            // A new work order always gets routing, with the technician taken from the rule.
            Assert.True(ShouldApply(true, false, null, null, out string technician));
            Assert.Equal("alice", technician);
            // Not new, never routed, and a technician already set means routing is not applied.
            Assert.False(ShouldApply(false, false, null, "bob", out technician));
            // When the current technician equals the one routing chose last time, routing runs
            // again.
            Assert.True(ShouldApply(false, true, "carol", "carol", out technician));
            Assert.Equal("alice", technician);
        }

        [Fact]
        public void ShouldApplySkillRoutingPolicyRulesOutHandChangesAndSameTechnician()
        {
            Login();
            AddRouting(null, null, null, "Hardware", "alice");

            // Routing chose carol, then someone set bob by hand.
            Assert.False(ShouldApply(false, true, "carol", "bob", out _));
            // Routing would choose the technician already assigned, differing only in case, so
            // there is nothing to apply.
            Assert.False(ShouldApply(true, false, null, "ALICE", out _));
            // An empty assigned technician counts as none, so routing applies.
            Assert.True(ShouldApply(false, false, null, "", out string technician));
            Assert.Equal("alice", technician);
        }

        [Fact]
        public void ExecuteSkillRoutingPolicyMatchesEveryWorkOrderCriterion()
        {
            Login();
            // This rule sets all seven criteria, so each wrapper field below must match for it to
            // apply.
            Execute("INSERT INTO SkillRouting (Requestor, Department, Location, Type, SubType, Category, Priority, Technician) VALUES ('Ann', 'IT', 'HQ', 'Hardware', 'Laser', 'Printer', 'High', 'alice')");
            IWorkOrderWrapper wrapper = Interop.GetWorkOrderWrapperFactory().CreateIncidentWrapper();
            // The wrapper's RequestorName, InvoiceDepartment and InvoiceLocation are what match
            // the rule's Requestor, Department and Location.
            wrapper.RequestorName = "Ann";
            wrapper.InvoiceDepartment = "IT";
            wrapper.InvoiceLocation = "HQ";
            wrapper.Type = "Hardware";
            wrapper.SubType = "Laser";
            wrapper.Category = "Printer";
            wrapper.Priority = "High";

            DateTime before = DateTime.Now;
            Interop.ExecuteSkillRoutingPolicy(wrapper);

            Assert.Equal("alice", wrapper.AssignedTechnician);
            // Routing also stamps AssignedDate with the time it ran.
            Assert.InRange(wrapper.AssignedDate, before, DateTime.Now);
            wrapper.Dispose();
        }

        /// <summary>
        /// The hour values are passed as doubles, and null criteria are stored as NULL.
        /// </summary>
        private void AddPolicy(string name, string slaName, string type, string category, string priority, double dueHours, double pendingHours, double overdueHours)
        {
            Execute("INSERT INTO Policy (Name, SLAName, Type, Category, Priority, DueHours, PendingDueAlarmHours, OverdueAlarmHours) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                    name, slaName, type, category, priority, dueHours, pendingHours, overdueHours);
        }

        private void AddRouting(string requestor, string department, string location, string type, string technician)
        {
            Execute("INSERT INTO SkillRouting (Requestor, Department, Location, Type, Technician) VALUES (@p0, @p1, @p2, @p3, @p4)", requestor, department, location, type, technician);
        }

        private int Create(string type, string technician)
        {
            IWorkOrderWrapper wrapper = Interop.GetWorkOrderWrapperFactory().CreateIncidentWrapper();
            wrapper.Summary = "s";
            wrapper.Type = type;
            // A null technician leaves AssignedTechnician untouched, so CreateWorkOrder sees none
            // set.
            if (technician != null)
            {
                wrapper.AssignedTechnician = technician;
            }
            int id = Interop.CreateWorkOrder(wrapper, null, null, null);
            wrapper.Dispose();
            return id;
        }

        /// <summary>
        /// The criteria are fixed to type Hardware only. The last two strings are the technician
        /// routing chose last time and the one now assigned.
        /// </summary>
        private bool ShouldApply(bool isNew, bool hasExecuted, string last, string assigned, out string technician)
        {
            return Interop.ShouldApplySkillRoutingPolicy(null, null, null, "Hardware", null, null, null, isNew, hasExecuted, last, assigned, out technician);
        }
    }
}
