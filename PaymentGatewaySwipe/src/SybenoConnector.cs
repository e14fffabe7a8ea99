/*
 * Keeps the ordered list of supported Sybeno reader types for the device manager. On each
 * failed-connection event from the device manager it checks the next reader in that list. The
 * constructor subscribes to SybenoConnectionCompleted. GetSupportedDevices hands out an array
 * copy, while SetSupportedDevices replaces the list outright.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PaymentGatewaySwipe;

namespace PaymentGatewaySwipe
{
    /// <summary>
    /// Steps through the supported Sybeno readers in list order. When one reports a failed
    /// connection, the next one in the list is checked.
    /// </summary>
    public class SybenoConnector
    {
        private readonly DeviceManager deviceManager;
        private List<DeviceSybeno> supportedDevices;

        public SybenoConnector( DeviceManager deviceManager, List<DeviceSybeno> supportedDevices )
        {
            this.deviceManager = deviceManager;
            // Copies the caller's list, so later changes to it do not reach the connector.
            // SetSupportedDevices, by contrast, keeps the list it is given.
            this.supportedDevices = new List<DeviceSybeno>( supportedDevices );
            this.deviceManager.SybenoConnectionCompleted +=
                new SybenoConnectionCompletedDelegate( OnSybenoConnectionCompleted );
        }

        public void SetSupportedDevices( List<DeviceSybeno> supportedDevices )
        {
            this.supportedDevices = supportedDevices;
        }

        public DeviceSybeno[] GetSupportedDevices()
        {
            return supportedDevices.ToArray();
        }

        private void OnSybenoConnectionCompleted( object sender, SybenoConnectionCompletedEventArgs eventArgs )
        {
            // A successful connection needs nothing further; only a failure moves on to another
            // reader.
            if ( !eventArgs.IsConnected )
            {
                DeviceSybeno nextDevice = GetNextDeviceInListToConnect( eventArgs.Device );
                if ( nextDevice != null )
                {
                    IsDeviceFound( nextDevice );
                }
            }
        }

        private DeviceSybeno GetNextDeviceInListToConnect( DeviceSybeno device )
        {
            // IndexOf gives -1 for a device not in the list, so the search then starts at the
            // first entry. With [A, B], a failure on A picks B; a failure on B makes
            // ElementAtOrDefault return null, and no further reader is tried.
            int index = supportedDevices.IndexOf( device );
            if ( supportedDevices.ElementAtOrDefault( index + 1 ) != null )
            {
                return supportedDevices[ index + 1 ];
            }
            else return null;
        }

        public bool IsDeviceFound( DeviceSybeno device )
        {
            Log.Debug( "Checking if device is connected - " + device.GetType() );
            // Returns the reader's own IsDeviceConnected answer, since Log.Debug discards its
            // message.
            if ( device.IsDeviceConnected() )
                return true;
            return false;
        }

    }

    public class SybenoConnectionCompletedEventArgs : EventArgs
    {
        public DeviceSybeno Device { get; set; }
        public bool IsConnected { get; set; }
    }
}
