using WeldaVio.Helpers;
using PDFXEdit;
using System;

namespace WeldaVio.PDFReader.Extensions
{
    static internal class PDFXCExtensions
    {
        public static uint GetCharLineIndex(this IPXC_PageText pageText, uint charIndex)
        {
            try
            {
                uint lineIndex = pageText.get_CharLineIndex(charIndex);
                // For an end-exclusive index that opens a new line, the previous line is used, so
                // a range end stays on the line of its last character.
                if (charIndex > 0 && lineIndex > 0 && pageText.get_CharLineIndex(charIndex - 1) < lineIndex)
                    lineIndex--;
                return lineIndex;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, ex.Message);
                // Falls back to the line of the previous character, for example when the index is
                // past the page's last character; the first character has none and is on line 0.
                return charIndex > 0 ? pageText.get_CharLineIndex(charIndex - 1) : 0;
            }
        }
    }
}
