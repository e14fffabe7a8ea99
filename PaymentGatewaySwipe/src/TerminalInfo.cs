using System;
using System.Collections.Generic;

namespace PaymentGatewaySwipe
{
    /// <summary>
    /// Who is signed in, and the merchant defined fields of the signed-in merchant's profile.
    /// </summary>
    public static class TerminalInfo
    {
        public static string username;
        public static string password;
        public static List<MerchantDefinedField> merchantDefinedFields;
    }
}
