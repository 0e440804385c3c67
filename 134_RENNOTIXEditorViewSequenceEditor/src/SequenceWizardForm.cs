/*
 * A modeless dialog for creating a sequence entity under a chosen parent. Show opens it, and the
 * constructor starts a user operation that lives until the form is disposed. The user types a
 * name, drags a parent onto the read-only parent box and sets a default duration. On Create the
 * name, the parent's constraints and the document's modifiability are checked. The entity is then
 * created and selected inside one composite command, and the form closes itself.
 */
namespace RENNOTIX.Editor.View.SequenceEditor
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    using RENNOTIX.Tools.EntityModel;
    using RENNOTIX.Tools.Base;
    using RENNOTIX.Tools.CommandSystem;
    using RENNOTIX.Tools.Editor.Model;
    using RENNOTIX.Tools.Editor.Model.Constraints;
    using RENNOTIX.Tools.Editor.Model.Files;
    using RENNOTIX.Tools.Editor.Workspace;
    using RENNOTIX.Tools.G2Utility;
    using RENNOTIX.Tools.Selection;
    using RENNOTIX.Tools.UserDialog;

    /// <summary>
    ///   Dialog for creating the sequencer.
    /// </summary>
    ///
    internal partial class SequenceWizardForm : System.Windows.Forms.Form
    {
        #region Constructor

        private SequenceWizardForm( Scene scene, Entity defaultRoot )
        {
            // The form is shown modelessly, so staying on top keeps it visible while the user
            // drags entities from other windows.
            TopMost = true;
            InitializeComponent();

            // Held in a field so Dispose can release it when the form is disposed.
            operation = Operation.StartUserOperation( "CreateSequenceWizard" );

            // Defaults
            ParentEntity = defaultRoot;
            currentScene = scene;
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Write-only: keeps the field and the displayed name in step, and rejects null only
        /// through a debug assert.
        /// </summary>
        private Entity ParentEntity
        {
            set
            {
                G2Debug.Assert( value != null );
                parentEntity = value;
                mParentEntityEdit.Text = parentEntity.Name;
            }
        }

        #endregion Properties

        #region Public Methods

        public static void Show( IWin32Window owner, Scene scene, Entity defaultRoot )
        {
            G2Debug.AssertNotNull( owner );
            G2Debug.AssertNotNull( scene );
            G2Debug.AssertNotNull( defaultRoot );

            // This is the modeless Show(owner), so the call returns at once and the form closes
            // itself through Create or Cancel.
            new SequenceWizardForm( scene, defaultRoot ).Show( owner );
        }
        #endregion Public Methods

        #region Protected Overridable Methods

        protected override void Dispose( bool disposing )
        {
            // On the finalizer path (disposing false) neither components nor the operation is
            // touched.
            if( disposing )
            {
                if( components != null )
                {
                    components.Dispose();
                }

                // Dispose the undo operation.
                if( operation != null )
                {
                    operation.Dispose();
                }
            }

            base.Dispose( disposing );
        }

        #endregion Protected Overridable Methods

        #region Event Handling Methods

        /// <summary>
        ///   Called when the Create Button is clicked
        /// </summary>
        ///
        /// <param name="sender">
        ///   Create Button
        /// </param>
        ///
        /// <param name="e">
        ///   event args
        /// </param>
        ///
        private void OnCreateClicked( object sender, System.EventArgs e )
        {
            // Only null or empty text is rejected, and the dialog stays open so the name can be
            // corrected.
            if( string.IsNullOrEmpty( mSequenceNameEdit.Text ) )
            {
                Dialog.ShowError( "You must provide a valid sequence name" );
            }
            else
            {
                var currentDocument = DisposableSingleton<Workspace>.Instance.CurrentDocument;

                // With no open document it returns silently and leaves the dialog open.
                if( currentDocument == null )
                    return;

                ConstraintResult constraintResult = EntityConstraints.CheckCreateEntityConstraint( parentEntity, null );
                // The document check can replace the constraint result and shows its own error
                // dialog, so a refusal just returns with the form still open.
                constraintResult = currentDocument.TryEnsureModifiableWithDialogOnError( constraintResult );
                if( !constraintResult.IsAllowed )
                {
                    return;
                }

                // replicate the default properties by hand
                var defaultProperties = new Dictionary<string, object>
                                            {
                                                { "m_duration", new GameTime( Convert.ToSingle( mDefaultTimeBox.Value ) ) }
                                            };

                ResourceID sequenceEntity = new ResourceID( "[modules:/runtime.sequence2.moduleinfo?ZSequenceEntity.class].entitytype" );

                // verify parent in case the drag may not be valid
                if( !parentEntity.IsDeleted )
                {
                    // The typed text is a base name made unique among the parent's children, so a
                    // duplicate name still yields a new entity.
                    string entityName = EntityNaming.GetUniqueEntityName( sequenceEntity, parentEntity, mSequenceNameEdit.Text );

                    // group create and select command together to make undo one command instead of two
                    using( var composite = new CompositeCommandScope( "Sequence editor: Create New Sequence" ) )
                    {
                        // The property dictionary sets m_duration from the spinner; for example
                        // 10.0 gives a GameTime of 10. The spinner allows one decimal place and a
                        // minimum of 1.
                        var newEntity = EntityCommands.CoreEntityCommands.CreateEntity( parentEntity, sequenceEntity, entityName, defaultProperties, false, (BrickFile)null );

                        if( newEntity != null )
                        {
                            // Commit runs only when creation returned an entity; otherwise the
                            // scope is left without it.
                            composite.Commit();

                            // select the new sequence
                            Singleton<SelectionManager>.Instance.GetMainSelectionContext().SetSelection( new[] { newEntity } );
                        }
                    }
                }

                // This is reached whether or not an entity was made, including when the parent was
                // deleted, so OK alone does not show that a sequence exists.
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        private void OnParentDragDrop( object sender, DragEventArgs e )
        {
            Entity newParentEntity = GetEntityFromDrag( e );

            // A drop that doesn't resolve to an entity in the scene keeps the previous parent.
            if( newParentEntity != null )
            {
                ParentEntity = newParentEntity;
            }
        }

        private void OnParentDragOver( object sender, DragEventArgs e )
        {
            Entity newParentEntity = GetEntityFromDrag( e );

            // Set to None before the checks so every early return refuses the drop; Link is
            // offered only for a resolvable parent that allows child creation.
            e.Effect = DragDropEffects.None;

            if( newParentEntity == null )
            {
                return;
            }

            ConstraintResult constraintResult = EntityConstraints.CheckCreateEntityConstraint( newParentEntity, null );

            if( !constraintResult.IsAllowed )
            {
                return;
            }

            e.Effect = DragDropEffects.Link;
        }

        /// <summary>
        /// Only the first entry of a dragged List&lt;EntityReference&gt; is used, and it is looked
        /// up in the scene passed at construction. It returns null for other data, an empty list or
        /// an unknown reference.
        /// </summary>
        private Entity GetEntityFromDrag( DragEventArgs e )
        {
            EntityReference entityReference = null;

            if( e.Data.GetDataPresent( typeof( List<EntityReference> ) ) )
            {
                var entityReferences = e.Data.GetData( typeof( List<EntityReference> ) ) as List<EntityReference>;
                if( entityReferences != null && entityReferences.Count > 0 )
                    entityReference = entityReferences[ 0 ];
            }

            if( entityReference != null )
            {
                Entity parentCandidate = currentScene.FindEntity( entityReference );
                if( parentCandidate != null )
                {
                    return parentCandidate;
                }
            }

            return null;
        }

        /// <summary>
        ///   Called when the Cancel Button is clicked
        /// </summary>
        ///
        /// <param name="sender">
        ///   Cancel Button
        /// </param>
        ///
        /// <param name="e">
        ///   event args
        /// </param>
        ///
        private void OnCancel( object sender, System.EventArgs e )
        {
            // The button's DialogResult is already Cancel; closing here covers the click handler
            // path.
            Close();
        }

        #endregion Event Handling Methods
    }
}
