/*
 * Tests how the interop entry point is set up and how logins work. It covers putting an app-config
 * file into force, where failed logins and failed initializations are logged, salted password
 * encryption, and splitting error messages into a code and a text. It also covers opening and
 * closing technician, user and application client sessions. Each test drives either the shared
 * Interop instance or a fresh COMBusinessInterop. It then checks the ClientSession table through
 * Execute, so the rows written at login are the observable result. WriteAppConfig builds the
 * config files the initialization tests read, and the small helpers turn a thrown interop
 * exception into its message and count open sessions per principal.
 */
using System;
using System.IO;
using System.Security;

using Xunit;

namespace TrackIt.Business.COMInterop.Tests
{
    public class SessionTests : InteropTestBase
    {
        /// <summary>
        /// A fixed path in the temp folder, so it is shared by every run. The initialization tests
        /// therefore search it for a value unique to the run instead of expecting it to be empty.
        /// </summary>
        private static readonly string _initializationLog = Path.Combine(Path.GetTempPath(), "Track-It-COMBusinessInteropInitializationErrors.log");

        [Fact]
        public void InitializeFromAppConfigPutsItsSettingsInForce()
        {
            string otherLog = Path.Combine(Folder, "other.log");
            COMBusinessInterop interop = new COMBusinessInterop();
            // A fresh instance is initialized rather than the shared Interop, so the redirected
            // log and the fr-FR culture apply only here. WriteAppConfig swaps the base LogFile
            // entry for otherLog.
            interop.InitializeFromAppConfig(WriteAppConfig("App.config", ("LogFile", otherLog), ("DefaultCulture", "fr-FR")));

            // Both culture names of the new session must come from the DefaultCulture setting.
            IClientSessionWrapper session = interop.OpenTechnicianClientSession(TechnicianName, TechnicianPassword, "tests", false);
            Assert.Equal("fr-FR", session.DefaultCultureName);
            Assert.Equal("fr-FR", session.UserCultureName);
            // An unknown login must throw and leave the name in the log file the config points to.
            Assert.Throws<COMBusinessInteropException>(() => interop.OpenTechnicianClientSession("nobody", "x", "tests", false));
            Assert.Contains("nobody", File.ReadAllText(otherLog));
            // The base log must not have the name: it either does not exist or lacks it. This
            // shows the setting replaced the base log instead of adding a second one.
            Assert.False(File.Exists(LogFile) && File.ReadAllText(LogFile).Contains("nobody"));
        }

        [Fact]
        public void InitializeFromAppConfigRethrowsAndLogsMissingFileOrRepeatedKey()
        {
            string missing = Path.Combine(Folder, "missing.config");
            // A config path that does not exist makes initialization throw, and the failure is
            // also written, with the path, to the fixed initialization log.
            Assert.ThrowsAny<Exception>(() => Interop.InitializeFromAppConfig(missing));
            Assert.Contains(missing, File.ReadAllText(_initializationLog));

            // A random key keeps the check on the shared log specific to this run, since earlier
            // runs may have left entries behind.
            string key = "Key" + Guid.NewGuid().ToString("N");
            // WriteAppConfig writes this key twice. Initialization must reject the repeated key
            // and log it.
            Assert.ThrowsAny<Exception>(() => Interop.InitializeFromAppConfig(WriteAppConfig("Twice.config", (key, "a"), (key, "b"))));
            Assert.Contains(key, File.ReadAllText(_initializationLog));
        }

        [Fact]
        public void InitializeFromAppConfigForWebLogsByDefaultToWebDataCache()
        {
            // LocalApplicationData follows XDG_DATA_HOME, so the default log lands in Folder.
            string saved = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            // The variable is process-wide, so the finally block puts back the saved value, even
            // when it was null and even if an assertion fails.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Folder);
            try
            {
                // A null LogFile value drops the key from the generated config, so web
                // initialization has to use its default log location.
                Interop.InitializeFromAppConfigForWeb(WriteAppConfig("Web.config", ("LogFile", null)));
                Assert.Throws<COMBusinessInteropException>(() => Interop.OpenTechnicianClientSession("nobody", "x", "tests", false));
                // The failed login's name must appear in the default log under the
                // WebClientDataCache subfolder of Folder.
                Assert.Contains("nobody", File.ReadAllText(Path.Combine(Folder, "TrackIt", "WebClientDataCache", "TrackIt.log")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", saved);
            }
        }

        [Fact]
        public void EncryptStringIsSaltedAndVerifiesOnlyTheClearText()
        {
            // The encrypted text must differ from the clear text.
            string encrypted = Interop.EncryptString("pa55");
            Assert.NotEqual("pa55", encrypted);
            // A fresh salt per call makes two encryptions of the same password differ, yet
            // VerifyPassword accepts the right clear text for either.
            Assert.NotEqual(encrypted, Interop.EncryptString("pa55"));
            Assert.True(Interop.VerifyPassword("pa55", encrypted));
            Assert.False(Interop.VerifyPassword("pa56", encrypted));
            // A stored value that is not valid base64 makes verification return false rather than
            // throw.
            Assert.False(Interop.VerifyPassword("pa55", "not base64!"));
            // Null and empty input come back unchanged instead of being encrypted.
            Assert.Null(Interop.EncryptString(null));
            Assert.Equal(string.Empty, Interop.EncryptString(string.Empty));
        }

        [Fact]
        public void GetErrorInfoSplitsCodeFromTextAtFirstComma()
        {
            // A login name containing a comma puts a comma inside the error text itself. This
            // checks that GetErrorInfo splits only at the first comma: code 100 before it, and the
            // quoted name kept whole in the message.
            string message = LoginError(() => Interop.OpenTechnicianClientSession("a,b", "x", "tests", false));
            IErrorInfo info = Interop.GetErrorInfo(message);
            Assert.Equal("100", info.ErrorCode);
            Assert.Contains("'a,b'", info.Message);

            // A message with no comma is taken entirely as the code and gives an empty message
            // text.
            IErrorInfo bare = Interop.GetErrorInfo("42");
            Assert.Equal("42", bare.ErrorCode);
            Assert.Equal(string.Empty, bare.Message);
        }

        [Fact]
        public void OpenTechnicianClientSessionRecordsAnOpenSession()
        {
            IClientSessionWrapper session = Interop.OpenTechnicianClientSession(TechnicianName, TechnicianPassword, "tests", false);

            Assert.Equal("en-US", session.UserCultureName);
            Assert.Equal("en-US", session.DefaultCultureName);
            Assert.Equal(ConnectionString, session.DefaultConnectionString);
            Assert.False(string.IsNullOrEmpty(session.SecurityCredentialsToken));
            // The row is found by the returned token and must still be open (ClosedDate null). Its
            // principal, login type and application name are joined with '|' so one comparison
            // checks all three.
            Assert.Equal("jsmith|Technician|tests", Execute("SELECT PrincipalName || '|' || LoginType || '|' || ApplicationName FROM ClientSession WHERE Token = @p0 AND ClosedDate IS NULL", session.SecurityCredentialsToken));
        }

        [Fact]
        public void TechnicianLoginFailsForWrongPasswordOrUnknownNameAndKeepsOpenSession()
        {
            // The first session is opened without asking for replacement, so the failing logins
            // below, which do ask for it, must not close it.
            Interop.OpenTechnicianClientSession2(TechnicianName, TechnicianPassword, "tests", false, false);

            foreach (string[] login in new[] { new[] { TechnicianName, "wrong" }, new[] { "nobody", TechnicianPassword } })
            {
                // Each bad pair runs on a fresh instance with replacement requested. A wrong
                // password and an unknown name both give code 100.
                string message = LoginError(() => new COMBusinessInterop().OpenTechnicianClientSession2(login[0], login[1], "tests", false, true));
                Assert.Equal("100", Interop.GetErrorInfo(message).ErrorCode);
            }

            // The original session is still the only open one for the technician.
            Assert.Equal(1L, OpenSessions(TechnicianName));
        }

        [Fact]
        public void OpenTechnicianClientSession2RefusesOrReplacesAnOpenSession()
        {
            string first = Interop.OpenTechnicianClientSession2(TechnicianName, TechnicianPassword, "tests", false, false).SecurityCredentialsToken;
            COMBusinessInterop other = new COMBusinessInterop();

            // While the first session is open, a second instance logging in the same technician
            // with the last flag false is refused with code 101.
            string message = LoginError(() => other.OpenTechnicianClientSession2(TechnicianName, TechnicianPassword, "tests", false, false));
            Assert.Equal("101", Interop.GetErrorInfo(message).ErrorCode);

            // With the last flag true the login succeeds with a new token, and the first row is
            // closed so that only the new token stays open.
            string second = other.OpenTechnicianClientSession2(TechnicianName, TechnicianPassword, "tests", false, true).SecurityCredentialsToken;
            Assert.NotEqual(first, second);
            Assert.Equal(second, Execute("SELECT Token FROM ClientSession WHERE PrincipalName = @p0 AND ClosedDate IS NULL", TechnicianName));
            Assert.Equal(1L, OpenSessions(TechnicianName));
        }

        [Fact]
        public void OpenUserClientSessionChecksPasswordUnlessTrusted()
        {
            // The stored password must be EncryptString output, because the login verifies against
            // it.
            Execute("INSERT INTO Users (Name, WindowsAccount, EmailAddress, Password, CultureName) VALUES ('Jane Doe', 'CORP\\jdoe', 'jdoe@example.com', @p0, 'de-DE')", Interop.EncryptString("pw"));

            // The login is matched by the Windows account, and the user's stored culture becomes
            // the session culture.
            Assert.Equal("de-DE", Interop.OpenUserClientSession("CORP\\jdoe", "pw", "web", false).UserCultureName);
            LoginError(() => Interop.OpenUserClientSession("CORP\\jdoe", "wrong", "web", false));
            // Logging in by the display name fails even with the right password.
            LoginError(() => Interop.OpenUserClientSession("Jane Doe", "pw", "web", false));
            // With the trusted flag, a null password is accepted.
            Assert.NotNull(Interop.OpenUserClientSession("CORP\\jdoe", null, "web", true).SecurityCredentialsToken);

            // The two successful logins each wrote a WindowsAccount row, but only one of those
            // rows is still open.
            Assert.Equal(2L, Execute("SELECT COUNT(*) FROM ClientSession WHERE LoginType = 'WindowsAccount'"));
            Assert.Equal(1L, Execute("SELECT COUNT(*) FROM ClientSession WHERE LoginType = 'WindowsAccount' AND ClosedDate IS NULL"));
        }

        [Fact]
        public void UserSessionsOfNamesakesDoNotCloseEachOther()
        {
            // Users.Name is not unique; the Windows account is what identifies the login.
            Execute("INSERT INTO Users (Name, WindowsAccount) VALUES ('Pat Lee', 'CORP\\plee'), ('Pat Lee', 'CORP\\plee2')");

            Interop.OpenUserClientSession("CORP\\plee", null, "web", true);
            new COMBusinessInterop().OpenUserClientSession("CORP\\plee2", null, "web", true);

            // Both rows are still open, so the second account's login did not close the first
            // account's session.
            Assert.Equal(2L, Execute("SELECT COUNT(*) FROM ClientSession WHERE ClosedDate IS NULL"));
        }

        [Fact]
        public void OpenApplicationClientSessionAloneOrImpersonatingTechnician()
        {
            AddIntegrationAccount();

            // Without technician credentials, the session is opened for the integration account
            // itself.
            Interop.OpenApplicationClientSession("bridge", "pw", null, null, "bridge", false);
            Assert.Equal(1L, OpenSessions("bridge"));

            // With technician credentials, the row's principal is the technician and its login
            // type records impersonation through the integration account.
            IClientSessionWrapper session = Interop.OpenApplicationClientSession("bridge", "pw", TechnicianName, TechnicianPassword, "bridge", false);
            Assert.Equal("jsmith|ImpersonateIntegrationAccount", Execute("SELECT PrincipalName || '|' || LoginType FROM ClientSession WHERE Token = @p0", session.SecurityCredentialsToken));
        }

        [Fact]
        public void ApplicationClientSessionChecksBothPasswordsEvenWhenTrusted()
        {
            AddIntegrationAccount();

            // Every attempt passes true as the last argument. Still, a wrong integration password,
            // a wrong technician password or an unknown technician each fails.
            LoginError(() => Interop.OpenApplicationClientSession("bridge", "wrong", null, null, "bridge", true));
            LoginError(() => Interop.OpenApplicationClientSession("bridge", "wrong", TechnicianName, TechnicianPassword, "bridge", true));
            LoginError(() => Interop.OpenApplicationClientSession("bridge", "pw", TechnicianName, "wrong", "bridge", true));
            LoginError(() => Interop.OpenApplicationClientSession("bridge", "pw", "nobody", TechnicianPassword, "bridge", true));

            // No failed attempt may leave a session row behind.
            Assert.Equal(0L, Execute("SELECT COUNT(*) FROM ClientSession"));
        }

        [Fact]
        public void CloseClientSessionClosesItsRowSoTheLoginOpensAgain()
        {
            string token = Interop.OpenTechnicianClientSession2(TechnicianName, TechnicianPassword, "tests", false, false).SecurityCredentialsToken;
            // Closes the instance's current session, which is the one holding this token.
            Interop.CloseClientSession();

            Assert.NotNull(Execute("SELECT ClosedDate FROM ClientSession WHERE Token = @p0", token));
            // Because the row is closed, a login without replacement succeeds again instead of
            // failing with 101, and one open session remains.
            Interop.OpenTechnicianClientSession2(TechnicianName, TechnicianPassword, "tests", false, false);
            Assert.Equal(1L, OpenSessions(TechnicianName));
        }

        private string LoginError(Action login)
        {
            // Fails the test unless exactly a COMBusinessInteropException is thrown, and returns
            // its message for GetErrorInfo.
            return Assert.Throws<COMBusinessInteropException>(login).Message;
        }

        private long OpenSessions(string principalName)
        {
            // COUNT(*) comes back as a long, hence the cast. Only rows without a ClosedDate are
            // counted.
            return (long)Execute("SELECT COUNT(*) FROM ClientSession WHERE PrincipalName = @p0 AND ClosedDate IS NULL", principalName);
        }

        private void AddIntegrationAccount()
        {
            // The integration password is stored encrypted, so an application login can verify it
            // against pw.
            Execute("INSERT INTO IntegrationAccount (LoginName, Password) VALUES ('bridge', @p0)", Interop.EncryptString("pw"));
        }

        /// <summary>
        /// Writes an App.config with the base class's settings, changed by the given ones (a null
        /// value leaves the key out; a key given twice is written twice).
        /// </summary>
        private string WriteAppConfig(string name, params (string Key, string Value)[] changes)
        {
            var settings = new System.Collections.Generic.List<(string Key, string Value)>
            {
                ("ConnectionString", ConnectionString), ("FileStorageDirectory", StorageFolder), ("LogFile", LogFile), ("EmailNotificationFromAddress", "helpdesk@example.com")
            };
            // A change replaces any base entry with the same key. For example, ("LogFile", null)
            // removes LogFile and, being null, adds nothing back.
            settings.RemoveAll(setting => Array.Exists(changes, change => change.Key == setting.Key));
            // Only changes that have a value are appended, in the order given.
            settings.AddRange(Array.FindAll(changes, change => change.Value != null));

            string path = Path.Combine(Folder, name);
            // Keys and values are XML-escaped, so quotes, ampersands or angle brackets keep the
            // file well-formed.
            File.WriteAllText(path, "<configuration><appSettings>" + string.Concat(settings.ConvertAll(s => "<add key=\"" + SecurityElement.Escape(s.Key) + "\" value=\"" + SecurityElement.Escape(s.Value) + "\"/>")) + "</appSettings></configuration>");
            return path;
        }
    }
}
