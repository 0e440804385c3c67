/*
 * Declares two flag sets stored as uint, one for object entity kinds and one for collision pack
 * kinds; each named kind other than the void and catch-all values is a single bit, so kinds can be
 * combined with bitwise OR.
 */
namespace RENNOTIX.Tools.EntityTemplate
{
	public enum EObjectEntity : uint
	{
		EOBJECTENTITY_VOID               = 0,
		EOBJECTENTITY_STATICCOLLISION    = (1 << 0),
		EOBJECTENTITY_RIGIDBODY          = (1 << 1),
		EOBJECTENTITY_PRESSURESOFTBODY   = (1 << 3),
		EOBJECTENTITY_SHATTER            = (1 << 4),
		EOBJECTENTITY_KINEMATIC_LINKED   = (1 << 5),
		
		/// <summary>
		/// 0x7FFFFFFF sets bits 0 through 30, so it includes every single-bit member above.
		/// </summary>
		EOBJECTENTITY_BACKWARDSCOMPATIBLE = 0x7FFFFFFF
	}
	
	public enum ECollisionPack : uint
	{
		ECOLLISIONPACK_VOID              = 0,
		ECOLLISIONPACK_CONVEXMESH        = (1 << 0),
		ECOLLISIONPACK_TRIMESH           = (1 << 1),
		ECOLLISIONPACK_PRIMITIVE         = (1 << 2),
		ECOLLISIONPACK_BONEPRIMITIVE     = (1 << 4),
		ECOLLISIONPACK_KINEMATIC_BONEPRIMITIVE = (1 << 6),
		/// <summary>
		/// ALL sets bits 1 through 30 and so leaves out bit 0 (CONVEXMESH); AUTO differs from ALL
		/// only in that bit.
		/// </summary>
		ECOLLISIONPACK_ALL               = 0x7ffffffe,
		ECOLLISIONPACK_AUTO              = 0x7fffffff
	}
}
