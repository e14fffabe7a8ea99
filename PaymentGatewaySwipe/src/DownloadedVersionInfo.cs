/*
 * Value type bundling an error flag, a Version, a url, an int file size and a checksum.
 */
using System;

namespace PaymentGatewaySwipe
{
    public struct DownloadedVersionInfo
    {
        public bool error;
        public Version latestVersion;
        public String url;
        public int fileSize;
        public String checksum;
    }
}
