/*
 * Evaluates a scene predicate against the entity selection of a named selection context,
 * re-running it when that selection, the scene hierarchy or the context entity changes. A
 * cardinality constraint wraps the predicate so that Single depends on a single selected entity. A
 * flags mask opts into extra triggers: interface or extra-data changes on selected entities,
 * property changes on them, and hierarchy adds or moves. Bind and UnBind subscribe and unsubscribe
 * the same events from the same mask. With NotifyProperty, the selectedEntities set records which
 * entities currently carry a property-change handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.Conditions
{
    public enum SelectionCardinalityConstraint
    {
        Single,
        Multiple
    }

    /// <summary>
    /// Flags combine bitwise, for example Interface | Hierarchy gives 9, and each bit is tested
    /// separately with &amp;.
    /// </summary>
    [Flags]
    public enum SelectionContentChangeMask
    {
        None = 0,
        Interface = 1,
        ExtraData = 2,
        NotifyProperty = 4,
        Hierarchy = 8
    }

    public class SelectionCondition : SceneCondition
    {
        private readonly SelectionCardinalityConstraint cardinalityConstraint;
        private readonly SelectionContentChangeMask contentChangeMask;
        private readonly string selectionContext;
        /// <summary>
        /// Holds the entities subscribed to PropertyChanged; it is only filled when NotifyProperty
        /// is set, and it is compared against the live selection to find what to add or remove.
        /// </summary>
        private readonly Set<Entity> selectedEntities = new Set<Entity>();

        /// <summary>
        /// Defaults to Multiple with no extra triggers, so the predicate runs unwrapped on
        /// selection, removal and context-entity events.
        /// </summary>
        public SelectionCondition(string id, string selectionContext, SceneConditionDelegate condition)
            : this(
                id,
                selectionContext,
                SelectionCardinalityConstraint.Multiple,
                SelectionContentChangeMask.None,
                condition
                )
        {
        }

        public SelectionCondition(
            string id, string selectionContext,
            SelectionCardinalityConstraint cardinalityConstraint,
            SelectionContentChangeMask contentChangeMask,
            SceneConditionDelegate condition
            )
            : base(id, WrapSingleSelectionCondition(selectionContext, condition, cardinalityConstraint))
        {
            G2Debug.Assert(selectionContext != null);

            this.contentChangeMask = contentChangeMask;
            this.cardinalityConstraint = cardinalityConstraint;
            this.selectionContext = selectionContext;
            // Called last so Bind sees selectionContext and contentChangeMask already set.
            this.Initialize();
        }

        protected override void Bind(Scene scene)
        {
            // The name "Active" is matched literally and follows the selection manager's active
            // selection instead of a named context.
            if (selectionContext == "Active")
            {
                Singleton<SelectionManager>.Instance.ActiveSelectionChanged += OnSelectionChanged;
            }
            else
            {
                Singleton<SelectionManager>.Instance.GetSelectionContext(selectionContext).SelectionChanged +=
                    OnSelectionChanged;
            }
            scene.HierarchyChanged += scene_HierarchyChanged;
            scene.ContextEntityChanged += scene_ContextEntityChanged;

            if ((contentChangeMask & SelectionContentChangeMask.Interface) != 0)
            {
                scene.EntityInterfaceChanged += scene_EntityInterfaceChanged;
            }
            if ((contentChangeMask & SelectionContentChangeMask.ExtraData) != 0)
            {
                scene.EntityExtraDataChanged += scene_EntityExtraDataChanged;
            }
        }

        protected override void UnBind(Scene scene)
        {
            if (selectionContext == "Active")
            {
                Singleton<SelectionManager>.Instance.ActiveSelectionChanged -= OnSelectionChanged;
            }
            else
            {
                Singleton<SelectionManager>.Instance.GetSelectionContext(selectionContext).SelectionChanged -=
                    OnSelectionChanged;
            }
            scene.HierarchyChanged -= scene_HierarchyChanged;
            scene.ContextEntityChanged -= scene_ContextEntityChanged;

            if ((contentChangeMask & SelectionContentChangeMask.Interface) != 0)
            {
                scene.EntityInterfaceChanged -= scene_EntityInterfaceChanged;
            }
            if ((contentChangeMask & SelectionContentChangeMask.ExtraData) != 0)
            {
                scene.EntityExtraDataChanged -= scene_EntityExtraDataChanged;
            }
            // Cleared so the next diff starts from an empty tracked set.
            selectedEntities.Clear();
        }

        void scene_ContextEntityChanged(Entity oldContextEntity, Entity newContextEntity)
        {
            Recalc();
        }

        private void scene_HierarchyChanged(
            EntitySceneData.HierarchyChangeType changeType,
            Entity oldParent, Entity newParent, IEnumerable<Entity> entities
            )
        {
            // Removals always recalculate. Adds and moves (attaching to a parent) only do so when
            // Hierarchy is requested.
            if (changeType == EntitySceneData.HierarchyChangeType.Remove)
            {
                Recalc();
            }
            else if ((changeType == EntitySceneData.HierarchyChangeType.Add || changeType == EntitySceneData.HierarchyChangeType.Move) &&
                ((contentChangeMask & SelectionContentChangeMask.Hierarchy) != 0))
            {
                Recalc();
            }
        }

        private void OnSelectionChanged(IEnumerable<Type> changedSelectionTypes)
        {
            if (!changedSelectionTypes.Contains(typeof(Entity)))
                return;

            // The predicate is re-run before property handlers are updated; the mask check below
            // only affects subscriptions.
            Recalc();

            if ((contentChangeMask & SelectionContentChangeMask.NotifyProperty) != 0)
            {
                // Entities in Added join the tracked set and get a handler, and those in Removed
                // leave it and lose theirs, so the set stays equal to the entities holding a
                // handler.
                DiffList<Entity> selectionDiff = GetSelectionDiff();
                foreach (Entity added in selectionDiff.Added)
                {
                    selectedEntities.Add(added);
                    added.PropertyChanged += selectedEntity_PropertyChanged;
                }
                foreach (Entity removed in selectionDiff.Removed)
                {
					selectedEntities.Remove(removed);
                    removed.PropertyChanged -= selectedEntity_PropertyChanged;
                }
            }
        }

        private DiffList<Entity> GetSelectionDiff()
        {
            // With Single, only the first selected entity is compared when IsSingle holds.
            // Otherwise the diff comes from selectedEntities.RemoveRange(), and the caller
            // unsubscribes its Removed entries.
            switch (cardinalityConstraint)
            {
                case SelectionCardinalityConstraint.Single:
                    if (Singleton<SelectionManager>.Instance.GetSelection<Entity>(selectionContext).IsSingle())
                    {
                        return new DiffList<Entity>(
                            Singleton<SelectionManager>.Instance.GetSelection<Entity>(selectionContext).Take(1),
                            selectedEntities
                            );
                    }
                    else
                    {
                        return selectedEntities.RemoveRange();
                    }
                case SelectionCardinalityConstraint.Multiple:
                    return new DiffList<Entity>(
                        Singleton<SelectionManager>.Instance.GetSelection<Entity>(selectionContext),
                        selectedEntities
                        );
                default:
                    G2Debug.Fail(String.Format("Unknown cardinality {0}",cardinalityConstraint));
                    return new DiffList<Entity>();
            }
        }

        void scene_EntityInterfaceChanged(Entity entity)
        {
            // Only changes to entities in this context's selection re-run the predicate; others
            // are ignored.
            if (Singleton<SelectionManager>.Instance.GetSelection<Entity>(selectionContext).Contains(entity))
            {
                Recalc();
            }
        }

        void scene_EntityExtraDataChanged(Entity entity, string key)
        {
            if (Singleton<SelectionManager>.Instance.GetSelection<Entity>(selectionContext).Contains(entity))
            {
                Recalc();
            }
        }

        void selectedEntity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property of any tracked entity triggers a re-run, whatever the property name.
            Recalc();
        }
        private static SceneConditionDelegate WrapSingleSelectionCondition(
            string selectionContext, SceneConditionDelegate condition, SelectionCardinalityConstraint cardinalityConstraint)
        {
            switch (cardinalityConstraint)
            {
                case SelectionCardinalityConstraint.Single:
                    // When IsSingle reports false the wrapper returns false without calling the
                    // predicate, so the predicate only runs on a single-selection state.
                    return scene =>
                        Singleton<SelectionManager>.Instance.GetSelection<Entity>(selectionContext).IsSingle()
                            ? condition(scene)
                            : false;

                case SelectionCardinalityConstraint.Multiple:
                    return condition;

                default:
                    G2Debug.Fail(String.Format("Unknown cardinality {0}", cardinalityConstraint));
                    // An unknown value fails the debug check and yields a predicate that is always
                    // false.
                    return _ =>false;
            }
        }
    }
}
