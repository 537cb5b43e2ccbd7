/*
 * Immutable pair of a page number and a character offset, set once by the constructor.
 */
namespace WeldaVio.PDFReader.Helpers
{
    public class CharacterIndexInfo
    {
        public int Page { get; }
        public int Offset { get; }

        public CharacterIndexInfo(int page, int offSet)
        {
            Page = page;
            Offset = offSet;
        }
    }
}
