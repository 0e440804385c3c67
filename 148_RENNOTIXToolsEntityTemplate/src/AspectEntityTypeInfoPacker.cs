/*
 * Merges two or more aspect entity types, named in the target ID's parameters, into one entity
 * type and writes it as the target resource. PackResource turns each parameter into a
 * platform-specific entitytypeinfo ID and loads it through LoadEntityType. It then checks the
 * aspects for conflicts and folds the second and later aspects into the first with AddAspectInfo.
 * Finally it gives the result composite runtime type and blueprint IDs, serializes it and
 * registers the aspect IDs as dependencies. A failure is reported through the context and returns
 * false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.TypeSystem;
namespace RENNOTIX.Tools.EntityTemplate
{
	/// <summary>
	///   Packs a EntityType instance for an aspect entity
	/// 
	///   Warning: This plugin is a hack for supporting the ExposedEntityFactory in the
	///   current (24.05.11) engine. Should this factory be removed, revise this
	///   packer immediately!
	/// </summary>
	public class AspectEntityTypeInfoPacker : IResourcePacker
	{
		//
		//  Public member functions:
		//

		public bool PackResource(IResourcePackerContext context, ResourceID sourceID, ResourceID targetID, 
			Dictionary<string, string> options)
		{
			// Both IDs are rebuilt from their lowercased text, so the aspect IDs taken from the
			// target's parameters and every error message use lowercase.
			sourceID = new ResourceID (sourceID.ToString().ToLowerInvariant());
			targetID = new ResourceID (targetID.ToString().ToLowerInvariant());
			try
			{
				string platformString = targetID.PlatformFromExtension;
				List<string> aspects = targetID.Parameters;
				// With zero or one parameter there is nothing to merge, so two aspects is the
				// minimum.
				if (aspects.Count <= 1)
				{
					context.ReportError("To few aspects");
					return false;
				}
				List<ResourceID> aspectIDs = new List<ResourceID>(aspects.Count);
				List<EntityType> aspectsTypes = new List<EntityType>(aspects.Count);
				foreach (string aspect in aspects)
				{
					ResourceID aspectTypeID = new ResourceID(aspect);
					// A parameter must not carry its own platform, because every aspect gets the
					// target's platform below.
					if (aspectTypeID.PlatformFromExtension != String.Empty)
					{
						context.ReportError(String.Format("aspect parameter contained platform : {0}", aspect));
						return false;
					}
					 
					// Each parameter is redirected to the entitytypeinfo resource for the target's
					// platform.
					aspectTypeID = aspectTypeID.ReplaceExtension("entitytypeinfo")
											   .ReplacePlatform(platformString);
					aspectIDs.Add(aspectTypeID);

					// LoadEntityType loads through the resource database, so a missing aspect may
					// fail inside the load rather than by returning null here.
					EntityType aspectType = LoadEntityType(aspectTypeID);
					if (aspectType == null)
					{
						context.ReportError("Unable to load type: " + aspectTypeID);
						return false;
					}
					aspectsTypes.Add(aspectType);
				}
				// A null result means no conflicts; otherwise its text is appended to the error.
				CompositeEntityContract.Conflicts conflicts = CompositeEntityContract.CheckForConflicts(aspectsTypes);
				if (conflicts != null)
				{
					context.ReportError ("conflicts found in aspect types : \n" + conflicts);
					return false;
				}

				// The target is created only after every aspect has loaded and passed the conflict
				// check, so an early failure writes no output.
				using (Stream resource = Singleton<ResourceDatabase>.Instance.CreateResource(targetID))
				{
					using (Stream stream = resource)
					{
						// The first loaded aspect, which follows parameter order, is the base and
						// is changed in place to hold the merged data.
						EntityType overlayType = aspectsTypes[0];
						for (int i = 1; i < aspectsTypes.Count; i++)
							AddAspectInfo(overlayType, aspectsTypes[i]);
						// Both IDs are built from all aspects in parameter order, and the
						// blueprint ID is given the entityblueprint extension.
						overlayType.RuntimeType = AspectUtil.CreateAspectResourceID(aspectsTypes.Select(et => et.RuntimeType.ReplaceExtension("entitytype")));
						overlayType.RuntimeBlueprint = AspectUtil.CreateAspectResourceID(aspectsTypes.Select(et => et.RuntimeBlueprint.ReplaceExtension("entitytype")), "entityblueprint");

						EntityType.Serialize (stream, overlayType);
					}
				}		
				// This is reached only after the merged type has been serialized without an
				// exception.
				Singleton<ResourceDatabase>.Instance.RegisterDynamicDependencies(aspectIDs);		// register dynamic dependencies
			}
			catch (ApplicationException exception)
			{
				 // Both handlers prefix the message with the source ID. Other exception types are
				 // not caught here and reach the caller.
				 context.ReportError(string.Format("{0} : {1}", sourceID, exception.Message));
				return false;
			}
			catch (IOException exception)
			{
				context.ReportError(string.Format("{0} : {1}", sourceID, exception.Message));
				return false;
			}

			return true;
		}

		/// <summary>
		/// Attribute overrides are merged, and the aspect's properties, supported types, input and
		/// output pins and exposed entity infos are appended in order; nothing here removes
		/// duplicates.
		/// </summary>
		void AddAspectInfo(EntityType entityType, EntityType aspect)
		{
			EntityType.MergeAttributeOverrides(entityType.AttributeOverrides, aspect.AttributeOverrides);

			foreach (PropertyInfo info in aspect.PropertyInfos)
			{
				entityType.PropertyInfos.Add(info);
			}

			foreach (string supportedType in aspect.SupportedTypes)
			{
                entityType.SupportedTypes.Add(supportedType);
			}

			foreach (PinInfo pinInfo in aspect.InputPinInfos)
			{
                entityType.InputPinInfos.Add(pinInfo);
			}

			foreach (PinInfo outputPinInfo in aspect.OutputPinInfos)
			{
				entityType.OutputPinInfos.Add(outputPinInfo);
			}

            foreach (ExposedEntityInfo info in aspect.ExposedEntityInfos)
            {
                entityType.ExposedEntityInfos.Add(info);
            }
		}

		/// <summary>
		/// The stream is disposed after deserializing, and an ApplicationException or IOException
		/// thrown while loading is caught in PackResource.
		/// </summary>
		EntityType LoadEntityType(ResourceID id)
		{
			using(Stream stream = Singleton<ResourceDatabase>.Instance.LoadResource(id))
			{
				return EntityType.Deserialize(stream);
			}
		}
	}
}
