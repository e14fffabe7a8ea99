/*
 * Parses one URL-encoded gateway reply into fields that the getters return as stored, so a caller
 * parses first and then reads. The response status is kept as a byte to compare with the Approved,
 * Declined and Error constants, and EMV tags become a tag-to-value map. Each parse overwrites the
 * scalar fields, but a reply without tags leaves the previous map in place.
 */
using System;
using System.Web;
using System.Collections.Specialized;
using System.Collections.Generic;

namespace PaymentGatewaySwipe
{

    // parses the gateway response
    public class GatewayResponse
    {
        /// <summary>
        /// Stays null until a parse sees non-empty tags, so getEMVTags can return null.
        /// </summary>
        protected Dictionary<string, string> gwEMVResponse;
        protected byte gwResponse;
        protected string gwResponseText;
        protected string gwResponseCode;
        protected string gwAuthCode;
        protected string rawResponseString;
        protected string rawEMVTags;
        /// <summary>
        /// Starts empty, but a parse sets it to null when the reply has no "transactionid" key.
        /// </summary>
        protected string gwTransactionId = "";

        public const byte Approved = 1;
        public const byte Declined = 2;
        public const byte Error = 3;

        /// <summary>
        /// Parses a URL-encoded reply. A missing or empty "response" converts to 0. EMV tags are
        /// ";"-separated "tag:value" pairs, e.g. "8A:3030;91:AB" gives {8A:3030, 91:AB}. A pair
        /// without ":" or a repeated tag throws.
        /// </summary>
        public void parseGatewayResponse(string gwResponseString)
        {
            NameValueCollection queryString = HttpUtility.ParseQueryString(gwResponseString);

            rawResponseString = gwResponseString;

            Dictionary<string, string> emvHashTable = new Dictionary<string, string>();

            string emvTags = queryString["emv_auth_response_data"];
            rawEMVTags = emvTags;

            gwTransactionId = queryString["transactionid"];
            gwResponseText = queryString["responsetext"];
            gwResponseCode = queryString["response_code"];
            gwAuthCode = queryString["authcode"];
            // Convert.ToByte throws on non-numeric text or values over 255, e.g. "256".
            gwResponse = Convert.ToByte(queryString["response"]);
            if ((emvTags != null) &&(emvTags.Length > 0))
            {
                string[] emvTagsValueMaps = emvTags.Split(';');
                foreach (string tagsValueMap in emvTagsValueMaps)
                {
                    // Blank segments, such as after a trailing ";" in "8A:3030;", are skipped.
                    if (tagsValueMap.Trim().Length > 0)
                    {
                        // Only the first two ":" parts are used, so "9F:AB:CD" maps 9F to AB.
                        emvHashTable.Add(tagsValueMap.Split(':')[0], tagsValueMap.Split(':')[1]);
                    }
                }
                // Assigned only when tags are present; otherwise the map from a previous parse is
                // kept.
                gwEMVResponse = emvHashTable;
            }
        }

        public string getRawEMVTags()
        {
          return rawEMVTags;
        }

        public string getRawResponse()
        {
            return rawResponseString;
        }

        public string getTransactionId()
        {
            return gwTransactionId;
        }

        public string getResponseText()
        {
            return gwResponseText;
        }

        public byte getResponse()
        {
            return gwResponse;
        }
        
        public Dictionary<string, string> getEMVTags()
        {
            return gwEMVResponse;
        }

        public string getAuthCode()
        {
            return gwAuthCode;
        }
    }
}
