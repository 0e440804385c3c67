/*
 * Translates type names between G2, database and XSD vocabularies using one table keyed by the
 * lowercased G2 name. G2 lookups go through the dictionary, while database lookups scan all
 * entries for a matching database name. Any unmatched lookup returns the text "(Type Not Known)"
 * instead of null.
 */
using System.Collections.Generic;
using System.Linq;

namespace Metrics
{
  /// <summary>
  /// Singleton class to conver DB, G2 and XSD types
  /// </summary>
  public class TypeConverter
  {
    //The following is an implementation of the "Initialization On Demand Holder" singleton pattern
    private class InternalInstance
    {
      static InternalInstance() { }
      internal static readonly TypeConverter Instance = new TypeConverter();
    }

    public static TypeConverter Instance
    {
      get
      {
        return InternalInstance.Instance;
      }
    }

    private readonly Dictionary<string, TypeAttributes> typeMap = new Dictionary<string, TypeAttributes>();


    public TypeConverter()
    {
      // So we don't need to use string literals throughout the code
      AddType( "ZString", "varchar", "string", false );
      AddType( "int16", "smallint", "int", false );
      AddType( "int32", "int", "int", false );
      AddType( "int64", "bigint", "int", false );
      AddType( "uint16", "smallint", "int", true );
      AddType( "uint32", "int", "int", true );
      AddType( "uint64", "bigint", "int", true );
      AddType( "float32", "float", "float", false );
      AddType( "SVector3", "varchar", "string", true );
    }


    public string ConvertDBTypeToG2Type( string type )
    {
      // Several G2 types share a database name, so "int" matches both int32 and uint32 and
      // "varchar" matches both ZString and SVector3; the first match the scan finds wins.
      var typeInfo = GetAttributesFromDBType( type.ToLower() );
      if ( null != typeInfo )
      {
        return typeInfo.G2Name;
      }
      return noTypeName;
    }

    public string ConvertG2TypeToDBType ( string type )
    {
      TypeAttributes attributes;

      // On a miss TryGetValue leaves attributes null, which selects the fallback text.
      typeMap.TryGetValue( type.ToLower(), out attributes );
      if ( null != attributes )
      {
        return attributes.DBName;
      }
      
      return noTypeName;
    }

    public string ConvertDBTypeToXSDType ( string type )
    {
      var typeInfo = GetAttributesFromDBType( type.ToLower() );
      if ( null != typeInfo )
      {
        return typeInfo.XSDName;
      }

      return noTypeName;
    }

    public bool IsG2Type ( string type )
    {
      // Input is lowercased to match the keys, so "Int32" and "INT32" both count.
      return typeMap.ContainsKey( type.ToLower() );
    }
    
    public bool IsG2ComplexType ( string type )
    {
      TypeAttributes attributes;

      // True for the unsigned types and SVector3.
      return typeMap.TryGetValue( type.ToLower(), out attributes ) ? attributes.IsComplex : false;
    }

    public IEnumerable<string> G2Types
    {
      // Yields the original-case G2 names, one per registered type.
      get { return typeMap.Values.Select( attrib => attrib.G2Name ); }
    }
    
    private void AddType( string g2Name, string dbName, string xsdName, bool isComplex )
    {
      // Add throws on a duplicate key, so no two G2 names may differ only in case.
      typeMap.Add( g2Name.ToLower(), new TypeAttributes { G2Name = g2Name, DBName = dbName, XSDName = xsdName, IsComplex = isComplex } );
    }

    private TypeAttributes GetAttributesFromDBType( string dbType )
    {
      // Only the stored name is lowercased here, because callers pass an already lowercased
      // argument.
      return typeMap.Values.Where( attr => attr.DBName.ToLower() == dbType ).FirstOrDefault();
    }

    static readonly string noTypeName = "(Type Not Known)";

    private class TypeAttributes
    {
      public string G2Name { get; set; }
      public string DBName { get; set; }
      public string XSDName { get; set; }
      public bool IsComplex { get; set; }
    }
  }
}
