/*
 * Presents one entry of an animation set variation to the editor by pairing an entry definition
 * with the variation's local entry, which may be absent. When the local entry has no animation,
 * values are resolved by walking up the chain of parent variations. The SingleAnimation and
 * BoneMask setters create the local entry on demand inside an undo transaction, record each model
 * change as an undo operation, and then raise the inherited, overridden and value notifications.
 * The view model listens to the definition, the local entry and the owning variation's entry
 * collection, so it follows entries added to or removed from the variation; Cleanup drops those
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using RENNOTIX.Animation.Model;
using RENNOTIX.Windows;
using RENNOTIX.Windows.MVVM;
using RENNOTIX.Windows.Undo;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.AnimationTool2.ViewModels
{
    //
    // View model corresponding to a single animation set entry, a clip, blend space, or animation group.
    //
    public class AnimationSetEntryViewModel : BaseViewModel
    {
        /// <summary>
        /// Static, and returned by reference from AllowedExtensions and AllowedBoneMaskExtensions,
        /// so a change to either list is seen by every entry.
        /// </summary>
        private static List<string> _allowedExtensions = new List<string>() { "xmdtake" };
        private static List<string> _allowedBoneMaskExtensions = new List<string>() { "bonemask" };

        /// <summary>
        /// The model argument is null when the variation has no local entry for this definition.
        /// The entry then arrives later through the owner's Entries collection, or the
        /// SingleAnimation or BoneMask setter creates it.
        /// </summary>
        public AnimationSetEntryViewModel(AnimationSetVariationDetailsViewModel owner, AnimationSetEntryDefinition definition, AnimationSetEntry model) :
            base(owner, null)
        {
            _definition = definition;
            _definition.PropertyChanged += OnDefinitionPropertyChanged;

            _model = model;
            if (_model != null)
                _model.PropertyChanged += OnModelPropertyChanged;
            ((INotifyCollectionChanged)owner.Model.Entries).CollectionChanged += OnEntriesCollectionChanged;

            this.OpenAnimationCommand = new DelegateCommand(OpenAnimation);
            this.ClearAnimationSetEntryCommand = new DelegateCommand(ExecuteClearAnimationSetEntryCommand, CanExecuteClearAnimationSetEntryCommand);
        }

        /// <summary>
        /// Unsubscribes from the same three sources the constructor hooked. Owner.Model.Entries has
        /// to be the same collection instance as at construction for the removal to match.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            ((INotifyCollectionChanged)Owner.Model.Entries).CollectionChanged -= OnEntriesCollectionChanged;
            _definition.PropertyChanged -= OnDefinitionPropertyChanged;
            if (_model != null)
                _model.PropertyChanged -= OnModelPropertyChanged;
        }

        public ICommand OpenAnimationCommand
        {
            get;
            private set;
        }

        public ICommand ClearAnimationSetEntryCommand
        {
            get;
            private set;
        }

        public AnimationSetVariationDetailsViewModel Owner
        {
            get
            {
                return base.Owner as AnimationSetVariationDetailsViewModel;
            }
        }

        public string Name
        {
            get
            {
                return _definition.Name;
            }
        }

        public string Category
        {
            get
            {
                return _definition.Category;
            }
        }

        public AnimationSetEntryDefinition Definition
        {
            get
            {
                return _definition;
            }
        }

        public List<string> AllowedExtensions
        {
            get
            {
                return _allowedExtensions;
            }
        }

        public List<string> AllowedBoneMaskExtensions
        {
            get
            {
                return _allowedBoneMaskExtensions;
            }
        }

        public bool IsSelected
        {
            get
            {
                return _selected;
            }
            set
            {
                if (_selected != value)
                {
                    _selected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// True only in a variation with a parent when there is no local entry or the local entry
        /// is empty. In a root variation both this and IsOverridden are false.
        /// </summary>
        public bool IsInherited
        {
            get
            {
                return Owner.Model.Parent != null && (_model == null || _model.IsEmpty);
            }
        }

        public bool IsOverridden
        {
            get
            {
                return Owner.Model.Parent != null && _model != null && !_model.IsEmpty;
            }
        }

        /// <summary>
        /// True only when checking is switched on for the owner's owner and at least one local
        /// animation fails the metadata lookup; the loop stops at the first miss. Animations
        /// returns an empty list when there is no local entry, so a purely inherited entry never
        /// reads as missing.
        /// </summary>
        public bool IsMissing
        {
            get
            {
                bool missing = false;
                if (Owner.Owner.AnimationSetChecking)
                {
                    foreach (var anim in Animations)
                    {
                        if (!MetaDB.MetaData2.Instance.DoesResourceExist(anim))
                        {
                            missing = true;
                            break;
                        }
                    }
                }
                return missing;
            }
        }

        //
        // Single animation support
        //
        public ResourceID SingleAnimation
        {
            // Returns the first local animation if there is one. Otherwise it returns the first
            // animation of the closest ancestor whose entry for the same definition has any.
            // Example: variation C has no local clip, its parent B has an entry with an empty
            // list, and B's parent A holds clip X, so the loop skips B and returns X. The result
            // is ResourceID.Empty when no level has an animation.
            get
            {
                // If we have local entry and an animation, return it, else search tree top down
                if (_model != null && _model.Animations.Count > 0)
                    return _model.Animations[0];

                AnimationSetVariation a = Owner.Model.Parent;
                while (a != null)
                {
                    AnimationSetEntry e = a.Entries.FirstOrDefault(e1 => e1.Definition == _definition);
                    if (e != null && e.Animations.Count > 0)
                        return e.Animations[0];

                    a = a.Parent;
                }

                return ResourceID.Empty;
            }

            // Only one animation is kept: a non-empty value becomes a one-element list, and Empty
            // becomes an empty list, which lets the getter fall back to ancestors again. A
            // transaction is opened only when the entry has to be created, so creation and change
            // undo together. With an existing entry the change goes on its own into whatever
            // transaction or stack is current.
            set
            {
                // Use full undo transaction here to make sure the add is properly registered for undo
                UndoTransaction undoTrans = null;

                // If we don't have a model, create it now
                if (_model == null)
                {
                    undoTrans = new UndoTransaction("Property 'Animations' set to " + value);           // Note: just using this in here...
                    UndoContext.BeginTransaction(undoTrans);
                    _model = Owner.Model.AddEntry(_definition);
                    UndoContext.AddOperation(new AddDetachableUndoOperation(_model));
                }

                // The comparison is against the resolved value, so setting the inherited clip on a
                // freshly created entry records no Animations change.
                if (value != this.SingleAnimation)
                {
                    List<ResourceID> resArray = new List<ResourceID>();
                    if (value != ResourceID.Empty)
                        resArray.Add(value);
                    // The old list object is captured before the assignment, so undo restores it
                    // through the reflection setter.
                    UndoContext.AddOperation(new ChangePropertyUndoOperation(_model, "Animations", _model.Animations, resArray));
                    _model.Animations = resArray;
                }

                if (undoTrans != null)
                    UndoContext.EndTransaction(undoTrans);

                RaisePropertyChanged("IsInherited");
                RaisePropertyChanged("IsOverridden");
                RaisePropertyChanged("SingleAnimation");
            }
        }

        //
        // Bone mask (only available if we have a single animation in entry)
        //
        public ResourceID BoneMask
        {
            // Uses the same lookup as SingleAnimation, so the mask comes from whichever level
            // supplies the animation. A mask stored on an entry without animations is not seen,
            // and a null mask reads as Empty.
            get
            {
                // If we have local entry and an animation, return it, else search tree top down
                if (_model != null && _model.Animations.Count > 0)
                    return _model.BoneMask ?? ResourceID.Empty;

                AnimationSetVariation a = Owner.Model.Parent;
                while (a != null)
                {
                    AnimationSetEntry e = a.Entries.FirstOrDefault(e1 => e1.Definition == _definition);
                    if (e != null && e.Animations.Count > 0)
                        return e.BoneMask ?? ResourceID.Empty;

                    a = a.Parent;
                }

                return ResourceID.Empty;
            }

            // A mask is only visible on a level that also holds an animation, so a non-empty mask
            // on an entry without local animations first copies the resolved animation down.
            // Example: with no local entry and a parent holding clip A with no mask, setting mask
            // M creates the entry and sees that the inherited Empty differs from M. It then stores
            // [A] in Animations and sets BoneMask to M, all in one transaction, so a single undo
            // reverts everything.
            set
            {
                // Use full undo transaction here to make sure the add is properly registered for undo
                UndoTransaction undoTrans = null;

                // If we don't have a model, create it now
                if (_model == null)
                {
                    undoTrans = new UndoTransaction("Property 'BoneMask' set to " + value);         // Note: just using this in here...
                    UndoContext.BeginTransaction(undoTrans);
                    _model = Owner.Model.AddEntry(_definition);
                    UndoContext.AddOperation(new AddDetachableUndoOperation(_model));
                }

                // Copy from "above" if we don't have a local array but are setting
                List<ResourceID> resArray = null;
                if (value != this.BoneMask)
                {
                    // If we don't have a local animation, copy it from above; clearing the mask
                    // copies nothing, so a cleared entry goes back to inheriting
                    if ((_model.Animations == null || _model.Animations.Count == 0) && value != ResourceID.Empty)
                    {
                        resArray = new List<ResourceID>();

                        AnimationSetVariation a = Owner.Model.Parent;
                        while (a != null)
                        {
                            AnimationSetEntry e = a.Entries.FirstOrDefault(e1 => e1.Definition == _definition);
                            if (e != null && e.Animations.Count > 0)
                            {
                                resArray.Add(e.Animations[0]);
                                break;
                            }
                            a = a.Parent;
                        }

                        // With no ancestor animation, a single Empty resource is stored so the
                        // local list is non-empty and the getter reads the local mask.
                        if (resArray.Count == 0)
                            resArray.Add(ResourceID.Empty);

                        // An existing entry opens its transaction only here, so the copy and the
                        // mask change undo as one step.
                        if (undoTrans == null)
                        {
                            undoTrans = new UndoTransaction("Property 'BoneMask' set to " + value); // Note: just using this in here...
                            UndoContext.BeginTransaction(undoTrans);
                        }
                        UndoContext.AddOperation(new ChangePropertyUndoOperation(_model, "Animations", _model.Animations, resArray));
                        _model.Animations = resArray;
                    }

                    UndoContext.AddOperation(new ChangePropertyUndoOperation(_model, "BoneMask", _model.BoneMask, value));
                    _model.BoneMask = value;
                }

                if (undoTrans != null)
                    UndoContext.EndTransaction(undoTrans);

                RaisePropertyChanged("IsInherited");
                RaisePropertyChanged("IsOverridden");
                if (resArray != null)
                    RaisePropertyChanged("Animations");
                RaisePropertyChanged("BoneMask");
            }
        }

        //
        // Property for editing, really only used for nested groups or blend spaces
        //
        public IList<ResourceID> Animations
        {
            // Return local anims
            get
            {
                // Without a local entry a new empty list is returned on each read; it never shows
                // inherited animations.
                if (_model == null)
                    return new List<ResourceID>();
                else
                    return _model.Animations;
            }

            // Set local anims
            set
            {
                throw new NotImplementedException("Groups and blend spaces are not supported yet");
            }
        }

        /// <summary>
        /// Only clip entries open. The resolved animation, possibly inherited from an ancestor, is
        /// what both messages carry; an Empty result sends nothing.
        /// </summary>
        private void OpenAnimation(object parameter)
        {
            if (_definition.EntryType == AnimationSetEntryType.Clip)
            {
                ResourceID clipRes = this.SingleAnimation;
                if (clipRes != ResourceID.Empty)
                {
                    SendMessage("OpenDocument", this.SingleAnimation);
                    SendMessage("SetResourceBrowserPath", this.SingleAnimation);
                }
            }
        }

        /// <summary>
        /// Allowed only for a clip that overrides locally and resolves to an actual animation; the
        /// execute method checks the same conditions again.
        /// </summary>
        private bool CanExecuteClearAnimationSetEntryCommand(object parameter)
        {
            return _definition.EntryType == AnimationSetEntryType.Clip && this.IsOverridden && this.SingleAnimation != ResourceID.Empty;
        }

        private void ExecuteClearAnimationSetEntryCommand(object parameter)
        {
            if (_definition.EntryType == AnimationSetEntryType.Clip)
            {
                ResourceID animId = this.SingleAnimation;
                if (this.IsOverridden && animId != ResourceID.Empty)
                {
                    // Order matters: once the local list is empty, the BoneMask setter compares
                    // against the inherited mask and stores Empty without copying an animation, so
                    // both getters resolve from ancestors again. Each setter adds its change to
                    // the context separately.
                    this.SingleAnimation = ResourceID.Empty;
                    this.BoneMask = ResourceID.Empty;
                }
            }
        }

        /// <summary>
        /// An added entry with this definition becomes the local model and is listened to; a
        /// removed one is released. Entries for other definitions are ignored.
        /// </summary>
        private void OnEntriesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                AnimationSetEntry newEntry = e.NewItems.Cast<AnimationSetEntry>().FirstOrDefault(i => i.Definition == _definition);
                if (newEntry != null)
                {
                    _model = newEntry;
                    _model.PropertyChanged += OnModelPropertyChanged;
                }
            }
            if (e.OldItems != null)
            {
                AnimationSetEntry oldEntry = e.OldItems.Cast<AnimationSetEntry>().FirstOrDefault(i => i.Definition == _definition);
                if (oldEntry != null)
                {
                    _model.PropertyChanged -= OnModelPropertyChanged;
                    _model = null;
                }
            }
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Animations changes alter the inherited or overridden state; BoneMask changes
            // are forwarded on their own.
            if (e.PropertyName == "Animations")
            {
                RaisePropertyChanged("IsInherited");
                RaisePropertyChanged("IsOverridden");
                RaisePropertyChanged("SingleAnimation");
                RaisePropertyChanged("Animations");
            }
            else if (e.PropertyName == "BoneMask")
            {
                RaisePropertyChanged("BoneMask");
            }
        }

        private void OnDefinitionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Name")
                RaisePropertyChanged("Name");
        }

        private AnimationSetEntryDefinition _definition;
        /// <summary>
        /// Local entry for this definition, or null. It is replaced by the property setters and by
        /// OnEntriesCollectionChanged.
        /// </summary>
        private AnimationSetEntry _model;
        private bool _selected;
    }
}
