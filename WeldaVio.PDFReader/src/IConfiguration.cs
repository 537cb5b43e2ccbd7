/*
 * Declares settings held in two string-keyed dictionaries, one of stamp lists and one of
 * passwords, plus a parameterless Save method.
 */
using WeldaVio.PDFReader.Stamping;
using System.Collections.Generic;

namespace WeldaVio.PDFReader
{
    public interface IConfiguration
    {
        #region [ Variables ]

        Dictionary<string, List<Stamp>> StampDictionary { get; set; }

        Dictionary<string, string> DocumentPasswords { get; set; }
        #endregion

        #region [ Methods ]

        void Save();

        #endregion
    }
}
