/*
 * Records what a hit test found: the key, the point that was hit, and which control point it was,
 * where -1 means the key's own position.
 */
namespace RENNOTIX.Tools.G2Utility.CurveModel
{
	public class CurveHit
	{
		public CurveHit()
		{
		}

		public CurveHit( CurveKey key )
		{
			Key                = key;
			HitPos             = key.Position;
			ControlPointIndex  = -1;
		}

		public CurveHit( CurveKey key, int cpindex )
		{
			Key                = key;
			// Any negative index falls back to the key position, not just -1.
			HitPos             = cpindex < 0 ? key.Position : key.ControlPoints[cpindex];
			ControlPointIndex  = cpindex;
		}

		private CurveKey      key;
		public  CurveKey      Key   {get { return key; } set { key = value; } }
		
		private CurvePosition hitPos;
		public  CurvePosition HitPos {get { return hitPos; } set { hitPos = value; } }

		private int controlPointIndex = -1;
		public  int ControlPointIndex {get { return controlPointIndex; } set { controlPointIndex = value; } }
	}
}
