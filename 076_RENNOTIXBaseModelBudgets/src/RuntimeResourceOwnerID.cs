/*
 * Lists the owner categories that resources can be assigned to. Every member carries a display
 * name and a short name, which the factory reads when registering owners. The ownership XML refers
 * to members by name. Values are grouped in tens, with sub-categories placed beside their parent
 * group.
 */
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.Budgets
{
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
		[RuntimeResourceOwner("Core", "Core")]
		Core = 230,
		/// <summary>
		/// Sub-categories take values next to their parent (21 and 22 beside 20, 31 and 32 beside
		/// 30, and so on), so declaration order does not affect the numbers.
		/// </summary>
		[RuntimeResourceOwner("Character Art 2D", "CharacterArt2D")]
		CharacterArt2D = 21,
		[RuntimeResourceOwner("Character Art 3D", "CharacterArt3D")]
		CharacterArt3D = 22,
		[RuntimeResourceOwner("Environment Art 2D", "EnvironmentArt2D")]
		EnvironmentArt2D = 31,
		[RuntimeResourceOwner("Environment Art 3D", "EnvironmentArt3D")]
		EnvironmentArt3D = 32,
		[RuntimeResourceOwner("Weapons 2D", "Weapons2D")]
		Weapons2D = 41,
		[RuntimeResourceOwner("Weapons 3D", "Weapons3D")]
		Weapons3D = 42,
		[RuntimeResourceOwner("Hero Animation Art", "AnimationArtHero")]
		AnimationArtHero = 11,
		[RuntimeResourceOwner("NPC Animation Art", "AnimationArtNPC")]
		AnimationArtNPC = 12,
		[RuntimeResourceOwner("Props and Vehicle Animation Art", "AnimationArtPropsAndVehicle")]
		AnimationArtPropsAndVehicle = 13,
		[RuntimeResourceOwner("Localization", "Localization")]
		Localization = 71,
		[RuntimeResourceOwner("Cutscenes", "Cutscenes")]
		Cutscenes = 120,
		[RuntimeResourceOwner("AI Code", "AICode")]
		AICode = 180,
		[RuntimeResourceOwner("Render Code", "RenderCode")]
		RenderCode = 190,
		[RuntimeResourceOwner("Physics Code", "PhysicsCode")]
		PhysicsCode = 200,

		/// <summary>
		/// Returned for empty resource IDs and for resources that no ownership rule matches.
		/// </summary>
		[RuntimeResourceOwner("Unknown", "Unknown")]
		Other = 255
	}
}
