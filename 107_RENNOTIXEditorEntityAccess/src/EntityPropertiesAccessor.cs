/*
 * Lists an entity's properties as display fields and reads their values. GetFields flattens
 * structure-typed properties recursively into dotted paths. GetValue walks those same dotted paths
 * back down through the serialized structure values. ConvertValue then turns string lists and
 * entity references into readable text, and any other value is returned as it is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Base.Model.EntityDataAccess;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using PropertyInfo = RENNOTIX.Tools.TypeSystem.PropertyInfo;
using TypeInfoManager = RENNOTIX.Tools.Editor.Model.TypeInfoManager;

namespace RENNOTIX.Editor.EntityAccess
{
  public sealed class EntityPropertiesAccessor : Singleton<EntityPropertiesAccessor>, IEntityAccessor
  {
    private EntityPropertiesAccessor()
    {
    }

    public string Name
    {
      get
      {
        return Singleton<EntityDataPropertiesAccessor>.Instance.Name;
      }
    }

    public IEnumerable<FieldName> GetFields(Entity entity)
    {
      return GetFieldsInternal(entity.PropertyInfos, "", "");
    }

    private static IEnumerable<FieldName> GetFieldsInternal(IEnumerable<PropertyInfo> props, string namePrefix, string displayNamePrefix)
    {
      foreach (var prop in props)
      {
        var displayName = prop.DisplayName;
        // A display name that is missing, or that only repeats the internal name, is derived from
        // the name instead.
        if (string.IsNullOrEmpty(displayName) || displayName == prop.Name)
        {
          displayName = StringUtil.NameToDisplayName(prop.Name);
        }

        // A structure-typed property produces no field of its own. Each of its members becomes a
        // field with both prefixes extended, so nested structures recurse to any depth. For
        // example, property Pos whose structure has member X gives the name Pos.X, and its display
        // name is Pos's display name, a dot, then X's display name.
        var structType = TypeInfoManager.GetDynamicType(prop.DataTypeID) as StructureType;
        if (structType != null)
        {
          var nextNamePrefix = namePrefix + prop.Name + ".";
          var nextDisplayNamePrefix = displayNamePrefix + displayName + ".";
          var structProps = structType.MemberNames.Select(memberName => structType.GetMemberPropertyInfo(memberName));
          foreach(var fieldName in GetFieldsInternal(structProps, nextNamePrefix, nextDisplayNamePrefix))
          {
            yield return fieldName;
          }
        }
        else
        {
          yield return new FieldName(namePrefix + prop.Name, displayNamePrefix + displayName);
        }
      }
    }

    public object GetValue(Entity entity, string fieldName)
    {
      // A name without a dot is a top-level property and is read directly.
      if (!fieldName.Contains('.'))
      {
        return ConvertValue(entity, entity.GetPropertyValue(fieldName));
      }
      else
      {
        var fieldNameParts = fieldName.Split('.');
        G2Debug.Assert(fieldNameParts.Length > 1);

        var propValue = entity.GetPropertyValue(fieldNameParts[0]);
        var propInfo = entity.GetPropertyInfo(fieldNameParts[0]);

        // For Pos.X, the walk starts with Pos's value and info. For part X it looks up Pos's
        // structure type, keeps X's info for any further step, and picks X out of the structure's
        // member dictionary. Every part except the last must name a structure-typed property, as
        // GetFields produces, or the casts fail.
        for (int i = 1; i < fieldNameParts.Length; ++i)
        {
          var structType = (StructureType)TypeInfoManager.GetDynamicType(propInfo.DataTypeID);
          propInfo = structType.GetMemberPropertyInfo(fieldNameParts[i]);

          var members = structType.ToDictionary((SerializedValue)propValue, TypeInfoManager.GetDynamicType);
          propValue = members[fieldNameParts[i]];
        }

        return ConvertValue(entity, propValue);
      }
    }

    /// <summary>
    /// Checks run in this order. A string sequence becomes comma-separated text. A single reference
    /// gets the referenced entity's name added. A reference sequence becomes the comma-joined
    /// references, then a semicolon, then the text from GlobalReferenceUtilities.
    /// </summary>
    static object ConvertValue(Entity entity, object propValue)
    {
      if (propValue is IEnumerable<string>)
      {
        return StringUtil.Join(", ", (IEnumerable<string>)propValue);
      }
      else if (propValue is EntityReference)
      {
        return ConvertEntityReferenceToString((EntityReference)propValue, entity.Scene);
      }
      else if (propValue is IEnumerable<EntityReference>)
      {
        var entityReferenceArray = (IEnumerable<EntityReference>)propValue;
        return StringUtil.Join(", ", entityReferenceArray.Select(eref => eref.ToString())) + "; " + GlobalReferenceUtilities.ConvertReferenceArrayToString(entity.Scene, entityReferenceArray);
      }
      else
      {
        return propValue;
      }
    }

    /// <summary>
    /// A non-null reference whose entity exists in the scene prints as R (Door), or R (Door:Handle)
    /// when exposedEntity is set, where R is the reference's own text. A null reference, or one
    /// whose entity is not found, falls back to that text alone.
    /// </summary>
    static string ConvertEntityReferenceToString(EntityReference entityReference, Scene scene)
    {
      if (!entityReference.IsNull)
      {
        var entity = scene.FindEntity(entityReference.entityID);
        if (entity != null)
        {
          if (string.IsNullOrEmpty(entityReference.exposedEntity))
          {
            return string.Format("{0} ({1})", entityReference, entity.Name);
          }
          else
          {
            return string.Format("{0} ({1}:{2})", entityReference, entity.Name, entityReference.exposedEntity);
          }
        }
      }

      return entityReference.ToString();
    }
  }
}
