/*
 * Declares a lookup contract for an entity's exposed entities, input and output pins, properties,
 * supported type names and a multi-valued attribute map. Each kind can be read by name through
 * Get, Has and TryGet members. The file also declares a delegate type for handlers that receive an
 * EntityType.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.TypeSystem
{
	public delegate void EntityTypeChangedEventHandler( EntityType entityType );

	public interface IEntityContract
	{
		IList< ExposedEntityInfo > ExposedEntityInfos { get; }
		MultiMap< string, string > Attributes { get; }

		ExposedEntityInfo GetExposedEntityInfo( string name );
		PinInfo GetInputPinInfo( string name );
		PinInfo GetOutputPinInfo( string name );
		PropertyInfo GetPropertyInfo( string name );
		bool HasExposedEntityInfo( string name );
		bool HasInputPinInfo( string name );
		bool HasOutputPinInfo( string name );
		bool HasPropertyInfo( string name );
		IList< PinInfo > InputPinInfos { get; }
		IList< PinInfo > OutputPinInfos { get; }
		IList< PropertyInfo > PropertyInfos { get; }
		IList< string > SupportedTypes { get; }
		/// <summary>
		/// Each TryGet member returns a bool and gives the value through an out parameter, so a
		/// caller can test for a name and fetch it in one call.
		/// </summary>
		bool TryGetExposedEntityInfo( string name, out ExposedEntityInfo value );
		bool TryGetInputPinInfo( string name, out PinInfo value );
		bool TryGetOutputPinInfo( string name, out PinInfo value );
		bool TryGetPropertyInfo( string name, out PropertyInfo value );
	}
}
