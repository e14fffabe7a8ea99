/*
 * Defines the transaction outcome codes and the transaction kinds; neither enum sets explicit
 * values, so members number from zero in order: Approved is 0, Auth is 0, Unknown is 3.
 */
using System.Windows.Forms;
using System.Security.Cryptography;

namespace PaymentGatewaySwipe
{
	enum TransactionResultCode
    {
        Approved,
        Declined,
        Error,
        AmountRejected,
        Terminated,
        CanceledByCustomer,
        ChipCardUnexpectedlyRemoved,
        ChipCompletionFailure,
        DuplicateOrderId,
        TmsUpdateNeeded,
        SessionExpired,
        ConfirmTransactionFailed,
        CredentialsRejected
    };

    public enum TransactionType
    {
        Auth,
        Sale,
        AddCustomer,
        Unknown
    };

}
