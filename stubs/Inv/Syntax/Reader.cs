// Stands in for Inv.Syntax.Reader of the Inv framework: reads back the keyword text that Writer writes (see Writer.cs for the format).
using System.Globalization;
using System.IO;
using System.Text;

namespace Inv.Syntax
{
    // Reads on demand: the caller knows what comes next and asks for it, so one character can mean different
    // things in different places (# is a door token or a colour). Space between tokens is skipped; Position
    // can be kept and restored to look further ahead.
    public class Reader
    {
        public Reader(TextReader TextReader, Grammar Grammar = null)
            : this(TextReader.ReadToEnd(), Grammar)
        {
        }
        public Reader(string Text, Grammar Grammar = null)
        {
            this.Text = Text;
            this.Grammar = Grammar ?? new Grammar();
        }

        public int Position { get; set; }

        public bool IsEnd()
        {
            SkipSpace();
            return Position >= Text.Length;
        }
        public bool NextIsSymbol(char Symbol)
        {
            SkipSpace();
            return Position < Text.Length && Text[Position] == Symbol;
        }
        public bool TryReadSymbol(char Symbol)
        {
            var Result = NextIsSymbol(Symbol);
            if (Result)
                Position++;
            return Result;
        }
        public void ReadSymbol(char Symbol)
        {
            if (!TryReadSymbol(Symbol))
                throw Error("'" + Symbol + "'");
        }
        public bool NextIsToken(TokenType Token) => NextIsSymbol(Grammar.GetSymbol(Token));
        public bool TryReadToken(TokenType Token) => TryReadSymbol(Grammar.GetSymbol(Token));
        public void ReadToken(TokenType Token) => ReadSymbol(Grammar.GetSymbol(Token));
        // A bare word: letters, digits and underscores.
        public bool NextIsKeyword(string Keyword)
        {
            SkipSpace();
            return string.CompareOrdinal(Text, Position, Keyword, 0, Keyword.Length) == 0 && WordEnd(Position) == Position + Keyword.Length;
        }
        public bool NextIsKeyword() => NextIsWord() && !char.IsAsciiDigit(Text[Position]);
        public bool TryReadKeyword(string Keyword)
        {
            var Result = NextIsKeyword(Keyword);
            if (Result)
                Position += Keyword.Length;
            return Result;
        }
        public void ReadKeyword(string Keyword)
        {
            if (!TryReadKeyword(Keyword))
                throw Error("'" + Keyword + "'");
        }
        public string ReadKeyword()
        {
            if (!NextIsKeyword())
                throw Error("a keyword");
            return ReadWord();
        }
        public bool NextIsIdentifier() => NextIsKeyword() || NextIsSymbol('\'');
        public string ReadIdentifier() => NextIsSymbol('\'') ? ReadQuoted('\'') : ReadKeyword();
        public bool NextIsString() => NextIsSymbol('"');
        public string ReadString() => ReadQuoted('"');
        public bool NextIsInteger()
        {
            SkipSpace();
            var Index = Position < Text.Length && Text[Position] == '-' ? Position + 1 : Position;
            return Index < Text.Length && char.IsAsciiDigit(Text[Index]);
        }
        public int ReadInteger()
        {
            if (!NextIsInteger())
                throw Error("an integer");
            var Start = Position;
            if (Text[Position] == '-')
                Position++;
            while (Position < Text.Length && char.IsAsciiDigit(Text[Position]))
                Position++;
            return int.Parse(Text.AsSpan(Start, Position - Start), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
        }
        public byte[] ReadHexadecimal()
        {
            SkipSpace();
            if (string.CompareOrdinal(Text, Position, "0x", 0, 2) != 0)
                throw Error("a hexadecimal");
            Position += 2;
            return Convert.FromHexString(ReadWord());
        }
        public Colour ReadColour()
        {
            ReadSymbol('#');
            return Colour.FromArgb(uint.Parse(ReadWord(), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture));
        }
        public DateTimeOffset ReadTimestamp()
        {
            SkipSpace();
            var Start = Position;
            while (Position < Text.Length && !char.IsWhiteSpace(Text[Position]) && Text[Position] != ';')
                Position++;
            return DateTimeOffset.ParseExact(Text.AsSpan(Start, Position - Start), "o", CultureInfo.InvariantCulture);
        }

        public FormatException Error(string Expected)
        {
            var Line = 1 + Text.AsSpan(0, Math.Min(Position, Text.Length)).Count('\n');
            var Found = Text.Substring(Position, Math.Min(20, Text.Length - Position));
            return new FormatException("Line " + Line + ": expected " + Expected + " but found '" + Found + "'.");
        }

        private readonly string Text;
        private readonly Grammar Grammar;

        private void SkipSpace()
        {
            while (Position < Text.Length && char.IsWhiteSpace(Text[Position]))
                Position++;
        }
        private bool NextIsWord()
        {
            SkipSpace();
            return WordEnd(Position) > Position;
        }
        private int WordEnd(int Index)
        {
            while (Index < Text.Length && (char.IsAsciiLetterOrDigit(Text[Index]) || Text[Index] == '_'))
                Index++;
            return Index;
        }
        private string ReadWord()
        {
            SkipSpace();
            var Start = Position;
            Position = WordEnd(Position);
            return Text.Substring(Start, Position - Start);
        }
        private string ReadQuoted(char Quote)
        {
            ReadSymbol(Quote);
            var Builder = new StringBuilder();
            while (Position < Text.Length && Text[Position] != Quote)
            {
                var C = Text[Position++];
                if (C == '\\' && Position < Text.Length)
                {
                    C = Text[Position++];
                    Builder.Append(C == 'n' ? '\n' : C == 'r' ? '\r' : C == 't' ? '\t' : C);
                }
                else
                {
                    Builder.Append(C);
                }
            }
            if (Position >= Text.Length)
                throw Error("a closing " + Quote);
            Position++;
            return Builder.ToString();
        }
    }
}
