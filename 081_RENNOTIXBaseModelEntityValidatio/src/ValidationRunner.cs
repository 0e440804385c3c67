/*
 * Runs a set of validation rules over one scene and collects the fixes that failing rules offer.
 * IsValid builds a fresh TypeAccess preloaded with the scene's used type resources and clears
 * earlier fixes. It then runs every scene rule once and every entity rule on each entity in the
 * recursive entity list. ApplyFixes works on the fixes from the last IsValid call, so it must
 * follow one.
 */
using System.Linq;
using System.Collections.Generic;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Base.Model.EntityValidation
{
	public sealed class ValidationRunner
	{
		private readonly EntitySceneData entitySceneData;
		private readonly ResourceID sceneResourceID;
		private readonly IEnumerable<IValidationRule> rules;
		private readonly GetEntityTypesDelegate getEntityTypes;
		private readonly DynamicType.TypeGetter getDynamicType;

		private readonly List<IFix> fixes = new List<IFix>();

		public ValidationRunner(EntitySceneData entitySceneData, ResourceID sceneResourceID, IEnumerable<IValidationRule> rules, GetEntityTypesDelegate getEntityTypes, DynamicType.TypeGetter getDynamicType)
		{
			this.entitySceneData = entitySceneData;
			this.sceneResourceID = sceneResourceID;
			this.rules = rules;
			this.getEntityTypes = getEntityTypes;
			this.getDynamicType = getDynamicType;
		}

		/// <summary>
		/// Only the collected fixes that need configuration, exposed so a caller can set them up
		/// before ApplyFixes.
		/// </summary>
		public IEnumerable<IInteractiveFix> InteractiveFixes
		{
			get { return fixes.OfType<IInteractiveFix>(); }
		}

		public bool IsValid(IErrorMessageContext context)
		{
			bool canFix;
			return IsValid(context, out canFix);
		}

		public bool IsValid(IErrorMessageContext context, out bool canFix)
		{
			var typeAccess = new TypeAccess(entitySceneData.CollectUsedTypeResources(), getEntityTypes, getDynamicType, context);

			fixes.Clear();

			bool ok = true;
			// canFix stays true only if each failing rule supplied a fix; a single failure without
			// a fix makes it false.
			canFix = true;

			IFix fix;

			foreach (var rule in rules.OfType<ISceneValidationRule>())
			{
				if (!rule.IsValid(entitySceneData, sceneResourceID, typeAccess, context, out fix))
				{
					ok = false;

					if (fix != null)
						fixes.Add(fix);
					else
						canFix = false;
				}
			}

			foreach (var entityData in entitySceneData.AllEntitiesRecursive)
			{
				foreach (var rule in rules.OfType<IEntityValidationRule>())
				{
					if (!rule.IsValid(entityData, typeAccess, context, out fix))
					{
						ok = false;

						if (fix != null)
							fixes.Add(fix);
						else
							canFix = false;
					}
				}
			}


			return ok;
		}


		public bool ApplyFixes(IEntityCommands entityCommands, IErrorMessageContext context)
		{
			// Fixes run in collection order, with scene-rule fixes first; a failed or unconfigured
			// interactive fix stops the loop and leaves earlier fixes applied.
			foreach (IFix fix in fixes)
			{
				var configFix = fix as IInteractiveFix;
				if (configFix != null && !configFix.IsConfigured)
				{
					context.ReportError(Severity.Warning, fix.GetType().Name.AsOrigin(), "Interactive fix has not been correctly configured.");
					return false;
				}

				if (!fix.Apply(entityCommands, context))
					return false;
			}

			return true;
		}
	}

}
