/*
 * Tri-state values where true is -1 and C-style true is 1, plus mixed and toggle.
 */
namespace WeldaVio.Readers
{
    public enum MsoTriState
    {
        msoCTrue = 1,
        msoFalse = 0,
        msoTriStateMixed = -2,
        msoTriStateToggle = -3,
        msoTrue = -1
    }
}
