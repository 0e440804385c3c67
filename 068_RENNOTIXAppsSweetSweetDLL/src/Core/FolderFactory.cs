/*
 * Picks which kind of folder object to build for a directory on disk and returns it, or null when
 * loading its properties fails. The checks run in a fixed order and the first match wins: a
 * template root, then anything under a known template root, then a template's exact target path,
 * then a folder the matching template claims as a target, and finally a plain Folder. Each
 * constructor receives the issues list, and three of the four caught exceptions add a message to
 * it. XmlException only goes to the trace sink, so callers must handle a null result that left
 * nothing in issues.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using static RENNOTIX.Apps.Sweet.SweetDLL.Core.Utilities;
using RENNOTIX.Apps.Sweet.SweetDLL.Models;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Core
{
    public class FolderFactory
    {
        public static Folder LoadFromFolder(ScriptModel script, string folderPath, ErrorList issues)
        {
            // Template-root matching below compares this disk path by plain string prefix, so it
            // must be absolute like the stored root paths.
            G2Debug.Assert(Path.IsPathRooted(folderPath), "folderPath " + folderPath + " is not absolute");

            // Used only in the error messages; the constructors do the actual reading.
            string folderPropertiesFilePath = Folder.GetFolderPropertiesFilePath(folderPath);
            string logicalFolderPath = script.GetLogicalPathFromDiskPath(folderPath);

            try
            {
                //If this is a template root, create a TemplateRootFolder
                if (File.Exists(Template.MakeTemplatePathFromFolderPath(folderPath)))
                {
                    return new TemplateRootFolder(folderPath, issues);
                }
                //If it belongs to a template root, it's a TemplateSubFolder
                TemplateRootFolder rootFolder = script.TemplateRootFolders.FirstOrDefault(folder => folderPath == folder.FolderPath || folderPath.StartsWith(folder.FolderPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar));
                // Unlike the root check, this is a bare prefix test on logical paths with no
                // separator handling.
                Template template = script.Templates.FirstOrDefault(t => t.TargetPaths.Any(path => logicalFolderPath.StartsWith(path)));
                TemplateTargetRootFolder templateTargetRootFolder = script.GetTemplateTargetRootFolderOrNull(logicalFolderPath);
                if (rootFolder != null)
                {
                    return new TemplateSubFolder(folderPath, issues);
                }

                if (template != null)
                {
                    // The exact target path itself becomes a target root; deeper folders fall
                    // through to the next check.
                    if (template.TargetPaths.Any(path => logicalFolderPath == path))
                    {
                        return new TemplateTargetRootFolder(folderPath, issues);
                    }

                    if (template.IsFolderATargetOfThisTemplate(script, templateTargetRootFolder, Path.GetFileName(folderPath)))
                    {
                        return new TemplateTargetSubFolder(folderPath, issues);
                    }
                }

                return new Folder(folderPath, issues);
            }
            catch (XmlException e)
            {
                TraceSink.TraceError("sweet", "Unable to load XML from " + folderPropertiesFilePath + ": " + e.Message);
                return null;
            }
            catch (XmlModelVersionTooNewException e)
            {
                issues.Add("Unable to load folder properties from " + folderPropertiesFilePath + ": " + e.Message);
                return null;
            }
            catch (InvalidDataException e)
            {
                issues.Add("Unable to load folder properties from " + folderPropertiesFilePath + ": " + e.Message);
                return null;
            }
            catch (FormatException e)
            {
                issues.Add("Unable to load folder properties from " + folderPropertiesFilePath + ": " + e.Message);
                return null;
            }
        }
    }
}
