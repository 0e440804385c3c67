/*
 * Drives a full or partial parse in fixed order. Each .wwu file is parsed by its own
 * WorkUnitParser, and then the project resolves deletions. Each parsed work unit then updates its
 * references, and afterwards its conversion sets. Finally a GlobalObjects container is built that
 * depends on every object of a global type. This order lets cross-work-unit lookups see all
 * freshly parsed objects.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using RENNOTIX.Tools.G2Utility;

namespace G2RalbetroDataExporterAPI
{
    internal class RalbetroProjectParser
    {
        private RalbetroProject ralbetroProject;

        public RalbetroProjectParser(RalbetroProject project)
        {
            this.ralbetroProject = project;
        }

        public void ParseAll()
        {
            // The search is recursive from the project root.
            var workUnitPaths = Directory.EnumerateFiles(ralbetroProject.ProjectPath, "*.wwu", SearchOption.AllDirectories);
            Parse(workUnitPaths);
        }

        public void Parse(IEnumerable<string> workUnitPaths)
        {
            var parsedWu = new List<WorkUnit>();
            foreach (var wu in workUnitPaths)
            {
                var parsedWorkUnit = ParseWorkUnit(wu);
                if (parsedWorkUnit != null)
                {
                    parsedWu.Add(parsedWorkUnit);
                }
            }

            // This must follow the parsing of every file, so that an object moved between work
            // units is not removed as deleted.
            ralbetroProject.ClearDeletedObjects();

            foreach (var wu in parsedWu)
            {
                wu.UpdateReferences();
            }

            foreach (var wu in parsedWu)
            {
                wu.UpdateConversionSets();
            }

            CreateGlobalObjectsContainer();
        }

        private WorkUnit ParseWorkUnit(string path)
        {
            // Ignore .backup files from previous build process
            if (path.Contains(".backup"))
            {
                return null;
            }

            // The comparison is ordinal, so only the lowercase ".wwu" extension passes.
            var ext = System.IO.Path.GetExtension(path);
            if (ext != ".wwu")
            {
                return null;
            }

            var wuParser = new WorkUnitParser(ralbetroProject);
            return wuParser.Parse(path);
        }

        private void CreateGlobalObjectsContainer()
        {
            // The fixed guid keeps the container's key in ExportedFiles the same across passes.
            // The null workUnit makes GetOutputPath use no work unit subdirectory.
            var containerObj = new RalbetroObject()
            {
                guid = new System.Guid("8A866AD7-9219-4209-8B79-79F653012292"),
                type = "globalobjects",
                name = "GlobalObjects",
                xmlContentHash = new MD5(new int[] { 0, 0, 0, 0 }),
                workUnit = null,
                ralbetroDependencies = new List<RalbetroObjectRef>(),
                wavDependencies = new List<WavFileRef>()
            };

            // Because the container has no work unit, adding it again on a later pass never queues
            // it as a duplicate.
            ralbetroProject.AddRalbetroObject(containerObj);

            var dependentTypes = RalbetroObject.GlobalObjectTypes;
            var globalObjects = ralbetroProject.GetRalbetroObjectsOfTypes(dependentTypes);
            foreach (var obj in globalObjects)
            {
                var objRef = new RalbetroObjectRef()
                {
                    guid = obj.guid,
                    name = obj.name
                };
                containerObj.ralbetroDependencies.Add(objRef);
            }

            var pubObj = new ExportedFile()
            {
                rootObject = containerObj,
                virtualSubpath = string.Empty,
                customData = string.Empty
            };

            // The setter also registers the file in ExportedFiles.
            ralbetroProject.GlobalObjectsFile = pubObj;
        }
    }
}
