/*
 * Runs the help desk flow end to end as a COM client would. If the database file is missing, it
 * first creates the SQLite file directly, with one technician whose password is stored in the form
 * EncryptString returns. After that, every step goes through one COMBusinessInterop instance,
 * initialized from App.config before any other call. The steps are: open a technician session,
 * create an incident with an attachment, read it back, add a note, close it, queue an e-mail, turn
 * an incoming e-mail into an incident, and close the session. A COMBusinessInteropException is
 * resolved through GetErrorInfo and ends the program with exit code 1.
 */
using System;
using System.IO;
using System.Text;

using Microsoft.Data.Sqlite;

using TrackIt.Business.COMInterop;

namespace ComClient
{
    /// <summary>
    /// Does a COM client's part: everything after the database is set up goes through
    /// COMBusinessInterop.
    /// </summary>
    public static class Program
    {
        #region Fields

        /// <summary>
        /// A relative path, resolved against the working directory that Main sets first.
        /// </summary>
        private const string DatabaseFile = "trackit-example.db";
        private const string TechnicianName = "helpdesk";
        private const string TechnicianPassword = "example-password";

        #endregion

        #region Methods

        public static int Main()
        {
            // Makes the relative DatabaseFile and the Database/TrackIt.sql path in CreateDatabase
            // resolve beside the executable, wherever the program was started from.
            Environment.CurrentDirectory = AppContext.BaseDirectory;

            COMBusinessInterop interop = new COMBusinessInterop();
            // Runs before every other interop call here, including the EncryptString call used to
            // build the database.
            interop.InitializeFromAppConfig(Path.Combine(AppContext.BaseDirectory, "App.config"));

            // Only a missing file triggers set-up; an existing file is used as it is.
            if (!File.Exists(DatabaseFile))
            {
                // The technician row gets the encrypted form, while the session below is opened
                // with the plain password.
                CreateDatabase(interop.EncryptString(TechnicianPassword));
                Console.WriteLine("Created {0} with technician '{1}'.", DatabaseFile, TechnicianName);
            }

            try
            {
                // Opens the session with the same technician name and the plain password written
                // into the database above.
                IClientSessionWrapper session = interop.OpenTechnicianClientSession(TechnicianName, TechnicianPassword, "ComClient", false);
                Console.WriteLine("Opened a session for '{0}' (culture {1}).", TechnicianName, session.UserCultureName);

                IWorkOrderWrapper wrapper = interop.GetWorkOrderWrapperFactory().CreateIncidentWrapper();
                wrapper.Summary = "The printer on the second floor is jammed";
                wrapper.Type = "Hardware";
                wrapper.Category = "Printer";
                wrapper.Priority = "High";
                wrapper.RequestorName = "Jane Doe";

                // CreateWorkOrder takes the attachment as object[], so each UTF-8 byte of the text
                // is boxed as a separate element.
                object[] attachment = Array.ConvertAll(Encoding.UTF8.GetBytes("Error 42: paper jam"), value => (object)value);
                // Returns the id of the new incident, which every later call uses.
                int incidentId = interop.CreateWorkOrder(wrapper, "Paper is stuck in tray 2.", "printer.log", attachment);
                // The wrapper is released once it has been saved; the incident is then read back
                // into a fresh wrapper.
                wrapper.Dispose();
                Console.WriteLine("Created incident {0}.", incidentId);

                IWorkOrderWrapper incident = interop.GetWorkOrder(incidentId, false);
                Console.WriteLine("Read back: '{0}', status {1}, description '{2}', {3} attachment(s).",
                                  incident.Summary, incident.StatusLocalizedName, incident.Description, incident.AttachmentInfos.Length);
                incident.Dispose();

                interop.AddTechnicianWorkOrderNote(incidentId, "Cleared the jam and cleaned the rollers.", false);
                Console.WriteLine("Added a technician note.");

                // Closes the incident and then reads it again, so the resolution shown is the
                // stored one.
                interop.CloseIncident(incidentId, "Printer works again.");
                IWorkOrderWrapper closed = interop.GetWorkOrder(incidentId, false);
                Console.WriteLine("Closed incident {0}: closed {1}, resolution '{2}'.", incidentId, interop.IsWorkorderClosed(incidentId), closed.Resolution);
                closed.Dispose();

                int messageId = interop.SendEmail(null, "jane.doe@example.com", "Your printer", "The printer is fixed.");
                Console.WriteLine("Queued e-mail message {0}.", messageId);

                // Attachment names and contents go in as parallel object arrays: one name, and one
                // content that is itself an object[] of boxed bytes.
                interop.ProcessEmailRequestMessage("Jane Doe", "jane.doe@example.com", "Help Desk", "helpdesk@example.com", "Scanner is offline",
                                                   "The scanner does not answer.", new object[] { "scanner.txt" },
                                                   new object[] { Array.ConvertAll(Encoding.UTF8.GetBytes("offline since 9:00"), value => (object)value) });
                Console.WriteLine("Processed an incoming e-mail request into an incident.");

                interop.CloseClientSession();
                Console.WriteLine("Closed the session.");

                return 0;
            }
            catch (COMBusinessInteropException exception)
            {
                // The exception message is the key that GetErrorInfo turns back into a code and a
                // message.
                IErrorInfo errorInfo = interop.GetErrorInfo(exception.Message);
                Console.Error.WriteLine("Error {0}: {1}", errorInfo.ErrorCode, errorInfo.Message);

                return 1;
            }
        }

        /// <summary>
        /// Creates the database from the schema beside the program and adds the technician.
        /// </summary>
        private static void CreateDatabase(string encryptedPassword)
        {
            // Microsoft.Data.Sqlite creates the file on Open when it does not exist yet.
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + DatabaseFile))
            {
                connection.Open();

                SqliteCommand command = connection.CreateCommand();
                // The schema script and the technician insert share one command text, so a single
                // ExecuteNonQuery runs every statement; the script path is relative to the working
                // directory set in Main.
                command.CommandText = File.ReadAllText(Path.Combine("Database", "TrackIt.sql")) +
                                      "INSERT INTO Technician (Name, FullName, EmailAddress, Password) VALUES (@name, 'Help Desk Technician', 'helpdesk@example.com', @password);";
                // The name and the encrypted password are bound as parameters rather than spliced
                // into the SQL text.
                command.Parameters.AddWithValue("@name", TechnicianName);
                command.Parameters.AddWithValue("@password", encryptedPassword);
                command.ExecuteNonQuery();
            }
        }

        #endregion
    }
}
