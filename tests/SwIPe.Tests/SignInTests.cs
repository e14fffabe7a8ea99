/*
 * Checks sign-in against the gateway fixture. It covers the path through the Authenticate window
 * into the Terminal, GatewayLogin's statuses for refusals and two-step codes, the message and
 * title built for a failure, and when the session check comes due. SignedIn is the shared entry
 * point the sale tests use: it stores the settings first, then fills the sign-in window through
 * its private fields. Private methods are reached by reflection, and Totp computes the two-step
 * codes locally from the account's secret.
 */
using System;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows.Forms;
using PaymentGatewaySwipe;
using Xunit;

namespace SwIPe.Tests
{
    [Collection("gateway")]
    public class SignInTests
    {
        private readonly GatewayStandIn gateway;

        public SignInTests(GatewayStandIn gateway)
        {
            this.gateway = gateway;
        }

        [Fact]
        public void SignInOpensTheTerminalWithTheMerchantProfile()
        {
            using (TestRegistry settings = new TestRegistry())
            using (Authenticate authenticate = SignedIn("merchant"))
            {
                Assert.NotNull(authenticate.FormSwipe);
                Assert.True(authenticate.FormSwipe.Visible);
                Assert.Equal("merchant", TerminalInfo.username);
                Assert.True(CredentialStore.HasKey);

                Assert.True(GatewayInfo.IsWhiteLabeled);
                Assert.False(GatewayInfo.IsProtectedByMerchantDefender);
                Assert.Equal("Example Payments", GatewayInfo.gatewayCompany);
                Assert.Equal("Example Gateway", GatewayInfo.gatewayTitle);
                Assert.Equal(gateway.Host, GatewayInfo.gatewayUrl);
                Assert.Equal(new[] { "Department", "Gift", "Region" }, TerminalInfo.merchantDefinedFields.Select(f => f.Name));
                Assert.Equal("checkbox", TerminalInfo.merchantDefinedFields[1].Type);
                Assert.Equal(new[] { "North", "South" }, TerminalInfo.merchantDefinedFields[2].Options);
                authenticate.FormSwipe.Dispose();
            }
        }

        [Fact]
        public void TwoStepCodeIsRetriedWithTheNewChallengeUntilAccepted()
        {
            LoginResult challenge = GatewayLogin.Start("twostep", "swipe123");
            Assert.Equal(LoginStatus.MfaRequired, challenge.Status);

            LoginResult wrong = GatewayLogin.Verify(challenge.ChallengeToken, "000000");
            Assert.Equal(LoginStatus.MfaFailed, wrong.Status);
            // One wrong code leaves two attempts and issues a new challenge token, after which the
            // old token is refused as expired even with a correct code.
            Assert.Equal(2, wrong.AttemptsRemaining);
            Assert.NotEqual(challenge.ChallengeToken, wrong.ChallengeToken);
            Assert.Equal(LoginStatus.ChallengeExpired, GatewayLogin.Verify(challenge.ChallengeToken, Totp("JBSWY3DPEHPK3PXP")).Status);

            // The code is computed once and kept, so the last attempt reuses a code the gateway
            // has already accepted and must be flagged IsReusedCode.
            string code = Totp("JBSWY3DPEHPK3PXP");
            LoginResult fresh = GatewayLogin.Start("twostep", "swipe123");
            LoginResult accepted = GatewayLogin.Verify(fresh.ChallengeToken, code);
            Assert.Equal(LoginStatus.Ok, accepted.Status);
            Assert.Equal("2Fz8v9QpWm4Lk7Rt3Yx6Nc1Bd5Hg0Ja8", accepted.SecurityKey);

            LoginResult again = GatewayLogin.Verify(GatewayLogin.Start("twostep", "swipe123").ChallengeToken, code);
            Assert.Equal(LoginStatus.MfaFailed, again.Status);
            Assert.True(again.IsReusedCode);
        }

        [Fact]
        public void ReauthenticationKeepsTheSameTerminal()
        {
            using (TestRegistry settings = new TestRegistry())
            using (Authenticate first = SignedIn("merchant"))
            {
                Terminal terminal = first.FormSwipe;
                // The timer fills only a visible sign-in window other than the first one, the
                // window Reauthenticate opens; it is disposed once Reauthenticate returns.
                Timer answer = FillSignIn("merchant", "swipe123", f => f != first);
                bool signedIn = Authenticate.Reauthenticate(terminal);
                answer.Dispose();

                Assert.True(signedIn);
                Assert.True(terminal.authPopUpSuccess);
                // The shared Terminal.authPopUp flag must be back at false, and the same Terminal
                // must stay attached to the first window.
                Assert.False(Terminal.authPopUp);
                Assert.Same(terminal, first.FormSwipe);
                terminal.Dispose();
            }
        }

        [Fact]
        public void EachRefusalGetsItsOwnStatusAndMessage()
        {
            Assert.Equal(LoginStatus.InvalidCredentials, GatewayLogin.Start("merchant", "wrong").Status);
            Assert.Equal(LoginStatus.PasswordExpired, GatewayLogin.Start("expired", "swipe123").Status);
            Assert.Equal(LoginStatus.EnrollmentRequired, GatewayLogin.Start("unenrolled", "swipe123").Status);
            Assert.Equal(LoginStatus.InvalidRequest, GatewayLogin.Start("", "").Status);

            LoginResult locked = null;
            // Six wrong passwords in a row lock the account. From then on even the right password
            // is refused, and the retry delay stays within five minutes.
            for (int i = 0; i < 6; i++)
            {
                locked = GatewayLogin.Start("lockme", "wrong");
            }
            Assert.Equal(LoginStatus.LockedOut, locked.Status);
            Assert.InRange(locked.RetryAfterSeconds.Value, 1, 300);
            Assert.Equal(LoginStatus.LockedOut, GatewayLogin.Start("lockme", "swipe123").Status);

            string title = "Sign In Failed";
            Assert.Equal("Too many failed sign-in attempts. Please try again in 5 minutes.", Describe(locked, ref title));
            Assert.Equal("Sign In Failed", title);

            string savedUrl = GatewayInfo.gatewayUrl;
            // An unreachable address, port 1 on this machine, makes Start fail with NetworkError.
            // The saved address is put back before any assertion, so a failure can't leave later
            // tests using it.
            GatewayInfo.gatewayUrl = "localhost:1";
            LoginResult unreachable = GatewayLogin.Start("merchant", "swipe123");
            GatewayInfo.gatewayUrl = savedUrl;
            Assert.Equal(LoginStatus.NetworkError, unreachable.Status);
            Describe(unreachable, ref title);
            Assert.Equal("Connection Error", title);
        }

        [Fact]
        public void ProfileFailureIsDescribedUnlessTheGatewayAnsweredOk()
        {
            string title = "Sign In Failed";
            // Only a 200 answer gives no message. A 500 answer gets a message naming the status
            // and keeps the title, while a response built with false and no status switches the
            // title to Connection Error.
            Assert.Null(ProfileFetchFailure.Describe(new GatewayHttpResponse(true, 200, "<x/>"), ref title));
            Assert.Contains("HTTP 500", ProfileFetchFailure.Describe(new GatewayHttpResponse(true, 500, ""), ref title));
            Assert.Equal("Sign In Failed", title);
            Assert.NotNull(ProfileFetchFailure.Describe(new GatewayHttpResponse(false, 0, null), ref title));
            Assert.Equal("Connection Error", title);
        }

        [Fact]
        public void SessionEndsOnlyAfterItsLengthAndWhenNothingIsInProgress()
        {
            DateTime signedIn = new DateTime(2026, 1, 1, 8, 0, 0, DateTimeKind.Utc);
            SignInSession.Start(signedIn);
            // With the session started at a fixed time, the check is not due one second before
            // Length has passed, is due exactly at Length, and is held back while a card sale is
            // in progress.
            Assert.False(Terminal.IsSessionCheckDue(signedIn + SignInSession.Length - TimeSpan.FromSeconds(1), SessionActivity.None));
            Assert.True(Terminal.IsSessionCheckDue(signedIn + SignInSession.Length, SessionActivity.None));
            Assert.False(Terminal.IsSessionCheckDue(signedIn + SignInSession.Length, SessionActivity.CardInSale));
            // Restarts the shared session at the current time, so later code doesn't find it long
            // expired.
            SignInSession.Start(DateTime.UtcNow);
        }

        private static string Describe(LoginResult result, ref string title)
        {
            // Calls the private Authenticate.DescribeFailure. With reflection a ref argument comes
            // back through the arguments array, so the title, which may have changed, is copied
            // out of arguments[1].
            object[] arguments = { result, title };
            string message = (string)typeof(Authenticate).GetMethod("DescribeFailure", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, arguments);
            title = (string)arguments[1];
            return message;
        }

        //  Signs in through the sign-in window as the merchant would, with the settings already stored
        internal static Authenticate SignedIn(string username, string typeOfTransaction = "Sale")
        {
            foreach (string key in new[] { "user_name", "nickname", "number_of_receipts", "check_ESign", "check_mdf", "check_order_info", "require_level_2_fields", "check_accept_emv" })
            {
                // check_accept_emv and require_level_2_fields get "False", the other check_ keys
                // get "Unchecked", and the rest get "1"; nickname, for example, becomes "1".
                Options.WriteKey(key, key == "check_accept_emv" || key == "require_level_2_fields" ? "False" : key.StartsWith("check_") ? "Unchecked" : "1");
            }
            Options.WriteKey("type_of_trans", typeOfTransaction);
            // Each installed printer overwrites the one before, leaving the last as the default;
            // with no printers installed, nothing is written.
            foreach (string printer in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
            {
                Options.WriteKey("default_printer", printer);
            }
            Authenticate authenticate = new Authenticate();
            authenticate.Show();
            StartTests.Field<TextBox>(authenticate, "textUsername").Text = username;
            StartTests.Field<MaskedTextBox>(authenticate, "textPassword").Text = "swipe123";
            // Callers use FormSwipe as soon as this returns, so the click is expected to complete
            // sign-in before it returns.
            StartTests.Field<Button>(authenticate, "OK").PerformClick();
            return authenticate;
        }

        private static Timer FillSignIn(string username, string password, Func<Form, bool> which)
        {
            // Polls every 100 ms for a visible sign-in window that which accepts, fills it and
            // stops, so only one window is answered; the caller disposes the returned timer.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Authenticate window = Application.OpenForms.OfType<Authenticate>().FirstOrDefault(f => f.Visible && which(f));
                if (window != null)
                {
                    timer.Stop();
                    StartTests.Field<TextBox>(window, "textUsername").Text = username;
                    StartTests.Field<MaskedTextBox>(window, "textPassword").Text = password;
                    StartTests.Field<Button>(window, "OK").PerformClick();
                }
            };
            timer.Start();
            return timer;
        }

        private static string Totp(string base32Secret)
        {
            // Each base32 character holds 5 bits, so a 16-character secret gives 16 * 5 / 8 = 10
            // key bytes; trailing bits that don't fill a whole byte are dropped.
            byte[] key = new byte[base32Secret.Length * 5 / 8];
            for (int bit = 0; bit < key.Length * 8; bit++)
            {
                int value = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567".IndexOf(base32Secret[bit / 5]);
                // Bit n of the key is bit 4 - n % 5 of character n / 5, written at bit 7 - n % 8
                // of byte n / 8. For n = 7, that is bit 2 of the second character going into the
                // lowest bit of the first byte.
                key[bit / 8] |= (byte)(((value >> (4 - bit % 5)) & 1) << (7 - bit % 8));
            }
            // The 30-second step count is a 64-bit number hashed in big-endian order:
            // HostToNetworkOrder reverses it on a little-endian machine before GetBytes lays it
            // out.
            byte[] counter = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30));
            byte[] hash = new HMACSHA1(key).ComputeHash(counter);
            // The low four bits of the last hash byte give an offset from 0 to 15, so the four
            // bytes read always stay inside the 20-byte SHA-1 hash.
            int offset = hash[hash.Length - 1] & 0x0F;
            // Masking the top bit keeps the 31-bit value positive.
            int binary = ((hash[offset] & 0x7F) << 24) | (hash[offset + 1] << 16) | (hash[offset + 2] << 8) | hash[offset + 3];
            // Six digits are taken, and D6 keeps leading zeros, so a remainder of 42 gives
            // "000042".
            return (binary % 1000000).ToString("D6");
        }
    }
}
