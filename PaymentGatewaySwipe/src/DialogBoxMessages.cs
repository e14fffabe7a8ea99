namespace PaymentGatewaySwipe
{
    public static class DialogBoxMessages
    {
        //  90 seconds reads "2 minutes"; under a minute the seconds are given
        public static string FormatLockedOutMessage(int retryAfterSeconds)
        {
            string wait = retryAfterSeconds < 60
                ? retryAfterSeconds + (retryAfterSeconds == 1 ? " second" : " seconds")
                : ((retryAfterSeconds + 59) / 60) + ((retryAfterSeconds + 59) / 60 == 1 ? " minute" : " minutes");

            return "Too many failed sign-in attempts. Please try again in " + wait + ".";
        }
    }
}
