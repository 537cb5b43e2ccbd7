// Stand-in for the WeldaVio web service: profiles, word prediction, abbreviations, phonetic
// spellings and dictionary lookups, worked out from a small word list per language.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace WeldaVio.Stubs.Server
{
    public partial class StubServer
    {
        private static readonly Dictionary<string, string[]> Words = new Dictionary<string, string[]>
        {
            { "en-GB", new[] { "the", "there", "their", "they", "this", "think", "thought", "through", "phone", "photo", "physics", "fish", "finish", "friend", "school", "science", "scene", "know", "knife", "write", "reading", "writing" } },
            { "en-US", new[] { "the", "there", "their", "they", "color", "favorite", "phone", "photo", "friend", "school" } },
            { "da-DK", new[] { "og", "ord", "ordbog", "hund", "hus", "huske", "skole", "skrive", "læse", "læsning", "venner", "vej" } },
            { "se-SE", new[] { "och", "ord", "hund", "hus", "skola", "skriva", "läsa" } }
        };

        private static readonly Dictionary<string, string[]> Abbreviations = new Dictionary<string, string[]>
        {
            { "en-GB", new[] { "e.g.", "i.e.", "etc.", "Mr.", "Mrs.", "Dr." } },
            { "en-US", new[] { "e.g.", "i.e.", "etc.", "Mr.", "Mrs.", "Dr." } },
            { "da-DK", new[] { "f.eks.", "bl.a.", "osv.", "dvs." } },
            { "se-SE", new[] { "t.ex.", "bl.a.", "osv." } }
        };

        /// <summary>Phonetic spellings: from, to, word start, category.</summary>
        private static readonly Dictionary<string, object[][]> PhoneticSpellings = new Dictionary<string, object[][]>
        {
            { "en-GB", new[] { new object[] { "f", "ph", false, "consonants" }, new object[] { "n", "kn", true, "silent letters" }, new object[] { "r", "wr", true, "silent letters" } } },
            { "da-DK", new[] { new object[] { "w", "v", false, "consonants" }, new object[] { "e", "æ", false, "vowels" } } }
        };

        private JObject Profile(Call call)
        {
            var p = call.Parameters;
            string product = (string)p["product"] ?? "";
            Dictionary<string, JObject> profiles;
            if (!call.Account.Profiles.TryGetValue(product, out profiles))
                call.Account.Profiles[product] = profiles = new Dictionary<string, JObject>();

            switch (call.Action)
            {
                case "getProfileSettings":
                    string name = (string)p["profile"];
                    if (name == null)
                        return Success(new JObject(profiles.Select(x => new JProperty(x.Key, x.Value))));
                    JObject profile;
                    return profiles.TryGetValue(name, out profile) ? Success(profile) : Error("PROFILE_NOT_FOUND");
                case "copyProfile":
                    JObject source;
                    profiles[(string)p["name"]] = profiles.TryGetValue((string)p["sourceProfile"] ?? "", out source)
                        ? (JObject)source.DeepClone()
                        : NewProfile((string)p["name"]);
                    return Success(true);
                case "setProfileSettings":
                    foreach (JObject setting in (JArray)p["settings"])
                    {
                        if (!profiles.TryGetValue((string)setting["profile"] ?? "", out profile))
                            return Error("PROFILE_NOT_FOUND");
                        if ((string)setting["action"] != "set")
                            return Error("PROFILE_ACTION_INVALID");
                        profile[(string)setting["property"]] = setting["value"];
                    }
                    return Success(true);
                default:
                    return Error("ACTION_UNKNOWN");
            }
        }

        /// <summary>A new profile for a language, with its phonetic spellings as error types.</summary>
        private static JObject NewProfile(string language)
        {
            var errorTypes = new JObject();
            object[][] spellings;
            if (PhoneticSpellings.TryGetValue(language, out spellings))
                foreach (var spelling in spellings)
                    errorTypes[spelling[0] + ":" + spelling[1]] = true;
            return new JObject
            {
                { "wordPredictions", true },
                { "wordPredictionsLanguage", language },
                { "defaultErrorTypes", errorTypes },
                { "customErrorTypes", new JObject() },
                { "dictionaries", new JObject() }
            };
        }

        private JObject Prediction(Call call)
        {
            var p = call.Parameters;
            string language = (string)p["language"] ?? "";
            switch (call.Action)
            {
                case "getAbbreviations":
                    string[] abbreviations;
                    return Success(new JArray(Abbreviations.TryGetValue(language, out abbreviations) ? abbreviations : new string[0]));
                case "getPhoneticSpellings":
                    object[][] spellings;
                    if (!PhoneticSpellings.TryGetValue(language, out spellings))
                        spellings = new object[0][];
                    return Success(new JArray(spellings.Select(s => new JObject { { "from", (string)s[0] }, { "to", (string)s[1] }, { "wordStart", (bool)s[2] }, { "category", (string)s[3] } })));
                case "getPredictions":
                    return Success(Predict(language, (string)p["text"] ?? "", ((JArray)p["transforms"] ?? new JArray()).Select(t => (string)t)));
                default:
                    return Error("ACTION_UNKNOWN");
            }
        }

        /// <summary>
        /// Dictionary words that start with the word being typed, and speech-model words: the
        /// same, plus words found when a transform (error:correct) turns the typed spelling into
        /// the right one, which count as spell-corrected.
        /// </summary>
        private static JObject Predict(string language, string text, IEnumerable<string> transforms)
        {
            string[] words;
            if (!Words.TryGetValue(language, out words))
                words = new string[0];
            string lastWord = Regex.Split(text, @"[^\w\p{Pd}*?]+").Last().ToLowerInvariant();

            var dictionary = words.Where(w => w.StartsWith(lastWord)).Take(5).ToList();
            var speechModel = new JArray(dictionary.Select(w => new JObject { { "word", w }, { "transforms", new JArray() }, { "isSpellCorrected", false } }));
            foreach (var transform in transforms)
            {
                var fromTo = transform.Split(':');
                if (lastWord == "" || !lastWord.Contains(fromTo[0]))
                    continue;
                string corrected = lastWord.Replace(fromTo[0], fromTo[1]);
                foreach (var word in words.Where(w => w.StartsWith(corrected) && !dictionary.Contains(w)))
                    speechModel.Add(new JObject { { "word", word }, { "transforms", new JArray(transform) }, { "isSpellCorrected", true } });
            }
            return new JObject { { "dictionary", new JArray(dictionary) }, { "speechModel", speechModel } };
        }

        private JObject Dictionary(Call call)
        {
            string word = (string)call.Parameters["word"] ?? "";
            if (word == "")
                return Error("DICTIONARY_WORD_NOT_SET");
            return Success(call.BaseUrl + "/dictionary/page/" + Uri.EscapeDataString((string)call.Parameters["language"] ?? "") + "/" + Uri.EscapeDataString(word));
        }
    }
}
