/*
 * Records the interface names an entity's parent exposes from that entity, so that they can be
 * removed and later exposed again. Links chain up the hierarchy: each next link uses the current
 * parent as its source and keeps only names the previous link held.
 */
using System.Collections.Generic;

using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;

namespace RENNOTIX.Editor.EntityCommands
{
   /// <summary>Stores data to support removing and restoring all interfaces from a scene</summary>
   internal sealed class InterfaceRemovalList
   {
      private Entity m_sourceEntity;
      private Scene m_scene;
      private List<string> m_interfaceNames = new List<string>();
      public InterfaceRemovalList(Scene scene, Entity source, List<string> candidates)
      {
         m_scene = scene;

         m_sourceEntity = source;
         // A null or empty candidates list means no filter, so every interface exposed from the
         // source is taken.
         bool restrictInterfaces = (candidates != null && candidates.Count > 0);
         Entity parent = source.Parent;

         foreach(string interfaceName in parent.GetInterfacesExposedFrom(m_sourceEntity.Ref))
         {
            if(!restrictInterfaces || candidates.Contains(interfaceName))
            {
               m_interfaceNames.Add(interfaceName);
            }
         }
      }


      public void RemoveAllInterfaces()
      {
         foreach(string interfaceName in m_interfaceNames)
         {
            ParentEntity.RemoveExposedInterface(interfaceName);
         }
      }


      public void AddAllInterfaces()
      {
         foreach(string interfaceName in m_interfaceNames)
         {
            // Each name is re-exposed on the parent, pointing back at the source entity.
            ParentEntity.AddExposedInterface(interfaceName, m_sourceEntity.Ref);
         }
      }


      public InterfaceRemovalList GetNextInChain()
      {
         // The chain ends at the top of the hierarchy, when the parent has no parent of its own.
         if(ParentEntity.Parent == null)
         {
            return null;
         }

         return new InterfaceRemovalList(m_scene, ParentEntity, m_interfaceNames);
      }

      #region Properties
      public bool HasExposedInterfaces
      {
         get
         {
            return m_interfaceNames.Count > 0;
         }
      }


      public Entity SourceEntity
      {
         get
         {
            return m_sourceEntity;
         }
      }


      public Entity ParentEntity
      {
         get
         {
            return SourceEntity.Parent;
         }
      }


      public List<string> InterfaceNames
      {
         get { return m_interfaceNames; }
      }
      #endregion

   }
}
