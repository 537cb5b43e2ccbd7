/*
 * Contract for a reader whose TryParse reports success as a boolean.
 */
using System;
using System.Security;
using Microsoft.Win32;
using System.Runtime.InteropServices.ComTypes;

namespace WeldaVio.Readers
{
    public interface IReader
    {
        Boolean TryParse();
    }
}
