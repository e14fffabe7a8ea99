/*
 * Checks what SwipeListener reports for one swipe under four device listings. Swiped lists a
 * single device, writes the card text to the file named in SWIPE_STANDIN_CARD, pumps messages
 * until GotSwipe fires, and returns the listener's last swipe data. The tests check which fields
 * each listing yields, and that the encrypted fields don't carry the card number in plain text.
 */
using System;
using System.Collections.Generic;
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
            Dictionary<string, string> swipe = Swiped("0801:0002");
            Assert.Equal(";4111111111111111=30121010000000000000?", swipe["track_2"]);
        }

        [Fact]
        public void EncryptingMagtekReaderGivesMagneSafeFields()
        {
            Dictionary<string, string> swipe = Swiped("0801:0011");
            // The keys are compared in order, so both the six names and their order matter.
            Assert.Equal(new[] { "magnesafe_magneprint", "magnesafe_magneprint_status", "magnesafe_ksn", "magnesafe_track_1", "magnesafe_track_2", "magnesafe_track_3" }, swipe.Keys);
            Assert.DoesNotContain("4111", swipe["magnesafe_track_2"]);
        }

        [Fact]
        public void SecureMagDataEventGivesEncryptedTracks()
        {
            Dictionary<string, string> swipe = Swiped("0ACD:2010");
            Assert.Equal(20, swipe["encrypted_ksn"].Length);
            Assert.Equal(96, swipe["encrypted_track_2"].Length);
            Assert.DoesNotContain("4111", swipe["encrypted_track_2"]);
            // The card text has only two tracks, so track 3 comes back empty.
            Assert.Equal("", swipe["encrypted_track_3"]);
        }

        [Fact]
        public void SecureKeyGivesEncryptedTracksToo()
        {
            Assert.Equal(96, Swiped("0ACD:2020")["encrypted_track_2"].Length);
        }

        //  A card swiped on the listed reader, as a program using SwipeListener gets it
        private Dictionary<string, string> Swiped(string devices)
        {
            Environment.SetEnvironmentVariable("SWIPE_STANDIN_DEVICES", devices);
            Environment.SetEnvironmentVariable("SWIPE_STANDIN_CARD", card);
            // The returned dictionary is still used after the listener is disposed.
            using (SwipeListener listener = new SwipeListener())
            {
                bool swiped = false;
                listener.GotSwipe += (s, e) => swiped = true;
                File.WriteAllText(card, "%B4111111111111111^DOE/JOHN^3012101000000000000000000?\n;4111111111111111=30121010000000000000?\n");
                // Fails after Pump's 20-second limit if no swipe arrives.
                Assert.True(SaleTests.Pump(() => swiped));
                Assert.True(listener.LastSwipeValid);
                return listener.LastSwipeData;
            }
        }
    }
}
