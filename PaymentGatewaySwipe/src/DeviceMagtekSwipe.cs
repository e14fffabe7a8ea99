/*
 * Drives a USB HID magnetic stripe reader through the AxUSBHID ActiveX control as a Device.
 * detectDevices looks for two fixed USB identifier pairs. For the first pair it queries the reader
 * to set isEncrypted, and in either case it leaves the port open through resetDeviceStatus.
 * CardDataChanged then copies the swiped tracks into deviceManager.deviceBuffer and notifies
 * deviceManager. Signature capture is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using AxctlUSBHID;
using USBClassLibrary;

namespace PaymentGatewaySwipe
{
    internal class DeviceMagtekSwipe : Device
    {
        private AxUSBHID USBHID;

        public USBClass USBPort;

        public USBClass.DeviceProperties USBDeviceProperties;

        public DeviceMagtekSwipe()
        {
            USBPort = new USBClass();
            USBHID = new AxUSBHID();
            // Creates the hosted ActiveX control, which has no parent form, before its events are
            // wired.
            USBHID.CreateControl();
            USBHID.CardDataError += USBHID_CardDataError;
            USBHID.CardDataChanged += USBHID_CardDataChanged;
        }

        public override bool isSignatureCaptureSupported()
        {
            return false;
        }

        public override bool detectDevices()
        {
            isPresent = false;
            isEncrypted = false;
            // The identifiers are parsed as hex, so "0801" is 2049 and "0011" is 17.
            if (USBClass.GetUSBDevice(uint.Parse("0801", NumberStyles.AllowHexSpecifier), uint.Parse("0011", NumberStyles.AllowHexSpecifier), ref USBDeviceProperties, false))
            {
                isPresent = true;
                if (!USBHID.PortOpen)
                {
                    USBHID.PortOpen = true;
                }

                // The port is checked again after being opened. This early return leaves isPresent
                // true while returning false.
                if (!USBHID.PortOpen)
                {
                    return false;
                }

                object outdata = new object();
                USBHID.USBSwipe_CommandWithLength("15 00", ref outdata);
                USBHID.PortOpen = false;
                // The reply is read as hex. A non-empty reply below 3, such as "02", marks the
                // reader unencrypted. An empty reply or a value of 3 or more, such as "03", marks
                // it encrypted.
                if (outdata.ToString() != "" && Convert.ToInt32(outdata.ToString(), 16) < 3)
                {
                    isEncrypted = false;
                }
                else
                {
                    isEncrypted = true;
                }

                // The query above closed the port, and this call reopens it and clears its buffer.
                resetDeviceStatus();
                return true;
            }

            // A reader matching this second pair is treated as unencrypted without any query.
            if (USBClass.GetUSBDevice(uint.Parse("0801", NumberStyles.AllowHexSpecifier), uint.Parse("0002", NumberStyles.AllowHexSpecifier), ref USBDeviceProperties, false))
            {
                isPresent = true;
                isEncrypted = false;
                resetDeviceStatus();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Leaves isPresent unchanged, so a later resetDeviceStatus can reopen the port.
        /// </summary>
        public override void disconnect()
        {
            if (!isPresent)
            {
                return;
            }

            if (USBHID.PortOpen)
            {
                USBHID.PortOpen = false;
            }

            USBHID.ClearBuffer();
        }

        public override void resetDeviceStatus()
        {
            if (!isPresent)
            {
                return;
            }

            // The port always ends up open: an already-open port is closed and reopened. In both
            // cases the buffer is then cleared.
            if (!USBHID.PortOpen)
            {
                USBHID.PortOpen = true;
            }
            else
            {
                USBHID.PortOpen = false;
                USBHID.PortOpen = true;
            }

            USBHID.ClearBuffer();
        }

        private void USBHID_CardDataChanged(object sender, EventArgs e)
        {
            if (!isPresent)
            {
                return;
            }

            short trackNumber;
            // A non-empty MagnePrint string marks an encrypted swipe. In that case the buffer is
            // cleared first and every value goes under magnesafe_ keys; otherwise tracks 1 to 3 go
            // under plain track keys.
            if (USBHID.MagnePrintDataHexString() != null && USBHID.MagnePrintDataHexString() != "")
            {
                deviceManager.clearDeviceBuffer();
                deviceManager.deviceBuffer.Add("magnesafe_magneprint", USBHID.MagnePrintDataHexString());
                deviceManager.deviceBuffer.Add("magnesafe_magneprint_status", USBHID.MPrintStatus.ToString());
                deviceManager.deviceBuffer.Add("magnesafe_ksn", USBHID.DUKPTKSN);
                // GetTrack takes the track number by ref, so the variable is set again before each
                // call.
                trackNumber = 1;
                deviceManager.deviceBuffer.Add("magnesafe_track_1", USBHID.GetTrack(ref trackNumber));
                trackNumber = 2;
                deviceManager.deviceBuffer.Add("magnesafe_track_2", USBHID.GetTrack(ref trackNumber));
                trackNumber = 3;
                deviceManager.deviceBuffer.Add("magnesafe_track_3", USBHID.GetTrack(ref trackNumber));
            }
            else
            {
                trackNumber = 1;
                deviceManager.deviceBuffer.Add("track_1", USBHID.GetTrack(ref trackNumber));
                trackNumber = 2;
                deviceManager.deviceBuffer.Add("track_2", USBHID.GetTrack(ref trackNumber));
                trackNumber = 3;
                deviceManager.deviceBuffer.Add("track_3", USBHID.GetTrack(ref trackNumber));
            }

            // The control's buffer is cleared before deviceManager is notified, so the next swipe
            // starts empty.
            USBHID.ClearBuffer();
            deviceManager.OnCardDataReceived(this);
        }

        private void USBHID_CardDataError(object sender, EventArgs e)
        {
        }
    }
}
