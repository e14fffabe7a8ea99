/*
 * Sends capture and void commands for an existing gateway transaction to the transact endpoint,
 * authenticating with the terminal's stored credentials. Each method returns the raw response body
 * without interpreting it. If the post throws, the exception is logged and an empty string is
 * returned.
 */
using System;
using System.Web;

namespace PaymentGatewaySwipe
{
    class GatewayTransactionActions
    {

        public static string CaptureTransactionById(string transactionId)
        {
            string gwResponse = string.Empty;
            // Only the type value differs from the void request below. The transaction id is
            // URL-encoded so any reserved characters survive the form body.
            string gwRequest =
                    "swipe_token=true" +
                    "&username=" + HttpUtility.UrlEncode(TerminalInfo.username) +
                    "&password=" + HttpUtility.UrlEncode(TerminalInfo.password) +
                    "&type=capture" +
                    "&transaction_id=" + HttpUtility.UrlEncode(transactionId);
            try
            {
                gwResponse = GatewayPost.PostData("https://" + GatewayInfo.gatewayUrl + "/api/transact.php", gwRequest);
            }
            catch (Exception e)
            {
                string logEntry = "Could not capture transaction with id " + transactionId + ": " + e.ToString();
                Log.Write(logEntry);
                Log.Debug(logEntry);
            }

            // Callers must parse this body themselves to learn whether the capture was accepted;
            // an empty string means the post threw.
            return gwResponse;
        }

        public static string VoidTransactionById(string transactionId)
        {
            string gwResponse = string.Empty;
            string gwRequest =
                    "swipe_token=true" +
                    "&username=" + HttpUtility.UrlEncode(TerminalInfo.username) +
                    "&password=" + HttpUtility.UrlEncode(TerminalInfo.password) +
                    "&type=void" +
                    "&transaction_id=" + HttpUtility.UrlEncode(transactionId);
            try
            {
                gwResponse = GatewayPost.PostData("https://" + GatewayInfo.gatewayUrl + "/api/transact.php", gwRequest);
            }
            catch (Exception e)
            {
                string logEntry = "Could not void transaction with id " + transactionId + ": " + e.ToString();
                Log.Write(logEntry);
                Log.Debug(logEntry);
            }

            // An empty string means the post threw; otherwise this is the gateway's unparsed reply
            // to the void.
            return gwResponse;
        }
    }
}
