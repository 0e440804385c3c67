/*
 * Single-curve item stored in m_curve for a 32-bit integer property, whose default curve is flat
 * at the property's current value.
 */
namespace RENNOTIX.Editor.View.SequenceEditor.Items {
    using JetBrains.Annotations;
    using System.Collections.Generic;
    using Tools.Editor.Model;
    using Tools.SequenceEditorControl;
    using Tools.TypeSystem;


    [UsedImplicitly]
    internal sealed class Int32CurveItem : CurveItemBase {
        private const string PROPERTY_NAME = "m_curve";

        public Int32CurveItem(ITrack track, Entity entity)
            : base(track, entity, 1, true) {
        }

        protected override string GetPropertyNameForCurve(int curveIndex) {
            return PROPERTY_NAME;
        }

        protected override void GetDefaultCurveValues(Entity targetEntity, PropertyInfo propertyInfo, List<double> startValues, List<double> endValues) {            
            // Matches the signed and unsigned 32-bit type IDs by their text. Any other type leaves
            // startValues[0] as passed in. End equals start, so a value of 7 gives a curve from 7
            // to 7.
            if (propertyInfo.DataTypeID.ToString() == "[modules:/base.moduleinfo?int32.class].pc_typeinfo") {
                startValues[0] = (int)targetEntity.GetPropertyValue(propertyInfo.Name);                
            } else if (propertyInfo.DataTypeID.ToString() == "[modules:/base.moduleinfo?uint32.class].pc_typeinfo") {
                startValues[0] = (uint)targetEntity.GetPropertyValue(propertyInfo.Name);                                
            }
            endValues[0] = startValues[0];            
        }
    }


}
