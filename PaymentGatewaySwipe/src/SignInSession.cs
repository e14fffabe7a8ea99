using System;

namespace PaymentGatewaySwipe
{
    /// <summary>
    /// When the merchant last signed in, and whether that sign-in has run out.
    /// </summary>
    public static class SignInSession
    {
        public static readonly TimeSpan Length = TimeSpan.FromHours(12);

        private static DateTime? startedUtc;

        public static DateTime? StartedUtc
        {
            get { return startedUtc; }
        }

        public static void Start(DateTime signedInUtc)
        {
            startedUtc = signedInUtc;
        }

        public static bool HasEnded(DateTime nowUtc)
        {
            return startedUtc.HasValue && nowUtc - startedUtc.Value >= Length;
        }
    }
}
