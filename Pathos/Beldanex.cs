namespace Pathos
{
    /// <summary>
    /// Fixes for text in particular languages.
    /// </summary>
    public static class Beldanex
    {
        public static class Korean
        {
            /// <summary>
            /// Chooses each particle written with both forms, such as 을(를) or (으)로, by whether
            /// the syllable before it ends in a consonant. After anything but a Hangul syllable the
            /// text is left as written.
            /// </summary>
            public static string ReplaceJosa(string Source)
            {
                if (string.IsNullOrEmpty(Source))
                    return Source;

                return JosaRegex.Replace(Source, Match =>
                {
                    var Index = Match.Index - 1;
                    if (Index < 0 || Source[Index] < 0xAC00 || Source[Index] > 0xD7A3)
                        return Match.Value;

                    var Final = (Source[Index] - 0xAC00) % 28;
                    var Pair = JosaDictionary[Match.Value];

                    // (으)로 takes 로 after a vowel and after ㄹ, which is final number 8.
                    if (Match.Value == "(으)로")
                        return Final == 0 || Final == 8 ? Pair.Vowel : Pair.Consonant;

                    return Final == 0 ? Pair.Vowel : Pair.Consonant;
                });
            }

            private static readonly Dictionary<string, (string Consonant, string Vowel)> JosaDictionary = new Dictionary<string, (string, string)>()
            {
                { "은(는)", ("은", "는") }, { "는(은)", ("은", "는") },
                { "이(가)", ("이", "가") }, { "가(이)", ("이", "가") },
                { "을(를)", ("을", "를") }, { "를(을)", ("을", "를") },
                { "과(와)", ("과", "와") }, { "와(과)", ("과", "와") },
                { "(으)로", ("으로", "로") }
            };
            private static readonly System.Text.RegularExpressions.Regex JosaRegex = new System.Text.RegularExpressions.Regex(string.Join("|", JosaDictionary.Keys.Select(System.Text.RegularExpressions.Regex.Escape)));
        }
    }
}
