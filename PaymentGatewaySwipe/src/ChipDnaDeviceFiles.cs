/*
 * Provisions the per-user device folder from a template folder. The three server files are copied
 * over on every call, while the XML configuration is copied only when it is missing or fails to
 * parse, so an existing valid configuration is kept. Whenever an existing file can stay in place,
 * copy and read problems are collected as warning strings and returned to the caller rather than
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace PaymentGatewaySwipe
{
    // Brings the device server files from the shipped template into the user's folder.
    public static class ChipDnaDeviceFiles
    {
        private const string deviceConfigFile = "SwIPeDevice.config.xml";

        private static readonly string[] serverFiles =
        {
            "SwIPeDeviceServer.exe",
            "SwIPeDeviceServer.exe.config",
            "ChipDNA.log4net.config"
        };

        /// <summary>
        /// Returns an empty list when every step succeeded; CreateDirectory does nothing if the
        /// folder already exists.
        /// </summary>
        public static List<string> EnsureProvisioned( string templateDirectory, string userDirectory )
        {
            var warnings = new List<string>();
            Directory.CreateDirectory( userDirectory );

            foreach ( string serverFile in serverFiles )
            {
                CopyKeepingExisting( templateDirectory, userDirectory, serverFile, warnings );
            }

            // The configuration is only replaced when it is missing or damaged.
            string configPath = Path.Combine( userDirectory, deviceConfigFile );
            // No file gives false, and the later check copies it in. Unparsable XML gives true,
            // and the file is replaced. A file that cannot be read counts as valid, so it is kept
            // with a warning.
            bool isDamaged = File.Exists( configPath ) && !IsXml( configPath, warnings );
            if ( isDamaged )
            {
                warnings.Add( "Replacing " + configPath + " because it is not valid XML" );
            }

            if ( isDamaged || !File.Exists( configPath ) )
            {
                // If the copy over a damaged file fails, the damaged file stays in place and both
                // warnings are returned.
                CopyKeepingExisting( templateDirectory, userDirectory, deviceConfigFile, warnings );
            }

            return warnings;
        }

        private static void CopyKeepingExisting( string templateDirectory, string userDirectory, string fileName, List<string> warnings )
        {
            string targetPath = Path.Combine( userDirectory, fileName );
            // Overwrites the target. If copying fails while a target already exists, the failure
            // becomes a warning and the old file stays; with no target, the exception reaches the
            // caller of EnsureProvisioned.
            try
            {
                File.Copy( Path.Combine( templateDirectory, fileName ), targetPath, true );
            }
            catch ( Exception exception ) when ( File.Exists( targetPath ) )
            {
                warnings.Add( "Kept the existing " + targetPath + ", could not update it: " + exception.Message );
            }
        }

        /// <summary>
        /// Only a parse failure reports damage. Read errors report the file as valid, so an
        /// unreadable file is never replaced, and any other exception propagates.
        /// </summary>
        private static bool IsXml( string filePath, List<string> warnings )
        {
            try
            {
                new XmlDocument().Load( filePath );
                return true;
            }
            catch ( XmlException )
            {
                return false;
            }
            catch ( Exception exception ) when ( exception is IOException || exception is UnauthorizedAccessException )
            {
                warnings.Add( "Kept the existing " + filePath + ", could not read it: " + exception.Message );
                return true;
            }
        }
    }
}
