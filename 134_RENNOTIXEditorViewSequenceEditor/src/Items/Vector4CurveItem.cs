/*
 * Curve item with four curves named m_curve0 through m_curve3, seeding defaults from a
 * four-component property of the target entity. The property is read as a Vector4 or a ColorRGBA
 * depending on its type ID string, and its components go to curve indices 0 to 3. End values copy
 * the start values, so each new curve starts flat.
 */
using System.Collections.Generic;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
	internal class Vector4CurveItem : CurveItemBase
	{
		public Vector4CurveItem( ITrack track, Entity entity )
			: base( track, entity, 4, false )
		{
		}

		private static readonly string[] propertyNames = { "m_curve0", "m_curve1", "m_curve2", "m_curve3" };
		protected override string GetPropertyNameForCurve( int curveIndex )
		{
			// curveIndex must lie in 0 to 3, matching the count of 4 passed to the base.
			return propertyNames[ curveIndex ];
		}

		protected override void GetDefaultCurveValues( Entity targetEntity, PropertyInfo propertyInfo, System.Collections.Generic.List<double> startValues, System.Collections.Generic.List<double> endValues )
		{
			if( propertyInfo.DataTypeID.ToString() == "[modules:/base.moduleinfo?svector4.class].pc_typeinfo" )
			{
				Vector4 startVal = (Vector4)targetEntity.GetPropertyValue( propertyInfo.Name );
				startValues[ 0 ] = startVal.x;
				startValues[ 1 ] = startVal.y;
				startValues[ 2 ] = startVal.z;
				startValues[ 3 ] = startVal.w;
			}
			else if( propertyInfo.DataTypeID.ToString() == "[modules:/base.moduleinfo?scolorrgba.class].pc_typeinfo" )
			{
				// Colour channels r, g, b, a take the same slots as x, y, z, w.
				ColorRGBA startVal = (ColorRGBA)targetEntity.GetPropertyValue( propertyInfo.Name );
				startValues[ 0 ] = startVal.r;
				startValues[ 1 ] = startVal.g;
				startValues[ 2 ] = startVal.b;
				startValues[ 3 ] = startVal.a;
			}

			// With an unmatched type ID the start values are left unchanged and copied as they
			// are.
			endValues[ 0 ] = startValues[ 0 ];
			endValues[ 1 ] = startValues[ 1 ];
			endValues[ 2 ] = startValues[ 2 ];
			endValues[ 3 ] = startValues[ 3 ];
		}
	}
}
