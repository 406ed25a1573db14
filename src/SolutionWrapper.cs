/*
 * Wraps a help-desk Solution for COM, turning its attachments into an object array of
 * AttachmentInfo name-and-size records that COM can pass.
 */
using System;
using System.Runtime.InteropServices;

using TrackIt.Core.BOM.Common;
using TrackIt.Core.BOM.HelpDesk;

namespace TrackIt.Business.COMInterop
{
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("0DDA09A2-7AEA-41FE-86A1-E799542E5E6B")]
    public class SolutionWrapper : ISolutionWrapper
    {
        private Solution _solution;

        #region Constructors
        public SolutionWrapper()
        { }

        public SolutionWrapper(Solution solution)
        {
            _solution = solution;
        }
        #endregion Constructors

        #region Properties
        public object[] AttachmentInfos
        {
            get
            {
                // Each read builds a new array through CollectionToObjectArray; a null Attachments
                // collection yields null, and a failure inside the conversion is logged and
                // rethrown as a COMBusinessInteropException.
                return TypeUtility.CollectionToObjectArray(_solution.Attachments, delegate(object obj)
                {
                    BaseAttachment attachment = (BaseAttachment)obj;
                    AttachmentInfo attachmentInfo = new AttachmentInfo(attachment.Name, attachment.Size);

                    return attachmentInfo;
                });
            }
        }

        public Solution Solution
        {
            get
            {
                return _solution;
            }
        }
        #endregion Properties
    }
}
