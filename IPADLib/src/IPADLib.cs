/*
 * Declares the delegates, byte enums and COM event interfaces shared by the IPAD device classes,
 * plus DeviceMonitor, which subclasses a caller's window to watch WM_DEVICECHANGE.
 * RegisterForEvents must come first: it stores the window handle, registers for HID interface
 * notifications and attaches through the Enabled property. WndProc then raises DeviceAttachedEvent
 * or DeviceRemovedEvent for arrivals and completed removals whose interface name contains the same
 * vid/pid text that DeviceManager searches for. Dispose unregisters and detaches.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace IPADLib
{
    #region enums

    // delegate signature used for device state change event notifications in receipt of
    // receipt of a DevStsChMsg from the IPAD device
    public delegate void DeviceStateChangedEventHandler(object sender, DeviceStateChangeEventArgs e);

    // delegate signature used for PIN request completion event notification.
    public delegate void PINRequestCompleteEventHandler(object sender, PINRequestCompleteEventArgs e);

    // delegate signature used for card request completion event notification.
    public delegate void CardRequestCompleteEventHandler(object sender, CardRequestCompleteEventArgs e);

    // delegate signature used on receipt of a SelMsg from the IPAD device
    public delegate void GetKeyCompleteEventHandler(object sender, GetKeyCompleteEventArgs e);

    /// <summary>
    /// Signature for completion of a display-message request; the args carry the status byte taken
    /// from data[1].
    /// </summary>
    public delegate void DisplayCompleteEventHandler(object sender, DisplayCompleteEventArgs e);

    /// <summary>
    /// Signature for a finished or refused multi-packet data block.
    /// </summary>
    public delegate void DataBlockEventHandler(object sender, DataBlockCompleteEventArgs e);

    /// <summary>
    /// Signature for the end of a signature capture, carrying the captured bytes or an empty array.
    /// </summary>
    public delegate void SignatureCaptureEventHandler(object sender, SignatureCaptureCompleteEventArgs e);

    // delegate signatures used for device attach / removal notifications
    public delegate void DeviceAttachedEventHandler(object sender, DeviceMonitorEventArgs e);

    /// <summary>
    /// Removal shares DeviceMonitorEventArgs with attachment, so only the event that fires tells
    /// the two apart.
    /// </summary>
    public delegate void DeviceRemovedEventHandler(object sender, DeviceMonitorEventArgs e);

    /// <summary>
    /// The values are the ASCII letters the device reports in data[2] of a key-selection report, so
    /// a received byte can be cast straight to this enum.
    /// </summary>
    public enum FunctionKey : byte
    {
        Left = (byte)'q', // [___]
        Middle = (byte)'r', // [ ]
        Right = (byte)'t', // [___]
        Enter = (byte)'x', // [___]
    }
    
    public enum CardMsg : byte
    {
        SwipeCardIdle = 0,
        SwipeCard = 1,
        PleaseSwipeCard = 2,
        PleaseSwipeAgain = 3
    }
    public enum PinMsg : byte
    {
        EnterPin = 0,
        EnterPinAmt = 1,
        ReenterPINAmt = 2,
        ReenterPIN = 3,
        VerifyPIN = 4,
    }
    /// <summary>
    /// UserMsg is 0xFF, the same value that DisplayMsg.User uses.
    /// </summary>
    public enum ResponseMsg : byte
    {
        TransactionType = 0,
        AmountOk = 1,
        UserMsg = 0xFF,
    }
    /// <summary>
    /// SendAmount does not send these values as they stand: Credit goes out as 0x67, Debit as 0x68,
    /// and any other value, such as AmountTotal, as its own byte, 2.
    /// </summary>
    public enum AmountType : byte
    {
        Credit = 0,
        Debit = 1,
        AmountTotal = 2
    }
    /// <summary>
    /// Track errors use the separate bits 2, 4 and 8, and OK is zero.
    /// </summary>
    public enum CardStatus : byte
    {
        OK = 0,
        Err_Trk1 = 2,
        Err_Trk2 = 4,
        Err_Trk3 = 8,
    }
    public enum CardType : byte
    {
        Other = 0,
        Financial = 1,
        AAMVA = 2,
        Manual = 3,
        Unknown = 4,
    }
    public enum Buzzer : byte
    {
        None = 0,
        SingleBeep,
        DoubleBeep
    }
    /// <summary>
    /// These are bit flags and several can be set at once; for example, 0x09 is AmountSent together
    /// with CardDataAvailable.
    /// </summary>
    [Flags]
    public enum SessionState : byte
    {
        AmountSent = 0x01,
        ExtPANSent = 0x02,
        PANParsedFromCard = 0x04,
        CardDataAvailable = 0x08,
        PwrChg = 0x80
    }
    public enum DeviceState : byte
    {
        Idle = 0,
        Session,
        WaitForCard,
        WaitForPIN,
        WaitForSelection,
        DisplayingMsg,
        TestMode,
        ManualEntry,
        SigCapture
    }
    [Flags]
    public enum DeviceStatus : byte
    {
        SysErr = 0x80,
        NotAuth = 0x40,
        Tamper = 0x10,
        /// <summary>
        /// PINKey and MSRKey are two-bit fields rather than single flags, so test them by masking,
        /// for example status &amp; 0x0C, not by equality.
        /// </summary>
        PINKey = 0x03,
        MSRKey = 0x0C,
    }
    public enum DisplayMsg : byte
    {
        Blank = 0,
        Approved,
        Declined,
        Cancelled,
        ThankYou,
        PINInvalid,
        Processing,
        PleaseWait,
        HandsOff,
        CardRead,
        AmountConfirmed,
        InsertCard,
        User = 0xFF,
        /// <summary>
        /// Bitmap1 to Bitmap4 take the values 0x80 to 0x83, above the built-in messages and below
        /// User.
        /// </summary>
        Bitmap1 = 0x80,
        Bitmap2 = 0x81,
        Bitmap3 = 0x82,
        Bitmap4 = 0x83,
    }
    /// <summary>
    /// ConfirmAmount sends 0x06 (Middle|Right) in the mask byte, and SelectCreditDebit sends 0x05
    /// (Left|Right).
    /// </summary>
    [Flags]
    public enum KeyMask : byte
    {
        Left = 0x01,
        Middle = 0x02,
        Right = 0x04,
        Enter = 0x08,
    }
    public enum IPADStatus : byte
    {
        OK = 0,
        UserCancel,
        Timeout,
        HostCancel,
        VerifyFail,
        KBSecurity,
        Err_Security = 0x80,
        Err_NotIdle,
        Err_Data,
        Err_Length,
        Err_PANExists,
    }
    #endregion

    #region COM interfaces

    /// <summary>
    /// Dispatch interface through which COM clients receive the IPAD events; the IPAD class names
    /// it in ComSourceInterfaces.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IPADEvents
    {
        void PINRequestCompleteEvent(object sender, PINRequestCompleteEventArgs e);
        void CardRequestCompleteEvent(object sender, CardRequestCompleteEventArgs e);
        void GetKeyCompleteEvent(object sender, GetKeyCompleteEventArgs e);
        void DisplayCompleteEvent(object sender, DisplayCompleteEventArgs e);
        void StateChangedEvent(object sender, DeviceStateChangeEventArgs e);
        void SignatureCaptureCompleteEvent(object sender, SignatureCaptureCompleteEventArgs e);
        void DataBlockReceived(object sender, DataBlockCompleteEventArgs e);
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface DeviceMonitorEvents
    {
        void DeviceAttachedEvent(object sender, DeviceMonitorEventArgs e);
        void DeviceRemovedEvent(object sender, DeviceMonitorEventArgs e);
    }

    /// <summary>
    /// Lets COM clients reach RegisterForEvents and Dispose, since DeviceMonitor exposes no class
    /// interface.
    /// </summary>
    public interface DeviceMonitorInterface
    {
        void RegisterForEvents(IntPtr aHandle);
        void Dispose();
    }

    #endregion

    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class DeviceMonitorEventArgs : EventArgs {
        /// <summary>
        /// Holds the interface name after WndProc has lowercased it.
        /// </summary>
        public readonly String device;
        internal DeviceMonitorEventArgs(String s) {
            device = s; }
    }

    // watches WM_DEVICECHANGE notifications for the IPAD device
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(DeviceMonitorEvents))]
    public class DeviceMonitor : NativeWindow, DeviceMonitorInterface
    {
        private const int WM_DEVICECHANGE = 0x0219;

        public event DeviceAttachedEventHandler DeviceAttachedEvent;
        public event DeviceRemovedEventHandler DeviceRemovedEvent;

        /// <summary>
        /// Window handle from RegisterForEvents, used both for unregistering and for attaching when
        /// Enabled turns on.
        /// </summary>
        private IntPtr fHandle;
        private bool fDisposed;
        private bool fEnabled;

        public enum DeviceEvent : int
        {
            Arrival = 0x8000,
            QueryRemove = 0x8001,
            QueryRemoveFailed = 0x8002,
            RemovePending = 0x8003,
            RemoveComplete = 0x8004,
            Specific = 0x8005,
            Custom = 0x8006,
        }

        public enum DeviceType : int
        {
            OEM = 0,
            DeviceNode = 1,
            Volume = 2,
            Port = 3,
            Net = 4,
            Interface = 5,
        }

        public DeviceMonitor() {
        }

        ~DeviceMonitor() {
            Dispose(false);
        }

        /// <summary>
        /// Setting true attaches to fHandle only if the monitor is not already attached, and
        /// setting false releases the window. Setting the current value again does nothing.
        /// </summary>
        public bool Enabled {
            get { return fEnabled; }
            set {
                if (!fEnabled && value) {
                    if (Handle == IntPtr.Zero) {
                        AssignHandle(fHandle);
                    }
                    fEnabled = true;
                }
                if (fEnabled && !value) {
                    if (Handle != IntPtr.Zero) {
                        ReleaseHandle();
                    }
                    fEnabled = false;
                }
            }
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unregistering, and on Dispose detaching from the window, happens only once; later calls
        /// just keep fDisposed set.
        /// </summary>
        protected virtual void Dispose(bool aDisposing) {
            if (!fDisposed) {
                NativeWin32.UnregisterForUsbEvents(fHandle);
                // The finalizer path unregisters but does not release the window; only
                // Dispose(true) does that.
                if (aDisposing) {
                    Enabled = false;
                }
            }
            fDisposed = true;
        }

        public void RegisterForEvents(IntPtr aHandle) {
            if (aHandle != IntPtr.Zero) {
                fHandle = aHandle;
            } else {
                throw new DeviceMonitorException("Invalid handle!");
            }
            // Clearing fDisposed lets a monitor that was disposed be registered again and later
            // disposed again.
            fDisposed = false;
            NativeWin32.RegisterForUsbEvents(fHandle, NativeWin32.HIDGuid);
            // Detaching first lets a second call move to the new window.
            Enabled = false;
            Enabled = true;
        }

        protected override void WndProc(ref Message aMessage) {
            // The base handler runs first, so the window's own processing happens before any event
            // is raised.
            base.WndProc(ref aMessage);
            if (aMessage.Msg == WM_DEVICECHANGE) {
                DeviceEvent evt = (DeviceEvent)aMessage.WParam.ToInt32();
                // Only arrival and completed removal are reported; query and pending-removal
                // messages are ignored.
                if (evt == DeviceEvent.Arrival || evt == DeviceEvent.RemoveComplete) {
                    // Reads the device-type field, which follows the size field at offset 4 of the
                    // broadcast header, before casting to the interface structure.
                    int devType = Marshal.ReadInt32(aMessage.LParam, 4);
                    if (devType == (int)DeviceType.Interface) {
                        NativeWin32.DeviceBroadcastInterface bdi = (NativeWin32.DeviceBroadcastInterface)Marshal.PtrToStructure(aMessage.LParam, typeof(NativeWin32.DeviceBroadcastInterface));
                        // Lowercasing matches the lowercase hex produced by the x4 format, for
                        // example "vid_0801&pid_3004".
                        String name = bdi.Name.ToLower();
                        String match = String.Format("vid_{0:x4}&pid_{1:x4}", (ushort)0x0801, (ushort)0x3004);
                        if (name.Contains(match)) {
                            DeviceMonitorEventArgs args = new DeviceMonitorEventArgs(name);
                            if (evt == DeviceEvent.Arrival) {
                                if (DeviceAttachedEvent != null) DeviceAttachedEvent(this, args);
                            } else if (DeviceRemovedEvent != null) {
                                DeviceRemovedEvent(this, args);
                            }
                        }
                    }
                }
            }
        }
    }

}
