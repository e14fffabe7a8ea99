/*
 * Wraps a DeviceManager, which is given a hidden Form, and turns its callbacks into a small API
 * for card swipes, amount confirmation and signature capture. Card and signature results are
 * copied out of the manager's deviceBuffer into this object's fields before GotSwipe or
 * SignatureRequestComplete is raised, so subscribers read LastSwipeData, LastSwipeValid or
 * SignatureBuffer rather than event arguments. Amount approval is synchronous:
 * RequestAmountApproval blocks while polling a pair of flags that the confirmation handlers set
 * under a lock. Disconnect or Dispose tears down the device connection and leaves the manager
 * reference null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.Web;

namespace PaymentGatewaySwipe
{
    /// <summary>
    /// Provides a cross platform swiped card event handler.
    /// </summary>
    public class SwipeListener : IDisposable
    {
        DeviceManager deviceManager;
        /// <summary>
        /// Null after a failed card read; otherwise a private copy of the key/value pairs the
        /// device reported.
        /// </summary>
        public Dictionary<string,string> LastSwipeData;
        /// <summary>
        /// Holds the result of DeviceManager.validateTrackData on the copied data, and is false
        /// after a card read error.
        /// </summary>
        public bool LastSwipeValid;
        /// <summary>
        /// Raised with null arguments for both successful and failed reads, so handlers must check
        /// LastSwipeData and LastSwipeValid to tell them apart.
        /// </summary>
        public event EventHandler GotSwipe;
        private string signatureBuffer;
        public string SignatureBuffer
        {
            get { return signatureBuffer; }
        }
        public event EventHandler SignatureRequestComplete;
        public bool AmountApproved
        {
            get { return amountApproved; }
        }
        /// <summary>
        /// Read and written under lock(this) in the confirmation handlers and the polling loop, so
        /// the two flags are seen as a consistent pair.
        /// </summary>
        private bool amountApprovalComplete = false;
        private bool amountApproved = false;

        /// <summary>
        /// Owned by this listener and handed to DeviceManager; Dispose disposes it.
        /// </summary>
        Form form = new Form();

        /// <summary>
        /// Initializes the event handler, connects to device if available.
        /// </summary>
        public SwipeListener()
        {
            deviceManager = new DeviceManager(form);
            deviceManager.CardDataReceived += new EventHandler(deviceManager_CardRequestComplete);
            deviceManager.CardRequestError += new EventHandler(deviceManager_CardRequestError);
            deviceManager.AmountConfirmationComplete += new EventHandler(deviceManager_AmountConfirmationComplete);
            deviceManager.AmountConfirmationError += new EventHandler(deviceManager_AmountConfirmationError);
            deviceManager.SignatureRequestComplete += new EventHandler(deviceManager_SignatureRequestComplete);
            deviceManager.RegisterDeviceController(new DeviceMagtekSwipe());
            deviceManager.RegisterDeviceController(new DeviceIpad());
            deviceManager.RegisterDeviceController(new DeviceSecureMag());
            deviceManager.RegisterDeviceController(new DeviceSecureKey());
        }
        private void deviceManager_SignatureRequestComplete(object sender, EventArgs e)
        {
            // A missing signature key yields null, which lets subscribers tell no signature apart
            // from an empty one.
            if (deviceManager.deviceBuffer.ContainsKey("signature"))
            {
                signatureBuffer = deviceManager.deviceBuffer["signature"];
            }
            else
            {
                signatureBuffer = null;
            }
            if (this.SignatureRequestComplete != null) { this.SignatureRequestComplete(this, null); }
        }
        private void deviceManager_AmountConfirmationError(object sender, EventArgs e)
        {
            lock (this)
            {
                amountApproved = false;
                amountApprovalComplete = true;
            }
        }
        private void deviceManager_AmountConfirmationComplete(object sender, EventArgs e)
        {
            lock (this)
            {
                amountApproved = true;
                amountApprovalComplete = true;
            }
        }
        public void ResetDevice()
        {
            deviceManager.resetDeviceStatus();
        }
        private void deviceManager_CardRequestError(object sender, EventArgs e)
        {
            LastSwipeData = null;
            LastSwipeValid = false;
            if (this.GotSwipe != null) { this.GotSwipe(this, null); }
        }
        private void deviceManager_CardRequestComplete(object sender, EventArgs e)
        {
            //Copy Swipe Data into a new object we can keep.
            Dictionary<string, string> newSwipeData = new Dictionary<string, string>();
            // Copying before GotSwipe is raised means that if the manager later rewrites
            // deviceBuffer, the saved swipe stays as it was.
            foreach(string elem in deviceManager.deviceBuffer.Keys) {
                newSwipeData.Add(elem,deviceManager.deviceBuffer[elem]);
            }
            // Validation runs on the copy before LastSwipeData is replaced, so both fields
            // describe the same swipe.
            LastSwipeValid = DeviceManager.validateTrackData(newSwipeData);
            LastSwipeData = newSwipeData;

            if (this.GotSwipe != null) { this.GotSwipe(this, null); }
        }
        /// <summary>
        /// Request amount approval if necessary.  This will allow the customer to approve or cancel the amount they are paying, 
        /// though not all devices support this.  If approval is not supported, true is returned.
        /// </summary>
        /// <param name="amount"></param>
        /// <returns></returns>
        public bool RequestAmountApproval(string amount)
        {
            // Confirmation is requested only when the manager reports signature capture support;
            // other devices count as approving at once.
            if (deviceManager.isSignatureCaptureSupported())
            {
                // Cleared before the request so that a completion left over from an earlier call
                // is not taken as this one's answer.
                amountApprovalComplete = false;
                deviceManager.RequestAmountConfirmation(amount);
                bool approved = false;
                // Blocks the calling thread, checking every 100 ms. There is no timeout, so it
                // waits until AmountConfirmationComplete or AmountConfirmationError fires.
                while (true)
                {
                    lock (this)
                    {
                        if (amountApprovalComplete)
                        {
                            approved = amountApproved;
                            break;
                        }
                    }
                    Thread.Sleep(100);
                }
                return approved;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Creates post variables to attach signature to a transaction.  To send, first escape the result, or treat it as part of a query string.
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="transactionId"></param>
        /// <param name="signatureBuffer"></param>
        /// <returns></returns>
        public string GetSignaturePost(string username, string password, string transactionId, string signatureBuffer)
        {
            // Each value is URL-encoded here, so the result is already a form body, and unlike the
            // other gateway requests it has no swipe_token pair. The signatureBuffer parameter,
            // not the field, is what gets sent.
            string post = "";
            post += "username=" + HttpUtility.UrlEncode(username);
            post += "&password=" + HttpUtility.UrlEncode(password);
            post += "&transaction_id=" + HttpUtility.UrlEncode(transactionId);
            post += "&signature_image=" + HttpUtility.UrlEncode(signatureBuffer);
            post += "&type=update";
            return post;
        }
        public bool IsSignatureCaptureSupported()
        {
            return deviceManager.isSignatureCaptureSupported();
        }
        public void RequestSignature()
        {
            if (deviceManager.isSignatureCaptureSupported())
            {
                // Cleared first so SignatureBuffer stays null until the completion handler fills
                // it. On devices without signature support nothing is requested, and the buffer
                // keeps its old value.
                this.signatureBuffer = null;
                deviceManager.RequestSignature();
            }
        }
        public void Disconnect()
        {
            // Nulling the manager afterwards makes a second call, or a Dispose after Disconnect,
            // skip the device teardown.
            if (deviceManager != null)
            {
                deviceManager.resetDeviceStatus();
                deviceManager.Disconnect();
                deviceManager = null;
            }
        }
        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// The disposing flag is not read, and both paths disconnect and dispose the form the same
        /// way.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (deviceManager != null)
            {
                Disconnect();
            }
            // The form is disposed on every call, even when the device was already disconnected.
            form.Dispose();
        }
        #endregion
    }
}
