/*
 * Exposes all of an entity's attributes as one field named "(Attributes)". Its value is a single
 * display string that summarizes every attribute.
 */
using System.Collections.Generic;
using System.Text;
using RENNOTIX.Base.Model.EntityDataAccess;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.EntityAccess
{
  public sealed class EntityAttributesAccessor : Singleton<EntityAttributesAccessor>, IEntityAccessor
  {
    private EntityAttributesAccessor()
    {
    }

    public string Name
    {
      get { return "(Attributes)"; }
    }

    public IEnumerable<FieldName> GetFields(Entity entity)
    {
      yield return new FieldName(this.Name);
    }

    public object GetValue(Entity entity, string fieldName)
    {
      // Only the single field from GetFields is expected here, and the name check ignores case.
      G2Debug.Assert(fieldName.Equals(this.Name, System.StringComparison.InvariantCultureIgnoreCase));

      var buf = new StringBuilder();
      // Entries are separated by spaces. A null value gives Key(). The exact string "True" gives
      // just the key. Any other value gives Key("value"). For example, Hidden=True and Tag=a yield
      // Hidden Tag("a").
      foreach (var attrib in entity.Attributes)
      {
        if (buf.Length != 0)
        {
          buf.Append(" ");
        }
        buf.Append(attrib.Key);
        if (attrib.Value == null)
        {
          buf.Append("()");
        }
        else if (attrib.Value != "True")
        {
          buf.Append("(");
          buf.Append("\"");
          buf.Append(attrib.Value);
          buf.Append("\"");
          buf.Append(")");
        }
      }
      return buf.ToString();
    }
  }
}
