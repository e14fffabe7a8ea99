/*
 * Resolves the two locations used for the device server: a per-user folder under local application
 * data, where the files are provisioned and run, and a template folder beside the application's
 * base directory. Both end in the same folder name.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace PaymentGatewaySwipe
{
    internal class ChipDnaDirectory
    {
        private const string chipDnaDirectoryName = "Swipe Device";

        /// <summary>
        /// Only joins the paths; it does not check that the file exists.
        /// </summary>
        public static string GetPathToChipDnaFile( string fileName )
        {
            return Path.Combine( GetUserDirectory(), fileName );
        }

        public static string GetUserDirectory()
        {
            return Path.Combine
            (
                Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ),
                "Gateway Services",
                "Payment Gateway Swipe",
                chipDnaDirectoryName
            );
        }

        public static string GetTemplateDirectory()
        {
            return Path.Combine( AppDomain.CurrentDomain.BaseDirectory, chipDnaDirectoryName );
        }
    }
}
