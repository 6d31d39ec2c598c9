// Stands in for Inv.Syntax.TokenType and Inv.Syntax.Grammar of the Inv framework: the one-character tokens of the keyword text.
namespace Inv.Syntax
{
    // The numbers are fixed (SyntaxGrammar names some of them by number).
    public enum TokenType
    {
        Floor = 18,
        Door = 20,
        Trap = 24,
        Stash = 27,
        Wall = 28,
        Volatile = 31,
        Character = 33,
        Passage = 39,
        Bridge = 40,
        Prison = 41,
        Boulder = 43,
        Fixture = 46
    }

    // What the writer (and a reader of its text) agree on: the character each token is written as.
    public sealed class Grammar
    {
        public char GetSymbol(TokenType Token) => SymbolDictionary[Token];

        private static readonly Dictionary<TokenType, char> SymbolDictionary = new Dictionary<TokenType, char>
        {
            { TokenType.Floor, '=' },
            { TokenType.Door, '#' },
            { TokenType.Trap, '.' },
            { TokenType.Stash, ',' },
            { TokenType.Wall, '@' },
            { TokenType.Volatile, '&' },
            { TokenType.Character, '~' },
            { TokenType.Passage, '\\' },
            { TokenType.Bridge, '%' },
            { TokenType.Prison, '$' },
            { TokenType.Boulder, '+' },
            { TokenType.Fixture, '^' }
        };
    }
}
