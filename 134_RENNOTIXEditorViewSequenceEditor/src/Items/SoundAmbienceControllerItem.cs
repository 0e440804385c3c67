/*
 * Mirrors the entity's m_bIsFadeDown flag into a field and shares that field with its item editor.
 * Each editor DataChange writes the field back to the property and raises an item change. An
 * outside property change re-reads the flag, writes it back and pushes it into the editor.
 */
using RENNOTIX.Editor.EntityCommands;

namespace RENNOTIX.Editor.View.SequenceEditor.Items {
    using JetBrains.Annotations;
    using System.ComponentModel;
    using Tools.Editor.Model;
    using Tools.Resource;
    using Tools.SequenceEditorControl;

    [UsedImplicitly]
    internal sealed class SoundAmbienceControllerItem : ItemBase {
        private const string IS_FADEDOWN_PROPERTY_NAME = "m_bIsFadeDown";

        public SoundAmbienceControllerItem(ITrack track, Entity entity)
            : base(track, entity) {
            // The cast throws if the property value is not a bool.
            mIsFadeDown = (bool) EntityInstance.GetPropertyValue(IS_FADEDOWN_PROPERTY_NAME);

            mEditor = new SoundAmbienceControllerItemEditor(this, mIsFadeDown);
            mEditor.DataChange += OnDataChanged;

            Options = TrackItemOptions.None;
        }

        /// <summary>
        /// Writes the item's own field to the property, not a value taken from the editor or event.
        /// IgnorePropertyChange is set only around the write, and observers are told after it.
        /// </summary>
        private void OnDataChanged(object sender, System.EventArgs e) {
            IgnorePropertyChange = true;
            CoreEntityCommands.SetProperty(EntityInstance, IS_FADEDOWN_PROPERTY_NAME, mIsFadeDown);
            IgnorePropertyChange = false;

            RaiseItemChange();
        }

        /// <summary>
        /// Re-reads the property and then goes through the same write-back and change notice as an
        /// editor edit.
        /// </summary>
        private void UpdateDataFromProperty() {
            mIsFadeDown = (bool)EntityInstance.GetPropertyValue(IS_FADEDOWN_PROPERTY_NAME);
            OnDataChanged(this, null);
        }

        public override string DisplayText {
            get {
                return "Sound Ambience Controller";
            }
        }
        public override TrackItemDisplayTextTruncate TruncateEnd
        {
            get
            {
                // The fixed label is truncated on the right when it doesn't fit.
                return TrackItemDisplayTextTruncate.Right;
            }
        }

        protected override void WhenEntityPropertyChanged(Entity entity, string propertyName, object previousValue) {
            base.WhenEntityPropertyChanged(entity, propertyName, previousValue);
            // The reloaded value reaches the editor only after the write-back and item change have
            // run.
            UpdateDataFromProperty();
            mEditor.SetIsFadeDown(mIsFadeDown);
        }

        public override ITrackItemEditor Editor {
            get {
                return mEditor;
            }
        }

        protected override void Dispose(bool disposing) {
            // The handler is removed only once and only on an explicit dispose.
            if (!IsDisposed) {
                if (disposing) {
                    mEditor.DataChange -= OnDataChanged;
                    mEditor = null;
                }
            }
            base.Dispose(disposing);
        }

        #region State
        private bool mIsFadeDown = true;

        private SoundAmbienceControllerItemEditor mEditor;
        #endregion // State
    }
}
