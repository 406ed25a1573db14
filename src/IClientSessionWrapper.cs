/*
 * Gives COM clients read-only session details returned by the Open client session methods: user
 * and default culture names, a credentials token and the default connection string.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;

#endregion

namespace TrackIt.Business.COMInterop
{
    [Guid("F42E5B0A-5440-47FD-AFF7-49522200F0E5")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IClientSessionWrapper
    {
        #region Properties

        [DispId(0x60020000)]
        string UserCultureName { get; }

        [DispId(0x60020001)]
        string DefaultCultureName { get; }

        [DispId(0x60020002)]
        string SecurityCredentialsToken { get; }

        [DispId(0x60020003)]
        string DefaultConnectionString { get; }

        #endregion
    }
}
