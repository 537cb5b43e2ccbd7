/*
 * Two stamp view states; Readonly is zero, so unset fields default to it.
 */
namespace WeldaVio.PDFReader.Helpers
{
    public enum StampViewStates
    {
        Readonly,
        Editable
    }
}
