/*
 * Declares an event-handler delegate taking a sender and ChangeLCDEventArgs, returning nothing.
 */
namespace PaymentGatewaySwipe
{
    public delegate void ChangeLCDEventHandler(object sender, ChangeLCDEventArgs e);
}
