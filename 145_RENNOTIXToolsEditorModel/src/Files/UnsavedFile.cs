using System;
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;

using G2 = RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.EntityModel.Serialization;

namespace RENNOTIX.Tools.Editor.Model.Files {
    /// <summary>
    /// A class created to support the case of creating a brand new scene.
    /// The "empty scene" needs to be able to be saved like all the other scenes, but we
    /// don't want to save it into the project! That will allow us to prompt the user the
    /// first time they try to save, then be saved wherever they want.
    /// </summary>
    public class UnsavedFile : SceneFile {

        /// <summary>
        /// An empty resource ID keeps the file out of the project until the user picks a location
        /// on the first save.
        /// </summary>
        public UnsavedFile() : base(G2.ResourceID.Empty) {
            IsReadOnly = false;
            Exists = false;
        }

        /// <summary>
        /// The scene becomes a root entity of this file and registers the file as its brick.
        /// </summary>
        public void Attach(Scene scene) {
            AddRootEntity(scene);
            scene.RegisterBrick(this);
        }

        public override string Name {
            get {
                return "Scene (unsaved)";
            }
        }

        public static G2.ResourceID ConstructDefaultResourceID() {
            return new G2.ResourceID("assembly:/scene.unsaved");
        }

        /// <summary>
        /// Left empty so the state set in the constructor (writable, not existing) is never
        /// overwritten.
        /// </summary>
        public override void UpdateResourceState() {
            // This does nothing, because we never actually write 
            // this scene to our project, so any state we set in 
            // the constructor should never be changed.
        }

        /// <summary>
        /// Only recovery saves are allowed. They go through a temporary SceneFile at the fixed
        /// default resource ID.
        /// </summary>
        protected override void Save(bool inRecoveryMode) {
            if (inRecoveryMode) {
                G2.ResourceID recoveryResourceId = ConstructDefaultResourceID();
                using (SceneFile recoveryFile = new SceneFile(recoveryResourceId)) {
                    // Borrows the root entities only long enough to write them. Clearing
                    // afterwards keeps the disposed temporary file from holding onto the scene's
                    // entities.
                    recoveryFile.RootEntitiesModifiable.AddRange(RootEntities);
                    EntityFile.SaveFile(recoveryFile);
                    recoveryFile.RootEntitiesModifiable.Clear();
                }
            } else {
                // A normal save must first replace this object with a real scene, include or
                // template file.
                throw new InvalidOperationException("Cannot save UnsavedFile directly. Must first be replaced by a scene/include/template file.");
            }
        }
    }
}
