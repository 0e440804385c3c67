using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.G2Utility;
using G2 = RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Editor.Model {
    public static class HelpTopicUtils {
        /// <summary>
        /// Caps the type-derived topics. The constant "Aspect" and "Template" topics are appended
        /// after this limit and are not counted in it.
        /// </summary>
        private const int MAX_HELP_TOPICS_FROM_ENTITY_TYPES = 10;

        /// <summary>
        /// Returns an IEnumerable of HelpTopic instances that should be used to get help for
        /// a collection of entities. This method exists as a single source of truth for determining
        /// what help topics we want to use for a collection of entities.
        /// </summary>
        /// <param name="entities">The collection of entities we are interested in determining help topics for</param>
        /// <returns>The help topics to provide for given entities</returns>
        public static IEnumerable<G2.WikiHelp.HelpTopic> GetHelpTopicsForEntities(IEnumerable<Entity> entities) {
            // We need the resource ID of each entity, but we don't want duplicates.
            var distinctEntityResources = entities.Select(entity => entity.TypeResource).Distinct();

            // Help topics with constant names, added when at least one entity of a special kind is present.
            IEnumerable<G2.WikiHelp.HelpTopic> constantHelpTopics = new G2.WikiHelp.HelpTopic[] {};

            // Aspects are a special case, we want to show Aspect instead of /Assembly/Entities/Gameplay/CAspect_.entitytype.
            // Additionally, when we encounter an aspect, we want to consider all the aspect's interfaces. This logic
            // will find help topics for classes that will appear later if we also pass an aspect.
            if (distinctEntityResources.Any(entityResourceType => AspectUtil.IsAspectTypeResource(entityResourceType))) {
                // Checked before the aspect expansion below, which replaces the raw aspect type
                // resources.
                constantHelpTopics = constantHelpTopics.Concat(new G2.WikiHelp.HelpTopic("Aspect"));
            }

            // Expand the distinct entity types to also include all aspect implemented classes.
            distinctEntityResources = distinctEntityResources.SelectMany(entityResourceType => AspectUtil.GetTypeList(entityResourceType, false)).Distinct();

            // Templates are a special case; they are recognized by the extension of their source resource.
            if (distinctEntityResources.Any(
                entityResourceType => entityResourceType.SourceResourceID != null && entityResourceType.SourceResourceID.Extension == "entitytemplate")
                ) {
                // Checked after the expansion, so template types reached through aspects also add
                // this topic.
                constantHelpTopics = constantHelpTopics.Concat(new G2.WikiHelp.HelpTopic("Template"));
            }

            // The final list of help topics is the constant help topics plus whatever specific help topics we want.
            return distinctEntityResources.Take(MAX_HELP_TOPICS_FROM_ENTITY_TYPES)
                .Select(resource => new G2.WikiHelp.HelpTopic(GetEntityWikiName(EntityNaming.GetCachedEntityName(resource))))
                .Distinct()
                .Concat(constantHelpTopics);
		}

		/// <summary>
		/// Trailing underscores are removed first, so "CTransformAspect_" becomes
		/// "CTransformAspect". A generic is cut at '&lt;', so "ZObjectRef&lt;CTransformAspect&gt;"
		/// becomes "ZObjectRef".
		/// </summary>
		public static string GetEntityWikiName(string initialName) {
			initialName = initialName.TrimEnd('_');

			var pos = initialName.IndexOf('<');
			if(pos != -1) { // named generics (e.g. ZObjectRef<CTransformAspect>
				return initialName.Substring(0, pos);
			}

			// A suffix after the last underscore is dropped only if it is a listed primitive name,
			// compared case-insensitively. For example, "Value_float" becomes "Value".
			pos = initialName.LastIndexOf('_');
			if(pos != -1) { // engine typenames (e.g. CTransformAspect_)
				var typename = initialName.Substring(pos + 1, initialName.Length - (pos + 1));
				if(typenamesToRemove.Contains(typename))
					return initialName.Substring(0, pos);
			}

			return initialName;
		}

		private static HashSet<string> typenamesToRemove = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
			"bool", "entity", "float", "float32", "int", "int32", "string", "scolorrgb", "scolorrgba", "svector2", "svector3", "svector4", "smatrix43", "transform", "variant", "void", "zstring"
		};
	}
    }
