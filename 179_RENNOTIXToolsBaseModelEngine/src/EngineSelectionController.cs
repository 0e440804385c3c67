/*
 * Keeps the selection last set for one engine, sends it over that engine's connection with the
 * references mapped by the engine, and raises ObjectPicked and CloneSelection when the engine
 * reports picks or clone requests. The stored list is replaced on each set, never changed in
 * place.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.ToolsBase.Model.EngineInterface;

namespace RENNOTIX.ToolsBase.Model.Engine
{
    /// <summary>
    /// Selection of one engine: keeps the entities last selected in it, sends selections to the engine
    /// and raises the picking events the engine calls back with.
    /// </summary>
    public class EngineSelectionController : ManagedStrictDisposable, IEngineSelectionController
    {
        private readonly EngineController engine;

        private List<EntityReference> selected;

        internal EngineSelectionController(EngineController engine)
        {
            this.engine = engine;
        }

        /// <summary>
        /// True once a selection was set, even an empty one.
        /// </summary>
        public bool HasSelection
        {
            get { return selected != null; }
        }

        public ReadOnlyCollection<EntityReference> Selected
        {
            // A null selection reads as a new empty list; otherwise the wrapper shows the stored
            // list, and since SetSelected swaps in a new list, a collection taken earlier keeps
            // showing the old selection.
            get { return new ReadOnlyCollection<EntityReference>(selected ?? new List<EntityReference>()); }
        }

        internal IEnumerable<EntityReference> CurrentSelection
        {
            get { return Selected; }
        }

        public event CloneSelectionHandler CloneSelection;

        public event ObjectPickedEventHandler ObjectPicked;

        public void SetSelected(List<ulong> scopePath, IEnumerable<EntityReference> selected)
        {
            // Copied so later changes to the caller's sequence do not alter the stored selection;
            // it is stored before sending, so it stands even if the call throws.
            this.selected = selected.ToList();
            engine.Connection.CallNoReturn(false, "SetSelected", scopePath, engine.MapEntityReferences64(this.selected));
        }

        internal void HandleObjectPicked(List<List<ScopedER64>> picked, int modifiers)
        {
            if (ObjectPicked != null)
            {
                // The picked references are mapped only when someone listens.
                ObjectPicked(engine.MapEntityReferences64(picked), modifiers);
            }
        }

        internal void HandleCloneSelection(bool cloneChildren)
        {
            if (CloneSelection != null)
            {
                CloneSelection(cloneChildren);
            }
        }

        protected override void DisposeManagedResources()
        {
        }
    }
}
