/*
 * Tells whether a file cannot be opened for exclusive read-write access: any IOException,
 * including one for a missing file, counts as locked, and the test stream is closed at once.
 */
using System.IO;

namespace WeldaVio.Helpers
{
    public static class FileHelper
    {

        public static bool IsFileLocked(string filePath)
        {
            FileStream stream = null;

            try
            {
                stream = File.Open(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException) //file is locked
            {
                return true;
            }
            finally
            {
                if (stream != null) 
                    stream.Close();
            }

            //file is not locked
            return false;
        }
    }
}
