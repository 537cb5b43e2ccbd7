using System.Collections.Generic;
using System.Linq;

namespace WeldaVio.GarveTec_API
{
    /// <summary>
    /// One phonetic spelling of a language: the written form "from" that a user may type for "to".
    /// </summary>
    [System.Serializable]
    public class PhoneticSpelling
    {
        public string From { get; private set; }
        public string To { get; private set; }
        public bool WordStart { get; private set; }
        public string Category { get; private set; }

        public PhoneticSpelling(string from, string to, bool wordStart, string category)
        {
            From = from;
            To = to;
            WordStart = wordStart;
            Category = category;
        }
    }

    [System.Serializable]
    public class PhoneticSpellings : List<PhoneticSpelling>
    {
        /// <summary>
        /// Returns the spelling for the pair, or null when the language has none.
        /// </summary>
        public PhoneticSpelling GetPhoneticSpelling(string from, string to)
        {
            return this.FirstOrDefault(ps => ps.From == from && ps.To == to);
        }
    }
}
