/*
 * Tracks the old and new snapshot selections for the resource profiler and turns each one into a
 * RuntimeResourceList that is handed to the service's DiffManager for comparison. LoadBuilds is
 * the central path: it compares the requested selections with the current ones, reloads only what
 * changed, installs both lists with one call, disposes replaced lists it owns, and then raises
 * SnapshotSelectionChanged. GetListForBuild chooses how to load a list from the kind of selection.
 * Streaming state names found while loading one side are passed by reference, so a memory tracker
 * snapshot loaded afterwards can use them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using RENNOTIX.Base.Model.EngineResourceGraph;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Base.Model.GlobalResources;
using RENNOTIX.Base.Model.Progress;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.ToolsBase.Model.EngineResourceGraphFile;
using RENNOTIX.ToolsBase.Model.EngineResourceGraphFile.MemoryTrackerAdapter;
using System.Collections;
using System.Text;

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler
{
    partial class SnapshotManager : ManagedStrictDisposable
    {
        /// <summary>
        /// Current selection per version; LoadBuilds compares each request against this to decide
        /// what to reload, and after construction only LoadBuilds writes to it.
        /// </summary>
        readonly IDictionary<DataVersion, ISnapshotSelection> snapshotSelections = new Dictionary<DataVersion, ISnapshotSelection>();

        internal SnapshotManager(RuntimeResourceService service)
        {
            this.service = service;
            // Both sides are seeded with the no-snapshot marker so that LoadBuilds finds a key for
            // each version and sees the live request for New as a change that must be loaded.
            snapshotSelections[DataVersion.Old] = InfoFileSelector.NO_SNAPSHOT_SELECTION;
            snapshotSelections[DataVersion.New] = InfoFileSelector.NO_SNAPSHOT_SELECTION;
			this.LoadBuilds(InfoFileSelector.NO_SNAPSHOT_SELECTION, null, InfoFileSelector.LIVE_SNAPSHOT_SELECTION);
        }

        public event Action SnapshotSelectionChanged;

        public ISnapshotSelection OldSnapshotSelection
        {
            get { return snapshotSelections[DataVersion.Old]; }
        }

        public ISnapshotSelection NewSnapshotSelection
        {
            get { return snapshotSelections[DataVersion.New]; }
        }

        /// <summary>
        /// The constructor sets entries for Old and New, so for those two versions this returns
        /// true.
        /// </summary>
        public bool TryGetSnapshotSelection(DataVersion version, out ISnapshotSelection snapshotSelection)
        {
            return snapshotSelections.TryGetValue(version, out snapshotSelection);
        }

        /// <summary>
        /// A side with no snapshot is stored as a null list, because GetListForBuild returns null
        /// for it, so a diff needs real lists on both sides.
        /// </summary>
        internal bool IsShowingDiff
        {
            get
            {
                return 
                    service.DiffManager.GetVersionContents(DataVersion.Old) != null &&
                    service.DiffManager.GetVersionContents(DataVersion.New) != null;
            }
        }

        /// <summary>
        /// The scene is only read when a live selection is loaded; the constructor and
        /// DisposeManagedResources pass null and never ask for live there.
        /// </summary>
        internal void LoadBuilds(ISnapshotSelection oldVersionSnapshotSelection, RENNOTIX.Tools.Editor.Model.Scene scene, ISnapshotSelection newVersionSnapshotSelection) 
        {
            IDictionary<DataVersion, ISnapshotSelection> snapshotSelection = new Dictionary<DataVersion, ISnapshotSelection>();
            snapshotSelection[DataVersion.Old] = oldVersionSnapshotSelection;
            snapshotSelection[DataVersion.New] = newVersionSnapshotSelection;

            using (Progress.Start("Loading data for resource profiler."))
            {
                IDictionary<DataVersion, RuntimeResourceList> oldLists = new Dictionary<DataVersion, RuntimeResourceList>();
                IDictionary<DataVersion, RuntimeResourceList> newLists = new Dictionary<DataVersion, RuntimeResourceList>();

                // By default New is loaded first. When New is a memory tracker snapshot, Old goes
                // first so that its streaming state names, taken from the live scene or a static
                // list, fill cachedStreamingStateNames before the memory tracker load uses them.
                var versions = new[] { DataVersion.New, DataVersion.Old };
                if (RequiresStreamingStateNames(snapshotSelection[DataVersion.New]))
                {
                    versions = new[] { DataVersion.Old, DataVersion.New };
                }

                IEnumerable<FullStreamingStateName> cachedStreamingStateNames = Enumerable.Empty<FullStreamingStateName>();

                foreach (var version in versions)
                {
                    // The list DiffManager holds now is recorded so it can be disposed once it has
                    // been replaced.
                    oldLists[version] = service.DiffManager.GetVersionContents(version);
                    // The Old side is reloaded even if its own selection is unchanged when New is
                    // becoming a memory tracker snapshot, because that reload is what refills the
                    // streaming state names.
                    if (snapshotSelections[version] != snapshotSelection[version] ||
                        (version == DataVersion.Old &&
                         RequiresStreamingStateNames(snapshotSelection[DataVersion.New]) &&
                         snapshotSelections[DataVersion.New] != snapshotSelection[DataVersion.New]))
                    {
                        newLists[version] = GetListForBuild(snapshotSelection[version], scene, ref cachedStreamingStateNames);
                        snapshotSelections[version] = snapshotSelection[version];
                    }
                    else
                    {
                        newLists[version] = oldLists[version];
                    }
                }

                // Both lists are installed together only after every load has finished, and a
                // failed memory tracker load installs null for its side.
                service.DiffManager.SetVersionContents(
                    newLists[DataVersion.Old],
                    newLists[DataVersion.New]);

                foreach (DataVersion version in Enum.GetValues(typeof(DataVersion)))
                {
                    // The live list is owned by LiveManager, and a kept list is still in use. For
                    // example, if Old stays on snapshot A and New moves from Live to B, neither A
                    // nor the live list is disposed.
                    if (oldLists[version] != null && oldLists[version] != service.LiveManager.List && oldLists[version] != newLists[version])
                    {
                        oldLists[version].Dispose();
                    }
                }

                // The event is raised on every call, even when neither selection changed.
                RaiseSnapshotSelectionChanged();
            }
        }

        protected override void DisposeManagedResources()
        {
            // Requesting no snapshot on both sides makes LoadBuilds dispose any lists this class
            // loaded and store null in DiffManager. The service is cleared only afterwards,
            // because LoadBuilds still needs it.
            this.LoadBuilds(InfoFileSelector.NO_SNAPSHOT_SELECTION, null, InfoFileSelector.NO_SNAPSHOT_SELECTION);
            service = null;
        }

        /// <summary>
        /// Returns null for no snapshot and the shared live list for Live. Build and document
        /// selections are passed to LoadStaticList, which can replace streamingStateNames by
        /// reference. An unknown kind fails in debug and otherwise gives an empty list.
        /// </summary>
        private RuntimeResourceList GetListForBuild(ISnapshotSelection snapshotSelection, RENNOTIX.Tools.Editor.Model.Scene scene, ref IEnumerable<FullStreamingStateName> streamingStateNames)
        {
            if (InfoFileSelector.IsNoSnapshotSelection(snapshotSelection))
            {
                return null;
            }

            if (InfoFileSelector.IsLiveSnapshotSelection(snapshotSelection))
            {
                // Because GetFullStreamingStateNames is an iterator, the scene is walked only when
                // the names are enumerated, not at this point.
                streamingStateNames = GetFullStreamingStateNames(scene);
                return service.LiveManager.List;
            }

            var memoryTrackerSnapshotSelection = snapshotSelection as MemoryTrackerSnapshotSelection;
            if (memoryTrackerSnapshotSelection != null)
            {
                return LoadMemoryTrackerSnapshot(memoryTrackerSnapshotSelection, streamingStateNames);
            }

            if (snapshotSelection is BuildInfo || snapshotSelection is ResourceGraphDocumentSnapshotSelection)
            {
                return LoadStaticList(snapshotSelection, ref streamingStateNames);
            }

            G2Debug.Fail("Unknown type of snapshot selection.");
            return new RuntimeResourceList();
        }

        private static bool RequiresStreamingStateNames(ISnapshotSelection snapshotSelection)
        {
            return (snapshotSelection as MemoryTrackerSnapshotSelection) != null;
        }

        /// <summary>
        /// Yields one name for each entity in the scene tree that supports the StreamingState
        /// contract, using the initial value of its m_Name property.
        /// </summary>
        private static IEnumerable<FullStreamingStateName> GetFullStreamingStateNames(RENNOTIX.Tools.Editor.Model.Scene scene)
        {
            foreach (var entity in scene.AllEntitiesRecursive)
            {
                if (Validator.EntitySupportsContract(entity, "StreamingState"))
                {
                    yield return new FullStreamingStateName
                    {
                        entityID = entity.ID,
                        nameProperty = (string)entity.GetInitialPropertyValue("m_Name"),
                        path = entity.Path
                    };
                }
            }
        }

        private static IEnumerable<FullStreamingStateName> GetFullStreamingStateNames(ResourceGraphDocument doc)
        {
            // Streaming states refer to their entity only by ID, so paths are looked up in this
            // map. A repeated ID keeps the last path, and a state whose entity is missing throws
            // KeyNotFoundException during enumeration.
            var entityToPath = new Dictionary<EntityID, string>();
            foreach (var entity in doc.Entities)
            {
                entityToPath[entity.ID] = entity.Path;
            }

            foreach (var streamingState in doc.StreamingStates)
            {
                yield return new FullStreamingStateName
                {
                    entityID = streamingState.StreamingStateEntity,
                    nameProperty = streamingState.Name,
                    path = entityToPath[streamingState.StreamingStateEntity]
                };
            }
        }

        /// <summary>
        /// Gives "(None)", "(Live)", "Scene (Label)" for a build, or the file names joined with
        /// '+'. GetFileNameWithoutExtension removes only the last extension, so "a.mtsnapshot.gz"
        /// becomes "a.mtsnapshot".
        /// </summary>
        internal static string GetSnapshotSelectionDescription(ISnapshotSelection snapshotSelection)
        {
            if (InfoFileSelector.IsNoSnapshotSelection(snapshotSelection))
            {
                return "(None)";
            }

            if (InfoFileSelector.IsLiveSnapshotSelection(snapshotSelection))
            {
                return "(Live)";
            }

            var buildInfo = snapshotSelection as BuildInfo;
            if (buildInfo != null)
            {
                return string.Format("{0} ({1})", buildInfo.SceneName, buildInfo.Label);
            }

            string result = StringUtil.Join("+", snapshotSelection.Paths.Select(Path.GetFileNameWithoutExtension));

            // Example: "alpha_state+beta_state+gamma_state" is 34 characters, so its first 22
            // characters are kept and "..." is added, giving "alpha_state+beta_state..." with a
            // length of exactly 25.
            if (result.Length > MAX_SNAPSHOT_SELECTION_DESCRIPTION_LENGTH)
            {
                result = result.Substring(0, MAX_SNAPSHOT_SELECTION_DESCRIPTION_LENGTH - 3) + "...";
            }

            return result;
        }

        /// <summary>
        /// Non-fatal problems are collected into errors and shown after the progress scope closes.
        /// An IOException shows a warning, disposes the partly built list and returns null, so that
        /// side then shows no data.
        /// </summary>
        private RuntimeResourceList LoadMemoryTrackerSnapshot(MemoryTrackerSnapshotSelection memoryTrackerSnapshotSelection, IEnumerable<FullStreamingStateName> streamingStateNames)
        {
            ICollection<ErrorMessage> errors = new List<ErrorMessage>();
            var list = new RuntimeResourceList();

            using (Progress.Start("Loading memory tracker snapshot"))
            {
                ResourceGraphDocument doc;
                try
                {
                    // The error context uses the folder of the first snapshot path as the origin
                    // for the messages it collects.
                    doc = MemoryTrackerSnapshotLoader.LoadAsResourceGraphDocument(memoryTrackerSnapshotSelection.Paths, streamingStateNames, memoryTrackerSnapshotSelection.AllStatesPresent, new CollectionErrorMessageContext(errors, new FileOrigin(Path.GetDirectoryName(memoryTrackerSnapshotSelection.Paths.First()))));
                }
                catch (IOException ex)
                {
                    TraceSink.TraceError("RuntimeResourceService", "Errors loading profiling information:\n{0}", ex);
                    Dialog.ShowWarning("Errors loading profiling information:\n" + ExceptionFormatter.GetMessagesAsLines(ex));
                    list.Dispose();
                    return null;
                }
                doc.AddToRuntimeResourceList(list, errors, service.PoolInfo);
            }

            if (errors.Count > 0)
            {
                ShowProfilerLoadErrors(errors);
            }

            return list;
        }

        private static void ShowProfilerLoadErrors(IEnumerable<ErrorMessage> errors)
        {
            // All collected errors go into one dialog, one "subject: description" line each, with
            // OK as the only answer.
            var sb = new StringBuilder();
            sb.Append("The following errors occured while loading profiling information:\n");
            foreach (var error in errors)
            {
                sb.Append(error.SubjectName).Append(": ").Append(error.Description).Append("\n");
            }

            Dialog.Ask(new DialogQuestion(
                "Errors loading profiling information.",
                sb.ToString(),
                new[] { DialogQuestion.OK },
                DialogQuestion.OK));
        }

        private void RaiseSnapshotSelectionChanged()
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot cause a null invocation.
            var handler = SnapshotSelectionChanged;
            if (handler != null)
            {
                handler();
            }
        }

        #region Private fields

        private RuntimeResourceService service;
        /// <summary>
        /// The limit includes the three dots added when a description is cut short.
        /// </summary>
        private const int MAX_SNAPSHOT_SELECTION_DESCRIPTION_LENGTH = 25;

        #endregion
    }
}
