/*
 * Holds the in-memory model of a project: work units, objects by guid, exported files by root
 * guid, and a map from nested (hidden) object IDs to the root object that contains them. Parsing
 * feeds it through AddRalbetroObject, AddHiddenObject and MarkRalbetroObjectAsDeleted, which only
 * queue deletions and suspected duplicates. ClearDeletedObjects must run after all work units are
 * parsed; it removes the objects that really vanished and logs duplicates. Paths are normalized
 * with FixPath before they are stored or compared.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace G2RalbetroDataExporterAPI
{
    /// <summary>
    /// Thrown when the same object is marked as deleted from two different work units within one
    /// pass.
    /// </summary>
    public class DoubleAddException : Exception
    {
        public DoubleAddException(string message) : base(message)
        {
        }
    }

    public class RalbetroProject
    {
        /// <summary>
        /// The output folder is created here, so constructing a project touches the disk even if
        /// nothing is exported.
        /// </summary>
        public RalbetroProject(string path)
        {
            projectPath = FixPath(path);
            string destDir = OutputPath;
            if (!Directory.Exists(destDir))
            {
                Directory.CreateDirectory(destDir);
            }
        }

        /// <summary>
        /// Pending deletions, pending duplicate reports and the global objects file are not reset
        /// here.
        /// </summary>
        public void Clear()
        {
            workUnits.Clear();
            exportedFiles.Clear();
            ralbetroObjects.Clear();
            hiddenObjectIDs.Clear();
        }

        public string ProjectPath
        {
            get { return projectPath; }
        }

        public string OutputPath
        {
            get { return Path.Combine(projectPath, "ExportedRalbetroData"); }
        }

        public Dictionary<Guid, ExportedFile> ExportedFiles
        {
            get { return exportedFiles; }
        }

        public Dictionary<Guid, RalbetroObject> RalbetroObjects
        {
            get { return ralbetroObjects; }
        }

        public ExportedFile GlobalObjectsFile
        {
            get { return globalObjectsFile; }
            // The setter also registers the file in ExportedFiles under its root object's guid, so
            // the assigned file needs a rootObject.
            set
            {
                globalObjectsFile = value;
                AddExportedFile(value);
            }
        }

        /// <summary>
        /// An existing work unit keeps its instance but takes the new normalized path, so a moved
        /// .wwu file maps onto the same WorkUnit.
        /// </summary>
        public WorkUnit GetOrCreateWorkUnit(Guid guid, string path)
        {
            var fixedPath = FixPath(path);

            WorkUnit wu = null;

            if (!workUnits.ContainsKey(guid))
            {
                wu = new WorkUnit(guid, fixedPath, this);
                workUnits.Add(guid, wu);
            }
            else
            {
                wu = workUnits[guid];
                wu.Path = fixedPath;
            }

            return wu;
        }

        public WorkUnit TryGetWorkUnit(Guid guid)
        {
            WorkUnit wu = null;
            workUnits.TryGetValue(guid, out wu);
            return wu;
        }

        /// <summary>
        /// This is a linear scan, and the argument is normalized first, so "C:\Proj\A.wwu" matches
        /// a stored "c:/proj/a.wwu".
        /// </summary>
        public WorkUnit FindWorkUnitByPath(string path)
        {
            var fixedPath = FixPath(path);
            foreach (var wuPair in workUnits)
            {
                var wu = wuPair.Value;
                if (fixedPath == wu.Path)
                {
                    return wu;
                }
            }
            return null;
        }

        public void RemoveWorkUnit(WorkUnit wu, out List<string> filesToDelete)
        {
            filesToDelete = new List<string>();

            if (wu == null)
            {
                return;
            }

            // Output paths are computed before RemoveRalbetroObject because that call drops the
            // exported file, after which the path could not be found.
            foreach (var obj in wu.ChildObjects)
            {
                var pubObj = TryGetExportedFile(obj.guid);
                if (pubObj != null)
                {
                    filesToDelete.Add(pubObj.GetOutputPath(this));
                }

                RemoveRalbetroObject(obj);
            }

            workUnits.Remove(wu.ID);
        }

        /// <summary>
        /// A later object replaces the earlier one under the same guid. A guid seen in a second
        /// work unit is queued, with the earlier work unit, as a possible duplicate only when
        /// either copy can be a dependency.
        /// </summary>
        public void AddRalbetroObject(RalbetroObject obj)
        {
            RalbetroObject prevObj;
            ralbetroObjects.TryGetValue(obj.guid, out prevObj);
            if (prevObj != null && prevObj.workUnit != obj.workUnit)
            {
                if (prevObj.IsValidDependency || obj.IsValidDependency)
                {
                    // Put this on a list that is checked once all objects have been added.
                    duplicateObjects.Add(new Tuple<Guid, WorkUnit>(prevObj.guid, prevObj.workUnit));
                }
            }

            ralbetroObjects[obj.guid] = obj;
        }

        /// <summary>
        /// A repeat mark from the same work unit overwrites the entry, while a mark from a
        /// different work unit throws. Nothing is removed until ClearDeletedObjects.
        /// </summary>
        public void MarkRalbetroObjectAsDeleted(RalbetroObject obj, WorkUnit workUnit)
        {
            RalbetroObject prevObj;
            objectsToDelete.TryGetValue(obj.guid, out prevObj);
            if (prevObj != null && prevObj.workUnit != obj.workUnit)
            {
                throw new DoubleAddException("An attempt was made to mark object '" + obj.name + "' (" + obj.guid +
                        ") as deleted from work unit '" + workUnit.Path + "', however this object has " +
                        "already been marked as deleted from work unit '" + prevObj.workUnit.Path + "'");
            }

            objectsToDelete[obj.guid] = obj;
        }

        /// <summary>
        /// A nested ID resolves to its root object; for example, a child ID mapped to root R
        /// returns the object stored under R. Unknown IDs return null.
        /// </summary>
        public RalbetroObject GetRalbetroObjectByID(Guid guid)
        {
            Guid rootGuid;
            RalbetroObject obj;
            if (hiddenObjectIDs.TryGetValue(guid, out rootGuid))
            {
                ralbetroObjects.TryGetValue(rootGuid, out obj);
            }
            else
            {
                ralbetroObjects.TryGetValue(guid, out obj);
            }

            return obj;
        }

        public List<RalbetroObject> GetRalbetroObjectsOfTypes(string[] types)
        {
            var objs = new List<RalbetroObject>();
            // Each object is added at most once, even if its type appears twice in types, and the
            // order follows dictionary enumeration.
            foreach (var pair in ralbetroObjects)
            {
                var ralbetroObj = pair.Value;
                // If the object matches any of the input types, then add it.
                foreach (var type in types)
                {
                    if (ralbetroObj.type == type)
                    {
                        objs.Add(ralbetroObj);
                        break;
                    }
                }
            }

            return objs;
        }

        /// <summary>
        /// Mapping an ID to a different root than before queues it as a duplicate with the current
        /// work unit, and the newer root wins.
        /// </summary>
        public void AddHiddenObject(Guid hiddenObjID, Guid rootObjID, WorkUnit workUnit)
        {
            // Check against previously added ObjectIDs
            if (hiddenObjectIDs.ContainsKey(hiddenObjID))
            {
                Guid prevRootObjID = hiddenObjectIDs[hiddenObjID];
                if (prevRootObjID != rootObjID)
                {
                    // Objects can be referenced across work units, so it's not an error that an object
                    // has been defined in another work unit.
                    duplicateObjects.Add(new Tuple<Guid, WorkUnit>(hiddenObjID, workUnit));
                }
            }

            // If the root object ID is the same as the hidden object ID, don't track it, since it's not a dependency
            if (hiddenObjID != rootObjID)
            {
                hiddenObjectIDs[hiddenObjID] = rootObjID;
            }
        }

        /// <summary>
        /// Adds or replaces by root guid, so the latest file registered for an object wins.
        /// </summary>
        public void AddExportedFile(ExportedFile file)
        {
            var rootID = file.rootObject.guid;
            if (exportedFiles.ContainsKey(rootID))
            {
                exportedFiles[rootID] = file;
            }
            else
            {
                exportedFiles.Add(rootID, file);
            }
        }

        public ExportedFile TryGetExportedFile(Guid guid)
        {
            ExportedFile file;
            exportedFiles.TryGetValue(guid, out file);
            return file;
        }

        public void RemoveExportedFile(Guid guid)
        {
            exportedFiles.Remove(guid);
        }

        public void ClearDeletedObjects()
        {
            Trace.WriteLine("Clearing deleted objects...");
            int numCleared = 0;
            foreach (var pair in objectsToDelete)
            {
                var deletedObj = pair.Value;
                // An object is removed only if the one now registered under its ID still belongs
                // to the work unit that dropped it. If another work unit re-added it during this
                // pass, it stays.
                var objAfterLoad = GetRalbetroObjectByID(deletedObj.guid);
                if (deletedObj.workUnit == objAfterLoad.workUnit)
                {
                    Trace.WriteLine("Remove deleted object '" + deletedObj.name + "' (work unit: '" + deletedObj.workUnit.Path + "')");
                    ++numCleared;
                    RemoveRalbetroObject(deletedObj);
                }
            }

            objectsToDelete.Clear();

            Trace.WriteLine("Cleared " + numCleared + " deleted objects");


            // Duplicates are only logged, and both queues are emptied so the next pass starts
            // fresh.
            foreach (var pair in duplicateObjects)
            {
                var objAfterLoad = GetRalbetroObjectByID(pair.Item1);
                if (objAfterLoad != null && objAfterLoad.workUnit != pair.Item2)
                {
                    Trace.WriteLine("Found duplicate object! '" + objAfterLoad.name + "' (" + objAfterLoad.guid + ") is present in both '" + pair.Item2.Path + "' and '" + objAfterLoad.workUnit.Path + "'");
                }
            }

            duplicateObjects.Clear();
        }

        /// <summary>
        /// Lowercases the path, turns backslashes into slashes and trims trailing slashes, so
        /// "C:\Proj\Sub\" becomes "c:/proj/sub".
        /// </summary>
        public static string FixPath(string path)
        {
            return path.ToLower().Replace('\\', '/').TrimEnd(new[] { '/' });
        }

        /// <summary>
        /// Work unit child lists are not touched here.
        /// </summary>
        private void RemoveRalbetroObject(RalbetroObject obj)
        {
            exportedFiles.Remove(obj.guid);
            ralbetroObjects.Remove(obj.guid);

            // Remove all hidden objects associated with the deleted object
            var hiddenGUIDs = hiddenObjectIDs.Where(e => e.Value == obj.guid).Select(e => e.Key).ToList();
            // The keys are copied with ToList first because removing from a Dictionary while
            // enumerating it throws InvalidOperationException.
            foreach (var guid in hiddenGUIDs)
            {
                hiddenObjectIDs.Remove(guid);
            }
        }

        private Dictionary<Guid, WorkUnit> workUnits = new Dictionary<Guid, WorkUnit>();
        private Dictionary<Guid, ExportedFile> exportedFiles = new Dictionary<Guid, ExportedFile>();
        private Dictionary<Guid, RalbetroObject> ralbetroObjects = new Dictionary<Guid, RalbetroObject>();
        /// <summary>
        /// Objects queued by MarkRalbetroObjectAsDeleted, held until ClearDeletedObjects runs.
        /// </summary>
        private Dictionary<Guid, RalbetroObject> objectsToDelete = new Dictionary<Guid, RalbetroObject>();
        /// <summary>
        /// Maps a nested object's ID to the guid of its root object; an ID equal to its own root is
        /// never stored.
        /// </summary>
        private Dictionary<Guid, Guid> hiddenObjectIDs = new Dictionary<Guid, Guid>();
        /// <summary>
        /// Pairs of an object ID and the work unit it was seen in, checked and logged by
        /// ClearDeletedObjects.
        /// </summary>
        private List<Tuple<Guid, WorkUnit>> duplicateObjects = new List<Tuple<Guid, WorkUnit>>();
        private string projectPath;

        private ExportedFile globalObjectsFile;
    }
}
