/*
 * Declares the main COM-facing contract for the help-desk business layer. Script or native clients
 * use it to initialize settings, open a user, technician or application session, and then work on
 * work orders, notes, attachments, solutions, e-mail requests, change-request decisions and skill
 * routing. As a dual interface it can be called early-bound through the vtable or late-bound
 * through IDispatch. Each DispId is the number a late-bound client uses to reach a member, so each
 * value must stay unique and unchanged once clients exist.
 */
#region Using Directives

using System.Collections;
using System.Runtime.InteropServices;

#endregion

namespace TrackIt.Business.COMInterop
{
    /// <summary>
    /// The GUID is the interface ID that registered clients bind to. Changing it, or reordering
    /// members, breaks clients compiled against the existing type library.
    /// </summary>
    [Guid("BE38B9F5-8CF7-435F-A97F-393A89B9C403")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ICOMBusinessInterop
    {
        #region Methods

        /// <summary>
        /// Settings arrive as a Hashtable. InitializeFromAppConfig and
        /// InitializeFromAppConfigForWeb take a configuration path instead.
        /// </summary>
        [DispId(0x60020000)]
        void Initialize(Hashtable applicationSettings);

        [DispId(0x60020001)]
        void InitializeFromAppConfig(string path);

        /// <summary>
        /// The three Open methods differ only in session kind and, for application sessions, an
        /// extra impersonation login. Each returns an IClientSessionWrapper with the session's
        /// culture, token and connection string.
        /// </summary>
        [DispId(0x60020002)]
        IClientSessionWrapper OpenUserClientSession(string loginName, string loginPassword, string applicationName, bool isAuthenticationTrusted);

        [DispId(0x60020003)]
        IClientSessionWrapper OpenTechnicianClientSession(string loginName, string loginPassword, string applicationName, bool isAuthenticationTrusted);

        [DispId(0x60020004)]
        IClientSessionWrapper OpenApplicationClientSession(string loginName, string loginPassword, string impersonationLoginName, string impersonationLoginPassword, string applicationName, bool isAuthenticationTrusted);

        [DispId(0x60020005)]
        bool VerifyPassword(string password, string encryptedPassword);

        [DispId(0x60020006)]
        string EncryptString(string password);

        /// <summary>
        /// Takes no session argument, so it can only act on session state held by the implementing
        /// object.
        /// </summary>
        [DispId(0x60020007)]
        void CloseClientSession();

        /// <summary>
        /// The attachment is typed as object, so COM passes it as a VARIANT and its content is not
        /// fixed by this signature. The int result is the created work order's number.
        /// </summary>
        [DispId(0x60020008)]
        int CreateWorkOrder(IWorkOrderWrapper workOrderWrapper, string issueDescriptionNoteText, string attachmentName, object attachment);

        [DispId(0x60020009)]
        IWorkOrderWrapper GetWorkOrder(int workOrderId, bool lockWorkOrder);

        [DispId(0x6002000a)]
        void UpdateWorkOrder(IWorkOrderWrapper workOrderWrapper);

        [DispId(0x6002000b)]
        void CloseAssignment(int workOrderId, string resolutionNoteText, bool closeParent);

        [DispId(0x6002000c)]
        void CloseIncident(int workOrderId, string resolutionNoteText);

        [DispId(0x6002000d)]
        void AddIssueDescriptionWorkOrderNote(int workOrderId, string text, bool isPrivate);

        [DispId(0x6002000e)]
        void AddTechnicianWorkOrderNote(int workOrderid, string text, bool isPrivate);

        [DispId(0x6002000f)]
        void AddResolutionWorkOrderNote(int workOrderId, string text);

        [DispId(0x60020010)]
        void AddWorkOrderAttachment(int workOrderId, string attachmentName, object attachment);

        [DispId(0x60020011)]
        object GetWorkOrderAttachment(int workOrderId, string attachmentName);

        /// <summary>
        /// Returns this namespace's own IErrorInfo with a code and a message, not the OLE
        /// Automation interface of the same name.
        /// </summary>
        [DispId(0x60020012)]
        IErrorInfo GetErrorInfo(string errorString);

        /// <summary>
        /// The returned factory builds unsaved incident or assignment wrappers, which a client then
        /// passes to CreateWorkOrder.
        /// </summary>
        [DispId(0x60020013)]
        IWorkOrderWrapperFactory GetWorkOrderWrapperFactory();

        [DispId(0x60020014)]
        ISolutionWrapper GetSolution(int solutionId, bool lockSolution);

        [DispId(0x60020015)]
        object GetSolutionAttachment(int solutionId, string attachmentName);

        /// <summary>
        /// Same as OpenTechnicianClientSession, plus a flag for whether an existing session is
        /// closed first. It has its own name because COM has no overloading.
        /// </summary>
        [DispId(0x60020016)]
        IClientSessionWrapper OpenTechnicianClientSession2(string loginName, string loginPassword, string applicationName, bool isAuthenticationTrusted, bool closeExistingSession);

        [DispId(0x60020017)]
        void HandlePolicyMatchingCriteriaChanged(IWorkOrderWrapper workOrderWrapper);

        [DispId(0x60020018)]
        int SendEmail(string fromAddress, string toAddress, string subject, string body);
        /// <summary>
        /// Processes email based on request message meta data.
        /// </summary>
        /// <param name="attachmentNames">An array of strings</param>
        /// <param name="attachments">An array of string file paths corresponding to attachment names</param>
        [DispId(0x60020019)]
        void ProcessEmailRequestMessage(string fromDisplayName, string fromAddress, string toDisplayName, string toAddress, string subject, string body, object attachmentNames, object attachments);

        /// <summary>
        /// The status, info and error log methods share one shape: a metadata id, parameters passed
        /// as a VARIANT, and free-text details.
        /// </summary>
        [DispId(0x6002001a)]
        void CreateEmailRequestSystemLogStatusMessage(int messageMetadataId, object messageParams, string details);

        [DispId(0x6002001b)]
        void CreateEmailRequestSystemLogInfoMessage(int messageMetadataId, object messageParams, string details);

        [DispId(0x6002001c)]
        void CreateEmailRequestSystemLogErrorMessage(int messageMetadataId, object messageParams, string details);

        [DispId(0x6002001d)]
        void ApproveRequestForChange(int decisionId, int userId, string noteText);

        [DispId(0x6002001e)]
        void RejectRequestForChange(int decisionId, int userId, string noteText);

        [DispId(0x6002001f)]
        void RequestInformation(int decisionId, int userId, string noteText);

        [DispId(0x60020020)]
        bool ValidateSenderEMailForWorkorder(int workOrderId, string emailAddress);        
        
        [DispId(0x60020021)]
        bool IsWorkorderClosed(int workOrderId);

        [DispId(0x60020022)]
        bool IsExistingWorkorder(int workOrderId);

        /// <summary>
        /// Takes the same message fields as ProcessEmailRequestMessage, minus the attachment
        /// contents, and returns a string.
        /// </summary>
        [DispId(0x60020023)]
        string GetLocalizedEmailSummary(string fromDisplayName, string fromAddress, string toDisplayName, string toAddress, string subject, string body, object attachmentNames);

        /// <summary>
        /// Get the technician from the skillRouting matching
        /// </summary>
        [DispId(0x60020024)]
        bool TryGetSkillRoutingTechnician(string requestor, string department, string location, string type, string subType, string category, string priority, out string skillRoutingTechnician);

        /// <summary>
        /// The overloads below add a lockWorkOrder flag. Because COM cannot tell overloads apart by
        /// signature, each one needs its own DispId.
        /// </summary>
        [DispId(0x60020025)]
        void AddIssueDescriptionWorkOrderNote(int workOrderId, string text, bool isPrivate, bool lockWorkOrder);

        [DispId(0x60020026)]
        void AddTechnicianWorkOrderNote(int workOrderid, string text, bool isPrivate, bool lockWorkOrder);

        [DispId(0x60020027)]
        void AddResolutionWorkOrderNote(int workOrderId, string text, bool lockWorkOrder);

        [DispId(0x60020028)]
        void AddWorkOrderAttachment(int workOrderId, string attachmentName, object attachment, bool lockWorkOrder);

        /// <summary>
        /// Initialize from app config
        /// </summary>
        [DispId(0x60020029)]
        void InitializeFromAppConfigForWeb(string path);

        /// <summary>
        /// The last DispId in this interface. Later members belong to ICOMBusinessInterop2, so this
        /// interface keeps its existing layout.
        /// </summary>
        [DispId(0x6002002a)]
        bool HasPendingRequestForChange(int workOrderId);

        #endregion
    }
}
