/*
 * Asks the gateway's profile report for the merchant's account status and whether test mode is on,
 * posting a form body with the stored key and parsing the XML reply. QueryMerchantAccountStatus
 * resets both properties to Active and false first, so they keep those values when the reply is
 * empty, lacks the elements, or fails to parse. SetMerchantAccountStatus maps the reply's
 * lowercase status text onto AccountStatus.
 */
using System.Xml;
using System.Windows.Forms;
using System.Web;
using System;

namespace PaymentGatewaySwipe.GatewayCommunication
{
    class AccountStatusRequest
    {
        const string accountStatusName = "account_status";
        const string testModeEnabledName = "test_mode_enabled";
        const string queryType = "profile";
        public enum AccountStatus { Active, Restricted, Closed, PendingConfiguration, PendingConfirmation, Test, Deleted };
        public AccountStatus MerchantAccountStatus { get; set; }

        public bool IsTestModeEnabled { get; set; }

        public void QueryMerchantAccountStatus()
        {
            string postData = string.Empty;
            string getRes = string.Empty;
            string url = Authenticate.queryUri;

            postData += "swipe_token=true";
            // URL-encoding keeps characters such as & or = in the key from splitting the form body
            // into extra fields.
            postData += "&security_key=" + HttpUtility.UrlEncode(CredentialStore.GetKeyOrEmpty());
            postData += "&report_type=" + queryType;

            try
            {
                // Resetting inside the try, before posting, means an earlier call's result never
                // lingers after a failed query.
                MerchantAccountStatus = AccountStatus.Active;
                IsTestModeEnabled = false;

                getRes = GatewayPost.PostData(url, postData);
                // An empty reply only shows a warning dialog; nothing is parsed.
                if (getRes == "")
                {
                    MessageBox.Show("Please check your internet connection or network settings and try again." + "If you continue to receive this message, please contact your IT Administrator."
                       , "Connection Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    // Extract the structured results
                    XmlDocument docParsed = new XmlDocument();
                    // Malformed XML throws here and is only logged below.
                    docParsed.LoadXml(getRes);
                    // Only the first matching element anywhere under the root is read.
                    XmlNodeList accountStatusList = docParsed.DocumentElement.GetElementsByTagName(accountStatusName);
                    if (accountStatusList.Count > 0)
                    {
                        SetMerchantAccountStatus(accountStatusList[0].InnerText);
                    }

                    XmlNodeList testModeEnabledList = docParsed.DocumentElement.GetElementsByTagName(testModeEnabledName);
                    // Lowercasing makes "True" and "TRUE" count, but "yes" or " true" leave test
                    // mode off.
                    if (testModeEnabledList.Count > 0 && string.Equals(testModeEnabledList[0].InnerText.ToLower(), "true"))
                    {
                        IsTestModeEnabled = true;
                    }
                }
            }
            catch (Exception exc)
            {
                Log.Write("Error while retrieving merchant account status:" + Environment.NewLine + exc.ToString());
            }
        }

        /// <summary>
        /// Only exact lowercase strings match; any other value, such as "Active", leaves the status
        /// unchanged, which after the reset is Active.
        /// </summary>
        void SetMerchantAccountStatus(string accountStatus)
        {
            switch (accountStatus)
            {
                case "active":
                    MerchantAccountStatus = AccountStatus.Active;
                    break;
                case "restricted":
                    MerchantAccountStatus = AccountStatus.Restricted;
                    break;
                case "closed":
                    MerchantAccountStatus = AccountStatus.Closed;
                    break;
                case "pending_configuration":
                    MerchantAccountStatus = AccountStatus.PendingConfiguration;
                    break;
                case "pending_confirmation":
                    MerchantAccountStatus = AccountStatus.PendingConfirmation;
                    break;
                case "test":
                    MerchantAccountStatus = AccountStatus.Test;
                    break;
                case "deleted":
                    MerchantAccountStatus = AccountStatus.Deleted;
                    break;
            }
        }
    }

}
