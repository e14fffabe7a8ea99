/*
 * Exception that DeviceMonitor throws when RegisterForEvents is given a zero window handle.
 */
using System;
using System.Runtime.InteropServices;

namespace IPADLib {
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class DeviceMonitorException : System.ApplicationException {
        public DeviceMonitorException(String aMessage) : base(aMessage) {
        }
    }

}
