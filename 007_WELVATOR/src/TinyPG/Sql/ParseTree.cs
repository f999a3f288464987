using System.Collections.Generic;

namespace TinyPG.Sql
{
    #region ParseError

    public class ParseErrors : List<ParseError>
    {
    }

    public class ParseError
    {
        public string Message;
        public int Position;
        public int Length;

        public ParseError(string message, Token token)
        {
            Message = message;
            Position = token.StartPos;
            Length = token.Length;
        }
    }

    #endregion

    #region ParseTree

    /// <summary>
    /// The parsed condition: its Start node and the errors (none for a valid condition).
    /// </summary>
    public class ParseTree : ParseNode
    {
        public ParseErrors Errors = new ParseErrors();

        /// <summary>
        /// The token types the parser looked for at the end of the text: what may follow it.
        /// </summary>
        public List<TokenType> Expected = new List<TokenType>();

        public ParseTree() : base(new Token(0, 0) { Type = TokenType.Start }, "ParseTree")
        {
        }
    }

    /// <summary>
    /// A node of the parse tree: a rule (non terminal) with its parts, or a token (terminal) without parts.
    /// </summary>
    public class ParseNode
    {
        public Token Token;
        public string Text;
        public ParseNode Parent;
        public List<ParseNode> Nodes = new List<ParseNode>();

        public ParseNode(Token token, string text)
        {
            Token = token;
            Text = text;
        }

        public ParseNode CreateNode(Token token, string text)
        {
            var node = new ParseNode(token, text) { Parent = this };
            Nodes.Add(node);
            return node;
        }
    }

    #endregion
}
