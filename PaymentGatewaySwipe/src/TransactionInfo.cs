/*
 * Keeps the transaction under way in static fields that the whole program shares, and turns them
 * into URL-encoded form bodies for the gateway. A sale, an authorisation or a vault add is built
 * from typeOfTrans, transAmount, the reader's fields and OrderInformation. Follow-up posts, such
 * as the signature update, reuse transactionId, so that field must hold the earlier transaction's
 * id before they are built.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;

namespace PaymentGatewaySwipe
{
    /// <summary>
    /// The transaction under way, and the gateway posts built from it.
    /// </summary>
    internal static class TransactionInfo
    {
        public static string transAmount;
        public static string transAmountChipDNAFormat;
        public static string transactionReference;
        public static string signatureBuffer;
        public static string transactionId;
        public static string gatewayResponse;
        public static string typeOfTrans;
        public static NameValueCollection responseTokens = new NameValueCollection();
        /// <summary>
        /// This text is appended verbatim after the device fields, so when it is not empty it must
        /// already be URL-encoded and begin with &amp;.
        /// </summary>
        public static string OrderInformation = "";
        public static Dictionary<string, string> OrderInformationDictionary = new Dictionary<string, string>();

        //  Sale or authorisation of the card in the device buffer; "add customer" stores the card in the vault instead
        public static string getTransactPost(Dictionary<string, string> deviceBuffer)
        {
            string post = "swipe_token=true&security_key=" + HttpUtility.UrlEncode(CredentialStore.GetKeyOrEmpty());

            if (typeOfTrans == "add customer")
            {
                post += "&customer_vault=add_customer";
            }
            else
            {
                // Only the exact text "authorization only" gives auth; any other value, null
                // included, posts a sale.
                post += "&type=" + (typeOfTrans == "authorization only" ? "auth" : "sale");
                post += "&amount=" + HttpUtility.UrlEncode(transAmount);
            }

            foreach (KeyValuePair<string, string> field in deviceBuffer)
            {
                // Keys go in as given and only values are encoded, so a key with & or = in it
                // would break the body.
                post += "&" + field.Key + "=" + HttpUtility.UrlEncode(field.Value);
            }

            return post + OrderInformation;
        }

        public static string getSignaturePost()
        {
            return GetNonBillableTransactPost("update") + "&signature_image=" + HttpUtility.UrlEncode(signatureBuffer);
        }

        public static string GetNonBillableTransactPost(string type)
        {
            return "swipe_token=true&security_key=" + HttpUtility.UrlEncode(CredentialStore.GetKeyOrEmpty())
                + "&type=" + type
                + "&transaction_id=" + HttpUtility.UrlEncode(transactionId);
        }
    }
}
