/*
 * Adapts the shared Sybeno device flow to the iSC250 terminal by adding signature capture and
 * holding back the final approval callback. The terminal's approval event and, for EMV
 * transactions, the chip approval are collected in any order, and deviceManager is told once the
 * needed set is present. ClearTransactionVars must run before either event arrives, because it
 * creates the list those events are added to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using USBClassLibrary;

namespace PaymentGatewaySwipe
{
    class DeviceSybenoISC250 : DeviceSybeno
    {
        // on the ISC250, the SignProcessed event is fired before the TransactionApproved event, however the spec requires us to be able to proceed properly regardless of the event order
        bool transactionApproved = false;
        /// <summary>
        /// Holds the approval events seen in the current transaction. A repeated event is added
        /// again but does not change the outcome.
        /// </summary>
        List<finalizeTransactionFlags> finalizeTransactionTriggeredEvents;
        public DeviceSybenoISC250()
        {
        }
        public override bool isSignatureCaptureSupported()
        {
            return true;
        }
        public override void RequestSignature()
        {
            deviceManager.OnSignatureRequested();
        }

        public override void OnUpdateDeviceWithEmvTags()
        {
            base.OnUpdateDeviceWithEmvTags();
            // Marks the transaction approved so card removal is allowed, and reopens completion
            // until the terminal's approval event arrives.
            transactionApproved = true;
            transactionComplete = false;
            // A swiped (non-EMV) card gets a signature capture request sent through the device
            // buffer.
            if (!emvTransaction) deviceManager.deviceBuffer.Add("capture_signature", "1");
        }

        public override void OnTransactionApproved()
        {
            transactionComplete = true;
            CloseSybenoDlgBox();
            finalizeTransaction(finalizeTransactionFlags.FINALIZE_TRANSACTION_TRANSACTION_APPROVED);
        }

        protected override void transApprovedAfterAuth()
        {
            finalizeTransaction(finalizeTransactionFlags.FINALIZE_TRANSACTION_EMV_CHIP_APPROVED);
        }

        /// <summary>
        /// For example, in an EMV sale the chip approval comes first: the list is [EMV], isApproved
        /// is false and nothing happens. The terminal approval then makes both true, so the
        /// callback fires. For a non-EMV sale, the terminal approval alone is enough.
        /// </summary>
        private void finalizeTransaction(finalizeTransactionFlags flag)
        {
            finalizeTransactionTriggeredEvents.Add(flag);
            bool isApproved = finalizeTransactionTriggeredEvents.Contains(finalizeTransactionFlags.FINALIZE_TRANSACTION_TRANSACTION_APPROVED);
            bool isEmvChipApproved = finalizeTransactionTriggeredEvents.Contains(finalizeTransactionFlags.FINALIZE_TRANSACTION_EMV_CHIP_APPROVED);
            if (isApproved)
            {
                if (isEmvChipApproved || !emvTransaction)
                    deviceManager.OnTransactionApprovedAfterAuth();
                return;
            }
        }

        protected override void ClearTransactionVars()
        {
            transactionApproved = false;
            base.ClearTransactionVars();
            finalizeTransactionTriggeredEvents = new List<finalizeTransactionFlags>();
        }

        protected override bool safeToRemoveEmvCard()
        {
            // Once EMV tags have been applied, card removal is allowed whatever the base check
            // says.
            return transactionApproved || base.safeToRemoveEmvCard();
        }

        protected override void listSupportedEMVDevices()
        {
            supportedEMVDevices = new List<EMVDevice>();
            // Matches the terminal by its USB vendor and product IDs.
            supportedEMVDevices.Add(new EMVDevice() { Name = "iSC250", VID = "0b00", PID = "0062" });
        }

        private enum finalizeTransactionFlags
        {
            FINALIZE_TRANSACTION_TRANSACTION_APPROVED,
            FINALIZE_TRANSACTION_EMV_CHIP_APPROVED,
        }
    }
}
