/*
 * Builds download URLs and local file names for offline content: a general dictionary,
 * per-language dictionaries and text-to-speech voices. Static allow-lists and lookup maps decide
 * which names are accepted, and unknown names yield null rather than an exception. Every URL has
 * the same query shape: type, version, escaped file name, and a Cryptography.MD5 hash over type,
 * file name and a secret. For that reason the name sent and the name hashed must match.
 * GetDownloadItemDownloadUrl dispatches on DownloadItemType to the three per-kind builders, which
 * read the public version fields at each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WeldaVio.Helpers;

namespace WeldaVio.OfflineContent
{
	public static class OfflineContentHelper
	{
		// Content and voice libraries are fetched over HTTPS; the scheme setting of the web service
		// (WeldaVioScheme) applies here too. Read on use: the two classes' statics never read each other.
		private static string _downloadUrl { get { return WeldaVioService.WELDAVIO_SCHEME + "://downloads.contentserver.example/get.php"; } }
		/// <summary>
		/// Appended last to every hash input; it never appears in a built URL itself.
		/// </summary>
		private static string _downloadSecret = "YOUR_DOWNLOAD_SECRET";

		/// <summary>
		/// These version fields are public and mutable: each URL builder reads the current value
		/// when called, so changing one alters the version parameter of every later URL of that
		/// kind.
		/// </summary>
		public static int GeneralDictionaryVersion = 1;
		public static int DictionaryVersion = 5;
		public static int VoiceVersion = 6;

		/// <summary>
		/// Checked with List.Contains, which means an exact, case-sensitive match; a null name
		/// simply fails the check.
		/// </summary>
		private static List<string> _validGeneralDictionaries = new List<string>
		{
			"da-DK"
		};

		/// <summary>
		/// These are the names a caller may request; four of them are served from another
		/// language's file (see GetDictionaryDownloadUrl).
		/// </summary>
		private static List<string> _validDictionaries = new List<string>
		{
			"da-DK",
			"de-DE",
			"en-AU",
			"en-GB",
			"en-US",
			"en-WA",
			"es-ES",
			"es-US",
			"fr-CA",
			"fr-FR",
			"it-IT",
			"nl-NL",
			"nb-NO",
			"sv-SE"
		};

		/// <summary>
		/// Only IsValidVoice reads this list. The file-name and URL lookups below use their own
		/// maps, which hold more voices than this list does.
		/// </summary>
		private static List<string> _validVoices = new List<string>
		{
			"cy_gwyneth",
			"da_mads",
			"da_naja",
			"de_hans",
			"de_marlene",
			"en_au_nicole",
			"en_au_russell",
			"en_gb_amy",
			"en_gb_brian",
			"en_gb_emma",
			"en_us_ivy",
			"en_us_joey",
			"en_us_kendra",
			"en_us_kimberly",
			"en_us_salli",
			"en_wls_geraint",
			"es_conchita",
			"es_enrique",
			"es_us_miguel",
			"es_us_penelope",
			"fr_ca_chantal",
			"fr_mathieu",
			"fr_celine",
			"it_carla",
			"it_giorgio",
			"nb_no_liv",
			"nl_lotte",
			"nl_ruben",
			"sv_se_astrid",
			"sv_se_nils"
		};

		/// <summary>
		/// Several voices share one language file; for example, de_hans and de_marlene both map to
		/// lang_de_de.dat.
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
			{ "en_us_ivy", "lang_en_us.dat" },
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
			{ "nb_no_liv", "lang_nb_no.dat" },
			{ "nl_lotte", "lang_nl_nl.dat" },
			{ "nl_ruben", "lang_nl_nl.dat" },
			{ "pl_ewa", "lang_pl_pl.dat" },
			{ "pl_jacek", "lang_pl_pl.dat" },
			{ "pl_jan", "lang_pl_pl.dat" },
			{ "pl_maja", "lang_pl_pl.dat" },
			{ "pt_br_ricardo", "lang_pt_br.dat" },
			{ "pt_br_vitoria", "lang_pt_br.dat" },
			{ "pt_pt_cristiano", "lang_pt_pt.dat" },
			{ "ro_carmen", "lang_ro_ro.dat" },
			{ "sv_se_astrid", "lang_sv_se.dat" },
			{ "sv_se_nils", "lang_sv_se.dat" },
			{ "tr_filiz", "lang_tr_tr.dat" }
		};

		/// <summary>
		/// Keyed by the same voice names as the language-file and download-name maps.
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
			{ "en_us_ivy", "vox_en_us_ivy22i" },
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
			{ "nb_no_liv", "vox_nb_no_liv22i" },
			{ "nl_lotte", "vox_nl_lotte22i" },
			{ "nl_ruben", "vox_nl_ruben22i" },
			{ "pl_ewa", "vox_pl_ewa22i" },
			{ "pl_jacek", "vox_pl_jacek22i" },
			{ "pl_jan", "vox_pl_jan22i" },
			{ "pl_maja", "vox_pl_maja22i" },
			{ "pt_br_ricardo", "vox_pt_br_ricardo22i" },
			{ "pt_br_vitoria", "vox_pt_br_vitoria22i" },
			{ "pt_pt_cristiano", "vox_pt_pt_cristiano22i" },
			{ "ro_carmen", "vox_ro_carmen22i" },
			{ "sv_se_astrid", "vox_sv_se_astrid22i" },
			{ "sv_se_nils", "vox_sv_se_nils22i" },
			{ "tr_filiz", "vox_tr_filiz22i" }
		};

		/// <summary>
		/// Values are the server-side names sent in the file parameter and fed into the hash; keys
		/// are the app's voice names.
		/// </summary>
		private static Dictionary<string, string> _voiceDownloadNames = new Dictionary<string, string>
		{
			{ "cy_geraint", "cy-WA-Geraint" },
			{ "cy_gwyneth", "cy-WA-Gwyneth" },
			{ "da_mads", "da-DK-Mads" },
			{ "da_naja", "da-DK-Naja" },
			{ "de_hans", "de-DE-Hans" },
			{ "de_marlene", "de-DE-Marlene" },
			{ "en_au_nicole", "en-AU-Nicole" },
			{ "en_au_russell", "en-AU-Russell" },
			{ "en_gb_amy", "en-GB-Amy" },
			{ "en_gb_brian", "en-GB-Brian" },
			{ "en_gb_emma", "en-GB-Emma" },
			{ "en_in_raveena", "en-IN-Raveena" },
			{ "en_us_ivy", "en-US-Ivy" },
			{ "en_us_joey", "en-US-Joey" },
			{ "en_us_kendra", "en-US-Kendra" },
			{ "en_us_kimberly", "en-US-Kimberly" },
			{ "en_us_salli", "en-US-Salli" },
			{ "en_wls_geraint", "en-WA-Geraint" },
			{ "en_wls_gwyneth", "en-WA-Gwyneth" },
			{ "es_conchita", "es-ES-Conchita" },
			{ "es_enrique", "es-ES-Enrique" },
			{ "es_us_miguel", "es-US-Miguel" },
			{ "es_us_penelope", "es-US-Penelope" },
			{ "fr_ca_chantal", "fr-CA-Chantal" },
			{ "fr_celine", "fr-FR-Celine" },
			{ "fr_mathieu", "fr-FR-Mathieu" },
			{ "is_karl", "is-IS-Karl" },
			{ "is_dora", "is-IS-Dora" },
			{ "it_carla", "it-IT-Carla" },
			{ "it_giorgio", "it-IT-Giorgio" },
			{ "nb_no_liv", "nb_NO-Liv" },
			{ "nl_lotte", "nl-NL-Lotte" },
			{ "nl_ruben", "nl-NL-Ruben" },
			{ "pl_ewa", "pl-PL-Ewa" },
			{ "pl_jacek", "pl-PL-Jacek" },
			{ "pl_jan", "pl-PL-Jan" },
			{ "pl_maja", "pl-PL-Maja" },
			{ "pt_br_ricardo", "pt-BR-Ricardo" },
			{ "pt_br_vitoria", "pt-BR-Vitoria" },
			{ "pt_pt_cristiano", "pt-PT-Cristiano" },
			{ "ro_carmen", "ro-RO-Carmen" },
			{ "sv_se_astrid", "sv-SE-Astrid" },
			{ "sv_se_nils", "sv-SE-Nils" },
			{ "tr_filiz", "tr-TR-Filiz" }
		};

		public const string VoiceDllSubFolder = "x86-win";

		public static string GetDownloadItemDownloadUrl(DownloadItemType type, string itemName)
		{
			// Only the type is validated here: an unlisted enum value throws, while a known type
			// with an unknown name gets null back from the builder.
			switch (type)
			{
			case DownloadItemType.GeneralDictionary:
				return GetGeneralDictionaryDownloadUrl(itemName);
			case DownloadItemType.Dictionary:
				return GetDictionaryDownloadUrl(itemName);
			case DownloadItemType.Voice:
				return OfflineContentHelper.GetVoiceDownloadUrl(itemName);
			default:
				throw new ArgumentException(string.Format("Unknown {0} '{1}'", "DownloadItemType", type.ToString()));
			}
		}

		public static bool IsValidGeneralDictionary(string generalDictionaryName)
		{
			return _validGeneralDictionaries.Contains(generalDictionaryName);
		}

		public static string GetGeneralDictionaryDownloadUrl(string generalDictionaryName)
		{
			if (!_validGeneralDictionaries.Contains(generalDictionaryName))
				return null;

			// Example: "da-DK" gives type=generalDictionary, version=1 and file=da-DK, plus the
			// hash of the UTF-8 bytes of "generalDictionaryda-DK" followed by the secret. The hash
			// covers the unescaped name.
			var url = string.Format(_downloadUrl + "?type={0}&version={1}&file={2}&hash={3}", "generalDictionary", OfflineContentHelper.GeneralDictionaryVersion, Uri.EscapeDataString(generalDictionaryName), Cryptography.MD5(Encoding.UTF8.GetBytes("generalDictionary" + generalDictionaryName + _downloadSecret)));

			return url;
		}

		public static bool IsValidDictionary(string dictionaryName)
		{
			return _validDictionaries.Contains(dictionaryName);
		}

		public static string GetDictionaryDownloadUrl(string dictionaryName)
		{
			if (!_validDictionaries.Contains(dictionaryName))
				return null;

			// The remap happens after validation but before the URL is built, so both the file
			// parameter and the hash use the shared file name. en-AU and en-WA fetch en-GB, es-US
			// fetches es-ES, and fr-CA fetches fr-FR. For example, en-AU hashes "dictionaryen-GB"
			// plus the secret.
			if (dictionaryName == "en-AU" || dictionaryName == "en-WA")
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

			var url = string.Format(_downloadUrl + "?type={0}&version={1}&file={2}&hash={3}", "dictionary", OfflineContentHelper.DictionaryVersion, Uri.EscapeDataString(dictionaryName), Cryptography.MD5(Encoding.UTF8.GetBytes("dictionary" + dictionaryName + _downloadSecret)));

			return url;
		}

		public static bool IsValidVoice(string voiceName)
		{
			return _validVoices.Contains(voiceName);
		}

		public static string GetVoiceDllFilename(string voiceName)
		{
			// There is no validation here: any string produces a name. Null concatenates as empty
			// and gives voice_.dll; da_mads becomes voice_da_mads.dll.
			return "voice_" + voiceName + ".dll";
		}

		public static string GetVoiceLangFilename(string voiceName)
		{
			// The ?? "" keeps a null name away from Dictionary.ContainsKey, which throws on null.
			// No key is empty, so a null name ends at the null return.
			if (_voiceLangFilenames.ContainsKey(voiceName ?? ""))
			{
				return _voiceLangFilenames[voiceName];
			}

			return null;
		}

		public static string GetVoiceVoxFilename(string voiceName)
		{
			// Same null guard and the same null-for-unknown rule as GetVoiceLangFilename.
			if (_voiceVoxFilenames.ContainsKey(voiceName ?? ""))
			{
				return _voiceVoxFilenames[voiceName];
			}

			return null;
		}

		public static string GetVoiceDownloadUrl(string voiceName)
		{
			// Membership is tested against the download-name map rather than _validVoices, so
			// voices such as pl_ewa get a URL even though IsValidVoice rejects them.
			if (_voiceDownloadNames.ContainsKey(voiceName ?? ""))
			{
				// The mapped download name, not the voice key, goes into both the file parameter
				// and the hash. For example, en_us_ivy yields file=en-US-Ivy and hashes
				// "voiceen-US-Ivy" plus the secret, with version 6 unless VoiceVersion has been
				// changed.
				var url = string.Format(_downloadUrl + "?type={0}&version={1}&file={2}&hash={3}", "voice", OfflineContentHelper.VoiceVersion, Uri.EscapeDataString(_voiceDownloadNames[voiceName]), Cryptography.MD5(Encoding.UTF8.GetBytes("voice" + _voiceDownloadNames[voiceName] + _downloadSecret)));
				return url;
			}

			return null;
		}
	}
}
