/*
 * Splits the condition text into tokens for Parser. Every pattern is anchored with \G at the
 * current position and all are tried; the longest match sets the token type. LookAhead computes
 * the next non-white-space token and caches it. Scan returns that cached token and moves StartPos
 * past it, so repeated LookAhead calls between two Scans match only once. Init must run before the
 * first LookAhead, because Input is otherwise null.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace TinyPG.Sql
{
    #region Scanner

    /// <summary>
    /// Splits the WHERE condition into tokens. At each position the longest pattern match wins; on equal length the
    /// type listed first, so keywords win over identifiers. A character no pattern takes becomes an ERROR token.
    /// </summary>
    public class Scanner
    {
        public string Input;
        public int StartPos = 0;
        public int EndPos = 0;

        public readonly Dictionary<TokenType, Regex> Patterns = new Dictionary<TokenType, Regex>();
        public readonly List<TokenType> SkipList = new List<TokenType> { TokenType.WHITESPACE };
        private Token _lookAheadToken;

        public Scanner()
        {
            foreach (TokenType keyword in new[] { TokenType.AND, TokenType.OR, TokenType.NOT, TokenType.LIKE, TokenType.IS,
                TokenType.NULL, TokenType.IN, TokenType.BETWEEN })
            {
                // The enum name supplies the keyword text, and IgnoreCase lets "and" match. When a
                // keyword and an identifier match the same length, the first match found is kept,
                // since only a strictly longer match replaces it.
                Add(keyword, keyword + @"(?![\w@#$])");
            }
            // Two-character operators come first because a regex alternation takes the first
            // alternative that fits. Otherwise "<>" would scan as two COMPARE tokens.
            Add(TokenType.COMPARE, @"<>|!=|<=|>=|=|<|>");
            Add(TokenType.BRACKETOPEN, @"\(");
            Add(TokenType.BRACKETCLOSE, @"\)");
            Add(TokenType.COMMA, @",");
            Add(TokenType.IDENTIFIER, @"[\p{L}_@#][\w@#$]*");
            Add(TokenType.QUOTEDIDENTIFIER, @"\[(?:[^\]]|\]\])+\]");
            // A doubled quote stays inside the string, so 'it''s' is one STRING token;
            // QUOTEDIDENTIFIER treats ]] the same way.
            Add(TokenType.STRING, @"'(?:[^']|'')*'");
            // The sign belongs to the number, so "a>-5" scans as a, > and -5.
            Add(TokenType.NUMBER, @"[-+]?(?:\d+\.?\d*|\.\d+)(?:[eE][-+]?\d+)?");
            Add(TokenType.WHITESPACE, @"\s+");
        }

        private void Add(TokenType type, string pattern)
        {
            // \G pins each match to the start index passed to Match, so a pattern cannot skip
            // ahead to a later match.
            Patterns.Add(type, new Regex(@"\G(?:" + pattern + ")", RegexOptions.IgnoreCase));
        }

        public void Init(string input)
        {
            Input = input ?? string.Empty;
            StartPos = 0;
            EndPos = 0;
            _lookAheadToken = null;
        }

        /// <summary>
        /// Returns the next token and moves past it.
        /// </summary>
        public Token Scan()
        {
            Token token = LookAhead();
            _lookAheadToken = null;
            StartPos = token.EndPos;
            EndPos = token.EndPos;
            return token;
        }

        /// <summary>
        /// Returns the next token without moving past it; skipped tokens (white space) are passed over.
        /// </summary>
        public Token LookAhead()
        {
            if (_lookAheadToken != null)
            {
                return _lookAheadToken;
            }
            int pos = StartPos;
            Token token;
            do
            {
                token = new Token(pos, pos) { Type = TokenType.EOF };
                if (pos < Input.Length)
                {
                    // An unmatched character becomes a one-character ERROR token, so the position
                    // always advances and the parser reports that character as unexpected.
                    token = new Token(pos, pos + 1) { Type = TokenType.ERROR };
                    int length = 0;
                    foreach (KeyValuePair<TokenType, Regex> pattern in Patterns)
                    {
                        Match m = pattern.Value.Match(Input, pos);
                        if (m.Success && m.Length > length)
                        {
                            length = m.Length;
                            token = new Token(pos, pos + length) { Type = pattern.Key };
                        }
                    }
                }
                token.Text = Input.Substring(token.StartPos, token.Length);
                pos = token.EndPos;
            }
            while (SkipList.Contains(token.Type));
            _lookAheadToken = token;
            return token;
        }
    }

    #endregion

    #region Token

    public enum TokenType
    {
        // Non terminals
        Start,
        OrExpr,
        AndExpr,
        NotExpr,
        Predicate,
        Column,
        Literal,

        // Terminals
        EOF,
        ERROR,
        AND,
        OR,
        NOT,
        LIKE,
        IS,
        NULL,
        IN,
        BETWEEN,
        COMPARE,
        BRACKETOPEN,
        BRACKETCLOSE,
        COMMA,
        IDENTIFIER,
        QUOTEDIDENTIFIER,
        STRING,
        NUMBER,
        WHITESPACE
    }

    public class Token
    {
        public int StartPos;
        public int EndPos;
        public string Text;
        public TokenType Type;

        public Token(int start, int end)
        {
            StartPos = start;
            EndPos = end;
            Text = string.Empty;
        }

        public int Length
        {
            get { return EndPos - StartPos; }
        }

        public override string ToString()
        {
            // Lets Parser's error message say "end of text" where the EOF token's text would be
            // empty.
            return Type == TokenType.EOF ? "end of text" : Text;
        }
    }

    #endregion
}
