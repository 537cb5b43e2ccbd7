/*
 * Holds an immutable dictionary result whose readonly fields are assigned once in the constructor.
 * It pairs Index-style word fields with a Content string.
 */
namespace WeldaVio.Dictionary
{
    public class Result
    {
        public readonly int Id;
        public readonly string Inflection;
        public readonly string Lemma;
        public readonly string Variation;
        public readonly string PartOfSpeech;
        public readonly string Content;

        /// <summary>
        /// Inflection comes before lemma in the parameter order, so positional callers must follow
        /// this order exactly.
        /// </summary>
        public Result(int id, string inflection, string lemma, string variation, string partOfSpeech, string content)
        {
            Id = id;
            Inflection = inflection;
            Lemma = lemma;
            Variation = variation;
            PartOfSpeech = partOfSpeech;
            Content = content;
        }
    }
}
