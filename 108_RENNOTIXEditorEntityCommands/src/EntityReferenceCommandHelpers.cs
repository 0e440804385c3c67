/*
 * Captures every kind of link that points at a set of entities, so that the links can be cleared
 * and later put back. The links covered are property references, exposed interfaces up the
 * hierarchy, entity exposings on parents, pin connections, property aliases and parent-child
 * membership. Each kind follows a Get, Clear, Restore pattern: Get snapshots the current state,
 * Clear removes it, and Restore replays the snapshot. Property edits go through SetPropertyValues,
 * either as one batched CoreEntityCommands call or as direct sets. When children are restored,
 * root entities are re-added to their files before children are reattached to their parents.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;


namespace RENNOTIX.Editor.EntityCommands
{
   // Helper methods to seemlessly remove/keep entity references in all kinds of commands
   internal static class EntityReferenceCommandHelpers
   {
      internal static List<EntityReferenceInfo> GetAllEntityReferencesToFromSceneWithID( Scene scene, IEnumerable<Entity> targetEntities, bool includeAllFromTargetEntities )
      {
         // Every entity in the scene, at any depth, is scanned as a possible holder of references.
         return GetAllEntityReferencesWithID( scene.AllEntitiesRecursive, targetEntities, includeAllFromTargetEntities );
      }


      // Collect all current entity references in the given entities and their properties that reference any of the target entities
      internal static List<EntityReferenceInfo> GetAllEntityReferencesWithID( IEnumerable<Entity> allEntities, IEnumerable<Entity> targetEntities, bool includeAllFromTargetEntities )
      {
         // The target IDs go into a hash set, so each Contains check is a lookup rather than a
         // scan, and duplicate targets collapse to one ID.
         var entityReferenceIDs = new HashSet<EntityID>( targetEntities.Select( entity => entity.ID ) );
         var entityReferences = new List<EntityReferenceInfo>();

         foreach ( var entity in allEntities )
         {
            // When the flag is set, a target entity's own reference properties are captured
            // whatever they point to, not only those that point at other targets.
            bool isTargetEntity = includeAllFromTargetEntities && entityReferenceIDs.Contains(entity.ID);

            // Look at all the properties and collect all entity references
            foreach ( var pair in entity.EntityData.PropertyValues )
            {
               var propertyName = pair.Key;
               var propertyValue = pair.Value;

               // Only a single EntityReference or a List<EntityReference> counts as a reference
               // property; values of any other type are skipped.
               var entityReference = propertyValue as EntityReference;
               if ( entityReference != null )
               {
                  if(isTargetEntity || entityReferenceIDs.Contains(entityReference.entityID))
                  {
                     entityReferences.Add( new EntityReferenceInfo( entity, propertyName, entityReference ) );
                  }
               }
               else
               {
                  var entityReferenceList = propertyValue as List<EntityReference>;
                  if ( entityReferenceList != null )
                  {
                     // For a target entity the whole list is recorded once with index -1, instead
                     // of one record per element.
                     if(isTargetEntity)
                     {
                        // Do this as an optimization since we know that all references point to entities from the target entity anyway!
                        entityReferences.Add( new EntityReferenceInfo( entity, propertyName, entityReferenceList, -1 ) );
                     }
                     else
                     {
                        // Each matching element gets its own record with its position. A list
                        // whose elements 0 and 2 point at targets yields two records for the same
                        // property.
                        for(int index = 0; index < entityReferenceList.Count; ++index)
                        {
                           if(entityReferenceIDs.Contains(entityReferenceList[index].entityID))
                           {
                              entityReferences.Add(new EntityReferenceInfo(entity, propertyName, entityReferenceList, index));
                           }
                        }
                     }
                  }
               }
            }
         }

         return entityReferences;
      }


      /// <summary>
      /// Several records can name the same entity and property, for example one per list element.
      /// Results collect per entity, so all removals for a property compose and each property is
      /// written once.
      /// </summary>
      internal static void ClearEntityReferences( IEnumerable<EntityReferenceInfo> entityReferences, bool useCommands )
      {
         // Collect all new (and current) properties for the current references
         var newPropertyValues = new Dictionary<Entity, Dictionary<string, object>>();
         foreach ( var entityReference in entityReferences )
         {
            var newPropertiesForEntity = newPropertyValues.GetValueOrAddNew( entityReference.FromEntity );

            // Find the current properties
            object propertyValue;
            // The first record for a property reads the live value. Later records for that
            // property start from the value the previous record produced, so earlier removals are
            // not lost.
            if ( !newPropertiesForEntity.TryGetValue( entityReference.PropertyName, out propertyValue ) )
               propertyValue = entityReference.FromEntity.GetPropertyValue( entityReference.PropertyName );

            // Create a new list value where we have removed the reference
            object newValue = entityReference.GetValueWithoutReferences( propertyValue );
            newPropertiesForEntity[entityReference.PropertyName] = newValue;
         }

         SetPropertyValues( newPropertyValues, useCommands );
      }


      /// <summary>
      /// Only the first record per entity and property is kept, and its stored PropertyValue is
      /// written back. Further records for that property are ignored.
      /// </summary>
      internal static void RestoreEntityReferences( IEnumerable<EntityReferenceInfo> entityReferences, bool useCommands )
      {
         // Collect all proprties by entity
         var allPropertiesPerEntity = new Dictionary<Entity, Dictionary<string, EntityReferenceInfo>>();
         foreach ( var entityReference in entityReferences )
         {
            var properties = allPropertiesPerEntity.GetValueOrAddNew( entityReference.FromEntity );
            if ( !properties.ContainsKey( entityReference.PropertyName ) )
               properties.Add( entityReference.PropertyName, entityReference );
         }

         // Create new properties values for each new entity
         var newPropertyValues = new Dictionary<Entity, Dictionary<string, object>>();
         // The kept records are reshaped into the entity, property name, value layout that
         // SetPropertyValues expects.
         foreach ( var entityProperties in allPropertiesPerEntity )
         {
            foreach ( var pair in entityProperties.Value )
            {
               EntityReferenceInfo entityReference = pair.Value;

               var newPropertiesForEntity = newPropertyValues.GetValueOrAddNew( entityReference.FromEntity );
               newPropertiesForEntity.Add( entityReference.PropertyName, entityReference.PropertyValue );
            }
         }

         SetPropertyValues( newPropertyValues, useCommands );
      }


      // Because of the way the commands work we need to use a different way to set these values
      private static void SetPropertyValues( Dictionary<Entity, Dictionary<string, object>> newPropertyValues, bool useCommands )
      {
         // With commands, the whole batch goes to CoreEntityCommands.SetProperties in one call.
         // Otherwise each value is set directly on its entity, one property at a time.
         if ( useCommands )
            CoreEntityCommands.SetProperties( newPropertyValues );
         else
         {
            foreach ( var pair in newPropertyValues )
            {
               var entity = pair.Key;
               foreach ( var pair2 in pair.Value )
                  entity.SetPropertyValue( pair2.Key, pair2.Value );
            }
         }
      }


      // Group the given entities by their parent
      internal static Dictionary<Entity, List<Entity>> GetParentToChildMap( IEnumerable<Entity> entities )
      {
         // The map is keyed by each entity's Parent, so siblings share one list. This lets
         // children be removed and re-added per parent in one call each.
         var parentToChildMap = new Dictionary<Entity, List<Entity>>();
         foreach ( var entity in entities )
         {
            var valueForEntity = parentToChildMap.GetValueOrAddNew( entity.Parent );
            valueForEntity.Add( entity );
         }

         return parentToChildMap;
      }


      /// <summary>
      /// Each parent drops all of its listed children in a single RemoveChildren call.
      /// </summary>
      internal static void ClearChildren( Dictionary<Entity, List<Entity>> parentToChildMap )
      {
         foreach ( var pair in parentToChildMap )
         {
            var parent = pair.Key;
            var children = pair.Value;
            parent.RemoveChildren( children );
         }
      }


      /// <summary>
      /// Root entities go back into their files first. After that, each parent gets its captured
      /// children back in one AddChildren call.
      /// </summary>
      internal static void RestoreChildren( Dictionary<Entity, List<Entity>> parentToChildMap, ILookup<EntityFile, Entity> storageManagerRootEntitiesLookup )
      {
         // Have the root entities first so that the files will know about them
         foreach ( var group in storageManagerRootEntitiesLookup )
         {
            var entityFile = group.Key;
            entityFile.AddRootEntities( group );
         }

         foreach ( var pair in parentToChildMap )
         {
            var parent = pair.Key;
            var children = pair.Value;
            parent.AddChildren( children, null );
         }
      }


      internal static List<InterfaceRemovalList> GetAllExposedInterfacesFrom( Scene scene, IEnumerable<Entity> entities )
      {
         List<InterfaceRemovalList> removalLists = new List<InterfaceRemovalList>();
         foreach(Entity entity in entities)
         {
            // The first link takes every interface the entity's parent exposes from it. Each next
            // link moves one level up, keeping only names the previous link held. The walk stops
            // when a link holds no names or when there is no grandparent left.
            for(InterfaceRemovalList interfaceList = new InterfaceRemovalList(scene, entity, null); interfaceList != null && interfaceList.HasExposedInterfaces; interfaceList = interfaceList.GetNextInChain())
            {
               removalLists.Add(interfaceList);
            }
         }

         return removalLists;
      }


      internal static void ClearExposedInterfaces(IEnumerable<InterfaceRemovalList> interfaceRemovalLists)
      {
         foreach(InterfaceRemovalList interfaceList in interfaceRemovalLists)
         {
            interfaceList.RemoveAllInterfaces();
         }
      }


      /// <summary>
      /// Each list re-adds its own names on its own parent, pointing at its own source entity.
      /// </summary>
      internal static void RestoreExposedInterfaces(IEnumerable<InterfaceRemovalList> interfaceRemovalLists)
      {
         foreach(InterfaceRemovalList interfaceList in interfaceRemovalLists)
         {
            interfaceList.AddAllInterfaces();
         }
      }


      /// <summary>
      /// The result maps each parent's EntityData to pairs of a child's reference and the names
      /// under which the parent exposes that child.
      /// </summary>
      internal static Dictionary<EntityData, List<KeyValuePair<EntityReference, IEnumerable<string>>>> GetAllEntityExposingsToEntityByParent(ICollection<Entity> entities)
      {
         Dictionary<EntityData, List<KeyValuePair<EntityReference, IEnumerable<string>>>> exposingsPerEntity = new Dictionary<EntityData, List<KeyValuePair<EntityReference, IEnumerable<string>>>>();
         foreach(Entity entity in entities)
         {
            Entity parent = entity.Parent;
            // ToList snapshots the names at capture time, so later changes to the parent do not
            // alter what Restore replays.
            List<string> exposings = parent.EntityData.FindAllEntityExposingsTo(entity.Ref).ToList();

            // Children that are not exposed are left out, so only parents with something to
            // restore appear as keys.
            if(exposings.Count != 0)
            {
               exposingsPerEntity.GetValueOrAddNew(parent.EntityData).Add(new KeyValuePair<EntityReference, IEnumerable<string>>(entity.Ref, exposings));
            }
         }

         return exposingsPerEntity;
      }


      internal static void ClearEntityExposings(Dictionary<EntityData, List<KeyValuePair<EntityReference, IEnumerable<string>>>> entityExposingsByParent)
      {
         foreach ( var pair in entityExposingsByParent )
         {
            EntityData parent = pair.Key;
            List<KeyValuePair<EntityReference, IEnumerable<string>>> exposings = pair.Value;

            // All names captured for one parent are flattened into a single removal call.
            parent.RemoveAllEntityExposingsTo(exposings.SelectMany(exposing => exposing.Value));
         }
      }


      internal static void RestoreEntityExposings(Dictionary<EntityData, List<KeyValuePair<EntityReference, IEnumerable<string>>>> exposedEntitiesByParent)
      {
         foreach(var pair in exposedEntitiesByParent)
         {
            EntityData parent = pair.Key;
            List<KeyValuePair<EntityReference, IEnumerable<string>>> exposings = pair.Value;

            foreach(var exposing in exposings)
            {
               EntityReference entityRef = exposing.Key;
               IEnumerable<string> exposedNames = exposing.Value;

               // Each child reference is set again under all of its captured names in one call.
               parent.SetExposedEntity(exposedNames, entityRef);
            }
         }
      }


      /// <summary>
      /// Entities are grouped by parent. Each parent is then asked once for its pin connections to
      /// or from that group, and parents with no connections are dropped.
      /// </summary>
      internal static List<KeyValuePair<Entity, IEnumerable<PinConnection>>> GetPinConnectionsToFromEntitiesByParent( IEnumerable<Entity> entities )
      {
         var entitiesByParent = new Dictionary<Entity, List<Entity>>();
         foreach ( var entity in entities )
         {
            var childEntities = entitiesByParent.GetValueOrAddNew( entity.Parent );
            childEntities.Add( entity );
         }

         var pinConnectionsForParent = new List<KeyValuePair<Entity, IEnumerable<PinConnection>>>();
         foreach ( var pair in entitiesByParent )
         {
            var parent = pair.Key;
            var childEntities = pair.Value;
            var pinConnections = parent.GetPinConnectionsToFromEntity( childEntities );
            if ( !pinConnections.IsEmpty() )
               pinConnectionsForParent.Add( new KeyValuePair<Entity, IEnumerable<PinConnection>>( parent, pinConnections ) );
         }

         return pinConnectionsForParent;
      }


      internal static void ClearPinConnections( IEnumerable<KeyValuePair<Entity, IEnumerable<PinConnection>>> pinConnectionsByParent )
      {
         foreach ( var pair in pinConnectionsByParent )
         {
            var parentEntity = pair.Key;
            var pinConnections = pair.Value;
            // Each parent removes exactly the connections captured for it.
            parentEntity.RemovePinConnections( pinConnections );
         }
      }


      internal static void RestorePinConnections( IEnumerable<KeyValuePair<Entity, IEnumerable<PinConnection>>> pinConnectionsByComposite )
      {
         foreach ( var pair in pinConnectionsByComposite )
         {
            var pinConnections = pair.Value;
            var parentEntity = pair.Key;
            parentEntity.AddPinConnections( pinConnections );
         }
      }


      /// <summary>
      /// For each target, every exposed property on its parent is checked. Only aliases whose
      /// entity ID equals the target's ID are kept, keyed by the parent. Two targets with the same
      /// parent add entries under the same key.
      /// </summary>
      internal static MultiMap<Entity, PropertyAliasDescription> GetPropertyAliasesTo( IEnumerable<Entity> targetEntities )
      {
         var propertyAliasDescriptions = new MultiMap<Entity, PropertyAliasDescription>();
         foreach ( var targetEntity in targetEntities )
         {
            var parent = targetEntity.Parent;
            foreach ( var exposedPropertyInfo in parent.EntityData.ExposedPropertyInfos )
            {
               foreach ( var propertyRef in parent.GetPropertyAliases( exposedPropertyInfo.Name ) )
               {
                  // Only worry about ones pointing to our target entity
                  if ( propertyRef.EntityID == targetEntity.ID )
                  {
                     var exposedPropertyName = exposedPropertyInfo.Name;
                     var propertyReferenceData = new PropertyReferenceData( targetEntity.ID, propertyRef.PropertyName );
                     propertyAliasDescriptions.Add( parent, new PropertyAliasDescription( exposedPropertyName, propertyReferenceData ) );
                  }
               }
            }
         }

         return propertyAliasDescriptions;
      }


      /// <summary>
      /// Each captured alias is removed from its parent's EntityData, identified by exposed
      /// property name and property reference.
      /// </summary>
      internal static void ClearPropertyAliases( IEnumerable<KeyValuePair<Entity, PropertyAliasDescription>> propertyAliasDescriptions )
      {
         foreach ( var pair in propertyAliasDescriptions )
         {
            var parent = pair.Key;
            var propertyAliasDescription = pair.Value;
            parent.EntityData.RemovePropertyAlias( propertyAliasDescription.ExposedPropertyName, propertyAliasDescription.PropertyReferenceData );
         }
      }


      /// <summary>
      /// Restore adds back the same exposed name and property reference pair that Clear removed.
      /// </summary>
      internal static void RestorePropertyAliases( IEnumerable<KeyValuePair<Entity, PropertyAliasDescription>> propertyAliasDescriptions )
      {
         foreach ( var pair in propertyAliasDescriptions )
         {
            var parent = pair.Key;
            var propertyAliasDescription = pair.Value;
            parent.EntityData.AddPropertyAlias( propertyAliasDescription.ExposedPropertyName, propertyAliasDescription.PropertyReferenceData );
         }
      }


      /// <summary>
      /// An immutable record pairing an exposed property name with the target entity ID and
      /// property it aliases. Both values are fixed when the record is built.
      /// </summary>
      internal struct PropertyAliasDescription
      {
         public PropertyAliasDescription( string exposedPropertyName, PropertyReferenceData propertyReferenceData )
         {
            this.exposedPropertyName = exposedPropertyName;
            this.propertyReferenceData = propertyReferenceData;
         }

         public string ExposedPropertyName
         {
            get { return exposedPropertyName; }
         }

         public PropertyReferenceData PropertyReferenceData
         {
            get { return propertyReferenceData; }
         }

         private readonly string exposedPropertyName;
         private readonly PropertyReferenceData propertyReferenceData;
      }
   }
}
