/*
 * Maps dictionary locales and voice names to download links and to the file names their installed
 * data must have. OfflineContentManager uses the validity checks and file names when it scans the
 * data folders, and the URL builders when it queues downloads. Dictionary links are built from a
 * fixed locale list, with three regional locales redirected to another locale's file. Voice links,
 * data file names and download names come from three dictionaries keyed by voice name. Each link
 * carries a type, a version, the escaped file name and an MD5 hex digest of type, file name and
 * _downloadSecret.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace WeldaVio.Helpers
{
    public static class OfflineContentHelper
    {
        /// <summary>
        /// Base of every link; both URL builders append the same four query fields to it.
        /// </summary>
        private static string _downloadUrl = "https://downloads.vendor.example/get.php";
        /// <summary>
        /// Sent as the version field of dictionary links only; voices have their own version below.
        /// </summary>
        private static int _dictionaryVersion = 1;
        private static int _voiceVersion = 4;
        /// <summary>
        /// Goes only into the hashed string, never into the query itself, so the link exposes the
        /// digest but not this value.
        /// </summary>
        private static string _downloadSecret = "YOUR_DOWNLOAD_SECRET";

        #region Dictionaries

        /// <summary>
        /// Exact, case-sensitive locale names. OfflineContentManager lists only subfolders of
        /// Dictionaries whose name is in this list.
        /// </summary>
        private static List<string> _validDictionaries =
            new List<string>()
            {
                "da-DK",
                "de-DE",
                "en-AU",
                "en-GB",
                "en-US",
                "es-ES",
                "es-US",
                "fr-CA",
                "fr-FR",
                "it-IT",
                "nl-NL",
                "sv-SE"
            };

        /// <summary>
        /// List.Contains does an ordinal string compare, so "en-gb" is rejected; null gives false.
        /// </summary>
        public static bool IsValidDictionary(string dictionaryName)
        {
            return _validDictionaries.Contains(dictionaryName);
        }

        /// <summary>
        /// Returns null for any name not in _validDictionaries, including null, so callers must
        /// check before downloading.
        /// </summary>
        public static string GetDictionaryDownloadUrl(string dictionaryName)
        {
            if (_validDictionaries.Contains(dictionaryName))
            {
                // These three locales have no file of their own and download another locale's
                // file. The redirected name is used for both the file field and the hash, while
                // the caller's name is what gets installed and checked on disk.
                if (dictionaryName == "en-AU")
                {
                    dictionaryName = "en-GB";
                }
                else if (dictionaryName == "es-US")
                {
                    dictionaryName = "es-ES";
                }
                else if (dictionaryName == "fr-CA")
                {
                    dictionaryName = "fr-FR";
                }

                // Example for "en-AU": type=dictionary, the dictionary version, file=en-GB, and
                // the hash of "dictionary" + "en-GB" + the secret. EscapeDataString leaves letters
                // and hyphens unchanged, so locale names pass through as they are.
                string downloadUrl = String.Format(_downloadUrl + "?type={0}&version={1}&file={2}&hash={3}",
                    "dictionary", _dictionaryVersion, Uri.EscapeDataString(dictionaryName),
                    MD5("dictionary" + dictionaryName + _downloadSecret));

                return downloadUrl;
            }

            return null;
        }

        #endregion

        #region Voices

        /// <summary>
        /// The names accepted for download and for the offline scan. The three filename maps below
        /// hold more names than this list, and their getters do not consult it.
        /// </summary>
        private static List<string> _validVoices =
            new List<string>()
            {
"da_mads",
"da_naja",
"de_hans",
"de_marlene",
"en_au_nicole",
"en_au_russell",
"en_gb_amy",
"en_gb_brian",
"en_gb_emma",
"en_us_chipmunk",
"en_us_eric",
"en_us_ivy",
"en_us_jennifer",
"en_us_joey",
"en_us_kendra",
"en_us_kimberly",
"en_us_salli",
"es_conchita",
"es_enrique",
"es_us_miguel",
"es_us_penelope",
"fr_ca_chantal",
"fr_mathieu",
"fr_celine",
"it_carla",
"it_giorgio",
"nl_lotte",
"nl_ruben",
"sv_se_astrid",
            };

        /// <summary>
        /// Same exact, case-sensitive match as IsValidDictionary.
        /// </summary>
        public static bool IsValidVoice(string voiceName)
        {
            return _validVoices.Contains(voiceName);
        }

        /// <summary>
        /// Several voices of one locale share a lang file; a voice counts as installed only when
        /// its folder holds both this file and its vox file.
        /// </summary>
        private static Dictionary<string, string> _voiceLangFilenames = new Dictionary<string, string>
        {
            { "cy_geraint", "lang_cy_gb.dat" },
            { "cy_gwyneth", "lang_cy_gb.dat" },
            { "da_mads", "lang_da_dk.dat" },
            { "da_naja", "lang_da_dk.dat" },
            { "de_hans", "lang_de_de.dat" },
            { "de_marlene", "lang_de_de.dat" },
            { "en_au_nicole", "lang_en_au.dat" },
            { "en_au_russell", "lang_en_au.dat" },
            { "en_gb_amy", "lang_en_gb.dat" },
            { "en_gb_brian", "lang_en_gb.dat" },
            { "en_gb_emma", "lang_en_gb.dat" },
            { "en_in_raveena", "lang_en_in.dat" },
            { "en_us_chipmunk", "lang_en_us.dat" },
            { "en_us_eric", "lang_en_us.dat" },
            { "en_us_ivy", "lang_en_us.dat" },
            { "en_us_jennifer", "lang_en_us.dat" },
            { "en_us_joey", "lang_en_us.dat" },
            { "en_us_kendra", "lang_en_us.dat" },
            { "en_us_kimberly", "lang_en_us.dat" },
            { "en_us_salli", "lang_en_us.dat" },
            { "en_wls_geraint", "lang_en_gb_wls.dat" },
            { "en_wls_gwyneth", "lang_en_gb_wls.dat" },
            { "es_conchita", "lang_es_es.dat" },
            { "es_enrique", "lang_es_es.dat" },
            { "es_us_miguel", "lang_es_us.dat" },
            { "es_us_penelope", "lang_es_us.dat" },
            { "fr_ca_chantal", "lang_fr_ca.dat" },
            { "fr_celine", "lang_fr_fr.dat" },
            { "fr_mathieu", "lang_fr_fr.dat" },
            { "is_karl", "lang_is_is.dat" },
            { "is_dora", "lang_is_is.dat" },
            { "it_carla", "lang_it_it.dat" },
            { "it_giorgio", "lang_it_it.dat" },
            { "nl_lotte", "lang_nl_nl.dat" },
            { "nl_ruben", "lang_nl_nl.dat" },
            { "pl_agnieszka", "lang_pl_pl.dat" },
            { "pl_ewa", "lang_pl_pl.dat" },
            { "pl_jacek", "lang_pl_pl.dat" },
            { "pl_jan", "lang_pl_pl.dat" },
            { "pl_maja", "lang_pl_pl.dat" },
            { "pt_br_ricardo", "lang_pt_br.dat" },
            { "pt_br_vitoria", "lang_pt_br.dat" },
            { "pt_pt_cristiano", "lang_pt_pt.dat" },
            { "ro_carmen", "lang_ro_ro.dat" },
            { "sv_se_astrid", "lang_sv_se.dat" },
            { "tr_filiz", "lang_tr_tr.dat" },
        };

        /// <summary>
        /// One vox file per voice, each named from the voice name with a fixed prefix and suffix.
        /// </summary>
        private static Dictionary<string, string> _voiceVoxFilenames = new Dictionary<string, string>
        {
{ "cy_geraint", "vox_cy_geraint22i" },
{ "cy_gwyneth", "vox_cy_gwyneth22i" },
{ "da_mads", "vox_da_mads22i" },
{ "da_naja", "vox_da_naja22i" },
{ "de_hans", "vox_de_hans22i" },
{ "de_marlene", "vox_de_marlene22i" },
{ "en_au_nicole", "vox_en_au_nicole22i" },
{ "en_au_russell", "vox_en_au_russell22i" },
{ "en_gb_amy", "vox_en_gb_amy22i" },
{ "en_gb_brian", "vox_en_gb_brian22i" },
{ "en_gb_emma", "vox_en_gb_emma22i" },
{ "en_in_raveena", "vox_en_in_raveena22i" },
{ "en_us_chipmunk", "vox_en_us_chipmunk22i" },
{ "en_us_eric", "vox_en_us_eric22i" },
{ "en_us_ivy", "vox_en_us_ivy22i" },
{ "en_us_jennifer", "vox_en_us_jennifer22i" },
{ "en_us_joey", "vox_en_us_joey22i" },
{ "en_us_kendra", "vox_en_us_kendra22i" },
{ "en_us_kimberly", "vox_en_us_kimberly22i" },
{ "en_us_salli", "vox_en_us_salli22i" },
{ "en_wls_geraint", "vox_en_wls_geraint22i" },
{ "en_wls_gwyneth", "vox_en_wls_gwyneth22i" },
{ "es_conchita", "vox_es_conchita22i" },
{ "es_enrique", "vox_es_enrique22i" },
{ "es_us_miguel", "vox_es_us_miguel22i" },
{ "es_us_penelope", "vox_es_us_penelope22i" },
{ "fr_ca_chantal", "vox_fr_ca_chantal22i" },
{ "fr_celine", "vox_fr_celine22i" },
{ "fr_mathieu", "vox_fr_mathieu22i" },
{ "is_karl", "vox_is_karl22i" },
{ "is_dora", "vox_is_dora22i" },
{ "it_carla", "vox_it_carla22i" },
{ "it_giorgio", "vox_it_giorgio22i" },
{ "nl_lotte", "vox_nl_lotte22i" },
{ "nl_ruben", "vox_nl_ruben22i" },
{ "pl_agnieszka", "vox_pl_agnieszka22i" },
{ "pl_ewa", "vox_pl_ewa22i" },
{ "pl_jacek", "vox_pl_jacek22i" },
{ "pl_jan", "vox_pl_jan22i" },
{ "pl_maja", "vox_pl_maja22i" },
{ "pt_br_ricardo", "vox_pt_br_ricardo22i" },
{ "pt_br_vitoria", "vox_pt_br_vitoria22i" },
{ "pt_pt_cristiano", "vox_pt_pt_cristiano22i" },
{ "ro_carmen", "vox_ro_carmen22i" },
{ "sv_se_astrid", "vox_sv_se_astrid22i" },
{ "tr_filiz", "vox_tr_filiz22i" },
        };

        /// <summary>
        /// The name sent in the file field of a voice link and hashed with it; it differs in form
        /// from the voice key.
        /// </summary>
        private static Dictionary<string, string> _voiceDownloadNames = new Dictionary<string, string>
        {
            {"cy_geraint", "cy-WA-Geraint"},
            {"cy_gwyneth", "cy-WA-Gwyneth"},
            {"da_mads", "da-DK-Mads"},
            {"da_naja", "da-DK-Naja"},
            {"de_hans", "de-DE-Hans"},
            {"de_marlene", "de-DE-Marlene"},
            {"en_au_nicole", "en-AU-Nicole"},
            {"en_au_russell", "en-AU-Russell"},
            {"en_gb_amy", "en-GB-Amy"},
            {"en_gb_brian", "en-GB-Brian"},
            {"en_gb_emma", "en-GB-Emma"},
            {"en_in_raveena", "en-IN-Raveena"},
            {"en_us_chipmunk", "en-US-Chipmunk"},
            {"en_us_eric", "en-US-Eric"},
            {"en_us_ivy", "en-US-Ivy"},
            {"en_us_jennifer", "en-US-Jennifer"},
            {"en_us_joey", "en-US-Joey"},
            {"en_us_kendra", "en-US-Kendra"},
            {"en_us_kimberly", "en-US-Kimberly"},
            {"en_us_salli", "en-US-Salli"},
            {"en_wls_geraint", "en-WA-Geraint"},
            {"en_wls_gwyneth", "en-WA-Gwyneth"},
            {"es_conchita", "es-ES-Conchita"},
            {"es_enrique", "es-ES-Enrique"},
            {"es_us_miguel", "es-US-Miguel"},
            {"es_us_penelope", "es-US-Penelope"},
            {"fr_ca_chantal", "fr-CA-Chantal"},
            {"fr_celine", "fr-FR-Celine"},
            {"fr_mathieu", "fr-FR-Mathieu"},
            {"is_karl", "is-IS-Karl"},
            {"is_dora", "is-IS-Dora"},
            {"it_carla", "it-IT-Carla"},
            {"it_giorgio", "it-IT-Giorgio"},
            {"nl_lotte", "nl-NL-Lotte"},
            {"nl_ruben", "nl-NL-Ruben"},
            {"pl_agnieszka", "pl-PL-Agnieszka"},
            {"pl_ewa", "pl-PL-Ewa"},
            {"pl_jacek", "pl-PL-Jacek"},
            {"pl_jan", "pl-PL-Jan"},
            {"pl_maja", "pl-PL-Maja"},
            {"pt_br_ricardo", "pt-BR-Ricardo"},
            {"pt_br_vitoria", "pt-BR-Vitoria"},
            {"pt_pt_cristiano", "pt-PT-Cristiano"},
            {"ro_carmen", "ro-RO-Carmen"},
            {"sv_se_astrid", "sv-SE-Astrid"},
            {"tr_filiz", "tr-TR-Filiz"},
        };

        /// <summary>
        /// Returns null for an unknown name. A null key makes ContainsKey throw
        /// ArgumentNullException rather than return null.
        /// </summary>
        public static string GetVoiceLangFilename(string voiceName)
        {
            if (_voiceLangFilenames.ContainsKey(voiceName))
            {
                return _voiceLangFilenames[voiceName];
            }

            return null;
        }

        /// <summary>
        /// Same lookup as GetVoiceLangFilename. Path.Combine in the voice scan would throw on a
        /// null result, which the IsValidVoice check there avoids for listed voices.
        /// </summary>
        public static string GetVoiceVoxFilename(string voiceName)
        {
            if (_voiceVoxFilenames.ContainsKey(voiceName))
            {
                return _voiceVoxFilenames[voiceName];
            }

            return null;
        }

        /// <summary>
        /// Same lookup pattern, returning the download name used by GetVoiceDownloadUrl.
        /// </summary>
        public static string GetVoiceDownloadName(string voiceName)
        {
            if (_voiceDownloadNames.ContainsKey(voiceName))
            {
                return _voiceDownloadNames[voiceName];
            }

            return null;
        }

        /// <summary>
        /// Validity is judged by _voiceDownloadNames, not by _validVoices, so a link is built for
        /// any mapped voice.
        /// </summary>
        public static string GetVoiceDownloadUrl(string voiceName)
        {
            if (_voiceDownloadNames.ContainsKey(voiceName))
            {
                // Example for "en_gb_amy": file=en-GB-Amy and the hash of "voice" + "en-GB-Amy" +
                // the secret, with the voice version.
                string downloadUrl = String.Format(_downloadUrl + "?type={0}&version={1}&file={2}&hash={3}",
                    "voice", _voiceVersion, Uri.EscapeDataString(_voiceDownloadNames[voiceName]),
                    MD5("voice" + _voiceDownloadNames[voiceName] + _downloadSecret));

                return downloadUrl;
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Produces the 32-character lowercase hex digest placed in the hash field.
        /// </summary>
        private static string MD5(string input)
        {
            byte[] data = new UTF8Encoding().GetBytes(input);
            // CreateFromName returns the platform's registered MD5 implementation; the cast gives
            // access to ComputeHash.
            byte[] hash = ((HashAlgorithm)CryptoConfig.CreateFromName("MD5")).ComputeHash(data);
            // BitConverter yields pairs like "AB-0F-…"; removing hyphens and lowercasing gives
            // "ab0f…", 16 bytes becoming 32 characters.
            return BitConverter.ToString(hash).Replace("-", string.Empty).ToLower();
        }
    }
}
