/*
 * Loads a project's Actor-Mixer Hierarchy and Events folders under one root path into two item
 * collections. It reads the master audio bus id and its work unit id straight from the
 * Master-Mixer default work-unit file, and it finds the work unit that holds the sound tag
 * templates. A missing templates work unit and any consistency problems go into the caller's
 * ErrorList, while a missing or malformed master-mixer file throws. Save state is the OR of both
 * collections, and a change in either is raised again as one event. Path and description lookups
 * try the actor-mixer collection first, then events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Ralbetro
{
    public class RalbetroDatabase
    {
        /// <summary>
        /// The constructor joins these folder names to the root path, and
        /// SweetTemplatesWorkUnitName is the work unit looked up in the actor-mixer collection for
        /// tag templates.
        /// </summary>
        public const string EventsPathComponent = "Events";
        public const string ActorMixerPathCompanent = "Actor-Mixer Hierarchy";
        public const string SweetTemplatesWorkUnitName = "Sweet_Templates";

        public string ActorMixerHierarchyFullPath { get; private set; }
        public string MasterMixerHierarchyFullPath { get; private set; }
        public string EventsPath { get; private set; }
        public Guid MasterMixerDefaultWorkUnitId { get; private set; }
        public Guid MasterMixerDefaultBusId { get; private set; }

        readonly RalbetroItemCollection actorMixerHierarchy;
        public RalbetroItemCollection ActorMixerHierarchy
        {
            get
            {
                return actorMixerHierarchy;
            }
        }

        readonly RalbetroItemCollection events;
        public RalbetroItemCollection Events
        {
            get
            {
                return events;
            }
        }

        public event System.EventHandler<NeedsToBeSavedChangedEventArgs> NeedsToBeSavedChanged;
        public bool NeedsToBeSaved
        {
            get
            {
                // True while either collection has unsaved changes; both are read on every call,
                // so the value is never cached.
                return actorMixerHierarchy.NeedsToBeSaved || events.NeedsToBeSaved;
            }
        }

        void OnItemCollectionNeedsToBeSavedChanged(object sender, NeedsToBeSavedChangedEventArgs args)
        {
            // Raises the combined flag rather than the sender's own: if actor-mixer goes from
            // unsaved to saved while events still has unsaved changes, subscribers receive true.
            var needsToBeSaved = NeedsToBeSaved;
            NeedsToBeSavedChanged?.Invoke(this, new NeedsToBeSavedChangedEventArgs(needsToBeSaved));
        }

        readonly WorkUnit ralbetroTemplates;
        public IEnumerable<Sound> TagTemplates
        {
            get
            {
                // Only Sound items that are direct children of the templates work unit count, and
                // other children are skipped; a missing work unit yields an empty sequence.
                return ralbetroTemplates == null ? Enumerable.Empty<Sound>() : ralbetroTemplates.Children.OfType<Sound>();
            }
        }

        public RalbetroDatabase(
             string ralbetroRootPath,
             ErrorList issues,
             ProgressMarshaller progress = null, int actorMixerProgressId = 0, int eventsProgressId = 0)
        {
            // Both collections are loaded before the templates lookup, which searches the loaded
            // actor-mixer collection; each collection reports to the shared progress marshaller
            // under its own id.
            ActorMixerHierarchyFullPath = Path.Combine(ralbetroRootPath, ActorMixerPathCompanent);
            MasterMixerHierarchyFullPath = Path.Combine(ralbetroRootPath, "Master-Mixer Hierarchy");
            EventsPath = Path.Combine(ralbetroRootPath, EventsPathComponent);
            actorMixerHierarchy = new RalbetroItemCollection(ActorMixerHierarchyFullPath, DocumentContentType.AudioObjects, new System.Type[] { typeof(WorkUnit) }, progress, actorMixerProgressId);
            events = new RalbetroItemCollection(EventsPath, DocumentContentType.Events, new System.Type[] { typeof(Event), typeof(VirtualFolder) }, progress, eventsProgressId);
            LoadMasterMixerDefaultWorkUnit(MasterMixerHierarchyFullPath);
            ralbetroTemplates = ActorMixerHierarchy.GetItem<WorkUnit>(SweetTemplatesWorkUnitName);
            // A missing or empty templates work unit is reported as an issue rather than thrown,
            // so TagTemplates then yields no templates.
            if (ralbetroTemplates == null || !ralbetroTemplates.Children.Any())
            {
                issues.Add("Unable to load sound tag templates from Work Unit 'Sweet_Templates'");
            }
            // Handlers are attached only after loading and the templates check, and they route
            // each collection's save-state changes into this object's single event.
            actorMixerHierarchy.NeedsToBeSavedChanged += OnItemCollectionNeedsToBeSavedChanged;
            events.NeedsToBeSavedChanged += OnItemCollectionNeedsToBeSavedChanged;
            // The consistency result is dropped here and only the issues added to the list remain,
            // so construction succeeds even when checks fail.
            CheckConsistency(issues);
        }

        public bool CheckConsistency(ErrorList issues)
        {
            // Both checks run before their results are combined, so the events collection still
            // reports its issues when the actor-mixer check fails; writing the two calls as one &&
            // would skip the second.
            var actorMixerResult = actorMixerHierarchy.CheckConsistency(issues);
            var eventsResult = events.CheckConsistency(issues);
            return actorMixerResult && eventsResult;
        }

        private void LoadMasterMixerDefaultWorkUnit(string masterMixerHierarchyPath)
        {
            // We need to get the Ids from the 'Default Work Unit' XML file in the Master Mixer Hierarchy directory.
            // This doesn't appear to get loaded into the Ralbetro project in memory, so we need to load it as
            // a separate XML document (hack).
            var defaultWorkUnitInMasterMixerHierarchy = Path.Combine(masterMixerHierarchyPath, "Default Work Unit.wwu");
            var xdocument = XDocument.Load(defaultWorkUnitInMasterMixerHierarchy);
            var rootElement = xdocument.Root;
            // The work unit id is the root element's ID attribute; Guid.Parse throws
            // FormatException if it is not a GUID.
            MasterMixerDefaultWorkUnitId = Guid.Parse(rootElement.Attribute("ID").Value);
            // Searches Bus elements at any depth and takes the first named 'Master Audio Bus';
            // First throws InvalidOperationException if there is none.
            var masterAudioBusElement = rootElement.Descendants("Bus").First(e => e.Attribute("Name").Value == "Master Audio Bus");
            MasterMixerDefaultBusId = Guid.Parse(masterAudioBusElement.Attribute("ID").Value);
        }

        public string GetPathToItem(RalbetroItem item)
        {
            // The actor-mixer collection wins if both collections hold the id; null means neither
            // one holds the item.
            if (actorMixerHierarchy.HasItem(item.Id))
            {
                return actorMixerHierarchy.GetPathToItem(item);
            }
            else if (events.HasItem(item.Id))
            {
                return events.GetPathToItem(item);
            }
            return null;
        }

        public string GetDescriptionOfItem(RalbetroItem item)
        {
            // Same lookup order as GetPathToItem, with null when neither collection holds the
            // item.
            if (actorMixerHierarchy.HasItem(item.Id))
            {
                return actorMixerHierarchy.GetDescriptionOfItem(item);
            }
            else if (events.HasItem(item.Id))
            {
                return events.GetDescriptionOfItem(item);
            }
            return null;
        }
    }
}
