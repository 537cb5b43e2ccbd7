/*
 * Names the two ends of a selection: start and end.
 */
using System.Security;
using Microsoft.Win32;
using System.Runtime.InteropServices.ComTypes;

namespace WeldaVio.Readers
{
    public enum SelectionBoundary
    {
        Start,
        End
    }
}
