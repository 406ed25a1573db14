using System;

namespace TrackIt.Framework.ErrorHandling
{
    /// <summary>
    /// Thrown when a row asked for by id or name is absent.
    /// </summary>
    [Serializable]
    public class ObjectNotFoundException : BaseException
    {
        /// <summary>
        /// Creates the exception for the kind of object and the id or name that was asked for.
        /// </summary>
        public ObjectNotFoundException(string objectName, object key)
            : base(ErrorCode.ObjectNotFound, objectName, key)
        {
        }
    }
}
