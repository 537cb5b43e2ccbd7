/*
 * Selection state: unknown, nothing selected, or something selected.
 */
using System.Security;
using Microsoft.Win32;
using System.Runtime.InteropServices.ComTypes;

namespace WeldaVio.Readers
{
    public enum SelectionState
    {
        Unknown,
        None,
        Selected
    }
}
