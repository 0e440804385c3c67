/*
 * Exposes a take's type as one editable grid entry whose choices are the take types listed by an
 * imported model service. Reads come from the model's TakeType, and writes go through the view
 * model's TakeType setter. The accessor refreshes whenever the view model reports a TakeType
 * change. The constructor resolves the import before any standard values are read.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;

using ActiproSoftware.Windows.Controls.PropertyGrid.Primitives;
using RENNOTIX.Animation.Model;
using RENNOTIX.ComponentModel.Composition;

namespace RENNOTIX.Apps.AnimationTool2.ViewModels
{
   public class AnimationTakeTypeDataAccessor : CachedPropertyDataAccessorBase
   {
      /// <summary>
      /// Set by SatisfyImportsOnce in the constructor and null before that call;
      /// StandardValuesInternal depends on it.
      /// </summary>
      [Import]
      private AnimationModelService _modelService = null;

      private AnimationTakeViewModel _take;

      public AnimationTakeTypeDataAccessor(AnimationTakeViewModel take)
      {
         AttributedModelServices.SatisfyImportsOnce(CompositionHost.Container, this);

         _take = take;
         // Subscribing here lets a type change made elsewhere, such as by undo, reach the grid
         // through Refresh.
         _take.PropertyChanged += OnTakePropertyChanged;
      }

      public override object Target
      {
         get { return _take; }
      }

      public override bool IsLimitedToStandardValues
      {
         get { return true; }
      }

      public override bool CanReset
      {
         get { return false; }
      }

      /// <summary>
      /// CanReset returns false, so callers should not reach this; if they do, it throws.
      /// </summary>
      public override void Reset()
      {
         throw new NotImplementedException("Reset not implemented!");
      }

      protected override bool ShouldNotifyParent
      {
         get { return true; }
      }

      protected override bool IsMergableInternal
      {
         get { return false; }
      }

      protected override bool IsModifiedInternal
      {
         // The value is always reported as modified.
         get { return true; }
      }

      protected override bool IsReadOnlyInternal
      {
         get { return false; }
      }

      protected override bool IsLimitedToStandardValuesInternal
      {
         get { return true; }
      }

      protected override System.Collections.IEnumerable StandardValuesInternal
      {
         // These service-supplied take types are the only values the editor offers.
         get { return _modelService.AnimationTakeTypes; }
      }

      protected override Type ValueTypeInternal
      {
         get { return typeof(string); }
      }

      protected override object ValueInternal
      {
         get { return _take.Model.TakeType; }
         // The cast throws InvalidCastException unless the value is an AnimationTakeType.
         set { _take.TakeType = (AnimationTakeType)value; }
      }

      protected override string ValueNameInternal
      {
         get { return "Animation Take Type"; }
      }

      private void OnTakePropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         // Only a TakeType change triggers Refresh; every other property name is ignored.
         if (e.PropertyName == "TakeType")
            Refresh();
      }
   }
}
