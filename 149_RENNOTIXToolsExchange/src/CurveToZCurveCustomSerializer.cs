using System.Runtime.Serialization;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.CurveModel;
using RENNOTIX.Tools.Exchange.CppTypes;

using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.Exchange
{
	/// <summary>
	/// Custom serializer for converting from an object of type <see cref="Curve" /> to type <see cref="ZCurve" />.
	/// The engine has its own representation format for curves. The conversion is lossy, so deserializing a
	/// Curve from a ZCurve is not supported.
	/// </summary>
	public class CurveToZCurveCustomSerializer : SimpleCustomSerializer<Curve, ZCurve>
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public CurveToZCurveCustomSerializer()
		{
			SourceToDest		=	( reference ) =>
										{
											return new ZCurve( reference as Curve );
										};
			
			DestToSource		=	( reference ) =>
										{
											// The curve conversion loses precision, so reading a
											// Curve back always fails.
											throw new SerializationException( "trying to deserialize a Curve from a ZCurve, which is unfortunately a lossy process!" );
										};
		}
	}
}
