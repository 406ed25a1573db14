/*
 * A base for the interop test classes. Its constructor builds a temp folder unique to the test
 * instance, runs the schema script, initializes a COMBusinessInterop with settings from a
 * Hashtable, and adds the default technician. Execute opens a short-lived SQLite connection for
 * each statement, and Dispose releases pooled connections and deletes the folder. The assembly
 * attribute turns off parallel test runs.
 */
using System;
using System.Collections;
using System.IO;

using Microsoft.Data.Sqlite;

using TrackIt.Business.COMInterop;

using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TrackIt.Business.COMInterop.Tests
{
    /// <summary>
    /// Gives each test a fresh database built from Database/TrackIt.sql, a storage folder and a
    /// log file, with the interop initialized to use them.
    /// </summary>
    public abstract class InteropTestBase : IDisposable
    {
        /// <summary>
        /// These credentials are what Login opens the session with. The password is stored hashed
        /// through EncryptString.
        /// </summary>
        protected const string TechnicianName = "jsmith";
        protected const string TechnicianPassword = "secret";

        protected InteropTestBase()
        {
            Directory.CreateDirectory(Folder);
            // Folder is set by its initializer before the constructor body runs, so these paths
            // can use it.
            ConnectionString = "Data Source=" + Path.Combine(Folder, "trackit.db");
            StorageFolder = Path.Combine(Folder, "storage");
            LogFile = Path.Combine(Folder, "trackit.log");
            // Runs the whole schema script as a single command to build the empty database.
            Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Database", "TrackIt.sql")));

            Interop = new COMBusinessInterop();
            // Initialize reads these keys. The sender is what SendEmail falls back to when it is
            // given an empty one.
            Interop.Initialize(new Hashtable
            {
                { "ConnectionString", ConnectionString },
                { "FileStorageDirectory", StorageFolder },
                { "LogFile", LogFile },
                { "EmailNotificationFromAddress", "helpdesk@example.com" }
            });
            // This must come after Initialize, since AddTechnician hashes the password through
            // Interop.
            AddTechnician(TechnicianName, TechnicianPassword, "John Smith", "jsmith@example.com");
        }

        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, so each test instance gets its own
        /// folder.
        /// </summary>
        protected string Folder { get; } = Path.Combine(Path.GetTempPath(), "trackit-tests-" + Guid.NewGuid().ToString("N"));

        protected string ConnectionString { get; }

        protected string StorageFolder { get; }

        protected string LogFile { get; }

        protected COMBusinessInterop Interop { get; }

        /// <summary>
        /// Runs SQL on the test database with values bound as @p0, @p1, …
        /// </summary>
        protected object Execute(string sql, params object[] values)
        {
            // Each call opens and disposes its own connection, and pooling may still keep the file
            // open afterwards.
            using (SqliteConnection connection = new SqliteConnection(ConnectionString))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = sql;

                for (int i = 0; i < values.Length; i++)
                {
                    // A null value is bound as DBNull.Value so it reaches SQL as NULL. For
                    // example, values ("a", null) bind @p0 to "a" and @p1 to NULL.
                    command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                }

                // Returns the first column of the first row, or null when there is none. INSERT …
                // RETURNING Id thus yields the new id, which is a long for integer columns.
                return command.ExecuteScalar();
            }
        }

        protected void AddTechnician(string name, string password, string fullName, string emailAddress)
        {
            Execute("INSERT INTO Technician (Name, FullName, EmailAddress, Password) VALUES (@p0, @p1, @p2, @p3)", name, fullName, emailAddress, Interop.EncryptString(password));
        }

        /// <summary>
        /// Opens the default technician's session on Interop.
        /// </summary>
        protected COMBusinessInterop Login()
        {
            Interop.OpenTechnicianClientSession(TechnicianName, TechnicianPassword, "tests", false);
            // Returns Interop so a test can chain a call after logging in.
            return Interop;
        }

        /// <summary>
        /// Creates an incident with the given summary through the wrapper factory.
        /// </summary>
        protected int CreateIncident(string summary, string issueDescription = null)
        {
            IWorkOrderWrapper wrapper = Interop.GetWorkOrderWrapperFactory().CreateIncidentWrapper();
            wrapper.Summary = summary;
            int id = Interop.CreateWorkOrder(wrapper, issueDescription, null, null);
            // The wrapper is disposed once the work order is stored. Only the id is returned.
            wrapper.Dispose();
            return id;
        }

        protected static object[] ToComArray(byte[] bytes)
        {
            // Boxes each byte into an object array, the form the attachment parameters take.
            return Array.ConvertAll(bytes, value => (object)value);
        }

        public void Dispose()
        {
            // Pooled connections would keep trackit.db open, which can block the recursive delete
            // of the folder.
            SqliteConnection.ClearAllPools();
            Directory.Delete(Folder, true);
        }
    }
}
