/*
 * Two reasons a device connection is reported: newly connected, or already present at
 * initialisation.
 */
using System.Collections.Concurrent;
using System.Management;
using PaymentGatewaySwipe.ChipDna;
using System.Windows.Forms;

namespace PaymentGatewaySwipe
{
    internal enum PhysicalConnectionReason
    {
        NewlyConnected,
        AlreadyConnectedAtInit
    }
}
