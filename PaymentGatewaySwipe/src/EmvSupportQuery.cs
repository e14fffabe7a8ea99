/*
 * Asks the gateway's query endpoint for the gateway_processors report and reads from it whether
 * EMV is supported; IsEMVSupported caches the answer.
 */
using System;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using System.Web;

namespace PaymentGatewaySwipe
{
    class EmvSupportQuery
    {
        /// <summary>
        /// Returns true if any emv_support element's first child node reads exactly "true" and
        /// false when the reply parses without one. It returns null when the reply is empty, after
        /// a connection warning, or when any exception occurs, which is logged.
        /// </summary>
        public bool? IsEmvSupported()
        {
            string uri = Authenticate.queryUri;
            string gwResponseXml = string.Empty;

            string queryData = string.Empty;
            string nodeValue = "emv_support";

            queryData += "swipe_token=true";
            queryData += "&security_key=" + HttpUtility.UrlEncode(CredentialStore.GetKeyOrEmpty());
            queryData += "&report_type=gateway_processors";

            try
            {                
                gwResponseXml = GatewayPost.PostData(uri, queryData);

                if (gwResponseXml == "")
                {
                    MessageBox.Show("Please check your internet connection or network settings and try again." +
                        "If you continue to receive this message, please contact your IT Administrator.", "Connection Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return null;
                }

                using (XmlReader reader = XmlReader.Create(new StringReader(gwResponseXml)))
                {
                    while (reader.Read())
                    {
                        if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == nodeValue))
                        {
                            // Moves to the element's content. An empty element, or any other text
                            // including "True", counts as not supported.
                            reader.Read();

                            if (reader.Value == "true")
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
            catch (Exception exc)
            {
                Log.Write("Error on query while searching for EMV supported processor:" + Environment.NewLine + exc.ToString());
            }

            return null;
        }
    }
}
