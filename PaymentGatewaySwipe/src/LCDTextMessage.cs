/*
 * Names the display text messages; members number implicitly from zero, SwipeCard as 0 through
 * CaptureError as 19, so reordering changes each member's integer value.
 */
using System.Windows.Forms;

namespace PaymentGatewaySwipe
{
    public enum LCDTextMessage
    {
        SwipeCard,
        KeyInCard,
        InsertChipCard,
        CardReadError,
        WaitingForUser,
        AmountRejected,
        SaleCancelled,
        CardRemoved,
        Approved,
        Declined,
        ReaderNotFound,
        GatewayError,
        CustomerAdded,
        ConnectionError,
        SaleError,
        ConfigurationError,
        InvalidDevice,
        PleaseWait,
        SessionExpired,
        CaptureError
    }
}
