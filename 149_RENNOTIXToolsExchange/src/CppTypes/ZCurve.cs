/*
 * Flattens a curve into rows of eight single-precision floats. For each key in the curve, the
 * key's evaluator yields a list of eight-value double arrays, and each array becomes one Float8
 * appended to data in key order. Converting a ZCurve back into a Curve only raises a debug failure
 * and returns an empty Curve.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.CurveModel;
using RENNOTIX.Tools.Exchange.CppTypes;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.Exchange.CppTypes
{
	/// <summary>
	/// object representing the serialized C++ type: ZCurve
	/// </summary>
	[Serializable()]
	public class ZCurve
	{

		[Serializable()]
		public class Float8
		{
			public Single m0;
			public Single m1;
			public Single m2;
			public Single m3;
			public Single m4;
			public Single m5;
			public Single m6;
			public Single m7;
		}

		public List<Float8>		data = new List<Float8>();

		// you can only put CurveModel.Curves into ZCurves
		public ZCurve( RENNOTIX.Tools.G2Utility.CurveModel.Curve curve )
		{
			foreach( CurveKey key in curve )
			{
				// A single key can add several rows to data, or none if this list is empty.
				List<double[]> evaluatorData = key.Evaluator.GenerateSerializationData();

				foreach( double[] keyData in evaluatorData )
				{
					G2Debug.Assert( keyData != null && keyData.Length == 8 );

					Float8	f8 = new Float8();
					// Convert.ToSingle narrows each double, so precision beyond a float is lost;
					// for example, 0.1 comes back as about 0.100000001.
					f8.m0 = Convert.ToSingle( keyData[0] );
					f8.m1 = Convert.ToSingle( keyData[1] );
					f8.m2 = Convert.ToSingle( keyData[2] );
					f8.m3 = Convert.ToSingle( keyData[3] );
					f8.m4 = Convert.ToSingle( keyData[4] );
					f8.m5 = Convert.ToSingle( keyData[5] );
					f8.m6 = Convert.ToSingle( keyData[6] );
					f8.m7 = Convert.ToSingle( keyData[7] );

					data.Add( f8 );
				}
			}
		}

        public static implicit operator RENNOTIX.Tools.G2Utility.CurveModel.Curve(ZCurve rhs)
        {
			G2Debug.Fail( "Curve serialization is lossy, can't deserialize it!" );
			return new RENNOTIX.Tools.G2Utility.CurveModel.Curve();
        }
	}
}
