namespace PaymentGatewaySwipe
{
    /// <summary>
    /// Raised once an Sybeno reader connection attempt finishes.
    /// </summary>
    public delegate void SybenoConnectionCompletedDelegate(object sender, SybenoConnectionCompletedEventArgs e);
}
