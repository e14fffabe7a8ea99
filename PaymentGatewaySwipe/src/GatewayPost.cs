/*
 * Sends form-encoded POSTs and turns every outcome into a GatewayHttpResponse, so callers such as
 * Authenticate.FetchProfile check Reached and StatusCode instead of catching exceptions. An HTTP
 * error status still counts as reached, with its body kept. Only a failure to get any answer
 * yields Reached false. LoginResult carries the fields Authenticate reads after a sign-in or
 * code-verification attempt: status, key, challenge token and retry counts.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace PaymentGatewaySwipe
{
    public class GatewayHttpResponse
    {
        public GatewayHttpResponse(bool reached, int statusCode, string body)
        {
            Reached = reached;
            StatusCode = statusCode;
            // A null body becomes "", so Body is never null; the no-answer paths below rely on
            // this when they pass null.
            Body = body ?? string.Empty;
        }

        /// <summary>
        /// False only when no HTTP response came back at all, in which case StatusCode is 0 and
        /// Body is "".
        /// </summary>
        public bool Reached { get; private set; }
        public int StatusCode { get; private set; }
        public string Body { get; private set; }
    }

    public class LoginResult
    {
        public LoginStatus Status { get; internal set; }
        public string ErrorCode { get; internal set; }
        public string SecurityKey { get; internal set; }
        public string ChallengeToken { get; internal set; }
        public bool IsReusedCode { get; internal set; }
        public int? AttemptsRemaining { get; internal set; }
        public int? RetryAfterSeconds { get; internal set; }
    }

    /// <summary>
    /// Form-encoded HTTPS POSTs to the gateway.
    /// </summary>
    public static class GatewayPost
    {
        /// <summary>
        /// Returns the reply body, or "" when there is no answer.
        /// </summary>
        public static string PostData(string url, string formBody)
        {
            GatewayHttpResponse response = PostDataForResponse(url, formBody);
            // A reached 4xx or 5xx reply still returns its body here; only the no-answer case
            // gives "".
            return response.Reached ? response.Body : "";
        }

        /// <summary>
        /// Never throws: a request that got no answer comes back with Reached false.
        /// </summary>
        public static GatewayHttpResponse PostDataForResponse(string url, string formBody)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                // ContentLength must be the UTF-8 byte count, not the string length: a form value
                // containing "é" is one character but two bytes.
                byte[] body = Encoding.UTF8.GetBytes(formBody);
                request.ContentLength = body.Length;
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(body, 0, body.Length);
                }

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return new GatewayHttpResponse(true, (int)response.StatusCode, ReadBody(response));
                }
            }
            catch (WebException e)
            {
                // HttpWebRequest throws for non-success statuses with the response attached; those
                // are returned as reached, with their real status and body. Timeouts, DNS and
                // connection failures carry no response.
                HttpWebResponse response = e.Response as HttpWebResponse;
                if (response == null)
                {
                    Log.Write("PostData " + url + ":\r\n" + e.Message);
                    return new GatewayHttpResponse(false, 0, null);
                }

                using (response)
                {
                    return new GatewayHttpResponse(true, (int)response.StatusCode, ReadBody(response));
                }
            }
            catch (Exception e)
            {
                // Anything else, such as a malformed URL, is logged in full and treated as no
                // answer.
                Log.Write("PostData " + url + ":\r\n" + e.ToString());
                return new GatewayHttpResponse(false, 0, null);
            }
        }

        private static string ReadBody(HttpWebResponse response)
        {
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
