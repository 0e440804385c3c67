/*
 * Builds the property-grid entries for an animation take view model; any other object gets the
 * base factory's entries. A take gets a take-type selector, then three footstep properties whose
 * edits go through the take's undo context, then one entry for each property definition of the
 * take's current type. The list is rebuilt on each call, so a new take type yields a different set
 * of trailing entries.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;

using ActiproSoftware.Windows.Controls.PropertyGrid.Primitives;
using RENNOTIX.Windows.ActiveproSoftware;
using RENNOTIX.ComponentModel.Composition;
using RENNOTIX.Animation.Model;

namespace RENNOTIX.Apps.AnimationTool2.ViewModels
{
   public class AnimationTakeDataFactory : TypeDescriptorFactory
   {
      protected override IList<IPropertyDataAccessor> GetProperties(object value, DataFactoryOptions options)
      {
         // The as-cast yields null for anything that is not a take view model, which sends it to
         // the base factory.
         var take = value as AnimationTakeViewModel;
         if (take != null)
         {
            var accessors = new List<IPropertyDataAccessor>();
            // The take-type accessor is the first item in the returned list.
            accessors.Add(new AnimationTakeTypeDataAccessor(take));

            // Case-sensitive lookups by property name follow, since Find is called with ignoreCase
            // false.
            var descriptors = TypeDescriptor.GetProperties(value);

            var footstepsType = descriptors.Find("FootstepsType", false);
            // All three footstep accessors share the take's UndoContext, so their edits join the
            // same undo history.
            accessors.Add(new UndoPropertyDataAccessor(take, footstepsType, take.UndoContext));

            var footstepsMovementType = descriptors.Find("FootstepsMovementType", false);
            accessors.Add(new UndoPropertyDataAccessor(take, footstepsMovementType, take.UndoContext));

            var footstepsLooping = descriptors.Find("FootstepsLooping", false);
            accessors.Add(new UndoPropertyDataAccessor(take, footstepsLooping, take.UndoContext));

            // The definitions come from the take's current TakeType, and each one reads and writes
            // the take model's Properties.
            foreach (var animationPropertyDefinition in take.Model.TakeType.PropertyDefinitions)
            {
               accessors.Add(new AnimationPropertyDataAccessor(take, take.Model.Properties, animationPropertyDefinition));
            }
            return accessors;
         }
         return base.GetProperties(value, options);
      }
   }
}
