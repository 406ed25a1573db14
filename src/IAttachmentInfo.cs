/*
 * Describes one attachment to COM clients with two read-only values, a name and an integer size
 * whose unit this interface does not fix.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;

#endregion

namespace TrackIt.Business.COMInterop
{
    [Guid("3A51B483-721E-4BAF-AF89-C34D751481F2")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IAttachmentInfo
    {
        #region Properties

        [DispId(0x60020000)]
        string Name { get; }

        [DispId(0x60020001)]
        int Size { get; }

        #endregion
    }
}
