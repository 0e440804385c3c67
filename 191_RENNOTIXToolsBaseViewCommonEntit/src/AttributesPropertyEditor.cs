using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.PropertyGrid;
using RENNOTIX.ToolsBase.View.CommonPropertyEditors;


namespace RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors
{
  /// <summary>
  /// Represents a property editor control that is used to display a <see cref="MultiMap"/> 
  /// with <see cref="string"/> key and value in a property grid.
  /// </summary>
  internal sealed class AttributesPropertyEditor : TextualPropertyEditor, IPropertyCopyPaste
  {
    #region IPropertyCopyPaste

    public string Copy()
    {
      // Copies the same text the inline editor shows, so pasting it back reproduces the value.
      return ConvertValueToString(Target.Get(), true);
    }

    public bool CanPasteFrom(string text)
    {
      try
      {
        // The parser either returns a map or throws, so this only fails on malformed text; an
        // empty string parses to an empty map and is pasteable.
        object res = ConvertStringToValue(text);
        return res != null;
      }
      catch (FormatException)
      {
        return false;
      }
    }

    public void Paste(string text)
    {
      object dstValue;
      try
      {
        dstValue = ConvertStringToValue(text);
      }
      catch (FormatException)
      {
        // Malformed text leaves the target unchanged instead of surfacing an error.
        return;
      }

      Target.Set(dstValue);
    }
    #endregion
    #region TextualPropertyEditor implementation

    /// <summary>
    /// Converts string text to the type of the respective property that 
    /// this editor class supports.
    /// </summary>
    /// <param name="text">Text that is to be converted to a value.</param>
    /// <returns>The parsed value.</returns>
    protected override object ConvertStringToValue(string text)
    {
      try
      {
        AttributesParser Parser = new AttributesParser(text);
        MultiMap<string, string> Attributes = Parser.Parse();

        return Attributes;
      }
      catch (AttributesParser.ParseException Exception)
      {
        // ParseException is wrapped as FormatException, the type Copy/Paste and the editor catch.
        throw new FormatException("Invalid attributes format.", Exception);
      }
    }

    /// <summary>
    /// Converts a property value of the type that this editor class supports 
    /// to its textual representation.
    /// </summary>
    /// <param name="value">Property that is to be converted to text.</param>
    /// <returns>The converted value as text.</returns>
    protected override string ConvertValueToString(object value, bool editing)
    {
      StringBuilder Builder = new StringBuilder();
      MultiMap<string, string> Attributes = (MultiMap<string, string>)value;

      foreach (KeyValuePair<string, string> Attribute in Attributes)
      {
        // Attributes are separated by single spaces; the parser skips whitespace between them.
        if (Builder.Length != 0)
        {
          Builder.Append(" ");
        }

        Builder.Append(Attribute.Key);
        if (Attribute.Value == null)
        {
          Builder.Append("()");
        }
        else if (Attribute.Value != "True")
        {
          // Values like "12" or "0x1F" stay unquoted so they reparse as numbers; anything else is
          // quoted to reparse as a string.
          bool wantQuotes = !IsReparseableWithoutQuotes(Attribute);
          Builder.Append("(");
          if (wantQuotes) Builder.Append("\"");
          Builder.Append(Attribute.Value);
          if (wantQuotes) Builder.Append("\"");
          Builder.Append(")");
        }
      }
      return Builder.ToString();
    }
    #endregion



    /// <summary>
    ///   Determines whether the single attribute's value would be correctly re-parsed by the
    ///   <see cref="AttributesParser"/> with no quotes around the value.
    /// </summary>
    /// <param name="attribute">The attribute.</param>
    private static bool IsReparseableWithoutQuotes(KeyValuePair<string, string> attribute)
    {
      MultiMap<string, string> parsedAttributes;
      string attributeString;

      AttributesParser parser;
      try
      {
        // This probe includes the key, so a key that itself fails to parse also forces quotes.
        attributeString = String.Format("{0}({1})", attribute.Key, attribute.Value);
        parser = new AttributesParser(attributeString);
        parsedAttributes = parser.Parse();
      }
      // If this parser excpetion occurs between the single quotes, the whole string cannot get
      // reparsed properly.
      catch (AttributesParser.ParseException)
      {
        return false;
      }
      

      if (parsedAttributes.Count == 1)
      {
        KeyValuePair<string, string> reparsed = parsedAttributes.Single();

        // Equality covers key and value, so a number whose token text differs from the value, like
        // "09", falls back to quotes.
        return reparsed.Equals(attribute);
      }

      return false;
    }
  }
}
