using System;
using System.IO;
using System.Linq;
using WeldaVio.Core;
using WeldaVio.GarveTec_API;
using WeldaVio.NLP;
using WeldaVio.OfflineContent;
using Xunit;

namespace WeldaVio.Tests
{
    /// <summary>
    /// In the "Service" collection, so xUnit runs these tests one at a time with the other service
    /// tests, which share the settings file and the service.
    /// </summary>
    [Collection("Service")]
    public class ConfigurationTests
    {
        [Fact]
        public void PortableSettingsAreReadBackByANewInstance()
        {
            // Removes any earlier run's file so the second instance can only see what this test
            // writes. File.Delete does not throw when the file is absent.
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.json"));
            var first = new PortableConfiguration();
            var profiles = new Profiles();
            var profile = new Profile { ReaderVoice = "da_naja", ProsodyRate = 80 };
            profile.DefaultErrorTypes.Add(new ErrorType("f", "v", false, true));
            profile.Dictionaries.Add(new AWDictionary("d1") { Name = "Mine", Enabled = true });
            profile.Dictionaries[0].Entries.Add("weldavio");
            profiles.Add("da-DK", profile);
            // Assigned after the profile is filled. The second instance has no way to see these
            // values except through what the setters store.
            first.Profiles = profiles;
            first.ProfileName = "da-DK";
            first.SessionId = "session-1";
            first.MachineId = "machine-1";
            first.UserInfo = new UserInfo("ann", "Ann", "ann@example.org");

            // A fresh instance that holds no values from the first one and must read them back.
            var second = new PortableConfiguration();

            Assert.Equal("da-DK", second.ProfileName);
            Assert.Equal("session-1", second.SessionId);
            Assert.Equal("machine-1", second.MachineId);
            Assert.Equal("ann", second.UserInfo.Username);
            var read = second.Profiles["da-DK"];
            Assert.Equal("da_naja", read.ReaderVoice);
            Assert.Equal(80, read.ProsodyRate);
            // Compared through ToString(true) because the read-back ErrorType is a new object.
            Assert.Equal("f:v:0", read.DefaultErrorTypes[0].ToString(true));
            Assert.Equal("Mine", read.Dictionaries[0].Name);
            // Compares entry by entry, so order and count must survive the round trip.
            Assert.Equal(new[] { "weldavio" }, read.Dictionaries[0].Entries);
        }

        [Fact]
        public void SettingsUserInfoIsReadWhenNoProfilesAreStored()
        {
            var configuration = new SettingsConfiguration();
            // With no profiles stored, UserInfo must still be kept on its own. Setting it to null
            // afterwards must clear it.
            configuration.Profiles = null;
            configuration.UserInfo = new UserInfo("bo", "Bo", "bo@example.org");

            Assert.Equal("bo", configuration.UserInfo.Username);

            configuration.UserInfo = null;
            Assert.Null(configuration.UserInfo);
        }
    }

    [Collection("Service")]
    public class OfflineContentTests
    {
        /// <summary>A downloaded dictionary of the given version, as its zip unpacks.</summary>
        private static void LayOutDictionary(string language, int version)
        {
            // Makes sure WeldaVioService.OfflineContentManager exists before its folder is used.
            TestService.Create();
            var folder = Path.Combine(WeldaVioService.OfflineContentManager.DictionariesFolder, language);
            Directory.CreateDirectory(folder);
            // Lays out every file the zip unpacks. Their contents are left empty because these
            // tests only check a dictionary's presence and version.
            foreach (var file in new[] { "1grams.dat", "2grams.dat", "3grams.dat", "abbreviations.txt", "constants.dat", "dictionary.dat", "lower-dictionary.dat" })
                File.WriteAllText(Path.Combine(folder, file), "");
            // The version is written as plain digits and compared with
            // OfflineContentHelper.DictionaryVersion.
            File.WriteAllText(Path.Combine(folder, "version.txt"), version.ToString());
        }

        [Fact]
        public void DictionaryLaidOutOnDiskIsOfflineAndAMissingOneOnline()
        {
            LayOutDictionary("it-IT", OfflineContentHelper.DictionaryVersion);
            var missing = Path.Combine(WeldaVioService.OfflineContentManager.DictionariesFolder, "da-DK");
            // Cleared in case an earlier test laid it out, so da-DK must come back as Online.
            if (Directory.Exists(missing))
                Directory.Delete(missing, true);

            // Rescans the folder so the lists reflect what was laid out above.
            WeldaVioService.OfflineContentManager.UpdateOfflineContent();

            Assert.Contains("it-IT", WeldaVioService.OfflineContentManager.OfflineDictionaries);
            Assert.Equal(OfflineContentManager.DictionaryItemStatus.Offline, WeldaVioService.OfflineContentManager.GetDictionaryStatus("it-IT"));
            Assert.Equal(OfflineContentManager.DictionaryItemStatus.Online, WeldaVioService.OfflineContentManager.GetDictionaryStatus("da-DK"));
        }

        [Fact]
        public void OutdatedDictionaryIsDeprecated()
        {
            // Version 1 is taken as older than OfflineContentHelper.DictionaryVersion.
            LayOutDictionary("nl-NL", 1);

            WeldaVioService.OfflineContentManager.UpdateOfflineContent();

            Assert.Contains("nl-NL", WeldaVioService.OfflineContentManager.DeprecatedLanguages);
            Assert.DoesNotContain("nl-NL", WeldaVioService.OfflineContentManager.OfflineDictionaries);

            // A version file still being written is passed over, and the scan goes on.
            LayOutDictionary("fr-FR", OfflineContentHelper.DictionaryVersion);
            // An empty version.txt stands for a file still being written.
            File.WriteAllText(Path.Combine(WeldaVioService.OfflineContentManager.DictionariesFolder, "fr-FR", "version.txt"), "");
            WeldaVioService.OfflineContentManager.UpdateOfflineContent();
            // A dictionary that is passed over must be in neither list.
            Assert.DoesNotContain("fr-FR", WeldaVioService.OfflineContentManager.OfflineDictionaries);
            Assert.DoesNotContain("fr-FR", WeldaVioService.OfflineContentManager.DeprecatedLanguages);
        }

        [Fact]
        public void EveryVoiceOfferedForDownloadHasItsLinkAndFiles()
        {
            // One voice name yields every derived name. For example, "sv_se_nils" gives
            // "sv-SE-Nils" in the link, "lang_sv_se.dat" and "vox_sv_se_nils22i".
            Assert.True(OfflineContentHelper.IsValidVoice("sv_se_nils"));
            Assert.Contains("&file=sv-SE-Nils&", OfflineContentHelper.GetDownloadItemDownloadUrl(DownloadItemType.Voice, "sv_se_nils"));
            Assert.Equal("lang_sv_se.dat", OfflineContentHelper.GetVoiceLangFilename("sv_se_nils"));
            Assert.Equal("vox_sv_se_nils22i", OfflineContentHelper.GetVoiceVoxFilename("sv_se_nils"));
        }

        [Fact]
        public void VoiceLinkIsBuiltWhenTheHelperIsTheFirstTypeTouched()
        {
            // As in the stand-in's process: a fresh domain whose first touch is the helper.
            var domain = AppDomain.CreateDomain("helper-first", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // DoCallBack runs a static method inside the new domain, where the helper's static
                // state has not been built yet.
                domain.DoCallBack(BuildVoiceLink);
            }
            finally
            {
                // Unloaded in finally so a failed assert does not leave the domain loaded.
                AppDomain.Unload(domain);
            }
        }

        private static void BuildVoiceLink()
        {
            // Only the scheme is checked.
            Assert.StartsWith("http://", OfflineContentHelper.GetVoiceDownloadUrl("da_naja"));
        }
    }

    public class NlpTests
    {
        [Fact]
        public void NonIsoTextSplitsIntoSentencesWithOffsets()
        {
            // Arabic text with its own question mark "؟" must still split into sentences.
            var parsed = new NlpManager(null).ParseNonIsoText("مرحبا. كيف حالك؟ Hi!");

            // The first sentence keeps its trailing space. Five letters, "." and a space give 7
            // characters, so the second sentence starts at offset 7.
            Assert.Equal(new[] { "مرحبا. ", "كيف حالك؟ Hi!" }, parsed.Sentences.Select(s => s.Text));
            Assert.Equal(7, parsed.Sentences[1].Offset);
            // Ends with "!", so the last character closes a sentence.
            Assert.True(parsed.LastCharEndsSentence);
            // A trailing space after "." means the last character does not close a sentence.
            Assert.False(new NlpManager(null).ParseNonIsoText("Hi. ").LastCharEndsSentence);
        }
    }
}
