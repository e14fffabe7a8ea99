/*
 * Tracks which card terminal is attached and routes the rest of the application to it. It switches
 * between a legacy path that polls registered Device controllers and a ChipDNA path that runs a
 * single ChipDnaOmniDevice. Plug and unplug events from DevicePhysicalConnections drive the
 * switch: a connect event picks ChipDNA when exactly one ChipDNA-capable terminal is found, and
 * otherwise stops the ChipDNA server and re-detects the legacy controllers. Devices write card
 * fields into the shared deviceBuffer and call the On* methods, which record the current device
 * and raise events to the form; the form's requests go back through currentDevice. A key
 * fingerprint is reset on each ChipDNA initialisation and a rejection event sets a flag, so
 * IsSetUpFor can tell whether the terminal was set up with the key now in use.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PaymentGatewaySwipe.ChipDna;
using PaymentGatewaySwipe.GatewayCommunication;
using USBClassLibrary;
using System.Management;

namespace PaymentGatewaySwipe
{
    public class DeviceManager
    {
        /// <summary>
        /// Set before a deliberate terminal restart so the next removal event of a known type does
        /// not schedule the ChipDNA teardown; the removal handler clears it after every such event,
        /// whether or not it was set.
        /// </summary>
        public Boolean IsCardReaderRebootExpected { get; set; }
        /// <summary>
        /// detectDevices and RegisterDeviceController check in the order Connected, then
        /// InvalidDevice, then Disconnected; StartUp holds only until the first status change.
        /// </summary>
        public enum Status
        {
            StartUp = 1,
            Disconnected = 2,
            InvalidDevice = 3,
            Connected = 4
        }
        /// <summary>
        /// Legacy controllers added through RegisterDeviceController; usability checks, detection,
        /// Disconnect and collection-mode switches iterate all of them.
        /// </summary>
        List<Device> deviceControllers;
        /// <summary>
        /// Card fields written by whichever device read the card, keyed by names such as
        /// encrypted_ksn or track_1 that shouldSignatureBeCaptured and validateTrackData look up;
        /// cleared before each legacy read and on reset.
        /// </summary>
        public Dictionary<string, string> deviceBuffer;
        public SybenoConnector sybenoConnector;
        /// <summary>
        /// Changed only through OnDeviceStatusChanged, so DeviceStatusChanged fires only on a real
        /// change.
        /// </summary>
        Status deviceStatus;
        public enum CollectionMode
        {
            Swipe = 1,
            KeyIn = 2
        }

        /// <summary>
        /// Starts as Swipe; switchCollectionMode forwards only actual changes to the controllers.
        /// </summary>
        private CollectionMode deviceCollectionMode = CollectionMode.Swipe;
        /// <summary>
        /// Three-state cache for the IPP320: null means not yet classified, and the slow classifier
        /// in GetConnectedChipDnaDeviceType runs only while it is null; the disconnect handler sets
        /// it back to null so a reconnected terminal is classified afresh.
        /// </summary>
        private bool? isConnectedIpp320ConfiguredForChipDna = null;
        /// <summary>
        /// Same three-state cache for the ISC250, reset to null when that terminal is removed.
        /// </summary>
        private bool? isConnectedIsc250ConfiguredForChipDna = null;
        /// <summary>
        /// When true, unencrypted legacy controllers don't count as usable and their card reads are
        /// dropped in OnCardDataReceived; OnCredentialsChanged sets it from GatewayInfo.
        /// </summary>
        private bool doesRequireEncryptedDevice = false;
        /// <summary>
        /// The device that last delivered card data, or the active ChipDNA device; amount,
        /// signature and transaction calls are forwarded only to it and do nothing while it is
        /// null.
        /// </summary>
        Device currentDevice;
        /// <summary>
        /// The single ChipDNA device, replaced by each InitializeNewChipDnaDevice; handlers compare
        /// the event sender with this field to ignore events from a replaced instance.
        /// </summary>
        private ChipDnaOmniDevice chipDnaOmniDevice;
        public event EventHandler DeviceStatusChanged;
        public event EventHandler SignatureRequested;
        public event EventHandler SignatureRequestComplete;
        public event EventHandler CardDataReceived;
        public event EventHandler CardRequestError;
        public event EventHandler AmountConfirmationComplete;
        public event EventHandler AmountConfirmationError;
        public event EventHandler SybenoTransactionApproved;
        public event ChangeLCDEventHandler ChangeLCDText;
        public event ShowGenericDlgBoxMsgEventHandler ShowGenericDlgBoxMsg;
        public event SybenoConnectionCompletedDelegate SybenoConnectionCompleted;
        public event EventHandler<DeviceSdkChangedEventArgs> DeviceSdkChanged;
        public event EventHandler CredentialsRejected;
        private readonly Form owner;
        private SdkVersion currentSdkVersion;
        /// <summary>
        /// Terminal type the ChipDNA device was last started for; a connect event reporting a
        /// different type forces reinitialisation.
        /// </summary>
        private PhysicalDeviceType? lastConnectedChipDnaDeviceType;
        /// <summary>
        /// The pending teardown after a terminal's removal; a ChipDNA terminal plugged in before it
        /// fires stops it.
        /// </summary>
        private Timer removalDelayTimer;
        /// <summary>
        /// Fingerprint of the key the terminal was set up with, or null when no key was stored at
        /// construction or at the last credential change.
        /// </summary>
        private byte[] setUpKeyFingerprint;
        /// <summary>
        /// Set by the ChipDNA rejection handler and cleared on each reinitialisation; volatile so a
        /// write made on another thread is seen by IsSetUpFor.
        /// </summary>
        private volatile bool chipDnaKeyRejected;

        public SdkVersion CurrentSdkVersion
        {
            get => this.currentSdkVersion;
            // Raises DeviceSdkChanged only on an actual mode change; code that needs the event
            // again for the same mode, such as after reinitialising ChipDNA, invokes it directly.
            private set
            {
                if (this.currentSdkVersion != value)
                {
                    Log.Debug("Switching SDK mode to " + value.ToString());
                    this.currentSdkVersion = value;
                    this.DeviceSdkChanged?.Invoke(this, new DeviceSdkChangedEventArgs(this.currentSdkVersion));
                }
            }
        }

        private bool waitForDeviceToLoad;
        /// <summary>
        /// InitializeNewChipDnaDevice sets this to true; nothing in this class sets it back.
        /// </summary>
        public bool WaitForDeviceToLoad
        {
            get
            {
                return waitForDeviceToLoad;
            }
            set
            {
                waitForDeviceToLoad = value;
            }
        }

        /// <summary>
        /// The key fingerprint is taken at once so IsSetUpFor has something to compare before any
        /// terminal is set up; the Sybeno connector starts with an empty device list.
        /// </summary>
        public DeviceManager(Form callingForm)
        {
            this.owner = callingForm;
            
            IsCardReaderRebootExpected = false;
            this.setUpKeyFingerprint = DeviceManager.FingerprintOfStoredKey();

            deviceStatus = Status.StartUp;
            deviceControllers = new List<Device>();
            deviceBuffer = new Dictionary<string, string>();
            sybenoConnector = new SybenoConnector(this, new List<DeviceSybeno>());
        }

        /// <summary>
        /// Handlers are attached before Init so any event that Init raises reaches them.
        /// </summary>
        public void InitiateDeviceConnections()
        {
            DevicePhysicalConnections.Instance.DevicePhysicallyConnected += this.Instance_DevicePhysicallyConnected;
            DevicePhysicalConnections.Instance.DevicePhysicallyDisconnected += this.Instance_DevicePhysicallyDisconnected;
            DevicePhysicalConnections.Instance.Init();
        }

        /// <summary>
        /// A connected ChipDNA terminal counts whatever the encryption requirement; otherwise a
        /// present legacy controller counts only if encryption is not required or it reports being
        /// encrypted. The ChipDNA check may block while a Sybeno terminal is classified.
        /// </summary>
        public bool HasUsableDevice()
        {
            if (this.IsAnyChipDnaDeviceConnected())
            {
                return true;
            }

            foreach (Device deviceController in deviceControllers)
            {
                if (deviceController.isPresent &&
                    (!doesRequireEncryptedDevice || deviceController.getIsEncrypted()))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reports whether any legacy controller is present at all; callers use it only after
        /// HasUsableDevice returned false, so a true result there means the present controllers
        /// failed the encryption requirement.
        /// </summary>
        public bool HasDeviceButItDoesNotMatchMerchantDefenderRequirements()
        {
            foreach (Device deviceController in deviceControllers)
            {
                if (deviceController.isPresent)
                {
                    return true;
                }
            }

            return false;
        }

        public void setDoesRequireEncryptedDevice(Boolean doesRequireEncryptedDevice)
        {
            this.doesRequireEncryptedDevice = doesRequireEncryptedDevice;
        }

        public Status getDeviceStatus()
        {
            return deviceStatus;
        }

        public void clearDeviceBuffer()
        {
            deviceBuffer.Clear();
        }

        /// <summary>
        /// Controllers are told only when the mode differs from the stored one, so repeated calls
        /// with the same mode do nothing.
        /// </summary>
        public void switchCollectionMode(CollectionMode collectionMode)
        {
            if (deviceCollectionMode != collectionMode)
            {
                deviceCollectionMode = collectionMode;
                foreach (Device deviceController in deviceControllers)
                {
                    deviceController.switchCollectionMode(collectionMode);
                }
            }
        }

        public void OnAmountConfirmationError()
        {
            if (AmountConfirmationError != null)
            {
                AmountConfirmationError(this, EventArgs.Empty);
            }
        }

        public void OnSignatureRequested()
        {
            if (SignatureRequested != null)
            {
                SignatureRequested(this, EventArgs.Empty);
            }
        }

        public void OnSignatureRequestComplete()
        {
            if (SignatureRequestComplete != null)
            {
                SignatureRequestComplete(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Example: two calls with Connected in a row store the value once and raise
        /// DeviceStatusChanged once.
        /// </summary>
        public void OnDeviceStatusChanged(Status newDeviceStatus)
        {
            if (deviceStatus != newDeviceStatus)
            {
                deviceStatus = newDeviceStatus;
                if (DeviceStatusChanged != null)
                {
                    DeviceStatusChanged(this, EventArgs.Empty);
                }
            }
        }

        public void OnSybenoConnectionCompleted(SybenoConnectionCompletedEventArgs e)
        {
            if (SybenoConnectionCompleted != null)
            {
                SybenoConnectionCompleted(this, e);
            }
        }

        public void OnAmountConfirmationComplete()
        {
            if (AmountConfirmationComplete != null)
            {
                AmountConfirmationComplete(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// With doesRequireEncryptedDevice true, a read from an unencrypted reader is dropped
        /// silently: currentDevice stays as it was and CardDataReceived does not fire.
        /// </summary>
        public void OnCardDataReceived(Device device)
        {
            if (doesRequireEncryptedDevice && !device.getIsEncrypted())
            {
                return;
            }

            this.setCurrentDevice(device);

            if (CardDataReceived != null)
            {
                CardDataReceived(this, EventArgs.Empty);
            }
        }

        public void OnCardRequestError()
        {
            if (CardRequestError != null)
            {
                CardRequestError(this, EventArgs.Empty);
            }
        }

        public void RequestAmountConfirmation(string Amount)
        {
            if (currentDevice != null)
            {
                currentDevice.RequestAmountConfirmation(Amount);
            }
        }

        public void OnTransactionDeclined()
        {
            if (currentDevice != null)
            {
                currentDevice.OnTransactionDeclined();
            }
        }

        public void OnTransactionApproved()
        {
            if (currentDevice != null)
            {
                currentDevice.OnTransactionApproved();
            }
        }

        public void OnUpdateDeviceWithEmvTags()
        {
            if (currentDevice != null)
            {
                currentDevice.OnUpdateDeviceWithEmvTags();
            }
        }

        public void OnTransactionApprovedAfterAuth()
        {
            if (SybenoTransactionApproved != null)
            {
                SybenoTransactionApproved(this, EventArgs.Empty);
            }
        }

        public virtual void OnChangeLCDText(ChangeLCDEventArgs e)
        {
            if (ChangeLCDText != null)
            {
                ChangeLCDText(this, e);
            }
        }

        public bool isSignatureCaptureSupported()
        {
            return (currentDevice != null && currentDevice.isSignatureCaptureSupported());
        }

        public void RequestSignature()
        {
            if (currentDevice != null)
            {
                currentDevice.RequestSignature();
            }
        }

        /// <summary>
        /// The outgoing device is reset before being replaced, so switching between readers leaves
        /// no pending state on the old one; setting the same device again resets nothing.
        /// </summary>
        public void setCurrentDevice(Device device)
        {
            if (this.currentDevice != null && device != this.currentDevice)
            {
                this.currentDevice.resetDeviceStatus();
            }

            this.currentDevice = device;
        }

        public Device GetCurrentDevice()
        {
            return this.currentDevice;
        }

        public PhysicalDeviceType? GetLastConnectedChipDnaDeviceType() => this.lastConnectedChipDnaDeviceType;

        public CollectionMode GetDeviceCollectionMode() => this.deviceCollectionMode;

        /// <summary>
        /// The back-reference is set before detection so the controller has its manager before it
        /// can deliver events; the overall status is then recomputed with the same precedence as
        /// detectDevices.
        /// </summary>
        public void RegisterDeviceController(Device deviceController)
        {
            deviceController.deviceManager = this;
            deviceController.detectDevices();
            deviceControllers.Add(deviceController);
            if (HasUsableDevice())
            {
                OnDeviceStatusChanged(Status.Connected);
            }
            else if (HasDeviceButItDoesNotMatchMerchantDefenderRequirements())
            {
                OnDeviceStatusChanged(Status.InvalidDevice);
            }
            else
            {
                OnDeviceStatusChanged(Status.Disconnected);
            }
        }

        /// <summary>
        /// Re-runs detection on each legacy controller, then reports Connected, InvalidDevice or
        /// Disconnected, in that order of precedence.
        /// </summary>
        private void detectDevices()
        {
            foreach (Device deviceController in deviceControllers)
            {
                deviceController.detectDevices();
            }

            if (HasUsableDevice())
            {
                OnDeviceStatusChanged(Status.Connected);
            }
            else if (HasDeviceButItDoesNotMatchMerchantDefenderRequirements())
            {
                OnDeviceStatusChanged(Status.InvalidDevice);
            }
            else
            {
                OnDeviceStatusChanged(Status.Disconnected);
            }
        }

        /// <summary>
        /// In ChipDNA mode only the current device is reset, which relies on
        /// InitializeNewChipDnaDevice having set it; the buffer and legacy controllers are left
        /// alone. Any other mode does nothing.
        /// </summary>
        public void resetDeviceStatus()
        {
            switch (this.CurrentSdkVersion)
            {
                case SdkVersion.Legacy:
                    this.setCurrentDevice(null);
                    this.clearDeviceBuffer();
                    foreach (Device deviceController in this.deviceControllers)
                    {
                        deviceController.resetDeviceStatus();
                    }
                    break;
                case SdkVersion.ChipDna:
                    this.currentDevice.resetDeviceStatus();
                    break;
            }
        }

        public void resetTerminalStatus()
        {
            OnAmountConfirmationError();
        }

        /// <summary>
        /// Clearing the current device first resets it through setCurrentDevice before every
        /// controller is told to disconnect.
        /// </summary>
        public void Disconnect()
        {
            this.setCurrentDevice(null);
            foreach (Device deviceController in deviceControllers)
            {
                deviceController.disconnect();
            }
        }

        private void Instance_DevicePhysicallyDisconnected(object sender, DevicePhysicalDisconnectEventArgs e)
        {
            // Forget the classification so a reconnected IPP320 or ISC250 is classified again.
            if (e.DeviceType == PhysicalDeviceType.SybenoIpp320)
            {
                this.isConnectedIpp320ConfiguredForChipDna = null;
            }

            if (e.DeviceType == PhysicalDeviceType.SybenoIsc250)
            {
                this.isConnectedIsc250ConfiguredForChipDna = null;
            }

            // If our ChipDNA device has gone away, 
            // shut down the server to avoid connection errors if another is plugged in.
            if (e.DeviceType != PhysicalDeviceType.UnknownDevice)
            {
                if (!this.IsCardReaderRebootExpected)
                {
                    // Because we get the "removal" event before the "plug-in" event when plugging
                    // in some devices (e.g., Sybeno Lane series), allow a little time before
                    // tearing down the ChipDNA server.
                    this.removalDelayTimer = new Timer
                    {
                        Interval = 1500,
                    };
                    // The timer runs once: the first tick stops it, and then the server and Omni
                    // device are torn down. A ChipDNA terminal plugged in meanwhile stops it first.
                    removalDelayTimer.Tick += (timer, tickArgs) =>
                        {
                            ((Timer)timer).Stop();

                            // We can't expect not to have removed the device while CD might
                            // still be talking to it, so just throw everything away.
                            ChipDnaServerProcess.TerminateChipDnaServer();

                            // Force the Omni object to take note
                            this.chipDnaOmniDevice?.disconnect();
                        };
                    removalDelayTimer.Start();
                }
                else
                {
                    Log.Debug("Card reader disconnect was expected.  Not stopping ChipDNA.");
                }

                // Cleared after every removal of a known type, so one expectation covers only one
                // removal event.
                this.IsCardReaderRebootExpected = false;
            }

            // If we are in legacy mode, ensure we are allowing the old process to detect device
            if (this.CurrentSdkVersion == SdkVersion.Legacy)
            {
                detectDevices();
            }
        }

        /// <summary>
        /// The ChipDNA check runs before anything else and may block while a newly attached Sybeno
        /// terminal is classified.
        /// </summary>
        private void Instance_DevicePhysicallyConnected(object sender, DevicePhysicalConnectEventArgs e)
        {
            bool isChipDnaDeviceConnected = this.IsAnyChipDnaDeviceConnected();

            if (this.CurrentSdkVersion == SdkVersion.Legacy)
            {
                // In legacy mode the legacy controllers are closed first so none keeps holding a
                // terminal that ChipDNA may now take; the fallback branch below detects them
                // again.
                this.Disconnect();
            }

            if (isChipDnaDeviceConnected)
            {
                // Stops the legacy Sybeno path from opening the terminal that ChipDNA is about
                // to own.
                DeviceSybeno.IsDeviceDetectionEnabled = false;
                // Cancels a teardown scheduled by a preceding removal, so a terminal that
                // reappears within the 1500 ms delay keeps its server.
                this.removalDelayTimer?.Stop();

                var connectedDeviceType = this.GetConnectedChipDnaDeviceType();
                var eventAlreadyFired = false;
                // Reinitialise when coming from legacy mode, when the terminal type differs from
                // the last one, or when the server process is not running. Example: the same Lane
                // 3000 unplugged and replugged within the delay, with the server still running,
                // keeps the existing device.
                if (this.CurrentSdkVersion != SdkVersion.ChipDna ||
                    this.lastConnectedChipDnaDeviceType != connectedDeviceType ||
                    !ChipDnaServerProcess.IsRunning)
                {
                    this.lastConnectedChipDnaDeviceType = connectedDeviceType;
                    this.InitializeNewChipDnaDevice();
                    eventAlreadyFired = true;
                }

                // Switching the mode raises DeviceSdkChanged through the setter; if already in
                // ChipDNA mode the setter stays silent, so after a reinitialisation the event is
                // raised directly.
                if (this.CurrentSdkVersion != SdkVersion.ChipDna)
                {
                    this.CurrentSdkVersion = SdkVersion.ChipDna;
                }
                else if (eventAlreadyFired)
                {
                    this.DeviceSdkChanged?.Invoke(this, new DeviceSdkChangedEventArgs(SdkVersion.ChipDna));
                }
            }
            else
            {
                // No ChipDNA terminal: re-enable legacy Sybeno detection, stop any ChipDNA server
                // and fall back to legacy detection.
                DeviceSybeno.IsDeviceDetectionEnabled = true;
                ChipDnaServerProcess.TerminateChipDnaServer();
                this.CurrentSdkVersion = SdkVersion.Legacy;
                this.detectDevices();
            }
        }

        private void ChipDnaOmniDevice_GotCorrectedDeviceId(object sender, CorrectedDeviceIdEventArgs e)
        {
            // Marshalled onto the owner form's thread with BeginInvoke; the sender check runs
            // inside the callback, so a device replaced between the event and the callback is
            // ignored.
            this.owner.BeginInvoke(new MethodInvoker(
                () =>
                {
                    if (sender != this.chipDnaOmniDevice)
                    {
                        Log.Debug("Ignoring a corrected device ID from a replaced ChipDNA device.");
                        return;
                    }

                    // Restarts ChipDNA with the corrected ID as the serial number instead of the
                    // one read from configuration.
                    this.InitializeNewChipDnaDevice(e.DeviceId);
                    this.DeviceSdkChanged?.Invoke(this, new DeviceSdkChangedEventArgs(SdkVersion.ChipDna));
                }));
        }

        /// <summary>
        ///     Reinitialise the connected device, because we've changed sign-in credentials.
        /// </summary>
        public void OnCredentialsChanged()
        {
            Log.Write("Sign-in needs the devices set up again; re-initialising the " +
                this.CurrentSdkVersion.ToString() + " device");

            // Refresh the fingerprint now so IsSetUpFor compares against the newly stored key even
            // when no ChipDNA device is reinitialised.
            this.setUpKeyFingerprint = DeviceManager.FingerprintOfStoredKey();
            
            DeviceSybenoIpp320.ResetEmvSupportCache();
            clearDeviceBuffer();
            setDoesRequireEncryptedDevice(GatewayInfo.IsProtectedByMerchantDefender);
            // In ChipDNA mode a connected terminal is reinitialised with the new key and the
            // legacy controllers are left alone; in legacy mode the controllers are closed and
            // detected again.
            if (this.CurrentSdkVersion == SdkVersion.ChipDna)
            {
                if (this.IsAnyChipDnaDeviceConnected())
                {
                    this.InitializeNewChipDnaDevice();
                    this.DeviceSdkChanged?.Invoke(this, new DeviceSdkChangedEventArgs(SdkVersion.ChipDna));
                }

                return;
            }

            this.Disconnect();
            this.detectDevices();
        }

        /// <summary>
        ///     Disable the current ChipDNA device, because it has rejected our sign-in credentials.
        /// </summary>
        private void ChipDnaOmniDevice_CredentialsRejected(object sender, EventArgs e)
        {
            if (sender != this.chipDnaOmniDevice)
            {
                return;
            }

            // IsSetUpFor then returns false until the next InitializeNewChipDnaDevice clears the
            // flag.
            this.chipDnaKeyRejected = true;
            this.CredentialsRejected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        ///     Decide whether the connected terminal is set up to use this access key.
        /// </summary>
        public bool IsSetUpFor(string securityKey, bool afterSessionEnded)
        {
            // Outside ChipDNA mode the answer is false only when afterSessionEnded is true; with
            // afterSessionEnded false, the rejection flag and key comparison decide in either
            // mode.
            if ((this.CurrentSdkVersion != SdkVersion.ChipDna) & afterSessionEnded)
            {
                // Never set up except when ChipDNA is active
                return false;
            }

            // Example: after a rejection event the result is false for any key passed, until the
            // next ChipDNA initialisation.
            return !this.chipDnaKeyRejected &&
                KeyFingerprint.Matches(this.setUpKeyFingerprint, securityKey);
        }

        /// <summary>
        ///     Find a fingerprint for the key that we are using, so as to be able to tell when
        ///     we have signed in with a different key.
        /// </summary>
        /// <returns>
        ///     A fingerprint for the stored key, or <see langword="null"/> if
        ///     the key is not present.
        /// </returns>
        private static byte[] FingerprintOfStoredKey()
        {
            if (!CredentialStore.TryGetKey(out string key))
            {
                return null;
            }

            return KeyFingerprint.Of(key);
        }

        private void InitializeNewChipDnaDevice() => 
            this.InitializeNewChipDnaDevice(null);

        /// <summary>
        /// The old device is shut down and the server terminated before the new configuration is
        /// written and the new device started, and the fingerprint comes from the same key handed
        /// to ChipDNA.
        /// </summary>
        private void InitializeNewChipDnaDevice(string connectedDeviceSerialNumber)
        {
            var chipDnaDeviceType = this.GetConnectedChipDnaDeviceType();
            this.WaitForDeviceToLoad = true;
            if (this.chipDnaOmniDevice != null)
            {
                this.chipDnaOmniDevice.ShutDown();
                this.chipDnaOmniDevice = null;
                ChipDnaServerProcess.TerminateChipDnaServer();
            }

            var supportedChipDnaDevices = SupportedChipDnaDevices.GetChipDnaDeviceModelByType();
            // Requires a connected ChipDNA terminal; callers invoke this only after one has been
            // detected, since chipDnaDeviceType has no value otherwise.
            var chipDnaDeviceModel = supportedChipDnaDevices[chipDnaDeviceType.Value];
            DevicePhysicalConnections.Instance.IsDeviceConnected(chipDnaDeviceType.Value, out string connectedDeviceComPort);

            // For Sybeno terminals the port comes from the Sybeno port search and replaces the
            // physical-connection lookup.
            if (DeviceSybeno.IsConnectedDeviceManufacturerSybeno(chipDnaDeviceType.ToString()))
            {
                connectedDeviceComPort = DeviceSybeno.findComPort();
            }

            if (connectedDeviceComPort == null)
            {
                //Any Sybeno device will have a serial/virtual port detected if connected over cable/connect2 usb
                //This chunk is to incase Sybeno is connected over WiFi and nothing gets detected.
                connectedDeviceComPort = "COM256";
            }

            // Account status and test mode are queried on every initialisation and passed into the
            // device configuration.
            AccountStatusRequest accountStatusRequest = new AccountStatusRequest();
            accountStatusRequest.QueryMerchantAccountStatus();
            var merchantAccountStatus = accountStatusRequest.MerchantAccountStatus;
            bool isTestModeEnabled = accountStatusRequest.IsTestModeEnabled;

            var chipDnaDevices = new ConfigureChipDnaDevices(
                connectedDeviceComPort, chipDnaDeviceModel, merchantAccountStatus, isTestModeEnabled);

            // An ID from GotCorrectedDeviceId takes precedence; otherwise the configured serial is
            // used, with a fixed fallback value when the configuration has none.
            if (connectedDeviceSerialNumber == null)
            {
                connectedDeviceSerialNumber = chipDnaDevices.GetDeviceSerialNumberFromConfig();
                if (string.IsNullOrWhiteSpace(connectedDeviceSerialNumber))
                {
                    connectedDeviceSerialNumber = "999999999";
                }
            }

            // The configuration file is rewritten before the server address, port and POS ID are
            // read back from it.
            chipDnaDevices.UpdateDeviceConfigurationFile(connectedDeviceSerialNumber);
            string serverAddress = chipDnaDevices.GetServerAdressFromConfig();
            int serverPort = chipDnaDevices.GetServerPortFromConfig();
            string posId = chipDnaDevices.GetPosIdFromConfig();

            // Fix in Chip DNA v1.2 (accessKey must be included)
            if (!CredentialStore.TryGetKey(out string securityKey))
            {
                securityKey = string.Empty;
            }

            // Fingerprint the key handed to ChipDNA and clear any earlier rejection, so IsSetUpFor
            // describes this setup.
            this.setUpKeyFingerprint = KeyFingerprint.Of(securityKey);
            this.chipDnaKeyRejected = false;

            var chipDnaClientHelper = new Creditcall.ChipDna.ClientHelper(posId, serverAddress, serverPort, string.Empty, securityKey);
            this.chipDnaOmniDevice = new ChipDnaOmniDevice(chipDnaClientHelper, this, chipDnaDeviceType);

            // Handlers are attached before StartUp so they are in place while the device starts.
            this.chipDnaOmniDevice.GotCorrectedDeviceId +=
                this.ChipDnaOmniDevice_GotCorrectedDeviceId;
            this.chipDnaOmniDevice.CredentialsRejected +=
                this.ChipDnaOmniDevice_CredentialsRejected;

            this.setCurrentDevice(this.chipDnaOmniDevice);
            this.chipDnaOmniDevice.StartUp();
        }

        private bool IsAnyChipDnaDeviceConnected() => this.GetConnectedChipDnaDeviceType() != null;

        /// <summary>
        /// Checks each supported terminal type and returns one only when exactly one is connected;
        /// none gives null, and more than one shows an error and exits the application. IPP320 and
        /// ISC250 count only when classified as ChipDNA.
        /// </summary>
        private PhysicalDeviceType? GetConnectedChipDnaDeviceType()
        {
            var connectedChipDnaDevices = new List<PhysicalDeviceType>();
            if (DevicePhysicalConnections.Instance.IsDeviceConnected(PhysicalDeviceType.VerifoneMx915))
            {
                connectedChipDnaDevices.Add(PhysicalDeviceType.VerifoneMx915);
            }

            if (DevicePhysicalConnections.Instance.IsDeviceConnected(PhysicalDeviceType.VerifoneVx820))
            {
                connectedChipDnaDevices.Add(PhysicalDeviceType.VerifoneVx820);
            }

            if (DevicePhysicalConnections.Instance.IsDeviceConnected(PhysicalDeviceType.SybenoLane3000))
            {
                connectedChipDnaDevices.Add(PhysicalDeviceType.SybenoLane3000);
            }

            if (DevicePhysicalConnections.Instance.IsDeviceConnected(PhysicalDeviceType.SybenoLane5000))
            {
                connectedChipDnaDevices.Add(PhysicalDeviceType.SybenoLane5000);
            }

            if (DevicePhysicalConnections.Instance.IsDeviceConnected(PhysicalDeviceType.SybenoLane7000))
            {
                connectedChipDnaDevices.Add(PhysicalDeviceType.SybenoLane7000);
            }

            if (DevicePhysicalConnections.Instance.IsDeviceConnected(PhysicalDeviceType.SybenoIpp320))
            {
                // True means already classified as ChipDNA; false means classified otherwise and
                // left to the legacy path without asking the classifier again.
                if (this.isConnectedIpp320ConfiguredForChipDna == true)
                {
                    connectedChipDnaDevices.Add(PhysicalDeviceType.SybenoIpp320);
                }
                else if (this.isConnectedIpp320ConfiguredForChipDna == null)
                {
                    // We don't yet know if this is configured for ChipDNA or not.  Because the
                    // device classifier is likely to reset the device, we should only do it once
                    // (but any future reconnections will allow us to evaluate afresh).
                    var dateToAbandon = DateTime.Now.AddSeconds(120);
                    this.OnChangeLCDText(new ChangeLCDEventArgs("Please wait..."));
                    var iPP320DeviceClassifier = new SybenoDeviceClassifier();
                    // Example: a classifier that answers on its third call returns after two
                    // 3-second sleeps; one that never answers is abandoned after 120 seconds, and
                    // the switch below then treats the terminal as not ChipDNA.
                    while (iPP320DeviceClassifier.GetSdkToUseForConnectedDevice() ==
                            SdkVersion.Unknown && DateTime.Now < dateToAbandon)
                    {
                        System.Threading.Thread.Sleep(3000);
                    }

                    switch (iPP320DeviceClassifier.GetSdkToUseForConnectedDevice())
                    {
                        case SdkVersion.ChipDna:
                            this.isConnectedIpp320ConfiguredForChipDna = true;
                            connectedChipDnaDevices.Add(PhysicalDeviceType.SybenoIpp320);
                            break;
                        default:
                            this.isConnectedIpp320ConfiguredForChipDna = false;
                            break;
                    }

                    // If we are not sure that the connected device is configured for ChipDNA,
                    // by default revert to legacy mode.  If it is working in some other capacity,
                    // we must not touch it (in case it already has a legacy SwipePlugin connection
                    // going).
                }
            }

            // Same three-state handling as the IPP320 above.
            if (DevicePhysicalConnections.Instance.IsDeviceConnected(PhysicalDeviceType.SybenoIsc250))
            {
                if (this.isConnectedIsc250ConfiguredForChipDna == true)
                {
                    connectedChipDnaDevices.Add(PhysicalDeviceType.SybenoIsc250);
                }
                else if (this.isConnectedIsc250ConfiguredForChipDna == null)
                {
                    // We don't yet know if this is configured for ChipDNA or not.  Because the
                    // device classifier is likely to reset the device, we should only do it once
                    // (but any future reconnections will allow us to evaluate afresh).
                    var dateToAbandon = DateTime.Now.AddSeconds(120);
                    this.OnChangeLCDText(new ChangeLCDEventArgs("Please wait..."));
                    var iSC250DeviceClassifier = new SybenoDeviceClassifier();
                    while (iSC250DeviceClassifier.GetSdkToUseForConnectedDevice() == SdkVersion.Unknown && DateTime.Now < dateToAbandon)
                    {
                        System.Threading.Thread.Sleep(3000);
                    }

                    switch (iSC250DeviceClassifier.GetSdkToUseForConnectedDevice())
                    {
                        case SdkVersion.ChipDna:
                            this.isConnectedIsc250ConfiguredForChipDna = true;
                            connectedChipDnaDevices.Add(PhysicalDeviceType.SybenoIsc250);
                            break;
                        default:
                            this.isConnectedIsc250ConfiguredForChipDna = false;
                            break;
                    }

                    // If we are not sure that the connected device is configured for ChipDNA,
                    // by default revert to legacy mode.  If it is working in some other capacity,
                    // we must not touch it (in case it already has a legacy SwipePlugin connection
                    // going).
                }
            }

            if (connectedChipDnaDevices.Count == 1)
            {
                return connectedChipDnaDevices[0];
            }
            
            // Application.Exit asks the message loops to close and then returns, so this method
            // still goes on to return null.
            if (connectedChipDnaDevices.Count > 1)
            {
                this.OnChangeLCDText(new ChangeLCDEventArgs(
                    Device.FormatString(LCDTextMessage.InvalidDevice.ToString())));
                MessageBox.Show("More than one terminal is connected. Please ensure only one device is connected and restart SwIPe.",
                    "SwIPe Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
            }

            return null;
        }

        public void AcceptAmount(string Amount)
        {
            if (currentDevice != null)
            {
                currentDevice.SwitchToEnterAmountMode(Amount);
            }
        }

        public virtual void OnGenericDialogBoxMessage(string e)
        {
            Device.CloseGenericDlgBox();
            if (ShowGenericDlgBoxMsg != null)
            {
                ShowGenericDlgBoxMsg(this, e);
            }
            return;
        }

        /// <summary>
        /// A signature is captured only when the device supports it and either the buffer asks for
        /// one (capture_signature of 1, or a verification method mentioning signature) or the
        /// e-sign option is checked and the transaction has no EMV tags. Example: option checked,
        /// emv_tags non-empty, no other flags gives false.
        /// </summary>
        internal Boolean shouldSignatureBeCaptured()
        {
            bool hasSignatureSupport = this.isSignatureCaptureSupported();
            bool isSignatureInDevice = deviceBuffer.ContainsKey("capture_signature") && deviceBuffer["capture_signature"] == "1";
            bool cvmIndicatesSignature = deviceBuffer.ContainsKey("verification_method") && deviceBuffer["verification_method"].Contains("signature");
            bool isMerchantSignatureRequired = isSignatureInDevice || cvmIndicatesSignature;

            // The check_ESign option must hold a CheckState name, or Enum.Parse throws.
            bool isSignaturePadOptionYes = (CheckState)Enum.
                Parse(typeof(CheckState), Options.ReadKey("check_ESign")) ==
                    CheckState.Checked;
            bool isTransactionEmv = deviceBuffer.ContainsKey("emv_tags") &&
                                    deviceBuffer["emv_tags"].Length > 0;

            return hasSignatureSupport && (isMerchantSignatureRequired || (isSignaturePadOptionYes && !isTransactionEmv));
        }

        /// <summary>
        /// Chooses which track pair to require from the first non-empty key among magnesafe_ksn,
        /// encrypted_data and encrypted_ksn, falling back to track_1 and track_2; encrypted_data
        /// needs no tracks. The chosen track keys must exist, or the indexer throws. Example:
        /// encrypted_ksn set and encrypted_track_2 empty gives false.
        /// </summary>
        internal static bool validateTrackData(Dictionary<string, string> deviceBuffer)
        {
            Boolean isTrackDataMissing = false;
            if (deviceBuffer.ContainsKey("magnesafe_ksn") && deviceBuffer["magnesafe_ksn"] != null && deviceBuffer["magnesafe_ksn"] != "")
            {
                if (deviceBuffer["magnesafe_track_1"] == "" || deviceBuffer["magnesafe_track_2"] == "")
                {
                    isTrackDataMissing = true;
                }
            }
            else if (deviceBuffer.ContainsKey("encrypted_data") && deviceBuffer["encrypted_data"] != null && deviceBuffer["encrypted_data"] != "")
            {
                //no track validation necessary
            }
            else if (deviceBuffer.ContainsKey("encrypted_ksn") && deviceBuffer["encrypted_ksn"] != null && deviceBuffer["encrypted_ksn"] != "")
            {
                if (deviceBuffer["encrypted_track_1"] == "" || deviceBuffer["encrypted_track_2"] == "")
                {
                    isTrackDataMissing = true;
                }
            }
            else
            {
                if (deviceBuffer["track_1"] == "" || deviceBuffer["track_2"] == "")
                {
                    isTrackDataMissing = true;
                }
            }

            return !isTrackDataMissing;
        }

        /// <summary>
        /// With no current device, keyed entry is allowed; otherwise the current device decides.
        /// </summary>
        public bool DoesDeviceSupportKeyInCardNumber()
        {
            return currentDevice == null || currentDevice.IsCardKeyInSupported();
        }
    }

    /// <summary>
    /// Carries the mode in effect; raised on a real mode switch and again when ChipDNA is
    /// reinitialised within the same mode.
    /// </summary>
    public class DeviceSdkChangedEventArgs : EventArgs
    {
        public SdkVersion NewSdkVersion { get; }

        public DeviceSdkChangedEventArgs(SdkVersion newSdkVersion) => this.NewSdkVersion = newSdkVersion;
    }
}
