/*
 * Holds a fixed table from locale tag to the voices for it, each voice key mapped to a short name,
 * and looks up one locale's voices. The keys have the same form as the voice strings TTSPlayer
 * compares, such as "ar_ali". A locale not in the table yields an empty dictionary instead of an
 * error.
 */
using System.Collections.Generic;

namespace WeldaVio.TTS
{
    public static class Voices
    {
        /// <summary>
        /// Lookups are exact and case-sensitive, since the dictionaries use the default string
        /// comparer: "en-gb" finds nothing while "en-GB" finds three voices. The table has 20
        /// locales with one to six voices each; "en-US" is the only one with six.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> _voices = new Dictionary<string, Dictionary<string, string>>{
            {
                "ar-EG", new Dictionary<string, string> {
                    { "ar_ali", "Ali"}
                }
            },
            {
                "cy-WA", new Dictionary<string, string> {
                    { "cy_gwyneth", "Gwyneth"}
                }
            },
            {
                "da-DK", new Dictionary<string, string> {
                    { "da_naja", "Naja"}, { "da_mads", "Mads"}
                }
            },
            {
                "de-DE", new Dictionary<string, string> {
                    { "de_hans", "Hans"}, { "de_marlene", "Marlene"}
                }
            },
            {
                "en-AU", new Dictionary<string, string> {
                    { "en_au_nicole", "Nicole"}, { "en_au_russell", "Russell"}
                }
            },
            {
                "en-GB", new Dictionary<string, string> {
                    { "en_gb_amy", "Amy"}, {"en_gb_brian", "Brian"}, { "en_gb_emma", "Emma" }
                }
            },
            {
                "en-US", new Dictionary<string, string> {
                    { "en_us_ivy", "Ivy"}, {"en_us_joey", "Joey"}, {"en_us_kendra", "Kendra"}, {"en_us_kimberly", "Kimberly"}, {"en_us_salli", "Salli"}, {"en_us_joanna", "Joanna"}
                }
            },
            {
                "en-WA", new Dictionary<string, string> {
                    { "en_wls_geraint", "Geraint"}
                }
            },
            {
                "es-ES", new Dictionary<string, string> {
                    { "es_conchita", "Conchita"}, {"es_enrique", "Enrique"}
                }
            },
            {
                "es-US", new Dictionary<string, string> {
                    { "es_us_miguel", "Miguel"}, {"es_us_penelope", "Penelope"}
                }
            },
            {
                "fr-CA", new Dictionary<string, string> {
                    { "fr_ca_chantal", "Chantal"}
                }
            },
            {
                "fr-FR", new Dictionary<string, string> {
                    { "fr_celine", "Celine"}, {"fr_mathieu", "Mathieu"}
                }
            },
            {
                "is-IS", new Dictionary<string, string> {
                    { "is_dora", "Dora"}, {"is_karl", "Karl"}
                }
            },
            {
                "it-IT", new Dictionary<string, string> {
                    { "it_carla", "Carla"}, {"it_giorgio", "Giorgio"}
                }
            },
            {
                "nl-NL", new Dictionary<string, string> {
                    { "nl_lotte", "Lotte"}, {"nl_ruben", "Ruben"}
                }
            },
            {
                "nb-NO", new Dictionary<string, string> {
                    { "nb_no_olav", "Olav"}, {"nb_no_bente", "Bente"}, { "nb_no_liv", "Liv" }
                }
            },
            {
                "nn-NO", new Dictionary<string, string> {
                    { "nn_no_symre", "Symre"}
                }
            },
            {
                "pl-PL", new Dictionary<string, string> {
                    { "pl_ewa", "Ewa"}, {"pl_jacek", "Jacek"}, {"pl_jan", "Jan"}, { "pl_maja", "Maja" }
                }
            },
            {
                "ro-RO", new Dictionary<string, string> {
                    { "ro_carmen", "Carmen"}
                }
            },
            {
                "sv-SE", new Dictionary<string, string> {
                    { "sv_se_astrid", "Astrid"}, {"sv_se_nils", "Nils"}
                }
            }
};

        /// <summary>
        /// A null locale is replaced before the lookup because Dictionary.TryGetValue throws
        /// ArgumentNullException on a null key. A match returns the stored inner dictionary itself,
        /// not a copy, so changes a caller makes show up in later lookups. A locale not in the
        /// table gets a new empty dictionary on each call.
        /// </summary>
        public static Dictionary<string, string> GetByLocale(string locale)
        {
            locale = locale ?? "";

            if (_voices.TryGetValue(locale, out Dictionary<string, string> deviceVoices))
                return deviceVoices;

            return new Dictionary<string, string>();
        }
    }
}
