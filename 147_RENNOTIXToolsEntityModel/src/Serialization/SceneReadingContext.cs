/*
 * Reads a scene file as a brick context, then takes its one scene entity out as SceneRoot. Both
 * SetData and Read update the root after the base class has filled the unresolved entities.
 */
using System.Linq;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.EntityModel.Serialization
{
    /// <summary>
    /// A context for reading an entity file.
    /// </summary>
    public class SceneReadingContext : BrickReadingContext
    {
        #region Constructors

        public SceneReadingContext ()
            : this (new ReadingContextBehavior())
        {
        }

        public SceneReadingContext (ReadingContextBehavior behavior_)
            : base (behavior_)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// The root entity in the scene.
        /// </summary>
        public EntitySceneData SceneRoot
        {
            get;
            private set;
        }

        #endregion Properties



        #region Public methods

        public override void SetData (ResourceID resource, EntityData entityData)
        {
			base.SetData (resource, entityData);
			UpdateSceneRoot ();
        }

		public override void Read (ToFromXML.EntityDataXMLReader reader)
		{
			base.Read (reader);
			UpdateSceneRoot ();
		}

        #endregion Public methods

        #region Private methods

		private void UpdateSceneRoot ()
		{
			// Find the single scene entity among the unresolved entities.
			SceneRoot = (EntitySceneData) UnresolvedEntities.Single (e => e is EntitySceneData);
			// Removing the root keeps DeserializeScene from later adding it as a child of itself
			// when it attaches all unresolved entities.
			UnresolvedEntities.Remove (SceneRoot);
		}

        #endregion Private methods
    }
}
