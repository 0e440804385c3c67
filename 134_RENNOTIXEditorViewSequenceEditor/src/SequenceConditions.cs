/*
 * Defines conditions that the action system uses to enable or disable editor actions. Each class
 * derives from Condition and sets its boolean through SetState. Each constructor subscribes to one
 * event source: the shared selection manager, a Selection, the sequence editor control or a
 * sequence player. The state is recomputed only when that event fires, so until then each
 * condition keeps whatever initial state the Condition base gives it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.SequenceEditorControl;

namespace RENNOTIX.Editor.View.SequenceEditor
{
    /// <summary>
    /// Indicates whether any sequences are selected.
    /// </summary>
    public class SequenceSelectedCondition : Condition
    {
        /// <summary>
        /// Subscribes to the shared selection manager, so this condition has no computed state
        /// until the main selection first changes.
        /// </summary>
        public SequenceSelectedCondition()
        {
            Singleton<SelectionManager>.Instance.MainSelectionChanged += OnSelectionChanged;
        }

        private void OnSelectionChanged( IEnumerable<Type> changedSelectionTypes )
        {
            // The event lists which selection types changed; a change that does not involve
            // ISequence leaves the current state as it is.
            if ( !changedSelectionTypes.Contains( typeof( ISequence ) ) ) return;
            var selectedSequences = Singleton<SelectionManager>.Instance.GetMainSelection<ISequence>();
            // True when one or more sequences are selected, false when none are.
            SetState( selectedSequences.Any() );
        }
    }

    /// <summary>
    /// Indicates whether any sequence entities are selected.
    /// </summary>
    public class SequenceEntitySelectedCondition : Condition
    {
        public SequenceEntitySelectedCondition()
        {
            Singleton<SelectionManager>.Instance.MainSelectionChanged += OnSelectionChanged;
        }

        private void OnSelectionChanged( IEnumerable<Type> changedSelectionTypes )
        {
            // Reacts only when the Entity part of the main selection changed.
            if ( !changedSelectionTypes.Contains( typeof( Entity ) ) ) return;
            IReadOnlyCollection<Entity> selectedEntities = Singleton<SelectionManager>.Instance.GetMainSelection<Entity>();
            // TryFindSequence looks for a sequence among the selected entities; a null result
            // means none qualified, so the condition becomes false.
            Entity sequence = SequenceEditorService.TryFindSequence( selectedEntities );
            SetState( sequence != null );
        }
    }

    /// <summary>
    /// Tracks a given Selection. In SELECTED mode it is true when at least one item of type T is
    /// selected; in NOT_SELECTED mode it is true when none is.
    /// </summary>
    public class ItemSelectedCondition<T>
        : Condition
        where T : ISelectionItem
    {
        /// <summary>
        /// Defaults to SELECTED mode.
        /// </summary>
        public ItemSelectedCondition( Selection selection ) : this( selection, DesiredSelectionState.SELECTED ) { }
        public ItemSelectedCondition( Selection selection, DesiredSelectionState desiredSelectionState )
        {
            this.desiredSelectionState = desiredSelectionState;
            selection.Changed += OnSelectionChanged;
        }

        /// <summary>
        /// Fixed at construction; decides whether the presence or the absence of a T item satisfies
        /// the condition.
        /// </summary>
        public DesiredSelectionState desiredSelectionState { get; private set; }

        private void OnSelectionChanged( IReadOnlyCollection<ISelectionItem> selectedItems )
        {
            // Any returns false on an empty selection, so clearing the selection satisfies
            // NOT_SELECTED and fails SELECTED.
            bool isInstanceOfT = selectedItems.Any( IsInstanceOfT );
            var normal = desiredSelectionState == DesiredSelectionState.SELECTED && isInstanceOfT == true;
            var not = desiredSelectionState == DesiredSelectionState.NOT_SELECTED && isInstanceOfT == false;
            // Example: a selection with one T item gives true in SELECTED mode (normal is true)
            // and false in NOT_SELECTED mode (both flags are false).
            bool meetsCondition = normal || not;
            SetState( meetsCondition );
        }

        private static bool IsInstanceOfT( ISelectionItem item )
        {
            // The is test also matches subclasses and implementers of T, not only the exact type.
            return item is T;
        }
    }

    /// <summary>
    /// Condition that indicates whether the sequence editor is in any of the specified states.
    /// </summary>
    public class SequenceEditorStateCondition : Condition
    {
        /// <summary>
        /// The resulting condition is true while the editor is in one of the listed states.
        /// </summary>
        public static SequenceEditorStateCondition Allow(
            SequenceEditorControl editor, IEnumerable<SequenceControlState> allowedStates )
        {
            return new SequenceEditorStateCondition( editor, allowedStates, Mode.ALLOW );
        }

        /// <summary>
        /// The list passed here holds the states to exclude; the condition is true in every other
        /// state.
        /// </summary>
        public static SequenceEditorStateCondition Disallow(
            SequenceEditorControl editor, IEnumerable<SequenceControlState> allowedStates )
        {
            return new SequenceEditorStateCondition( editor, allowedStates, Mode.DISALLOW );
        }

        public SequenceEditorStateCondition(
            SequenceEditorControl editor,
            IEnumerable<SequenceControlState> relevantStates,
            Mode mode )
        {
            G2Debug.AssertNotNull( editor );
            G2Debug.AssertNotNull( relevantStates );

            // In DISALLOW mode the list is inverted against all SequenceControlState values, so
            // OnStateChanged is always a plain Contains. Example: with states {A, B, C},
            // Disallow({B}) keeps {A, C}.
            allowedStates = ( mode == Mode.ALLOW ) ? relevantStates : StatesOtherThan( relevantStates );

            editor.StateChanged += OnStateChanged;
        }

        public enum Mode { ALLOW, DISALLOW }

        private void OnStateChanged( SequenceControlState previousState, SequenceControlState currentState )
        {
            // Only the new state decides the result; the previous state is not used.
            SetState( allowedStates.Contains( currentState ) );
        }

        private static IEnumerable<SequenceControlState> StatesOtherThan( IEnumerable<SequenceControlState> statesToExclude )
        {
            var allStates = Enum.GetValues( typeof( SequenceControlState ) ).Cast<SequenceControlState>();
            // The Where query is lazy, so it runs again on each Contains call and re-reads
            // statesToExclude each time; a later change to that sequence would change the result.
            return allStates.Where( state => !statesToExclude.Contains( state ) );
        }

        /// <summary>
        /// Holds either the caller's own sequence (ALLOW) or the lazy complement query (DISALLOW).
        /// </summary>
        private readonly IEnumerable<SequenceControlState> allowedStates;
    }

    /// <summary>
    /// Condition that indicates whether a sequence is currently being previewed.
    /// </summary>
    public class SequencePreviewingCondition : Condition
    {
        /// <summary>
        /// Accepts the interface, while the playing and sound conditions below require the concrete
        /// SequencePlayer.
        /// </summary>
        public SequencePreviewingCondition( ISequencePlayer player )
        {
            G2Debug.AssertNotNull( player );

            player.PlayStateChanged += OnPlayStateChanged;
        }

        private void OnPlayStateChanged( ISequencePlayer player )
        {
            // Reads the flag from the player passed with the event.
            SetState( player.IsPreviewing );
        }
    }

    /// <summary>
    /// Condition that indicates whether the current player is playing.
    /// </summary>
    public class SequencePlayingCondition : Condition
    {
        public SequencePlayingCondition( SequencePlayer player )
        {
            G2Debug.AssertNotNull( player );

            player.PlayStateChanged += OnPlayStateChanged;
        }

        private void OnPlayStateChanged( ISequencePlayer player )
        {
            SetState( player.IsPlaying );
        }
    }

    /// <summary>
    /// Condition that indicates whether the current player is not playing.
    /// </summary>
    public class SequenceNotPlayingCondition : Condition
    {
        public SequenceNotPlayingCondition( SequencePlayer player )
        {
            G2Debug.AssertNotNull( player );

            player.PlayStateChanged += OnPlayStateChanged;
        }

        private void OnPlayStateChanged( ISequencePlayer player )
        {
            // Inverse of SequencePlayingCondition, for actions that need a stopped player.
            SetState( !player.IsPlaying );
        }
    }

    /// <summary>
    /// Condition that indicates whether the current player is exporting sound.
    /// </summary>
    public class SequenceExportingSoundCondition : Condition
    {
        /// <summary>
        /// Stored because the handler reads this player rather than the event argument.
        /// </summary>
        private readonly SequencePlayer player;

        public SequenceExportingSoundCondition( SequencePlayer player )
        {
            G2Debug.AssertNotNull( player );
            this.player = player;
            player.PlayStateChanged += OnPlayStateChanged;
        }

        private void OnPlayStateChanged( ISequencePlayer ignored )
        {
            // The exporting state is taken from IsDumpingSound, and it is re-checked on every play
            // state change.
            SetState( player.IsDumpingSound );
        }
    }

    /// <summary>
    /// Condition that indicates whether the current player is not exporting sound.
    /// </summary>
    public class SequenceNotExportingSoundCondition : Condition
    {
        private readonly SequencePlayer player;

        public SequenceNotExportingSoundCondition( SequencePlayer player )
        {
            G2Debug.AssertNotNull( player );
            this.player = player;
            player.PlayStateChanged += OnPlayStateChanged;
        }

        private void OnPlayStateChanged( ISequencePlayer ignored )
        {
            // Inverse of SequenceExportingSoundCondition.
            SetState( !player.IsDumpingSound );
        }
    }

    /// <summary>
    /// Condition that indicates whether the current player is previewing sound locally.
    /// </summary>
    public class SequenceSoundPreviewingCondition : Condition
    {
        private readonly SequencePlayer player;

        public SequenceSoundPreviewingCondition( SequencePlayer player )
        {
            G2Debug.AssertNotNull( player );
            this.player = player;
            player.PlayStateChanged += OnPlayStateChanged;
        }

        private void OnPlayStateChanged( ISequencePlayer ignored )
        {
            // Local sound preview is read from the player's Force2DSounds flag.
            SetState( player.Force2DSounds );
        }
    }
}
