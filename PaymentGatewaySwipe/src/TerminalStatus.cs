/*
 * Single-member enum; ReceivedAmount is its only value, numbered 0.
 */
using System.Windows.Forms;

namespace PaymentGatewaySwipe
{
    enum TerminalStatus
    {
        ReceivedAmount
    }
}
