using System;
using System.Runtime.InteropServices;

namespace TrackIt.Business.COMInterop
{
    /// <summary>
    /// Read-only snapshot of an attachment for COM clients; all values are fixed at construction.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("6B0F2D5E-3C41-4E8A-9F7B-2D8C5A1E4B93")]
    public class AttachmentInfo : IAttachmentInfo
    {
        #region Constructors
        /// <summary>
        /// Leaves the name null and the size 0.
        /// </summary>
        public AttachmentInfo()
        { }

        /// <summary>
        /// Creates the snapshot from the attachment's name and size in bytes.
        /// </summary>
        public AttachmentInfo(string name, int size)
        {
            _name = name;
            _size = size;
        }
        #endregion Constructors

        #region Properties
        public string Name
        {
            get
            {
                return _name;
            }
        }

        public int Size
        {
            get
            {
                return _size;
            }
        }
        #endregion Properties

        #region Fields
        private string _name;
        private int _size;
        #endregion Fields
    }
}
