/*
 * Checks static rules without any reader: display text built from message names, the status
 * message for each connection state, which track data is valid for each kind of reader, receipt
 * contents, and the POST body for a transaction. TransactionInfo values are static and shared
 * between tests, so each test sets what it reads, and the last one clears OrderInformation when it
 * is done.
 */
using System.Collections.Generic;
using System.Web;
using PaymentGatewaySwipe;
using Xunit;

namespace SwIPe.Tests
{
    public class DeviceRulesTests
    {
        [Fact]
        public void DisplayMessagesAreTheNamesInWords()
        {
            // FormatString splits the enum name into words: InsertChipCard becomes "Insert Chip
            // Card".
            Assert.Equal("Insert Chip Card", Device.FormatString(LCDTextMessage.InsertChipCard.ToString()));
            Assert.Equal("Declined", Device.FormatString(LCDTextMessage.Declined.ToString()));
        }

        [Fact]
        public void DisplayAsksForACardOnlyWhenAUsableReaderIsThere()
        {
            Assert.Equal(LCDTextMessage.SwipeCard, Terminal.StatusMessage(DeviceManager.Status.Connected, false));
            // The second argument picks key-in, so a connected reader asks for a keyed card
            // instead of a swipe.
            Assert.Equal(LCDTextMessage.KeyInCard, Terminal.StatusMessage(DeviceManager.Status.Connected, true));
            Assert.Equal(LCDTextMessage.InvalidDevice, Terminal.StatusMessage(DeviceManager.Status.InvalidDevice, false));
            Assert.Equal(LCDTextMessage.ReaderNotFound, Terminal.StatusMessage(DeviceManager.Status.Disconnected, false));
        }

        [Fact]
        public void TrackDataIsCheckedForTheKindOfReaderThatSentIt()
        {
            // MagneSafe data with an empty track 1 is rejected even though the KSN and track 2 are
            // there; encrypted data alone passes.
            Assert.False(DeviceManager.validateTrackData(new Dictionary<string, string> { { "magnesafe_ksn", "K" }, { "magnesafe_track_1", "" }, { "magnesafe_track_2", "T2" } }));
            Assert.True(DeviceManager.validateTrackData(new Dictionary<string, string> { { "encrypted_data", "E" } }));
            Assert.True(DeviceManager.validateTrackData(new Dictionary<string, string> { { "encrypted_ksn", "K" }, { "encrypted_track_1", "1" }, { "encrypted_track_2", "2" } }));
            // Plain track data with an empty track 2 is rejected.
            Assert.False(DeviceManager.validateTrackData(new Dictionary<string, string> { { "track_1", "%B4" }, { "track_2", "" } }));
        }

        [Fact]
        public void ReceiptHoldsWhatTheTransactionGave()
        {
            using (new TestRegistry())
            {
                Options.WriteKey("nickname", "Front desk");
                Options.WriteKey("type_of_trans", "Sale");
                TransactionInfo.transAmount = "9.99";
                // Parsed from a query string like the gateway's reply; the receipt takes the auth
                // code and response text from it.
                TransactionInfo.responseTokens = HttpUtility.ParseQueryString("response=1&responsetext=SUCCESS&authcode=A1B2C3&transactionid=10000007");
                string receipt = Terminal.ReceiptText("10000007");
                foreach (string line in new[] { GatewayInfo.gatewayTitle, "Front desk", "Sale", "Amount: 9.99", "Transaction ID: 10000007", "Auth code: A1B2C3", "SUCCESS" })
                {
                    Assert.Contains(line, receipt);
                }
            }
        }

        [Fact]
        public void TransactPostCarriesTypeAmountCardAndOrder()
        {
            TransactionInfo.transAmount = "9.99";
            TransactionInfo.OrderInformation = "&order_id=A1";
            Dictionary<string, string> card = new Dictionary<string, string> { { "track_2", ";4111=30?" } };

            TransactionInfo.typeOfTrans = "authorization only";
            string auth = TransactionInfo.getTransactPost(card);
            // Values are URL-encoded with lowercase hex, so ";4111=30?" becomes "%3b4111%3d30%3f";
            // OrderInformation is appended as given, after the card field.
            Assert.Contains("&type=auth&amount=9.99&track_2=%3b4111%3d30%3f&order_id=A1", auth);
            Assert.StartsWith("swipe_token=true&security_key=", auth);

            // For add customer the post carries customer_vault in place of a type, and no amount.
            TransactionInfo.typeOfTrans = "add customer";
            string addCustomer = TransactionInfo.getTransactPost(card);
            Assert.Contains("&customer_vault=add_customer&track_2=", addCustomer);
            Assert.DoesNotContain("amount=", addCustomer);
            // Cleared because the static value would otherwise be carried into later tests.
            TransactionInfo.OrderInformation = "";
        }
    }
}
