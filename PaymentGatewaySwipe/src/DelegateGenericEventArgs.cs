/*
 * Declares two callbacks: one takes DownloadInstallerInfo, the other DownloadedVersionInfo and
 * returns bool.
 */
namespace PaymentGatewaySwipe
{
    public delegate void DelegateDownloadInstallerFinished(DownloadInstallerInfo info);
    public delegate bool DelegateUpdateFinished(DownloadedVersionInfo versionInfo);
}
