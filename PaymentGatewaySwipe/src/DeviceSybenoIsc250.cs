/*
 * Extends the base terminal with signature capture and a stricter approval rule. For chip sales
 * the approval is reported to deviceManager only after both the gateway approval
 * (OnTransactionApproved) and the chip's post-auth approval (transApprovedAfterAuth) have arrived,
 * in either order. Arrivals are recorded in a list that ClearTransactionVars renews. Non-chip
 * sales are flagged for signature capture in the device buffer.
 */
using System;
using System.Collections.Generic;
using EVTAVIA;

namespace PaymentGatewaySwipe
{
    class DeviceSybenoIsc250 : DeviceSybenoIpp320
    {
        private enum finalizeTransactionFlags
        {
            FINALIZE_TRANSACTION_TRANSACTION_APPROVED,
            FINALIZE_TRANSACTION_EMV_CHIP_APPROVED
        }

        bool transactionApproved;
        /// <summary>
        /// Records which approvals have arrived; every ClearTransactionVars call replaces it with a
        /// new empty list.
        /// </summary>
        private List<finalizeTransactionFlags> finalizeTransactionTriggeredEvents;

        public DeviceSybenoIsc250() : base() { }

        public override bool isSignatureCaptureSupported()
        {
            return true;
        }

        public override void RequestSignature()
        {
            deviceManager.OnSignatureRequested();
        }

        /// <summary>
        /// transactionComplete is set back to false after the base call, while transactionApproved
        /// keeps removing the card counted as safe.
        /// </summary>
        public override void OnUpdateDeviceWithEmvTags()
        {
            base.OnUpdateDeviceWithEmvTags();
            transactionApproved = true;
            transactionComplete = false;

            if (!emvTransaction)
                deviceManager.deviceBuffer.Add("capture_signature", "1");
        }

        public override void OnTransactionApproved()
        {
            transactionComplete = true;
            Device.CloseGenericDlgBox();

            finalizeTransaction(finalizeTransactionFlags.FINALIZE_TRANSACTION_TRANSACTION_APPROVED);
        }

        protected override void transApprovedAfterAuth()
        {
            finalizeTransaction(finalizeTransactionFlags.FINALIZE_TRANSACTION_EMV_CHIP_APPROVED);
        }

        /// <summary>
        /// Example: in a chip sale, the chip approval arriving first reports nothing; when the
        /// gateway approval follows, both flags are present and deviceManager is notified. A swiped
        /// sale is reported on the gateway approval alone.
        /// </summary>
        private void finalizeTransaction(finalizeTransactionFlags flag)
        {
            finalizeTransactionTriggeredEvents.Add(flag);

            bool transApproved = finalizeTransactionTriggeredEvents.Contains(finalizeTransactionFlags.FINALIZE_TRANSACTION_TRANSACTION_APPROVED);
            bool emvChipCardApproved = finalizeTransactionTriggeredEvents.Contains(finalizeTransactionFlags.FINALIZE_TRANSACTION_EMV_CHIP_APPROVED);

            if (transApproved && (emvChipCardApproved || !emvTransaction))
            {
                deviceManager.OnTransactionApprovedAfterAuth();
            }
        }

        /// <summary>
        /// transactionApproved and the list are reset even when the base skips its clearing because
        /// the device is not initialized.
        /// </summary>
        protected override void ClearTransactionVars()
        {
            transactionApproved = false;
            base.ClearTransactionVars();
            finalizeTransactionTriggeredEvents = new List<finalizeTransactionFlags>();
        }

        protected override bool safeToRemoveEmvCard()
        {
            return transactionApproved || base.safeToRemoveEmvCard();
        }

        /// <summary>
        /// Limits the supported devices to the attached entry for this model's type.
        /// </summary>
        protected override void populateSupportedEMVDevices()
        {
            var attachedUsbDevices = DevicePhysicalConnections.GetAttachableUsbDevicesKeyedByType();
            supportedEMVDevices = new List<UsbDevice>
            {
                attachedUsbDevices[PhysicalDeviceType.SybenoIsc250]
            };
        }
    }
}
