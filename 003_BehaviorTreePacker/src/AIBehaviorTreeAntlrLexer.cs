// Lexer for the behaviour-tree scripts read by AIBehaviorTreeAntlrParser. Neither the generated
// lexer nor the grammar is in the code base; this one is written by hand from the parser: it yields
// exactly the token types the parser consumes (keywords, punctuation, NUMBER, STRING, IDENTIFIER,
// NOT/ABORT/WEAK and the enum constant tokens) and skips white space and // comments.
// An enum constant is written qualified by the token's enum name, e.g. "EAIGoal.eAIG_Idle"; the
// token's text is the entry name after the dot.
namespace BehaviorTreePacker
{
using System;
using System.Collections.Generic;

using Antlr.Runtime;

public class AIBehaviorTreeAntlrLexer : Lexer
{
    /// <summary>
    /// Matched case-sensitively against a whole word, and tried before the enum-name lookup, so
    /// these words never come out as IDENTIFIER.
    /// </summary>
    static readonly Dictionary<string, int> keywords = new Dictionary<string, int>
    {
        { "NOT", AIBehaviorTreeAntlrParser.NOT },
        { "ABORT", AIBehaviorTreeAntlrParser.ABORT },
        { "WEAK", AIBehaviorTreeAntlrParser.WEAK },
        { "SELECT", AIBehaviorTreeAntlrParser.T__59 },
        { "SEQUENCE", AIBehaviorTreeAntlrParser.T__62 },
        { "MATCH", AIBehaviorTreeAntlrParser.T__63 },
        { "INCLUDE", AIBehaviorTreeAntlrParser.T__64 },
        { "SITUATION", AIBehaviorTreeAntlrParser.T__65 },
        { "PHASE", AIBehaviorTreeAntlrParser.T__66 },
        { "ROLE", AIBehaviorTreeAntlrParser.T__68 },
    };

    // '@' '$' ',' '(' ')' '=' '[' ']' '{' '}' ':'
    const string punctuation = "@$,()=[]{}:";
    /// <summary>
    /// Parallel to punctuation: the character at index i yields the type at index i, so '{' at
    /// index 8 yields 60. Both must keep the same order and length.
    /// </summary>
    static readonly int[] punctuationTypes = { 51, 52, 53, 54, 55, 56, 57, 58, 60, 61, 67 };

    public AIBehaviorTreeAntlrLexer(ICharStream input)
        : base(input)
    {
    }

    public override string GrammarFileName
    {
        get { return "AIBehaviorTreeAntlr.g"; }
    }

    static bool IsIdentifierChar(int c)
    {
        // The c >= 0 test keeps the end-of-input marker from being cast to a char and taken as a
        // letter.
        return c == '_' || (c >= 0 && char.IsLetterOrDigit((char)c));
    }

    static bool IsDigit(int c)
    {
        return c >= '0' && c <= '9';
    }

    /// <summary>
    /// Consumes identifier characters from the current position and returns them; returns an empty
    /// string if the next character is not one.
    /// </summary>
    string ReadWord()
    {
        int start = input.Index;
        while (IsIdentifierChar(input.LA(1)))
            input.Consume();
        return input.Substring(start, input.Index - start);
    }

    /// <summary>
    /// The Lexer base calls this once per token: each branch consumes the token's characters and
    /// sets state.type, or calls Skip so that no token is emitted. The order of the branches
    /// matters, since '/' only starts a comment and '-' only starts a number.
    /// </summary>
    public override void mTokens()
    {
        int c = input.LA(1);

        if (c == ' ' || c == '\t' || c == '\r' || c == '\n')
        {
            while (input.LA(1) == ' ' || input.LA(1) == '\t' || input.LA(1) == '\r' || input.LA(1) == '\n')
                input.Consume();
            Skip();
            return;
        }

        // Stops before the newline, which the white-space branch then takes on the next call.
        if (c == '/' && input.LA(2) == '/')
        {
            while (input.LA(1) != '\n' && input.LA(1) != CharStreamConstants.EndOfFile)
                input.Consume();
            Skip();
            return;
        }

        // Ends only at the same quote it began with and has no escapes, so a string cannot contain
        // its own quote character; it may span lines, and the token text keeps both quotes.
        if (c == '"' || c == '\'')
        {
            input.Consume();
            while (input.LA(1) != c)
            {
                if (input.LA(1) == CharStreamConstants.EndOfFile)
                    throw new MismatchedTokenException(c, input);
                input.Consume();
            }
            input.Consume();
            state.type = AIBehaviorTreeAntlrParser.STRING;
            return;
        }

        // A '-' counts only when a digit follows, and the fraction only when a digit follows the
        // dot: "-12.75" is one NUMBER, while "3." gives NUMBER "3" and then fails on the dot.
        if (IsDigit(c) || (c == '-' && IsDigit(input.LA(2))))
        {
            input.Consume();
            while (IsDigit(input.LA(1)))
                input.Consume();
            if (input.LA(1) == '.' && IsDigit(input.LA(2)))
            {
                input.Consume();
                while (IsDigit(input.LA(1)))
                    input.Consume();
            }
            state.type = AIBehaviorTreeAntlrParser.NUMBER;
            return;
        }

        if (c == '_' || (c >= 0 && char.IsLetter((char)c)))
        {
            string word = ReadWord();
            int type;
            if (keywords.TryGetValue(word, out type))
            {
                state.type = type;
                return;
            }

            // tokenNames is indexed by token type, so the index found is the type, or -1 when the
            // word is no token name; without a following dot and identifier character, even an
            // enum name lexes as IDENTIFIER.
            type = Array.IndexOf(AIBehaviorTreeAntlrParser.tokenNames, word);
            if (type >= AIBehaviorTreeAntlrParser.EAIEventType && type <= AIBehaviorTreeAntlrParser.ESpeechPriority
                && input.LA(1) == '.' && IsIdentifierChar(input.LA(2)))
            {
                input.Consume();
                Text = ReadWord();
                state.type = type;
                return;
            }

            state.type = AIBehaviorTreeAntlrParser.IDENTIFIER;
            return;
        }

        int index = c >= 0 ? punctuation.IndexOf((char)c) : -1;
        if (index >= 0)
        {
            input.Consume();
            state.type = punctuationTypes[index];
            return;
        }

        // Reached for any other character, such as a lone '/', a '.' or a '-' that no digit
        // follows.
        throw new NoViableAltException("", 0, 0, input);
    }
}
}
