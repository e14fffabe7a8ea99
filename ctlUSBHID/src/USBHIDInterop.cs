/*
 * Declares a COM dispatch interface with two parameterless notifications, and matching .NET
 * delegate types a handler can use for each.
 */
namespace ctlUSBHID
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    [ComImport]
    [TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible)]
    [Guid("5F85D797-E464-4205-80F5-AFB9072BFC76")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface __USBHID
    {
        /// <summary>
        /// Dispatch calls are routed by these DispId values, so changing 1 or 2 would misroute the
        /// callbacks.
        /// </summary>
        [DispId(1)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void CardDataChanged();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(2)]
        void CardDataError();
    }

    /// <summary>
    /// ComVisible false keeps these delegates out of COM type library export.
    /// </summary>
    [ComVisible(false)]
    public delegate void __USBHID_CardDataChangedEventHandler();

    [ComVisible(false)]
    public delegate void __USBHID_CardDataErrorEventHandler();
}
