/*
 * Exercises the interop's request-for-change decision calls against one incident that has a single
 * pending request with two pending decisions, all built in the constructor on the fresh database
 * from the base class. Each test makes decision calls, then reads rows back with raw SQL through
 * the helpers at the end. The tests check that a decision row records its state, user id, the
 * logged-in technician's full name and note. They also check that the request's status follows its
 * decisions: any rejection rejects it, and all approvals approve it. HasPendingRequestForChange
 * tracks that status.
 */
using System;

using Xunit;

namespace TrackIt.Business.COMInterop.Tests
{
    public class ChangeManagementTests : InteropTestBase
    {
        private int _workOrderId;
        private long _requestId;
        private int _first;
        private int _second;

        public ChangeManagementTests()
        {
            Login();
            _workOrderId = CreateIncident("Upgrade server");
            // SQLite returns RETURNING Id as a 64-bit integer, so the boxed value is unboxed as
            // long and kept as long.
            _requestId = (long)Execute("INSERT INTO RequestForChange (WorkOrderId, Status) VALUES (@p0, 'Pending') RETURNING Id", _workOrderId);
            // Two decisions are needed so the tests can tell a partly approved request from a
            // fully approved one.
            _first = AddDecision(_requestId);
            _second = AddDecision(_requestId);
        }

        [Fact]
        public void ApproveRequestForChangeApprovesRequestOnceAllDecisionsAre()
        {
            DateTime before = DateTime.Now;
            // The second argument is stored as UserId, while DecidedBy takes the full name of the
            // technician who logged in through the base class.
            Interop.ApproveRequestForChange(_first, 7, "fine");

            Assert.Equal("Approved|7|John Smith|fine", DecisionRow(_first));
            // DecisionDate comes back as text, so it is parsed before being checked to lie between
            // the call and now.
            Assert.InRange(DateTime.Parse((string)Execute("SELECT DecisionDate FROM Decision WHERE Id = @p0", _first)), before, DateTime.Now);
            // One approval out of two leaves the request Pending, so it still counts as pending
            // for its work order.
            Assert.Equal("Pending", RequestStatus());
            Assert.True(Interop.HasPendingRequestForChange(_workOrderId));

            // An empty note is passed here; the check below shows it is stored as NULL rather than
            // as an empty string.
            Interop.ApproveRequestForChange(_second, 8, "");

            Assert.Equal("Approved|8|John Smith|", DecisionRow(_second));
            Assert.Equal(0L, Execute("SELECT COUNT(*) FROM Decision WHERE Id = @p0 AND Note IS NOT NULL", _second));
            // With both decisions approved, the request turns Approved and no longer counts as
            // pending.
            Assert.Equal("Approved", RequestStatus());
            Assert.False(Interop.HasPendingRequestForChange(_workOrderId));
        }

        [Fact]
        public void RejectRequestForChangeRejectsDecisionAndRequest()
        {
            // A single rejection is enough to reject the whole request, even though the other
            // decision is still Pending.
            Interop.RejectRequestForChange(_first, 7, "no");

            Assert.Equal("Rejected|7|John Smith|no", DecisionRow(_first));
            Assert.Equal("Rejected", RequestStatus());
            Assert.False(Interop.HasPendingRequestForChange(_workOrderId));
        }

        [Fact]
        public void ApprovalAfterRejectionKeepsRequestRejected()
        {
            Interop.RejectRequestForChange(_first, 7, "no");
            // An approval that arrives after a rejection does not move the request back. The null
            // note is also accepted.
            Interop.ApproveRequestForChange(_second, 8, null);

            Assert.Equal("Rejected", RequestStatus());
        }

        [Fact]
        public void RequestInformationKeepsRequestPending()
        {
            // The decision is marked InformationRequested, but that state neither approves nor
            // rejects the request.
            Interop.RequestInformation(_first, 7, "why?");

            Assert.Equal("InformationRequested|7|John Smith|why?", DecisionRow(_first));
            Assert.Equal("Pending", RequestStatus());
            Assert.True(Interop.HasPendingRequestForChange(_workOrderId));

            // Approving both after the question still approves the request.
            Interop.ApproveRequestForChange(_first, 7, null);
            Interop.ApproveRequestForChange(_second, 8, null);
            Assert.Equal("Approved", RequestStatus());
        }

        [Fact]
        public void UnknownDecisionFailsAndChangesNothing()
        {
            // No decision has id 999. Each of the three calls must fail on it the same way.
            Action[] calls =
            {
                () => Interop.ApproveRequestForChange(999, 7, "x"),
                () => Interop.RejectRequestForChange(999, 7, "x"),
                () => Interop.RequestInformation(999, 7, "x")
            };

            foreach (Action call in calls)
            {
                COMBusinessInteropException ex = Assert.Throws<COMBusinessInteropException>(call);
                // GetErrorInfo reads the error back from the exception message. Code 2 is
                // ErrorCode.ObjectNotFound.
                Assert.Equal("2", Interop.GetErrorInfo(ex.Message).ErrorCode);
            }

            // Counts every decision that any call touched, so a partial write before the failure
            // would show up here.
            Assert.Equal(0L, Execute("SELECT COUNT(*) FROM Decision WHERE State <> 'Pending' OR UserId IS NOT NULL OR DecidedBy IS NOT NULL"));
            Assert.Equal("Pending", RequestStatus());
        }

        [Fact]
        public void HasPendingRequestForChangeLooksAtEveryRequestOfTheWorkOrderOnly()
        {
            int other = CreateIncident("Other");
            // Adds an approved request beside the pending one on this work order. The pending one
            // must still make the result true.
            Execute("INSERT INTO RequestForChange (WorkOrderId, Status) VALUES (@p0, 'Approved')", _workOrderId);
            Execute("INSERT INTO RequestForChange (WorkOrderId, Status) VALUES (@p0, 'Approved')", other);

            Assert.True(Interop.HasPendingRequestForChange(_workOrderId));
            // The other work order has only an approved request, so one work order's pending
            // request does not leak into another.
            Assert.False(Interop.HasPendingRequestForChange(other));
        }

        private int AddDecision(long requestId)
        {
            // ExecuteScalar boxes the id as long; unboxing straight to int would throw
            // InvalidCastException, hence the two casts.
            return (int)(long)Execute("INSERT INTO Decision (RequestForChangeId, State) VALUES (@p0, 'Pending') RETURNING Id", requestId);
        }

        private string DecisionRow(int decisionId)
        {
            // Builds State|UserId|DecidedBy|Note. IFNULL turns NULL columns into empty text,
            // because in SQLite a NULL in || makes the whole result NULL. For example, an approval
            // with no note gives "Approved|8|<full name>|".
            return (string)Execute("SELECT State || '|' || IFNULL(UserId, '') || '|' || IFNULL(DecidedBy, '') || '|' || IFNULL(Note, '') FROM Decision WHERE Id = @p0", decisionId);
        }

        private string RequestStatus()
        {
            return (string)Execute("SELECT Status FROM RequestForChange WHERE Id = @p0", _requestId);
        }
    }
}
