using System;
using System.IO;
using PaymentGatewaySwipe;
using Xunit;

namespace SwIPe.Tests
{
    public class SwipeListenerTests : IDisposable
    {
        private readonly string card = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".card");

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("SWIPE_STANDIN_DEVICES", null);
            Environment.SetEnvironmentVariable("SWIPE_STANDIN_CARD", null);
            File.Delete(card);
        }

        [Fact]
        public void GotSwipeCarriesTheTracksOfThePlainReader()
        {
            using (SwipeListener listener = Listening("0801:0002"))
            {
                bool swiped = false;
                listener.GotSwipe += (s, e) => swiped = true;
                File.WriteAllText(card, "%B4111111111111111^DOE/JOHN^3012101000000000000000000?\n;4111111111111111=30121010000000000000?\n");
                Assert.True(SaleTests.Pump(() => swiped));
                Assert.True(listener.LastSwipeValid);
                Assert.Equal(";4111111111111111=30121010000000000000?", listener.LastSwipeData["track_2"]);
            }
        }

        [Fact]
        public void EncryptingMagtekReaderGivesMagneSafeFields()
        {
            using (SwipeListener listener = Listening("0801:0011"))
            {
                bool swiped = false;
                listener.GotSwipe += (s, e) => swiped = true;
                File.WriteAllText(card, "%B4111111111111111^DOE/JOHN^3012101000000000000000000?\n;4111111111111111=30121010000000000000?\n");
                Assert.True(SaleTests.Pump(() => swiped));
                Assert.True(listener.LastSwipeValid);
                Assert.Equal(new[] { "magnesafe_magneprint", "magnesafe_magneprint_status", "magnesafe_ksn", "magnesafe_track_1", "magnesafe_track_2", "magnesafe_track_3" }, listener.LastSwipeData.Keys);
                Assert.DoesNotContain("4111", listener.LastSwipeData["magnesafe_track_2"]);
            }
        }

        [Fact]
        public void SecureMagDataEventGivesEncryptedTracks()
        {
            using (SwipeListener listener = Listening("0ACD:2010"))
            {
                bool swiped = false;
                listener.GotSwipe += (s, e) => swiped = true;
                File.WriteAllText(card, "%B4111111111111111^DOE/JOHN^3012101000000000000000000?\n;4111111111111111=30121010000000000000?\n");
                Assert.True(SaleTests.Pump(() => swiped));
                Assert.True(listener.LastSwipeValid);
                Assert.Equal(20, listener.LastSwipeData["encrypted_ksn"].Length);
                Assert.Equal(96, listener.LastSwipeData["encrypted_track_2"].Length);
                Assert.DoesNotContain("4111", listener.LastSwipeData["encrypted_track_2"]);
                Assert.Equal("", listener.LastSwipeData["encrypted_track_3"]);
            }
        }

        private SwipeListener Listening(string devices)
        {
            Environment.SetEnvironmentVariable("SWIPE_STANDIN_DEVICES", devices);
            Environment.SetEnvironmentVariable("SWIPE_STANDIN_CARD", card);
            return new SwipeListener();
        }
    }
}
