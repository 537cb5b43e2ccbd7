/*
 * Three save outcomes; Save is zero and so the default value.
 */
namespace WeldaVio.PDFReader.Helpers
{
    public enum SaveStates
    {
        Save,
        DoNotSave,
        Cancel
    }
}
