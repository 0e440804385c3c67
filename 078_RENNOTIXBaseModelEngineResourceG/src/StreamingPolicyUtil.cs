/*
 * Decides how a resource reference is streamed: two helpers map reference flags to a
 * StreamingPolicy, and GetMostRestrictive merges two policies when one resource is reached by
 * several references. Media-streamed references to the library and id-map extensions listed in
 * GetMediaStreamableVariant become OnDemandStreamable instead of MediaStreamable.
 */
using System;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
namespace RENNOTIX.Base.Model.EngineResourceGraph
{
	public static class StreamingPolicyUtil
	{
		/// <summary>
		/// Precedence runs OnDemandStreamable, MediaStreamable, NonStreamable, EntityType,
		/// Streamable, and the first one held by either input wins. Mixing an on-demand or media
		/// policy with a different policy reports an error but still returns that policy:
		/// (Streamable, MediaStreamable) reports and yields MediaStreamable, while (Streamable,
		/// NonStreamable) yields NonStreamable with no report.
		/// </summary>
		public static StreamingPolicy GetMostRestrictive(StreamingPolicy a, StreamingPolicy b, IErrorMessageContext errorContext)
		{
			G2Debug.Assert(a != StreamingPolicy.PartiallyStreamable && b != StreamingPolicy.PartiallyStreamable, "PartiallyStreamable is not currently supported.");

			if (a == StreamingPolicy.OnDemandStreamable || b == StreamingPolicy.OnDemandStreamable)
			{
				if (a != StreamingPolicy.OnDemandStreamable || b != StreamingPolicy.OnDemandStreamable)
				{
					ErrorMessageContextUtil.ReportError(errorContext, Severity.Error,
					                                    "Resource is referred to both as OnDemandStreamable and not OnDemandStreamable.");
				}
				return StreamingPolicy.OnDemandStreamable;
			}

			if (a == StreamingPolicy.MediaStreamable || b == StreamingPolicy.MediaStreamable)
			{
				if (a != StreamingPolicy.MediaStreamable || b != StreamingPolicy.MediaStreamable)
				{
					ErrorMessageContextUtil.ReportError(errorContext, Severity.Error,
					                                    "Resource is referred to both as MediaStreamable and not MediaStreamable.");
				}
				return StreamingPolicy.MediaStreamable;
			}

			if (a == StreamingPolicy.NonStreamable || b == StreamingPolicy.NonStreamable)
				return StreamingPolicy.NonStreamable;

			if (a == StreamingPolicy.EntityType || b == StreamingPolicy.EntityType)
				return StreamingPolicy.EntityType;

			return StreamingPolicy.Streamable;
		}

		public static StreamingPolicy GetResourceHeaderResourceReferencePolicy(bool isStateStreamed, bool isMediaStreamed,
			bool isTypeOfStreamingEntity, bool isLanguageSpecificResourceReference, ResourceID id)
		{
			// Language-specific references are never streamed, whatever the other flags say, and
			// they skip the checks below.
			if (isLanguageSpecificResourceReference)
				return StreamingPolicy.NonStreamable;

			// At most one of the three streaming flags may be set; if several are, the first
			// matching test below decides.
			G2Debug.Assert(!isStateStreamed || !isTypeOfStreamingEntity);
			G2Debug.Assert(!isMediaStreamed || !isTypeOfStreamingEntity);
			G2Debug.Assert(!isStateStreamed || !isMediaStreamed);
			G2Debug.Assert(!isStateStreamed || !isMediaStreamed || !isTypeOfStreamingEntity);
			
			if (isStateStreamed) return StreamingPolicy.Streamable;
			if (isMediaStreamed) return GetMediaStreamableVariant(id);
			if (isTypeOfStreamingEntity) return StreamingPolicy.EntityType;
			return StreamingPolicy.NonStreamable;
		}

		public static StreamingPolicy GetEntityPropertyResourceReferencePolicy(bool streamable, bool mediaStreamable, ResourceID id)
		{
			G2Debug.Assert(!streamable || !mediaStreamable);

			if (streamable) return StreamingPolicy.Streamable;
			if (mediaStreamable) return GetMediaStreamableVariant(id);
			return StreamingPolicy.NonStreamable;
		}

		/// <summary>
		/// The extension comparison ignores case, so "ResourceLib" also maps to OnDemandStreamable.
		/// </summary>
		private static StreamingPolicy GetMediaStreamableVariant(ResourceID id)
		{
			var se = id.PlatformNeutralExtension;
			if (se.Equals("resourcelib", StringComparison.OrdinalIgnoreCase) ||
				se.Equals("securelib", StringComparison.OrdinalIgnoreCase) ||
				se.Equals("headerlib", StringComparison.OrdinalIgnoreCase) ||
				se.Equals("idmap", StringComparison.OrdinalIgnoreCase)
				)
				return StreamingPolicy.OnDemandStreamable;
			return StreamingPolicy.MediaStreamable;
		}
	}
}
