/*
 * Authenticates a login against the account table its login type selects, then records a new open
 * row with a random token in ClientSession and returns a client session for the found principal.
 * OpenSession and CloseSession each use their own database session, opened with OpenNew and always
 * ended with Close in a finally block. FindAccount is shared by every login type and gives the
 * account row that OpenSession reads by column name. CloseSession later finds the row again by the
 * token created here.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

using TrackIt.Core.ClientSession;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Security;
using TrackIt.Utility.Encryption;

namespace TrackIt.Core.SessionManagement
{
    /// <summary>
    /// Opens and closes client sessions, recorded in the ClientSession table.
    /// </summary>
    public class SessionManagement : IDisposable
    {
        #region Fields

        /// <summary>
        /// Each query aliases its columns to Name, FullName, Password and CultureName, so
        /// OpenSession reads any account row the same way; integration accounts have no culture.
        /// </summary>
        private const string TechnicianQuery = "SELECT Name, FullName, Password, CultureName FROM Technician WHERE Name = @p0";
        private const string UserQuery = "SELECT WindowsAccount AS Name, Name AS FullName, Password, CultureName FROM Users WHERE WindowsAccount = @p0";
        private const string IntegrationAccountQuery = "SELECT LoginName AS Name, LoginName AS FullName, Password, NULL AS CultureName FROM IntegrationAccount WHERE LoginName = @p0";

        #endregion

        #region Methods

        /// <summary>
        /// Authenticates the login and opens a session for its principal.
        /// </summary>
        public IClientSession OpenSession(LoginInfo loginInfo)
        {
            DBSession dbSession = DBSession.OpenNew(null);

            try
            {
                // Connect keeps one connection open across all the queries and writes below; their
                // own Connect and Dispose calls only raise and lower the use count, for example
                // from 1 to 2 and back to 1.
                using (dbSession.Connect())
                {
                    // Trusted logins skip the password check for technicians and Windows accounts
                    // only; integration accounts are checked in every case.
                    bool checkPassword = loginInfo.AuthenticationType != AuthenticationType.Trusted;
                    Dictionary<string, object> account;

                    switch (loginInfo.LoginType)
                    {
                        case LoginType.Technician:
                            account = FindAccount(dbSession, TechnicianQuery, loginInfo.LoginName, loginInfo.LoginPassword, checkPassword);
                            break;
                        case LoginType.WindowsAccount:
                            account = FindAccount(dbSession, UserQuery, loginInfo.LoginName, loginInfo.LoginPassword, checkPassword);
                            break;
                        case LoginType.IntegrationAccount:
                            account = FindAccount(dbSession, IntegrationAccountQuery, loginInfo.LoginName, loginInfo.LoginPassword, true);
                            break;
                        // Covers ImpersonateIntegrationAccount: the integration account must pass
                        // its password check, its row is then dropped, and the session opens for
                        // the impersonated technician, whose password is checked too.
                        default:
                            FindAccount(dbSession, IntegrationAccountQuery, loginInfo.LoginName, loginInfo.LoginPassword, true);
                            account = FindAccount(dbSession, TechnicianQuery, loginInfo.ImpersonationLoginName, loginInfo.ImpersonationLoginPassword, true);
                            break;
                    }

                    string principalName = (string)account["Name"];
                    DateTime now = DateTime.Now;

                    // An open session is a row whose ClosedDate is null; ExecuteScalar gives null
                    // when no such row exists.
                    if (dbSession.ExecuteScalar(DBCommandType.Read, "SELECT Token FROM ClientSession WHERE PrincipalName = @p0 AND ClosedDate IS NULL", principalName) != null)
                    {
                        if (!loginInfo.CloseExistingSession)
                        {
                            throw new SessionManagementException(SessionManagementErrorCode.SessionAlreadyOpen, principalName);
                        }

                        // Closes every open row of the principal, stamping it with the same time
                        // the new row uses as its OpenedDate.
                        dbSession.Execute("UPDATE ClientSession SET ClosedDate = @p1 WHERE PrincipalName = @p0 AND ClosedDate IS NULL", principalName, now);
                    }

                    // 32 random bytes give a 64-character hexadecimal token.
                    string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
                    dbSession.Execute("INSERT INTO ClientSession (Token, PrincipalName, LoginType, ApplicationName, OpenedDate) VALUES (@p0, @p1, @p2, @p3, @p4)",
                                      token, principalName, loginInfo.LoginType.ToString(), loginInfo.ApplicationName, now);

                    // A null FullName falls back to the principal name, while CultureName may stay
                    // null.
                    return new ClientSession.ClientSession(token, principalName, (string)account["FullName"] ?? principalName, (string)account["CultureName"]);
                }
            }
            finally
            {
                // No transaction is begun, so the update and the insert each take effect on their
                // own.
                dbSession.Close();
            }
        }

        /// <summary>
        /// Closes the session's row.
        /// </summary>
        public void CloseSession(IClientSession clientSession)
        {
            DBSession dbSession = DBSession.OpenNew(clientSession.ClientCredentials);

            try
            {
                // A token with no open row updates nothing and raises no error.
                dbSession.Execute("UPDATE ClientSession SET ClosedDate = @p1 WHERE Token = @p0 AND ClosedDate IS NULL", clientSession.ClientCredentials.Token, DateTime.Now);
            }
            finally
            {
                dbSession.Close();
            }
        }

        /// <summary>
        /// Releases nothing: every method closes its own database session.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Returns the account row of the login, failing for an unknown login or, when checked, a
        /// wrong password.
        /// </summary>
        private static Dictionary<string, object> FindAccount(DBSession dbSession, string query, string loginName, string password, bool checkPassword)
        {
            List<Dictionary<string, object>> rows = dbSession.Query(query, loginName);

            // Only the first row is used; an unknown login and a wrong password raise the same
            // LoginFailed error.
            if (rows.Count == 0 || (checkPassword && !ComponentEncryption.AreValuesEqual(password, (string)rows[0]["Password"])))
            {
                throw new SessionManagementException(SessionManagementErrorCode.LoginFailed, loginName);
            }

            return rows[0];
        }

        #endregion
    }
}
