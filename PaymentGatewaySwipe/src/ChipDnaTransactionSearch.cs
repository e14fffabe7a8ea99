/*
 * Looks up gateway transactions through the query endpoint using the terminal's credentials. One
 * method scans a time window for a record whose platform identifier matches a given GUID; the
 * other fetches a single transaction's condition. Both post form-encoded requests, parse the XML
 * reply, log exceptions instead of throwing and return an empty string when nothing usable is
 * found.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Web;

namespace PaymentGatewaySwipe
{
    class ChipDnaTransactionSearch
    {
        public string GetTransactionIdFromCardEaseGuid(string guid, DateTime startTime, DateTime endTime)
        {
            // Both bounds are converted from local time to UTC and formatted as fourteen digits,
            // year through seconds, so the window is sent in UTC whatever the terminal's time
            // zone.
            string startDate = startTime.ToUniversalTime().ToString("yyyyMMddHHmmss");
            string endDate = endTime.ToUniversalTime().ToString("yyyyMMddHHmmss");
            string gwRequest =
                    "swipe_token=true" +
                    "&username=" + HttpUtility.UrlEncode(TerminalInfo.username) +
                    "&password=" + HttpUtility.UrlEncode(TerminalInfo.password) +
                    "&report_type=transaction" +
                    "&start_date=" + HttpUtility.UrlEncode(startDate) +
                    "&end_date=" + HttpUtility.UrlEncode(endDate);
            try
            {
                string gwResponse = GatewayPost.PostData("https://" + GatewayInfo.gatewayUrl + "/api/query.php", gwRequest);
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(gwResponse);
                XmlNodeList xmlNodeList = xmlDocument.GetElementsByTagName("transaction");
                // Records are scanned in document order, and the first one whose platform_id text
                // equals the GUID exactly, case included, wins.
                foreach (XmlNode xmlNode in xmlNodeList)
                {
                    // The inner try keeps one malformed record from ending the scan of the rest.
                    // For example, a record lacking a platform_id or transaction_id child makes
                    // the indexer return null, so reading InnerText throws.
                    try
                    {
                        string actualGuid = xmlNode["platform_id"].InnerText;
                        if (actualGuid == guid)
                        {
                            return xmlNode["transaction_id"].InnerText;
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Debug("Error parsing transaction record: " + e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                string logEntry = "Could not determine transaction ID for GUID " + guid + ": " + e.ToString();
                Log.Write(logEntry);
                Log.Debug(logEntry);
            }

            // Reached when the request or parse fails or when no record matches.
            return "";
        }

        public static string GetTransactionStatusFromGateway(string transactionId)
        {
            string gwResponseAuthStatus = string.Empty;
            string gwRequest =
                    "swipe_token=true" +
                    "&username=" + HttpUtility.UrlEncode(TerminalInfo.username) +
                    "&password=" + HttpUtility.UrlEncode(TerminalInfo.password) +
                    "&report_type=transaction" +
                    "&transaction_id=" + HttpUtility.UrlEncode(transactionId);
            try
            {
                string gwResponse = GatewayPost.PostData("https://" + GatewayInfo.gatewayUrl + "/api/query.php", gwRequest);
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(gwResponse);
                // GetElementsByTagName searches the whole document, so the first condition element
                // anywhere in the reply is used.
                XmlNodeList nodeCondition = xmlDocument.GetElementsByTagName("condition");
                if (nodeCondition.Count > 0)
                {
                    gwResponseAuthStatus = nodeCondition[0].InnerText;
                }
            }
            catch (Exception e)
            {
                string logEntry = "Could not determine condition for transaction id " + transactionId + ": " + e.ToString();
                Log.Write(logEntry);
                Log.Debug(logEntry);
            }

            return gwResponseAuthStatus;
        }
    }
}
