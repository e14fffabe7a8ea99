/*
 * Enumerates present HID interfaces through SetupDi, keeps those whose device path contains the
 * vid_0801&pid_3004 text, and opens each match to read its product string, serial string and HID
 * attributes into a USBDevInfo. CreateList runs the scan and replaces the shared USBDevices list,
 * and FindIPAD calls it and returns the first path found. Each device handle is opened and closed
 * within GetDeviceInfo, and the SetupDi list is destroyed in a finally block, so no handle
 * outlives a scan.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace IPADLib
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class DeviceManager : NativeWin32
    {
        #region Public member properties
        /// <summary>
        /// Null until CreateList first runs, and each scan assigns a fresh list, so read it only
        /// after CreateList or FindIPAD.
        /// </summary>
        public List<USBDevInfo> USBDevices;
        #endregion

        #region Constructors
        public DeviceManager()
        {
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Returns null when the path can't be opened. Otherwise it returns a USBDevInfo whose
        /// fields stay null or zero for any HidD query that fails.
        /// </summary>
        public USBDevInfo GetDeviceInfo(String devPath)
        {
            // One buffer serves both string queries, so the serial call overwrites whatever the
            // product call left in it.
            StringBuilder buffer = new StringBuilder(128);
            USBDevInfo dev = new USBDevInfo(devPath);

            IntPtr handle = CreateFile(devPath, GENERIC_READ | GENERIC_WRITE, 0, IntPtr.Zero, 
                                        NativeWin32.OPEN_EXISTING, NativeWin32.FILE_FLAG_OVERLAPPED, 
                                        IntPtr.Zero);
            if (handle != InvalidHandleValue)
            {
                if (HidD_GetProductString(handle, buffer, buffer.Capacity + 1)) { 
                    dev.SetModel(buffer.ToString());
                }
                if (HidD_GetSerialNumberString(handle, buffer, buffer.Capacity + 1)) { 
                    dev.SetSerial(buffer.ToString());
                }
                HidAttributes attributes;
                if (HidD_GetAttributes(handle, out attributes)){
                    dev.SetVersion(attributes.VersionNumber); 
                    dev.SetPID(attributes.ProductID); 
                    dev.SetVID(attributes.VendorID);
                }
                CloseHandle(handle);
                handle = IntPtr.Zero;
                return dev;
            }
            return null;
        }

        /// <summary>
        /// Uses two calls. The first call, with no buffer, is expected to fail while filling
        /// nRequiredSize, and only then is the detail struct fetched. If the first call succeeds or
        /// the second call fails, the result is null.
        /// </summary>
        string GetDevicePath(IntPtr hInfoSet, ref DeviceInterfaceData oInterface)
        {
            uint nRequiredSize = 0;
            if (!SetupDiGetDeviceInterfaceDetail(hInfoSet, ref oInterface, IntPtr.Zero, 0, ref nRequiredSize, IntPtr.Zero)) {
                DeviceInterfaceDetailData pDetails = new DeviceInterfaceDetailData();
                // The Size field depends on process bitness: it is 8 when IntPtr.Size is 8, and 5
                // otherwise.
                pDetails.Size = (IntPtr.Size == 8) ? 8 : 5;
                if (SetupDiGetDeviceInterfaceDetail(hInfoSet, ref oInterface, ref pDetails, nRequiredSize, ref nRequiredSize, IntPtr.Zero))
                {
                    return pDetails.DevicePath;
                }
            }

            return null;
        }

        public void CreateList() {
            // Clearing the old list empties it for any caller still holding that reference before
            // the new list replaces it.
            if (USBDevices != null && USBDevices.Count > 0)
                USBDevices.Clear();
            USBDevices = FindHIDDevices(0x0801, 0x3004);
        }

        List<USBDevInfo> FindHIDDevices(int nVid, int nPid)
        {
            List<USBDevInfo> arrPaths = new List<USBDevInfo>();
            // With 0x0801 and 0x3004 this yields "vid_0801&pid_3004". The IndexOf below is
            // case-sensitive, so it only matches paths written with lowercase hex in that form.
            String strPath = String.Format("vid_{0:x4}&pid_{1:x4}", nVid, nPid);
            
            // Retrieve class GUID, used later in API.
            Guid gHid = HIDGuid;
            // Retrieve PnP handle to the USB devices.  
            // We're specifically looking for plugged-in devices.
            IntPtr hInfoSet = SetupDiGetClassDevs(ref gHid, (String)null, IntPtr.Zero, NativeWin32.DigcfDeviceinterface | NativeWin32.DigcfPresent );
            try {
                // Loop through the produced hardware list.
                DeviceInterfaceData oInterface = new DeviceInterfaceData();
                oInterface.Size = Marshal.SizeOf(oInterface);
                // Enumeration stops at the first index for which SetupDiEnumDeviceInterfaces
                // returns false.
                for (int dwIndex = 0; SetupDiEnumDeviceInterfaces(hInfoSet, 0, ref gHid, (uint)dwIndex, ref oInterface); dwIndex++) {
                    // Build a string for the device path.
                    String sDevicePath = GetDevicePath(hInfoSet, ref oInterface);
                    // Search for the USB VID and PID.
                    // If the VID/PID are matched, return the path.
                    if (sDevicePath != null && sDevicePath.IndexOf(strPath) >= 0) {
                        USBDevInfo n = GetDeviceInfo(sDevicePath);
                        if (n != null) { arrPaths.Add(n); }
                    }
                }
            } catch (Exception e) {
                // Any failure inside the loop is rethrown as an IPADException carrying the full
                // exception text.
                throw IPADException.GenerateError(e.ToString());
            } finally {
                SetupDiDestroyDeviceInfoList(hInfoSet);
            }
            
            return arrPaths;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Rescans on every call and returns null when no matching device could be opened.
        /// </summary>
        public String FindIPAD() {
            // first create the list
            CreateList();
            // now get the first IPAD device in the list
            if (USBDevices.Count > 0) { return USBDevices[0].Path; }
            return null;
        }
        #endregion

        #region Public Classes

        public class USBDevInfo {
            String devpath;
            String usbProduct;
            String usbSerial;
            UInt16 version;
            UInt16 pid;
            UInt16 vid;
            internal USBDevInfo(String dpath)
            {
                devpath = dpath;
            }
            internal void SetModel(String value) { usbProduct = value; }
            internal void SetSerial(String value) { usbSerial = value; }
            internal void SetVID(UInt16 value) { vid = value; }
            internal void SetPID(UInt16 value) { pid = value; }
            internal void SetVersion(UInt16 value) { version  = value; }

            #region Public Properties
            /// <summary>
            /// Null fields concatenate as empty text, so a device with no serial gives, for
            /// example, "Model - ".
            /// </summary>
            public string Choose
            {
                get
                {
                    return usbProduct + " - " + usbSerial;
                }
            }
            public string Serial
            {
                get
                {
                    return usbSerial;
                }
            }
            public string Model { get { return usbProduct; } }
            public String Path { get { return devpath; } }
            public UInt16 VID { get { return vid; } }
            public UInt16 PID { get { return pid; } }
            public UInt16 Version { get { return version; } }
            #endregion
            } 
        #endregion
    }
}
