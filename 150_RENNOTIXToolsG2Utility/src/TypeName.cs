/*
 * Wraps a type name string that converts implicitly to and from string, with the parameterless
 * constructor giving "void".
 */
using System;

namespace RENNOTIX.Tools.G2Utility
{
  /// <summary>
  /// Wrapper for string TypeNames
  /// </summary>
  [Serializable]
  [G2Type("TypeName", CustomSerializerName = "RENNOTIX.Tools.Exchange.TypeNameSerializer")]
  public class TypeName
  {
    private string name;

    public TypeName()
    {
      name = "void";
    }

    public TypeName(string typename)
    {
      name = typename;
    }
    
    public static implicit operator string(TypeName rhs)
    {
      return rhs.name;
    }

    public static implicit operator TypeName(string rhs)
    {
      // Any string, null included, is wrapped as given, with no check.
      return new TypeName(rhs);
    }

    public override string ToString()
    {
      // Gives the same text as the implicit string conversion.
      return name;
    }
  }
}
