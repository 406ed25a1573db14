using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Business.HelpDesk
{
    /// <summary>
    /// The errors of the help desk.
    /// </summary>
    public static class HelpDeskErrorCode
    {
        /// <summary>
        /// The work order could not be locked: {0} holds the lock.
        /// </summary>
        public static readonly ErrorCode LockWorkOrderError = new ErrorCode(200, "The work order is locked by {0}.");
    }
}
