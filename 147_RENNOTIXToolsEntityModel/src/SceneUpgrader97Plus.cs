/*
 * Upgrades a scene XML document in version steps from 96 up to 99, with each upgrader rewriting
 * the document only when the incoming version equals its prevVersion and otherwise passing the
 * version through unchanged. Each step returns its own version, which is the next step's
 * prevVersion. Version 97 remaps entity type strings, 98 turns headerlib resource IDs into
 * entitytemplate ones, and 99 moves one composite entity type to another module. Every query binds
 * the g2 prefix to the root element's xmlns value.
 */
using System.Xml;
using System.Collections.Generic;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;

using RENNOTIX.Tools.EntityModel.ToFromXML;

namespace RENNOTIX.Tools.EntityModel {
	internal sealed class SceneVersion97Upgrader : SceneUpgrader {

		/// <summary>
		/// Old-to-new entity type map, built once in the constructor and reused for every Entity
		/// and CompositeEntity node the upgrade visits.
		/// </summary>
		private SceneUpgraderUtil_EntityTypePartial m_entityTypeUpgraderPartial;
			
		public static readonly uint thisVersion = 97;
		/// <summary>
		/// Evaluates to 96.
		/// </summary>
		public static readonly uint prevVersion = thisVersion - 1;
		public SceneVersion97Upgrader(SceneUpgrader successor) : base(successor) {
			var replacementMap = new Dictionary<string, string>();
			replacementMap[ "[modules:/hitman5.moduleinfo?zcontentkit2spawner.class].entitytype" ] = "[modules:/game.item.moduleinfo?zitemspawner.class].entitytype";
			replacementMap[ "[modules:/hitman5.moduleinfo?zcontentdescriptor.class].entitytype" ] = "[modules:/game.contentkit.moduleinfo?zcontentdescriptor.class].entitytype";
			replacementMap[ "[modules:/hitman5.moduleinfo?ztokenidentity.class].entitytype" ] = "[modules:/game.utils.moduleinfo?ztokenidentity.class].entitytype"; 

			m_entityTypeUpgraderPartial = new SceneUpgraderUtil_EntityTypePartial(replacementMap);
		}

		protected override uint OnUpgrade(XmlDocument doc, uint version) {
			if(version == prevVersion) {
				XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
				// XPath cannot match unprefixed names in a default namespace, so the root's xmlns
				// is bound to g2; the root must carry an xmlns attribute or .Value throws.
				nsmgr.AddNamespace("g2", doc.DocumentElement.Attributes["xmlns"].Value);

				XmlNodeList entityNodes = doc.SelectNodes("(//g2:CompositeEntity | //g2:Entity)", nsmgr);

				foreach( XmlNode entityNode in entityNodes ) {
					m_entityTypeUpgraderPartial.TryUpgrade( entityNode );
				}

				// Returning 97 equals SceneVersion98Upgrader.prevVersion, so that step applies
				// next.
				return thisVersion;
			} else {
				// Any other version is returned untouched and the document is not modified.
				return version;
			}
		}
	}
	internal sealed class SceneVersion98Upgrader : SceneUpgrader {
		public static readonly uint thisVersion = 98;
		public static readonly uint prevVersion = thisVersion - 1;

		public SceneVersion98Upgrader(SceneUpgrader successor) : base(successor) { }

		protected override uint OnUpgrade(XmlDocument doc, uint version) {
			if(version == prevVersion) {
				XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
				nsmgr.AddNamespace("g2", doc.DocumentElement.Attributes["xmlns"].Value);

				XmlNodeList nodes = doc.SelectNodes("//g2:Property[ @Type='RENNOTIX.Tools.G2Utility.ResourceID' ]", nsmgr);

				G2Debug.Assert( nodes != null );
				foreach( XmlNode node in nodes ) {
					var text = node.InnerText;
					// Empty or missing property text is left as is rather than parsed.
					if( !string.IsNullOrEmpty( text ) ) {
						ResourceID resid = text.AsResourceID();
						// The extension test ignores case, so "HEADERLIB" also matches, and only
						// the extension of the resource ID is replaced.
						if( resid.PlatformNeutralExtension.Equals( "headerlib", System.StringComparison.OrdinalIgnoreCase ) ) {
							var converted = resid.ReplacePlatformNeutralExtension( "entitytemplate" );
							node.InnerText = converted.ToString();
						}
					}
				}

				return thisVersion;
			} else {
				return version;
			}
		}
	}
	internal sealed class SceneVersion99Upgrader : SceneUpgrader {

		public static readonly uint thisVersion = 99;
		public static readonly uint prevVersion = thisVersion - 1;

		public SceneVersion99Upgrader(SceneUpgrader successor) : base(successor) { }

		protected override uint OnUpgrade(XmlDocument doc, uint version) {
			// move the ZPFBoxEntity entity type from the gameentities module to the pathfinder module
			if( version == prevVersion ) {
				XmlNamespaceManager nsmgr = new XmlNamespaceManager( doc.NameTable );
				nsmgr.AddNamespace( "g2", doc.DocumentElement.Attributes[ "xmlns" ].Value );

				// Only CompositeEntity elements whose Type matches this exact string are selected;
				// plain Entity elements are not rewritten.
				XmlNodeList nodes = doc.SelectNodes( "//g2:CompositeEntity[ @Type='[modules:/runtime.gameentities.moduleinfo?ZPFBoxEntity.class].entitytype' ]", nsmgr );

				foreach( XmlNode node in nodes ) {
					node.Attributes[ "Type" ].InnerText = "[modules:/runtime.pathfinder.moduleinfo?ZPFBoxEntity.class].entitytype";
				}

				return thisVersion;
			} else {
				return version;
			}
		}
	}

	/// <summary>
	/// Changes only the version number. For example, prevVersion 99 and thisVersion 100 turn 99
	/// into 100 and leave other versions as they are.
	/// </summary>
	class SimpleSceneVersionUpgrader : SceneUpgrader
	{
		private readonly uint thisVersion, prevVersion;
		public SimpleSceneVersionUpgrader( SceneUpgrader successor, uint prevVersion_, uint thisVersion_ ) : base( successor )
		{
			prevVersion = prevVersion_;
			thisVersion = thisVersion_;
		}

		protected override uint OnUpgrade( XmlDocument doc, uint version )
		{
			if (version == prevVersion)
				return thisVersion;
			return version;
		}
	}
}
