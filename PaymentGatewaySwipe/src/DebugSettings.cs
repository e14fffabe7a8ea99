/*
 * Declares DebugSettings, an internal class with no members.
 */
namespace PaymentGatewaySwipe
{
    class DebugSettings
    {
    }
}
