/*
 * Moves scenes from version 99 to 100 by passing the Type of every Entity and CompositeEntity
 * element through a one-entry conversion table. Documents at any other version come back
 * unchanged.
 */
using System.Collections.Generic;
using System.Xml;
using RENNOTIX.Tools.EntityModel;

namespace RENNOTIX.Tools.EntityModel
{
	/// /brick
	/// Adding entitytype to type of bricks
    /// ECR 15951
	internal sealed class SceneVersion100Upgrader : SceneUpgrader
	{
		public SceneVersion100Upgrader ( SceneUpgrader successor )
			: base ( successor )
		{
            // SceneUpgraderUtil_EntityType lowers this key, so any casing of it in a Type
            // attribute matches.
            var entityTypes = new Dictionary<string, string>
            {
                {"$Brick", "[modules:/runtime.entity.moduleinfo?zbrickentity.class].entitytype"},
            };
            m_entityTypeUpgrader = new SceneUpgraderUtil_EntityType(entityTypes);
		}

		public static readonly uint thisVersion = 100;
		public static readonly uint prevVersion = 99;

		protected override uint OnUpgrade ( XmlDocument doc, uint version )
		{
			if ( version == prevVersion )
			{
				XmlNamespaceManager nsm = new XmlNamespaceManager ( doc.NameTable );
				// Binds g2 to the root's default namespace so XPath reaches elements in it. A root
				// without an xmlns attribute throws.
				nsm.AddNamespace ( "g2", doc.DocumentElement.Attributes [ "xmlns" ].Value );
				XmlNodeList nodes = doc.SelectNodes ( "(//g2:CompositeEntity | //g2:Entity)",
                                                      nsm );
				foreach ( XmlNode node in nodes )
				{
					m_entityTypeUpgrader.TryUpgrade ( node );
				}
				// The version becomes 100 even when no node matched.
				return thisVersion;
			}
			return version;
		}

        private SceneUpgraderUtil_EntityType m_entityTypeUpgrader;
 	}
}
