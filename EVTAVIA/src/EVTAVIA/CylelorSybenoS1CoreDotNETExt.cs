using System.Linq;

namespace EVTAVIA
{
    /// <summary>
    /// Called when we have a swipe transaction approved. If we don;t wait for the returning receipt, it will occur before the
    /// decline is sent to the device. The terminal seems to handle t, except on displaying an error message to the consumer.
    /// </summary>
    public delegate void swipedAuthDelegate( string encryptedTrack1, string encryptedTrack2, string encryptedKSN, string maskedTrack1, string maskedTrack2, string EntryMode);
    /// <summary>
    /// Called when we have an unencrypted swipe transaction
    /// </summary>
    public delegate void unencryptedSwipedAuthDelegate(string unencryptedTrack1, string unencryptedTrack2, string EntryMode);
    /// <summary>
    /// Called when we have a keyed transaction approved.
    /// </summary>
    public delegate void keyedAuthDelegate( string encryptedTrack1, string encryptedTrack2, string encryptedKSN, string maskedTrack1, string maskedTrack2);
    /// <summary>
    /// Called when we have a keyed transaction approved - unencrypted
    /// </summary>
    public delegate void unencryptedKeyedAuthDelegate(string unencryptedCCNumber, string ccExp, string cvv= "");	
    /// <summary>
    /// Called when a non contact transaction tap on MX925 is approved 
    /// </summary>
    public delegate void NFCMSDAuthDelegate(string encryptedTrack1, string encryptedTrack2, string encryptedKSN, string maskedTrack1, string maskedTrack2);
    /// <summary>
    /// Called when a non contact transaction tap on MX925 is approved -unencrypted
    /// </summary>
    public delegate void unencryptedNFCMSDAuthDelegate(string unencryptedTrack1, string unencryptedTrack2);
    /// <summary>
    /// Called when a transaction has been declined by the terminal after Auth Response was sent up.
    /// Gateway should reverse this transaction. 
    /// </summary>
    public delegate void voidTransactionDelegate(string voidReason);
    /// <summary>
    /// Called when a transaction is being confirmed. This might not happen if the EMV auth failed
    /// </summary>
    /// <param name="EMVConrfirmTags"></param>
    public delegate void updateTransactionDelegate(string EMVConrfirmTags, string Signature);
    /// <summary>
    /// Called when an amount is rejected. This might have occurred because the amount requested was unacceptable, 
    /// or timed out.
    /// </summary>
    public delegate void amountRejectedDelegate();
    /// <summary>
    /// Called when a card is raed by the EMV terminal.
    /// </summary>
    /// <param name="maskedCCNumber"></param>
    /// <param name="ccExp"></param>
    /// <param name="firstName"></param>
    /// <param name="lastName"></param>
    public delegate void emvCardReadDelegate(string maskedCCNumber, string ccExp, string firstName, string lastName);
    /// <summary>
    /// Called when a card has been inserted into the reader
    /// </summary>
    public delegate void emvCardInsertedDelegate();
    /// <summary>
    /// Called when a card has been removed from the reader
    /// </summary>
    public delegate void emvCardRemovedDelegate();
    /// <summary>
    /// Called when the terminal has determined a transaction should bve cancelled prior to completeion of a transaction.
    /// </summary>
    public delegate void transactionCanceledDelegate();
    /// <summary>
    /// Called when a transaction wants to be declined by the EMV terminal prior to sending Auth Response
    /// NOTE: Since the AuthResponse has not been sent, to abort this transaction, Cancel Transaction 
    /// should be sent down by the emv library to abort the request before authorization
    /// </summary>
    public delegate void transactionDeclinedByChipBeforeAuthDelegate();
    /// <summary>
    /// Approved transaction by the chip. No auth turn should occur here. This occurs in response to a decline after an attempted auth response
    /// and a declined event
    /// </summary>
    public delegate void transactionApprovedByChipAfterAuthDelegate();
    /// <summary>
    /// Emv card read error. This is called when a card read couldn't durin the first two try to rear the EMV reader and the third one
    /// </summary>
    /// <param name="numberOfRetriesBeforeSwipeAllowed">Number of retries before swipe will be allowed</param>
    public delegate void emvCardReadErrorDelegate(int numberOfRetriesBeforeSwipeAllowed );
    /// <summary>
    /// Called when the terminal determines after the third time failure has occurred in an EMV transaction scenario
    /// that a swipe is allowed. 
    /// </summary>
    public delegate void emvFallBackToMSRDelegate();
    /// <summary>
    /// Called when the terminal attempts to do an EMV transaction when the cards only the fallback capability and fallback is disabled
    /// or a card attempted to be swiped when an insertable card is detected
    /// </summary>
    public delegate void emvCardSwipeBlockedDelegate();
    /// <summary>
    /// Called by the emv library when an amount needs to be set. This often is called when the system needs a "display idle" message
    /// of an amount for a pending transction
    /// 
    /// </summary>
    public delegate void cardDataWaitingOnAmountDelegate();
    /// <summary>
    /// Called when unencrypted swipe has been entered, or emv data is present on an unencrypted tap or chip transaction
    /// (EMV path - data read in the clear)
    /// </summary>
    /// <param name="verificationMethod"></param>
    /// <param name="EntryMode"></param>
    /// <param name="EMVTags"></param>
    /// <param name="pinBlockWKSN">no longer supported - ignore!</param>
    public delegate void emvUnencryptedAuthRequestDelegate(string track1, string track2, string verificationMethod, string txtEntryMode, string EMVTags, string pinBlockWKSN);
    /// <summary>
    /// Called to turn the receipt on.Allows apps to print receipt.
    /// </summary>
    public delegate void showReceiptDelegate();
    /// <summary>
    /// Called when a Chip and Pin or Chip and Signature (CVM requested) successful EMV chip Authorization occurred.
    /// Perform an auth submission to the gateway with type="authACK"
    /// </summary>
    public delegate void emvAuthRequestDelegate(string encryptedTrack2, string encryptedKSN, string verificationMethod, string txtEntryMode, string EMVTags, string pinBlockWKSN);

    /// <summary>
    /// End to end encryption configuration status of the device
    /// </summary>
    public enum CONFIG_E2E_STATUS : byte
    {
        /// <summary>
        /// The stored byte value is fixed by the enum base type, so these numbers must not change.
        /// </summary>
        NOT_ENABLED = 0,
        ENABLED = 1,
        PATRIALLY_ENABLED = 2,
    }

    /// <summary>
    /// Communication state of the terminal
    /// </summary>
    public enum termState
    {
        /// <summary>
        /// The states go up in connect order. resetTermIfOnline acts only at online.
        /// </summary>
        uninitialized = 0,
        initialized = 1,
        portSet = 2,
        connected = 3,
        online = 4,
    }

    /// <summary>
    /// This enumeration provides the status for the detection of EMV tags within the driver.
    /// </summary>
    public enum emvDetectionState
    {
        /// <summary>
        /// Initial state when the driver is reset or idle
        /// </summary>
	    emvUnknown,                     // Waiting to determine state: could be Blocked, Fallback Allowed card (not oversized)
	
	    /// <summary>
        /// This state exists when the device detected an insertable card, yet the contactless reader located on the right hand
	    /// side of the terminal saw a preferred swipe - which was disabled in the driver
        /// </summary>
        emvBlocked,                     // A swipe was detected yet the device driver disabled the swipe as per config

	    /// <summary>
        /// This state exits whenever an EMV chip inserted card is seen.
        /// </summary>
        emvInsertedDetected,            // EMV card detected

	    /// <summary>
        /// This state exists when the device returned an unknown (7e00 status in DET_APPX response, indicating it had no
        /// idea what card info was in the magstripe).
        /// </summary>
        notEMV,                         // Card has not EMV info (maybe has legacy chip data, but not E3 EMV)

	    /// <summary>
        /// This state informs us that the device determined the “second” time failure occurred which causes the
	    /// device to require a mag stripe read on any subsequent attempt.
        /// Fallback allowed (driver ensures config allows) and detected.  Allow processing also if config for fallback is enabled
        /// </summary>
        emvFallBackAllowed,

	    /// <summary>
        /// This state exists when a swipe transaction from the mag stripe happens, and the emv not serviceable … meaning
        /// fallback is not something that should be allowed or not correctable.
        /// Fallback allowed (driver ensures config allows) but fallback disabled at the device level
        /// </summary>
        fallBackDisabled,

        /// <summary>
        /// This state exits when the border emv determined that working as an emv reader would interfere with the mag stripe 
        /// by crippling a track one or track two credit card number. It “dumbed” the terminal down when we were swiping
        /// </summary>
        serviceCodePreviouslyDetected,  // driver only: should never come back to app

    }
}
