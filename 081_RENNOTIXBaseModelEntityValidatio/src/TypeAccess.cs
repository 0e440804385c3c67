/*
 * Caches entity types for one validation pass, on top of a batch loader delegate. The constructor
 * loads the initial id set in one call and keeps both the returned types and their error messages.
 * Later lookups answer from these two dictionaries and call the loader only for ids not yet
 * present, merging whatever it returns into the caches. A cached null entry records a type that
 * failed to load, so that id is not requested again. Dynamic types are passed straight through
 * without caching.
 */
using System.Collections.Generic;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.EntityModel;

namespace RENNOTIX.Base.Model.EntityValidation
{
	internal sealed class TypeAccess : ITypeAccess
	{
		private readonly GetEntityTypesDelegate getEntityTypes;
		private readonly DynamicType.TypeGetter getDynamicType;
		private readonly IErrorMessageContext context;
		private readonly Dictionary<ResourceID, string> cachedErrorMessages;
		private readonly Dictionary<ResourceID, EntityType> cachedEntityTypes;

		public TypeAccess(IEnumerable<ResourceID> initialSet, GetEntityTypesDelegate getEntityTypes, DynamicType.TypeGetter getDynamicType, IErrorMessageContext context)
		{
			this.getEntityTypes = getEntityTypes;
			this.getDynamicType = getDynamicType;
			this.context = context;

			this.cachedEntityTypes = getEntityTypes(new Set<ResourceID>(initialSet), out this.cachedErrorMessages);
		}


		public DynamicType GetDynamicType(ResourceID dataTypeID)
		{
			return getDynamicType(dataTypeID);
		}

		/// <summary>
		/// Wraps the two-argument overload and reports a load failure to the context as an error;
		/// the message may be null when no error text was cached for that id.
		/// </summary>
		public EntityType GetEntityType(ResourceID typeResourceID)
		{
			string ignore;
			EntityType entityType = GetEntityType(typeResourceID, out ignore);

			if (entityType == null)
				context.ReportError(Severity.Error, typeResourceID.AsOrigin(), "Unable to load entity type: {0}", ignore);

			return entityType;
		}

		public EntityType GetEntityType(ResourceID typeResourceID, out string errorMessage)
		{
			EntityType result;
			// A hit can hold null for a type that failed earlier; its error text then comes from
			// the message cache and stays null if none was recorded.
			if (cachedEntityTypes.TryGetValue(typeResourceID, out result))
			{
				if (result != null)
					errorMessage = null;
				else
					cachedErrorMessages.TryGetValue(typeResourceID, out errorMessage);

				return result;
			}

			Dictionary<ResourceID, string> newErrorMessages;
			cachedEntityTypes.AddRange(getEntityTypes(new Set<ResourceID> { typeResourceID }, out newErrorMessages));
			cachedErrorMessages.AddRange(newErrorMessages);

			// After the single-id batch is merged, this recursive call resolves through the cache
			// branch above, as long as the loader mapped the requested id.
			return GetEntityType(typeResourceID, out errorMessage);
		}

		public Dictionary<ResourceID, EntityType> GetEntityTypes(IEnumerable<ResourceID> typeResourceIDs, out Dictionary<ResourceID, string> errorMessages)
		{
			errorMessages = new Dictionary<ResourceID, string>();
			var result = new Dictionary<ResourceID, EntityType>();

			// Ids missing from the cache are gathered so that they are fetched in one loader call
			// rather than one call per id.
			var tempSet = new Set<ResourceID>();
			foreach (ResourceID typeResourceID in typeResourceIDs)
			{
				EntityType entityType;
				if (cachedEntityTypes.TryGetValue(typeResourceID, out entityType))
				{
					result.Add(typeResourceID, entityType);
					string errorMessage;
					if (entityType == null && cachedErrorMessages.TryGetValue(typeResourceID, out errorMessage))
						errorMessages.Add(typeResourceID, errorMessage);
				}
				else
				{
					tempSet.Add(typeResourceID);
				}
			}

			if (!tempSet.IsEmpty)
			{
				Dictionary<ResourceID, string> tempErrorMessages;
				var tempResults = getEntityTypes(tempSet, out tempErrorMessages);

				cachedEntityTypes.AddRange(tempResults);
				cachedErrorMessages.AddRange(tempErrorMessages);

				result.AddRange(tempResults);
				errorMessages.AddRange(tempErrorMessages);
			}

			return result;
		}
	}
}
