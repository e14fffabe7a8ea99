/*
 * Asks the gateway's query endpoint for a session API key tied to the terminal's stored username
 * and password, and returns it as a string. Every failure path ends in an empty string, so callers
 * must treat "" as meaning no key: an empty reply, unparsable XML, a missing element or a thrown
 * exception.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Windows.Forms;
using System.Web;

namespace PaymentGatewaySwipe
{
    class ApiKeyRequest
    {
        public string GetTransactionApiKey()
        {
            string sessionApiKey = string.Empty;
            string gwRequest = string.Empty;

            string query_uri = Authenticate.queryUri;
            string report_type = "session_api_key";
            // The body is built as form-encoded pairs; only the credentials pass through
            // UrlEncode, and the other values are fixed literals with no reserved characters.
            gwRequest += "swipe_token=true";
            gwRequest += "&username=" + HttpUtility.UrlEncode(TerminalInfo.username);
            gwRequest += "&password=" + HttpUtility.UrlEncode(TerminalInfo.password);
            gwRequest += "&report_type=" + report_type;
            gwRequest += "&new_key_if_empty=true";

            try
            {
                string gwResponse = GatewayPost.PostData(query_uri, gwRequest);
                // An empty reply is treated as a connectivity problem and shown to the user on
                // screen instead of being logged.
                if (gwResponse == "")
                {
                    MessageBox.Show("Please check your internet connection or network settings and try again." + 
                        "If you continue to receive this message, please contact your IT Administrator.", 
                        "Connection Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return string.Empty;
                }
                XElement elem = XElement.Parse(gwResponse);
                // The key is read from a direct child of the root named after the report type; if
                // that child is absent, the empty initial value is returned.
                if (elem.Elements(report_type).Any())
                {
                    sessionApiKey = elem.Element(report_type).Value;
                }
                return sessionApiKey;
            }
            catch (Exception e)
            {
                Log.Write("Error while retrieving user transaction api key:" + Environment.NewLine + e.ToString());
                return string.Empty;
            }
        }
    }
}
