/*
 * Extends the main COM contract with cc-aware e-mail processing, a skill-routing decision and
 * execution step, e-mail notes and finer sender validation. COM does not carry .NET interface
 * inheritance into the exported interface, so every inherited member is redeclared with new and
 * its original DispId. Clients bound to this interface then see the full member set, in the same
 * order and with the same dispatch numbers as the base, followed by the added members.
 */
#region Using Directives

using System;
using System.Collections;
using System.Runtime.InteropServices;

#endregion

namespace TrackIt.Business.COMInterop
{
    /// <summary>
    /// Has its own GUID, separate from ICOMBusinessInterop, so existing clients of the base
    /// interface keep working while new clients query for this one.
    /// </summary>
    [Guid("F9B3426E-921D-4E8E-AD56-520075A69385")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ICOMBusinessInterop2 : ICOMBusinessInterop
    {
        #region Methods

        /// <summary>
        /// From here through HasPendingRequestForChange, each redeclaration must match the base
        /// signature and DispId exactly. A mismatch would make late-bound calls reach a different
        /// member than early-bound ones.
        /// </summary>
        [DispId(0x60020000)]
        new void Initialize(Hashtable applicationSettings);

        [DispId(0x60020001)]
        new void InitializeFromAppConfig(string path);

        [DispId(0x60020002)]
        new IClientSessionWrapper OpenUserClientSession(string loginName, string loginPassword, string applicationName, bool isAuthenticationTrusted);

        [DispId(0x60020003)]
        new IClientSessionWrapper OpenTechnicianClientSession(string loginName, string loginPassword, string applicationName, bool isAuthenticationTrusted);

        [DispId(0x60020004)]
        new IClientSessionWrapper OpenApplicationClientSession(string loginName, string loginPassword, string impersonationLoginName, string impersonationLoginPassword, string applicationName, bool isAuthenticationTrusted);

        [DispId(0x60020005)]
        new bool VerifyPassword(string password, string encryptedPassword);

        [DispId(0x60020006)]
        new string EncryptString(string password);

        [DispId(0x60020007)]
        new void CloseClientSession();

        [DispId(0x60020008)]
        new int CreateWorkOrder(IWorkOrderWrapper workOrderWrapper, string issueDescriptionNoteText, string attachmentName, object attachment);

        [DispId(0x60020009)]
        new IWorkOrderWrapper GetWorkOrder(int workOrderId, bool lockWorkOrder);

        [DispId(0x6002000a)]
        new void UpdateWorkOrder(IWorkOrderWrapper workOrderWrapper);

        [DispId(0x6002000b)]
        new void CloseAssignment(int workOrderId, string resolutionNoteText, bool closeParent);

        [DispId(0x6002000c)]
        new void CloseIncident(int workOrderId, string resolutionNoteText);

        /// <summary>
        /// The three-argument and four-argument note and attachment overloads are both redeclared.
        /// Each keeps its base DispId, so the two remain reachable separately from COM.
        /// </summary>
        [DispId(0x6002000d)]
        new void AddIssueDescriptionWorkOrderNote(int workOrderId, string text, bool isPrivate);

        [DispId(0x6002000e)]
        new void AddTechnicianWorkOrderNote(int workOrderid, string text, bool isPrivate);

        [DispId(0x6002000f)]
        new void AddResolutionWorkOrderNote(int workOrderId, string text);

        [DispId(0x60020010)]
        new void AddWorkOrderAttachment(int workOrderId, string attachmentName, object attachment);

        [DispId(0x60020011)]
        new object GetWorkOrderAttachment(int workOrderId, string attachmentName);

        [DispId(0x60020012)]
        new IErrorInfo GetErrorInfo(string errorString);

        [DispId(0x60020013)]
        new IWorkOrderWrapperFactory GetWorkOrderWrapperFactory();

        [DispId(0x60020014)]
        new ISolutionWrapper GetSolution(int solutionId, bool lockSolution);

        [DispId(0x60020015)]
        new object GetSolutionAttachment(int solutionId, string attachmentName);

        [DispId(0x60020016)]
        new IClientSessionWrapper OpenTechnicianClientSession2(string loginName, string loginPassword, string applicationName, bool isAuthenticationTrusted, bool closeExistingSession);

        [DispId(0x60020017)]
        new void HandlePolicyMatchingCriteriaChanged(IWorkOrderWrapper workOrderWrapper);

        [DispId(0x60020018)]
        new int SendEmail(string fromAddress, string toAddress, string subject, string body);

        [DispId(0x60020019)]
        new void ProcessEmailRequestMessage(string fromDisplayName, string fromAddress, string toDisplayName, string toAddress, string subject, string body, object attachmentNames, object attachments);

        [DispId(0x6002001a)]
        new void CreateEmailRequestSystemLogStatusMessage(int messageMetadataId, object messageParams, string details);

        [DispId(0x6002001b)]
        new void CreateEmailRequestSystemLogInfoMessage(int messageMetadataId, object messageParams, string details);

        [DispId(0x6002001c)]
        new void CreateEmailRequestSystemLogErrorMessage(int messageMetadataId, object messageParams, string details);

        [DispId(0x6002001d)]
        new void ApproveRequestForChange(int decisionId, int userId, string noteText);

        [DispId(0x6002001e)]
        new void RejectRequestForChange(int decisionId, int userId, string noteText);

        [DispId(0x6002001f)]
        new void RequestInformation(int decisionId, int userId, string noteText);

        [DispId(0x60020020)]
        new bool ValidateSenderEMailForWorkorder(int workOrderId, string emailAddress);

        [DispId(0x60020021)]
        new bool IsWorkorderClosed(int workOrderId);

        [DispId(0x60020022)]
        new bool IsExistingWorkorder(int workOrderId);

        [DispId(0x60020023)]
        new string GetLocalizedEmailSummary(string fromDisplayName, string fromAddress, string toDisplayName, string toAddress, string subject, string body, object attachmentNames);

        /// <summary>
        /// The out string becomes a by-reference parameter on the COM side, and the bool result
        /// tells whether a technician was found.
        /// </summary>
        [DispId(0x60020024)]
        new bool TryGetSkillRoutingTechnician(string requestor, string department, string location, string type, string subType, string category, string priority, out string skillRoutingTechnician);

        [DispId(0x60020025)]
        new void AddIssueDescriptionWorkOrderNote(int workOrderId, string text, bool isPrivate, bool lockWorkOrder);

        [DispId(0x60020026)]
        new void AddTechnicianWorkOrderNote(int workOrderid, string text, bool isPrivate, bool lockWorkOrder);

        [DispId(0x60020027)]
        new void AddResolutionWorkOrderNote(int workOrderId, string text, bool lockWorkOrder);

        [DispId(0x60020028)]
        new void AddWorkOrderAttachment(int workOrderId, string attachmentName, object attachment, bool lockWorkOrder);

        [DispId(0x60020029)]
        new void InitializeFromAppConfigForWeb(string path);

        /// <summary>
        /// Last inherited member. New members continue from the next DispId so none clashes with
        /// the base interface.
        /// </summary>
        [DispId(0x6002002a)]
        new bool HasPendingRequestForChange(int workOrderId);

        /// <summary>
        /// Same as ProcessEmailRequestMessage with a cc display name and address inserted after the
        /// recipient. Because the new fields sit in the middle, positional callers must not reuse
        /// the old argument list.
        /// </summary>
        [DispId(0x6002002b)]
        void ProcessEmailRequestMessage2(string fromDisplayName, string fromAddress, string toDisplayName, string toAddress, string ccDisplayName, string ccAddress, string subject, string body, object attachmentNames, object attachments);

        /// <summary>
        /// The cc-aware counterpart of GetLocalizedEmailSummary, with cc inserted at the same
        /// position as in ProcessEmailRequestMessage2.
        /// </summary>
        [DispId(0x6002002c)]
        string GetLocalizedEmailSummary2(string fromDisplayName, string fromAddress, string toDisplayName, string toAddress, string ccDisplayName, string ccAddress, string subject, string body, object attachmentNames);

        /// <summary>
        /// Takes the routing inputs used by TryGetSkillRoutingTechnician, plus the work order's
        /// unsaved state, whether routing already ran, and the last routed and currently assigned
        /// technicians. The bool says whether to apply routing, and any chosen technician comes
        /// back through the out parameter.
        /// </summary>
        [DispId(0x6002002d)]
        bool ShouldApplySkillRoutingPolicy(string requestor, string department, string location, string type, string subType, string category, string priority, bool isWorkOrderNewAndUnsaved, bool hasSkillRoutingExecuted, string lastSkillRoutingTechnician, string assignedTechnician, out string newSkillRoutingTechnician);

        /// <summary>
        /// Takes the whole work order wrapper rather than separate routing fields, so routing works
        /// on the wrapper's current values.
        /// </summary>
        [DispId(0x6002002e)]
        void ExecuteSkillRoutingPolicy(IWorkOrderWrapper workOrderWrapper);

        /// <summary>
        /// Like AddTechnicianWorkOrderNote with a lock flag, plus the cc addresses as one string.
        /// </summary>
        [DispId(0x6002002f)]
        void AddEmailMessageWorkOrderNote(int workOrderId, string text, bool isPrivate, bool lockWorkOrder, string ccAddresses);

        /// <summary>
        /// Validates if the given emailAddress can modify the workorder
        /// </summary>
        [DispId(0x60020030)]
        bool ValidateSenderEMailForWorkorder2(int workOrderId, string emailAddress, bool validateRequestor, bool validateTechnician);

        #endregion
    }
}
