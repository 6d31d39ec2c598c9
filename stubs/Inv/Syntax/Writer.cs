// Stands in for Inv.Syntax.Writer of the Inv framework: write the keyword text of saved quests and adventures.
using System.Globalization;
using System.IO;
using System.Text;

namespace Inv.Syntax
{
    // The text is regular: keywords as given; identifiers bare when they are letters, digits and underscores
    // (not starting with a digit), otherwise in single quotes; strings in double quotes; both quoted forms
    // escape \ and their quote as \\ \' \" and line breaks and tabs as \n \r \t. Integers are invariant
    // decimals, hexadecimal is 0x and two upper-case digits per byte, colours #AARRGGBB, timestamps
    // round-trip ISO 8601 (yyyy-MM-ddTHH:mm:ss.fffffffzzz). Lines end with \n; one indent is two spaces.
    public class Writer
    {
        public Writer(TextWriter TextWriter, Grammar Grammar = null)
        {
            this.TextWriter = TextWriter;
            this.Grammar = Grammar ?? new Grammar();
            TextWriter.NewLine = "\n";
        }

        public void WriteSpace() => TextWriter.Write(' ');
        public void WriteLine() => TextWriter.WriteLine();
        public void WriteIndent() => TextWriter.Write(new string(' ', IndentLevel * 2));
        // Ends the line and starts the next one a level deeper than the current scope: a continued statement.
        public void WriteLineAndIndent()
        {
            TextWriter.WriteLine();
            TextWriter.Write(new string(' ', (IndentLevel + 1) * 2));
        }
        // A brace on its own indented line; what follows is a level deeper until the matching close.
        public void WriteOpenScope()
        {
            WriteIndent();
            TextWriter.WriteLine('{');
            IndentLevel++;
        }
        public void WriteCloseScope()
        {
            IndentLevel--;
            WriteIndent();
            TextWriter.WriteLine('}');
        }
        public void WriteKeyword(string Keyword) => TextWriter.Write(Keyword);
        public void WriteIdentifier(string Identifier)
        {
            if (Identifier.Length > 0 && !char.IsAsciiDigit(Identifier[0]) && Identifier.All(C => char.IsAsciiLetterOrDigit(C) || C == '_'))
                TextWriter.Write(Identifier);
            else
                WriteQuoted(Identifier, '\'');
        }
        public void WriteString(string Text) => WriteQuoted(Text ?? "", '"');
        public void WriteInteger(long Integer) => TextWriter.Write(Integer.ToString(CultureInfo.InvariantCulture));
        // The digits come already formatted (for example zero-padded coordinates).
        public void WriteNumber(string Digits) => TextWriter.Write(Digits);
        public void WriteHexadecimal(byte[] ByteArray) => TextWriter.Write("0x" + Convert.ToHexString(ByteArray));
        public void WriteColour(Colour Colour) => TextWriter.Write(Colour.ToString());
        public void WriteTimestamp(DateTimeOffset Timestamp) => TextWriter.Write(Timestamp.ToString("o", CultureInfo.InvariantCulture));
        public void WriteToken(TokenType Token) => TextWriter.Write(Grammar.GetSymbol(Token));
        public void WriteSemicolon() => TextWriter.Write(';');
        public void WriteColon() => TextWriter.Write(':');
        public void WriteComma() => TextWriter.Write(',');
        public void WriteOpenBrace() => TextWriter.Write('{');
        public void WriteCloseBrace() => TextWriter.Write('}');
        public void WriteOpenRound() => TextWriter.Write('(');
        public void WriteCloseRound() => TextWriter.Write(')');
        public void WriteOpenAngle() => TextWriter.Write('<');
        public void WriteCloseAngle() => TextWriter.Write('>');
        public void WriteForwardSlash() => TextWriter.Write('/');
        public void WritePipe() => TextWriter.Write('|');
        public void WritePlus() => TextWriter.Write('+');
        public void WriteMinus() => TextWriter.Write('-');
        public void WriteAt() => TextWriter.Write('@');
        public void WriteEqualSign() => TextWriter.Write('=');
        public void WriteExclamationPoint() => TextWriter.Write('!');
        public void WriteTilde() => TextWriter.Write('~');

        // The text written so far, when writing to the writer's own string buffer.
        public override string ToString() => TextWriter.ToString();

        private readonly TextWriter TextWriter;
        private readonly Grammar Grammar;
        private int IndentLevel;

        private void WriteQuoted(string Text, char Quote)
        {
            var Builder = new StringBuilder(Text.Length + 2);
            Builder.Append(Quote);
            foreach (var C in Text)
            {
                switch (C)
                {
                    case '\\': Builder.Append(@"\\"); break;
                    case '\n': Builder.Append(@"\n"); break;
                    case '\r': Builder.Append(@"\r"); break;
                    case '\t': Builder.Append(@"\t"); break;
                    default:
                        if (C == Quote)
                            Builder.Append('\\');
                        Builder.Append(C);
                        break;
                }
            }
            Builder.Append(Quote);
            TextWriter.Write(Builder.ToString());
        }
    }
}
