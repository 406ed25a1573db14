/*
 * Gives COM clients a read-only error code and message, both strings. It is distinct from the OLE
 * IErrorInfo despite sharing the name.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;

#endregion

namespace TrackIt.Business.COMInterop
{
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("290CEBFB-B192-4E86-8C2E-91F8D3141BDD")]
    public interface IErrorInfo
    {
        #region Properties

        [DispId(0x60020000)]
        string ErrorCode { get; }

        [DispId(0x60020001)]
        string Message { get; }

        #endregion
    }
}
