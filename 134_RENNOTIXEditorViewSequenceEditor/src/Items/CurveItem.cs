namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
    using System.Collections.Generic;
    using RENNOTIX.Tools.Editor.Model;
    using RENNOTIX.Tools.TypeSystem;
    using JetBrains.Annotations;
    using RENNOTIX.Tools.SequenceEditorControl;

    /// <summary>
    /// The curve item.
    /// </summary>
    [UsedImplicitly]
    internal sealed class CurveItem : CurveItemBase
    {
        private const string PROPERTY_NAME = "m_curve";

        /// <summary>
        /// Initializes a new instance of the <see cref="CurveItem" /> class.
        /// </summary>
        /// <param name="track">The item track.</param>
        /// <param name="entity">The entity instance.</param>
        public CurveItem(ITrack track, Entity entity)
            : base(track, entity, 1, false)
        {
        }

        protected override string GetPropertyNameForCurve(int curveIndex)
        {
            // There is only one curve, so every index maps to the same property.
            return PROPERTY_NAME;
        }

        protected override void GetDefaultCurveValues(Entity targetEntity, PropertyInfo propertyInfo, List<double> startValues, List<double> endValues)
        {
            // Unboxes the property value as float, so the target property must hold a float; any
            // other type throws.
            startValues[0] = (float)targetEntity.GetPropertyValue(propertyInfo.Name);
            // Start and end both take the property's current value, which makes the default curve
            // flat.
            endValues[0] = startValues[0];
        }
    }
}
