/*
 * Maps resource IDs of the form protocol:path to absolute file paths and back. It uses one table
 * from protocol name to base folder, built in the static constructor. The table starts with "file"
 * (empty base), "applications" and "project", then adds each key of the resource-protocols section
 * of resource-config.ini, whose base is resolved through ConvertResourceIDToFilePath. Reverse
 * conversion strips the base whose text prefixes the full path, compared case-insensitively, and
 * turns backslashes into slashes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility
{
    public static class ResourceLocator
    {
        private static readonly Dictionary<string, string> basePathMap;
        static ResourceLocator()
        {
            basePathMap = new Dictionary<string, string>();
            basePathMap.Add("file", "");
            string mainPath = BuildPath.Path;
            basePathMap.Add("applications", Path.GetFullPath(mainPath));
            basePathMap.Add("project", Path.GetFullPath(ProjectPath.Path));
            
            var config = new RENNOTIX.Tools.Base.IniFile(Path.Combine(ProjectPath.Path, "resource-config.ini"));
            
            foreach (var prot in config.GetKeys("resource-protocols"))
            {
                var path = config.GetValue("resource-protocols", prot);
                // Only the first comma-separated entry of the value becomes the protocol's base.
                path = path.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)[0].Trim();
                // This resolves through the map while it is still being filled, so a configured
                // path can use only protocols added before it. Add throws on a repeated name.
                basePathMap.Add(prot, Path.GetFullPath(ResourceLocator.ConvertResourceIDToFilePath(new ResourceID(path))));
            }
        }
        
        public static string ConvertResourceIDToFilePath(ResourceID id)
        {
            G2Debug.Assert(!id.IsDerived);
            var str = id.ToString();
            // The path runs from after the first colon up to the first '?', or to the end if there
            // is none; for example, "project:/a/b.txt?x" gives "/a/b.txt".
            var start = str.IndexOf(':') + 1;
            var end = str.IndexOf('?');
            var path = str.Substring(start, end == -1 ? str.Length - start : end - start);
            
            if (id.ProtocolName == "file")
            {
                int p = 0;
                for (; p < path.Length; p++)
                {
                    if (path[p] != '/' && path[p] != '\\')
                        break;
                }
                path = path.Substring(p);
                path = path.Replace('|', ':');
                // The empty base names the file system's root, which is "/" where that separates folders.
                if (Path.DirectorySeparatorChar == '/')
                    path = "/" + path;
            }
            
            
            string mappedPath;
            if (basePathMap.TryGetValue(id.ProtocolName, out mappedPath))
            {
                // No separator is inserted, so "project:/a.txt" with base "C:\p" yields
                // "C:\p/a.txt".
                return mappedPath + path;
            }
            
            throw new ArgumentException(string.Format("Couldnt find file associated with RID {0}", id.ToString()));
        }
        
        private static ResourceID ConvertFilePathToResourceID(string filePath, string protocolName, string protocolPath)
        {
            G2Debug.Assert(filePath.StartsWith(protocolPath, StringComparison.OrdinalIgnoreCase));
            // For example, base "C:\p" and path "C:\p\a\b.txt" give "project:/a/b.txt".
            return new ResourceID(protocolName + ":" + filePath.Substring(protocolPath.Length).Replace('\\', '/'));
        }

        public static ResourceID ConvertFilePathToResourceID(string filePath, string desiredProtocol)
        {
            string protocolPath;
            if (!basePathMap.TryGetValue(desiredProtocol, out protocolPath))
            {
                // Returns null rather than throwing, both for an unknown protocol and for a path
                // outside that protocol's base.
                return null;
            }

            filePath = Path.GetFullPath(filePath);

            if (!filePath.StartsWith(protocolPath, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            return ConvertFilePathToResourceID(filePath, desiredProtocol, protocolPath);
        }

        public static ResourceID ConvertFilePathToResourceID(string filePath)
        {
            filePath = Path.GetFullPath(filePath);
            // Starts with an empty base, so only a strictly longer matching base replaces it and
            // the longest match wins. The "file" entry's empty base is never chosen here.
            KeyValuePair<string, string> best = new KeyValuePair<string, string>(null, "");

            foreach (var pair in basePathMap)
            {
                if (pair.Value.Length > best.Value.Length && filePath.StartsWith(pair.Value, StringComparison.OrdinalIgnoreCase))
                {
                    best = pair;
                }
            }

            if (best.Key != null)
                return ConvertFilePathToResourceID(filePath, best.Key, best.Value);

            return null;
        }
    }
}
