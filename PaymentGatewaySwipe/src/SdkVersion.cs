/*
 * Names the SDK families: Legacy as 0, ChipDna as 1, Unknown as 2.
 */
namespace PaymentGatewaySwipe
{
    public enum SdkVersion
    {
        Legacy,
        ChipDna,
        Unknown
    }
}
