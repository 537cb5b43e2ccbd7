/*
 * Supports the SDK wrapper with a pane layout step, an exception type for SDK failures, and an
 * IStream adapter that lets the SDK read and write a .NET stream. The adapter passes each COM call
 * on to the wrapped stream. It writes counts and positions through the out pointers the COM caller
 * supplies, skipping any pointer that is zero.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using WeldaVio.PDFReader.Helpers;
using PDFXEdit;

namespace WeldaVio.PDFReader.PDFXC
{
    public partial class SDKWrapper
    {
        /// <summary>
        /// Gives a side pane the reader's layout before it is shown or hidden: the pane keeps its
        /// minimal width, as the panes set up when a document opens.
        /// </summary>
        private static void SetPaneLayout(IPXV_DocumentView docView, IUIX_Obj paneObj)
        {
            // The pane itself and the layout object of all the view's panes both get the
            // left-minimal-width flag, passed as both arguments.
            paneObj.SetStyle((long)PaneMask.kpaneLeftMinimalWidth, (long)PaneMask.kpaneLeftMinimalWidth);
            docView.Panes.Layout.Obj.SetStyle((long)PaneMask.kpaneLeftMinimalWidth, (long)PaneMask.kpaneLeftMinimalWidth);
        }
    }

    /// <summary>
    /// A failure of the editor SDK; the message is the SDK's own text (see SDKWrapper.FormatError).
    /// </summary>
    public class PDFXCException : Exception
    {
        public PDFXCException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Hands a .NET stream to the SDK as a COM stream.
    /// </summary>
    public class DefaultStream : IStream
    {
        private readonly Stream _stream;

        /// <summary>
        /// The adapter never disposes the wrapped stream, so the caller keeps ownership of it and
        /// closes it.
        /// </summary>
        public DefaultStream(Stream stream)
        {
            _stream = stream;
        }

        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            // The reported count may be less than cb, and is 0 at the end of the stream.
            int read = _stream.Read(pv, 0, cb);
            if (pcbRead != IntPtr.Zero)
                Marshal.WriteInt32(pcbRead, read);
        }

        public void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            _stream.Write(pv, 0, cb);
            // The full cb is reported as written, because Stream.Write either writes every byte or
            // throws.
            if (pcbWritten != IntPtr.Zero)
                Marshal.WriteInt32(pcbWritten, cb);
        }

        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
        {
            // The COM seek origins (set, current, end) match the values of SeekOrigin's Begin,
            // Current and End, so the cast maps them directly.
            long position = _stream.Seek(dlibMove, (SeekOrigin)dwOrigin);
            if (plibNewPosition != IntPtr.Zero)
                Marshal.WriteInt64(plibNewPosition, position);
        }

        public void SetSize(long libNewSize)
        {
            _stream.SetLength(libNewSize);
        }

        public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag)
        {
            pstatstg = new System.Runtime.InteropServices.ComTypes.STATSTG { type = 2, cbSize = _stream.Length };
        }

        public void Commit(int grfCommitFlags)
        {
            _stream.Flush();
        }

        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
        {
            var buffer = new byte[cb];
            // A single read fills as much of the buffer as the stream gives. Only those bytes go
            // to the target, and that same count is reported as both read and written.
            int read = _stream.Read(buffer, 0, (int)cb);
            pstm.Write(buffer, read, IntPtr.Zero);
            if (pcbRead != IntPtr.Zero)
                Marshal.WriteInt64(pcbRead, read);
            if (pcbWritten != IntPtr.Zero)
                Marshal.WriteInt64(pcbWritten, read);
        }

        public void Clone(out IStream ppstm)
        {
            // The clone wraps the same .NET stream, so the two share one position.
            ppstm = new DefaultStream(_stream);
        }

        public void Revert()
        {
        }

        public void LockRegion(long libOffset, long cb, int dwLockType)
        {
        }

        public void UnlockRegion(long libOffset, long cb, int dwLockType)
        {
        }
    }
}
