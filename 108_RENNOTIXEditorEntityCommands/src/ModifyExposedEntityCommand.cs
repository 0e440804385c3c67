using System.Collections.Generic;

using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Editor.EntityCommands
{
   /// <summary>Command to modify the name, display name, and/or upheld contract of an exposed entity</summary>
   internal sealed class ModifyExposedEntityCommand : Command
   {
      public ModifyExposedEntityCommand( string commandName, Entity compositeEntity, string exposedName, string newExposedName, string newDisplayName, string newUpheldContract, string newHelpText ) : base( commandName )
      {
         this.compositeEntity = compositeEntity;
         this.exposedName = exposedName;
         this.newExposedName = newExposedName;
         this.newDisplayName = newDisplayName;
         this.newUpheldContract = newUpheldContract;
         this.newHelpText = newHelpText;
      }


      public override Command Execute()
      {
         EntityReference oldEntityReference = new EntityReference( compositeEntity.ID, exposedName );

         // Remember all the current displayName and upheldContract for the old property
         string origDisplayName = compositeEntity.EntityData.GetExposedEntityInfo( exposedName ).DisplayName;
         string origUpheldContract = compositeEntity.EntityData.GetExposedEntityInfo( exposedName ).UpheldContract;
         string origHelpText = compositeEntity.EntityData.GetExposedEntityInfo( exposedName ).HelpText;

         // Remember entity that this is exposed on (should only be the current composite)
         EntityReference entityReference = compositeEntity.GetExposedEntity( exposedName );

         // Set to Null so that we don't leave anything dangling to an exposed name which was not there
         compositeEntity.EntityData.SetExposedEntity( exposedName, new EntityReference() );

         var compositeDataParent = compositeEntity.EntityData.Parent;

         // Exposings in the enclosing composite that pointed at the old name are removed and their
         // names kept, so they can be pointed at the new name afterward.
         IEnumerable<string> entityExposingsToParent = compositeDataParent.RemoveAllEntityExposingsTo(
            compositeDataParent.FindAllEntityExposingsTo( oldEntityReference ) );

         // Remove all entity references
         IEnumerable<System.Collections.Generic.KeyValuePair<EntityData, string>> entityReferences =
            compositeDataParent.RemoveAllEntityReferencesTo( oldEntityReference );

         // Rename actual exposed entity
         compositeEntity.EntityData.RemoveExposedEntity( exposedName );
         compositeEntity.EntityData.AddExposedEntity( newExposedName, newDisplayName, newUpheldContract, newHelpText );

         if ( entityReference != null && !entityReference.IsNull )
         {
            // Restore property to entity that it was pointing to
            var targetEntity = compositeEntity.Scene.FindEntity( entityReference.entityID );
            // The target is looked up by ID in the scene, which assumes it is still there.
            compositeEntity.EntityData.SetExposedEntity( newExposedName, new EntityReference( targetEntity.ID, entityReference.exposedEntity ) );
         }

         foreach ( string exposing in entityExposingsToParent )
            compositeEntity.Parent.EntityData.SetExposedEntity( exposing, new EntityReference( compositeEntity.ID, newExposedName ) );

         // Every property that referred to the old name now refers to the new one on this
         // composite.
         foreach ( var pair in entityReferences )
            pair.Key.SetPropertyValue( pair.Value, new EntityReference( compositeEntity.EntityData.ID, newExposedName ) );

         // The undo command swaps old and new names and carries the original display name,
         // contract and help text.
         return new ModifyExposedEntityCommand( CommandName, compositeEntity, newExposedName, exposedName, origDisplayName, origUpheldContract, origHelpText );
      }


      private Entity compositeEntity;
      private string exposedName;
      private string newExposedName;
      private string newDisplayName;
      private string newUpheldContract;
      private string newHelpText;
   }
}
