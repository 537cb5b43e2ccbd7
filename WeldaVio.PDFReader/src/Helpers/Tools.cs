/*
 * Five tool choices; Hand is zero, the default for unset values.
 */
namespace WeldaVio.PDFReader.Helpers
{
    public enum Tools
    {
        Hand,
        Select,
        StickyNote,
        Text,
        Highlight
    }
}
