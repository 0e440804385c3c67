/*
 * Exposes the ordered ExposedEntityInfos list of an EntityData as named fields, each carrying both
 * Name and DisplayName. Reads go through EntityData.GetExposedEntityInfo. Set and remove find the
 * first entry whose Name equals the field name and work on that list position.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Base.Model.EntityDataAccess
{
  public sealed class EntityDataExposedEntityInfosAccessor
    : Singleton<EntityDataExposedEntityInfosAccessor>,
      IEntityDataListAccessor
  {
    private EntityDataExposedEntityInfosAccessor()
    {
    }

    public string Name
    {
      get { return "(Exposed entity infos)"; }
    }

    public IEnumerable<FieldName> GetFields(EntityData entityData)
    {
      foreach (var info in entityData.ExposedEntityInfos)
      {
        yield return new FieldName(info.Name, info.DisplayName);
      }
    }

    public object GetValue(EntityData entityData, string fieldName)
    {
      return entityData.GetExposedEntityInfo(fieldName);
    }

    public void SetValue(EntityData entityData, string fieldName, object value)
    {
      int index = ListUtil.IndexOf(entityData.ExposedEntityInfos,
        info => info.Name == fieldName);
      G2Debug.Assert(index != -1, string.Format("Unknown field name {0}", fieldName));
      // Replacing the entry in place at the found index keeps the list order, so the field keeps
      // its position.
      entityData.ExposedEntityInfos[index] = (ExposedEntityInfo)value;
    }

    public void AddField(EntityData entityData, string fieldName, object value)
    {
      var info = (ExposedEntityInfo)value;
      G2Debug.Assert(info.Name == fieldName);
      // Appends to the end without checking for an existing entry of that name, and later SetValue
      // and RemoveField act only on the first match.
      entityData.ExposedEntityInfos.Add(info);
    }

    public void RemoveField(EntityData entityData, string fieldName)
    {
      int index = ListUtil.IndexOf(entityData.ExposedEntityInfos,
        info => info.Name == fieldName);
      G2Debug.Assert(index != -1, string.Format("Unknown field name {0}", fieldName));
      entityData.ExposedEntityInfos.RemoveAt(index);
    }
  }
}
