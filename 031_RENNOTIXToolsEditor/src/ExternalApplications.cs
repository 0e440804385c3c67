/*
 * Maps a resource to a file an outside program can open, then launches that file through its
 * operating system file association. The lookup first follows the derivation chain back to the
 * original resource. The extension then selects a construction file, the resource's own file on
 * disk, the resource ID text for entity files, or null. Null is ignored silently, while a missing
 * file or a failed launch shows an error dialog.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Editor.Conditions;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.Tools.Editor.ActionBindings;

namespace RENNOTIX.Tools.Editor
{
    static class ExternalApplications
    {
        public static string GetExternallyEditableSourcePath(ResourceID resourceID)
        {
            var sourceResourceID = resourceID;
            // Follows SourceResourceID until a non-derived ID is reached, so a derived resource
            // resolves to the resource it was built from.
            while (sourceResourceID.IsDerived)
            {
                sourceResourceID = sourceResourceID.SourceResourceID;
            }

            var extension = sourceResourceID.Extension;
            string path;
            if (ResourceActions.PrimResourceExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase)) // "prim"
            {
                path = GetConstructionFilePath(sourceResourceID, "max");
            }
            else if (ResourceActions.G2TextureResourceExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase))
            {
                path = GetConstructionFilePath(sourceResourceID, "psd");
            }
            else if (ResourceActions.ImageResourceExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase) ||
                     ResourceActions.FxXmlResourceExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase))
            {
                path = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(sourceResourceID.Root);
            }
            else if (ResourceActions.EntityFileResourceExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase))
            {
                // Returns the resource ID string as it is, skipping the full-path canonicalization
                // below.
                return sourceResourceID.ToString(); // As itself.
            }
            else
            {
                return null;
            }

            // Path.GetFullPath resolves a relative path against the process's current directory
            // before PathUtil canonicalizes it.
            path = PathUtil.GetCanonicalPath(Path.GetFullPath(path));

            return path;
        }

        public static void EditResourceExternally(ResourceID resourceID)
        {
            var path = GetExternallyEditableSourcePath(resourceID);

            if (path != null)
            {
                if (File.Exists(path))
                {
                    try
                    {
                        Process.Start(path, "");
                    }
                    catch
                    {
                        Dialog.ShowError("No external program is associated with this file. Add an association in Windows Explorer.");
                    }
                }
                else
                {
                    Dialog.ShowError("Cannot find resource " + path + ".");
                }
            }   // else silently fail (internally generated file).
        }

        private static string GetConstructionFilePath(ResourceID sourceResourceID, string constructionExtension)
        {
            // Substring drops the first ten characters, the length of assembly:/, whatever they
            // are, so the root text must be at least that long or Substring throws. The remainder
            // is appended to the file path of the construction root.
            var filePath = sourceResourceID.Root.ReplaceExtension(constructionExtension).ToString().Substring("assembly:/".Length);
            var constructionPath = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath("construction:/".AsResourceID());
            return PathUtil.Combine(constructionPath, filePath);
        }
    }
}
