namespace PaymentGatewaySwipe
{
    /// <summary>
    /// Bitmask of activities that are in progress.
    /// </summary>
    [System.Flags]
    public enum SessionActivity
    {
        /// <summary>
        /// Each value is one bit, so several activities can be combined with | and tested with
        /// HasFlag or &amp;. New members need the next unused bit.
        /// </summary>
        None              = 0,   // Nothing in progress
        Dialog            = 1 << 0,   // Message box open
        TypingAmount      = 1 << 1,   // Operator is keying in a sale amount
        CardAwaitingAmount = 1 << 2,  // Card presented but no amount entered yet
        CardInSale        = 1 << 3,   // Card present and sale in progress
        ReaderTransaction = 1 << 4    // Reader transaction in progress
    }
}
