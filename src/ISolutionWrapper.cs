/*
 * Exposes a solution to COM clients through its attachment list only. The underlying business
 * object stays reachable from .NET code alone.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;
using TrackIt.Core.BOM.HelpDesk;

#endregion

namespace TrackIt.Business.COMInterop
{
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("5EFC4C5E-60DD-4BA3-861B-7E2954AC25C6")]
    public interface ISolutionWrapper    
    {
        #region Properties

        /// <summary>
        /// Typed as object[] so COM sees an array of VARIANTs. The element type is not declared
        /// here.
        /// </summary>
        [DispId(0x60020000)]
        object[] AttachmentInfos { get; }

        /// <summary>
        /// ComVisible(false) removes this member from the COM type, since the business type is not
        /// exposed to COM.
        /// </summary>
        [ComVisible(false)]
        Solution Solution { get; }

        #endregion
    }
}
