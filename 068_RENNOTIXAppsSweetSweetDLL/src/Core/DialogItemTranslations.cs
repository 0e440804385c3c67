using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Core
{
  /// <summary>
  /// Stores a single translation.
  /// </summary>
  [DebuggerDisplay( "{DisplayText}" )]
  public class DialogItemTranslation : IEquatable<DialogItemTranslation>
  {
    private string originalText;
    private string text;
    private bool forceDirty;

    public DialogItemTranslation( string language )
      : this( language, null, null )
    {
    }

    public DialogItemTranslation( string language, string text )
      : this( language, text, null )
    {
    }

    public DialogItemTranslation( DialogItemTranslation other )
      : this( other.Language, other.Text, other.LastModificationTime )
    {
      this.originalText = other.originalText;
    }

    public DialogItemTranslation( string language, string text, DateTime? lastModificationTime )
    {
      ThrowIfLanguageIsNull( language );

      Language = language;
      Text = text;
      originalText = Text;
      LastModificationTime = lastModificationTime;
    }

    public string Language { get; set; }

    public string Text
    {
      get { return this.text; }
      set { this.text = value ?? string.Empty; }
    }

    public DateTime? LastModificationTime { get; set; }

    internal string OriginalText
    {
      get { return originalText; }
      set { this.originalText = value; }
    }

    /// <summary>
    /// If IsDirty is True, then during save, LastModificationTime will update to the current time.
    /// 
    /// This is used to indicate that the item has changed in a way 
    /// that implies the sound may need to be updated.
    /// </summary>
    public bool IsDirty
    {
      get { return forceDirty || HasChangedText; }
    }


    /// <summary>
    /// Indicates the text is different from its original state.
    /// Such a change is often to be considered "dirty" because the
    /// text has been changed without updating the sound.
    /// </summary>
    public bool HasChangedText
    {
      get
      {
        return !String.Equals( Text, originalText );
      }
    }


    /// <summary>
    /// Returns whether the translation actually contains any text to speak.
    /// </summary>
    public bool ContainsText
    {
      get { return !string.IsNullOrWhiteSpace( Text ); }
    }

    public string DisplayText
    {
      get
      {
        var sb = new StringBuilder();
        sb.AppendFormat( "[{0}] '{1}'", Language, Text );
        if ( LastModificationTime != null )
        {
          sb.AppendFormat( " last modified {0}", LastModificationTime.Value.ToLocalTime() );
        }

        return sb.ToString();
      }
    }

    public void ClearDirtyFlag()
    {
      this.originalText = Text;
      this.forceDirty = false;
    }

    public void NormalizeText()
    {
      if ( text == null )
      {
        text = string.Empty;
      }
      else
      {
        text = StringUtil.NormalizeLineEndings( text ).Trim();
      }
    }

    public void MarkDirty()
    {
      forceDirty = true;
    }

    public bool Equals( DialogItemTranslation other )
    {
      return other != null && Language == other.Language && Text == other.Text && LastModificationTime == other.LastModificationTime && originalText == other.originalText;
    }

    private static void ThrowIfLanguageIsNull( string language )
    {
      if ( language == null )
      {
        throw new ArgumentNullException( "language" );
      }
    }
  }

  /// <summary>
  /// Holds a collection of translations, indexed by language.
  /// </summary>
  public class DialogItemTranslations : IEnumerable<DialogItemTranslation>, IEnumerable, IEquatable<DialogItemTranslations>
  {
    private static readonly Func<DialogItemTranslation, DialogItemTranslation, bool> translationsAreEqual = ( l, r ) => l.Equals( r );

    private readonly Dictionary<string, DialogItemTranslation> translationLookup = new Dictionary<string, DialogItemTranslation>();

    public DialogItemTranslation this[string language]
    {
      get
      {
        DialogItemTranslation result;
        translationLookup.TryGetValue( language, out result ); // if not found, we want result = null, so just ignore return val
        return result;
      }
      set
      {
        translationLookup[language] = value;
      }
    }

    public int Count
    {
      get { return this.translationLookup.Count; }
    }

    private IEnumerable<string> LanguageCodes
    {
      get
      {
        return (IEnumerable<string>)this.translationLookup.Keys;
      }
    }

    public void CopyUndoableDataFrom( DialogItemTranslations other )
    {
      if ( other == null )
      {
        throw new ArgumentNullException( "other" );
      }

      String[] removedLanguages = LanguageCodes.Except( other.LanguageCodes ).ToArray();
      String[] addedLanguages = other.LanguageCodes.Except( LanguageCodes ).ToArray();
      String[] languagesToEdit = LanguageCodes.Except( removedLanguages ).Except( addedLanguages ).ToArray();

      EnumerableUtil.ForEach( removedLanguages, RemoveTranslation );
      EnumerableUtil.ForEach( addedLanguages, lang => AddTranslation( new DialogItemTranslation( other[lang] ) ) );
      foreach ( var lang in languagesToEdit )
      {
        translationLookup[lang].Text = other[lang].Text;
      }
    }

    public bool HasTranslationForLanguage( string language )
    {
      return language != null && this.translationLookup.ContainsKey( language );
    }

    /// <summary>
    /// Gets the translation for the specified language, or an empty string if 
    /// no translation is available for that language.
    /// </summary>
    public string GetTranslationTextOrEmpty( string language )
    {
      if ( HasTranslationForLanguage( language ) )
      {
        return translationLookup[language].Text;
      }

      return string.Empty;
    }

    /// <summary>
    /// If the language is out of date because it has been superceded with a changed translation in another language.
    /// </summary>
    /// <param name="language">The language being queried.</param>
    /// <param name="approveToLanguage">The language dialog is approved into after dubbing.</param>
    public bool IsOutOfDate( string language, string approveToLanguage )
    {
      G2Debug.Assert( language != null );
      G2Debug.Assert( approveToLanguage != null );

      if ( approveToLanguage != language )
      {
        DialogItemTranslation approvedTranslation = this[approveToLanguage];
        if ( approvedTranslation != null )
        {
          // If the other translation is dirty (has not been saved yet) then it's out of date, just because its New.
          if ( approvedTranslation.IsDirty )
          {
            return true;
          }

          DialogItemTranslation thisTranslation = this[language];
          if ( thisTranslation != null )
          {
            if ( approvedTranslation.LastModificationTime != null )
            {
              if ( thisTranslation.LastModificationTime != null )
              {
                return thisTranslation.LastModificationTime < approvedTranslation.LastModificationTime;
              }
            }
          }
        }
      }

      return false;
    }

    /// <summary>
    /// If this item has translations that are out of date with the approveToLanguage.
    /// </summary>
    /// <param name="approveToLanguage">The language dialog is approved into after dubbing.</param>
    public bool HasOutOfDateLanguages( string approveToLanguage )
    {
      return this.Any( translation => IsOutOfDate( translation.Language, approveToLanguage ) );
    }

    public void Clear()
    {
      this.translationLookup.Clear();
    }

    public void AddRange( IEnumerable<DialogItemTranslation> translations )
    {
      foreach ( var item in translations )
      {
        if ( item != null )
        {
          AddTranslation( item );
        }
      }
    }

    /// <summary>
    /// Assigns the specified text to the specified language.
    /// 
    /// Creates a new translation for the specified language if none exists.
    /// </summary>
    public void CreateOrModifyText( string language, string text )
    {
      // If exists:
      DialogItemTranslation translation = this[language];
      if ( translation == null )
      {
        // create translation (and add it)
        translation = new DialogItemTranslation( language ) { Text = text };
        if ( translation.IsDirty )
        {
          AddTranslation( translation );
        }
      }
      else
      {
        // update text value
        translation.Text = text;
      }
    }

    /// <summary>
    /// Sets all dirty translations with a new timestamp.
    /// </summary>
    public void CommitDirtyTranslations( DateTime utcNow )
    {
      EnumerableUtil.ForEach( this, translation => CommitIfDirty( translation, utcNow ) );
    }

    public bool Equals( DialogItemTranslations other )
    {
      return other != null && Count == other.Count && translationLookup.Values.Zip( other.translationLookup.Values, translationsAreEqual ).AllTrue();
    }

    public IEnumerator<DialogItemTranslation> GetEnumerator()
    {
      return this.translationLookup.Values.GetEnumerator();
    }

    private static void CommitIfDirty( DialogItemTranslation translation, DateTime utcNow )
    {
      translation.NormalizeText();
      if ( translation.IsDirty )
      {
        translation.ClearDirtyFlag();
        translation.LastModificationTime = utcNow;
      }
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return this.translationLookup.Values.GetEnumerator();
    }

    private void AddTranslation( DialogItemTranslation translation )
    {
      this.translationLookup.Add( translation.Language, translation );
    }

    private void RemoveTranslation( string languageCode )
    {
      if ( HasTranslationForLanguage( languageCode ) )
      {
        this.translationLookup.Remove( languageCode );
      }
    }
  }
}
