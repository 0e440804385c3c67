using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.Budgets
{
	/// <summary>
	/// The numeric values are spaced apart, leaving gaps between them. Entries without a
	/// RuntimeResourceOwner attribute, or marked Obsolete, get no owner entry in the factory.
	/// </summary>
	public enum RuntimeResourceOwnerID
	{
		[RuntimeResourceOwner("Animation Art", "Animations")]
		ArtAnimations = 10,
		[RuntimeResourceOwner("Character Art", "Characters")]
		ArtCharacters = 20,
		[RuntimeResourceOwner("Environment Art", "Environments")]
		ArtEnvironment = 30,
		[RuntimeResourceOwner("Interactive Object Art", "Objects")]
		ArtInteractiveObjects = 40,
		[RuntimeResourceOwner("Physics Resource", "Physics")]
		Physics = 50,
		[RuntimeResourceOwner("Level Design", "LevelDesign")]
		LevelDesign = 60,
		[RuntimeResourceOwner("Writing", "Writing")]
		Writing = 70,
		[RuntimeResourceOwner("User Interface", "UI")]
		GraphicalUserInterface = 80,
		[RuntimeResourceOwner("Lighting", "Lighting")]
		Lighting = 90,
		[RuntimeResourceOwner("Visual Effects", "VFX")]
		VisualEffects = 100,
		[RuntimeResourceOwner("Sound Effects", "SFX")]
		SoundEffects = 110,
		[RuntimeResourceOwner("Entity System", "Entities")]
		EntitySystem = 150,
		[RuntimeResourceOwner("Shaders", "Shaders")]
		Shaders = 160,
		[RuntimeResourceOwner("Graphic System", "Graphics")]
		GraphicSystem = 170,
		[RuntimeResourceOwner("Tools Code", "ToolsCode")]
		CodeTools = 220,

		/// <summary>
		/// GetOwnerID returns this ID for empty or unmatched resources, so it must keep its
		/// attribute to stay resolvable.
		/// </summary>
		[RuntimeResourceOwner("Unknown", "Unknown")]
		Other = 255
	}
}
