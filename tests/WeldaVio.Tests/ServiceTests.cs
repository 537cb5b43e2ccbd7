using System;
using System.Linq;
using WeldaVio.Core;
using WeldaVio.Exceptions;
using WeldaVio.GarveTec_API;
using WeldaVio.Helpers;
using Xunit;

namespace WeldaVio.Tests
{
    /// <summary>The jobs of WeldaVioService that 001's windows call, against the stand-in.</summary>
    [Collection("Service")]
    public class ServiceTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the service is fetched again every time.
        /// </summary>
        private readonly WeldaVioService _service = TestService.Create();

        private void SignIn()
        {
            Assert.True(_service.Login("tester", "tester-password", false));
            // Created only when missing, because earlier tests in the collection may already have
            // made it.
            if (!_service.IsProfileAvailable("en-GB"))
                _service.CreateProfile("en-GB");
            _service.ChangeProfile("en-GB");
        }

        [Fact]
        public void SignInRaisesLoggedInWithTheUserWhoseLicenceIsNotGranted()
        {
            UserEventArgs loggedIn = null;
            EventHandler<UserEventArgs> handler = (sender, e) => loggedIn = e;
            _service.LoggedIn += handler;
            try
            {
                Assert.False(_service.Login("tester", "wrong", false));
                // A failed sign-in must not raise LoggedIn.
                Assert.Null(loggedIn);

                Assert.True(_service.Login("tester", "tester-password", false));
                Assert.Equal("tester", loggedIn.UserInfo.Username);
                // The test user's licence is reported as expired.
                Assert.True(loggedIn.UserInfo.AWLicenseInfo.Expired);
                Assert.True(_service.IsLoggedIn);
            }
            finally
            {
                // Removed in finally so later tests on the same service do not write to this
                // handler.
                _service.LoggedIn -= handler;
            }
        }

        [Fact]
        public void ThirdPartySignInPageSignsInTheUserWhoseLicenceIsNotGranted()
        {
            // The page the embedded browser ends on, fetched as the browser would.
            var page = new System.Net.WebClient().DownloadString(_service.GetThirdPartyLoginUrl(ThirdPartyLoginProvider.Google));
            UserEventArgs loggedIn = null;
            EventHandler<UserEventArgs> handler = (sender, e) => loggedIn = e;
            _service.LoggedIn += handler;
            try
            {
                // The page body is URL-escaped JSON, so it is unescaped before parsing.
                Assert.True(_service.LoginFromThirdPartyServices(Newtonsoft.Json.Linq.JObject.Parse(Uri.UnescapeDataString(page))));
                Assert.Equal("tester", loggedIn.UserInfo.Username);
                Assert.True(loggedIn.UserInfo.AWLicenseInfo.Expired);
            }
            finally
            {
                _service.LoggedIn -= handler;
            }
        }

        [Fact]
        public void SessionTheServiceEndedSignsOutBeforeTellingWhy()
        {
            SignIn();
            var events = new System.Collections.Generic.List<string>();
            EventHandler<EventArgs> loggedOut = (sender, e) => events.Add("LoggedOut");
            EventHandler<EventArgs> invalid = (sender, e) => events.Add("InvalidSessionIdError");
            _service.LoggedOut += loggedOut;
            _service.InvalidSessionIdError += invalid;
            try
            {
                // The service ends the session, which the program still holds and cannot extend.
                _service.ApiRequests.Logout();
                Assert.Throws<InvalidSessionIdException>(() => _service.GetOCRRequests());
            }
            finally
            {
                _service.LoggedOut -= loggedOut;
                _service.InvalidSessionIdError -= invalid;
            }

            // The order matters: sign-out happens before the reason is reported.
            Assert.Equal(new[] { "LoggedOut", "InvalidSessionIdError" }, events);
            // The session id is cleared to an empty string, not null.
            Assert.Equal("", ConfigurationManager.Configuration.SessionId);
            Assert.IsType<EmptyUserInfo>(_service.UserInfo);
        }

        [Fact]
        public void LogoutRaisesLoggedOutAndAutoLoginThenFindsNoSession()
        {
            SignIn();
            bool loggedOut = false;
            EventHandler<EventArgs> handler = (sender, e) => loggedOut = true;
            _service.LoggedOut += handler;
            _service.Logout();
            _service.LoggedOut -= handler;

            Assert.True(loggedOut);
            Assert.False(_service.IsLoggedIn);
            Assert.Equal("", ConfigurationManager.Configuration.SessionId);
            // With no stored session, AutoLogin must fail.
            Assert.False(_service.AutoLogin());
        }

        [Fact]
        public void AutoLoginUsesAStoredSessionTheServiceAcceptsAndClearsOneItRefuses()
        {
            SignIn();
            Assert.True(_service.AutoLogin());

            // A session id the service refuses.
            ConfigurationManager.Configuration.SessionId = "expired-session";
            Assert.False(_service.AutoLogin());
            Assert.Equal("", ConfigurationManager.Configuration.SessionId);
            Assert.False(_service.IsLoggedIn);
        }

        [Fact]
        public void ProfileChangeRaisesProfileChanged()
        {
            SignIn();
            _service.CreateProfile("da-DK");
            bool changed = false;
            EventHandler<EventArgs> handler = (sender, e) => changed = true;
            _service.ProfileChanged += handler;
            _service.ChangeProfile("da-DK");
            _service.ProfileChanged -= handler;

            Assert.True(changed);
            // Changing the profile also sets the application culture and the prediction language.
            Assert.Equal("da-DK", _service.ApplicationCulture);
            Assert.Equal("da-DK", _service.Profile.WordPredictionsLanguage);
        }

        [Fact]
        public void ToggleChangesTheProfileAndTheServiceKeepsIt()
        {
            SignIn();
            bool before = _service.Profile.ReadSentences;

            _service.ToggleReadSentences();
            _service.SetProsodyRate(150);

            Assert.Equal(!before, _service.Profile.ReadSentences);
            // The change must reach the service as well as the local profile and the stored
            // configuration.
            Assert.Equal(!before, _service.ApiRequests.GetProfile("en-GB").ReadSentences);
            Assert.Equal(150, _service.ApiRequests.GetProfile("en-GB").ProsodyRate);
            Assert.Equal(150, ConfigurationManager.Configuration.Profiles["en-GB"].ProsodyRate);
        }

        [Fact]
        public void LookupAndSpeechUseTheProfilesLanguageAndVoice()
        {
            SignIn();
            _service.SetReaderVoice("en_gb_brian");

            Assert.EndsWith("/dictionary/page/en-GB/house", _service.DictionaryLookup("house").ToString());
            using (var result = (UriTTSResult)_service.Synthesize("Good morning"))
                Assert.Equal(2, result.Marks.Count);
        }

        [Fact]
        public void ConnectionCheckKeepsItsAnswerAndAChangeRaisesItsEvent()
        {
            int raised = 0;
            EventHandler<EventArgs> handler = (sender, e) => raised++;
            _service.InternetConnectionStatusChanged += handler;
            var proxy = System.Net.WebRequest.DefaultWebProxy;
            // Port 0 lets the system pick a free port. Once the listener is stopped, nothing
            // listens there, so the proxy makes the check fail.
            var closed = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            closed.Start();
            System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy("http://127.0.0.1:" + ((System.Net.IPEndPoint)closed.LocalEndpoint).Port);
            closed.Stop();
            try
            {
                // Starting without a connection.
                Assert.False(_service.GetInternetConnectionStatus());
            }
            finally
            {
                // Restored in finally so Reconnect and later tests have a working proxy.
                System.Net.WebRequest.DefaultWebProxy = proxy;
            }
            _service.UpdateInternetConnectionStatus(false);
            Assert.False(_service.HasInternetConnection);
            _service.Reconnect();
            _service.InternetConnectionStatusChanged -= handler;

            Assert.Equal(2, raised);
            Assert.True(_service.HasInternetConnection);
        }

        [Fact]
        public void OcrRequestsAreFetchedIntoTheUser()
        {
            SignIn();
            bool fetched = false;
            EventHandler<EventArgs> handler = (sender, e) => fetched = true;
            _service.OCRRequestsFetched += handler;
            _service.GetOCRRequests();
            _service.OCRRequestsFetched -= handler;

            Assert.True(fetched);
            // The three requests come from the service.
            Assert.Equal(3, _service.UserInfo.OCRRequests.Total);
        }

        [Fact]
        public void PredictionsForTheTextBeforeTheCaretUseTheProfilesErrorTypes()
        {
            SignIn();

            var result = _service.GetPredictions("I like fo");

            Assert.Equal("I like fo", result.Text);
            Assert.Contains(result.SpeechModelPredictions, p => p.Word == "phone" && p.IsSpellCorrected);

            // "Context independent" asks for the word being typed alone.
            _service.ToggleWordPredictionContextIndependent();
            try
            {
                // Only the word being typed, "fo", is sent.
                Assert.Equal("fo", _service.GetPredictions("I like fo").Text);
            }
            finally
            {
                // Toggled back because the profile is shared with later tests.
                _service.ToggleWordPredictionContextIndependent();
            }
        }

        [Fact]
        public void LettersAreReadInTheProfilesWhoseVoicesHaveLetterSounds()
        {
            Assert.Equal(new[] { "en-GB" }, _service.ReadLetterLanguages);
        }

        [Fact]
        public void TypingFinishesWordsAndSentences()
        {
            var buffer = new TypingBuffer();
            Assert.Equal(TypingBoundary.None, buffer.Type('H'));
            buffer.Type('i');
            // A space after letters finishes a word, and the word is "Hi".
            Assert.Equal(TypingBoundary.Word, buffer.Type(' '));
            Assert.Equal("Hi", buffer.LastWord);
            foreach (var c in "thes") buffer.Type(c);
            // The backspace removes the "s", so the word is "the".
            buffer.Type('\b');
            Assert.Equal(TypingBoundary.Sentence, buffer.Type('.'));
            Assert.Equal("the", buffer.LastWord);
            // A space right after a sentence end is no new boundary.
            Assert.Equal(TypingBoundary.None, buffer.Type(' '));
            // A "." with no word typed since the last boundary finishes nothing.
            Assert.Equal(TypingBoundary.None, buffer.Type('.'));
        }
    }
}
