using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors
{
  /// <summary>
  ///   The AttributesParser parses a list of entity attributes that are specified in a string as 
  ///   defined in the Attributes prototype.
  /// </summary>
  public sealed class AttributesParser
  {
    /// <summary>
    ///   The m_Iterator is an enumerator that is used to iterate over all tokens in a property.
    /// </summary>
    private IEnumerator<Token> m_Iterator;

    /// <summary>
    ///   The m_Source contains the current parsing position.
    /// </summary>
    private readonly Source m_Source;

    /// <summary>
    ///   Initializes a new instance of the AttributesParser class.
    /// </summary>
    /// <param name="text"> Text that contains the attributes list. </param>
    public AttributesParser(string text)
    {
      // The constructor primes the enumerator so Current always holds the next unread token; every
      // Try/Read method relies on that one-token lookahead.
      m_Source = new Source(text);
      m_Iterator = Tokenize().GetEnumerator();
      // Tokenizing is lazy, so an UnexpectedCharacter for text far into the string is only thrown
      // when parsing reaches it, not here.
      m_Iterator.MoveNext();
    }

    /// <summary>
    ///   Parses the defined attributes prototype.
    /// </summary>
    /// <returns> A collection of entity properties. </returns>
    public MultiMap<string, string> Parse()
    {
      var result = ParsePropertyList();
      // Requiring EndOfStream makes trailing junk such as a stray ")" or a number fail the whole
      // parse instead of being ignored.
      ReadToken(Token.EType.EndOfStream);

      return result;
    }

    /// <summary>
    ///   Parses an attribute list.
    /// </summary>
    /// <returns> The parsed attribute list. </returns>
    private MultiMap<string, string> ParsePropertyList()
    {
      var Result = new MultiMap<string, string>();

      // A property may begin with a word or a sign; anything else ends the list, and Parse then
      // demands end of stream.
      while (m_Iterator.Current.Type == Token.EType.Token_Word ||
             m_Iterator.Current.Type == Token.EType.Operator_Plus ||
             m_Iterator.Current.Type == Token.EType.Operator_Minus)
      {
        Result.Add(ParseProperty());
      }

      return Result;
    }

    /// <summary>
    ///   Parses an attribute list property.
    /// </summary>
    /// <returns> The parsed attribute list property. </returns>
    private KeyValuePair<string, string> ParseProperty()
    {
      KeyValuePair<string, string> Result;

      //
      // Property name
      //
      string Name = m_Iterator.Current.Text;
      // The name is taken before the sign check, so "+" followed by "x" yields Name "+x"; a plain
      // word falls through with its own text.
      if (TryReadToken(Token.EType.Operator_Plus) ||
          TryReadToken(Token.EType.Operator_Minus))
      {
        Name += m_Iterator.Current.Text;
      }
      // After a sign this consumes the word already appended; for an unsigned property it consumes
      // the name itself and throws if the first token was something else.
      ReadToken(Token.EType.Token_Word);

      //
      // Property value
      //
      if (TryReadToken(Token.EType.Punctuator_OpenParentheses))
      {
        // Only a single string or number is allowed inside the parentheses, so a bare word like
        // "a(b)" throws.
        switch (m_Iterator.Current.Type)
        {
          case Token.EType.Token_String:
          case Token.EType.Token_Number:
            // A string token's text excludes the quotes and keeps backslashes as written, e.g.
            // "a\"b" gives the value a\"b.
            Result = new KeyValuePair<string, string>(Name, m_Iterator.Current.Text);
            Next();
            break;

          case Token.EType.Punctuator_CloseParentheses:
            // "()" maps to a null value; the editor writes null back as "()", keeping the round
            // trip.
            Result = new KeyValuePair<string, string>(Name, null);
            break;

          default:
            throw new UnexpectedToken(m_Iterator.Current);
        }

        ReadToken(Token.EType.Punctuator_CloseParentheses);
      }
      else
      {
        // A bare name means a flag; the editor omits the parentheses for a "True" value, so "x"
        // and "x(True)" read back the same.
        Result = new KeyValuePair<string, string>(Name, "True");
      }

      return Result;
    }

    /// <summary>
    ///   Reads a token and verifies that it is of a specific type. The method returns the text
    ///   of the read token.
    /// </summary>
    /// <param name="Type"> Type that the token must be. </param>
    /// <returns> The text of the read token. </returns>
    private string ReadToken(Token.EType Type)
    {
      // The text is captured before advancing, because TryReadToken moves Current on to the next
      // token.
      string Result = m_Iterator.Current.Text;
      if (!TryReadToken(Type))
      {
        throw new UnexpectedToken(m_Iterator.Current);
      }

      return Result;
    }

    /// <summary>
    ///   Tries to read a token of a specific type.
    /// </summary>
    /// <param name="Type"> Type that the token must be. </param>
    /// <returns> 
    ///   <c>true</c> if the expected token had been found, and <c>false</c> if not.
    /// </returns>
    private bool TryReadToken(Token.EType Type)
    {
      if (m_Iterator.Current.Type == Type)
      {
        Next();
        return true;
      }
      return false;
    }

    /// <summary>
    ///   Proceeds the internal token enumerator to the next token.
    /// </summary>
    private void Next()
    {
      m_Iterator.MoveNext();
    }

    /// <summary>
    ///   Converts the source code into a list of tokens.
    /// </summary>
    /// <returns> The source code as list of tokens. </returns>
    private IEnumerable<Token> Tokenize()
    {
      while (true)
      {
        switch (m_Source.Current)
        {
          //
          // End of source.
          //
          case '\0':
            // EndOfStream is yielded once and the iterator stops, so further MoveNext calls leave
            // Current at this token; the parser keeps seeing EndOfStream.
            yield return new Token(String.Empty, Token.EType.EndOfStream);
            yield break;

          //
          // Handling of whitespaces.
          //
          case '\t':
          case '\n':
          case '\r':
          case ' ':
          // A backslash outside a string is skipped like whitespace.
          case '\\':
            m_Source.Next();
            break;


          //
          // Words and keywords.
          //
          case 'A':
          case 'B':
          case 'C':
          case 'D':
          case 'E':
          case 'F':
          case 'G':
          case 'H':
          case 'I':
          case 'J':
          case 'K':
          case 'L':
          case 'M':
          case 'N':
          case 'O':
          case 'P':
          case 'Q':
          case 'R':
          case 'S':
          case 'T':
          case 'U':
          case 'V':
          case 'W':
          case 'X':
          case 'Y':
          case 'Z':
          case '_':
          case 'a':
          case 'b':
          case 'c':
          case 'd':
          case 'e':
          case 'f':
          case 'g':
          case 'h':
          case 'i':
          case 'j':
          case 'k':
          case 'l':
          case 'm':
          case 'n':
          case 'o':
          case 'p':
          case 'q':
          case 'r':
          case 's':
          case 't':
          case 'u':
          case 'v':
          case 'w':
          case 'x':
          case 'y':
          case 'z':
            // Digits and underscores may follow the first letter, so "a1_b" is one word, but a
            // word cannot start with a digit.
            yield return ParseWordOrKeyword();
            break;


          //
          // Numbers
          //
          case '0':
          case '1':
          case '2':
          case '3':
          case '4':
          case '5':
          case '6':
          case '7':
          case '8':
          case '9':
            // A leading '.' is not routed here, so the '.' branch in ParseNumber is never reached
            // from this switch and ".5" raises UnexpectedCharacter.
            yield return ParseNumber();
            break;


          //
          // Punctuator
          //
          case '(':
            yield return CreateToken(1, Token.EType.Punctuator_OpenParentheses);
            break;

          case ')':
            yield return CreateToken(1, Token.EType.Punctuator_CloseParentheses);
            break;


          //
          // Operators
          //
          case '-':
            yield return CreateToken(1, Token.EType.Operator_Minus);
            break;

          case '+':
            yield return CreateToken(1, Token.EType.Operator_Plus);
            break;


          //
          // Strings
          //
          case '"':
            yield return ParseString();
            break;


          //
          // Default
          //
          default:
            // Any other character, including non-ASCII letters, aborts tokenizing.
            throw new UnexpectedCharacter(m_Source);
        }
      }
    }

    /// <summary>
    ///   Parses a word or keyword and returns it as a token.
    /// </summary>
    /// <returns> The parsed word or keyword. </returns>
    private Token ParseWordOrKeyword()
    {
      int Start = m_Source.Cursor;
      do
      {
        m_Source.Next();
      }
      // The do-while accepts the first character unchecked, which the caller has already matched
      // as a letter or underscore.
      while (Char.IsLetterOrDigit(m_Source.Current) ||
             m_Source.Current == '_');

      // The word is a word
      return new Token(m_Source.SubStringBackward(Start), Token.EType.Token_Word);
    }

    /// <summary>
    ///   Parses a number and returns a token.
    /// </summary>
    /// <returns> The parsed number. </returns>
    private Token ParseNumber()
    {
      int Start = m_Source.Cursor;
      switch (m_Source.Current)
      {
        case '0':
          // A leading zero selects octal or "0x" hex; "09" stops after "0" and leaves "9" as a
          // separate number token.
          m_Source.Next();

          if (m_Source.Current == 'x')
          {
            m_Source.Next();
            ParseHexadecimal();
          }
          else
          {
            ParseOctal();
          }
          break;

        case '.':
          ParseFractional();
          break;

        default:
          ParseInteger();
          // "12.5" is one token; "12." is also accepted, with an empty fraction.
          if (m_Source.Current == '.')
          {
            ParseFractional();
          }
          break;
      }

      //
      // Return parsed number as token
      //
      return new Token(m_Source.SubStringBackward(Start), Token.EType.Token_Number);
    }

    /// <summary>
    ///   Parses an octal number starting at the current cursor position.
    /// </summary>
    private void ParseOctal()
    {
      while (true)
      {
        switch (m_Source.Current)
        {
          case '0':
          case '1':
          case '2':
          case '3':
          case '4':
          case '5':
          case '6':
          case '7':
            m_Source.Next();
            break;

          default:
            return;
        }
      }
    }

    /// <summary>
    ///   Parses an hexadecimal number starting at the current cursor position.
    /// </summary>
    private void ParseHexadecimal()
    {
      while (true)
      {
        switch (m_Source.Current)
        {
          case '0':
          case '1':
          case '2':
          case '3':
          case '4':
          case '5':
          case '6':
          case '7':
          case '8':
          case '9':
          case 'A':
          case 'B':
          case 'C':
          case 'D':
          case 'E':
          case 'F':
          case 'a':
          case 'b':
          case 'c':
          case 'd':
          case 'e':
          case 'f':
            m_Source.Next();
            break;
           
          default:
            return;
        }
      }
    }

    /// <summary>
    ///   Parses an integer number starting at the current cursor position.
    /// </summary>
    private void ParseInteger()
    {
      while (Char.IsDigit(m_Source.Current))
      {
        m_Source.Next();
      }
    }

    /// <summary>
    ///   Parses a fractional number.
    /// </summary>
    private void ParseFractional()
    {
      // Skips the '.' before reading the fractional digits.
      m_Source.Next();
      ParseInteger();
    }

    /// <summary>
    ///   Creates a new tokens from the current source cursor position.
    /// </summary>
    /// <param name="Length"> Length of the token text. </param>
    /// <param name="Token"> Type of the token. </param>
    /// <returns> The newly created token. </returns>
    private Token CreateToken(int Length, Token.EType Token)
    {
      // Split advances the cursor past the token, unlike SubStringBackward which only reads behind
      // it.
      return new Token(m_Source.Split(Length), Token);
    }

    /// <summary>
    ///   Parses a string.
    /// </summary>
    /// <returns> A string token. </returns>
    private Token ParseString()
    {
      // Start is taken after the opening quote so the token text excludes both quotes.
      m_Source.Next();   // Skip "

      int Start = m_Source.Cursor;

      while (true)
      {
        switch (m_Source.Current)
        {
          case '"':
            {
              Token Result = new Token(m_Source.SubStringBackward(Start), Token.EType.Token_String);
              m_Source.Next();  // Skip "

              return Result;
            }
          case '\0':
            {
              // An unterminated string is a parse error rather than running to the end of input.
              throw new UnexpectedCharacter(m_Source);
            }
          case '\\':
            {
              m_Source.Next();  // Skip "\"
              // Two Next calls keep an escaped quote from ending the string; at end of text Next
              // does nothing, so the '\0' case then throws.
              m_Source.Next();  // Skip what the backslash was protecting
              break;
            }
          default:
            {
              m_Source.Next();
              break;
            }
        }
      }
    }

    /// <summary>
    ///   Represents a token.
    /// </summary>
    public struct Token
    {
      /// <summary>
      ///   The Type member declares the type of the token.
      /// </summary>
      public EType Type;

      /// <summary>
      ///   The Text member declares the text of the token.
      /// </summary>
      public string Text;

      /// <summary>
      ///   Initializes a new instance of the Token structure.
      /// </summary>
      /// <param name="text"> Text of the token. </param>
      /// <param name="type"> Type of the token. </param>
      public Token(string text, EType type)
      {
        Text = text;
        Type = type;
      }

      /// <summary>
      ///   Enumerates possible token types.
      /// </summary>
      public enum EType
      {
        EndOfStream,
        Token_Word,
        Token_Number,
        Token_String,
        Punctuator_OpenParentheses,
        Punctuator_CloseParentheses,
        Operator_Plus,
        Operator_Minus,
      }
    }

    /// <summary>
    ///   Represents a parse exception.
    /// </summary>
    public abstract class ParseException : Exception
    {
      /// <summary>
      ///   Initializes a new instance of the ParseException class.
      /// </summary>
      public ParseException(string message)
        : base(message)
      {
      }
    }

    /// <summary>
    ///   The exception is thrown if an unexpected character is encountered in the source.
    /// </summary>
    private sealed class UnexpectedCharacter : ParseException
    {
      public UnexpectedCharacter(Source source)
        : base(string.Format("Unexpected character \"{0}\"", source.Current))
      {
      }
    }

    /// <summary>
    ///   The exception is thrown if an unexpected token is encountered.
    /// </summary>
    private sealed class UnexpectedToken : ParseException
    {
      public UnexpectedToken(Token token)
        : base(string.Format("Unexpected {0} \"{1}\"", token.Type, token.Text))
      {
      }
    }

    /// <summary>
    ///   The source class wraps the source code and provides an API to access it for parsing.
    /// </summary>
    private sealed class Source
    {
      /// <summary>
      ///   The m_Text member contains the text that is currently parsed.
      /// </summary>
      private readonly char[] m_Text;

      /// <summary>
      ///   The m_Cursor member contains the index of the currently parsed character.
      /// </summary>
      private int m_Cursor;

      /// <summary>
      ///   Initializes a new instance of the Source class.
      /// </summary>
      /// <param name="text"> Text that contains the source. </param>
      public Source(string text)
      {
        m_Text = text.ToCharArray();
        m_Cursor = 0;
      }

      /// <summary>
      ///   The Current property returns the current character on which the cursor
      ///   is positioned.
      /// </summary>
      public char Current
      {
        get
        {
          // Reading past the end yields '\0', which the tokenizer treats as end of input; an
          // embedded '\0' character also ends tokenizing early.
          if (m_Cursor >= m_Text.Length)
          {
            return '\0';
          }
          return m_Text[m_Cursor];
        }
      }

      /// <summary>
      ///   The Cursor property returns the index of the current character within the
      ///   source that is being parsed.
      /// </summary>
      public int Cursor
      {
        get { return m_Cursor; }
      }

      /// <summary>
      ///   Proceeds the source code to the next character.
      /// </summary>
      public void Next()
      {
        // The cursor never moves beyond Length, so Current and the substring helpers stay within
        // bounds.
        if (m_Cursor < m_Text.Length)
        {
          ++m_Cursor;
        }
      }

      /// <summary>
      ///   Returns a subset of the text starting at a specific cursor position and 
      ///   ending at the current cursor position.
      /// </summary>
      /// <param name="Start"> Start index of the resulting string. </param>
      /// <returns> The substring. </returns>
      public string SubStringBackward(int Start)
      {
        // Clamp the end to the text length; Start must not exceed it.
        int End = (m_Cursor > m_Text.Length) ? m_Text.Length : m_Cursor;

        return new string(m_Text, Start, End - Start);
      }

      /// <summary>
      ///   Extracts a substring from the source text and proceeds the cursor to 
      ///   the end of the extracted string.
      /// </summary>
      /// <param name="Length"> Length of the string to be extracted. </param>
      /// <returns> The extracted string. if the function is called at the end of
      ///   the source string it will always return an empty string.
      /// </returns>
      public string Split(int Length)
      {
        // At the end of the text Start equals Length and the result is empty.
        int Start = (m_Cursor > m_Text.Length) ? m_Text.Length : m_Cursor;
        int End = Start + Length;

        if (End > m_Text.Length)
        {
          End = m_Text.Length;
        }

        string Result = new string(m_Text, Start, End - Start);
        m_Cursor = End;

        return Result;
      }
    }
  }
}
