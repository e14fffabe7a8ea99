/*
 * Detects a Sybeno payment terminal and brings it up for card collection. Initialize must run
 * first, since it creates the serial library and fills the supported USB device list.
 * IsDeviceConnected checks that detection is enabled and the terminal is physically attached.
 * Then, under a static lock, it hands a single attempt to establishDeviceConnection, which
 * confirms a USB device, reads the COM port from the registry, configures the library and starts a
 * BackgroundWorker running tryConnectingToDevice. PostConnectionCompletion reports the result and
 * clears the flag that blocks overlapping attempts, and power events set or clear that flag around
 * sleep.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Microsoft.Win32;
using System.Windows.Forms;
using System.Threading;

using USBClassLibrary;
using EVTAVIA;

namespace PaymentGatewaySwipe
{
    /// <summary>
    /// Base for Sybeno terminals: finds the USB device and COM port, then initializes it on a
    /// background worker with retries.
    /// </summary>
    public abstract class DeviceSybeno : Device
    {
        /// <summary>
        /// setComPortConfigurations initializes this instance and then gives it the COM port and
        /// serial settings.
        /// </summary>
        protected CylelorSybenoDeviceCom cylelorComLibrary;
        /// <summary>
        /// IsCardReaderConfiguredForThisSdk compares this with the reader's DESCRIPTION entry using
        /// ordinal String.Equals. If this is null it matches only when that entry is missing.
        /// </summary>
        protected string terminalConfigDescription;
        /// <summary>
        /// Starts as Swipe; KeyIn makes resetLCDTextMessage show the key-in prompt instead.
        /// </summary>
        protected DeviceManager.CollectionMode sybenoCollectionMode;
        /// <summary>
        /// Each worker is added just before RunWorkerAsync and removed in PostConnectionCompletion.
        /// </summary>
        protected List<BackgroundWorker> workerConnectorList = new List<BackgroundWorker>();

        /// <summary>
        /// Probed in list order, and the first connected entry wins.
        /// </summary>
        protected List<UsbDevice> supportedEMVDevices;
        /// <summary>
        /// If no supported device is found, the previous value is kept.
        /// </summary>
        protected UsbDevice connectedEMVDevice = null;
        protected USBClass usbPort;
        protected USBClass.DeviceProperties usbDeviceProperties = null;
        /// <summary>
        /// A new worker replaces this for each attempt. tryConnectingToDevice and
        /// PostConnectionCompletion act on whatever this field holds, not on the event sender.
        /// </summary>
        protected BackgroundWorker workerConnector;
        private const Int32 connectionTrialInterval = 5;
        private const Int32 connectionTrialDuration = 2;
        /// <summary>
        /// These flags are written from the worker thread, the detection caller and the power event
        /// handler.
        /// </summary>
        protected volatile bool deviceInitialized = false;
        protected volatile bool protectDeviceBootCallFromMultipleThreads = false;
        protected volatile bool systemModeSuspend = false;

        protected string comPortNumber;
        /// <summary>
        /// Passed to setComPortInfo in this order.
        /// </summary>
        private const uint ComBaudRate = 115200;
        private const uint ComDatabits = 8;
        private const uint ComParity = 0;
        private const uint ComStpBits = 1;
        private const uint ComFlowControl = 0;
        /// <summary>
        /// One shared instance: resetLCDTextMessage changes its Message and sends the same object
        /// again.
        /// </summary>
        protected ChangeLCDEventArgs lcdText;

        /// <summary>
        /// Static, so turning it off stops every Sybeno instance from probing. IsDeviceConnected
        /// then returns false without touching isPresent.
        /// </summary>
        public static bool IsDeviceDetectionEnabled { get; set; }

        /// <summary>
        /// Shared by all subclasses, so only one instance probes at a time.
        /// establishDeviceConnection locks it again on the same thread, which Monitor allows.
        /// </summary>
        protected static object deviceDetectionLock = new object();
        public static string DeviceManufacturerSybeno = "Sybeno";
        public static string DeviceNameInRegistryWithSybenoDrivers = "\\Device\\Sybeno_cdc_acm_AcmSerial0";
        public static string DeviceNameInRegistryWithWindowsDrivers = "\\Device\\USBSER000";

        public DeviceSybeno() { }

        /// <summary>
        /// The SystemEvents subscription is static, so it keeps this instance referenced.
        /// </summary>
        protected void Initialize()
        {
            cylelorComLibrary = new CylelorSybenoDeviceCom();
            deviceType = DeviceType.Sybeno;
            populateSupportedEMVDevices();
            sybenoCollectionMode = DeviceManager.CollectionMode.Swipe;
            workerConnector = new BackgroundWorker();
            SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(this.onPowerModeChanged);
            this.lcdText = new ChangeLCDEventArgs(LCDTextMessage.SwipeCard.ToString());
        }

        public override bool detectDevices()
        {
            return (deviceManager.sybenoConnector.IsDeviceFound(this));
        }

        public bool IsDeviceConnected()
        {
            if(!IsDeviceDetectionEnabled)
            {
                return false;
            }

            lock (deviceDetectionLock)
            {
                // This local shadows the inherited deviceType field inside the block.
                PhysicalDeviceType deviceType;

                // Only these two subclasses map to a physical type; any other subclass throws
                // here.
                switch(this)
                {
                    case DeviceSybenoIsc250 castedDevice: 
                        deviceType = PhysicalDeviceType.SybenoIsc250;
                        break;
                    case DeviceSybenoIpp320 castedDevice:
                        deviceType = PhysicalDeviceType.SybenoIpp320;
                        break;
                    default:
                        throw new Exception("Unkown device type for class " + this.GetType());
                }

                // Clearing isPresent on disconnect sends the next reconnect back through
                // establishDeviceConnection. deviceInitialized is left as it is.
                if (!DevicePhysicalConnections.Instance.IsDeviceConnected(deviceType))
                {
                    isPresent = false;
                    return false;
                }

                // The flag keeps only one connection attempt in flight. It is cleared by
                // PostConnectionCompletion, when no supported USB device is found or no worker is
                // started, here for a device already present, and on resume; suspend sets it to
                // block new attempts while the computer sleeps.
                if (!protectDeviceBootCallFromMultipleThreads && !deviceInitialized)
                {
                    protectDeviceBootCallFromMultipleThreads = true;
                    // If the device is already present but not initialized, no new worker starts.
                    // For example, after a timed-out attempt isPresent stays true, so later calls
                    // only log until an unplug clears it.
                    if (!isPresent)
                    {
                        establishDeviceConnection();
                    }
                    else
                    {
                        Log.Debug(this.GetType() + " has connected");
                        protectDeviceBootCallFromMultipleThreads = false;
                    }
                }
            }
            // This can be true while initialization is still running on the worker.
            return isPresent;
        }

        public static bool IsConnectedDeviceManufacturerSybeno(string physicalDeviceType)
        {
            // Throws if the string is null; the comparison is ordinal and case-sensitive against
            // "Sybeno".
            if (physicalDeviceType.StartsWith(DeviceManufacturerSybeno, StringComparison.Ordinal))
            {
                return true;
            }

            return false;
        }

        protected virtual void populateSupportedEMVDevices()
        {
            var typesToDevices = DevicePhysicalConnections.GetAttachableUsbDevicesKeyedByType();
            // Virtual, so subclasses can replace the list. The order sets probe priority: Ipp320
            // before Isc480.
            supportedEMVDevices = new List<UsbDevice>()
            {
                typesToDevices[PhysicalDeviceType.SybenoIpp320],
                typesToDevices[PhysicalDeviceType.SybenoIsc480]
            };
        }

        private void establishDeviceConnection()
        {
            lock (deviceDetectionLock)
            {
                Log.Debug("Establishing connection to " + this.GetType());
                // The lock is held during this pause, so other instances wait too.
                Thread.Sleep(500);
                if (IsAnySupportedDeviceConnectedViaUSB())
                {
                    // Set as soon as USB is seen, even if COM setup then fails.
                    isPresent = true;
                    if (!deviceInitialized && setComPortConfigurations())
                    {
                        deviceManager.WaitForDeviceToLoad = true;
                        workerConnector = new BackgroundWorker();
                        workerConnector.WorkerSupportsCancellation = true;
                        // The handlers are attached before RunWorkerAsync so the worker never
                        // starts without them. RunWorkerCompleted is raised through the
                        // synchronization context of the thread that starts the worker.
                        workerConnector.DoWork += new DoWorkEventHandler(tryConnectingToDevice);
                        workerConnector.RunWorkerCompleted += new RunWorkerCompletedEventHandler(connectionWorkCompleted);
                        workerConnectorList.Add(workerConnector);
                        workerConnector.RunWorkerAsync();
                    }
                    else
                    {
                        protectDeviceBootCallFromMultipleThreads = false;
                    }
                }
                else
                {
                    protectDeviceBootCallFromMultipleThreads = false;
                }
            }
        }

        protected bool IsAnySupportedDeviceConnectedViaUSB()
        {
            usbPort = new USBClass();
            foreach (var connectableDevice in supportedEMVDevices)
            {
                if (DevicePhysicalConnections.Instance.IsDeviceConnected(connectableDevice.Type))
                {
                    connectedEMVDevice = connectableDevice;
                    return true;
                }
            }

            Log.Debug("Did not find USB device for " + this.GetType());
            return false;
        }

        public static string findComPort()
        {
            return GetComPortFromRegistry();
        }

        public static string GetComPortFromRegistry()
        {
            string compPortNum = null;
            // The Sybeno driver's device name is tried first, then the generic Windows serial
            // driver's; the result may be null or empty if neither is found.
            compPortNum = Options.ReadCompPort(DeviceNameInRegistryWithSybenoDrivers);
            if (string.IsNullOrEmpty(compPortNum))
            {
                compPortNum = Options.ReadCompPort(DeviceNameInRegistryWithWindowsDrivers);
            }

            return compPortNum;
        }

        /// <summary>
        /// Returns true only when a port string is found and the library's initializeDevice returns
        /// NONE. The null check lets an empty string through.
        /// </summary>
        protected bool setComPortConfigurations()
        {
            comPortNumber = findComPort();
            if (comPortNumber != null)
            {
                RBA_SDK.ERROR_ID ret = cylelorComLibrary.initializeDevice(null, null);

                if (ret == RBA_SDK.ERROR_ID.NONE)
                {
                    cylelorComLibrary.setComPortInfo(comPortNumber, ComBaudRate, ComDatabits, ComParity, ComStpBits, ComFlowControl);
                    return true;
                }
            }
            return false;
        }

        protected void tryConnectingToDevice(object sender, DoWorkEventArgs e)
        {
            Log.Debug("Attempting " + this.GetType() + " connection");
            deviceManager.OnChangeLCDText(new ChangeLCDEventArgs("Please wait..."));
            int noOfTriesRemaining = 24; //Trying for two minutes
            for (int tryNumber = 1; tryNumber <= noOfTriesRemaining; tryNumber++)
            {
                // Checked at the top of each pass. After a success, CancelAsync makes the next
                // pass exit with Cancel set, e.g. success on try 3 ends on try 4 with Cancelled
                // true. A success on try 24 ends the loop normally.
                if (workerConnector.CancellationPending)
                {
                    Log.Debug(this.GetType() + " connection attempt finished");
                    e.Cancel = true;
                    return;
                }
                // Each pass overwrites the shared flag with the subclass's result.
                deviceInitialized = initializeDevice();
                if (deviceInitialized)
                {
                    Log.Debug(this.GetType() + " initialized");
                    workerConnector.CancelAsync();
                    this.isEncrypted = true;
                }
                else
                {
                    Log.Debug(this.GetType() + " failed to initialize - up to " + (noOfTriesRemaining - tryNumber).ToString() + " tries remaining");

                    //Retry the first failed attempt at once, later ones after 5 seconds
                    if (tryNumber != 1)
                    {
                        // With 24 failures, tries 2 through 24 each sleep 5 seconds, about 115
                        // seconds plus the init calls.
                        Thread.Sleep(5000);
                    }
                }

                // Logged only after the last failure, including its 5-second sleep.
                if (tryNumber == 24 && !deviceInitialized)
                {
                    Log.Write(GetType().Name + " init: Connection timed out.");
                    Log.Debug("Connecting to " + this.GetType() + " timed out");
                }
            }
        }

        protected bool IsCardReaderConfiguredForThisSdk()
        {
            // Uses a separate library instance from cylelorComLibrary. Returns false when no
            // config versions come back or the profile description differs; a missing key leaves
            // returnData null.
            var sybenoComLibrary = new CylelorSybenoDeviceCom();
            Dictionary<CylelorSybenoDeviceCom.CYLELOR_DEVICE_CONFIG_VAR, string> cardReaderConfigs =
                                                                                     sybenoComLibrary.getConfigVersions();

            if (cardReaderConfigs.Count > 0)
            {
                string returnData;
                cardReaderConfigs.TryGetValue(CylelorSybenoDeviceCom.CYLELOR_DEVICE_CONFIG_VAR.DESCRIPTION, out returnData);
                if (String.Equals(returnData, terminalConfigDescription))
                {
                    Log.Debug("Card reader configured for " + this.GetType());
                    return true;
                }
            }
            Log.Debug("Card reader is NOT configured for " + this.GetType());
            return false;
        }

        protected abstract bool setDeviceConfigurations();

        protected abstract bool initializeDevice();

        /// <summary>
        /// Reports deviceInitialized as IsConnected. It then disposes and unlists the worker
        /// workerConnector currently holds and reopens the gate for new attempts.
        /// </summary>
        protected void PostConnectionCompletion()
        {
            SybenoConnectionCompletedEventArgs iargs = new SybenoConnectionCompletedEventArgs();
            iargs.Device = this;
            iargs.IsConnected = deviceInitialized;
            deviceManager.OnSybenoConnectionCompleted(iargs);

            workerConnector.Dispose();
            workerConnectorList.Remove(workerConnector);
            protectDeviceBootCallFromMultipleThreads = false;
        }

        /// <summary>
        /// FormatString runs on the chosen prompt before the shared lcdText is published.
        /// </summary>
        protected void resetLCDTextMessage()
        {
            if (sybenoCollectionMode == DeviceManager.CollectionMode.KeyIn)
                lcdText.Message = FormatString(LCDTextMessage.KeyInCard.ToString());
            else
                lcdText.Message = FormatString(LCDTextMessage.SwipeCard.ToString());
            deviceManager.OnChangeLCDText(lcdText);
        }

        /// <summary>
        /// MessageBox.Show blocks the calling thread until the user presses OK.
        /// </summary>
        protected void ShowDeviceInitializationErrorMessage(string errorMessage)
        {
            var message = "An error occured during startup. The following supported swipe device types will not be available:\r\n\r\n" + this.GetType().Name + "\r\n\r\n";
            message += errorMessage;

            MessageBox.Show(message, "Device initialization error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        protected abstract void connectionWorkCompleted(object sender, RunWorkerCompletedEventArgs e);

        protected void onPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // Resume reopens the gate. Suspend closes it and sleeps 30 seconds on the thread
            // raising the event. Other power modes change nothing.
            if (e.Mode.Equals(PowerModes.Resume))
            {
                this.protectDeviceBootCallFromMultipleThreads = false;
                this.systemModeSuspend = false;
            }
            else if (e.Mode.Equals(PowerModes.Suspend))
            {
                this.protectDeviceBootCallFromMultipleThreads = true;
                this.systemModeSuspend = true;
                System.Threading.Thread.Sleep(30 * 1000);
            }
        }
    }
}
