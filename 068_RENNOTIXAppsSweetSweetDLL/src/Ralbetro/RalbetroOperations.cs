/*
 * Static operations that edit an in-memory Ralbetro hierarchy of containers, work units, sounds
 * and events held in a RalbetroItemCollection. Structural edits follow one pattern: detach the
 * item from its parent container, remove it from the collection index, build or convert it, then
 * add it to the collection and attach it to a parent. A work unit maps to a file named after it
 * through MakeWorkUnitFilePath. Deletes, renames and conversions that drop a work unit therefore
 * record delete or move entries in a FileOperationJournal instead of touching disk. SaveWorkUnit
 * writes the work units flagged NeedsToBeSaved, checking each file out through FileManager first.
 * Export drives the shared exporter and puts its added, edited and deleted files under
 * FileManager, while the remaining helpers build sound and event names, resource ids and short
 * hashed ids.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Trace;
using G2RalbetroDataExporterAPI;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Ralbetro
{
    // NOTE: Everything that appears here is in English, and should not be localized.

    public static class RalbetroOperations
    {
        /// <summary>
        /// Runs a full export through the singleton exporter and reports whether every
        /// source-control operation succeeded; failures are appended to issues rather than thrown.
        /// </summary>
        public static bool Export(string ralbetroProjectPath, ErrorList issues, ProgressMarshaller progress, int progressIndex)
        {
            // With the exporter disabled nothing happens, and this counts as success.
            if (!Settings.EnableRalbetroExporterApi)
            {
                return true;
            }

            var exporter = G2RalbetroDataExporterAPI.Exporter.Instance;

            // UnInit comes before Init so that state left on the shared instance by an earlier
            // export is reset before the new project path is loaded.
            exporter.UnInit();
            exporter.Init(ralbetroProjectPath);
            // Progress milestones are 0.1 after init, 0.35, 0.6 and 0.8 after each source-control
            // pass, and 1 after export.
            progress.UpdateProgress(progressIndex, 0.1f);
            
            List<string> toAddFiles = new List<string>();
            List<string> toEditFiles = new List<string>();
            List<string> toDeleteFiles = new List<string>();
            List<string> usedPlugins = new List<string>();
            // PreExport fills the four lists; only the first three drive source control here.
            exporter.PreExport(ref toAddFiles, ref toEditFiles, ref toDeleteFiles, ref usedPlugins);

            // Stays true unless some edit, delete or add fails, and stays true when FileManager is
            // not connected because no operation is attempted.
            bool allCheckOutsWork = true;
            // Edits run first, then deletes, then adds, and each loop continues past failures so
            // every file is attempted.
            if (FileManager.IsConnected)
            {
                foreach (var change in toEditFiles)
                {
                    var checkedOutResult = FileManager.CheckoutFile(change);
                    if (!checkedOutResult)
                    {
                        issues.Add("While doing Ralbetro export: unable to p4 edit " + change
                            + ": " + string.Join("\n\t", FileManager.Errors()));
                        // Clearing the errors stops this file's messages from being repeated in
                        // the next failure's report.
                        FileManager.DiscardErrors();
                    }

                    // A single failure makes the method return false, but later files are still
                    // processed.
                    allCheckOutsWork &= checkedOutResult;
                }
                progress.UpdateProgress(progressIndex, 0.35f);

                foreach (var change in toDeleteFiles)
                {
                    var deleteResult = FileManager.DeleteFile(change);
                    if (!deleteResult)
                    {
                        issues.Add("While doing Ralbetro export: unable to p4 delete " + change
                            + ": " + string.Join("\n\t", FileManager.Errors()));
                        FileManager.DiscardErrors();
                    }

                    allCheckOutsWork &= deleteResult;
                }
                progress.UpdateProgress(progressIndex, 0.6f);

                foreach (var change in toAddFiles)
                {
                    var addResult = FileManager.AddFile(change);
                    if (!addResult)
                    {
                        issues.Add("While doing Ralbetro export: unable to p4 add " + change
                            + ": " + string.Join("\n\t", FileManager.Errors()));
                        FileManager.DiscardErrors();
                    }

                    allCheckOutsWork &= addResult;
                }
                progress.UpdateProgress(progressIndex, 0.8f);
            }

            // The export itself runs whether or not the source-control operations succeeded; only
            // the return value reflects them.
            exporter.Export();
            progress.UpdateProgress(progressIndex, 1f);
            exporter.UnInit();

            return allCheckOutsWork;
        }

        /// <summary>
        /// Recursively removes an item and everything under it, returning the journal of file
        /// deletions and the ids of every removed item.
        /// </summary>
        public static Tuple<FileOperationJournal, HashSet<System.Guid>> Delete(RalbetroItemCollection ralbetroItemCollection, System.Guid nodeId, HashSet<string> p4Cache = null)
        {
            FileOperationJournal fileOperations = new FileOperationJournal();
            HashSet<Guid> deleted = new HashSet<Guid>();

            RalbetroItem item = ralbetroItemCollection.GetItem(nodeId);
            // An unknown id yields an empty journal and an empty id set rather than an error.
            if (item == null)
            {
                return new Tuple<FileOperationJournal, HashSet<Guid>>(fileOperations, deleted);
            }

            RalbetroContainer parentItem = ralbetroItemCollection.GetParentItem(item);
            if (parentItem != null)
            {
                parentItem.RemoveChild(item);
            }

            // The item is detached and unindexed before its children are visited, so the parent's
            // removal never depends on the state of the subtree.
            ralbetroItemCollection.RemoveItem(item);

            deleted.Add(item.Id);

            // A work unit's file is scheduled for deletion; the path derives from its current
            // name.
            if (item is WorkUnit)
            {
                string path = MakeWorkUnitFilePath(ralbetroItemCollection.RootPath, item as WorkUnit);
                fileOperations.AddDeleteFileOperation(path);
            }

            if (item is RalbetroContainer)
            {
                RalbetroContainer container = (item as RalbetroContainer);
                // The children are copied first because each recursive call detaches a child,
                // which would change the list being enumerated.
                List<RalbetroItem> children = container.Children.ToList();
                foreach (var child in children)
                {
                    var partialResult = Delete(ralbetroItemCollection, child.Id, p4Cache);
                    fileOperations.AddOperations(partialResult.Item1);
                    deleted.AddRange(partialResult.Item2);
                }
            }

            return new Tuple<FileOperationJournal, HashSet<Guid>>(fileOperations, deleted);
        }

        /// <summary>
        /// Renames an item; only a work unit produces a journal entry, because only its name
        /// determines a file path.
        /// </summary>
        public static FileOperationJournal RenameItem(RalbetroItemCollection collection, RalbetroNamedItem item, string newName)
        {
            FileOperationJournal fileOperations = new FileOperationJournal();
            
            if (item is WorkUnit)
            {
                // Work Unit file has already been P4 open for changes
                // edit -> rename -> readd

                var workUnit = item as WorkUnit;
                // The old path must be taken before the rename, since MakeWorkUnitFilePath reads
                // the name; with root R, renaming A to B journals a move from R/A.wwu to R/B.wwu.
                string oldPath = MakeWorkUnitFilePath(collection.RootPath, workUnit);

                // move the item itself in the collection
                workUnit.SetNameInternal(newName);

                // move the reference in the parent collection (there will always be one)
                var referenceSlot = collection.GetReferenceWorkUnit(workUnit);
                // The parent's reference slot is renamed too, so the reference and the work unit
                // keep the same name.
                referenceSlot.SetNameInternal(newName);

                string newPath = MakeWorkUnitFilePath(collection.RootPath, workUnit);
                
                fileOperations.AddMoveFileOperation(oldPath, newPath);
            }
            else
            {
                // Non-work-unit items are renamed in place and the returned journal stays empty.
                item.SetNameInternal(newName);
            }
            return fileOperations;
        }

        /// <summary>
        /// The "as" cast returns null if the conversion function produces anything other than a
        /// VirtualFolder.
        /// </summary>
        public static VirtualFolder ConvertToVirtualFolder(RalbetroItemCollection ralbetroItemCollection, RalbetroContainer container, FileOperationJournal fileOperations)
        {
            RalbetroContainer result = ConvertContainerInternal(ralbetroItemCollection, container,
                VirtualFolder.FromContainer, fileOperations);

            return result as VirtualFolder;
        }

        /// <summary>
        /// Replaces a container with a work unit built from it under the same parent; no journal
        /// entry is recorded for the new work unit.
        /// </summary>
        public static WorkUnit ConvertToWorkUnit(RalbetroItemCollection ralbetroItemCollection, RalbetroContainer container)
        {
            RalbetroContainer parent = container.ParentItem;
            parent.RemoveChild(container);
            ralbetroItemCollection.RemoveItem(container);

            var workUnit = WorkUnit.FromContainer(container);
            ralbetroItemCollection.AddItem(workUnit);
            parent.AddChild(workUnit);
            return workUnit;
        }

        public static RandomSequenceContainer ConvertToRandomOrSequenceContainer(RalbetroDatabase database, RalbetroItemCollection ralbetroItemCollection, RalbetroContainer oldContainer, bool isRandom, FileOperationJournal fileOperations)
        {            
            RandomSequenceContainer result 
                = ConvertContainerInternal(ralbetroItemCollection, oldContainer, RandomSequenceContainer.FromContainer, fileOperations) as RandomSequenceContainer;

            // The converted container is pointed at the database's default master mixer bus and
            // work unit, then its random or sequence mode is set.
            result.SetMasterMixer(database.MasterMixerDefaultBusId, database.MasterMixerDefaultWorkUnitId);
            result.IsRandom = isRandom;
            return result;
        }

        public static SwitchContainer ConvertToSwitchContainer(RalbetroDatabase database, RalbetroItemCollection ralbetroItemCollection, RalbetroContainer oldContainer, FileOperationJournal fileOperations)
        {
            RalbetroContainer result = ConvertContainerInternal(ralbetroItemCollection, oldContainer, SwitchContainer.FromContainer, fileOperations);

            result.SetMasterMixer(database.MasterMixerDefaultBusId, database.MasterMixerDefaultWorkUnitId);

            return result as SwitchContainer;
        }

        /// <summary>
        /// Dispatches a container conversion by target type and returns the object that now
        /// occupies the container's place.
        /// </summary>
        public static RalbetroContainer ConvertContainer(RalbetroDatabase database, RalbetroItemCollection collection, RalbetroContainer container, ContainerType newType, FileOperationJournal fileOperations)
        {
            // Converting to the current type is a no-op: the same object comes back and no journal
            // entries are added.
            if (container.ContainerType == newType)
            {
                return container;
            }

            switch (newType)
            {
                case ContainerType.RandomContainer:
                    container = ConvertToRandomOrSequenceContainer(database, collection, container, true, fileOperations);
                    break;
                case ContainerType.SequenceContainer:
                    container = ConvertToRandomOrSequenceContainer(database, collection, container, false, fileOperations);
                    break;
                case ContainerType.SwitchContainer:
                    container = ConvertToSwitchContainer(database, collection, container, fileOperations);
                    break;
                case ContainerType.VirtualFolder:
                    container = ConvertToVirtualFolder(collection, container, fileOperations);
                    break;
                case ContainerType.WorkUnit:
                    container = ConvertToWorkUnit(collection, container);
                    break;
                default:
                    // For an unsupported target the debug failure is raised and the original
                    // container is returned unchanged.
                    G2Debug.Fail("Unable to convert to " + newType);
                    break;
            }

            // Callers must continue with this returned reference, since after a conversion the old
            // object is no longer in the collection or under its parent.
            return container;
        }

        /// <summary>
        /// Shared conversion step: unhook the old container, build its replacement with
        /// conversionFunc, then register and attach the replacement under the same parent.
        /// </summary>
        private static RalbetroContainer ConvertContainerInternal(RalbetroItemCollection ralbetroItemCollection, RalbetroContainer oldContainer, Func<RalbetroContainer, RalbetroContainer> conversionFunc, FileOperationJournal fileOperations)
        {
            // remove from its parent
            RalbetroContainer parent;
            var workUnit = oldContainer as WorkUnit;
            if (workUnit != null)
            {
                parent = ralbetroItemCollection.GetParentItem(workUnit);
                parent.RemoveChild(workUnit);
                ralbetroItemCollection.RemoveItem(workUnit);

                // A work unit being converted stops being a file of its own, so its root XML
                // element is detached and its file is journaled for deletion.
                workUnit.LocalRootElement.Remove();
            
                var path = MakeWorkUnitFilePath(ralbetroItemCollection.RootPath, workUnit);
                // The path is computed from the work unit's current name, which is still intact at
                // this point.
                fileOperations.AddDeleteFileOperation(path);
            }
            else
            {
                parent = oldContainer.ParentItem;
                parent.RemoveChild(oldContainer);
                ralbetroItemCollection.RemoveItem(oldContainer);
            }

            // do the conversion
            var newContainer = conversionFunc.Invoke(oldContainer);

            // then add it back around
            ralbetroItemCollection.AddItem(newContainer);
            // The parent was captured before removal, which lets the new container take the old
            // one's place under that parent.
            parent.AddChild(newContainer);
            return newContainer;
        }

        /// <summary>
        /// Inserts an actor mixer, named after root, between root and all of root's current
        /// children.
        /// </summary>
        public static ActorMixer AddActorMixer(RalbetroDatabase database, RalbetroItemCollection ralbetroItemCollection, RalbetroContainer root)
        {
            var actorMixer = new ActorMixer(root.Name, database.MasterMixerDefaultBusId, database.MasterMixerDefaultWorkUnitId);

            ralbetroItemCollection.AddItem(actorMixer);

            // Iterates over a copy because RemoveChild changes root's children; with children A
            // and B, the result is root → mixer → A, B.
            foreach (RalbetroItem item in root.Children.ToArray())
            {
                root.RemoveChild(item);
                actorMixer.AddChild(item);
            }

            // The mixer is attached only after the children have moved, so it is not moved into
            // itself.
            root.AddChild(actorMixer);

            return actorMixer;
        }

        /// <summary>
        /// Removes the selected ActorMixer from the hierarchy, hanging any children up to its parent
        /// </summary>
        /// <returns>Returns the parent Container of the removed ActorMixer</returns>
        public static RalbetroContainer RemoveActorMixer(RalbetroItemCollection ralbetroItemCollection, Guid actorMixerId)
        {
            // The null check happens only in the debug assert; a wrong id or type leaves
            // actorMixer null.
            var actorMixer = ralbetroItemCollection.GetItem(actorMixerId) as ActorMixer;
            G2Debug.Assert(actorMixer != null, "Unrecognized GUID or not an ActorMixer");

            RalbetroContainer parent = actorMixer.ParentItem;

            // A copy is iterated because RemoveChild alters the mixer's children while they are
            // moved up to its parent.
            foreach (RalbetroItem originalParent in actorMixer.Children.ToArray())
            {
                actorMixer.RemoveChild(originalParent);
                parent.AddChild(originalParent);
            }
            // The mixer is detached only after it has been emptied, so none of its children is
            // lost.
            parent.RemoveChild(actorMixer);

            return parent;
        }

        /// <summary>
        /// Returns the sound for a dialog line, reusing an existing one when possible, and
        /// guarantees it has an audio file source for the script's default language.
        /// </summary>
        public static Sound EnsureSound(RalbetroDatabase database, RalbetroItemCollection ralbetroItemCollection, string soundName, RalbetroContainer container, DialogItemModel dialogItem, HashSet<string> p4Cache = null)
        {
            ScriptModel script = dialogItem.ParentConversationModel.ParentScript;

            // Builds a source for the given language that points at the dialog item's sound file
            // sub-path, then attaches and registers it under the sound.
            Action<Sound, string> EnsureSoundFileSource = delegate(Sound parentSound, string languageCode)
            {
                var soundFileSource = new AudioFileSource(soundName)
                {
                    Language = script.SupportedLanguages[languageCode],
                    AudioFile = dialogItem.GetSoundFileSubPath(),
                };

                parentSound.AddChild(soundFileSource);
                ralbetroItemCollection.AddItem(soundFileSource);
            };

            Sound sound = null;
            // The stored GUID is searched across the whole collection, so a sound found this way
            // is returned where it already sits, even outside container.
            if (dialogItem.RalbetroSoundItemGuid != null)
            {
                sound = ralbetroItemCollection.GetItem((Guid) dialogItem.RalbetroSoundItemGuid) as Sound;

                // if this guid does not point to a valid sound, we'll also try name matching later
                if (sound == null)
                {
                    TraceSink.TraceWarning("Unable to find sound object by guid {0}, searching by name {1}",
                        dialogItem.RalbetroSoundItemGuid.ToString(), soundName);
                }
            }

            // try name if we don't have a sound yet
            if(sound == null)
            {
                // The name fallback checks only container's direct Sound children and ignores
                // case, so "Line_01" matches "line_01".
                sound = container.Children.OfType<Sound>().FirstOrDefault(e => string.Equals(e.Name, soundName, StringComparison.InvariantCultureIgnoreCase));
            }
            string defaultLanguageCode = script.DefaultLanguageCode;

            // Only the default language is checked; sources for other languages are neither
            // created nor inspected.
            if (sound != null)
            {
                // if no file audio source exists for the default language, create it
                AudioFileSource audioFileSource = sound.Children.OfType<AudioFileSource>().FirstOrDefault(
                    e => string.Equals(e.Language, script.SupportedLanguages [defaultLanguageCode]));
                if (audioFileSource == null)
                {
                    EnsureSoundFileSource(sound, defaultLanguageCode);
                }
            }
            else
            {
                // A new sound is created as a voice sound on the database's default master mixer
                // bus and work unit.
                sound = new Sound(soundName, Sound.SoundType.Voice, database.MasterMixerDefaultBusId, database.MasterMixerDefaultWorkUnitId);
                // The template result is not checked, so a missing sound or template does not stop
                // the sound from being created.
                ApplySoundTagTemplate(database, dialogItem);

                // if we don't have a source, let's create it
                EnsureSoundFileSource(sound, defaultLanguageCode);

                // Attaching and registering happen after the source is added, so the sound enters
                // the hierarchy already holding its default-language source.
                container.AddChild(sound);
                ralbetroItemCollection.AddItem(sound);
            }

            return sound;
        }

        /// <summary>
        /// Creates a named container of the requested type under parentContainer; the result is
        /// null whenever an issue is recorded.
        /// </summary>
        public static RalbetroContainer AddNewContainer(RalbetroDatabase database, RalbetroItemCollection ralbetroItemCollection, ContainerType containerType, string name, RalbetroContainer parentContainer, ErrorList issues)
        {
            G2Debug.Assert(parentContainer != null, "Must pass a parent container");

            // The duplicate check is an exact, case-sensitive comparison against names among the
            // parent's direct children.
            if (parentContainer.ChildrenWithNames.Any(item => item.Name == name))
            {
                issues.Add("A child called '" + name + "' already exists in " + ralbetroItemCollection.GetPathToItem(parentContainer));
                return null;
            }

            RalbetroContainer container = null;
            switch (containerType)
            {
                case ContainerType.RandomContainer:
                    container = AddNewRandomContainer(database, ralbetroItemCollection, parentContainer, name);
                    break;
                case ContainerType.SequenceContainer:
                    container = AddNewSequenceContainer(database, ralbetroItemCollection, parentContainer, name);
                    break;
                case ContainerType.SwitchContainer:
                    container = AddNewSwitchContainer(database, ralbetroItemCollection, parentContainer, name);
                    break;
                case ContainerType.WorkUnit:
                    container = AddNewWorkUnit(ralbetroItemCollection, parentContainer, name);
                    break;
                case ContainerType.VirtualFolder:
                    container = AddNewVirtualFolder(ralbetroItemCollection, parentContainer, name);
                    break;
                default:
                    // Unsupported types add an issue and leave container null.
                    issues.Add("Unsupported container type '" + containerType + "' requested for '" + name + "'");
                    break;
            }
            return container;
        }

        /// <summary>
        /// Registers the new work unit and attaches it; unlike AddNewContainer, it performs no
        /// duplicate-name check.
        /// </summary>
        public static WorkUnit AddNewWorkUnit(RalbetroItemCollection ralbetroItemCollection, RalbetroContainer parentContainer, string name)
        {
            WorkUnit workUnit = new WorkUnit(name);
            ralbetroItemCollection.AddItem(workUnit);
            parentContainer.AddChild(workUnit);
            return workUnit;
        }

        public static VirtualFolder AddNewVirtualFolder(RalbetroItemCollection ralbetroItemCollection, RalbetroContainer rootContainer, string name)
        {
            var virtualFolder = new VirtualFolder(name);
            ralbetroItemCollection.AddItem(virtualFolder);
            rootContainer.AddChild(virtualFolder);
            return virtualFolder;
        }

        public static SwitchContainer AddNewSwitchContainer(RalbetroDatabase database, RalbetroItemCollection collection, RalbetroContainer parentContainer, string name)
        {
            SwitchContainer switchContainer = new SwitchContainer(name, database.MasterMixerDefaultBusId, database.MasterMixerDefaultWorkUnitId);
            collection.AddItem(switchContainer);
            parentContainer.AddChild(switchContainer);
            return switchContainer;
        }

        public static RandomSequenceContainer AddNewRandomContainer(RalbetroDatabase database, RalbetroItemCollection collection, RalbetroContainer parent, string name)
        {
            return AddNewRandomOrSequenceContainer(database, collection, parent, name, true);
        }

        public static RandomSequenceContainer AddNewSequenceContainer(RalbetroDatabase database, RalbetroItemCollection collection, RalbetroContainer parent, string name)
        {
            return AddNewRandomOrSequenceContainer(database, collection, parent, name, false);
        }

        private static RandomSequenceContainer AddNewRandomOrSequenceContainer(RalbetroDatabase database, RalbetroItemCollection ralbetroItemCollection, RalbetroContainer parentContainer, string name, bool isRandom)
        {
            // The constructor's last argument is always true here; random versus sequence mode is
            // chosen afterwards through IsRandom.
            RandomSequenceContainer container = new RandomSequenceContainer(name, database.MasterMixerDefaultBusId, database.MasterMixerDefaultWorkUnitId, true);
            ralbetroItemCollection.AddItem(container);
            parentContainer.AddChild(container);
            container.IsRandom = isRandom;
            return container;
        }

        /// <summary>
        /// Writes one work unit to its file when it is flagged as modified; unmodified work units
        /// are skipped entirely.
        /// </summary>
        public static void SaveWorkUnit(RalbetroItemCollection collection, WorkUnit workUnit, HashSet<string> p4Cache = null)
        {
            string saveTo = MakeWorkUnitFilePath(collection.RootPath, workUnit);

            // Save the file...
            if (workUnit.NeedsToBeSaved)
            {
                var document = workUnit.LocalRootElement.Document;
                // A work unit whose element has no document yet is wrapped in a new
                // RalbetroDocument and an XDocument with a UTF-8 declaration before saving.
                if (document == null)
                {
                    var defnRoot = new RalbetroDocument(collection.ContentType) {ContentItem = workUnit, Id = workUnit.Id};
                    document = new XDocument(new XDeclaration("1.0", "utf-8", null));
                    document.Add(defnRoot.LocalRootElement);
                }

                // With a cache, each path is checked out at most once across repeated saves; with
                // no cache, every save checks the file out again.
                if (p4Cache == null || !p4Cache.Contains(saveTo))
                {
                    // The checkout result is not inspected; the write below is attempted either
                    // way.
                    FileManager.CheckoutFile(saveTo);
                    if (p4Cache != null)
                    {
                        p4Cache.Add(saveTo);
                    }
                }
                // File.CreateText creates the file or overwrites it, writing UTF-8.
                using (StreamWriter writer = File.CreateText(saveTo))
                {
                    document.Save(writer);
                }
                // The flag is cleared only after a successful write, so an exception leaves the
                // work unit marked for another save.
                workUnit.NeedsToBeSaved = false;
            }
        }

        /// <summary>
        /// Scans the whole index and returns the flagged work units in index order.
        /// </summary>
        public static List<WorkUnit> GetAllModifiedWorkUnits(RalbetroItemCollection collection)
        {
            var results = new List<WorkUnit>();
            foreach (var item in (from item in collection.Index where item is WorkUnit select item))
            {
                WorkUnit workUnit = item as WorkUnit;
                if (workUnit.NeedsToBeSaved)
                {
                    results.Add(workUnit);
                }
            }
            return results;
        }

        /// <summary>
        /// Saves every flagged work unit, then clears the collection's own modified flag.
        /// </summary>
        public static void SaveAllModifiedWorkUnits(RalbetroItemCollection collection, HashSet<string> p4Cache = null, ProgressMarshaller progress = null, int progressIndex = 0)
        {
            TraceSink.TraceInfo("sweet", "SaveAllModifiedWorkUnits {0} begin...", collection.Name);

            int index = 0;
            var modified = GetAllModifiedWorkUnits(collection).ToList();
            foreach (WorkUnit workUnit in modified)
            {
                index++;

                if (progress != null)
                {
                    // Progress is reported before each save; with 4 work units it reads 0.25, 0.5,
                    // 0.75 and 1. With none, the loop is skipped and no division happens.
                    progress.UpdateProgress(progressIndex, (float)index/(float)modified.Count);
                }

                SaveWorkUnit(collection, workUnit, p4Cache);
            }

            // This is reached only if every save completed, because an exception would propagate
            // first.
            collection.NeedsToBeSaved = false;

            if (progress != null)
            {
                progress.UpdateProgress(progressIndex, 1f);
            }

            TraceSink.TraceInfo("sweet", "... SaveAllModifiedWorkUnits {0} end", collection.Name);
        }

        /// <summary>
        /// Creates a play event targeting target, places it under the given container and registers
        /// both the event and its action.
        /// </summary>
        public static Event CreatePlayEvent(RalbetroDatabase database, RalbetroContainer parentRalbetroContainer, RalbetroNamedItem target, string name)
        {
            Event playEvent = new Event(name);
            Action action;
            // The action exists only once UpdateFirstTarget hands it back, which is why
            // registration comes afterwards.
            playEvent.UpdateFirstTarget(target, out action);

            parentRalbetroContainer.AddChild(playEvent);

            database.Events.AddItem(playEvent);
            database.Events.AddItem(action);

            return playEvent;
        }


        /// <summary>
        /// Outcome of ApplySoundTagTemplate: applied, no sound for the dialog item, or no template
        /// matching its sound tag.
        /// </summary>
        public enum ApplySoundTagTemplateResult
        {
            Succeeded,
            FailedNoSound,
            FailedTemplateMissing
        }

        /// <summary>
        /// Applies the tag template named by the dialog item's "SoundTag" column to the item's
        /// sound.
        /// </summary>
        public static ApplySoundTagTemplateResult ApplySoundTagTemplate(RalbetroDatabase database, DialogItemModel dialogItemModel, HashSet<string> p4Cache = null)
        {
            Sound sound = dialogItemModel.GetRalbetroSoundItem(database);
            if(sound == null)
            {
                return ApplySoundTagTemplateResult.FailedNoSound;
            }
            string soundTag = dialogItemModel.ObtainCustomColumnValue("SoundTag");

            // Template names are compared exactly and case-sensitively.
            var templates = database.TagTemplates.Where(s => s.Name == soundTag).ToList();
            if(!templates.Any())
            {
                
                return ApplySoundTagTemplateResult.FailedTemplateMissing;
            }
            // When several templates share the name, the first in database order wins.
            sound.ApplyTemplate(templates.First());
            return ApplySoundTagTemplateResult.Succeeded;
        }

        /// <summary>
        /// Strips both the directory and the extension, so "vo/line_01.wav" becomes "line_01".
        /// </summary>
        public static string MakeSoundName(DialogItemModel dialogItem)
        {
            return Path.GetFileNameWithoutExtension(dialogItem.SoundFile);
        }

        /// <summary>
        /// Event names are "Play_" followed by the cleaned name; folder "Intro (Part 2)" becomes
        /// "Play_Intro_Part_2_".
        /// </summary>
        public static string MakeEventName(Folder folder)
        {
            return "Play_" + StripIllegalEventChars(folder.Name);
        }

        public static string MakeEventName(ConversationModel conversation)
        {
            return "Play_" + StripIllegalEventChars(conversation.Name);
        }

        public static string MakeEventName(DialogItemModel dialogItem)
        {
            return "Play_" + StripIllegalEventChars(dialogItem.UniqueHumanReadableId);
        }

        /// <summary>
        /// Each run of plus signs, whitespace or parentheses becomes a single underscore; for
        /// example, "a + (b)" becomes "a_b_". A null name makes Regex.Replace throw.
        /// </summary>
        public static string StripIllegalEventChars(string name)
        {
            // A new Regex is built on every call.
            var regex = new Regex(@"[\+\s()]+");
            string newName = regex.Replace(name, @"_");
            return newName;
        }

        /// <summary>
        /// The name is used verbatim as the file name; no characters are escaped.
        /// </summary>
        public static string MakeWorkUnitFilePath(string basePath, WorkUnit workUnit)
        {
            return Path.Combine(basePath, workUnit.Name + ".wwu");
        }

        /// <summary>
        /// Builds the expected exported file path of a play event and converts it into a resource
        /// id.
        /// </summary>
        public static ResourceID MakeEventResourceId(ScriptModel script, Folder parentFolder, string playEventName)
        {
            // event directory path
            string eventPath = script.GetPathToFolder(parentFolder, false);

            // With root R, events root work unit E, folder path F and event name N, the result is
            // R/ExportedRalbetroData/Events/E/F/N.ralbetroEvent.
            string eventBasePath = Path.Combine(script.RalbetroRootPathAbsolute, "ExportedRalbetroData", "Events");
            string eventFullPath = Path.Combine(eventBasePath, script.EventsRootWorkUnitName, eventPath, playEventName + ".ralbetroEvent");

            // convert to a g2 file path
            return Singleton<ResourceDatabase>.Instance.ConvertFilePathToResourceID(eventFullPath);
        }

		// From http://en.wikipedia.org/wiki/Fowler_Noll_Vo_Hash
		public static uint GenerateShortIdFromGuid(Guid guid)
		{
			// 32-bit FNV-1 hash over the GUID's bytes, folded into 30 bits; the constants are the
			// standard 32-bit FNV offset basis and prime.
			const uint FNV_OFFSET_BASIS = 2166136261;
			const uint FNV_PRIME = 16777619;
			const uint BITMASK_MOD_2_30 = (1 << 30) - 1;

			uint hash = FNV_OFFSET_BASIS;
			// ToByteArray yields 16 bytes with the first three GUID fields little-endian, so the
			// hash depends on that byte order, not on the GUID's text form.
			byte[] buffer = guid.ToByteArray();
			foreach (byte b in buffer)
				unchecked
				{
					// Multiply-then-xor is the FNV-1 order; unchecked lets the product wrap modulo
					// 2^32 instead of throwing.
					hash *= FNV_PRIME;
					hash ^= b;
				}

			// XOR-folds the top 2 bits into the low 30, so the result is always below 2^30; a hash
			// of 0xC0000001 gives 3 ^ 1 = 2.
			return (hash >> 30) ^ (hash & BITMASK_MOD_2_30);
		}
    }
}
