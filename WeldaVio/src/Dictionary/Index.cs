/*
 * Maps a dictionary index row to LINQ to SQL columns through Column attributes. Each property
 * binds to the lowercase column name given in its attribute.
 */
using System.Data.Linq.Mapping;

namespace WeldaVio.Dictionary
{
    public class Index
    {
        [Column(Name = "id")]
        public int Id { get; set; }

        [Column(Name = "lemma")]
        public string Lemma { get; set; }

        [Column(Name = "inflection")]
        public string Inflection { get; set; }

        [Column(Name = "variation")]
        public string Variation { get; set; }

        /// <summary>
        /// The Name strings, not the property names, decide the binding, so PartOfSpeech reads
        /// "pos" and DictionaryId reads "dictionary_id".
        /// </summary>
        [Column(Name = "pos")]
        public string PartOfSpeech { get; set; }

        [Column(Name = "dictionary_id")]
        public int DictionaryId { get; set; }

        [Column(Name = "offset")]
        public int Offset { get; set; }

        [Column(Name = "length")]
        public int Length { get; set; }
    }
}
