/*
 * Value type of an error flag and a path; defaults are false and null.
 */
using System;

namespace PaymentGatewaySwipe
{
    public struct DownloadInstallerInfo
    {
        public bool error;
        public String path;
    }
}
