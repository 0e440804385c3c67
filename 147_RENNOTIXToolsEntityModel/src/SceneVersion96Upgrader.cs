/*
 * Upgrades scene documents from version 95 to 96 by moving particle data off particle controller
 * composites. For each emitter entity, the controller named in its m_ParticleController property
 * gives up its m_ParticleRender property, which moves onto the emitter. For each modifier entity,
 * m_ParticleController is removed, and the modifier's ID is appended to the controller's
 * m_ParticleModifiers list, which is created when absent. FindSubNode performs every lookup by
 * linear scan, so resolving a controller searches the whole entity list once per emitter or
 * modifier.
 */
using System;
using System.Xml;
using RENNOTIX.Tools.G2Utility;
using System.Collections.Generic;

// Convert hitman resource data from old to new engine version
namespace RENNOTIX.Tools.EntityModel
{

    internal sealed class SceneVersion96Upgrader : SceneUpgrader
    {

        public readonly static uint thisVersion =   96;
        public readonly static uint prevVersion = SceneVersion96Upgrader.thisVersion - 1;

        public SceneVersion96Upgrader(SceneUpgrader successor)
            : base(successor)
        {
        }
       
        /// <summary>
        /// Returns the first node whose Name equals Name and whose AttrName attribute equals
        /// AttrValue, or null if none matches. XmlNode.Name is the qualified name, so the plain
        /// "Property" or "CompositeEntity" matches elements in the document's default namespace.
        /// </summary>
        private XmlNode FindSubNode(XmlNodeList Nodes, string Name, string AttrName, string AttrValue)
	    {
			foreach(XmlNode node in Nodes)
			{
				if(node.Name == Name && node.Attributes[AttrName] != null && node.Attributes[AttrName].Value == AttrValue)
					return node;
			}

			return null;
        }

        protected override uint OnUpgrade(XmlDocument doc, uint version)
        {
            // upgrade to 96
            if (version == prevVersion)
            {
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                nsmgr.AddNamespace("g2", doc.DocumentElement.Attributes["xmlns"].Value);
                // Kept so that newly created elements land in the same namespace as their
                // siblings.
                string xmlns = doc.DocumentElement.Attributes["xmlns"].Value;

                // Emitter types: an entity with one of these types receives its controller's
                // render property.
                G2Utility.Set<string> entityTemplates = new G2Utility.Set<string>();
                entityTemplates.Add("[modules:/runtime.render.moduleinfo?ZParticleEmitterBoxEntity.class].entitytype");
                entityTemplates.Add("[modules:/runtime.render.moduleinfo?ZParticleEmitterPointEntity.class].entitytype");
                entityTemplates.Add("[modules:/runtime.render.moduleinfo?ZParticleEmitterMeshEntity.class].entitytype");
                entityTemplates.Add("[modules:/runtime.render.moduleinfo?ZParticleEmitterSplineEntity.class].entitytype");
                
                // Modifier types: an entity with one of these types is registered in its
                // controller's modifier list.
                G2Utility.Set<string> modifierTemplates = new G2Utility.Set<string>();
                modifierTemplates.Add("[modules:/runtime.render.moduleinfo?ZParticleModifierAttractorEntity.class].entitytype");
                modifierTemplates.Add("[modules:/runtime.render.moduleinfo?ZParticleModifierBoidEntity.class].entitytype");
                modifierTemplates.Add("[modules:/runtime.render.moduleinfo?ZParticleModifierCollisionBoxEntity.class].entitytype");
                modifierTemplates.Add("[modules:/runtime.render.moduleinfo?ZParticleModifierCollisionDetectionEntity.class].entitytype");
                modifierTemplates.Add("[modules:/runtime.render.moduleinfo?ZParticleModifierCollisionPlaneEntity.class].entitytype");
                modifierTemplates.Add("[modules:/runtime.render.moduleinfo?ZParticleModifierCollisionSphereEntity.class].entitytype");
                modifierTemplates.Add("[modules:/runtime.render.moduleinfo?ZParticleModifierColorAlphaCurveEntityEntity.class].entitytype");
                modifierTemplates.Add("[modules:/runtime.render.moduleinfo?ZParticleModifierColorEntity.class].entitytype");
                modifierTemplates.Add("[modules:/runtime.render.moduleinfo?ZParticleModifierImpulseEntity.class].entitytype");
                modifierTemplates.Add("[modules:/runtime.render.moduleinfo?ZParticleModifierMotionEntity.class].entitytype");
                modifierTemplates.Add("[modules:/runtime.render.moduleinfo?ZParticleModifierRandomizeVelocityEntity.class].entitytype");
                modifierTemplates.Add("[modules:/runtime.render.moduleinfo?ZParticleModifierRotationEntity.class].entitytype");
                modifierTemplates.Add("[modules:/runtime.render.moduleinfo?ZParticleModifierRotationSpeedCurveEntity.class].entitytype");
                modifierTemplates.Add("[modules:/runtime.render.moduleinfo?ZParticleModifierSizeCurveEntity.class].entitytype");
                modifierTemplates.Add("[modules:/runtime.render.moduleinfo?ZParticleModifierSizeEntity.class].entitytype");
                modifierTemplates.Add("[modules:/runtime.render.moduleinfo?ZParticleModifierSpeedLimiterEntity.class].entitytype");
                modifierTemplates.Add("[modules:/runtime.render.moduleinfo?ZParticleModifierTileIndexEntity.class].entitytype");
                modifierTemplates.Add("[modules:/runtime.render.moduleinfo?ZParticleModifierUpVectorEntity.class].entitytype");

                XmlNodeList entityNodes = doc.SelectNodes("(//g2:CompositeEntity | //g2:Entity)", nsmgr);
                foreach(XmlNode entityNode in entityNodes)
                {
                    string typename = entityNode.Attributes["Type"].Value;
                    if(typename != null)
                    {
                        // Types in neither set are left alone.
                        if(entityTemplates.Contains(typename))
                        {
                            // Only direct children of the entity are searched.
                            XmlNode propertyNode = FindSubNode(entityNode.ChildNodes, "Property", "Name", "m_ParticleController");
                            if(propertyNode != null)
                            {
	                            string controllerId = propertyNode.InnerText;
	                            // Drops the last character of the reference before matching it
	                            // against a controller ID: text of length n keeps its first n-1
	                            // characters. Empty text makes Substring throw
	                            // ArgumentOutOfRangeException.
	                            controllerId = controllerId.Substring(0, controllerId.Length - 1);

	                            // All selected entities are searched, but only CompositeEntity
	                            // elements can qualify as the controller.
	                            XmlNode controllerNode = FindSubNode(entityNodes, "CompositeEntity", "ID", controllerId);
	                            if(controllerNode != null)
	                            {
		                            XmlNode renderNode = FindSubNode(controllerNode.ChildNodes, "Property", "Name", "m_ParticleRender");
		                            if(renderNode != null)
		                            {
			                            // Moved, not copied. If several emitters name the same
			                            // controller, only the first one processed gets the render
			                            // property.
			                            renderNode = controllerNode.RemoveChild(renderNode);
			                            entityNode.AppendChild(renderNode);
		                            }
	                            }
                            }

                        }
                        else if(modifierTemplates.Contains(typename))
                        {
                            // The modifier must carry an ID attribute; that value is what goes
                            // into the controller's list.
                            string entityId = entityNode.Attributes["ID"].Value;
                            XmlNode propertyNode = FindSubNode(entityNode.ChildNodes, "Property", "Name", "m_ParticleController");

                            if(propertyNode != null)
                            {
	                            // Removed before the controller is looked up, so the property is
	                            // gone even when no controller with that ID exists.
	                            entityNode.RemoveChild(propertyNode);

	                            string controllerId = propertyNode.InnerText;
	                            // The reference is trimmed by its last character in the same way
	                            // as for emitters.
	                            XmlNode controllerNode = FindSubNode(entityNodes, "CompositeEntity", "ID", controllerId.Substring(0, controllerId.Length - 1));
	                            if(controllerNode != null)
	                            {
		                            // An earlier modifier in this same pass may already have
		                            // created the list on this controller.
		                            XmlNode modifiersNode = FindSubNode(controllerNode.ChildNodes, "Property", "Name", "m_ParticleModifiers");
		                            if(modifiersNode == null)
		                            {
			                            // Created in the document's namespace so it sits alongside
			                            // the controller's other properties. Type is appended
			                            // before Name, which fixes their order in the written XML.
			                            modifiersNode = doc.CreateNode(XmlNodeType.Element, "Property", xmlns);
			                            XmlAttribute name = doc.CreateAttribute("Name");
			                            name.Value = "m_ParticleModifiers";
			                            XmlAttribute type = doc.CreateAttribute("Type");
			                            type.Value = "System.Collections.Generic.List`1[RENNOTIX.Tools.EntityModel.EntityReference]";
			                            modifiersNode.Attributes.Append(type);
			                            modifiersNode.Attributes.Append(name);
			                            controllerNode.AppendChild(modifiersNode);
		                            }

		                            // Entries are appended in the document order of the modifiers.
		                            // An existing list {7/} plus ID 42 becomes {7/};{42/}.
		                            string list = modifiersNode.InnerText;
		                            if(EnumerableUtil.IsEmpty(list.Trim()))
		                            {
			                            // The doubled braces are format escapes, so entity ID 42
			                            // gives {42/}. This branch runs when the list is empty
			                            // once trimmed.
			                            modifiersNode.InnerText = string.Format("{{{0}/}}", entityId);
		                            }
		                            else
			                            modifiersNode.InnerText = string.Format("{1};{{{0}/}}", entityId, list);
	                            }
                            }
                        }
                    }
                }
                // Returns 96 even when no particle entity was found.
                return thisVersion;
            }

            return version;
        }
    }

}
