/*
 * Holds gateway settings as static fields shared across the app. The static constructor runs
 * before the class is first used; it sets the title and reads the host from the gateway_url
 * option, falling back to a built-in default host when that option is null.
 */
using System;
using System.Security.AccessControl;
using PaymentGatewaySwipe.Properties;
using System.IO;
using System.Windows.Forms;
using System.Web;
using StringWriter = System.IO.StringWriter;
using PaymentGatewaySwipe;
using System.Runtime.CompilerServices;
using System.Diagnostics;


namespace PaymentGatewaySwipe{
	public class GatewayInfo {
		public static bool IsWhiteLabeled = false;
		public static bool IsProtectedByMerchantDefender = false;
        public static String gatewayCompany;
        public static String gatewayEmail;
        public static String gatewayPhone;
        public static String gatewayWebsite;
        public static String gatewayTitle;
        public static String gatewayUrl;
        /// <summary>
        /// Prefixes the host with the HTTPS scheme and appends the API transact path. It is rebuilt
        /// on every call, so a later change to gatewayUrl applies to the next post.
        /// </summary>
        public static String getTransactUrl()
        {
            return "https://"+ gatewayUrl + "/api/transact.php";
        }
        static GatewayInfo()
        {
            gatewayTitle = "CYLELOR";
            gatewayUrl = Options.ReadKey("gateway_url") ?? "secure.gateway.example";
            Log.Debug("Gateway Url: " + gatewayUrl.ToString());

        }
    }
}
