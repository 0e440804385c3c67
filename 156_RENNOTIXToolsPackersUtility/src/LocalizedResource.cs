using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RENNOTIX.Tools.Packers.Utility
{
  public class LocaleInfo
  {
    public string ID { get; private set; }
    public string DisplayName { get; set; }

    /// <summary>
    /// The ID must be a two-letter code, the same length AddSubResource asserts for locales.
    /// </summary>
    public LocaleInfo( string id )
    {
      G2Debug.Assert( !string.IsNullOrEmpty( id ) );
      G2Debug.Assert( id.Length == 2 );
      ID = id;
    }
  }

  /// <summary>
  /// Represents a localized resource, and provides helpers for reading/writing localized resources, and navigating the
  /// different resources required to resolve a specified language.
  /// </summary>
  public class LocalizedResource
  {
    private const string CATEGORY_STRING = "Category";

    /// <summary>
    /// The enum names should map to the string form in the category string. Don't change the index values! The text loc pipeline reads this element to decide what kind of fallback system to use:
    /// default   - language fallback system.
    /// text      - 3 fallback resources per sub resource. 
    /// </summary>
    public enum ELocalizationCategory : int
    {
      Default = 0,
      Text    = 1,
    }

    public static readonly string DEFAULT_LANGUAGE;
    private static readonly Dictionary<string, LocaleInfo> locales;
    private ELocalizationCategory localizationCategory;

    /// <summary>
    /// Zip stops at the shorter array, so codes without a display name are dropped. A repeated code
    /// makes ToDictionary throw, which fails the type initializer.
    /// </summary>
    static LocalizedResource()
    {
      string languageConfigFilePath = Path.Combine( ProjectPath.Path, ProjectPath.GetSettingsString( "G2", "LanguagesIni" ) );

      IniFile config = new IniFile( languageConfigFilePath );
      string[] languageCodes      = config.GetSplitValue( "Languages", "Languages" );
      string[] languageNames      = config.GetSplitValue( "Languages", "DisplayNames" );
      DEFAULT_LANGUAGE            = config.GetValue( "Languages", "DefaultLanguage" );

      locales = languageCodes.Zip( languageNames,
          ( string language, string displayName ) =>
          {
            return new LocaleInfo( language ) { DisplayName = displayName };
          } ).ToDictionary( li => li.ID );
    }

    public static IEnumerable<LocaleInfo> GetLocaleInfos()
    {
      return locales.Values;
    }
    
    public LocalizedResource()
    {
    }

    static public LocalizedResource LoadFromStream( Stream s, IErrorContext context )
    {
      List<KeyValuePair<string, ResourceID>> subResources = new List<KeyValuePair<string, ResourceID>>();
      IEnumerable<string> lines;
      try
      {
        using( StreamReader reader = new StreamReader( s ) )
          lines = reader.ReadToEnd().Split( '\n' ).Trim().ExceptNullOrEmpty();
      }
      catch( IOException ex )
      {
        context.ReportError( "Failed loading localized resource from stream: {0}", ex.Message );
        return null;
      }

      // Keys compare case-insensitively, so "Category" matches any casing. A duplicate key throws
      // instead of reporting an error. A line with no '=' maps to an empty path and fails the
      // resource ID check below.
      Dictionary<string, string> parsedLines = lines.ToDictionary( 
        line => ParseLine( line ).Value.First, 
        line => ParseLine( line ).Value.Second, 
        StringComparer.OrdinalIgnoreCase );

      ELocalizationCategory? locCategory = null;
      if( parsedLines.ContainsKey( CATEGORY_STRING ) )
      {
        string category = parsedLines[ CATEGORY_STRING ];
        ELocalizationCategory locCategoryValue;
        bool success = Enum.TryParse( category, true, out locCategoryValue );
        if( !success )
        {
          context.ReportError( "Failed to parse localization category '{0}'", category );
          return null;
        }
        locCategory = locCategoryValue;
        // Removed so that the remaining entries are all language-to-path pairs.
        parsedLines.Remove( CATEGORY_STRING );
      }

      foreach( KeyValuePair<string, string> parsedLine in parsedLines )
      {
        string language = parsedLine.Key;
        string filePath = parsedLine.Value;

        if( !ResourceID.IsValidResourceID( filePath, true ) )
        {
          context.ReportError( "Sub-resource {0} is not a valid resource ID.", filePath );
          return null;
        }

        ResourceID resourceID = new ResourceID( filePath );
        subResources.Add( new KeyValuePair<string, ResourceID>( language, resourceID ) );
      }

      //ensure no sub resources are used for more than once language
      foreach( KeyValuePair<ResourceID, int> subResourceCounter in new CounterSet<ResourceID>( subResources.Select( subResource => subResource.Value ) ) )
      {
        if( subResourceCounter.Value > 1 )
        {
          context.ReportError( "Sub-resource {0} is used for multiple languages.", subResourceCounter.Key );
          return null;
        }
      }

      //ensure no languages are specified multiple times
      foreach( KeyValuePair<string, int> languageCounter in new CounterSet<string>( subResources.Select( subResource => subResource.Key ) ) )
      {
        if( languageCounter.Value > 1 )
        {
          context.ReportError( "Language {0} specifies multiple sub-resources.", languageCounter.Key );
          return null;
        }
      }

      //all good
      LocalizedResource localizedResource = new LocalizedResource();
      foreach( KeyValuePair<string, ResourceID> subResource in subResources )
      {
        localizedResource.AddSubResource( subResource.Key, subResource.Value );
      }

      //assign the category to something sensible. :S 
      //old loc packer (or manual .loc_ editing) has no category and is a textlist.
      if( locCategory != null )
      {
        localizedResource.localizationCategory = locCategory.Value;
      }
      else if( subResources.Count > 0 && subResources.First().Value.Extension == "textlist" )
      {
        localizedResource.localizationCategory = ELocalizationCategory.Text;
      }

      return localizedResource;
    }

    public void Write( Stream s )
    {
      using( StreamWriter writer = new StreamWriter( s ) )
      {
        foreach( KeyValuePair<string, ResourceID> subResource in subResources )
        {
          // One "language=resourceID" line per entry, the format LoadFromStream parses. The
          // category line is not written.
          writer.WriteLine( subResource.Key + "=" + subResource.Value );
        }
      }
    }

    public IEnumerable<KeyValuePair<string, ResourceID>> SubResources
    {
      get
      {
        return subResources;
      }
    }

    /// <summary>
    /// The locale is lowercased, so lookups with GetSubResource must use lowercase. Adding a locale
    /// that is already present throws.
    /// </summary>
    public void AddSubResource( string locale, ResourceID resourceID )
    {
      G2Debug.Assert( resourceID.IsDerived == false );
      G2Debug.Assert( locale.Length == 2 );
      subResources.Add( locale.ToLower(), resourceID );
    }

    public void AddDerivedSubResource( string locale, ResourceID resourceID )
    {
      G2Debug.Assert( locale.Length == 2 );
      G2Debug.Assert( resourceID.IsDerived );
      subResources.Add( locale.ToLower(), resourceID );
    }

    public List<string> GetLanguages( ResourceID resourceID )
    {
      List<string> languages = new List<string>();
      foreach( string language in subResources.Keys )
      {
        if( subResources[ language ] == resourceID )
        {
          languages.Add( language );
        }
      }

      return languages;
    }

    public ResourceID GetSubResource( string language )
    {
      ResourceID ret;
      if( subResources.TryGetValue( language, out ret ) )
      {
        return ret;
      }

      return null;
    }

    //returns the reference matching the current language. If there is no matching reference, it returns the default language.
    //will return null if there is no language match and no default match. List<ResourceID> contains all other languages.
    //if specified language and default language are the same, returned ResourceID will be the sub resource matching it.
    public static ResourceID GetLanguageSpecificReference( Dictionary<string, ResourceID> languageToReferenceMap, string currentLanguage, out HashSet<ResourceID> otherLanguageReferences )
    {
      otherLanguageReferences = new HashSet<ResourceID>( languageToReferenceMap.Values );
      if( languageToReferenceMap.Count == 0 )
      {
        return null; //no results
      }
      ResourceID ret;

      //get language specific, else fall back to default language, else fail.
      if( !languageToReferenceMap.TryGetValue( currentLanguage, out ret ) && !languageToReferenceMap.TryGetValue( DEFAULT_LANGUAGE, out ret ) )
      {
        return null; //could not find a matching language resource.
      }
      otherLanguageReferences.Remove( ret );
      return ret;
    }

    static public LocalizedResource CreateFromPackedResource( ResourceHeader header, Stream s, bool littleEndian )
    {
      LocalizedResource localizedResource = new LocalizedResource();
      List<ResourceID> referenceIDs       = new List<ResourceID>( header.GetReferencedResources() );

      // Data is one category byte, then 8 bytes per entry. For example, a DataSize of 17 gives (17
      // - 1) / 8 = 2 entries.
      int subresourceCount            = ( header.DataSize - 1 ) / 8;
      BinaryReader reader             = new BinaryReader( s );
      EndianBitConverter bitConverter = new EndianBitConverter( !littleEndian );

      localizedResource.localizationCategory = (ELocalizationCategory)reader.ReadByte();

      for( int i = 0; i < subresourceCount; i++ )
      {
        // Each entry is 2 language chars, 2 skipped bytes, and a 4-byte index into the header's
        // referenced resources, read in the header's endianness.
        char[] language = reader.ReadChars( 2 );
        reader.ReadByte();
        reader.ReadByte();
        int resourceIndex = bitConverter.ToInt32( reader.ReadBytes( sizeof( int ) ), 0 );

        localizedResource.AddDerivedSubResource( new string( language ), referenceIDs[resourceIndex] );
      }

      // Closing the reader also closes the stream s passed in.
      reader.Close();
      return localizedResource;
    }

    static public void WriteLocalizedResource( ResourceID localizedResourceID, List<KeyValuePair<LocaleInfo, ResourceID>> resourceIDsPerLocale )
    {
      using( Stream stream = Singleton<ResourceDatabase>.Instance.CreateResource( localizedResourceID ) )
      {
        LocalizedResource localizedResource = new LocalizedResource();
        foreach( KeyValuePair<LocaleInfo, ResourceID> resourcePerLocale in resourceIDsPerLocale )
        {
          localizedResource.AddSubResource( resourcePerLocale.Key.ID, resourcePerLocale.Value );
        }

        localizedResource.Write( stream );
      }
    }

    public ELocalizationCategory LocalizationCategory
    {
      get { return localizationCategory; }
    }

    /// <summary>
    /// converts foo.localized-textlist to foo_XX.textlist
    /// </summary>
    static public string GetLanguageSpecificPath( string localizedTextlistPath, string localeID )
    {
      // A path without ".localized-textlist" comes back unchanged.
      return localizedTextlistPath.Replace( ".localized-textlist", "_" + localeID + ".textlist" );
    }

    /// <summary>
    /// Parse a line of key=value
    /// </summary>
    static Pair<string, string>? ParseLine( string line )
    {
      if( line.IsNullOrEmpty() )
        return null;

      // Splitting at the first '=' only keeps any further '=' inside the value.
      string[] tokens = line.Split( new char[] { '=' }, 2 ).Trim().ToArray(); //parse and trim the line into its key/value pieces.
      if( tokens.Length == 1 )
      {//no equals sign!
        return new Pair<string, string>( tokens[ 0 ], string.Empty );
      }

      return new Pair<string, string>( tokens[ 0 ], tokens[ 1 ] );
    }

    private Dictionary<string, ResourceID> subResources = new Dictionary<string, ResourceID>();
  }
}
