/*
 * Exposes help-desk, change-management, e-mail and encryption operations of the business layer to
 * COM callers through one object. A caller first loads settings with InitializeFromAppConfig or
 * its web variant, then opens a client session with one of the Open…ClientSession methods. That
 * session is kept in _clientSession, and most later operations read its credentials or principal
 * name, so they need an open session first. Most operations open their own DBSession and do the
 * work through a HelpDesk or ChangeManagement instance from a factory, then detach any loaded work
 * order and close the session in CleanUp; work-order-wrapper methods reuse the DBSession the
 * wrapper holds instead. Most failures are routed to ExceptionHelper rather than thrown directly,
 * so a method that returns after a handled failure gives its default value.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.XPath;

using TrackIt.Business.Administration;
using TrackIt.Business.ChangeManagement;
using TrackIt.Business.HelpDesk;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.BOM.ChangeManagement;
using TrackIt.Core.BOM.Common;
using TrackIt.Core.BOM.HelpDesk;
using TrackIt.Core.BOM.Notification;
using TrackIt.Core.BOM.SystemLog;
using TrackIt.Core.ClientSession;
using TrackIt.Core.Configuration;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Core.FileStorage;
using TrackIt.Core.Security;
using TrackIt.Core.SessionManagement;
using TrackIt.Core.SystemLog;
using TrackIt.Core.SystemNotification;
using TrackIt.Deployment.Common;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Common;
using TrackIt.Utility.Common.Logging;
using TrackIt.Utility.Encryption;

using Attachment = TrackIt.Core.BOM.Notification.Attachment;
using LoggingConfiguration = TrackIt.Utility.Common.Logging.LoggingConfiguration;

#endregion

namespace TrackIt.Business.COMInterop
{
    /// <summary>
    /// Provides COM access to business layer methods.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("FC0F47F1-BCC9-4959-ABCC-00A40D70F398")]
    public partial class COMBusinessInterop : ICOMBusinessInterop2, ICOMBusinessInterop
    {
        #region Fields

        /// <summary>
        /// Path is relative to the document root, so only add elements directly under
        /// configuration/appSettings are read; add elements in any other section of the file are
        /// ignored.
        /// </summary>
        private const string ApplicationSettingsXPath = @"configuration/appSettings/add";
        /// <summary>
        /// Attribute names looked up on each matched add element; they are searched with an empty
        /// namespace URI, so only attributes without a namespace prefix match.
        /// </summary>
        private const string ApplicationSettingKeyAttributeName = "key";
        private const string ApplicationSettingValueAttributeName = "value";
        /// <summary>
        /// Shared separator for multi-value strings: To and CC address and name lists, and the work
        /// order's NotificationCcAddress, are all split and rejoined on this character.
        /// </summary>
        private const char AddressSeparator = ';';

        /// <summary>
        /// Set by OpenClientSession and replaced on every later open; operations read its
        /// ClientCredentials and PrincipalName, so one of the Open methods must succeed before they
        /// are called. CloseClientSession passes it to session management but does not clear the
        /// field.
        /// </summary>
        private IClientSession _clientSession;

        #endregion

        #region COMBusinessInterop Implementation

        #region Public Methods

        /// <summary>
        /// Initializes the COM Business Interop layer from the specified application
        /// configuration file (i.e. App.config).
        /// </summary>
        public void InitializeFromAppConfig(string path)
        {
            // Every failure in this method, whether an unreadable file, malformed XML or a
            // duplicate key, ends in HandleInitializationException rather than the
            // HandleBaseException/HandleException pair used by the other methods.
            try
            {
                // WORK AROUND to ensure that loading the X XPathDocument results in an XmlException and not a FileNotFoundException
                // XBUG-10848
                try
                {
                    throw new Exception();
                }
                catch
                {
                }

                // With DTD processing prohibited and no resolver, a DOCTYPE in the file raises an
                // XmlException and no external resource is fetched while the document is read.
                XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
                xmlReaderSettings.DtdProcessing = DtdProcessing.Prohibit;
                xmlReaderSettings.XmlResolver = null;

                XPathDocument xPathDocument;

                // The reader is disposed as soon as the XPathDocument is built, because the
                // document keeps the whole tree in memory and the file is not needed afterwards.
                using (XmlReader xmlReader = XmlReader.Create(path, xmlReaderSettings))
                {
                    xPathDocument = new XPathDocument(xmlReader);
                }

                XPathNavigator xPathNavigator = xPathDocument.CreateNavigator();
                // The expression is compiled once and evaluated from the root navigator; the
                // iterator then yields each matching add element in document order.
                XPathExpression xPathRootExpression = XPathExpression.Compile(ApplicationSettingsXPath);

                XPathNodeIterator xPathNodeIterator = xPathNavigator.Select(xPathRootExpression);
                Hashtable applicationSettings = new Hashtable();

                while (xPathNodeIterator.MoveNext())
                {
                    XPathNavigator currentNode = xPathNodeIterator.Current;

                    // Elements without any attributes add nothing to the table; the code relies on
                    // each remaining add element carrying both a key and a value attribute.
                    if (currentNode.HasAttributes)
                    {
                        // Attribute navigation starts from an element, so after reading the key
                        // the navigator must move back to the add element before it can move to
                        // the value attribute.
                        currentNode.MoveToAttribute(ApplicationSettingKeyAttributeName, String.Empty);
                        string keyName = currentNode.Value;
                        currentNode.MoveToParent();

                        currentNode.MoveToAttribute(ApplicationSettingValueAttributeName, String.Empty);
                        string keyValue = currentNode.Value;
                        // Hashtable.Add throws ArgumentException on a repeated key, so a file with
                        // two add elements for the same key fails initialization as a whole
                        // instead of keeping either value.
                        applicationSettings.Add(keyName, keyValue);
                    }
                }

                // All collected pairs are handed over at once; for example, add elements with key
                // A, value 1 and key B, value 2 give a table mapping A to 1 and B to 2.
                Initialize(applicationSettings);
            }
            catch (Exception exception)
            {
                ExceptionHelper.HandleInitializationException(exception);
            }
        }

        /// <summary>
        /// Opens a user security client session. (NOTE: the login name and password must refere to
        /// a valid Target Technology Name (Windows account) and password.
        /// </summary>
        /// <returns>A client session wrapper interface that wraps a TrackIt.Core.ClientSession.IClientSession session.</returns>
        public IClientSessionWrapper OpenUserClientSession(string userName,
                                                           string loginPassword,
                                                           string applicationName,
                                                           bool isAuthenticationTrusted)
        {
            // A user session authenticates as a Windows account with no impersonation and always
            // closes an existing session; the returned wrapper holds whatever OpenClientSession
            // stored in _clientSession.
            OpenClientSession(userName, loginPassword, null, null, applicationName, isAuthenticationTrusted, LoginType.WindowsAccount, true);
            return new ClientSessionWrapper(_clientSession);
        }

        /// <summary>
        /// Opens a technician security client session. (NOTE: the login name and password must refere to
        /// a valid technician name and password.
        /// </summary>
        /// <returns>A client session wrapper interface that wraps a TrackIt.Core.ClientSession.IClientSession session.</returns>
        public IClientSessionWrapper OpenTechnicianClientSession(string loginName,
                                                                 string loginPassword,
                                                                 string applicationName,
                                                                 bool isAuthenticationTrusted)
        {
            // Forwards to the version-2 method with closeExistingSession set to true, so callers
            // of the older interface always have an existing session closed.
            return OpenTechnicianClientSession2(loginName, loginPassword, applicationName, isAuthenticationTrusted, true);
        }

        /// <summary>
        /// Opens an application security client session. (NOTE: the login name and password must refere to
        /// a valid application login name and password; if the impersonatedLoginName is not null nor empty, then the
        /// impersonatedLoginName and impersonatedLoginPassword must refer to a valid login name and password registered in TrackIt.
        /// </summary>
        /// <returns>A client session wrapper interface that wraps a TrackIt.Core.ClientSession.IClientSession session.</returns>
        public IClientSessionWrapper OpenApplicationClientSession(string loginName,
                                                                  string loginPassword,
                                                                  string impersonationLoginName,
                                                                  string impersonationLoginPassword,
                                                                  string applicationName,
                                                                  bool isAuthenticationTrusted)
        {
            // The two branches differ only in the LoginType. A null, empty or whitespace-only name
            // counts as undefined, so a name of two spaces opens a plain integration-account
            // session and the impersonation password is not used by the LoginInfo built in
            // OpenClientSession.
            bool isImpersonationLoginNameDefined = IsImpersonationLoginNameDefined(impersonationLoginName);

            if (isImpersonationLoginNameDefined)
            {
                OpenClientSession(loginName,
                                  loginPassword,
                                  impersonationLoginName,
                                  impersonationLoginPassword,
                                  applicationName,
                                  isAuthenticationTrusted,
                                  LoginType.ImpersonateIntegrationAccount, closeExistingSession: true);
            }
            else
            {
                OpenClientSession(loginName,
                                  loginPassword,
                                  impersonationLoginName,
                                  impersonationLoginPassword,
                                  applicationName,
                                  isAuthenticationTrusted,
                                  LoginType.IntegrationAccount, closeExistingSession: true);
            }

            return new ClientSessionWrapper(_clientSession);
        }

        /// <devdoc>
        ///    <para>
        ///       Returns whether or not the clear (not encrypted) password
        ///       matches the specified encrypted password. 
        ///    </para>
        /// </devdoc>
        public bool VerifyPassword(string password, string encryptedPassword)
        {
            try
            {
                // The comparison itself is done by ComponentEncryption; any exception it raises is
                // logged and reported as a mismatch, so the COM caller only ever sees true or
                // false.
                return ComponentEncryption.AreValuesEqual(password, encryptedPassword);
            }
            catch (Exception exception)
            {
                Log.Error(exception);
                return false;
            }
        }

        /// <devdoc>
        ///    <para>
        ///       Encrypts a string.
        ///    </para>
        /// </devdoc>
        public string EncryptString(string password)
        {
            // Null and empty input are returned unchanged, so encrypting an empty password yields
            // an empty string rather than ciphertext, and null stays null.
            if (password == null || (password == string.Empty))
            {
                return password;
            }
            else
            {
                string encryptedPassword = null;

                try
                {
                    encryptedPassword = ComponentEncryption.EncryptData(password);
                }
                catch (BaseException baseException)
                {
                    ExceptionHelper.HandleBaseException(baseException);
                }
                catch (Exception exception)
                {
                    ExceptionHelper.HandleException(exception);
                }

                // Remains null when encryption failed and the exception handler returned instead
                // of throwing.
                return encryptedPassword;
            }
        }

        /// <summary>
        /// Closes the client session.
        /// </summary>
        public void CloseClientSession()
        {
            try
            {
                // A fresh SessionManagement instance is used for this close and disposed right
                // after; the field keeps its reference, so a later operation without a new Open
                // call would still use the closed session.
                using (SessionManagement sessionManagement = SessionManagementFactory.GetInstance())
                {
                    // closes the session, even if it was created on another thread or context (the COM framework
                    // can create a context for every thread)
                    sessionManagement.CloseSession(_clientSession);
                }
            }
            catch (BaseException baseException)
            {
                ExceptionHelper.HandleBaseException(baseException);
            }
            catch (Exception exception)
            {
                ExceptionHelper.HandleException(exception);
            }
        }

        /// <summary>
        /// Creates a work order and attaches it to the session.
        /// </summary>
        /// <returns>An integer identifying the id of the work order that was created.</returns>
        public int CreateWorkOrder(IWorkOrderWrapper workOrderWrapper,
                                   string issueDescriptionNoteText,
                                   string attachmentName,
                                   object attachment)
        {
            // Both the DBSession and the work order come from the wrapper, so this method never
            // closes the session; it connects, runs one transaction, and turns auto-logging off in
            // the outer finally block.
            DBSession dbSession = null;
            WorkOrder workOrder = null;

            try
            {
                try
                {
                    dbSession = workOrderWrapper.DBSession;

                    // The variable is reassigned to the object returned by Connect, which the
                    // using block disposes at its end; the finally block below therefore calls
                    // Connect again before ending auto-logging.
                    using (dbSession = dbSession.Connect())
                    {
                        try
                        {
                            // The transaction begins before write auto-logging; rollback in the
                            // catch and EndAutoLogActivity in the outer finally undo both on a
                            // failure, and the finally also ends logging on success.
                            dbSession.BeginTransaction();
                            dbSession.BeginAutoLogActivity(DBCommandType.Write);

                            workOrder = workOrderWrapper.WorkOrder;

                            // conditionally add the issue description note
                            if (issueDescriptionNoteText != null && issueDescriptionNoteText.Trim() != string.Empty)
                            {
                                // Whitespace-only text is treated as absent, so three spaces add
                                // no note; the note is credited to the session's principal name.
                                IssueDescriptionWorkOrderNote issueDescriptionNote = new IssueDescriptionWorkOrderNote(_clientSession.PrincipalName);
                                issueDescriptionNote.Text = issueDescriptionNoteText;
                                workOrder.IssueDescriptionNotes.Add(issueDescriptionNote);
                            }

                            HelpDesk.HelpDesk helpDesk = HelpDeskFactory.GetInstance(_clientSession.ClientCredentials);

                            try
                            {
                                // The policy-matching step runs in both branches; when the caller
                                // already assigned a technician it is captured first and written
                                // back afterwards, so the work order keeps the caller's technician
                                // whatever the step sets.
                                if (workOrder.AssignedTechnician == null)
                                {
                                    helpDesk.HandlePolicyMatchingCriteriaChanged(dbSession, workOrder);
                                }
                                else
                                {
                                    TechnicianInfo assignedTechnician = workOrder.AssignedTechnician;
                                    helpDesk.HandlePolicyMatchingCriteriaChanged(dbSession, workOrder);
                                    workOrder.AssignedTechnician = assignedTechnician;
                                }

                                // Stamped after the policy step, so the saved work order records
                                // this session's principal and the current local time as its last
                                // modification.
                                workOrder.LastModifiedBy = new TechnicianInfo(_clientSession.PrincipalName);
                                workOrder.LastModifiedDate = DateTime.Now;

                                // create the work order and attach it to the session
                                helpDesk.PersistWorkOrder(dbSession, workOrder);
                                // Set immediately after persistence so the wrapper treats the work
                                // order as attached to the session even when a later step such as
                                // the attachment fails.
                                workOrderWrapper.IsWorkOrderAttachedToSession = true;

                                // save prior to adding attachment because the attachment needs the serial object id established for the work order;
                                // also, if save changes is called in the inner connection, it must be called in this connection to officially
                                // save the work order
                                dbSession.SaveChanges();

                                // conditionally add the attachment
                                AddAttachment(dbSession, workOrder, attachmentName, attachment);
                            }
                            finally
                            {
                                // The HelpDesk instance is disposed on success and failure alike,
                                // before commit or rollback happens.
                                helpDesk?.Dispose();
                            }

                            // Commit comes only after the attachment is stored, so the work order
                            // and its attachment record are kept or discarded together.
                            dbSession.CommitTransaction();
                        }
                        catch (Exception)
                        {
                            // When a work order was obtained, its stored attachment files are
                            // deleted by id before the rollback, because files go through
                            // FileStorage rather than dbSession; an error during that cleanup is
                            // logged and does not replace the original exception.
                            if (workOrder != null)
                            {
                                int workOrderId = workOrder.Id;

                                try
                                {
                                    IdCollection workOrdersToDelete = new IdCollection();
                                    workOrdersToDelete.Add(workOrderId);

                                    DeleteAttachments(workOrdersToDelete);
                                }
                                catch (Exception exceptionDuringDeletingAttachments)
                                {
                                    Log.Error(exceptionDuringDeletingAttachments, "Error occurred deleting attachments for created workorder");
                                }
                            }

                            dbSession.RollbackTransaction();

                            // A bare throw keeps the original exception and stack trace, so the
                            // handlers below see the real failure rather than the cleanup.
                            throw;
                        }
                    }
                }
                catch (BaseException baseException)
                {
                    ExceptionHelper.HandleBaseException(baseException);
                }
                catch (Exception exception)
                {
                    ExceptionHelper.HandleException(exception);
                }
            }
            finally
            {
                // Runs on every path once the wrapper's session was read; it reconnects because
                // the connected object from the using block has already been disposed.
                if (dbSession != null)
                {
                    using (dbSession = dbSession.Connect())
                    {
                        dbSession.EndAutoLogActivity();
                    }
                }
            }

            // The id is read from the wrapper after all the work above, so it reflects what the
            // wrapper reports once the work order was persisted.
            return workOrderWrapper.Id;
        }

        /// <summary>
        /// Runs the policy-matching step on the wrapper's work order inside the wrapper's DBSession
        /// without calling SaveChanges or committing, so persisting the result is left to a later
        /// call such as UpdateWorkOrder.
        /// </summary>
        public void HandlePolicyMatchingCriteriaChanged(IWorkOrderWrapper workOrderWrapper)
        {
            DBSession dbSession = null;
            WorkOrder workOrder = null;

            try
            {
                dbSession = workOrderWrapper.DBSession;

                using (dbSession = dbSession.Connect())
                {
                    workOrder = workOrderWrapper.WorkOrder;
                    
                    using (HelpDesk.HelpDesk helpDesk = HelpDeskFactory.GetInstance(_clientSession.ClientCredentials))
                    {
                        helpDesk.HandlePolicyMatchingCriteriaChanged(dbSession, workOrder);
                    }
                }
            }
            catch (BaseException baseException)
            {
                ExceptionHelper.HandleBaseException(baseException);
            }
            catch (Exception exception)
            {
                ExceptionHelper.HandleException(exception);
            }
        }

        /// <summary>
        /// Gets a work order from data storage.
        /// </summary>
        /// <returns>A work order wrapper that wraps a TrackIt.Core.BOM.HelpDesk.WorkOrder object.</returns>
        public IWorkOrderWrapper GetWorkOrder(int workOrderId, bool lockWorkOrder)
        {
            DBSession dbSession = null;
            WorkOrder workOrder = null;
            IWorkOrderWrapper workOrderWrapper = null;

            try
            {
                // NOTE: purposely do not close the dbSession in this instance because the work order is the ITEM we are returning
                dbSession = DBSession.OpenNew(_clientSession.ClientCredentials);

                // The session opened above is connected only for the load; it is not closed
                // because the wrapper takes ownership of it.
                using (dbSession = dbSession.Connect())
                {
                    // With lockWorkOrder true, the private GetWorkOrder throws a lock error when
                    // the lock could not be taken; unlocked reads do not throw for that reason.
                    workOrder = GetWorkOrder(dbSession, workOrderId, lockWorkOrder);
                }

                // The still-open DBSession travels with the work order, so UpdateWorkOrder and
                // CreateWorkOrder on this wrapper reuse it, and a lock taken here is released when
                // PersistWorkOrder unlocks the work order.
                workOrderWrapper = new WorkOrderWrapper(dbSession, workOrder, true);

                return workOrderWrapper;
            }
            catch (BaseException baseException)
            {
                ExceptionHelper.HandleBaseException(baseException);
            }
            catch (Exception exception)
            {
                ExceptionHelper.HandleException(exception);
            }

            // Reached only when a handler returns instead of throwing; the wrapper is then still
            // null.
            return workOrderWrapper;
        }

        /// <summary>
        /// Updates the work order.
        /// </summary>
        public void UpdateWorkOrder(IWorkOrderWrapper workOrderWrapper)
        {
            WorkOrder workOrder = null;
            DBSession dbSession = null;

            try
            {
                dbSession = workOrderWrapper.DBSession;

                using (dbSession = dbSession.Connect())
                {
                    workOrder = workOrderWrapper.WorkOrder;
                    // Persisting stamps the last-modified details, saves, and releases the lock if
                    // the load took one; the wrapper's session itself stays open.
                    PersistWorkOrder(dbSession, workOrder);
                }
            }
            catch (BaseException baseException)
            {
                ExceptionHelper.HandleBaseException(baseException);
            }
            catch (Exception exception)
            {
                ExceptionHelper.HandleException(exception);
            }
        }

        /// <summary>
        /// Closes the assignment state workorder, optionally associating a resolution note with the workorder action.
        /// </summary>
        /// <param name="workOrderId">The workorder id.  This value cannot be '-1'.</param>
        /// <param name="resolutionNoteText">The resolution note text.  This value may be '-1' or '--Select--', but may not be the empty string.  It is fine for this value to not be specified (ie. 'default' VB.net).</param>
        /// <param name="closeParent">Whether the workorder's parent should also be closed.  This value is ignored if the workorder is an Incident.  It is also ignored if the assignment has no parent--VERY IMPORTANT--this is so the mainframe can always pass true.</param>
        public void CloseAssignment(int workOrderId, string resolutionNoteText, bool closeParent)
        {
            // closeParent is forwarded unchanged; CloseWorkOrder passes it only to the assignment
            // close call, never to an incident.
            CloseWorkOrder(workOrderId, resolutionNoteText, closeParent);
        }

        /// <summary>
        /// Closes the incident state workorder, optionally associating a resolution note with the workorder action.
        /// </summary>
        /// <param name="workOrderId">The workorder id.  This value cannot be '-1'.</param>
        /// <param name="resolutionNoteText">The resolution note text.  This value may be '-1' or '--Select--', but may not be the empty string.  It is fine for this value to not be specified (ie. 'default' VB.net).</param>
        public void CloseIncident(int workOrderId, string resolutionNoteText)
        {
            // An incident has no parent to close, so false is passed for closeParent.
            CloseWorkOrder(workOrderId, resolutionNoteText, false);
        }

        /// <summary>
        /// Adds an issue description note to the workorder.
        /// </summary>
        /// <param name="workOrderId">A workorder id.</param>
        /// <param name="text">The note text.</param>
        /// <param name="isPrivate">Whether the note is private or not (a private note is for technicians only.)</param>
        public void AddIssueDescriptionWorkOrderNote(int workOrderId, string text, bool isPrivate)
        {
            // The three-argument overloads always request a lock on the work order; the
            // four-argument versions let the caller read it unlocked instead.
            AddIssueDescriptionWorkOrderNote(workOrderId, text, isPrivate, true);
        }

        /// <summary>
        /// Adds a technician workorder note to the workorder.
        /// </summary>
        /// <param name="workOrderId">A workorder id.</param>
        /// <param name="text">The note text.</param>
        /// <param name="isPrivate">Whether the note is private or not (a private note is for technicians only.)</param>
        public void AddTechnicianWorkOrderNote(int workOrderId, string text, bool isPrivate)
        {
            AddTechnicianWorkOrderNote(workOrderId, text, isPrivate, true);
        }

        /// <summary>
        /// Adds a resolution note to the workorder.
        /// </summary>
        /// <param name="workOrderId">A workorder id.</param>
        /// <param name="text">The note text.</param>
        public void AddResolutionWorkOrderNote(int workOrderId, string text)
        {
            AddResolutionWorkOrderNote(workOrderId, text, true);
        }

        /// <summary>
        /// Adds a workorder attachment.
        /// </summary>
        /// <param name="workOrderId">A workorder id.</param>
        /// <param name="attachmentName">The attachment name.  When downloaded, this is the file name.</param>
        /// <param name="attachment">The attachment data.  This MUST be an object array of bytes.  The data type in TrackIt is 'byte[]'.</param>
        public void AddWorkOrderAttachment(int workOrderId, string attachmentName, object attachment)
        {
            // Always requests a lock; the work order is persisted by AddAttachment only when the
            // name and data are usable.
            AddWorkOrderAttachment(workOrderId, attachmentName, attachment, true);
        }

        /// <summary>
        /// Gets the workorder attachment.
        /// </summary>
        /// <param name="workOrderId">A workorder id.</param>
        /// <param name="attachmentName">The attachment name.</param>
        /// <returns>The attachment data.  This is an object array of bytes.</returns>
        public object GetWorkOrderAttachment(int workOrderId, string attachmentName)
        {
            // The session is passed to HelpDesk as opened, without a Connect call, and the finally
            // block closes it whether the read succeeded or not.
            DBSession dbSession = DBSession.OpenNew(_clientSession.ClientCredentials);
            FileContent content = null;

            try
            {
                using (HelpDesk.HelpDesk helpDesk = HelpDeskFactory.GetInstance(_clientSession.ClientCredentials))
                {
                    content = helpDesk.GetWorkOrderAttachment(dbSession, workOrderId, attachmentName);
                }
            }
            catch (BaseException baseException)
            {
                ExceptionHelper.HandleBaseException(baseException);
            }
            catch (Exception exception)
            {
                ExceptionHelper.HandleException(exception);
            }
            finally
            {
                CleanUp(dbSession, true);
            }

            // Returns the stored raw bytes; the add methods instead expect an object array of
            // boxed bytes as input.
            return content.RawBytes;
        }

        public IErrorInfo GetErrorInfo(string errorString)
        {
            IErrorInfo errorInfo = null;

            try
            {
                // The error string is handed to the ErrorInfo constructor as given; null is
                // returned when construction failed and the handler did not throw.
                errorInfo = new ErrorInfo(errorString);
            }
            catch (BaseException baseException)
            {
                ExceptionHelper.HandleBaseException(baseException);
            }
            catch (Exception exception)
            {
                ExceptionHelper.HandleException(exception);
            }

            return errorInfo;
        }

        public IWorkOrderWrapperFactory GetWorkOrderWrapperFactory()
        {
            // The factory receives only the current session's credentials, so it must be obtained
            // after a session is opened.
            return new WorkOrderWrapperFactory(_clientSession.ClientCredentials);
        }

        public ISolutionWrapper GetSolution(int solutionId, bool lockSolution)
        {
            DBSession dbSession = null;
            Solution solution = null;
            ISolutionWrapper solutionWrapper = null;

            try
            {
                dbSession = DBSession.OpenNew(_clientSession.ClientCredentials);

                using (dbSession = dbSession.Connect())
                {
                    // A request with lockSolution true always fails in the private GetSolution
                    // with NotSupportedException, which then goes to the handlers below.
                    solution = GetSolution(dbSession, solutionId, lockSolution);
                }

                // Unlike the work-order wrapper, this wrapper receives only the solution; the
                // DBSession opened above is not closed by this method.
                solutionWrapper = new SolutionWrapper(solution);

                return solutionWrapper;
            }
            catch (BaseException baseException)
            {
                ExceptionHelper.HandleBaseException(baseException);
            }
            catch (Exception exception)
            {
                ExceptionHelper.HandleException(exception);
            }

            return solutionWrapper;
        }

        public object GetSolutionAttachment(int solutionId, string attachmentName)
        {
            // Same shape as GetWorkOrderAttachment: no Connect call, and the session is closed in
            // finally on every path.
            DBSession dbSession = DBSession.OpenNew(_clientSession.ClientCredentials);
            FileContent content = null;

            try
            {
                using (HelpDesk.HelpDesk helpDesk = HelpDeskFactory.GetInstance(_clientSession.ClientCredentials))
                {
                    content = helpDesk.GetSolutionAttachment(dbSession, solutionId, attachmentName);
                }
            }
            catch (BaseException baseException)
            {
                ExceptionHelper.HandleBaseException(baseException);
            }
            catch (Exception exception)
            {
                ExceptionHelper.HandleException(exception);
            }
            finally
            {
                CleanUp(dbSession, true);
            }

            return content.RawBytes;
        }

        /// <summary>
        /// Opens the technician client session2.
        /// </summary>
        public IClientSessionWrapper OpenTechnicianClientSession2(string loginName,
                                                                  string loginPassword,
                                                                  string applicationName,
                                                                  bool isAuthenticationTrusted,
                                                                  bool closeExistingSession)
        {
            // closeExistingSession is forwarded into LoginInfo, so a caller can open a technician
            // session without ending one that already exists.
            OpenClientSession(loginName, loginPassword, null, null, applicationName, isAuthenticationTrusted, LoginType.Technician, closeExistingSession);
            return new ClientSessionWrapper(_clientSession);
        }

        /// <summary>
        /// Sends the e-mail.  VERY IMPORTANT: The return value is the Notification.Message Id that can be used to query for the status of the message.  GET THIS VALUE.
        /// </summary>
        public int SendEmail(string fromAddress,
                             string toAddress,
                             string subject,
                             string body)
        {
            try
            {
                string validatedFromAddress = fromAddress;

                // A null or empty sender falls back to the configured notification From address,
                // so passing an empty string sends from
                // EmailNotificationConfiguration.FromAddress.
                if (ValueUtility.IsEmptyOrNullString(validatedFromAddress))
                {
                    validatedFromAddress = Administration.Administration.ConfigurationManager.EmailNotificationConfiguration.FromAddress;
                }

                // if the body is not null, wrap it in the proper <html> tags
                if (body != null)
                {
                    // A null body is passed on as null; any other body, an empty string included,
                    // is wrapped in HTML tags first.
                    body = HtmlDecorator.WrapInHtml(body);
                }

                // On success the id returned by Email.Send goes straight to the caller; any
                // exception is logged and turned into -1, so callers must check for -1 before
                // querying message status.
                return Email.Send(validatedFromAddress,
                                  toAddress,
                                  subject,
                                  body);
            }
            catch (Exception exception)
            {
                Log.Error(exception);

                return -1;
            }
        }

        /// <summary>
        /// Processes an email request message, by setting the FromAddress/ToAddress/Subject/Body and populating (conditionally) the attachment.  This method will embeded the
        /// wrapped body (ie. the entire body wrapped in the html->body tags) into the TOP of the original body tag, followed by the status message.  For example:
        /// 
        /// &lt;html&gt;
        ///     &lt;body&gt;
        ///         &lt;p style="font-family:Trebuchet MS,Arial;font-size:1.0em;color:rgb(255,0,0);font-weight:bold;margin:0 0 0.5em;padding:2px;line-height:1;font-style:italic"
        ///         &lt;b&gt;Status:&lt;/b&gt; Proccessed the email -successfuly- and created an Incident.
        ///         &lt;br/&gt;
        ///         &lt;b&gt;Product Type:&lt;/b&gt; hardware
        ///         &lt;br/&gt;
        ///         &lt;b&gt;Category:&lt;/b&gt; laptop
        ///         &lt;br/&gt;
        ///         &lt;b&gt;Requestor:&lt;/b&gt; (requestor name)
        ///         &lt;br/&gt;
        ///         &lt;b&gt;Technician:&lt;/b&gt; (technician name)
        ///         &lt;hr /&gt;
        ///         This is the wrapped body from the outgoing message! &lt;- the wrapped body tag, and all of its contents.
        ///     &lt;/body&gt;
        /// &lt;/html&gt;
        /// 
        /// 
        /// 
        /// 
        /// </summary>
        public void ProcessEmailRequestMessage(string fromDisplayName,
                                               string fromAddress,
                                               string toDisplayName,
                                               string toAddress,
                                               string subject,
                                               string body,
                                               object attachmentNames,
                                               object attachments)
        {
            // The COM arrays arrive typed as object; these casts run before any try block and
            // throw InvalidCastException for anything other than an object array.
            object[] arrAttachmentNames = (object[]) attachmentNames;
            object[] arrAttachments = (object[]) attachments;
            // Null and zero-length arrays both count as absent, so an empty names array together
            // with null attachments means no attachments at all.
            bool hasAttachments = (arrAttachmentNames != null && arrAttachmentNames.Length > 0);
            bool attachmentsExists = (arrAttachments != null && arrAttachments.Length > 0);

            // Opened before the try so the finally block can always end auto-logging and close it,
            // whatever fails inside.
            DBSession dbSession = DBSession.OpenNew(_clientSession.ClientCredentials);

            try
            {
                try
                {
                    using (dbSession = dbSession.Connect())
                    {
                        try
                        {
                            // Argument validation below runs after the transaction has begun, so
                            // an invalid call still goes through RollbackTransaction before
                            // reaching the handlers.
                            dbSession.BeginTransaction();
                            dbSession.BeginAutoLogActivity(DBCommandType.Write);

                            // ensure that if attachment names are specified...the attachments must also be specified
                            if (hasAttachments && (!attachmentsExists))
                            {
                                throw new ArgumentException("If attachment names are specified the attachments must also be specified.");
                            }

                            // Together with the check above this requires both arrays present or
                            // both absent: names of length 2 with null attachments fail the first
                            // check, null names with one attachment fail this one.
                            if (!(hasAttachments))
                            {
                                if (attachmentsExists)
                                {
                                    throw new ArgumentException("If attachments are specified the attachment names must also be specified.");
                                }
                            }

                            // When used, the arrays are paired by index: names[i] is the file name
                            // for attachments[i].
                            bool shouldUseAttachments = (hasAttachments && attachmentsExists);

                            // ensure that attachment names and attachments have the same length
                            if (shouldUseAttachments && (arrAttachmentNames.Length != arrAttachments.Length))
                            {
                                throw new ArgumentException("The attachments and attachment names arrays must be the same length.");
                            }

                            using (HelpDesk.HelpDesk helpDesk = HelpDeskFactory.GetInstance(_clientSession.ClientCredentials))
                            {
                                // create the empty message
                                Message message = new Message();

                                // handle the FROM address
                                message.FromAddress = new FromAddress(fromAddress, fromDisplayName);

                                // handle the TO addresses
                                AddMessageToAddresses(toDisplayName, toAddress, message);

                                // handle the subject
                                message.Subject = subject;

                                // handler the create date
                                message.CreateDate = DateTime.Now;

                                // only add the body if it exists
                                message.Body = body;

                                // add any attachments now
                                if (shouldUseAttachments)
                                {
                                    // Each pair goes through AddAttachment; a blank name or a null
                                    // data element is skipped silently, and every name must be a
                                    // string and every data element an object array of boxed
                                    // bytes.
                                    for (int i = 0; i < arrAttachments.Length; i++)
                                    {
                                        AddAttachment(dbSession, message, (string) arrAttachmentNames[i], arrAttachments[i]);
                                    }
                                }

                                // push this message through the ExecuteEmailRequest policy.
                                helpDesk.ExecuteEmailRequestPolicy(dbSession, message);

                                // save
                                dbSession.SaveChanges();
                            }

                            dbSession.CommitTransaction();
                        }
                        catch (Exception)
                        {
                            dbSession.RollbackTransaction();

                            throw;
                        }
                    }
                }
                catch (BaseException baseException)
                {
                    ExceptionHelper.HandleBaseException(baseException);
                }
                catch (Exception exception)
                {
                    ExceptionHelper.HandleException(exception);
                }
            }
            finally
            {
                // tunr off auto logging BEFORE CleaningUp!!!!
                using (dbSession = dbSession.Connect())
                {
                    // The connected object from the using block has been disposed, so the session
                    // is reconnected to end auto-logging and only then closed.
                    dbSession.EndAutoLogActivity();
                }
                
                CleanUp(dbSession, true);
            }
        }

        /// <summary>
        /// The three public variants differ only in the EventType passed: status notification,
        /// informational error or error.
        /// </summary>
        public void CreateEmailRequestSystemLogStatusMessage(int messageMetadataId, object messageParams, string details)
        {
            CreateEmailRequestSystemLogMessage(messageMetadataId, messageParams, EventType.StatusNotification, details);
        }

        public void CreateEmailRequestSystemLogInfoMessage(int messageMetadataId, object messageParams, string details)
        {
            CreateEmailRequestSystemLogMessage(messageMetadataId, messageParams, EventType.InformationalError, details);
        }

        public void CreateEmailRequestSystemLogErrorMessage(int messageMetadataId, object messageParams, string details)
        {
            CreateEmailRequestSystemLogMessage(messageMetadataId, messageParams, EventType.Error, details);
        }

        public void ApproveRequestForChange(int decisionId, int userId, string noteText)
        {
            DBSession dbSession = DBSession.OpenNew(_clientSession.ClientCredentials);

            try
            {
                using (dbSession = dbSession.Connect())
                {
                    // The approver's full name comes from the connected session's credentials and
                    // is read before the transaction starts.
                    string fullName = dbSession.Credentials.FullName;
                    dbSession.BeginTransaction();

                    try
                    {
                        using (ChangeManagement.ChangeManagement changeManagement = ChangeManagementFactory.GetInstance(_clientSession.ClientCredentials))
                        {
                            // A null or empty note selects the overload without a note text, so an
                            // empty string records no note.
                            if (string.IsNullOrEmpty(noteText))
                            {
                                changeManagement.ApproveRequestForChange(dbSession, decisionId, userId, fullName);
                            }
                            else
                            {
                                changeManagement.ApproveRequestForChange(dbSession, decisionId, userId, fullName, noteText);
                            }

                            dbSession.SaveChanges();
                            dbSession.CommitTransaction();
                        }
                    }
                    finally
                    {
                        // Runs on success and failure; rollback happens only while a transaction
                        // is still current, and an exception then continues to the outer handlers.
                        if (dbSession.CurrentTransaction != null)
                        {
                            dbSession.RollbackTransaction();
                        }
                    }
                }
            }
            catch (BaseException baseException)
            {
                ExceptionHelper.HandleBaseException(baseException);
            }
            catch (Exception exception)
            {
                ExceptionHelper.HandleException(exception);
            }
            finally
            {
                // Closes the session on every path, after the inner transaction handling has
                // finished.
                CleanUp(dbSession, true);
            }
        }

        public void RejectRequestForChange(int decisionId, int userId, string noteText)
        {
            DBSession dbSession = DBSession.OpenNew(_clientSession.ClientCredentials);

            try
            {
                using (dbSession = dbSession.Connect())
                {
                    string fullName = dbSession.Credentials.FullName;

                    using (ChangeManagement.ChangeManagement changeManagement = ChangeManagementFactory.GetInstance(_clientSession.ClientCredentials))
                    {
                        dbSession.BeginTransaction();

                        try
                        {
                            // Unlike approval, the note text is always passed here, even when null
                            // or empty, and the transaction begins inside the ChangeManagement
                            // using block.
                            changeManagement.RejectRequestForChange(dbSession, decisionId, userId, fullName, noteText);

                            dbSession.SaveChanges();
                            dbSession.CommitTransaction();
                        }
                        finally
                        {
                            if (dbSession.CurrentTransaction != null)
                            {
                                dbSession.RollbackTransaction();
                            }
                        }
                    }
                }
            }
            catch (BaseException baseException)
            {
                ExceptionHelper.HandleBaseException(baseException);
            }
            catch (Exception exception)
            {
                ExceptionHelper.HandleException(exception);
            }
            finally
            {
                CleanUp(dbSession, true);
            }
        }

        public void RequestInformation(int decisionId, int userId, string noteText)
        {
            DBSession dbSession = DBSession.OpenNew(_clientSession.ClientCredentials);

            try
            {
                using (dbSession = dbSession.Connect())
                {
                    string fullName = dbSession.Credentials.FullName;

                    using (ChangeManagement.ChangeManagement changeManagement = ChangeManagementFactory.GetInstance(_clientSession.ClientCredentials))
                    {
                        dbSession.BeginTransaction();

                        try
                        {
                            // Follows the same sequence as RejectRequestForChange: full name from
                            // credentials, transaction around the ChangeManagement call,
                            // SaveChanges then commit, and rollback in finally while a transaction
                            // is still open.
                            changeManagement.RequestInformation(dbSession, decisionId, userId, fullName, noteText);

                            dbSession.SaveChanges();
                            dbSession.CommitTransaction();
                        }
                        finally
                        {
                            if (dbSession.CurrentTransaction != null)
                            {
                                dbSession.RollbackTransaction();
                            }
                        }
                    }
                }
            }
            catch (BaseException baseException)
            {
                ExceptionHelper.HandleBaseException(baseException);
            }
            catch (Exception exception)
            {
                ExceptionHelper.HandleException(exception);
            }
            finally
            {
                CleanUp(dbSession, true);
            }
        }

        /// <summary>
        /// Validate if the emailAddress is the email of the requestor of the workOder
        /// </summary>
        public bool ValidateSenderEMailForWorkorder(int workOrderId, string emailAddress)
        {
            // Starts false, so a handled failure, a missing work order, a missing requestor or a
            // requestor without an e-mail address all give false.
            bool isValidSender = false;
            string requestorEmail = null;
            DBSession dbSession = null;
            WorkOrder workOrder = null;

            try
            {
                dbSession = DBSession.OpenNew(_clientSession.ClientCredentials);

                using (dbSession = dbSession.Connect())
                    using (HelpDesk.HelpDesk helpDesk = HelpDeskFactory.GetInstance(_clientSession.ClientCredentials))
                    {
                        // Pass in unlocked so other users are not blocked while email response is validated
                        workOrder = helpDesk.GetWorkOrder(dbSession, workOrderId, false);
                        if (workOrder != null && workOrder.Requestor != null && workOrder.Requestor.TryGetEmailAddress(out requestorEmail) &&
                            string.Equals(emailAddress, requestorEmail, StringComparison.CurrentCultureIgnoreCase))
                        {
                            isValidSender = true;
                        }
                    }
            }
            catch (BaseException baseException)
            {
                ExceptionHelper.HandleBaseException(baseException);
            }
            catch (Exception exception)
            {
                ExceptionHelper.HandleException(exception);
            }
            finally
            {
                // The work order is detached from the session before the session closes, even
                // though it was read unlocked.
                CleanUp(dbSession, true, workOrder, true);
            }

            return isValidSender;
        }

        public bool IsWorkorderClosed(int workOrderId)
        {
            // Mirrors workOrder.IsClosed; stays false when a failure is handled without
            // rethrowing.
            bool result = false;
            DBSession dbSession = null;
            WorkOrder workOrder = null;

            try
            {
                dbSession = DBSession.OpenNew(_clientSession.ClientCredentials);

                using (dbSession = dbSession.Connect())
                    using (HelpDesk.HelpDesk helpDesk = HelpDeskFactory.GetInstance(_clientSession.ClientCredentials))
                    {
                        // Pass in unlocked so other users are not blocked while email response is validated
                        workOrder = helpDesk.GetWorkOrder(dbSession, workOrderId, false);
                        if (workOrder.IsClosed)
                        {
                            result = true;
                        }
                    }
            }
            catch (BaseException baseException)
            {
                ExceptionHelper.HandleBaseException(baseException);
            }
            catch (Exception exception)
            {
                ExceptionHelper.HandleException(exception);
            }
            finally
            {
                CleanUp(dbSession, true, workOrder, true);
            }

            return result;
        }

        public bool IsExistingWorkorder(int workOrderId)
        {
            var isExistingWorkorder = false;
            DBSession dbSession = null;
            WorkOrder workOrder = null;

            try
            {
                dbSession = DBSession.OpenNew(_clientSession.ClientCredentials);

                using (dbSession = dbSession.Connect())
                    using (HelpDesk.HelpDesk helpDesk = HelpDeskFactory.GetInstance(_clientSession.ClientCredentials))
                    {
                        // Pass in unlocked so other users are not blocked while email response is validated
                        workOrder = helpDesk.GetWorkOrder(dbSession, workOrderId, false);
                        // A null result means the work order does not exist; the
                        // ObjectNotFoundException catch below also maps that kind of lookup
                        // failure to false without passing it to ExceptionHelper, while other
                        // errors still reach the handlers.
                        if (workOrder != null)
                        {
                            isExistingWorkorder = true;
                        }
                    }
            }
            catch (ObjectNotFoundException)
            {
            }
            catch (BaseException baseException)
            {
                ExceptionHelper.HandleBaseException(baseException);
            }
            catch (Exception exception)
            {
                ExceptionHelper.HandleException(exception);
            }
            finally
            {
                CleanUp(dbSession, true, workOrder, true);
            }

            return isExistingWorkorder;
        }

        public string GetLocalizedEmailSummary(string fromDisplayName, 
                                               string fromAddress, 
                                               string toDisplayName, 
                                               string toAddress, 
                                               string subject, 
                                               string body, 
                                               object attachmentNames)
        {
            // Builds the same message as ProcessEmailRequestMessage but only to obtain a summary
            // string; no transaction is opened, no auto-logging starts and nothing is saved.
            string result = string.Empty;

            object[] arrAttachmentNames = (object[]) attachmentNames;
            // Only names are needed here; attachment data is never accepted, so the summary can
            // list file names without their content.
            bool hasAttachments = (arrAttachmentNames != null && arrAttachmentNames.Length > 0);

            DBSession dbSession = DBSession.OpenNew(_clientSession.ClientCredentials);

            try
            {
                using (dbSession = dbSession.Connect())
                {
                    using (HelpDesk.HelpDesk helpDesk = HelpDeskFactory.GetInstance(_clientSession.ClientCredentials))
                    {
                        // create the empty message
                        Message message = new Message();

                        // handle the FROM address
                        message.FromAddress = new FromAddress(fromAddress, fromDisplayName);

                        // handle the TO addresses
                        AddMessageToAddresses(toDisplayName, toAddress, message);

                        // handle the subject
                        message.Subject = subject;

                        // handler the create date
                        message.CreateDate = DateTime.Now;

                        // only add the body if it exists
                        message.Body = body;

                        // For names a.txt and b.pdf two attachments are added, each with null
                        // FileData; every element must be a string or the cast throws.
                        if (hasAttachments)
                        {
                            for (int i = 0; i < arrAttachmentNames.Length; i++)
                            {
                                Attachment attachment = new Attachment();
                                attachment.FileName = (string) arrAttachmentNames[i];
                                attachment.FileData = null;

                                message.Attachments.Add(attachment);
                            }
                        }

                        // push this message through the ExecuteEmailRequest policy.
                        result = helpDesk.BuildLocalizedEmailSummary(dbSession, message);
                    }
                }
            }
            catch (BaseException baseException)
            {
                ExceptionHelper.HandleBaseException(baseException);
            }
            catch (Exception exception)
            {
                ExceptionHelper.HandleException(exception);
            }
            finally
            {
                CleanUp(dbSession, true);
            }

            return result;
        }

        public bool TryGetSkillRoutingTechnician(string requestor, string department, string location, string type, string subType, string category, string priority, out string skillRoutingTechnician)
        {
            bool hasSkillRoutingTechnician = false;
            // The out value is set to null first so it is defined even when the lookup fails and
            // the handler returns.
            skillRoutingTechnician = null;

            var dbSession = DBSession.OpenNew(this._clientSession.ClientCredentials);

            try
            {
                using (dbSession = dbSession.Connect())
                {
                    // This HelpDesk is built from the connected session's credentials rather than
                    // from _clientSession directly.
                    using (var helpDesk = HelpDeskFactory.GetInstance(dbSession.Credentials))
                    {
                        hasSkillRoutingTechnician = helpDesk.TryGetSkillRoutingTechnician(dbSession, requestor, department, location, type, subType, category, priority, out skillRoutingTechnician);
                    }
                }
            }
            catch (BaseException baseException)
            {
                ExceptionHelper.HandleBaseException(baseException);
            }
            catch (Exception exception)
            {
                ExceptionHelper.HandleException(exception);
            }
            finally
            {
                CleanUp(dbSession, true);
            }

            return hasSkillRoutingTechnician;
        }

        public void AddIssueDescriptionWorkOrderNote(int workOrderId, string text, bool isPrivate, bool lockWorkOrder)
        {
            IssueDescriptionWorkOrderNote issueDescriptionWorkOrderNote = new IssueDescriptionWorkOrderNote(_clientSession.PrincipalName);
            // The delegate puts the note into IssueDescriptionAndTechnicianNotes; an empty CC
            // string is passed, so no CC addresses are merged.
            AddWorkOrderNote(workOrderId, issueDescriptionWorkOrderNote, text, isPrivate, delegate(WorkOrder workOrder, WorkOrderNote workOrderNote) { workOrder.IssueDescriptionAndTechnicianNotes.Add((IssueDescriptionWorkOrderNote)workOrderNote); }, lockWorkOrder, string.Empty);
        }

        public void AddTechnicianWorkOrderNote(int workOrderid, string text, bool isPrivate, bool lockWorkOrder)
        {
            TechnicianWorkOrderNote technicianWorkOrderNote = new TechnicianWorkOrderNote(_clientSession.PrincipalName);
            // Same flow as the issue-description note, with the note added to TechnicianNotes.
            AddWorkOrderNote(workOrderid, technicianWorkOrderNote, text, isPrivate, delegate(WorkOrder workOrder, WorkOrderNote workOrderNote) { workOrder.TechnicianNotes.Add((TechnicianWorkOrderNote)workOrderNote); }, lockWorkOrder, string.Empty);
        }

        public void AddResolutionWorkOrderNote(int workOrderId, string text, bool lockWorkOrder)
        {
            ResolutionWorkOrderNote resolutionWorkOrderNote = new ResolutionWorkOrderNote(_clientSession.PrincipalName);
            // Resolution notes are never private here: false is passed for isPrivate whatever the
            // caller wants.
            AddWorkOrderNote(workOrderId, resolutionWorkOrderNote, text, false, delegate(WorkOrder workOrder, WorkOrderNote workOrderNote) { workOrder.ResolutionNotes.Add((ResolutionWorkOrderNote)workOrderNote); }, lockWorkOrder, string.Empty);
        }

        public void AddWorkOrderAttachment(int workOrderId, string attachmentName, object attachment, bool lockWorkOrder)
        {
            DBSession dbSession = DBSession.OpenNew(_clientSession.ClientCredentials);
            WorkOrder workOrder = null;

            try
            {
                using (dbSession = dbSession.Connect())
                {
                    using (HelpDesk.HelpDesk helpDesk = HelpDeskFactory.GetInstance(_clientSession.ClientCredentials))
                    {
                        // The work order is loaded with the requested lock; AddAttachment then
                        // stores the file and persists the work order, which releases a lock taken
                        // here.
                        workOrder = GetWorkOrder(dbSession, workOrderId, lockWorkOrder);
                        AddAttachment(dbSession, workOrder, attachmentName, attachment);
                    }
                }
            }
            catch (BaseException baseException)
            {
                ExceptionHelper.HandleBaseException(baseException);
            }
            catch (Exception exception)
            {
                ExceptionHelper.HandleException(exception);
            }
            finally
            {
                CleanUp(dbSession, true, workOrder, true);
            }
        }

        public void InitializeFromAppConfigForWeb(string path)
        {
            // Enabling the web client data cache directory comes first, so the initialization that
            // follows runs with it already enabled.
            DeploymentValues.EnableWebClientDataCacheDirectory();
            InitializeFromAppConfig(path);
        }

        public bool HasPendingRequestForChange(int workOrderId)
        {
            bool hasPendingRequestForChange = false;
            DBSession dbSession = DBSession.OpenNew(_clientSession.ClientCredentials);

            try
            {
                using (dbSession = dbSession.Connect())
                {
                    using (ChangeManagement.ChangeManagement changeManagement = ChangeManagementFactory.GetInstance(_clientSession.ClientCredentials))
                    {
                        // The result stays false when a failure is handled without rethrowing,
                        // which looks the same as having no pending request.
                        hasPendingRequestForChange = changeManagement.HasPendingRequestForChange(dbSession, workOrderId);
                    }
                }
            }
            catch (BaseException baseException)
            {
                ExceptionHelper.HandleBaseException(baseException);
            }
            catch (Exception exception)
            {
                ExceptionHelper.HandleException(exception);
            }
            finally
            {
                CleanUp(dbSession, true);
            }

            return hasPendingRequestForChange;
        }
        #endregion

        #endregion

        #region Private Methods

        private static void InitializeLogging()
        {
            // Reads the logging settings from the component configuration and passes them to
            // Log.Initialize.
            LoggingConfiguration loggingConfiguration = RampComponentConfiguration.GetLoggingConfiguration();

            Log.Initialize(loggingConfiguration);
        }
        /// <summary>
        /// Loads the component assembly.
        /// </summary>
        private static Assembly LoadComponentAssembly(object sender, ResolveEventArgs args)
        {
            // args.Name is a display name such as Foo, Culture=neutral, PublicKeyToken=null; the
            // text before the first comma, Foo, becomes Foo.dll in this assembly's directory. A
            // name with no comma makes Substring throw, since IndexOf returns -1.
            string assemblyName = args.Name.Substring(0, args.Name.IndexOf(','));
            string executingPath = Assembly.GetExecutingAssembly().Location;
            string path = Path.GetDirectoryName(executingPath);
            string assemblyFullPath = Path.Combine(path, assemblyName + ".dll");

            try
            {
                // Returning null on any load failure tells the runtime this handler could not
                // resolve the assembly, so resolution fails the usual way.
                return Assembly.LoadFrom(assemblyFullPath);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Opens a client session using the login information and authentication
        /// hint.  
        /// </summary>
        private bool OpenClientSession(string loginName, 
                                       string loginPassword, 
                                       string impersonationLoginName, 
                                       string impersonationLoginPassword, 
                                       string applicationName, 
                                       bool isAuthenticationTrusted, 
                                       LoginType loginType, 
                                       bool closeExistingSession)
        {
            try
            {
                // NOTE: COM always uses the application/impersonation login 'model' to authenticate users, because 'Windows' integrated security is not supported in COM

                using (SessionManagement sessionManagement = SessionManagementFactory.GetInstance())
                {
                    // Untrusted is only the starting value; the branches below always replace it,
                    // so a trusted call uses Trusted and any other call uses VerifyPassword.
                    AuthenticationType authenticationType = AuthenticationType.Untrusted;

                    // when authentication is trusted that means that the authorization user is a Windows login and windows authentication was used to authenticate the user, so
                    // the password does not have to be validated, and so that TrackIt won't authentcate the windows user against itself.
                    // Note: This parameter may be reset in the session management object, because trusted authentication is disabled when authenticating and application/impersonated login name
                    if (isAuthenticationTrusted)
                    {
                        authenticationType = AuthenticationType.Trusted;
                    }
                    else
                    {
                        authenticationType = AuthenticationType.VerifyPassword;
                    }

                    LoginInfo loginInfo;
                    // With an impersonation name, LoginInfo receives both credential pairs;
                    // without one, it receives only the primary login together with the caller's
                    // closeExistingSession flag.
                    bool isImpersonationLoginNameDefined = IsImpersonationLoginNameDefined(impersonationLoginName);

                    // if the impersonation login name is not null nor empty, then create the login info object using the login name and password (for the application/integration account) and the impersonation login name and password.
                    if (isImpersonationLoginNameDefined)
                    {
                        // impersonation login is only supported for application users
                        loginInfo = new LoginInfo(applicationName, loginName, loginPassword, impersonationLoginName, impersonationLoginPassword, loginType, authenticationType,
                                                  true);
                    }
                    else
                    {
                        // The impersonation-free form is used for every user and technician
                        // session, since their callers pass null as the impersonation name.
                        loginInfo = new LoginInfo(applicationName, loginName, loginPassword, loginType, authenticationType, closeExistingSession);
                    }

                    // NOTE: purposely do not close the opened session, the ClientSession object is attached to the COM wrapper object
                    // EVERY callback includes a call to OpenClientSession, which can only be closed by an COM client who chooses to call close session
                    _clientSession = sessionManagement.OpenSession(loginInfo);
                }
            }
            catch (BaseException baseException)
            {
                ExceptionHelper.HandleBaseException(baseException);
            }
            catch (Exception exception)
            {
                ExceptionHelper.HandleException(exception);
            }

            // Returns the isAuthenticationTrusted argument unchanged; none of the callers in this
            // class use the result.
            return isAuthenticationTrusted;
        }

        private WorkOrder GetWorkOrder(DBSession dbSession, int workOrderId, bool lockWorkOrder)
        {
            WorkOrder workOrder = null;

            using (HelpDesk.HelpDesk helpDesk = HelpDeskFactory.GetInstance(_clientSession.ClientCredentials))
            {
                workOrder = helpDesk.GetWorkOrder(dbSession, workOrderId, lockWorkOrder);

                // A requested lock that was not obtained raises LockWorkOrderError with the work
                // order's LockedBy value; unlocked reads return the work order as loaded.
                if (lockWorkOrder == true && workOrder.WasLocked == false)
                {
                    throw new HelpDeskException(HelpDeskErrorCode.LockWorkOrderError, workOrder.LockedBy);
                }
            }

            return workOrder;
        }

        private Solution GetSolution(DBSession dbSession, int solutionId, bool lockSolution)
        {
            if (lockSolution)
            {
                // Locking is rejected before any HelpDesk call is made; unlocked reads simply
                // fetch the solution.
                throw new NotSupportedException("Locking a solution is not currently supported");
            }

            Solution solution = null;

            using (HelpDesk.HelpDesk helpDesk = HelpDeskFactory.GetInstance(_clientSession.ClientCredentials))
            {
                solution = helpDesk.GetSolution(dbSession, solutionId);
            }

            return solution;
        }

        private void PersistWorkOrder(DBSession dbSession, WorkOrder workOrder)
        {
            using (HelpDesk.HelpDesk helpDesk = HelpDeskFactory.GetInstance(_clientSession.ClientCredentials))
            {
                // The order matters: stamp, persist, SaveChanges, and only then unlock, so the
                // lock is held until the changes are saved.
                workOrder.LastModifiedBy = new TechnicianInfo(_clientSession.PrincipalName);
                workOrder.LastModifiedDate = DateTime.Now;

                helpDesk.PersistWorkOrder(dbSession, workOrder);
                dbSession.SaveChanges();

                // Unlocks only when the load actually took a lock, so unlocked reads leave lock
                // state alone.
                if (workOrder.WasLocked)
                {
                    helpDesk.UnlockWorkOrder(dbSession, workOrder);
                }
            }
        }

        private void AddAttachment(DBSession dbSession, WorkOrder workOrder, string attachmentName, object attachment)
        {
            byte[] attachmentBytes = null;

            // A blank name or null data makes the conversion return false, and then nothing is
            // stored and the work order is not persisted.
            if (TryConvertAttachmentToByteArray(attachmentName, attachment, out attachmentBytes))
            {
                FileContent content = new FileContent(attachmentBytes);

                using (HelpDesk.HelpDesk helpDesk = HelpDeskFactory.GetInstance(dbSession.Credentials))
                {
                    // File content is stored first and keyed by workOrder.Id, which is why
                    // CreateWorkOrder saves before calling this method.
                    helpDesk.AddWorkOrderAttachment(dbSession, workOrder.Id, attachmentName, content);

                    // add a work order attachment
                    WorkOrderAttachment workOrderAttachment = new WorkOrderAttachment();

                    workOrderAttachment.CreatedBy = _clientSession.PrincipalName;
                    workOrderAttachment.CreationDate = DateTime.Now;
                    workOrderAttachment.LastModifiedBy = _clientSession.PrincipalName;
                    workOrderAttachment.LastModifiedDate = DateTime.Now;
                    workOrderAttachment.Name = attachmentName;
                    // Size is the byte count, so three bytes give a Size of 3.
                    workOrderAttachment.Size = attachmentBytes.Length;

                    workOrder.Attachments.Add(workOrderAttachment);

                    // Persisting records the new attachment entry on the work order and releases
                    // its lock if the load took one.
                    PersistWorkOrder(dbSession, workOrder);
                }
            }
        }

        private void DeleteAttachments(IdCollection workOrdersToDelete)
        {
            // Storage paths are computed from the work order ids alone and then deleted from the
            // IncidentRepository store.
            ICollection<string> filesToPurge = FileStoragePath.GetFileStoragePaths(workOrdersToDelete);

            // passing a null credentials parameter assumes that we are in the context of the 'supervisor' and purges them
            using (FileStorage fileStorage = FileStorageFactory.GetInstance(null))
            {
                fileStorage.Delete("IncidentRepository", filesToPurge);
            }
        }

        private void CloseWorkOrder(int workOrderId, string resolutionNoteText, bool closeParent)
        {
            DBSession dbSession = null;
            WorkOrder workOrder = null;

            try
            {
                // Every close loads the work order with a lock, so a work order locked by someone
                // else cannot be closed through this path.
                dbSession = DBSession.OpenNew(_clientSession.ClientCredentials);

                using (dbSession = dbSession.Connect())
                {
                    using (HelpDesk.HelpDesk helpDesk = HelpDeskFactory.GetInstance(_clientSession.ClientCredentials))
                    {
                        ResolutionWorkOrderNote resolutionWorkOrderNote = null;

                        // The work order is loaded, locked, whether or not a resolution note is
                        // given.
                        workOrder = GetWorkOrder(dbSession, workOrderId, true);

                        // Whitespace-only text yields no note, so the close call receives null for
                        // the resolution note.
                        if (resolutionNoteText != null && resolutionNoteText.Trim() != string.Empty)
                        {
                            resolutionWorkOrderNote = new ResolutionWorkOrderNote(_clientSession.PrincipalName);
                            resolutionWorkOrderNote.Text = resolutionNoteText;
                        }

                        // The closed status is read from the database on each call and passed to
                        // either close call together with the work order's entered completion
                        // date.
                        WorkOrderStatus workOrderStatus = helpDesk.GetClosedWorkOrderStatus(dbSession);
                        TechnicianInfo closedBy = new TechnicianInfo(_clientSession.PrincipalName);

                        // Anything that is not an Incident is cast to Assignment; closeParent
                        // reaches only the assignment path.
                        if (workOrder is Incident)
                        {
                            helpDesk.CloseIncident(dbSession, (Incident) workOrder, workOrderStatus, workOrder.EnteredCompletionDate, closedBy, resolutionWorkOrderNote);
                        }
                        else
                        {
                            helpDesk.CloseAssignment(dbSession, (Assignment) workOrder, workOrderStatus, workOrder.EnteredCompletionDate, closedBy, resolutionWorkOrderNote,
                                                                closeParent);
                        }

                        // Persisting after the close saves the new state and releases the lock
                        // taken by the locked load above.
                        PersistWorkOrder(dbSession, workOrder);
                    }
                }
            }
            catch (BaseException baseException)
            {
                ExceptionHelper.HandleBaseException(baseException);
            }
            catch (Exception exception)
            {
                ExceptionHelper.HandleException(exception);
            }
            finally
            {
                CleanUp(dbSession, true, workOrder, true);
            }
        }
        /// <summary>
        /// Lets each note type choose which work-order collection receives it while
        /// AddWorkOrderNote handles the shared load, save and cleanup.
        /// </summary>
        private delegate void AddWorkOrderNoteToCollectionDelegate(WorkOrder workOrder, WorkOrderNote workOrderNote);

        private void AddWorkOrderNote(int workOrderId, WorkOrderNote workOrderNote, string text, bool isPrivate, AddWorkOrderNoteToCollectionDelegate addWorkOrderNoteToCollectionDelegate, bool lockWorkOrder, string ccAddresses)
        {
            DBSession dbSession = null;
            WorkOrder workOrder = null;

            try
            {
                // The note is filled before the work order is loaded, so the delegate always adds
                // a complete note.
                workOrderNote.Text = text;
                workOrderNote.IsPrivate = isPrivate;

                dbSession = DBSession.OpenNew(_clientSession.ClientCredentials);

                using (dbSession = dbSession.Connect())
                {
                    using (HelpDesk.HelpDesk helpDesk = HelpDeskFactory.GetInstance(_clientSession.ClientCredentials))
                    {
                        workOrder = GetWorkOrder(dbSession, workOrderId, lockWorkOrder);
                        addWorkOrderNoteToCollectionDelegate(workOrder, workOrderNote);

                        // CC merging happens only when a non-empty string is given; every note
                        // overload except the e-mail message note passes an empty string.
                        if (!string.IsNullOrEmpty(ccAddresses))
                        {
                            AddCcAddressesToWorkOrder(ccAddresses, workOrder);
                        }

                        PersistWorkOrder(dbSession, workOrder);
                    }
                }
            }
            catch (BaseException baseException)
            {
                ExceptionHelper.HandleBaseException(baseException);
            }
            catch (Exception exception)
            {
                ExceptionHelper.HandleException(exception);
            }
            finally
            {
                CleanUp(dbSession, true, workOrder, true);
            }
        }

        /// <summary>
        /// Detaches only when the session and the work order both exist and detachWorkOrder is
        /// true, then delegates closing; errors from either step go to ExceptionHelper.
        /// </summary>
        private void CleanUp(DBSession dbSession, bool closeSession, WorkOrder workOrder, bool detachWorkOrder)
        {
            try
            {
                if (dbSession != null && workOrder != null)
                {
                    if (detachWorkOrder)
                    {
                        dbSession.Detach(workOrder);
                    }
                }

                CleanUp(dbSession, closeSession);
            }
            catch (BaseException baseException)
            {
                ExceptionHelper.HandleBaseException(baseException);
            }
            catch (Exception exception)
            {
                ExceptionHelper.HandleException(exception);
            }
        }

        /// <summary>
        /// A null session is ignored, and closeSession false leaves the session open.
        /// </summary>
        private void CleanUp(DBSession dbSession, bool closeSession)
        {
            try
            {
                if (dbSession != null)
                {
                    if (closeSession)
                    {
                        dbSession.Close();
                    }
                }
            }
            catch (BaseException baseException)
            {
                ExceptionHelper.HandleBaseException(baseException);
            }
            catch (Exception exception)
            {
                ExceptionHelper.HandleException(exception);
            }
        }

        private bool IsImpersonationLoginNameDefined(string impersonationLoginName)
        {
            // Null, empty and whitespace-only names all count as undefined, so two spaces return
            // false.
            return impersonationLoginName != null && impersonationLoginName.Trim() != string.Empty;
        }

        private void AddAttachment(DBSession dbSession, Message message, string attachmentName, object attachment)
        {
            byte[] attachmentBytes = null;

            // Unlike the work-order overload, nothing is stored or persisted here; the bytes go
            // onto the message attachment, and a blank name or null data adds nothing.
            if (TryConvertAttachmentToByteArray(attachmentName, attachment, out attachmentBytes))
            {
                Attachment msgAttachment = new Attachment();

                msgAttachment.FileName = attachmentName;
                msgAttachment.FileData = attachmentBytes;

                message.Attachments.Add(msgAttachment);
            }
        }

        private bool TryConvertAttachmentToByteArray(string attachmentName, object attachment, out byte[] attachmentBytes)
        {
            attachmentBytes = null;
            // The attachment must be the COM object array; each element is then unboxed to byte,
            // so an element boxed as another type, an int for example, throws
            // InvalidCastException.
            object[] arrAttachment = (object[]) attachment;
            bool shouldProcess = (attachmentName != null && attachmentName.Trim() != string.Empty && arrAttachment != null);

            if (shouldProcess)
            {
                // An object array holding boxed bytes 72 and 105 becomes a byte array of 72 and
                // 105; an empty array gives an empty byte array and still returns true.
                attachmentBytes = Array.ConvertAll(arrAttachment, delegate(object obj) { return (byte) obj; });
            }

            return shouldProcess;
        }

        private void CreateEmailRequestSystemLogMessage(int messageMetadataId, object messageParams, EventType eventType, string details)
        {
            // A null parameter array is allowed and yields no parameters; each null element
            // becomes an empty string, so 5, null and x give "5", "" and "x".
            object[] arrMessageParameters = (object[]) messageParams;
            bool hasMessageParameters = (arrMessageParameters != null);

            try
            {
                List<string> parameters = new List<string>();

                // if any parameters were specified add them to the collection.
                if (hasMessageParameters)
                {
                    foreach (object parameter in arrMessageParameters)
                    {
                        string current = null;

                        if (parameter == null)
                        {
                            current = string.Empty;
                        }
                        else
                        {
                            current = parameter.ToString();
                        }

                        parameters.Add(current);
                    }
                }

                // Logged under the Email context with the caller's metadata id, the converted
                // parameters and the details text.
                SystemLogHelper.Create(Context.Email, eventType, messageMetadataId, parameters.ToArray(), details);
            }
            catch (BaseException baseException)
            {
                ExceptionHelper.HandleBaseException(baseException);
            }
            catch (Exception exception)
            {
                ExceptionHelper.HandleException(exception);
            }
        }

        private static void AddMessageToAddresses(string toDisplayName, string toAddress, Message message)
        {
            // Both sides of & are evaluated, which gives the same result as && here because
            // string.IsNullOrEmpty has no side effects.
            if (!string.IsNullOrEmpty(toAddress)
                &
                !string.IsNullOrEmpty(toDisplayName))
            {
                // Addresses and names are paired by position and trimmed, so "a@x; b@x" with "A;
                // B" gives (a@x, A) and (b@x, B); the name list needs at least as many parts as
                // the address list, and extra names are ignored.
                string[] addresses = toAddress.Split(AddressSeparator);
                string[] names = toDisplayName.Split(AddressSeparator);
                for (int i = 0; i < addresses.Length; i++)
                {
                    var address = addresses[i];
                    var name = names[i];
                    message.ToAddresses.Add(new ToAddress(address.Trim(), name.Trim()));
                }
            }
            else if (!string.IsNullOrEmpty(toAddress))
            {
                // With no names, each trimmed address also serves as its own display name.
                string[] addresses = toAddress.Split(AddressSeparator);
                foreach (var address in addresses)
                {
                    message.ToAddresses.Add(new ToAddress(address.Trim(), address.Trim()));
                }
            }
            else if (!string.IsNullOrEmpty(toDisplayName))
            {
                // With only names, each trimmed name serves as both address and display name.
                string[] names = toDisplayName.Split(AddressSeparator);
                foreach (var name in names)
                {
                    message.ToAddresses.Add(new ToAddress(name.Trim(), name.Trim()));
                }
            }
            
        }

        #endregion


        /// <summary>
        /// Same as GetLocalizedEmailSummary, but CC recipients are also filled from the paired
        /// ccAddress and ccDisplayName strings before the summary is built.
        /// </summary>
        public string GetLocalizedEmailSummary2(string fromDisplayName, string fromAddress, string toDisplayName, string toAddress, string ccDisplayName, string ccAddress, string subject, string body, object attachmentNames)
        {
            string result = string.Empty;

            object[] arrAttachmentNames = (object[])attachmentNames;
            bool hasAttachments = (arrAttachmentNames != null && arrAttachmentNames.Length > 0);

            DBSession dbSession = DBSession.OpenNew(_clientSession.ClientCredentials);

            try
            {
                using (dbSession = dbSession.Connect())
                {
                    using (HelpDesk.HelpDesk helpDesk = HelpDeskFactory.GetInstance(_clientSession.ClientCredentials))
                    {
                        // create the empty message
                        Message message = new Message();

                        // handle the FROM address
                        message.FromAddress = new FromAddress(fromAddress, fromDisplayName);

                        // handle the TO addresses
                        AddMessageToAddresses(toDisplayName, toAddress, message);

                        // handle the CC addresses
                        AddMessageCcAddresses(ccDisplayName, ccAddress, message);

                        // handle the subject
                        message.Subject = subject;

                        // handler the create date
                        message.CreateDate = DateTime.Now;

                        // only add the body if it exists
                        message.Body = body;

                        if (hasAttachments)
                        {
                            for (int i = 0; i < arrAttachmentNames.Length; i++)
                            {
                                Attachment attachment = new Attachment();
                                attachment.FileName = (string)arrAttachmentNames[i];
                                attachment.FileData = null;

                                message.Attachments.Add(attachment);
                            }
                        }

                        // push this message through the ExecuteEmailRequest policy.
                        result = helpDesk.BuildLocalizedEmailSummary(dbSession, message);
                    }
                }
            }
            catch (BaseException baseException)
            {
                ExceptionHelper.HandleBaseException(baseException);
            }
            catch (Exception exception)
            {
                ExceptionHelper.HandleException(exception);
            }
            finally
            {
                CleanUp(dbSession, true);
            }

            return result;
        }

        /// <summary>
        /// Same validation, transaction and auto-logging sequence as ProcessEmailRequestMessage,
        /// with CC recipients added before the e-mail request policy runs.
        /// </summary>
        public void ProcessEmailRequestMessage2(string fromDisplayName, string fromAddress, string toDisplayName, string toAddress, string ccDisplayName, string ccAddress, string subject, string body, object attachmentNames, object attachments)
        {
            object[] arrAttachmentNames = (object[])attachmentNames;
            object[] arrAttachments = (object[])attachments;
            bool hasAttachments = (arrAttachmentNames != null && arrAttachmentNames.Length > 0);
            bool attachmentsExists = (arrAttachments != null && arrAttachments.Length > 0);

            DBSession dbSession = DBSession.OpenNew(_clientSession.ClientCredentials);

            try
            {
                try
                {
                    using (dbSession = dbSession.Connect())
                    {
                        try
                        {
                            dbSession.BeginTransaction();
                            dbSession.BeginAutoLogActivity(DBCommandType.Write);

                            // ensure that if attachment names are specified...the attachments must also be specified
                            if (hasAttachments && (!attachmentsExists))
                            {
                                throw new ArgumentException("If attachment names are specified the attachments must also be specified.");
                            }

                            if (!(hasAttachments))
                            {
                                if (attachmentsExists)
                                {
                                    throw new ArgumentException("If attachments are specified the attachment names must also be specified.");
                                }
                            }

                            bool shouldUseAttachments = (hasAttachments && attachmentsExists);

                            // ensure that attachment names and attachments have the same length
                            if (shouldUseAttachments && (arrAttachmentNames.Length != arrAttachments.Length))
                            {
                                throw new ArgumentException("The attachments and attachment names arrays must be the same length.");
                            }

                            using (HelpDesk.HelpDesk helpDesk = HelpDeskFactory.GetInstance(_clientSession.ClientCredentials))
                            {
                                // create the empty message
                                Message message = new Message();

                                // handle the FROM address
                                message.FromAddress = new FromAddress(fromAddress, fromDisplayName);

                                // handle the TO addresses
                                AddMessageToAddresses(toDisplayName, toAddress, message);

                                // handle the CC addresses
                                AddMessageCcAddresses(ccDisplayName, ccAddress, message);

                                // handle the subject
                                message.Subject = subject;

                                // handler the create date
                                message.CreateDate = DateTime.Now;

                                // only add the body if it exists
                                message.Body = body;

                                // add any attachments now
                                if (shouldUseAttachments)
                                {
                                    for (int i = 0; i < arrAttachments.Length; i++)
                                    {
                                        AddAttachment(dbSession, message, (string)arrAttachmentNames[i], arrAttachments[i]);
                                    }
                                }

                                // push this message through the ExecuteEmailRequest policy.
                                helpDesk.ExecuteEmailRequestPolicy(dbSession, message);

                                // save
                                dbSession.SaveChanges();
                            }

                            dbSession.CommitTransaction();
                        }
                        catch (Exception)
                        {
                            dbSession.RollbackTransaction();

                            throw;
                        }
                    }
                }
                catch (BaseException baseException)
                {
                    ExceptionHelper.HandleBaseException(baseException);
                }
                catch (Exception exception)
                {
                    ExceptionHelper.HandleException(exception);
                }
            }
            finally
            {
                // tunr off auto logging BEFORE CleaningUp!!!!
                using (dbSession = dbSession.Connect())
                {
                    dbSession.EndAutoLogActivity();
                }
                
                CleanUp(dbSession, true);
            }
        }

        public bool ShouldApplySkillRoutingPolicy(string requestor, string department, string location, string type, string subType, string category, string priority, 
            bool isWorkOrderNewAndUnsaved, bool hasSkillRoutingExecuted, string lastSkillRoutingTechnician,  string assignedTechnician, out string newSkillRoutingTechnician)
        {
            bool shouldApplyPolicy = false;
            // The out value stays null unless the HelpDesk call sets it, including when a failure
            // is handled without rethrowing.
            newSkillRoutingTechnician = null;

            var dbSession = DBSession.OpenNew(this._clientSession.ClientCredentials);

            try
            {
                using (dbSession = dbSession.Connect())
                {
                    using (var helpDesk = HelpDeskFactory.GetInstance(dbSession.Credentials))
                    {
                        shouldApplyPolicy = helpDesk.ShouldApplySkillRoutingPolicy(dbSession, requestor, department, location, type, subType, category, priority,
                          isWorkOrderNewAndUnsaved, hasSkillRoutingExecuted, lastSkillRoutingTechnician, assignedTechnician, out newSkillRoutingTechnician);
                    }
                }
            }
            catch (BaseException baseException)
            {
                ExceptionHelper.HandleBaseException(baseException);
            }
            catch (Exception exception)
            {
                ExceptionHelper.HandleException(exception);
            }
            finally
            {
                CleanUp(dbSession, true);
            }

            return shouldApplyPolicy;
        }

        public void ExecuteSkillRoutingPolicy(IWorkOrderWrapper workOrderWrapper)
        {
            // Runs the policy on the wrapper's work order through a fresh DBSession rather than
            // the wrapper's, and saves nothing; that session is closed afterwards while the work
            // order stays with the wrapper.
            DBSession dbSession = DBSession.OpenNew(this._clientSession.ClientCredentials);

            try
            {
                using (dbSession = dbSession.Connect())
                {
                    using (var helpDesk = HelpDeskFactory.GetInstance(dbSession.Credentials))
                    {
                        helpDesk.ExecuteSkillRoutingPolicy(dbSession, workOrderWrapper.WorkOrder);
                    }
                }
            }
            catch (BaseException baseException)
            {
                ExceptionHelper.HandleBaseException(baseException);
            }
            catch (Exception exception)
            {
                ExceptionHelper.HandleException(exception);
            }
            finally
            {
                CleanUp(dbSession, true);
            }
        }

        public void AddEmailMessageWorkOrderNote(int workOrderId, string text, bool isPrivate, bool lockWorkOrder, string ccAddresses)
        {
            // E-mail message notes are created in the Save state and go to EmailMessageNotes; the
            // given ccAddresses are merged into the work order's notification CC list.
            EmailMessageWorkOrderNote emailMessageWorkOrderNote = new EmailMessageWorkOrderNote(_clientSession.PrincipalName, MessageNoteState.Save);
            AddWorkOrderNote(workOrderId, emailMessageWorkOrderNote, text, isPrivate, delegate(WorkOrder workOrder, WorkOrderNote workOrderNote) { workOrder.EmailMessageNotes.Add((EmailMessageWorkOrderNote)workOrderNote); }, lockWorkOrder, ccAddresses);
        }

        /// <summary>
        /// Returns true when any enabled check matches; with both flags false it always returns
        /// false.
        /// </summary>
        public bool ValidateSenderEMailForWorkorder2(int workOrderId, string emailAddress, bool validateRequestor, bool validateTechnician)
        {
            bool isValidTechnicianSender = false;
            bool isValidRequestorSender = false;
            string technicianEmail = null;
            string requestorEmail = null;
            DBSession dbSession = null;
            WorkOrder workOrder = null;

            try
            {
                dbSession = DBSession.OpenNew(_clientSession.ClientCredentials);

                using (dbSession = dbSession.Connect())
                    using (HelpDesk.HelpDesk helpDesk = HelpDeskFactory.GetInstance(_clientSession.ClientCredentials))
                    {
                        // Pass in unlocked so other users are not blocked while email response is validated
                        workOrder = helpDesk.GetWorkOrder(dbSession, workOrderId, false);

                        if (workOrder != null)
                        {
                            if (validateTechnician)
                            {
                                Technician assignedTechnician;
                                // The technician comes from HelpDeskNotifier's lookup for this
                                // work order, and the address comparison ignores case under the
                                // current culture.
                                if (HelpDeskNotifier.TryGetTechnician(dbSession, workOrder, out assignedTechnician))
                                {
                                    assignedTechnician.TryGetEmailAddress(out technicianEmail);

                                    if (string.Equals(emailAddress, technicianEmail, StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        isValidTechnicianSender = true;
                                    }
                                }
                            }

                            if (validateRequestor)
                            {
                                // The requestor check matches the one in
                                // ValidateSenderEMailForWorkorder: a requestor must exist and have
                                // an e-mail address equal to the sender's, ignoring case.
                                if (workOrder.Requestor != null && 
                                    workOrder.Requestor.TryGetEmailAddress(out requestorEmail) &&
                                    string.Equals(emailAddress, requestorEmail, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    isValidRequestorSender = true;
                                }
                            }
                        }

                    }
            }
            catch (BaseException baseException)
            {
                ExceptionHelper.HandleBaseException(baseException);
            }
            catch (Exception exception)
            {
                ExceptionHelper.HandleException(exception);
            }
            finally
            {
                CleanUp(dbSession, true, workOrder, true);
            }

            return isValidTechnicianSender || isValidRequestorSender;
        }

        private static void AddMessageCcAddresses(string ccDisplayName, string ccAddress, Message message)
        {
            // ccAddress contains the email addresses
            // ccDisplayName contains the names
            // use the delimiter to split the strings
            if (!string.IsNullOrEmpty(ccAddress)
                &
                !string.IsNullOrEmpty(ccDisplayName))
            {
                // Pairing follows the same rule as the To addresses: part i of each list belongs
                // together after trimming.
                string[] addresses = ccAddress.Split(AddressSeparator);
                string[] names = ccDisplayName.Split(AddressSeparator);
                for (int i = 0; i < addresses.Length; i++)
                {
                    var address = addresses[i];
                    var name = names[i];
                    message.CcAddresses.Add(new CcAddress(address.Trim(), name.Trim()));
                }
            }
            // only have addresses?
            else if (!string.IsNullOrEmpty(ccAddress))
            {
                string[] addresses = ccAddress.Split(AddressSeparator);
                foreach (var address in addresses)
                {
                    message.CcAddresses.Add(new CcAddress(address.Trim(), address.Trim()));
                }
            }
            // only have names
            else if (!string.IsNullOrEmpty(ccDisplayName))
            {
                string[] names = ccDisplayName.Split(AddressSeparator);
                foreach (var name in names)
                {
                    message.CcAddresses.Add(new CcAddress(name.Trim(), name.Trim()));
                }
            }
            
        }

        private void AddCcAddressesToWorkOrder(string ccAddresses, WorkOrder workOrder)
        {
            // With ccAddresses "a@x;b@x" and an existing "b@x;c@x" the result is "a@x;b@x;c@x";
            // Union keeps first occurrences in order and compares exactly, so case and spaces
            // count and " b@x" differs from "b@x".
            string[] addresses = ccAddresses.Split(AddressSeparator);
            string[] existingAddresses;
            if (!string.IsNullOrEmpty(workOrder.NotificationCcAddress))
            {
                existingAddresses = workOrder.NotificationCcAddress.Split(AddressSeparator);
            }
            else
            {
                // With no existing value the only extra element is an empty string, which the loop
                // below skips.
                existingAddresses = new string[] { "" };
            }
            
            string newAddress = string.Empty;

            // Add all distinct values of addresses and existingAddresses into one string
            IEnumerable<string> distinctAddresses = addresses.Union(existingAddresses);
            foreach (var address in distinctAddresses)
            {
                // Check that this new address is not an empty string
                if (string.IsNullOrEmpty(address))
                {
                    continue;
                }

                // If the newAddress is not an empty string, add the separator between the addresses
                if (!string.IsNullOrEmpty(newAddress))
                {
                    // The separator goes in only between addresses, so the result never starts or
                    // ends with it.
                    newAddress = newAddress + AddressSeparator;
                }
                newAddress = newAddress + address;
            }

            // Set the notificationAddress to the new one
            workOrder.NotificationCcAddress = newAddress;
        }
    }
}
