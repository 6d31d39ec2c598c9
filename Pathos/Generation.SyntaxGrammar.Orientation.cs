/*
 * Holds the lowercase keywords for the eight compass orientations as constants of the syntax
 * grammar, so each direction is written with one fixed word.
 */
using System;

namespace Pathos
{
    internal static partial class SyntaxGrammar
    {
        // Keywords of the eight quick orientations.
        public const String NorthKeyword = "north";
        /// <summary>
        /// Diagonal keywords are written as single words, with no space or hyphen.
        /// </summary>
        public const String NorthEastKeyword = "northeast";
        public const String EastKeyword = "east";
        public const String SouthEastKeyword = "southeast";
        public const String SouthKeyword = "south";
        public const String SouthWestKeyword = "southwest";
        public const String WestKeyword = "west";
        public const String NorthWestKeyword = "northwest";
    }
}
