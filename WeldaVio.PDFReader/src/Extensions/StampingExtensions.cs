/*
 * Converts a WPF color to the name of a matching `Colors` property, looking it up in a
 * name-to-color table built once by reflection, and compares two stamp lists field by field.
 */
using WeldaVio.PDFReader.Stamping;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Media;

namespace WeldaVio.PDFReader.Extensions
{
    internal static class StampingExtensions
    {
        private static readonly Dictionary<string, Color> KnownColors;

        static StampingExtensions()
        {
            KnownColors = new Dictionary<string, Color>();

            foreach (var prop in typeof(Colors).GetProperties())
            {
                KnownColors[prop.Name] = (Color)prop.GetValue(typeof(Colors), null);
            }
        }

        /// <summary>
        /// Matches on all four channels, alpha included, so a half-transparent red finds no name.
        /// Returns the first matching name in the table's enumeration order, or null when no named
        /// color matches.
        /// </summary>
        public static string ToNamedColorString(this Color color)
        {

            foreach (var colorPair in KnownColors)
            {
                if (color.A == colorPair.Value.A &&
                    color.R == colorPair.Value.R &&
                    color.G == colorPair.Value.G &&
                    color.B == colorPair.Value.B)
                {
                    return colorPair.Key;
                }
            }

            return null;
        }

        public static bool IsIdenticalTo(this List<Stamp> stamps, List<Stamp> compareStamps)
        {
            // Lists of different sizes can never match, so this check avoids the join.
            if (stamps.Count != compareStamps.Count) return false;

            // Pairs stamps by equal Text, keeps only the pairs whose position, size, font, color
            // and deprecation flag also agree, and then compares the number of kept pairs with the
            // list size.
            var matchingStamps = stamps.Join(compareStamps, s => s.Text, c => c.Text, (s, c) => new { s, c })
                .Where(a => a.c.Page == a.s.Page && a.c.X == a.s.X && a.c.Y == a.s.Y && a.c.Width == a.s.Width && a.c.Height == a.s.Height && a.c.Font == a.s.Font && a.c.FontSize == a.s.FontSize && a.c.Color == a.s.Color && a.c.IsDeprecated == a.s.IsDeprecated)
                .Select(a => a.s);

            return matchingStamps.Count() == compareStamps.Count;
        }
    }
}
