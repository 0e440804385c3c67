using System;
using System.Collections.Generic;
using System.Linq;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// An entity type made of several types ("aspects") is a derived ID of the aspect dummy
	/// resource whose parameters are the types in order:
	/// "[assembly:/_g2_assets/templates/aspectdummy.aspect](type0,type1,...).entitytype".
	/// </summary>
	public static class AspectUtil
	{
		public static readonly ResourceID aspectDummyResource = new ResourceID("assembly:/_g2_assets/templates/aspectdummy.aspect");

		public const string DEFAULT_ASPECT_EXTENSION = "entitytype";

		public static ResourceID CreateAspectResourceID(IEnumerable<ResourceID> types)
		{
			return CreateAspectResourceID(types, DEFAULT_ASPECT_EXTENSION);
		}

		public static ResourceID CreateAspectResourceID(IEnumerable<ResourceID> types, string extension)
		{
			return aspectDummyResource.CreateDerivedResourceID(extension, string.Join(",", types.Select(type => type.AsString())));
		}

		public static bool IsAspectTypeResource(ResourceID id)
		{
			return id != null && id.IsDerived && id.SourceResourceID == aspectDummyResource;
		}

		public static List<ResourceID> GetTypeList(ResourceID id)
		{
			return GetTypeList(id, false);
		}

		/// <summary>
		/// The types of an aspect ID in order; any other ID gives a list of itself. With
		/// expandNested, types that are aspect IDs themselves are replaced by their types.
		/// </summary>
		public static List<ResourceID> GetTypeList(ResourceID id, bool expandNested)
		{
			var result = new List<ResourceID>();
			if (!IsAspectTypeResource(id))
			{
				result.Add(id);
				return result;
			}
			foreach (string parameter in id.Parameters)
			{
				ResourceID type = parameter.AsResourceID();
				if (expandNested && IsAspectTypeResource(type))
					result.AddRange(GetTypeList(type, true));
				else
					result.Add(type);
			}
			return result;
		}

		public static ResourceID GetFirstType(ResourceID id)
		{
			return GetTypeList(id).FirstOrDefault() ?? ResourceID.Empty;
		}

		public static bool ContainsType(ResourceID id, ResourceID type)
		{
			return GetTypeList(id, true).Contains(type);
		}

		/// <summary>
		/// The display names of the types, joined by ", ".
		/// </summary>
		public static string GetAspectsDisplayString(ResourceID id)
		{
			if (id == null)
				return string.Empty;
			return string.Join(", ", GetTypeList(id).Select(type => type.DisplayName));
		}
	}
}
