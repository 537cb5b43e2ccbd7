/*
 * Chooses a reader for a window. Each IReader type in the executing assembly, apart from four
 * excluded by name, is built with the window handle and asked to TryParse, and the first success
 * is returned. After that AutomationReader, then PDFXChangeReader are tried, and DefaultReader is
 * returned without a check.
 */
using System;
using System.Linq;
using System.Reflection;

namespace WeldaVio.Readers
{
    public static class ReaderFactory
    {
        public static Reader CreateReader(IntPtr hWnd)
        {
            var readers = Assembly.GetExecutingAssembly().GetTypes()
                                  .Where(t =>
                                  { 
                                      // The exclusions go by simple type name, so the fallback
                                      // readers and the base type are kept out of the first pass.
                                      return t.GetInterfaces().Contains(typeof(IReader))
                                             && t.Name != "Reader"
                                             && t.Name != "PDFXChangeReader"
                                             && t.Name != "DefaultReader"
                                             && t.Name != "AutomationReader";
                                  }).Select(t => Activator.CreateInstance(t, new object[] { hWnd }) as IReader);

            // Select is lazy, so each reader is only constructed when the loop reaches it, and
            // none after the first success.
            foreach (IReader reader in readers)
            {
                try
                {
                    if (reader.TryParse())
                    {
                        return reader as Reader;
                    }
                }
                catch (Exception e)
                {
                    // A throwing TryParse is logged and the next reader is tried.
                    Console.WriteLine("Reader factory, tryparse exception "+e.Message);
                }
            }

            var defaultReader = new AutomationReader(hWnd);
            if (defaultReader.TryParse())
            {
                return defaultReader;
            }

            var pdfXChangeReader = new PDFXChangeReader(hWnd);
            if (pdfXChangeReader.TryParse())
            {
                return pdfXChangeReader;
            }

            return new DefaultReader(hWnd);
        }
    }
}
