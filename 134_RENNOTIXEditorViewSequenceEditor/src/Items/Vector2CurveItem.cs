/*
 * Curve item with two curves, stored in m_curve0 and m_curve1. Its defaults copy the target
 * property's current Vector2 into both start and end, so a new curve begins flat at the existing
 * value.
 */
using System.Collections.Generic;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
	internal class Vector2CurveItem : CurveItemBase
	{
		public Vector2CurveItem( ITrack track, Entity entity )
			: base( track, entity, 2, false )
		{
		}

		private static readonly string[] propertyNames = { "m_curve0", "m_curve1" };
		/// <summary>
		/// curveIndex must be 0 or 1, matching the count of 2 passed to the base.
		/// </summary>
		protected override string GetPropertyNameForCurve( int curveIndex )
		{
			return propertyNames[ curveIndex ];
		}

		protected override void GetDefaultCurveValues( Entity targetEntity, PropertyInfo propertyInfo, List<double> startValues, List<double> endValues )
		{
			Vector2 startVal = (Vector2)targetEntity.GetPropertyValue( propertyInfo.Name );
			startValues[ 0 ] = startVal.x;
			startValues[ 1 ] = startVal.y;

			endValues[ 0 ] = startVal.x;
			endValues[ 1 ] = startVal.y;
		}
	}
}
