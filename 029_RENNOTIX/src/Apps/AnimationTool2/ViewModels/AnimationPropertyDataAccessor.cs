/*
 * Presents one named animation property, found in a property list, as an editable property-grid
 * row, taking its type, labels, standard values and default from the definition. A null stored
 * value means unset: reads fall back to the definition's default, IsModified is false, and Reset
 * writes null. Every real change goes through AddUndoOperation, which records the old and new
 * values. Change notifications from the property object trigger a grid refresh and, for some event
 * view models, a legacy-type callback.
 */
using ActiproSoftware.Windows.Controls.PropertyGrid.Primitives;
using RENNOTIX.Animation.Model;
using RENNOTIX.ComponentModel.Composition;
using RENNOTIX.Windows.MVVM;
using RENNOTIX.Windows.Undo;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;


namespace RENNOTIX.Apps.AnimationTool2.ViewModels
{
    public class AnimationPropertyDataAccessor : CachedPropertyDataAccessorBase
    {
        private BaseViewModel _vm;
        private IList<AnimationProperty> _propList;
        private AnimationPropertyDefinition _propDef;
        private AnimationProperty _prop;


        public AnimationPropertyDataAccessor(BaseViewModel vm, IList<AnimationProperty> propList, AnimationPropertyDefinition propertyDefinition)
        {
            AttributedModelServices.SatisfyImportsOnce(CompositionHost.Container, this);

            _vm = vm;
            _propList = propList;
            _propDef = propertyDefinition;
            // The property is matched by name against the definition, and the handler subscribed
            // below keeps the row in step with changes made to that property object from any
            // source.
            _prop = _propList.FirstOrDefault(p => p.Name == propertyDefinition.Name);

            _prop.PropertyChanged += OnPropertyChanged;
        }

        public BaseViewModel ViewModel { get { return _vm; } }

        public override object Target { get { return _propList; } }

        public override bool CanReset { get { return true; } }

        public override void Reset()
        {
            // An undo step is recorded only when a value was actually set, so resetting an
            // already-unset property adds nothing to the history.
            object oldValue = _prop.Value;
            if (oldValue != null)
            {
                _prop.Value = null;
                AddUndoOperation(oldValue, null);
            }
        }

        protected override bool IsMergableInternal
        {
            get { return true; }
        }

        protected override bool IsModifiedInternal
        {
            get { return _prop.Value != null; }
        }

        protected override bool IsReadOnlyInternal
        {
            get { return false; }
        }

        protected override bool IsLimitedToStandardValuesInternal
        {
            get { return _propDef.HasStandardValues; }
        }

        protected override System.Collections.IEnumerable StandardValuesInternal
        {
            get { return _propDef.StandardValues; }
        }

        protected override object ValueInternal
        {
            get
            {
                // An unset value shows the definition's default without storing it, so the
                // property stays unmodified until edited.
                if (_prop.Value == null)
                    return _propDef.DefaultValue;
                else
                    return _prop.Value;
            }
            set
            {
                // The value is converted to the definition's type before comparing, so entering a
                // value that converts to the current one records no undo step.
                object newValue = _propDef.ConvertValue(value);
                if (!Equals(_prop.Value, newValue))
                {
                    object oldValue = _prop.Value;
                    _prop.Value = newValue;
                    AddUndoOperation(oldValue, newValue);
                }
            }
        }

        protected override Type ValueTypeInternal
        {
            get { return _propDef.Type; }
        }

        protected override string ValueNameInternal
        {
            get { return _propDef.DisplayName; }
        }

        protected override string CategoryInternal
        {
            get { return _propDef.Category; }
        }

        protected override string DescriptionInternal
        {
            get { return _propDef.Description; }
        }

        private void AddUndoOperation(object oldValue, object newValue)
        {
            UndoTransaction t = null;
            // If a view-model change transaction is already open, the operation joins it;
            // otherwise a transaction is opened and closed around just this operation.
            if (!(_vm.UndoContext.InnerTransaction is UndoViewModelChangeTransaction))
            {
                t = new UndoViewModelChangeTransaction(_vm, "TODO");
                _vm.UndoContext.BeginTransaction(t);
            }

            _vm.UndoContext.AddOperation(new UndoAnimationPropertyChanged(_vm, _propList, _propDef, oldValue, newValue));

            if (t != null)
                _vm.UndoContext.EndTransaction(t);
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (_vm is AnimationEventViewModel)
            {
                AnimationEventViewModel vm = (AnimationEventViewModel)_vm;
                // Event view models are notified for legacy event types when this row is the event
                // ID, or for any event type that names a display property.
                if ((vm.Model.EventType.Name.StartsWith("_Legacy") && _propDef.Name == "m_nEventID") ||
                     !string.IsNullOrWhiteSpace(vm.Model.EventType.DisplayPropertyName))
                    vm.OnLegacyPropertyTypeChanged();
            }

            // Refreshing makes the grid row re-read its values.
            base.Refresh();
        }
    }
}
