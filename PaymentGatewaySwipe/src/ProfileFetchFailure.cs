namespace PaymentGatewaySwipe
{
    /// <summary>
    /// Why a profile request after sign-in cannot be used, in the merchant's words.
    /// </summary>
    public static class ProfileFetchFailure
    {
        //  Null when the gateway answered with HTTP 200
        public static string Describe(GatewayHttpResponse response, ref string messageTitle)
        {
            if (!response.Reached)
            {
                messageTitle = "Connection Error";
                return "Please check your internet connection or network settings and try again.If you continue to receive this message, please contact your IT Administrator.";
            }

            if (response.StatusCode != 200)
            {
                return "The gateway could not load your merchant profile (HTTP " + response.StatusCode + "). Please try again. If you continue to receive this message, please contact customer service.";
            }

            return null;
        }
    }
}
