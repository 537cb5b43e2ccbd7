/*
 * Three page-range kinds; All, being zero, is the enum's default value.
 */
namespace WeldaVio.PDFReader.Helpers
{
    public enum PageRangeType
    {
        All,
        Current,
        Range
    }
}
