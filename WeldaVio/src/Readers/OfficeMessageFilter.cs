/*
 * Declares enums used by the readers and a managed declaration of the COM IOleMessageFilter
 * interface. The interface derives from IUnknown. PreserveSig makes each method return its int
 * result to COM directly instead of turning it into exceptions.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WeldaVio.Readers
{
    public enum MsoTriState
    {
        msoCTrue = 1,
        msoFalse = 0,
        msoTriStateMixed = -2,
        msoTriStateToggle = -3,
        /// <summary>
        /// There are two true values, msoTrue (-1) and msoCTrue (1), so a check against one value
        /// misses the other.
        /// </summary>
        msoTrue = -1
    }

    public enum SelectionBoundary
    {
        Start,
        End
    }

    /// <summary>
    /// COM matches the interface by this Guid, so it must not change.
    /// </summary>
    [ComImport, Guid("00000016-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IOleMessageFilter
    {
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType);
    }
}
