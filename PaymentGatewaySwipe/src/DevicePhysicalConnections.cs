using System;
using System.Collections.Generic;
using System.Globalization;
using System.Management;
using System.Text;

using USBClassLibrary;

namespace PaymentGatewaySwipe
{
	/// <summary>
	/// Contains USBClassLibrary.USBClass to listen for physical device connections and disconnections.
	/// When a device is connected, or was already connected when the listening starts, the DevicePhysicallyConnected event is raised.
	/// When a device is removed, the DevicePhysicallyDisconnected event is raised.
	/// DevicePhysicalConnections.Instance.Init() should be called in Main() to start the listening.
	/// </summary>
	internal class DevicePhysicalConnections
    {
		/// <summary>
		/// This is for interlocking staticly-declared connection attempts.
		/// </summary>
		static readonly object lockObject = new object();

		// Instance member used to support device registration
		private static DevicePhysicalConnections instance = null;

		/// <summary>
		/// USB class used to present fully populated list of USB devices 
		/// </summary>
		/// <exception cref="Exception">Something went wrong creating USBPort object</exception>
		public static USBClass UsbPort { get; }

		/// <summary>
		/// Caches the last known connection status of each attachable device type,
		/// so that new connections and disconnections can be detected.
		/// </summary>
		private Dictionary<PhysicalDeviceType, bool> wasDeviceConnectedBeforeKeyedByType = new Dictionary<PhysicalDeviceType, bool>();

		/// <summary>
		/// This dictionary caches the devices and their respective VendorIDs and ProductIDs
		/// So that it is not necessary to create the dictionary each time it is needed
		/// </summary>
		private static Dictionary<PhysicalDeviceType, UsbDevice> cachedAttachableUsbDevicesByType = null;

		/// <summary>
		/// Not filled here; stays empty unless other code adds names to it.
		/// </summary>
		public static Dictionary<PhysicalDeviceType, string> deviceNameByType = new Dictionary<PhysicalDeviceType, string>();

		/// <summary>
		/// Singleton generates an instance
		/// </summary>
		public static DevicePhysicalConnections Instance
		{
			get
			{
				// The lock only guards creation, so concurrent first callers share one instance;
				// the read after the lock sees the assigned value.
				lock (lockObject)
				{
					if (instance == null)
					{
						instance = new DevicePhysicalConnections();
					}
				}
				return instance;
			}
		}

		/// <summary>
		/// an event listener to handle the event that a device is connected.
		/// </summary>
		public event EventHandler<DevicePhysicalConnectEventArgs> DevicePhysicallyConnected;

		/// <summary>
		/// an event listener to handle the event that a device is removed.
		/// </summary>
		public event EventHandler<DevicePhysicalDisconnectEventArgs> DevicePhysicallyDisconnected;

		/// <summary>
		/// static constructor, creates the USB class.
		/// </summary>
		static DevicePhysicalConnections()
        {
			//With a lot of references to this class, we need fully populated list of USB devices. Then test if new devices are attached or devices are removed
			try
			{
				//instantiate a USBClass object
				UsbPort = new USBClass();
			}
			catch (Exception exception)
			{
				// A failure here makes the type initializer fail, so every later use of this class
				// throws TypeInitializationException.
				throw new Exception("Failed to create USBPort object:\r\n" + exception.Message, exception);
			}
		}

		/// <summary>
		/// set the connection status for all devices.
		/// </summary>
		private DevicePhysicalConnections()
		{
			// Physical connections can only occur when the app is running
			// a event will be triggered with whether the device is connected or not.
			UsbPort.USBDeviceAttached += UsbPort_USBDeviceAttached;
			// Handlers are attached before the status table is filled, so an event arriving in
			// between can find no key and throw from HasNewConnection.
			UsbPort.USBDeviceRemoved += UsbPort_USBDeviceRemoved;

			//set the connection status to false initially for each device.
			foreach (var attachableDeviceInfo in GetAttachableUsbDevicesKeyedByType())
			{
				PhysicalDeviceType wantedType = attachableDeviceInfo.Key;
				// Every supported type starts as disconnected; Init must run to record terminals
				// already plugged in.
				wasDeviceConnectedBeforeKeyedByType[wantedType] = false;
			}
		}

		/// <summary>
		/// issue the Attached event for each attached device.
		/// </summary>
		public void Init()
		{
			//For each device, check if the device was connected, store the result to a variable
			foreach (var attachableDeviceInfo in GetAttachableUsbDevicesKeyedByType())
			{
				PhysicalDeviceType wantedType = attachableDeviceInfo.Key; 
				// The stored status must be set before raising the event, so a handler that
				// queries connection state sees the new value.
				wasDeviceConnectedBeforeKeyedByType[wantedType] = IsDeviceConnected(wantedType);

				//if the device is connected, issue the event.
				if (wasDeviceConnectedBeforeKeyedByType[wantedType])
				{
					Log.Debug(wantedType + " - connected at startup");
					// Invoke without a null check throws NullReferenceException if nobody has
					// subscribed before Init is called.
					this.DevicePhysicallyConnected.Invoke(this, new DevicePhysicalConnectEventArgs(wantedType, PhysicalConnectionReason.AlreadyConnectedAtInit));
				}
			}
		}

		/// <summary>
		/// Any WMI failure is swallowed and yields an empty list rather than an exception.
		/// </summary>
		private static List<string> GetUSBDevices()
		{
			List<string> usbDevices = new List<string>();
			try
			{
				//initialize a management object to query the USB devices.
				using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * From Win32_USBHub"))
				{
					//execute the management object query.
					using (ManagementObjectCollection collection = searcher.Get())
					{
						//for each returned object, add the device ID and the description.
						foreach (ManagementObject obj in collection)
						{
							StringBuilder description = new StringBuilder();

							// DeviceID and Description are cast directly; a missing value appends
							// nothing, giving entries like "ID - ".
							description.Append((string)obj.GetPropertyValue("DeviceID"));
							description.Append(" - ");
							description.Append((string)obj.GetPropertyValue("Description"));

							usbDevices.Add(description.ToString());
						}
					}
				}
			}
			catch
			{
			}
			return usbDevices;
		}

		/// <summary>
		/// This method is called when a device is connected.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void UsbPort_USBDeviceAttached(object sender, USBClass.USBDeviceEventArgs e)
		{
			//check if any of the device in the dictionary is newly connected.
			bool deviceFound = false;
			// check whether a device is newly connected by caching it's previous connection status and then comparing to the current status.
			foreach (var attachableDeviceInfo in GetAttachableUsbDevicesKeyedByType())
			{
				PhysicalDeviceType wantedType = attachableDeviceInfo.Key;

				// One attach notification can report several types, because every type that was
				// off and is now found gets flagged.
				if (HasNewConnection(wantedType))
				{
					//issue an event to identify that the device is connected.
					Log.Debug(wantedType + " - physical connect");
					this.DevicePhysicallyConnected.Invoke(this, new DevicePhysicalConnectEventArgs(wantedType, PhysicalConnectionReason.NewlyConnected));
					deviceFound = true;
				}
			}

			// Any attach that changes no supported type's status, including a second port of an
			// already connected type, is reported as UnknownDevice.
			if (!deviceFound)
			{
				Log.Debug("Unknown device - physical connect");
				this.DevicePhysicallyConnected.Invoke(this, new DevicePhysicalConnectEventArgs(PhysicalDeviceType.UnknownDevice, PhysicalConnectionReason.NewlyConnected));
			}
		}

		/// <summary>
		/// This method is called when a device is disconnected.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void UsbPort_USBDeviceRemoved(object sender, USBClass.USBDeviceEventArgs e)
		{
			//check if any of the device in the dictionary is newly disconnected.
			bool deviceFound = false;

			// check whether a device is disconnected newly by caching it's previous connection status and then comparing to the current status.

			foreach (var attachableDeviceInfo in GetAttachableUsbDevicesKeyedByType())
			{
				PhysicalDeviceType wantedType = attachableDeviceInfo.Key;

				// Only types previously marked connected are re-checked, so a terminal never
				// recorded as connected never raises a disconnect.
				if (DidJustDisconnect(wantedType))
				{
					//issue an event to identify that the device was newly disconnected.
					Log.Debug(wantedType + " - physical disconnect");
					this.DevicePhysicallyDisconnected.Invoke(this, new DevicePhysicalDisconnectEventArgs(wantedType));
					deviceFound = true;
				}
			}

			// Removals that change no known status, such as unrelated USB devices, are reported as
			// UnknownDevice.
			if (!deviceFound)
			{
				Log.Debug("Unknown device - physical disconnect");
				this.DevicePhysicallyDisconnected.Invoke(this, new DevicePhysicalDisconnectEventArgs(PhysicalDeviceType.UnknownDevice));
			}
		}

		/// <summary>
		/// return whether a specific device is newly connected.
		/// </summary>
		/// <param name="deviceType"></param>
		/// <returns></returns>
		private bool HasNewConnection(PhysicalDeviceType deviceType)
		{
			if (!this.wasDeviceConnectedBeforeKeyedByType.ContainsKey(deviceType))
			{
				// Cannot happen for keys taken from the same supported-device dictionary that
				// seeded the status table.
				throw new ArgumentOutOfRangeException(nameof(deviceType), deviceType.ToString() + " is not an available device type");
			}

			// Already connected types return false without a hardware query, which keeps one
			// connect event per plug-in.
			if (this.wasDeviceConnectedBeforeKeyedByType[deviceType])
			{
				return false;
			}

			// This goes through Instance, which is always this object once constructed.
			bool newConnectionStatus = Instance.IsDeviceConnected(deviceType);
			this.wasDeviceConnectedBeforeKeyedByType[deviceType] = newConnectionStatus;
			return newConnectionStatus;
		}

		/// <summary>
		/// return whether a specific device just disconnected.
		/// </summary>
		/// <param name="deviceType"></param>
		/// <returns></returns>
		private bool DidJustDisconnect(PhysicalDeviceType deviceType)
		{
			if (!this.wasDeviceConnectedBeforeKeyedByType.ContainsKey(deviceType))
			{
				throw new ArgumentOutOfRangeException(nameof(deviceType), deviceType.ToString() + " is not an available device type");
			}

			if (this.wasDeviceConnectedBeforeKeyedByType[deviceType])
			{
				// Still present means no disconnect; the status stays true and false is returned.
				bool newConnectionStatus = Instance.IsDeviceConnected(deviceType);
				this.wasDeviceConnectedBeforeKeyedByType[deviceType] = newConnectionStatus;
				return !newConnectionStatus;
			}

			return false; 
		}

		/// <summary>
		/// returns a dictionary containing a device type as a key and a UsbDeviceInfo object as the value.
		/// </summary>
		/// <returns></returns>
		public static Dictionary<PhysicalDeviceType, UsbDevice> GetAttachableUsbDevicesKeyedByType()
		{
			lock (lockObject)
			{
				// The cache is built once; two first callers may both build it, and the last one
				// stored wins.
				if (cachedAttachableUsbDevicesByType != null)
					return cachedAttachableUsbDevicesByType;
			}

			// Built outside the lock so a slow device lookup does not block other callers.
			Dictionary<PhysicalDeviceType, UsbDevice> attachableUsbDevicesByType = SupportedEmvDevices.GetSupportedEmvDevices();

			lock(lockObject)
			{
				cachedAttachableUsbDevicesByType = attachableUsbDevicesByType;
			}

			return attachableUsbDevicesByType;
		}

		/// <summary>
		/// returns the UsbDeviceInfo stored in the dictionary for a specified Device type
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public static UsbDevice GetAttachableUsbDeviceInfo(PhysicalDeviceType type)
		{
			Dictionary<PhysicalDeviceType, UsbDevice> attachableUsbDevicesByType = GetAttachableUsbDevicesKeyedByType();

			if (!attachableUsbDevicesByType.ContainsKey(type))
			{
				// Types absent from the supported list are rejected rather than returning null.
				throw new ArgumentOutOfRangeException(nameof(type), type.ToString() + " is not an available device type");
			}

			return attachableUsbDevicesByType[type];
		}

		/// <summary>
		/// The method to check whether a specified attachable device is connected based on the UsbDeviceInfo keyed to its Device type.
		/// </summary>
		/// <param name="deviceType"></param>
		/// <returns></returns>
		public bool IsDeviceConnected(PhysicalDeviceType deviceType)
		{
			string unneededComPort;
			// The COM port result is discarded by this overload.
			return IsDeviceConnected(deviceType, out unneededComPort); 
		}

		/// <summary>
		/// overload for checking whether a device is connected and also enable output of COM Port number
		/// </summary>
		public bool IsDeviceConnected(PhysicalDeviceType deviceType, out string comPort)
		{

			//capture the ID of the specified device.
			var deviceInfo = GetAttachableUsbDeviceInfo(deviceType);

			// VID and PID are hex text without a prefix, e.g. "0B00" parses to 2816; a bad string
			// throws FormatException.
			USBClass.DeviceProperties usbDeviceProperties = new USBClass.DeviceProperties();

			// GetUSBDevice returns true if device is found and also acquires the COM Port number if a valid number is returned
			if (USBClass.GetUSBDevice(UInt32.Parse(deviceInfo.VID, NumberStyles.AllowHexSpecifier), UInt32.Parse(deviceInfo.PID, NumberStyles.AllowHexSpecifier), ref usbDeviceProperties, true))
			{
				comPort = usbDeviceProperties.COMPort;
				return true;
			}
			else
			{
				// Null COM port whenever no matching device is found.
				comPort = null;
				return false;
			}
		}
	} //!class PhysicalDeviceConnections
} //!namespace
