/*
 * Turns search text into entity and value expression trees by recursive descent, looking ahead one
 * token. Next advances position past one token and sets token, tokenText and tokenStart. The parse
 * methods read that current token and consume it through Next or Expect. Entity and value
 * expressions share the and/or/not/parenthesis syntax, so where one reading fails the parser
 * catches the InvalidExpressionException and calls Restore with a saved tokenStart to rescan from
 * there for the other reading. Each error carries the one-based position of the token being looked
 * at.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using RENNOTIX.Tools.SceneSearchEngine;
using RENNOTIX.Tools.SceneSearchEngine.Exceptions;

namespace RENNOTIX.Editor.SceneSearchService
{
    /// <summary>
    /// Reads the text form that IEntitySearchExpression.ToExpressionText writes back into an
    /// expression tree, e.g. <c>Name = "door*" and (PropertyName = "Pos*" where (Value &gt; 2))</c>.
    /// A bare value comparison such as <c>Value &gt;= 10</c> checks every property.
    /// </summary>
    internal sealed class ExpressionParser
    {
        /// <summary>
        /// Matching ignores case, so "AND", "value" and "TRUE" are keywords too. Any other
        /// identifier scans as Token.Error and ends in an "Unexpected" message.
        /// </summary>
        private static readonly Dictionary<string, Token> keywords = new Dictionary<string, Token>(StringComparer.OrdinalIgnoreCase)
        {
            { "and", Token.And }, { "or", Token.Or }, { "not", Token.Not },
            { "true", Token.Bool }, { "false", Token.Bool },
            { "Name", Token.Name }, { "Type", Token.Type }, { "PropertyName", Token.PropertyName },
            { "where", Token.Where }, { "Value", Token.Value },
        };

        /// <summary>
        /// The scanner reads operators greedily over the characters =!&lt;&gt;, so "=&gt;" or
        /// "&lt;&gt;" is one unknown run and becomes Token.Error rather than two operators.
        /// </summary>
        private static readonly Dictionary<string, Token> operators = new Dictionary<string, Token>
        {
            { "=", Token.Equals }, { "!=", Token.NotEquals }, { "==", Token.Matches }, { "!==", Token.NotMatches },
            { ">", Token.Greater }, { ">=", Token.GreaterOrEqual }, { "<", Token.Less }, { "<=", Token.LessOrEqual },
        };

        private readonly string text;
        /// <summary>
        /// position is where scanning resumes. tokenStart is where the current token began, and
        /// both error positions and backtracking use it.
        /// </summary>
        private int position;
        private int tokenStart;
        private Token token;
        private string tokenText;

        private ExpressionParser(string text)
        {
            this.text = text;
            // Loads the first token so every parse method can start by looking at token; a missing
            // closing quote already throws here.
            Next();
        }

        /// <summary>
        /// Throws InvalidExpressionException with the position of the first error.
        /// </summary>
        public static IEntitySearchExpression Parse(string text)
        {
            // Null is read as empty text, which fails in ParseUnary with "Unexpected end of
            // expression at position 1".
            var parser = new ExpressionParser(text ?? "");
            IEntitySearchExpression expression = parser.ParseOr();
            // Without this check, text after a complete expression would be ignored, e.g. the
            // stray ')' in Name = "a").
            parser.Expect(Token.EndOfStream);
            return expression;
        }

        #region Scanner

        private void Next()
        {
            while (position < text.Length && char.IsWhiteSpace(text[position]))
                position++;
            tokenStart = position;
            if (position >= text.Length)
            {
                token = Token.EndOfStream;
                tokenText = "";
                return;
            }

            char c = text[position];
            if (c == '"')
            {
                // There are no escapes: the text runs to the next quote, so a value cannot contain
                // a quote. The error points at the opening quote.
                int end = text.IndexOf('"', position + 1);
                if (end < 0)
                    throw Error("Missing closing quote");
                tokenText = text.Substring(position + 1, end - position - 1);
                position = end + 1;
                token = Token.String;
            }
            else if (c == '(' || c == ')')
            {
                position++;
                tokenText = c.ToString();
                token = c == '(' ? Token.LParen : Token.RParen;
            }
            else if ("=!<>".IndexOf(c) >= 0)
            {
                while (position < text.Length && "=!<>".IndexOf(text[position]) >= 0)
                    position++;
                tokenText = text.Substring(tokenStart, position - tokenStart);
                if (!operators.TryGetValue(tokenText, out token))
                    token = Token.Error;
            }
            else if (char.IsDigit(c) || c == '-' || c == '.')
            {
                // The first character may be a digit, '-' or '.', followed by letters, digits and
                // dots, with a sign allowed only right after e or E. "1e-5" scans whole,
                // int.TryParse fails and it becomes Double. "3000000000" overflows int and becomes
                // Double too. A lone "-" or "3x" parses as neither and is Token.Error.
                position++;
                while (position < text.Length && (char.IsLetterOrDigit(text[position]) || text[position] == '.'
                    || ((text[position] == '-' || text[position] == '+') && char.ToLowerInvariant(text[position - 1]) == 'e')))
                    position++;
                tokenText = text.Substring(tokenStart, position - tokenStart);
                int i;
                double d;
                if (int.TryParse(tokenText, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out i))
                    token = Token.Integer;
                else if (double.TryParse(tokenText, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    token = Token.Double;
                else
                    token = Token.Error;
            }
            else if (char.IsLetter(c) || c == '_')
            {
                while (position < text.Length && (char.IsLetterOrDigit(text[position]) || text[position] == '_'))
                    position++;
                tokenText = text.Substring(tokenStart, position - tokenStart);
                if (!keywords.TryGetValue(tokenText, out token))
                    token = Token.Error;
            }
            else
            {
                // Any other character, e.g. ',' or '&', is a one-character error token that fails
                // where the parser next looks at it.
                position++;
                tokenText = c.ToString();
                token = Token.Error;
            }
        }

        /// <summary>
        /// Goes back to a token seen before, to try another reading from there.
        /// </summary>
        private void Restore(int start)
        {
            // Scanning depends only on text and position, so restarting at a saved tokenStart
            // rescans that same token.
            position = start;
            Next();
        }

        private InvalidExpressionException Error(string message)
        {
            // tokenStart + 1 makes the position one-based, so an error at the first character
            // reports position 1.
            return new InvalidExpressionException(string.Format("{0} at position {1}", message, tokenStart + 1));
        }

        private InvalidExpressionException Unexpected()
        {
            return Error(token == Token.EndOfStream ? "Unexpected end of expression" : "Unexpected '" + tokenText + "'");
        }

        private void Expect(Token expected)
        {
            if (token != expected)
                throw Unexpected();
            Next();
        }

        #endregion

        #region Entity expressions

        private IEntitySearchExpression ParseOr()
        {
            // or binds looser than and, and and binds looser than not. Chains fold left, so "a or
            // b or c" becomes Or(Or(a, b), c).
            IEntitySearchExpression lhs = ParseAnd();
            while (token == Token.Or)
            {
                Next();
                lhs = LogicalExpression.Or(lhs, ParseAnd());
            }
            return lhs;
        }

        private IEntitySearchExpression ParseAnd()
        {
            IEntitySearchExpression lhs = ParseUnary();
            while (token == Token.And)
            {
                Next();
                lhs = LogicalExpression.And(lhs, ParseUnary());
            }
            return lhs;
        }

        private IEntitySearchExpression ParseUnary()
        {
            switch (token)
            {
                case Token.Not:
                    Next();
                    return LogicalExpression.Not(ParseUnary());

                case Token.LParen:
                    // "(Value > 1 and Value < 5)" is one comparison over every property; any other
                    // parenthesis groups entity expressions.
                    int start = tokenStart;
                    // Trace of (Value > 1 and Name = "x"): the value reading takes Value > 1 and
                    // cannot read a value after and, so it leaves and unconsumed. Expect(RParen)
                    // then throws at and. Restore returns to '(', and the entity reading parses
                    // the inside as And of two entity comparisons.
                    try
                    {
                        Next();
                        IValueExpression value = ParseValueOr();
                        Expect(Token.RParen);
                        return ComparisonExpression.PropertyValue(value);
                    }
                    catch (InvalidExpressionException)
                    {
                        Restore(start);
                    }
                    // Restore made the '(' the current token again; this skips it before the
                    // entity reading.
                    Next();
                    IEntitySearchExpression inner = ParseOr();
                    Expect(Token.RParen);
                    return inner;

                case Token.Value:
                    // Next is not called here, because the value parser itself starts at the Value
                    // keyword.
                    return ComparisonExpression.PropertyValue(ParseValueOr());

                case Token.Name:
                    Next();
                    // Only the text operators are allowed, so Name > "x" is refused with the error
                    // at the '>'.
                    EntitySearchOperator nameOperator = ParseOperator(true);
                    return ComparisonExpression.Name(ParseString(), nameOperator);

                case Token.Type:
                    Next();
                    EntitySearchOperator typeOperator = ParseOperator(true);
                    return ComparisonExpression.Type(ParseString(), typeOperator);

                case Token.PropertyName:
                    Next();
                    EntitySearchOperator fieldOperator = ParseOperator(true);
                    string fieldName = ParseString();
                    // Without a following where, the clause tests property names alone. With it,
                    // the value expression, which must be in parentheses, joins the name test in
                    // one ComparisonExpression.
                    if (token != Token.Where)
                        return ComparisonExpression.PropertyName(fieldName, fieldOperator);
                    Next();
                    Expect(Token.LParen);
                    IValueExpression valueExpression = ParseValueOr();
                    Expect(Token.RParen);
                    return new ComparisonExpression(fieldName, fieldOperator, valueExpression);

                default:
                    throw Unexpected();
            }
        }

        private EntitySearchOperator ParseOperator(bool textOnly)
        {
            EntitySearchOperator op;
            switch (token)
            {
                case Token.Equals: op = EntitySearchOperator.Equals; break;
                case Token.NotEquals: op = EntitySearchOperator.NotEquals; break;
                case Token.Matches: op = EntitySearchOperator.Match; break;
                case Token.NotMatches: op = EntitySearchOperator.NotMatch; break;
                case Token.Greater: op = EntitySearchOperator.Greater; break;
                case Token.GreaterOrEqual: op = EntitySearchOperator.GreaterOrEqual; break;
                case Token.Less: op = EntitySearchOperator.Less; break;
                case Token.LessOrEqual: op = EntitySearchOperator.LessOrEqual; break;
                default: throw Unexpected();
            }
            // Names and types are text: only =, !=, == and !== apply to them.
            if (textOnly && op > EntitySearchOperator.NotMatch)
                throw Error("Operator '" + tokenText + "' compares numbers only, use =, !=, == or !==");
            Next();
            return op;
        }

        private string ParseString()
        {
            // Names, types and property names need quoted text; Name = door fails here, since door
            // scans as an error token.
            if (token != Token.String)
                throw Error("Quoted text expected");
            string value = tokenText;
            Next();
            return value;
        }

        #endregion

        #region Value expressions

        private IValueExpression ParseValueOr()
        {
            IValueExpression lhs = ParseValueAnd();
            // A failed attempt at the right operand breaks the loop with the or still current, so
            // an enclosing entity level can take it.
            while (token == Token.Or)
            {
                IValueExpression rhs;
                if (!TryParseValueOperand(ParseValueAnd, out rhs))
                    break;
                lhs = LogicalValueExpression.Or(lhs, rhs);
            }
            return lhs;
        }

        private IValueExpression ParseValueAnd()
        {
            IValueExpression lhs = ParseValueUnary();
            while (token == Token.And)
            {
                IValueExpression rhs;
                if (!TryParseValueOperand(ParseValueUnary, out rhs))
                    break;
                lhs = LogicalValueExpression.And(lhs, rhs);
            }
            return lhs;
        }

        /// <summary>
        /// "Value = 1 and Name = "x"" joins a value check and an entity check: when no value
        /// expression follows the and/or, the operator is left to the entity level.
        /// </summary>
        private bool TryParseValueOperand(Func<IValueExpression> parse, out IValueExpression operand)
        {
            // Saves the start of the and/or itself, so on failure Restore makes it the current
            // token again for the caller. "Value = 1 and" with nothing after therefore leaves and
            // to ParseAnd, which then reports the unexpected end.
            int start = tokenStart;
            try
            {
                Next();
                operand = parse();
                return true;
            }
            catch (InvalidExpressionException)
            {
                Restore(start);
                operand = null;
                return false;
            }
        }

        private IValueExpression ParseValueUnary()
        {
            switch (token)
            {
                case Token.Not:
                    Next();
                    return LogicalValueExpression.Not(ParseValueUnary());

                // Inside a value context, parentheses group only value expressions.
                case Token.LParen:
                    Next();
                    IValueExpression inner = ParseValueOr();
                    Expect(Token.RParen);
                    return inner;

                case Token.Value:
                    Next();
                    // All eight operators are allowed against a literal value.
                    EntitySearchOperator op = ParseOperator(false);
                    object rhs;
                    switch (token)
                    {
                        // The right-hand side keeps the literal's kind: quoted text stays a
                        // string, 2 becomes an int, 2.5 a double and true/false a bool. bool.Parse
                        // ignores case, like the keyword table.
                        case Token.String: rhs = tokenText; break;
                        case Token.Integer: rhs = int.Parse(tokenText, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture); break;
                        case Token.Double: rhs = double.Parse(tokenText, NumberStyles.Float, CultureInfo.InvariantCulture); break;
                        case Token.Bool: rhs = bool.Parse(tokenText); break;
                        // Raised before Next, so the position is that of the missing literal, e.g.
                        // just past the end of "Value >".
                        default: throw Error("Value expected");
                    }
                    Next();
                    return new ComparisonValueExpression(rhs, op);

                default:
                    throw Unexpected();
            }
        }

        #endregion
    }
}
