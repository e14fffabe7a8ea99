namespace EVTAVIA
{
    /// <summary>
    /// Prompt IDs passed to the terminal to pick a message. Values are fixed by the terminal's
    /// prompt table, so they must not be renumbered.
    /// </summary>
    class RBATextPrompt
    {
        /// <summary>
        /// Card was read OK, but the issuer rejectd the transaction
        /// </summary>
        public const short CARD_NOT_ACCEPTED = 25;

        /// <summary>
        /// Display "Insert Card" message
        /// 
        /// </summary>
        public const short INSERT_CARD = 100;

        /// <summary>
        /// Display "Insert into Chip Reader" message
        /// </summary>
        public const short INSERT_INTO_CHIP_READER = 306;

        /// <summary>
        /// Display fallback "Remove Card" message
        /// </summary>
        public const short FALLBACK_REMOVE_CARD = 375;
    }
}
