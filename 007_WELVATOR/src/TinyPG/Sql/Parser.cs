/*
 * Builds a ParseTree from the scanner's tokens for a WHERE condition by recursive descent, with
 * one method per grammar rule. Each rule method adds its node under the parent and fills it with
 * the tokens it consumes. Next peeks at the scanner and records each type it tries in _expected.
 * Expect consumes a matching token or calls Error, which logs what was tried and throws
 * ParseStopped. Parse resets all state and catches that exception, so on failure the caller gets
 * the nodes built so far and exactly one error.
 */
using System;
using System.Collections.Generic;

namespace TinyPG.Sql
{
    /// <summary>
    /// Recursive descent parser of the condition the user types after "SELECT * FROM &lt;table&gt; WHERE":
    /// <code>
    /// Start     -> OrExpr EOF
    /// OrExpr    -> AndExpr (OR AndExpr)*
    /// AndExpr   -> NotExpr (AND NotExpr)*
    /// NotExpr   -> NOT NotExpr | '(' OrExpr ')' | Predicate
    /// Predicate -> Column ( COMPARE Literal | IS NOT? NULL
    ///                     | NOT? ( LIKE STRING | IN '(' Literal (',' Literal)* ')' | BETWEEN Literal AND Literal ) )
    /// Column    -> IDENTIFIER | QUOTEDIDENTIFIER
    /// Literal   -> STRING | NUMBER
    /// </code>
    /// Parsing stops at the first error, which goes into ParseTree.Errors.
    /// </summary>
    public class Parser
    {
        private readonly Scanner _scanner;
        private ParseTree _tree;
        /// <summary>
        /// Token types tried since the last consumed token; Expect clears the list on success, so
        /// an error names only the alternatives at the failing spot. For "a XYZ" the message lists
        /// COMPARE, IS, NOT, LIKE, IN and BETWEEN.
        /// </summary>
        private readonly List<TokenType> _expected = new List<TokenType>();

        /// <summary>
        /// Thrown at the first error, to leave every rule at once.
        /// </summary>
        private class ParseStopped : Exception
        {
        }

        public Parser(Scanner scanner)
        {
            _scanner = scanner;
        }

        public ParseTree Parse(string input)
        {
            // A new tree, a cleared list and a re-initialised scanner let one Parser instance
            // parse many inputs in turn.
            _tree = new ParseTree();
            _expected.Clear();
            _scanner.Init(input);
            try
            {
                ParseStart(_tree);
            }
            catch (ParseStopped)
            {
            }
            return _tree;
        }

        #region Tokens

        /// <summary>
        /// Whether the next token is of the type; the type is remembered as expected here.
        /// </summary>
        private bool Next(TokenType type)
        {
            Token token = _scanner.LookAhead();
            _expected.Add(type);
            // The tried types are copied into the tree only at end of input, so Expected holds
            // what could have continued an incomplete text. For "a IS" it ends with NOT and NULL.
            if (token.Type == TokenType.EOF)
            {
                _tree.Expected.Add(type);
            }
            return token.Type == type;
        }

        private void Expect(ParseNode node, params TokenType[] types)
        {
            foreach (TokenType type in types)
            {
                if (Next(type))
                {
                    Token token = _scanner.Scan();
                    node.CreateNode(token, token.Text);
                    _expected.Clear();
                    return;
                }
            }
            Error();
        }

        private void Error()
        {
            Token token = _scanner.LookAhead();
            _tree.Errors.Add(new ParseError(string.Format("Unexpected token '{0}' found. Expected {1}.", token, string.Join(", ", _expected)), token));
            throw new ParseStopped();
        }

        #endregion

        #region Rules

        private void ParseStart(ParseNode parent)
        {
            ParseOrExpr(parent);
            // Requiring EOF turns trailing tokens into an error. "a = 1 b" parses the predicate
            // and then fails on b, with AND, OR and EOF expected.
            Expect(parent, TokenType.EOF);
        }

        private void ParseOrExpr(ParseNode parent)
        {
            // A nonterminal node gets a zero-length token at position 0 that carries only its
            // type. Parsing each operand through AndExpr makes AND bind tighter than OR.
            ParseNode node = parent.CreateNode(new Token(0, 0) { Type = TokenType.OrExpr }, "OrExpr");
            ParseAndExpr(node);
            while (Next(TokenType.OR))
            {
                Expect(node, TokenType.OR);
                ParseAndExpr(node);
            }
        }

        private void ParseAndExpr(ParseNode parent)
        {
            ParseNode node = parent.CreateNode(new Token(0, 0) { Type = TokenType.AndExpr }, "AndExpr");
            ParseNotExpr(node);
            while (Next(TokenType.AND))
            {
                Expect(node, TokenType.AND);
                ParseNotExpr(node);
            }
        }

        private void ParseNotExpr(ParseNode parent)
        {
            ParseNode node = parent.CreateNode(new Token(0, 0) { Type = TokenType.NotExpr }, "NotExpr");
            // NOT recurses into NotExpr, so it binds tighter than AND and may repeat, as in "NOT
            // NOT a = 1".
            if (Next(TokenType.NOT))
            {
                Expect(node, TokenType.NOT);
                ParseNotExpr(node);
            }
            else if (Next(TokenType.BRACKETOPEN))
            {
                Expect(node, TokenType.BRACKETOPEN);
                ParseOrExpr(node);
                Expect(node, TokenType.BRACKETCLOSE);
            }
            else
            {
                ParsePredicate(node);
            }
        }

        private void ParsePredicate(ParseNode parent)
        {
            ParseNode node = parent.CreateNode(new Token(0, 0) { Type = TokenType.Predicate }, "Predicate");
            ParseNode column = node.CreateNode(new Token(0, 0) { Type = TokenType.Column }, "Column");
            // Every predicate starts with a column. The right side of COMPARE must be a literal,
            // so "a = b" fails at b.
            Expect(column, TokenType.IDENTIFIER, TokenType.QUOTEDIDENTIFIER);
            if (Next(TokenType.COMPARE))
            {
                Expect(node, TokenType.COMPARE);
                ParseLiteral(node);
                return;
            }
            if (Next(TokenType.IS))
            {
                Expect(node, TokenType.IS);
                if (Next(TokenType.NOT))
                {
                    Expect(node, TokenType.NOT);
                }
                Expect(node, TokenType.NULL);
                return;
            }
            // This optional NOT only prefixes LIKE, IN or BETWEEN. "a NOT = 1" consumes NOT, finds
            // none of the three and reaches Error.
            if (Next(TokenType.NOT))
            {
                Expect(node, TokenType.NOT);
            }
            if (Next(TokenType.LIKE))
            {
                Expect(node, TokenType.LIKE);
                ParseNode pattern = node.CreateNode(new Token(0, 0) { Type = TokenType.Literal }, "Literal");
                // A LIKE pattern must be a STRING; a NUMBER, which Literal accepts elsewhere, is
                // refused here.
                Expect(pattern, TokenType.STRING);
            }
            else if (Next(TokenType.IN))
            {
                Expect(node, TokenType.IN);
                Expect(node, TokenType.BRACKETOPEN);
                ParseLiteral(node);
                while (Next(TokenType.COMMA))
                {
                    Expect(node, TokenType.COMMA);
                    ParseLiteral(node);
                }
                Expect(node, TokenType.BRACKETCLOSE);
            }
            else if (Next(TokenType.BETWEEN))
            {
                Expect(node, TokenType.BETWEEN);
                ParseLiteral(node);
                // BETWEEN consumes this AND before AndExpr sees it. In "a BETWEEN 1 AND 2 AND b =
                // 1" the first AND closes the range and the second joins two predicates.
                Expect(node, TokenType.AND);
                ParseLiteral(node);
            }
            else
            {
                Error();
            }
        }

        private void ParseLiteral(ParseNode parent)
        {
            ParseNode node = parent.CreateNode(new Token(0, 0) { Type = TokenType.Literal }, "Literal");
            Expect(node, TokenType.STRING, TokenType.NUMBER);
        }

        #endregion
    }
}
