/*
 * Declares a delegate type that takes no arguments and returns nothing.
 */
namespace PaymentGatewaySwipe
{
    public delegate void CancelButtonClickedEventHandler();
}
