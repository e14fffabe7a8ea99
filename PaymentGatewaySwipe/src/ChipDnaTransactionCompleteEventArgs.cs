/*
 * Carries the outcome of a device transaction to the flow: result code, gateway transaction id,
 * error message and base64 signature, all get-only and set once in the constructor.
 */
using System;

namespace PaymentGatewaySwipe
{
    internal class ChipDnaTransactionCompleteEventArgs : EventArgs
    {
        public String ErrorMessage
        {
            get;
        }

        public TransactionResultCode Result
        {
            get;
        }

        public String SignatureBase64
        {
            get;
        }
        public String GatewayTransactionId
        {
            get;
        }

        /// <summary>
        /// Any string may be null; handlers check the id and the signature for null or empty before
        /// using them.
        /// </summary>
        public ChipDnaTransactionCompleteEventArgs(TransactionResultCode result, String gatewayTransactionId, String errorMessage, String signatureBase64 ) : base()
        {
            Result = result;
            GatewayTransactionId = gatewayTransactionId;
            ErrorMessage = errorMessage;
            SignatureBase64 = signatureBase64;
        }
    }
}
