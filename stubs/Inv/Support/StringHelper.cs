// Stands in for Inv.Support.StringHelper of the Inv framework: small text conversions.
using System.Globalization;
using System.Text;

namespace Inv.Support
{
    public static class StringHelper
    {
        // The texts joined by Separator; null when there are none.
        public static string AsSeparatedText(this IEnumerable<string> Texts, string Separator) => Texts.Any() ? string.Join(Separator, Texts) : null;
        public static bool IsNullOrWhiteSpace(this string Text) => string.IsNullOrWhiteSpace(Text);
        // Upper-cases the first letter of each word: "magic missile" gives "Magic Missile".
        public static string ToTitleCase(string Text) => CultureInfo.InvariantCulture.TextInfo.ToTitleCase(Text);
        // Puts a space before each capital that starts a new word: "ArrowBack" gives "Arrow Back".
        public static string PascalCaseToTitleCase(this string Text)
        {
            var Builder = new StringBuilder(Text.Length + 8);
            for (var Index = 0; Index < Text.Length; Index++)
            {
                if (Index > 0 && char.IsUpper(Text[Index]) && (!char.IsUpper(Text[Index - 1]) || (Index + 1 < Text.Length && char.IsLower(Text[Index + 1]))))
                    Builder.Append(' ');
                Builder.Append(Text[Index]);
            }
            return Builder.ToString();
        }
        // Keeps letters, digits and underscores, and starts with an underscore when the first kept character is a digit.
        public static string ConvertToCSharpIdentifier(string Text)
        {
            var Builder = new StringBuilder(Text.Length + 1);
            foreach (var C in Text.Where(C => char.IsLetterOrDigit(C) || C == '_'))
            {
                if (Builder.Length == 0 && char.IsDigit(C))
                    Builder.Append('_');
                Builder.Append(C);
            }
            return Builder.ToString();
        }
        // The text before the first occurrence of Marker (all of it when Marker does not occur).
        public static string ExcludeAfter(string Text, string Marker)
        {
            var Index = Text.IndexOf(Marker, StringComparison.Ordinal);
            return Index < 0 ? Text : Text.Substring(0, Index);
        }
        // Word as it reads for Count things: "node" for 1, "nodes" otherwise.
        public static string Plural(string Word, int Count) => Count == 1 ? Word : Word + "s";
    }
}
