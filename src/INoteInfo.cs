/*
 * Exposes one work-order note to COM clients as read-only values: category description, creator
 * and last modifier with their timestamps, a privacy flag and the text. No setters exist, so a
 * note cannot be edited through this interface.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;

#endregion

namespace TrackIt.Business.COMInterop
{
    [Guid("00A59E68-D6AE-4B0E-A038-DBE5DE4BCB28")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INoteInfo
    {
        #region Properties

        [DispId(0x60020000)]
        string CategoryDescription { get; }

        [DispId(0x60020001)]
        string CreatedBy { get; }

        [DispId(0x60020002)]
        DateTime CreatedDate { get; }

        [DispId(0x60020003)]
        bool IsPrivate { get; }

        [DispId(0x60020004)]
        string LastModifiedBy { get; }

        [DispId(0x60020005)]
        DateTime LastModifiedDate { get; }

        [DispId(0x60020006)]
        string Text { get; }
        #endregion
    }
}
