/*
 * Curve item with three curves whose defaults come from a three-component property of the target
 * entity. That property is read as a Vector3 or as a ColorRGB depending on its type ID. Start and
 * end receive the same values, so a new curve begins flat.
 */
using System.Collections.Generic;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
	internal class Vector3CurveItem : CurveItemBase
	{
		public Vector3CurveItem( ITrack track, Entity entity )
			: base( track, entity, 3, false )
		{
		}

		private static readonly string[] propertyNames = { "m_curve0", "m_curve1", "m_curve2" };
		protected override string GetPropertyNameForCurve( int curveIndex )
		{
			// curveIndex must lie in 0 to 2, matching the count of 3 passed to the base.
			return propertyNames[ curveIndex ];
		}

		protected override void GetDefaultCurveValues( Entity targetEntity, PropertyInfo propertyInfo, List<double> startValues, List<double> endValues )
		{
			if( propertyInfo.DataTypeID.ToString() == "[modules:/base.moduleinfo?svector3.class].pc_typeinfo" )
			{
				Vector3 startVal = (Vector3)targetEntity.GetPropertyValue( propertyInfo.Name );
				startValues[ 0 ] = startVal.x;
				startValues[ 1 ] = startVal.y;
				startValues[ 2 ] = startVal.z;
			}
			else if( propertyInfo.DataTypeID.ToString() == "[modules:/base.moduleinfo?scolorrgb.class].pc_typeinfo" )
			{
				ColorRGB startVal = (ColorRGB)targetEntity.GetPropertyValue( propertyInfo.Name );
				startValues[ 0 ] = startVal.r;
				startValues[ 1 ] = startVal.g;
				startValues[ 2 ] = startVal.b;
			}
			// If neither type ID matches, the start values stay as passed in and the end values
			// copy them.
			endValues[ 0 ] = startValues[ 0 ];
			endValues[ 1 ] = startValues[ 1 ];
			endValues[ 2 ] = startValues[ 2 ];
		}
	}
}
