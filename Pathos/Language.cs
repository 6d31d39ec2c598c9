/*
 * Defines the languages game text can be shown in, and the per-language clean-up applied to that
 * text. Each Language carries a code, a display name, a SearchAnywhere flag, an optional list of
 * dialect tags and an optional fix function. Fix runs that function over a string, or returns the
 * string untouched when there is none. Languages builds every instance once in its constructor,
 * keeps them in a register in the order written, and also exposes each one through a named
 * readonly field. Portuguese and German use the private helpers below, which rewrite angle-bracket
 * markers, and Korean passes Beldanex.Korean.ReplaceJosa.
 */
using System;
using System.Collections.Generic;

namespace Pathos
{
    public sealed class Language
    {
        /// <summary>
        /// DialectArray comes from params, so a language built with no dialect arguments gets an
        /// empty array rather than null. FixFunction may be null, which Fix treats as no change.
        /// </summary>
        internal Language(string Code, string Name, bool SearchAnywhere, Func<string, string> FixFunction, params string[] DialectArray)
        {
            this.Code = Code;
            this.Name = Name;
            this.SearchAnywhere = SearchAnywhere;
            this.FixFunction = FixFunction;
            this.DialectArray = DialectArray;
        }

        public string Code { get; }
        public string Name { get; }
        /// <summary>
        /// Passed straight through from the registration list; only the Japanese and both Chinese
        /// entries set it to true.
        /// </summary>
        public bool SearchAnywhere { get; }
        /// <summary>
        /// Exposes the constructor's own array as a read-only view: British English yields AU, NZ,
        /// GB and IE, while American English yields an empty list.
        /// </summary>
        public IReadOnlyList<string> Dialects => DialectArray;

        public override string ToString()
        {
            // Formats as code then name, e.g. "de - Deutsch".
            return Code + " - " + Name;
        }
        /// <summary>
        /// Returns Text unchanged when the language was registered with a null fix, so callers can
        /// pass every string through Fix whatever the language.
        /// </summary>
        internal string Fix(string Text)
        {
            return FixFunction == null ? Text : FixFunction(Text);
        }

        private readonly Func<string, string> FixFunction;
        private readonly string[] DialectArray;

        /// <summary>
        /// Static, so one Languages object, built at type initialisation, is shared by all code
        /// that reads Language.All.
        /// </summary>
        public static readonly Languages All = new Languages();
    }


    /// <summary>
    /// Catalogue of supported languages, offered both as an ordered list and as one readonly field
    /// per language.
    /// </summary>
    public sealed class Languages
    {
        internal Languages()
        {
            Register = new Inv.DistinctList<Language>();
            // Each field is assigned inside the argument list, so a field and its register entry
            // are the same instance. The register order matches the order written here, starting
            // with British English.
            Register.AddArray
            (
                BritishEnglish = new Language("en-British", "English (British)", false, null, "AU", "NZ", "GB", "IE"),
                AmericanEnglish = new Language("en-American", "English (American)", false, null),
                BrazilianPortuguese = new Language("pt", "Português Brasileiro", false, PortugueseFix.ReplaceOA),
                Bulgarian = new Language("bg", "Bulgarian", false, null),
                Czech = new Language("cs", "Czech", false, null),
                Filipino = new Language("fil", "Tagalog", false, null),
                French = new Language("fr", "Français", false, null),
                German = new Language("de", "Deutsch", false, GermanFix.ReplaceBrackets),
                Hebrew = new Language("he", "עברית", false, null),
                Hungarian = new Language("hu", "Magyar", false, null),
                Italian = new Language("it", "Italiano", false, null),
                Japanese = new Language("ja", "日本語", true, null), // no spaces in-between words when written in Japanese.
                Korean = new Language("ko", "한국어", false, Beldanex.Korean.ReplaceJosa),
                Persian = new Language("fa", "فارسی", false, null),
                Polish = new Language("pl", "Polski", false, null),
                Romanian = new Language("ro", "Română", false, null),
                Russian = new Language("ru", "Русский", false, null),
                Serbian = new Language("sr", "Srpski", false, null),
                Slovenian = new Language("sl", "Slovene", false, null),
                Spanish = new Language("es", "Español", false, null),
                Thai = new Language("th", "ภาษาไทย", false, null),
                Turkish = new Language("tr", "Türkçe", false, null),
                Ukrainian = new Language("uk", "Українська", false, null),
                Vietnamese = new Language("vi", "Tiếng Việt", false, null),
                TraditionalChinese = new Language("zh-Traditional", "繁體中文", true, null, "TW", "HK"),
                SimplifiedChinese = new Language("zh-Simplified", "简体中文", true, null) // no spaces in-between words when written in Chinese.
            );
        }

        /// <summary>
        /// Read-only view over the register, in registration order.
        /// </summary>
        public IReadOnlyList<Language> List => Register;
        public int Count => Register.Count;

        public readonly Language BritishEnglish;
        public readonly Language AmericanEnglish;
        public readonly Language BrazilianPortuguese;
        public readonly Language Bulgarian;
        public readonly Language Czech;
        public readonly Language Filipino;
        public readonly Language French;
        public readonly Language German;
        public readonly Language Hebrew;
        public readonly Language Hungarian;
        public readonly Language Italian;
        public readonly Language Japanese;
        public readonly Language Korean;
        public readonly Language Persian;
        public readonly Language Polish;
        public readonly Language Romanian;
        public readonly Language Russian;
        public readonly Language Serbian;
        public readonly Language Slovenian;
        public readonly Language Spanish;
        public readonly Language Thai;
        public readonly Language Turkish;
        public readonly Language Ukrainian;
        public readonly Language Vietnamese;
        public readonly Language TraditionalChinese;
        public readonly Language SimplifiedChinese;

        private readonly Inv.DistinctList<Language> Register;

        /// <summary>
        /// Brazilian Portuguese fix-up that resolves angle-bracket markers by matching the marker's
        /// final o or a to the ending of the first word inside it.
        /// </summary>
        private static class PortugueseFix
        {
            /// <summary>
            /// First words listed here never have an a marker turned into o. A listed word that
            /// does not end in o, such as fonte, also has an o marker turned into a.
            /// </summary>
            private static readonly HashSet<string> OExceptionSet;
            /// <summary>
            /// First words listed here keep an o marker as o even when the a branch is taken, e.g.
            /// moeda.
            /// </summary>
            private static readonly HashSet<string> AExceptionSet;

            static PortugueseFix()
            {
                OExceptionSet = new HashSet<string>()
                {
                    "fonte",
                    "poção",
                    "ração"
                };
                AExceptionSet = new HashSet<string>()
                {
                    "baú",
                    "moeda"
                };
            }

            /// <summary>
            /// Repeatedly takes the first &lt;...&gt; marker, trims its content, and replaces the
            /// whole marker with the rewritten content, until no '&lt;' with a following '&gt;'
            /// remains.
            /// </summary>
            public static string ReplaceOA(string Source)
            {
                var Result = Source;

                // Text with no '<' skips the loop and is returned as is.
                var BeginInx = Result.IndexOf('<');

                while (BeginInx >= 0)
                {
                    var EndInx = Result.IndexOf('>', BeginInx + 1);
                    // IndexOf returns -1 when no '>' follows, which is below BeginInx, so the loop
                    // stops and the rest of the text, that '<' included, is left as is.
                    if (EndInx <= BeginInx)
                        break; // no closing bracket.

                    var Word = Result.Substring(BeginInx + 1, EndInx - BeginInx - 1).Trim();

                    // An empty or whitespace-only marker such as "< >" is deleted outright.
                    if (Word.Length == 0)
                    {
                        Result = Result.Remove(BeginInx, EndInx - BeginInx + 1);
                    }
                    else
                    {
                        var Suffix = Word[Word.Length - 1];
                        // A trailing '|' becomes a trailing space, and a space suffix makes both
                        // checks below leave the content otherwise as written. For example, "<d|>"
                        // becomes "d ", and "<a|b|>" becomes "a|b " with its inner bar kept.
                        if (Suffix == '|')
                        {
                            Suffix = ' ';
                            Word = Word.Substring(0, Word.Length - 1) + ' ';
                        }

                        // Only without a trailing '|' does every '|' become a space, e.g.
                        // "<livro|a>" becomes "livro a" before the ending check.
                        if (Suffix != ' ')
                            Word = Word.Replace('|', ' ');

                        if (Suffix != ' ')
                        {
                            // only process articles. not prefixes.

                            // fix-up any dual-gender adjectives.
                            var FirstWord = Word.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[0];

                            // The content is trimmed and its last character is neither space nor
                            // '|', so the split always yields at least one word.
                            var ExistingSuffix = FirstWord[FirstWord.Length - 1];
                            // Worked cases: "<livro a>" has first word livro ending in o, so the
                            // final a becomes o, giving "livro o". "<fonte o>" ends in e, but
                            // fonte is in OExceptionSet, so the final o becomes a, giving "fonte
                            // a". "<moeda o>" keeps its o because moeda is in AExceptionSet.
                            if (ExistingSuffix == 'o')
                            {
                                if (Suffix == 'a' && !OExceptionSet.Contains(FirstWord))
                                    Word = ReplaceAt(Word, Word.Length - 1, 'o');
                            }
                            else if (ExistingSuffix == 'a' || OExceptionSet.Contains(FirstWord))
                            {
                                if (Suffix == 'o' && !AExceptionSet.Contains(FirstWord))
                                    Word = ReplaceAt(Word, Word.Length - 1, 'a');
                            }
                        }

                        // Swaps the whole marker, brackets included, for the rewritten content at
                        // the same position.
                        Result = Result.Remove(BeginInx, EndInx - BeginInx + 1).Insert(BeginInx, Word);
                    }

                    // Rescans from the start, because the replacement changes the text length and
                    // shifts later positions.
                    BeginInx = Result.IndexOf('<');
                }

                return Result;
            }

            /// <summary>
            /// Returns a copy of Source with one character replaced; Index must lie inside the
            /// string.
            /// </summary>
            private static string ReplaceAt(string Source, int Index, char NewChar)
            {
                var Result = Source.ToCharArray();
                Result[Index] = NewChar;
                return new string(Result);
            }
        }

        private static class GermanFix
        {
            /// <summary>
            /// An empty marker "&lt;&gt;" is removed and any other angle brackets become
            /// parentheses, e.g. "Apfel&lt;n&gt;" becomes "Apfel(n)". The empty-marker pass must
            /// run first, or "&lt;&gt;" would turn into "()".
            /// </summary>
            public static string ReplaceBrackets(string Source)
            {
                return Source.Replace("<>", "").Replace("<", "(").Replace(">", ")");
            }
        }
    }
}
