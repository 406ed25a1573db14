using System;

using TrackIt.Core.DataAccess;
using TrackIt.Utility.Common;

namespace TrackIt.Core.SystemNotification
{
    /// <summary>
    /// Queues outgoing e-mail in the Message table for the mail sender.
    /// </summary>
    public static class Email
    {
        #region Fields

        private const string PendingStatus = "Pending";

        #endregion

        #region Methods

        /// <summary>
        /// Queues the message in its own database session and returns its id.
        /// </summary>
        public static int Send(string fromAddress, string toAddress, string subject, string body)
        {
            DBSession dbSession = DBSession.OpenNew(null);

            try
            {
                return Send(dbSession, fromAddress, toAddress, subject, body);
            }
            finally
            {
                dbSession.Close();
            }
        }

        /// <summary>
        /// Queues the message in the given session, inside its transaction if one is open, and
        /// returns its id.
        /// </summary>
        public static int Send(DBSession dbSession, string fromAddress, string toAddress, string subject, string body)
        {
            if (ValueUtility.IsEmptyOrNullString(toAddress))
            {
                throw new ArgumentException("The message has no to-address.", nameof(toAddress));
            }

            object id = dbSession.ExecuteScalar(DBCommandType.Write, "INSERT INTO Message (FromAddress, ToAddress, Subject, Body, CreateDate, Status) VALUES (@p0, @p1, @p2, @p3, @p4, @p5) RETURNING Id",
                                                fromAddress, toAddress, subject, body, DateTime.Now, PendingStatus);

            return Convert.ToInt32(id);
        }

        #endregion
    }
}
