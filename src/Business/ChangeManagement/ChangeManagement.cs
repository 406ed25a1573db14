using System;
using System.Collections.Generic;
using System.Linq;

using TrackIt.Core.BOM.ChangeManagement;
using TrackIt.Core.DataAccess;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Business.ChangeManagement
{
    /// <summary>
    /// Records decisions on requests for change.
    /// </summary>
    public class ChangeManagement : IDisposable
    {
        #region Methods

        /// <summary>
        /// Approves the decision without a note.
        /// </summary>
        public void ApproveRequestForChange(DBSession dbSession, int decisionId, int userId, string fullName)
        {
            Decide(dbSession, decisionId, DecisionState.Approved, userId, fullName, null);
        }

        /// <summary>
        /// Approves the decision with a note.
        /// </summary>
        public void ApproveRequestForChange(DBSession dbSession, int decisionId, int userId, string fullName, string noteText)
        {
            Decide(dbSession, decisionId, DecisionState.Approved, userId, fullName, noteText);
        }

        /// <summary>
        /// Rejects the decision, and with it the request.
        /// </summary>
        public void RejectRequestForChange(DBSession dbSession, int decisionId, int userId, string fullName, string noteText)
        {
            Decide(dbSession, decisionId, DecisionState.Rejected, userId, fullName, noteText);
        }

        /// <summary>
        /// Asks for more information before deciding.
        /// </summary>
        public void RequestInformation(DBSession dbSession, int decisionId, int userId, string fullName, string noteText)
        {
            Decide(dbSession, decisionId, DecisionState.InformationRequested, userId, fullName, noteText);
        }

        /// <summary>
        /// Returns whether the work order has a request for change that is still pending.
        /// </summary>
        public bool HasPendingRequestForChange(DBSession dbSession, int workOrderId)
        {
            object count = dbSession.ExecuteScalar(DBCommandType.Read, "SELECT COUNT(*) FROM RequestForChange WHERE WorkOrderId = @p0 AND Status = @p1",
                                                   workOrderId, DecisionState.Pending.ToString());

            return Convert.ToInt32(count) > 0;
        }

        /// <summary>
        /// Releases nothing: the database session belongs to the caller.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Loads the decision, sets it and registers its write for SaveChanges.
        /// </summary>
        private static void Decide(DBSession dbSession, int decisionId, DecisionState state, int userId, string fullName, string noteText)
        {
            List<Dictionary<string, object>> rows = dbSession.Query("SELECT RequestForChangeId FROM Decision WHERE Id = @p0", decisionId);

            if (rows.Count == 0)
            {
                throw new ObjectNotFoundException("decision", decisionId);
            }

            Decision decision = new Decision
            {
                Id = decisionId,
                RequestForChangeId = Convert.ToInt32(rows[0]["RequestForChangeId"]),
                State = state,
                UserId = userId,
                DecidedBy = fullName,
                DecisionDate = DateTime.Now,
                Note = String.IsNullOrEmpty(noteText) ? null : noteText
            };

            dbSession.Persist(decision, session => Save(session, decision));
        }

        /// <summary>
        /// Writes the decision, then sets the request's status: Rejected when a decision is
        /// rejected, Approved when all are approved, else Pending.
        /// </summary>
        private static void Save(DBSession dbSession, Decision decision)
        {
            dbSession.Execute("UPDATE Decision SET State = @p1, UserId = @p2, DecidedBy = @p3, DecisionDate = @p4, Note = @p5 WHERE Id = @p0",
                              decision.Id, decision.State.ToString(), decision.UserId, decision.DecidedBy, decision.DecisionDate, decision.Note);

            List<string> states = dbSession.Query("SELECT State FROM Decision WHERE RequestForChangeId = @p0", decision.RequestForChangeId)
                                           .Select(row => (string)row["State"])
                                           .ToList();
            DecisionState status = DecisionState.Pending;

            if (states.Contains(DecisionState.Rejected.ToString()))
            {
                status = DecisionState.Rejected;
            }
            else if (states.All(value => value == DecisionState.Approved.ToString()))
            {
                status = DecisionState.Approved;
            }

            dbSession.Execute("UPDATE RequestForChange SET Status = @p1 WHERE Id = @p0", decision.RequestForChangeId, status.ToString());
        }

        #endregion
    }
}
