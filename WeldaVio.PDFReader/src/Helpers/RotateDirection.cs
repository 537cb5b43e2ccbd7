/*
 * Two rotation directions with explicit values 1 and 3, not 0 and 1.
 */
namespace WeldaVio.PDFReader.Helpers
{
    public enum RotateDirection
    {
        Clockwise = 1,
        CounterClockwise = 3
    }
}
