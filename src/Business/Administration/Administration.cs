using System;
using System.Collections.Generic;

using TrackIt.Core.BOM.Administration;
using TrackIt.Core.DataAccess;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Business.Administration
{
    /// <summary>
    /// Reads the help desk's accounts and settings.
    /// </summary>
    public class Administration : IDisposable
    {
        #region Properties

        /// <summary>
        /// Gets the administration settings.
        /// </summary>
        public static AdministrationConfigurationManager ConfigurationManager
        {
            get
            {
                return new AdministrationConfigurationManager();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Loads the user with the id; null for a null id, ObjectNotFoundException when absent.
        /// </summary>
        public User GetUser(DBSession dbSession, int? userId)
        {
            if (!userId.HasValue)
            {
                return null;
            }

            List<Dictionary<string, object>> rows = dbSession.Query("SELECT Id, Name, EmailAddress FROM Users WHERE Id = @p0", userId.Value);

            if (rows.Count == 0)
            {
                throw new ObjectNotFoundException("user", userId.Value);
            }

            return ToUser(rows[0]);
        }

        /// <summary>
        /// Finds the user with the e-mail address, ignoring case.
        /// </summary>
        public bool TryGetUserByEmailAddress(DBSession dbSession, string emailAddress, out User user)
        {
            List<Dictionary<string, object>> rows = dbSession.Query("SELECT Id, Name, EmailAddress FROM Users WHERE EmailAddress = @p0 COLLATE NOCASE ORDER BY Id", emailAddress);
            user = rows.Count == 0 ? null : ToUser(rows[0]);

            return user != null;
        }

        /// <summary>
        /// Releases nothing: the database session belongs to the caller.
        /// </summary>
        public void Dispose()
        {
        }

        private static User ToUser(Dictionary<string, object> row)
        {
            return new User { Id = Convert.ToInt32(row["Id"]), Name = (string)row["Name"], EmailAddress = (string)row["EmailAddress"] };
        }

        #endregion
    }
}
