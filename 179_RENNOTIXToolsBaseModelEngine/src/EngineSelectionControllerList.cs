using System.Collections.ObjectModel;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using System.Collections.Generic;
using System.ComponentModel;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.ToolsBase.Model.Engine
{
    // IMPORTANT: Any types used in property operations must be statically registered in EngineMarshallingControllerList's constructor
    /// <summary>
    /// Provides engine operations relating to entity selection over each connection
    /// </summary>
    public class EngineSelectionControllerList : ManagedStrictDisposable, IEngineSelectionController, IEngineSelectionControllerList, IEngineRemotePropertyHost, INotifyPropertyChanged
    {
        private PropertyChangedEventHandler myPropertyChangedHandler;

        private readonly EngineControllerList list;

        private EngineRemoteProperty<bool> selectionLocked;

        internal EngineSelectionControllerList(EngineControllerList list)
        {
            this.list = list;

            // Registered under "SelectionLocked" and false until set. RaisePropertyChanged asserts
            // that any name it gets is a public property of this class, so this string must match
            // the property below.
            selectionLocked = new EngineRemoteProperty<bool>(list, this, "SelectionLocked", false, EngineRemotePropertyFlags.ActiveEngineOnly);
        }

        public void RaisePropertyChanged(string propertyName)
        {
            // Ensure the implementation has this property
            G2Debug.Assert(this.GetType().GetProperty(propertyName) != null);

            // With no subscribers the notification is dropped.
            if (myPropertyChangedHandler != null)
            {
                myPropertyChangedHandler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Raised when any property changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Handlers are kept in a private field so the public RaisePropertyChanged can invoke
            // them from outside the event.
            add { myPropertyChangedHandler += value; }
            remove { myPropertyChangedHandler -= value; }
        }

        /// <summary>
        /// Disables updates to the selection. Entities can still be selected during an edit operation
        /// </summary>
        public bool SelectionLocked
        {
            get
            {
                return selectionLocked.Value;
            }
            set
            {
                selectionLocked.Value = value;
            }

        }

        public bool HasSelection
        {
            get
            {
                // The active engine is read on every call, so the result follows whichever engine
                // is active at that moment.
                return list.ActiveEngine.Selection.HasSelection;
            }
        }

        /// <summary>
        /// Returns a read only collection of the currently selected entities
        /// </summary>
        public ReadOnlyCollection<EntityReference> Selected
        {
            get
            {
                return list.ActiveEngine.Selection.Selected;
            }
        }

        /// <summary>
        /// Sets the current selection
        /// </summary>
        /// <param name="scopePath">The scope path for the selected entities. To select objects in the root scene, this parameter must be null.
        /// To select objects in a nested scene, this parameter must represent the instance of the nested scene in the scene hierarchy.</param>
        /// <param name="selected">The entities to select</param>
        public void SetSelected(List<ulong> scopePath, IEnumerable<EntityReference> selected)
        {
            // Unlike the getters, this goes through the controller list rather than straight to
            // the active engine's selection.
            list.SetSelected(scopePath, selected);
        }

        public event CloneSelectionHandler CloneSelection
        {
            add
            {
                // Forward the event to the active engine
                list.ActiveEngine.Selection.CloneSelection += value;
            }
            // This detaches from whichever engine is active now, so it only undoes an add made
            // while the same engine was active.
            remove
            {
                list.ActiveEngine.Selection.CloneSelection -= value;
            }
        }

        /// <summary>
        /// Raised when a single non-modal object is picked with the mouse
        /// </summary>
        public event ObjectPickedEventHandler ObjectPicked
        {
            add
            {
                list.ActiveEngine.Selection.ObjectPicked += value;
            }
            remove
            {
                list.ActiveEngine.Selection.ObjectPicked -= value;
            }
        }

        /// <summary>
        /// Nothing is owned here. Handlers forwarded to engine selections are not detached on
        /// dispose.
        /// </summary>
        protected override void DisposeManagedResources()
        {
        }
    }
}
