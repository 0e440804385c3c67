/*
 * Caches the mapping from runtime resource IDs to resource IDs in one shared instance, and asks
 * ResourceDatabase only on a cache miss.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;

namespace RENNOTIX.Editor.AnimationDebugger.Model
{
	public sealed class AnimationResourceDictionary : Singleton< AnimationResourceDictionary >
	{
		#region Private Members

		private Dictionary< RuntimeResourceID, ResourceID > _resourceDictionary = new Dictionary< RuntimeResourceID, ResourceID >();

		private AnimationResourceDictionary()
		{
		}

		#endregion
		
		#region Internal Members

		public ResourceID this[ RuntimeResourceID key ]
		{
			get
			{
				// Empty keys answer Empty without any lookup. Empty results are not cached, so a
				// key that fails to resolve is looked up again on every read.
				if( key.IsEmpty )
					return ResourceID.Empty;

				if( _resourceDictionary.ContainsKey( key ) )
					return _resourceDictionary[ key ];

				var result = ResourceDatabase.Instance.ResourceIDFromRuntimeResourceID( key );

				if( !result.IsEmpty )
					_resourceDictionary[ key ] = result;

				return result;
			}
		}

		#endregion
	}

}
