/*
 * Builds a lookup from budget owner ids and target platform ids to images taken from the
 * assembly's embedded resources. The private constructor fills both dictionaries once and keys
 * black and magenta out of the owner bitmaps. It also prepares a separate icon for the combined
 * "all owners" choice. After construction the map is only read, through the two indexers and the
 * property, and the single instance is reached through the Singleton base.
 */
using System.Collections.Generic;
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.BudgetIcons
{
    public sealed class IconMap : Singleton<IconMap>
    {
        /// <summary>
        /// Filled entirely in the constructor and never changed afterwards, so an owner id without
        /// an assignment there has no entry at all.
        /// </summary>
        private readonly Dictionary<RuntimeResourceOwnerID, System.Drawing.Image> runtimeResourceOwnerIcons = new Dictionary<RuntimeResourceOwnerID,System.Drawing.Image>();
        /// <summary>
        /// Kept apart from the owner dictionary, so the transparency loop never touches it and it
        /// gets its own, narrower keying.
        /// </summary>
        private readonly System.Drawing.Image allRuntimeResourceOwnerIcon;
        private readonly Dictionary<TargetPlatformID, System.Drawing.Image> targetPlatformIcons = new Dictionary<TargetPlatformID, System.Drawing.Image>();

        public System.Drawing.Image AllRuntimeResourceOwnersIcon
        {
            get { return allRuntimeResourceOwnerIcon; }
        }

        public System.Drawing.Image this[ RuntimeResourceOwnerID id ]
        {
            // Plain dictionary lookup with no fallback: an owner id not assigned in the
            // constructor throws KeyNotFoundException instead of returning null.
            get { return runtimeResourceOwnerIcons[ id ]; }
        }

        public System.Drawing.Image this[ TargetPlatformID id ]
        {
            // Same rule as the owner indexer: only PC, PS4 and Durango have entries, and any other
            // platform id throws KeyNotFoundException.
            get { return targetPlatformIcons[ id ]; }
        }

        private IconMap()
        {           
            // Each owner id gets one resource image; the dictionary setter replaces any earlier
            // value for the same key instead of throwing.
            runtimeResourceOwnerIcons[ RuntimeResourceOwnerID.SoundEffects ] = Properties.Resources.Owner_SoundDesign;
            runtimeResourceOwnerIcons[ RuntimeResourceOwnerID.ArtAnimations ] = Properties.Resources.Owner_AnimationArt;
            runtimeResourceOwnerIcons[ RuntimeResourceOwnerID.CharacterArt2D ] = Properties.Resources.Owner_CharacterArt2D;
            runtimeResourceOwnerIcons[ RuntimeResourceOwnerID.EnvironmentArt2D ] = Properties.Resources.Owner_EnvironmentArt2D;
            runtimeResourceOwnerIcons[ RuntimeResourceOwnerID.EnvironmentArt3D ] = Properties.Resources.Owner_EnvironmentArt3D;
            runtimeResourceOwnerIcons[ RuntimeResourceOwnerID.Weapons2D ] = Properties.Resources.Owner_Weapons2D;
            runtimeResourceOwnerIcons[ RuntimeResourceOwnerID.Weapons3D ] = Properties.Resources.Owner_Weapons3D;
            runtimeResourceOwnerIcons[ RuntimeResourceOwnerID.LevelDesign ] = Properties.Resources.Owner_LevelDesign;
            runtimeResourceOwnerIcons[ RuntimeResourceOwnerID.VisualEffects ] = Properties.Resources.Owner_Effects;
            runtimeResourceOwnerIcons[ RuntimeResourceOwnerID.AICode ] = Properties.Resources.Owner_AICode;
            runtimeResourceOwnerIcons[ RuntimeResourceOwnerID.RenderCode ] = Properties.Resources.Owner_RenderCode;
            runtimeResourceOwnerIcons[ RuntimeResourceOwnerID.CodeTools ] = Properties.Resources.Owner_ToolsCode;
            runtimeResourceOwnerIcons[ RuntimeResourceOwnerID.PhysicsCode ] = Properties.Resources.Owner_PhysicsCode;
            runtimeResourceOwnerIcons[ RuntimeResourceOwnerID.Other ] = Properties.Resources.Owner_Unknown;
			runtimeResourceOwnerIcons[ RuntimeResourceOwnerID.GraphicalUserInterface ] = Properties.Resources.Owner_GUI;
			runtimeResourceOwnerIcons[ RuntimeResourceOwnerID.Localization ] = Properties.Resources.Owner_Localization;

            runtimeResourceOwnerIcons[ RuntimeResourceOwnerID.Cutscenes ] = Properties.Resources.Owner_Cutscenes;


            runtimeResourceOwnerIcons[ RuntimeResourceOwnerID.CharacterArt3D ] = Properties.Resources.Owner_CharacterArt3D;
            runtimeResourceOwnerIcons[ RuntimeResourceOwnerID.AnimationArtHero ] = Properties.Resources.Owner_AnimationArtHero;
            runtimeResourceOwnerIcons[ RuntimeResourceOwnerID.AnimationArtNPC ] = Properties.Resources.Owner_AnimationArtNPC;
            runtimeResourceOwnerIcons[ RuntimeResourceOwnerID.AnimationArtPropsAndVehicle ] = Properties.Resources.Owner_AnimationArtPropsAndVehicle;

			// Runs only after every owner entry is set, so all of them are processed.
			// MakeTransparent changes each bitmap in place, so callers receive images with black
			// and magenta already transparent. Images that are not Bitmap are left as they are.
			foreach ( System.Drawing.Image icon in runtimeResourceOwnerIcons.Values )
			{
				if ( icon is System.Drawing.Bitmap )
				{
					( icon as System.Drawing.Bitmap ).MakeTransparent( System.Drawing.Color.Black );
					( icon as System.Drawing.Bitmap ).MakeTransparent( System.Drawing.Color.Magenta );
				}
			}

			// Only black is keyed out for this icon, so any magenta pixels in it stay opaque.
			allRuntimeResourceOwnerIcon = Properties.Resources.Owner_All;
			( allRuntimeResourceOwnerIcon as System.Drawing.Bitmap ).MakeTransparent( System.Drawing.Color.Black );

			// Platform resources are converted with ToBitmap before storing; PS4 and Durango reuse
			// the PS3 and Xbox360 images.
			targetPlatformIcons[ TargetPlatformID.PC ] = Properties.Resources.PC.ToBitmap();
			targetPlatformIcons[ TargetPlatformID.PS4 ] = Properties.Resources.PS3.ToBitmap();
			targetPlatformIcons[ TargetPlatformID.Durango ] = Properties.Resources.Xbox360.ToBitmap();
			// The handheld/phone entries of the older platform list map onto the same consoles and
			// overwrite them with their own Bitmap.
			targetPlatformIcons[ TargetPlatformID.PS4 ] = Properties.Resources.PS3.ToBitmap();
			targetPlatformIcons[ TargetPlatformID.Durango ] = Properties.Resources.Xbox360.ToBitmap();
        }
    }
}
