/*
 * Pairs an EntityID with a property name, both set once at construction, and converts to and from
 * PropertyReferenceData by copying its two fields.
 */
using System;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.EntityModel;

namespace RENNOTIX.Tools.Editor.Model
{
  public class PropertyReference
  {
    private readonly EntityID entityID;
    private readonly String propertyName;

    public PropertyReference (EntityID entityID, String propertyName)
    {
      this.entityID = entityID;
      this.propertyName = propertyName;
    }
    
    public EntityID EntityID
    {
      get { return entityID; }
    }
    
    public String PropertyName
    {
      get { return propertyName; }
    }
    
    /// <summary>
    /// Builds a new data object on every read, so changes to it never reach this reference.
    /// </summary>
    public PropertyReferenceData PropertyReferenceData
    {
      get { return new PropertyReferenceData (entityID, propertyName); }
    }
    
    internal PropertyReference (PropertyReferenceData propertyReferenceData)
    {
      this.entityID = propertyReferenceData.entityID;
      this.propertyName = propertyReferenceData.propertyName;
    }
  }
}
