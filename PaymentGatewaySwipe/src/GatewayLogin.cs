using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Script.Serialization;

namespace PaymentGatewaySwipe
{
    /// <summary>
    /// Signs in to the gateway with a username and password, and answers a two-step challenge with
    /// an authenticator code. The gateway answers with a JSON object whose "status" names the outcome.
    /// </summary>
    public static class GatewayLogin
    {
        public static LoginResult Start(string username, string password)
        {
            string formBody = "username=" + HttpUtility.UrlEncode(username)
                + "&password=" + HttpUtility.UrlEncode(password);

            return Post("https://" + GatewayInfo.gatewayUrl + "/api/login.php", formBody);
        }

        public static LoginResult Verify(string challengeToken, string code)
        {
            string formBody = "challenge_token=" + HttpUtility.UrlEncode(challengeToken)
                + "&code=" + HttpUtility.UrlEncode(code);

            return Post("https://" + GatewayInfo.gatewayUrl + "/api/login_verify.php", formBody);
        }

        private static LoginResult Post(string url, string formBody)
        {
            GatewayHttpResponse response = GatewayPost.PostDataForResponse(url, formBody);

            if (!response.Reached)
            {
                return new LoginResult { Status = LoginStatus.NetworkError };
            }

            Dictionary<string, object> reply;
            try
            {
                reply = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(response.Body);
            }
            catch (ArgumentException)
            {
                reply = null;
            }

            if (reply == null)
            {
                return new LoginResult { Status = LoginStatus.Unrecognised, ErrorCode = "HTTP " + response.StatusCode };
            }

            LoginResult result = new LoginResult
            {
                Status = StatusOf(Text(reply, "status")),
                ErrorCode = Text(reply, "error"),
                SecurityKey = Text(reply, "security_key"),
                ChallengeToken = Text(reply, "challenge_token"),
                IsReusedCode = reply.ContainsKey("reused_code") && true.Equals(reply["reused_code"]),
                AttemptsRemaining = Number(reply, "attempts_remaining"),
                RetryAfterSeconds = Number(reply, "retry_after")
            };

            //  A success without a key cannot be used
            if (result.Status == LoginStatus.Ok && string.IsNullOrEmpty(result.SecurityKey))
            {
                result.Status = LoginStatus.Unrecognised;
            }

            return result;
        }

        private static LoginStatus StatusOf(string status)
        {
            switch (status)
            {
                case "ok": return LoginStatus.Ok;
                case "mfa_required": return LoginStatus.MfaRequired;
                case "enrollment_required": return LoginStatus.EnrollmentRequired;
                case "invalid_credentials": return LoginStatus.InvalidCredentials;
                case "password_expired": return LoginStatus.PasswordExpired;
                case "mfa_failed": return LoginStatus.MfaFailed;
                case "challenge_expired": return LoginStatus.ChallengeExpired;
                case "locked_out": return LoginStatus.LockedOut;
                case "invalid_request": return LoginStatus.InvalidRequest;
                default: return LoginStatus.Unrecognised;
            }
        }

        private static string Text(Dictionary<string, object> reply, string name)
        {
            object value;
            return reply.TryGetValue(name, out value) && value != null ? value.ToString() : null;
        }

        private static int? Number(Dictionary<string, object> reply, string name)
        {
            object value;
            if (reply.TryGetValue(name, out value) && value is int)
            {
                return (int)value;
            }
            return null;
        }
    }
}
