/*
 * Edits a vector-valued property of one or more entities through a row of numeric spinners, one
 * per dimension. Assigning Target reads the property type and its constraints, fills the spinners
 * and subscribes to the wrapper's change event. Spinner edits are written back to every target
 * entity, and outside changes refresh the spinners. The shared updating flag keeps these two
 * directions from echoing into each other. Copy and paste move the whole vector to and from
 * invariant text, converting radians to degrees when the EditAsDegree constraint is present.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using RENNOTIX.Tools.Base;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.EntityPropertyGrid;
using RENNOTIX.ToolsBase.Model.PropertyGrid;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.CommandSystem;
using System.Windows.Forms;
using Math=System.Math;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
    internal sealed class VectorSpinnersPropertyEditor : IPropertyEditorControl, IPropertyCopyPaste
    {
        public VectorSpinnersPropertyEditor()
        {
            this.fonts = new EPGFonts();

            this.control = new VectorSpinners
            {
                BorderStyle = BorderStyle.None,
                Font = this.fonts.Normal,
                ButtonWidth = 13,
                AutoHeight = false,
                UndefinedText = "[Multiple values]",
            };
            this.control.ValueChangesStarted += control_ValueChangesStarted;
            this.control.ValueChangesFinished += control_ValueChangesFinished;
            this.control.ValueChanged += this.control_ValueChanged;
            // Set for the length of a using block; both change handlers return early while it is
            // set.
            this.updating = new ScopeFlag();
        }

        #region IPropertyEditor members

        public IPropertyWrapper Target
        {
            get
            {
                return this.target;
            }
            set
            {
                // The old wrapper is unsubscribed first so that a replaced target no longer
                // refreshes this control; assigning null only detaches, which Dispose relies on.
                if (this.target != null)
                    this.target.ValueChanged -= this.target_ValueChanged;

                this.target = value;

                if (this.target != null)
                {
                    // This must run before any copy or paste, because it stores the propertyType
                    // that GetConverter looks up.
                    this.UpdateControlFromTarget();
                    this.target.ValueChanged += this.target_ValueChanged;
                }
            }
        }

        public Control Control
        {
            get { return this.control; }
        }

        /// <summary>
        /// Spinner changes are committed at once in control_ValueChanged, so there is no pending
        /// edit to flush.
        /// </summary>
        public void EndEdit()
        {
        }

        #endregion

        #region IPropertyCopyPaste members

        public string Copy()
        {
            // Goes through GetValue, so the text is in degrees when editAsDegree is set.
            return this.GetConverter().ConvertToInvariantString(this.GetValue());
        }

        public bool CanPasteFrom(string text)
        {
            TypeConverter converter = this.GetConverter();
            try
            {
                IVector result = (IVector)converter.ConvertFromInvariantString(text);
                // A converter exception, a result that is not an IVector, or a null result all
                // count as not pasteable.
                return result != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Paste(string text)
        {
            TypeConverter converter = this.GetConverter();

            IVector value;
            try
            {
                value = (IVector)converter.ConvertFromInvariantString(text);
            }
            catch (Exception)
            {
                // Text that cannot be parsed is ignored without changing the property.
                return;
            }

            this.SetValue(value);
        }

        #endregion

        private TypeConverter GetConverter()
        {
            TypeConverter result = TypeConverters.GetTypeConverter(this.propertyType);
            G2Debug.Assert(result != null);
            return result;
        }

        #region Destructor / Dispose

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~VectorSpinnersPropertyEditor()
        {
            this.Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.Target != null)
                    this.Target = null;

                DisposableUtil.DisposeAndNull(ref this.control);
                DisposableUtil.DisposeAndNull(ref this.fonts);
            }
        }

        #endregion

        #region Event handling

        private void target_ValueChanged(System.Collections.Generic.IEnumerable<Entity> entities)
        {
            // Skips the refresh caused by this editor's own SetMultiple call.
            if (this.updating)
                return;
            this.UpdateControlValueFromTarget();
        }

        private void control_ValueChanged(VectorSpinners sender, int index)
        {
            if (this.updating)
                return;

            var values = new System.Collections.Generic.Dictionary<Entity, object>();
            // Each entity's vector is cloned and only the defined dimensions are overwritten, so
            // undefined dimensions keep each entity's own component. For example, with (1,2,3) and
            // (1,5,3), Y shows as undefined; setting X to 4 gives (4,2,3) and (4,5,3).
            foreach (Entity entity in this.target.TargetEntities)
            {
                IVector value = ((IVector)this.target.Get(entity)).SafeClone();
                for (int dimension=0; dimension<this.control.SpinnerCount; ++dimension)
                    if (!this.control.IsUndefined(dimension))
                        value[dimension] = (float)this.control.GetValue(dimension);
                values[entity] = value;
            }

            // The flag is held during the write so that target_ValueChanged does not reload the
            // spinners in the middle of an edit.
            using (this.updating.Set())
                this.target.SetMultiple(values);

            this.UpdateFont();
        }

        private static void control_ValueChangesStarted(VectorSpinners sender, int index)
        {
            // The command opened here is closed in control_ValueChangesFinished, so all writes
            // made during one spinner gesture fall inside it.
            CommandManager.BeginCommand("Updating property using property grid spinner");
        }

        private static void control_ValueChangesFinished(VectorSpinners sender, int index)
        {
            CommandManager.EndNonEmptyCommand();
        }

        #endregion

        private void UpdateFont()
        {
            bool isDefault = false;
            // Only a single shared value can show the normal font; mixed values always use the
            // Changed font.
            if (this.target.SingleValue)
            {
                object value = this.target.Get();
                isDefault = ObjectUtil.SafeEquals(value, PropertyWrapperUtil.GetDefaultValue(this.target));
            }
            this.control.Font = isDefault ? this.fonts.Normal : this.fonts.Changed;
        }

        #region Control methods

        private void UpdateControlFromTarget()
        {
            this.propertyType = this.target.PropertyType;

            this.control.SpinnerCount = VectorUtil.GetDimensionCount(this.propertyType);
            this.control.DecimalPlaces = PropertyGridConstraints.GetDecimalPlacesConstraint(this.target);

            // Step defaults to 0.01 when there is no constraint, and BigChange is 100 steps: a
            // step of 0.01 gives 1.
            decimal step = PropertyGridConstraints.GetDecimalConstraint(this.target, "Step", 0.01M);
            this.control.SmallChange = step;
            this.control.BigChange = 100M * step;

            this.editAsDegree = PropertyWrapperUtil.HasParsedConstraintText(this.target, "EditAsDegree");
            this.UpdateControlValueFromTarget();
        }

        private void UpdateControlValueFromTarget()
        {
            using (this.updating.Set())
            {
                int dimensionCount = VectorUtil.GetDimensionCount(this.propertyType);
                IVector value = default(IVector);
                for (int dimension=0; dimension<dimensionCount; ++dimension)
                {
                    // Each lambda needs its own copy of the index; capturing the shared loop
                    // variable would leave every lambda reading the final value.
                    int localDimension = dimension;
                    Func<IVector, float> getDimension = a => a[localDimension];
                    // The entities are compared on this dimension only, so a dimension is defined
                    // whenever all entities agree on it, even if their other components differ.
                    bool hasValue = EntityPropertyGridUtility.TryGetSingleValue(this.target, getDimension.ToEqualityComparer(), out value);
                    if (hasValue)
                        this.control.SetValue(dimension, G2Math.ToClampedDecimal(value[dimension]));
                    this.control.SetUndefined(dimension, !hasValue);
                }
            }

            // These run after the updating scope ends, and they apply even when every dimension is
            // undefined.
            this.control.ReadOnly = this.target.ReadOnly;
            this.control.ForeColor = this.control.ReadOnly ? SystemColors.GrayText : SystemColors.WindowText;

            this.UpdateFont();
        }

        #endregion

        #region Target get/set methods

        private IVector GetValue()
        {
            IVector value = (IVector)this.target.Get();
            // Clones before converting so that the stored property value is not altered in place.
            if (this.editAsDegree && value != null)
            {
                value = value.SafeClone();
                for (int dimension=0; dimension<value.DimensionCount; ++dimension)
                    value[dimension] = G2Math.ConvertToDegree(value[dimension]);
            }
            return value;
        }

        private void SetValue(IVector value)
        {
            // Works on a clone so that the caller's vector keeps its degree values after the
            // conversion to radians.
            value = value.SafeClone();
            if (this.editAsDegree && value != null)
            {
                for (int dimension = 0; dimension < value.DimensionCount; ++dimension)
                    value[dimension] = G2Math.ConvertToRadians(value[dimension]);
            }
            this.target.Set(value);
        }

        #endregion

        private VectorSpinners control;
        private IPropertyWrapper target;
        private EPGFonts fonts;
        private readonly ScopeFlag updating;
        private bool editAsDegree;
        private Type propertyType;
    }
}
