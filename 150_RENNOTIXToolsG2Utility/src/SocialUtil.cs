/*
 * Builds and reads social launcher resource ids derived from the socialdummy template. Their
 * parameters carry a base type first and a launcher type name second, joined by a comma. The
 * create methods write that pair, GetLauncherType and StaticGetBaseTypeResource read it back, and
 * StaticGetRuntimeType maps the launcher type to the class resource the launcher runs as.
 */
using System;
using RENNOTIX;

namespace RENNOTIX.Tools.G2Utility
{
    public class SocialUtil
    {
        // Resource id for the social launcher
        public static readonly ResourceID socialDummyResource = new ResourceID("assembly:/_g2_assets/templates/socialdummy.social");
        public static readonly ResourceID socialOnlyDummyResource = new ResourceID("assembly:/_g2_assets/templates/socialdummy.socialonly");

        public static readonly ResourceID socialClassResource = new ResourceID("modules:/game.sci.moduleinfo?zscisociallauncherinstance.class");
        public static readonly ResourceID occupationClassResource = new ResourceID("modules:/game.sci.moduleinfo?zscioccupationlauncherinstance.class");

        public static readonly string scriptedReferencePropertyName = "Scripted Reference";
        public static readonly string SOCIALDATAPROPERTY_ATTRIBUTE = "SOCIALDATAPROPERTY";
        public static readonly string socialNameTag = "m_launcherResource";
        public static readonly string socialDataPropertyName = "SOCIAL_DATA_RESOURCE_ID";

        public enum LauncherType
        {
            Occupation = 0,
            Conversation = 1
        }

        /// <summary>
        /// For example, Occupation gives SocialLauncher_Occupation.
        /// </summary>
        public static string GetPropertyEditorFactoryName(LauncherType launcherType)
        {
            return string.Format("SocialLauncher_{0}", launcherType.ToString());
        }

        /// <summary>
        /// Keeps the launcher type read from the existing id and pairs it with the new base type.
        /// </summary>
        public static ResourceID ReplaceBaseTypeResource(ResourceID resourceId, ResourceID baseTypeResourceId)
        {
            LauncherType launcherType = GetLauncherType(resourceId);
            return CreateSocialResourceID(baseTypeResourceId, launcherType);
        }

        public static ResourceID CreateEmptySocialResourceID(LauncherType launcherType)
        {
            // The parameter string starts with a comma, so the base-type slot is left empty, for
            // example ",Occupation".
            return socialDummyResource.CreateDerivedResourceID("entitytype", "," + launcherType.ToString());
        }

        public static ResourceID CreateSocialResourceID(ResourceID baseType, LauncherType launcherType)
        {
            // The base type's platform is replaced by an empty string before it is written,
            // followed by a comma and the launcher type name.
            return socialDummyResource.CreateDerivedResourceID("entitytype", baseType.ReplacePlatform("").AsString() + "," + launcherType.ToString());
        }

        public static ResourceID StaticGetBaseTypeResource(ResourceID resourceID)
        {
            // With no parameters there is no base type, so Empty is returned.
            if (resourceID.Parameters.Count <= 0)
                return ResourceID.Empty;

            ResourceID result = new ResourceID(resourceID.Parameters[0]);
            return result;
        }

        public static LauncherType GetLauncherType(ResourceID resourceID)
        {
            // Conversation is the result when the id has fewer than two parameters; otherwise the
            // second parameter is parsed by enum name, ignoring case.
            LauncherType result = LauncherType.Conversation;
            if (resourceID.Parameters.Count > 1)
            {
                Enum.TryParse<LauncherType>(resourceID.Parameters[1], true, out result);
            }
            return result;
        }

        public static ResourceID StaticGetRuntimeType(ResourceID resourceID)
        {
            LauncherType launcherType = GetLauncherType(resourceID);
            if (launcherType == LauncherType.Conversation)
            {
                return socialClassResource.CreateDerivedResourceID("entitytype");
            }
            else if (launcherType == LauncherType.Occupation)
            {
                return occupationClassResource.CreateDerivedResourceID("entitytype");
            }
            // Only a launcher type outside the two named members reaches this line, and the input
            // id is returned unchanged.
            return resourceID;
        }
    };

} // namespace 
