using System;

namespace WeldaVio.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// The first length characters, or the whole text when it is shorter.
        /// </summary>
        public static string Left(this string text, int length)
        {
            return text.Substring(0, Math.Min(Math.Max(length, 0), text.Length));
        }

        /// <summary>
        /// The last length characters, or the whole text when it is shorter.
        /// </summary>
        public static string Right(this string text, int length)
        {
            return text.Substring(text.Length - Math.Min(Math.Max(length, 0), text.Length));
        }
    }
}
