/*
 * Holds the data for one brick property row: the brick file, the affected entity, the operation
 * flag and an optional property name and value. Read-only properties expose names and IDs as
 * strings, and the Property text is built once through a type converter and then cached.
 */
using System;

using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.Editor.View.BrickProperties.ViewModels
{  
  public class BrickPropertyViewModel
  {
        
    [Flags]
    public enum Op
    {
      AddedRoot = 0x01,      
      AddedEntity = 0x02,      
      Deleted = 0x04,
      PropertyOverridden = 0x08,
      /// <summary>
      /// All is 0x0D, so it leaves out AddedEntity.
      /// </summary>
      All = 0x01 + 0x04 + 0x08,
    }

    /// <summary>
    /// Fills every property with fixed sample values, including an empty resource ID and entity ID.
    /// </summary>
    public BrickPropertyViewModel()
    {
      this.BrickFile = EntityFile.CreateNewBrickFile(ResourceID.Empty);
      this.Operation = Op.AddedRoot;
      this.Entity = Entity.CreateIdentityIdDummy(EntityID.Empty, "EntityA");
      this.PropertyName = "m_Property";
      this.PropertyValue = 28;
      this.IsValid = true;
    }

    /// <summary>
    /// PropertyName stays null here, so Property returns null unless PropertyName is set
    /// afterwards.
    /// </summary>
    public BrickPropertyViewModel(BrickFile brick_, Op operation_, Entity entity)
    {
      this.BrickFile = brick_;
      this.Operation = operation_;
      this.Entity = entity;
      this.IsValid = true;
    }
    
    public Op Operation { get; set; }

    public BrickFile BrickFile { get; set; }
    /// <summary>
    /// These getters dereference BrickFile and Entity without a check, so they throw if either is
    /// null.
    /// </summary>
    public string BrickName { get { return this.BrickFile.Name; } }
    public string BrickResourceId { get { return this.BrickFile.ResourceID.ToString(); } }

    public Entity Entity { get; set; }
    public string EntityName { get { return this.Entity.Name; } }
    public string EntityId { get { return this.Entity.ID.ToString(); } }

    private string propertyValueString;
    public string Property
    {
      get
      {
        if (this.PropertyName != null)
        {
          // The converted value is cached on the first read with a non-null name, so later changes
          // to PropertyValue do not change the text.
          if (propertyValueString == null) propertyValueString = TypeConverters.GetTypeConverter(this.PropertyValue).ConvertToString(null, Culture.NeutralCulture, this.PropertyValue);
          return this.PropertyName + " = " + propertyValueString;
        }
        return null;
      }
    }

    public string PropertyName { get; set; }
    public object PropertyValue { get; set; }

    public bool IsValid { get; set; }

  }

}
