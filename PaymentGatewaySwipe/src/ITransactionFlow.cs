/*
 * Transaction-flow contract: amount notice, restart, and device registration returning a string
 * dictionary.
 */
using System.Collections.Generic;

namespace PaymentGatewaySwipe
{
    interface ITransactionFlow
    {
        void NotifyAmountIsAvailable();
        void RestartTransactionFlow();
        Dictionary<string, string> RegisterDevices();
    }
}
