namespace PaymentGatewaySwipe
{
    public class GatewayHttpResponse
    {
        public GatewayHttpResponse(bool reached, int statusCode, string body)
        {
            Reached = reached;
            StatusCode = statusCode;
            // Null becomes empty so callers can read Body without checking.
            Body = body ?? string.Empty;
        }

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
        /// <summary>
        /// Null when the gateway did not say how many attempts are left.
        /// </summary>
        public int? AttemptsRemaining { get; internal set; }
        /// <summary>
        /// Null when the gateway gave no wait time.
        /// </summary>
        public int? RetryAfterSeconds { get; internal set; }
    }
}
