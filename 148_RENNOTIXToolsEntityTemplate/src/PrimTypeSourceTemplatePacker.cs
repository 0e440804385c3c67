/*
 * Turns a prim resource into an entity template scene. It reads two flag words from the header of
 * the prim's derived collision resource, or its cloth resource, and picks one of a fixed set of
 * template scenes from them. It deserializes that scene and points named entities in it at
 * resources derived from the prim. PackResource then marks the scene's first root entity with a
 * blueprint override, writes the scene as XML to the target and registers every resource it
 * touched as a dynamic dependency. Template choice and property setting branch in the same order,
 * so each entity name looked up exists in the chosen template.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.EntityModel.Serialization;
using RENNOTIX.Tools.EntityModel.ToFromXML;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Tools.EntityTemplate
{
	public class PrimTypeSourceTemplatePacker : IResourcePacker
	{
		/// <summary>
		/// Flags are worked out once from the raw header words and then drive both template choice
		/// and property setting.
		/// </summary>
		struct PackTemplateFlags
		{
			public bool m_bBackwardsCompatible;
			public bool m_bStaticCollision;
			public bool m_bRigidBody;
			public bool m_bShatter;
			public bool m_bKinematicLinkedValid;
			public bool m_bLinked;

			public PackTemplateFlags(uint nObjectFlags, uint nCollisionFlags, bool bLinked)
			{
				// When the object flags equal 0x7FFFFFFF, collision bits decide the kind;
				// otherwise exact object flag values do. Example: object 0x7FFFFFFF with collision
				// 0x3 sets both static (0x3 & 0x2) and rigid (0x3 & 0x5). Shatter and kinematic
				// need exact object values.
				m_bBackwardsCompatible = (nObjectFlags == 0x7FFFFFFF);
				m_bStaticCollision = m_bBackwardsCompatible ? ((nCollisionFlags & 0x2) != 0) : (nObjectFlags == 0x1);
				m_bRigidBody = m_bBackwardsCompatible ? ((nCollisionFlags & 0x5) != 0) : (nObjectFlags == 0x2);
				m_bShatter = (nObjectFlags == 0x10);
				m_bKinematicLinkedValid = (nObjectFlags == 0x20) && ((nCollisionFlags & 0x40) != 0);
				m_bLinked = bLinked;
			}
		}
		
		/// <summary>
		/// Reverses byte order: 0x11223344 becomes 0x11 | 0x2200 | 0x330000 | 0x44000000 =
		/// 0x44332211.
		/// </summary>
		static UInt32 SwapEndian(UInt32 a)
		{
			UInt32 totalbits = (a >> 0x18) & 0xff;
			totalbits |= (a >>0x8) & 0xff00;
			totalbits |= (a <<0x8) & 0xff0000;
			totalbits |= (a <<0x18) & 0xff000000;
			return totalbits;
		}
		
		/// <summary>
		/// Reads the collision and object flag words from the resource derived as platform plus
		/// restype, for example platform + "_coll".
		/// </summary>
		static void GetBitFlags(ResourceID source, out uint nCollisionFlags, out uint nObjectFlags, string platform, bool bLittleEndian, string restype, Set<ResourceID> dynamicDependencies )
		{
			ResourceID prim_coll_id = source.CreateDerivedResourceID(platform + restype);
			// Recorded before loading, so the dependency is registered even when the resource is
			// missing.
			dynamicDependencies.Add(prim_coll_id);
			using (Stream prim_stream = Singleton<ResourceDatabase>.Instance.LoadResource(prim_coll_id, 100))
			{
				if (null != prim_stream)
				{
					// PrimHeader only:
					ResourceHeader header = new ResourceHeader( prim_stream, bLittleEndian, null );
					
					// 00 PrimHeader:: UInt32 nCollisionFlags
					// 04 PrimHeader:: UInt32 nObjectFlags
	
					// Read .prim header flags...
					byte[] bitflags8 = new byte[8];
					// The eight flag bytes are read from the same stream after the ResourceHeader
					// is constructed on it.
					StreamUtil.ReadAll(prim_stream, bitflags8, 8);
	
					// BitConverter uses the host's byte order, so for big-endian data the words
					// are swapped below.
					nCollisionFlags = BitConverter.ToUInt32(bitflags8, 0);
					nObjectFlags = BitConverter.ToUInt32(bitflags8, 4);
				}
				else
				{
					// A missing resource yields zero for both words, and swapping zero leaves it
					// zero.
					nObjectFlags = nCollisionFlags = 0;
				}
			}
			if (!bLittleEndian)
			{
				nCollisionFlags = SwapEndian(nCollisionFlags);
				nObjectFlags = SwapEndian(nObjectFlags);
			}
        }

        public static EntitySceneData CreatePrimEntityScene(ResourceID casedSource, string platform, bool bLittleEndian, Set<ResourceID> dynamicDependencies, out ResourceID templateResourceID)
        {
			// Lower-cased so derived resource IDs and the extension test below compare against
			// lower-case text.
			ResourceID source = new ResourceID(casedSource.ToString().ToLower());
				
			uint nObjectFlags, nCollisionFlags;
			GetBitFlags(source, out nCollisionFlags, out nObjectFlags, platform, bLittleEndian, "_coll", dynamicDependencies);

			// Nonzero object flags below 0x7FFFFFFF with no collision flags trigger a retry on the
			// "_cloth" resource. If that also gives object flags without collision flags, packing
			// fails. If the cloth resource is missing, both words become zero and packing goes on
			// with the no-collision template.
			if ((nObjectFlags != 0) && (nObjectFlags < 0x7FFFFFFF) && (nCollisionFlags == 0))
			{
				GetBitFlags(source, out nCollisionFlags, out nObjectFlags, platform, bLittleEndian, "_cloth", dynamicDependencies);

				if ((nObjectFlags != 0) && (nCollisionFlags == 0))
				{
					throw new ApplicationException(string.Format("Could neither load {0} nor {1}", source.CreateDerivedResourceID(platform + "_coll"), source.CreateDerivedResourceID(platform + "_cloth")));
				}
			}

			// Only the "linkedprim" extension selects the linked templates.
			bool bLinked = (source.Extension == "linkedprim");

			PackTemplateFlags validFlags = new PackTemplateFlags(nObjectFlags, nCollisionFlags, bLinked);

			templateResourceID = CreateTemplateResource(validFlags);

			EntitySceneData scene = null;
			try
			{
				// The template is added as a dependency before deserializing, so it is recorded
				// even if deserialization throws.
				dynamicDependencies.Add(templateResourceID);

				HashSet<ResourceID> entitySceneReturnedDependencies = new HashSet<ResourceID>();

                scene = EntityModelSerialization.DeserializeScene(templateResourceID, entitySceneReturnedDependencies);

                dynamicDependencies.AddRange(entitySceneReturnedDependencies);
			}
			catch (System.Runtime.Serialization.SerializationException exception)
			{
				// Rethrown with the template ID in the message and the original exception as inner
				// exception.
				throw new System.Runtime.Serialization.SerializationException(string.Format("Invalid scene: {0}", templateResourceID), exception);
			}

			SetProperty_DerivedResource(ref scene, ref source, validFlags);

			return scene;
        }

		/// <summary>
		/// Linked prims choose, in priority order, shatter, kinematic, rigid body, then no
		/// collision. Other prims choose static collision, rigid body, then no collision, and
		/// ignore the shatter and kinematic flags. When both static and rigid flags are set, static
		/// wins.
		/// </summary>
		private static ResourceID CreateTemplateResource(PackTemplateFlags validFlags)
		{
            ResourceID templateResourceID = null;
            if (validFlags.m_bLinked)
            {
				if( validFlags.m_bShatter )
				{
                	templateResourceID = new ResourceID("assembly:/Templates/LinkedTemplateShatter.template");
					return templateResourceID;
				}
				if( validFlags.m_bKinematicLinkedValid )
				{
					templateResourceID = new ResourceID("assembly:/Templates/LinkedTemplateKinematic.template");
					return templateResourceID;
				}
				if( validFlags.m_bRigidBody )
				{
					templateResourceID = new ResourceID("assembly:/Templates/LinkedTemplateDynamic.template");
					return templateResourceID;
				}

                templateResourceID = new ResourceID("assembly:/Templates/LinkedTemplateNoColl.template");
				return templateResourceID;
            }
    
            if (validFlags.m_bStaticCollision)
            {
                templateResourceID = new ResourceID("assembly:/Templates/GeometryTemplateStaticColl.template");
				return templateResourceID;
            }

            if (validFlags.m_bRigidBody)
            {
				templateResourceID = new ResourceID("assembly:/Templates/GeometryTemplateRigidBody.template");
				return templateResourceID;
            }

            templateResourceID = new ResourceID("assembly:/Templates/GeometryTemplateNoColl.template");
			return templateResourceID;
		}

		/// <summary>
		/// Entity names must exist in the template picked by CreateTemplateResource; the branch
		/// order here matches that method.
		/// </summary>
		private static void SetProperty_DerivedResource(ref EntitySceneData scene, ref ResourceID source, PackTemplateFlags validFlags)
		{
			EntityData entityLinked;
			EntityData entityShatter;
			EntityData entityKinematicLinkedValid;
			EntityData entityGeomStaticColl;
			EntityData entityGeomRigidBody;
			EntityData entityGeom;

            if (validFlags.m_bLinked)
            {
                entityLinked = scene.FindEntityByName("LinkedEntity01");
                {
                    // Every linked template gets the linkedprim resource, whatever else is set
                    // below.
                    entityLinked.SetPropertyValue("m_ResourceID", source.CreateDerivedResourceID("linkedprim"));
                }

				if( validFlags.m_bShatter )
				{
                	entityShatter = scene.FindEntityByName("ShatterSystem01");
                	entityShatter.SetPropertyValue("m_ShatterResourceID", source.CreateDerivedResourceID("coll"));
                	return;
				}

				if( validFlags.m_bKinematicLinkedValid )
				{
                	entityKinematicLinkedValid = scene.FindEntityByName("KinematicLinkedPhysicsEntity01");
                	entityKinematicLinkedValid.SetPropertyValue("m_pCollisionResource", source.CreateDerivedResourceID("coll"));
                	return;
				}

                if( validFlags.m_bRigidBody )
                {
                    // The linked rigid-body case puts the collision resource on the same
                    // LinkedEntity01 entity.
                    entityLinked.SetPropertyValue("m_CollisionResourceID", source.CreateDerivedResourceID("coll"));
                }
                return;
            }
    
            if (validFlags.m_bStaticCollision)
            {
                entityGeomStaticColl = scene.FindEntityByName("GeomEntity01");
                entityGeomStaticColl.SetPropertyValue("m_ResourceID", source.CreateDerivedResourceID("prim"));
                entityGeomStaticColl.SetPropertyValue("m_CollisionResourceID", source.CreateDerivedResourceID("coll"));
                return;
            }

            // Sets the same two properties as the static branch; only the chosen template differs.
            if (validFlags.m_bRigidBody)
            {
                entityGeomRigidBody = scene.FindEntityByName("GeomEntity01");
                entityGeomRigidBody.SetPropertyValue("m_ResourceID", source.CreateDerivedResourceID("prim"));
                entityGeomRigidBody.SetPropertyValue("m_CollisionResourceID", source.CreateDerivedResourceID("coll"));
                return;
            }

            entityGeom = scene.FindEntityByName("GeomEntity01");
            entityGeom.SetPropertyValue("m_ResourceID", source.CreateDerivedResourceID("prim"));
		}

		/// <summary>
		/// Returns true whenever it finishes; any failure surfaces as an exception from scene
		/// creation or writing.
		/// </summary>
		public bool PackResource(IResourcePackerContext context, ResourceID source, ResourceID target, Dictionary<string, string> options)
		{
			// Scoped to the target for all resource loads and writes inside this block.
			using (var derived = new ResourceDatabase.PerThreadAncestorRegistrar(target))
			{
				// Little-endian is assumed unless the "bigendian" option is present.
				bool bLittleEndian = !options.ContainsKey("bigendian");
				string platform = target.PlatformFromExtension;
				Set<ResourceID> dynamicDependencies = new Set<ResourceID>();

				ResourceID templateResourceID;
				EntitySceneData scene = CreatePrimEntityScene(source, platform, bLittleEndian, dynamicDependencies, out templateResourceID);

				// Add blueprint override so this scene becomes an entitytemplate
				EntityData root = scene.Children.First();
				// Example: for the no-collision template and a root named Geom this gives
				// "assembly:/Templates/GeometryTemplateNoColl.template?/Geom.entitytemplate", from
				// which the platform's entityblueprint ID is derived.
				ResourceID templateEntityID = new ResourceID(templateResourceID.ToString() + "?/" + root.Name + ".entitytemplate");
				ResourceID blueprintOverride = templateEntityID.CreateDerivedResourceID("entityblueprint", "", platform);

				root.AttributeOverrides.Add("BLUEPRINT_OVERRIDE", blueprintOverride.ToString());

				using (Stream targetStream = Singleton<ResourceDatabase>.Instance.CreateResource(target))
				{
					EntityDataXMLWriter writer = new EntityDataXMLWriter();
					// Every entity of the scene, at any depth, is written.
					writer.WriteEntities(scene.AllEntitiesRecursive);
					writer.Save(targetStream);
					targetStream.Flush();
				}
				
				// Registered after the target is written, still inside the registrar scope.
				Singleton<ResourceDatabase>.Instance.RegisterDynamicDependencies(dynamicDependencies);
			}
		
			return true;
		}
	}
}
