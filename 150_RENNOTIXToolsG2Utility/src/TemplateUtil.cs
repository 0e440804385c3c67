using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace RENNOTIX.Tools.G2Utility
{
    public static class TemplateUtil
    {
        #region Consts

        public static readonly string[] TEMPLATE_FILE_RESOURCE_EXTENSIONS = new[] { "template", "rigdatadef", "animgraph" }; // resources on disk (normal files)

        public static readonly string DEFAULT_TEMPLATE_RESOURCE_EXTENSION = "entitytemplate";
        public static readonly string ANIM_GRAPH_TEMPLATE_RESOURCE_EXTENSION = "animgraph";
        public static readonly string RIG_DATA_TEMPLATE_RESOURCE_EXTENSION = "rigdata";

        public static readonly string[] TEMPLATE_ENTITY_RESOURCE_EXTENSIONS = new[] { DEFAULT_TEMPLATE_RESOURCE_EXTENSION, RIG_DATA_TEMPLATE_RESOURCE_EXTENSION, ANIM_GRAPH_TEMPLATE_RESOURCE_EXTENSION };

        public static readonly string[] TEMPLATE_SCENE_RESOURCE_EXTENSIONS = new[] { "entity", "template", "include", "overlay" };

        public const string SCENE_FILE_EXTENSION = "entity";
        public const string TEMPLATE_FILE_EXTENSION = "template";
        public const string OVERLAY_FILE_EXTENSION = "overlay";
        public const string INCLUDE_FILE_EXTENSION = "include";
        public const string ANIM_GRAPH_FILE_EXTENSION = "animgraph";
        public const string RIG_DATA_FILE_EXTENSION = "rigdatadef";
        
        #endregion

        /// <summary>
        /// Matches on the RootParameters suffix such as ".entitytemplate", ignoring case; null,
        /// invalid or parameterless IDs are false.
        /// </summary>
        public static bool IsTemplateEntityResource(ResourceID resourceID)
        {
            if(resourceID != null && resourceID.IsValid && !string.IsNullOrEmpty(resourceID.RootParameters))
            {
                var exts = TEMPLATE_ENTITY_RESOURCE_EXTENSIONS.Select(ext => string.Format(".{0}", ext));

                foreach(var ext in exts)
                {
                    if(resourceID.RootParameters.EndsWith(ext, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Matches the ID's own Extension with no dot, e.g. "template", ignoring case.
        /// </summary>
        public static bool IsTemplateFileResource(ResourceID resourceID)
        {
            if(resourceID != null && resourceID.IsValid)
            {
                var exts = TEMPLATE_FILE_RESOURCE_EXTENSIONS;
                foreach(var ext in exts)
                {
                    if(string.Compare(resourceID.Extension, ext, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Removes aspects from the resource instancing type list and returns the result if it is the default template type.
        /// </summary>
        /// <param name="resourceID">The resource to inspect.</param>
        /// <returns>True if the non-aspect instancing type of the resource is the default template type, otherwise false.</returns>
        public static bool GetUnaspectedTemplateResourceID(ResourceID resourceID, out ResourceID result)
        {
            var types = new List<ResourceID>();

            if(AspectUtil.IsAspectTypeResource(resourceID))
            {
                types.AddRange(AspectUtil.GetTypeList(resourceID));
            }
            else
            {
                types.Add(resourceID);
            }

            result = types.FirstOrDefault(res => res.InnermostSourceResourceID.PlatformNeutralExtension.ToLowerInvariant() == DEFAULT_TEMPLATE_RESOURCE_EXTENSION);

            // The default template type must come first in the aspect type list; anywhere else
            // counts as no match.
            if(result == null || types.IndexOf(result) != 0)
            {
                result = ResourceID.Empty;
            }
            if(result.IsValid)
            {
                result = result.InnermostSourceResourceID;
            }
            return result != ResourceID.Empty;
        }
        /// <summary>
        /// Determines whether the filename refers to an existing scene file.
        /// </summary>
        /// <param name="filename">The filename to inspect.</param>
        /// <returns>True if the filename has a scene extension and refers to an existing file, otherwise false.</returns>
        public static bool IsValidScene(string filename)
        {
            // The extension check is case-sensitive, so "x.ENTITY" is rejected.
            var ext = Path.GetExtension(filename);
            if(!string.IsNullOrEmpty(ext))
            {
                ext = ext.Substring(1); //Removes "." char.
                return TEMPLATE_SCENE_RESOURCE_EXTENSIONS.Contains(ext) && File.Exists(filename);
            }
            return false;
        }
    }
}
