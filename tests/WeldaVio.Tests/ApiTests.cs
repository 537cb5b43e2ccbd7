using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using WeldaVio.Core;
using WeldaVio.GarveTec_API;
using WeldaVio.Helpers;
using WeldaVio.OfflineContent;
using WeldaVio.TTS;
using Xunit;

namespace WeldaVio.Tests
{
    /// <summary>
    /// The jobs that go through the web service, called as the program calls ApiRequests, against
    /// the stand-in.
    /// </summary>
    [Collection("Service")]
    public class ApiTests
    {
        /// <summary>
        /// Tests in the Service collection run one at a time under xUnit, which matters because
        /// they share the static ConfigurationManager session and TestService.Server.
        /// </summary>
        private readonly ApiRequests _api = TestService.Create().ApiRequests;

        [Fact]
        public void SignInParsesTheUserWhoseLicenceIsNotValidAndRefusesAWrongPassword()
        {
            var user = TestService.Login();

            Assert.Equal("Test User", user.Name);
            Assert.Equal("tester@example.org", user.Email);
            Assert.True(user.AWLicenseInfo.Expired);
            Assert.True(user.AWLicenseInfo.Expires < DateTime.Now);
            Assert.False(string.IsNullOrEmpty(ConfigurationManager.Configuration.SessionId));

            // A failed sign-in gives null rather than throwing, and the error code is read
            // afterwards from GetError.
            Assert.Null(_api.Login("tester", "wrong"));
            Assert.Equal("USER_LOGIN_FAILED", _api.GetError());
        }

        [Fact]
        public void SolmerixActivationAndSignInAreRefused()
        {
            // Assert.Throws matches the exact type, so these calls must throw a plain Exception
            // carrying the error code as its message.
            Assert.Equal("LICENSE_LICENSE_KEY_INVALID", Assert.Throws<Exception>(() => _api.ActivateSolmerixLicense("ABCD-EFGH", true)).Message);
            Assert.Equal("API_KEY_INVALID", Assert.Throws<Exception>(() => _api.SolmerixLogin("key", true)).Message);
        }

        [Fact]
        public void UsernameAvailability()
        {
            Assert.False(_api.UsernameAvailable("tester"));
            Assert.True(_api.UsernameAvailable("somebody-new"));
        }

        [Fact]
        public void ForgotPasswordKnowsTheEmail()
        {
            _api.ForgotUsernameOrPassword("tester@example.org", "en-GB");
            Assert.Equal("USER_EMAIL_UNKNOWN", Assert.Throws<Exception>(() => _api.ForgotUsernameOrPassword("nobody@example.org", "en-GB")).Message);
        }

        [Fact]
        public void ProfilesAreCopiedReadAndSet()
        {
            TestService.Login();
            Assert.True(_api.CopyProfile("en-GB", ""));
            Assert.True(_api.CopyProfile("en-AU", "en-GB"));

            var profiles = _api.GetProfiles();
            Assert.Contains("en-AU", profiles.Keys);
            Assert.Contains(profiles["en-GB"].DefaultErrorTypes, e => e.Error == "n" && e.Correct == "kn" && e.WordStart == true && e.Enabled);

            Assert.True(_api.SetProfileSetting("en-GB", "set", "readWords", "bool", true));
            Assert.True(_api.SetProfileSetting("en-GB", "set", "prosodyRate", "int", 120));
            var profile = _api.GetProfile("en-GB");
            Assert.True(profile.ReadWords);
            Assert.Equal(120, profile.ProsodyRate);

            // A setting refused for an ended session still ends the request for its listeners.
            int running = 0;
            // Each start adds one and each end takes one away, so 0 at the end means every started
            // request was also ended.
            EventHandler<EventArgs> start = (sender, e) => running++, end = (sender, e) => running--;
            _api.OnAPIRequestStart += start;
            _api.OnAPIRequestEnd += end;
            _api.Logout();
            Assert.ThrowsAny<Exception>(() => _api.SetProfileSetting("en-GB", "set", "readWords", "bool", false));
            _api.OnAPIRequestStart -= start;
            _api.OnAPIRequestEnd -= end;
            Assert.Equal(0, running);
        }

        [Fact]
        public void DictionaryLookupAnswersAUrlForTheWord()
        {
            TestService.Login();
            Assert.EndsWith("/dictionary/page/da-DK/hund", _api.DictionaryLookup("da-DK", "hund"));
        }

        [Fact]
        public void AbbreviationsAndPhoneticSpellingsOfALanguage()
        {
            TestService.Login();
            Assert.Contains("f.eks.", _api.GetAbbreviations("da-DK"));
            // Swedish is known to the service as se-SE.
            Assert.Contains("t.ex.", _api.GetAbbreviations("sv-SE"));
            var spellings = _api.GetPhoneticSpellings("en-GB");
            Assert.False(spellings.GetPhoneticSpelling("f", "ph").WordStart);
            Assert.Null(spellings.GetPhoneticSpelling("x", "y"));
        }

        [Fact]
        public void PredictionsHaveDictionaryAndSpeechModelWords()
        {
            TestService.Login();
            var errorTypes = new ErrorTypes { new ErrorType("f", "ph", false, true), new ErrorType("n", "kn", true, false) };

            var result = _api.GetPredictions("I like fo", "en-GB", errorTypes);

            Assert.Equal("fo", result.LastWord);
            Assert.Empty(result.DictionaryPredictions);
            Assert.Equal(new[] { "phone", "photo" }, result.SpeechModelPredictions.Select(p => p.Word));
            Assert.All(result.SpeechModelPredictions, p => Assert.True(p.IsSpellCorrected));
            Assert.Equal("f:ph", result.SpeechModelPredictions[0].ErrorTypes.Single().ToString());

            var online = TestService.Create().NlpManager.GetPredictions("Min hu", "da-DK");
            Assert.Equal(new[] { "hund", "hus", "huske" }, online.DictionaryPredictions);
        }

        [Fact]
        public void SpeechHasOneMarkPerWordAndIsCached()
        {
            TestService.Login();
            var first = (UriTTSResult)_api.Synthesize("en_gb_amy", "Hello, big world,", 100, true);

            // Commas are not words, so "Hello, big world," gives three marks and none for the
            // punctuation.
            Assert.Equal(new[] { "Hello", "big", "world" }, first.Marks.Select(m => first.Text.Substring(m.TextIndex, m.TextLength)));
            Assert.True(first.Marks[1].AudioTime > first.Marks[0].AudioTime);
            var second = (UriTTSResult)_api.Synthesize("en_gb_amy", "Hello, big world,", 100, true);
            Assert.Equal(first.Uri, second.Uri);

            // 2000 characters is over the service's limit of 1000.
            Assert.Throws<TextLengthExceededTTSException>(() => _api.Synthesize("en_gb_amy", new string('a', 2000), 100, true));
        }

        [Fact]
        public void OcrOfAFileByItsContentAndOfAPdfWithTheQuota()
        {
            TestService.Server.AddAccount("scanner", "scanner-password", "Scan User", "scanner@example.org");
            _api.Login("scanner", "scanner-password");
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
            // The screen-area reader uploads its PNG under a temporary file's name.
            var image = Path.Combine(folder, "scan.tmp");
            File.WriteAllBytes(image, new byte[] { 0x89, 0x50, 0x4E, 0x47 });
            var output = Path.Combine(folder, "scan.pdf");

            _api.OCRForSingleFile("en-GB", image, output, "pdf", OCRProvider.ABBYY);
            Assert.StartsWith("%PDF", File.ReadAllText(output));
            // An ocrFile job is created already done, so no status polling is needed before the
            // result is fetched.
            Assert.Equal(1, _api.GetUserOCRRequests().Used);

            // ocrPdf is only accepted for a file that begins with "%PDF-", and the PDF written
            // above does.
            var id = _api.StartOcrPdf(output, "en-GB", new List<int>());
            var states = new List<string>();
            // Each status call moves the job on by one state, so every state is seen exactly once
            // before DONE ends the loop.
            do states.Add(_api.GetOcrPdfStatus(id)); while (states.Last() != "DONE");
            Assert.Equal(new[] { "QUEUED", "STARTED", "OCR_50", "DONE" }, states);
            var result = Path.Combine(folder, "result.pdf");
            _api.GetOcrPdf(id, result);
            Assert.StartsWith("%PDF", File.ReadAllText(result));
            _api.RemoveOcrPdf(id);

            var quota = _api.GetUserOCRRequests();
            Assert.Equal(2, quota.Used);
            Assert.Equal(3, quota.Total);
            var word = Path.Combine(folder, "scan.docx");
            // This third OCR request uses the last of the three.
            _api.OCRForSingleFile("en-GB", image, word, "word", OCRProvider.Google);
            using (var docx = Ionic.Zip.ZipFile.Read(word))
            using (var document = new StreamReader(docx["word/document.xml"].OpenReader()))
                Assert.Contains("Recognized text of scan.tmp", document.ReadToEnd());
            // With 3 of 3 used, this request is refused whatever its format.
            Assert.Throws<Exception>(() => _api.OCRForSingleFile("en-GB", image, output, "text", OCRProvider.Google));
        }

        [Fact]
        public void DownloadedDictionaryIsOfflineAndRemovedOnline()
        {
            TestService.Create();
            var manager = WeldaVioService.OfflineContentManager;

            manager.AddDictionaryDownload("sv-SE");
            // Polls for up to 100 × 100 ms = 10 s before the assertion below reports the status.
            for (int i = 0; i < 100 && manager.GetDictionaryStatus("sv-SE") != OfflineContentManager.DictionaryItemStatus.Offline; i++)
                Thread.Sleep(100);

            Assert.Equal(OfflineContentManager.DictionaryItemStatus.Offline, manager.GetDictionaryStatus("sv-SE"));
            Assert.Empty(manager.DownloadQueue);
            manager.RemoveOfflineDictionary("sv-SE");
            Assert.Equal(OfflineContentManager.DictionaryItemStatus.Online, manager.GetDictionaryStatus("sv-SE"));
        }

        [Fact]
        public void VersionCheckComparesWithTheServiceVersion()
        {
            TestService.Create();
            TestService.Server.LatestVersion = "1.0.0";
            Assert.True(VersionControl.IsNewVersionAvailable(new Version(0, 9)).Result);
            // An equal version does not count as newer.
            Assert.False(VersionControl.IsNewVersionAvailable(new Version(1, 0, 0)).Result);
        }

        [Fact]
        public void ExpiredSessionIsExtendedAndTheRequestRetried()
        {
            TestService.Login();
            TestService.Server.ExpireSession(ConfigurationManager.Configuration.SessionId);

            Assert.Equal("tester", _api.GetUserInfo().Username);
        }
    }
}
