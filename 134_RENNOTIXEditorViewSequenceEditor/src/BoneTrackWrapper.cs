using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.View.SequenceEditor.Items;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Misc;

namespace RENNOTIX.Editor.View.SequenceEditor
{
    /// <summary>
    /// Skeleton animation track. It accepts only animations containing bone data and adds the
    /// AI-in-gaps, upper-body and retargeting toggles to its name menu.
    /// </summary>
    internal sealed class BoneTrackWrapper : EntityTrackWrapperBase
    {
        /// <summary>
        /// Entity property used to indicate if this track should run AI in the gaps.
        /// </summary>
        public const string RUN_AI_IN_GAPS_PROPERTY_NAME = "m_bRunAIInGaps";

        /// <summary>
        /// Entity property used to indicate if this track should play an upper body only anim layer.
        /// </summary>
        public const string UPPER_BODY_ONLY_PROPERTY_NAME = "m_bUpperBody";

        /// <summary>
        /// Entity property used to indicate if this track should re-target animations.
        /// </summary>
        public const string ANIMATION_SCALING_PROPERTY_NAME = "m_bEnableAnimationScaling";

        public BoneTrackWrapper(Entity instance, ISequenceNode parent)
            : base(instance, parent)
        {
        }

        /// <summary>
        /// Called when an item context menu is about to appear and commands are added to the track's menu.
        /// Calls base.AddContextCommandsToList first to add the default track commands, and then adds
        /// the specific track commands.
        /// </summary>
        public override void AddContextCommandsToList(SequenceEditorControl editor, HitTestInfo hitTestInfo, List<ToolStripItem> commands)
        {
            base.AddContextCommandsToList(editor, hitTestInfo, commands);
            // The toggles appear only when the menu opens on the track name.
            if (hitTestInfo.Area == HitTestArea.TrackTitleArea)
            {
                commands.Add(new ToolStripSeparator());

                // Checked shows the value at the time the menu is built. Each click handler reads
                // the current value again before flipping it.
                var runAIInGaps = new ToolStripMenuItem()
                {
                    Text = "Run AI in Gaps",
                    Image = null,
                    Checked = this.RunAIInGaps
                };
                runAIInGaps.Click += this.ToggleRunAIInGaps;
                commands.Add(runAIInGaps);

                var upperBodyOnly = new ToolStripMenuItem()
                {
                    Text = "UpperBody Only",
                    Image = null,
                    Checked = this.UpperBodyOnly
                };
                upperBodyOnly.Click += this.ToggleUpperBodyOnly;
                commands.Add(upperBodyOnly);

                var animationScaling = new ToolStripMenuItem()
                {
                    Text = "Animation Re-targeting",
                    Image = null,
                    Checked = this.AnimationScaling
                };
                animationScaling.Click += this.ToggleAnimationScaling;
                commands.Add(animationScaling);
            }
        }

        protected override void SetResourceProperty(Entity entity, ResourceID resource)
        {
            // The animation property holds a resource derived from the dropped one, not the
            // dropped resource.
            ResourceID nr = resource.CreateDerivedResourceID("animation", "CutSequence");
            CoreEntityCommands.SetProperty(entity, "m_animationResourceID", nr);
        }

        #region Toggle Commands

        /// <summary>
        /// Each toggle first checks that the entity may change, which can show a dialog. If
        /// refused, the property is left as is; otherwise the current value is flipped through an
        /// entity command.
        /// </summary>
        private void ToggleRunAIInGaps(object sender, EventArgs e)
        {
            var result = EntityConstraints.CheckChangeEntitiesConstraint(new[] { this.EntityInstance });
            result = RENNOTIX.Tools.G2Utility.DisposableSingleton<Workspace>.Instance.CurrentDocument.TryEnsureModifiableWithDialogOnError(result);
            if (!result.IsAllowed)
                return;

            CoreEntityCommands.SetProperty(this.EntityInstance, RUN_AI_IN_GAPS_PROPERTY_NAME, !this.RunAIInGaps);
        }

        private void ToggleUpperBodyOnly(object sender, EventArgs e)
        {
            var result = EntityConstraints.CheckChangeEntitiesConstraint(new[] { this.EntityInstance });
            result = RENNOTIX.Tools.G2Utility.DisposableSingleton<Workspace>.Instance.CurrentDocument.TryEnsureModifiableWithDialogOnError(result);
            if (!result.IsAllowed)
                return;

            CoreEntityCommands.SetProperty(this.EntityInstance, UPPER_BODY_ONLY_PROPERTY_NAME, !this.UpperBodyOnly);
        }

        private void ToggleAnimationScaling(object sender, EventArgs e)
        {
            var result = EntityConstraints.CheckChangeEntitiesConstraint(new[] { this.EntityInstance });
            result = RENNOTIX.Tools.G2Utility.DisposableSingleton<Workspace>.Instance.CurrentDocument.TryEnsureModifiableWithDialogOnError(result);
            if (!result.IsAllowed)
                return;

            CoreEntityCommands.SetProperty(this.EntityInstance, ANIMATION_SCALING_PROPERTY_NAME, !this.AnimationScaling);
        }

        #endregion Toggle Commands

        #region Track properties

        /// <summary>
        /// Return the display name for this track.
        /// </summary>
        public override string Name
        {
            get
            {
                object slotName = this.EntityInstance.GetPropertyValue( "m_sSlotName" );
                if( slotName != null )
                {
                    // Only the slot named "FullBody" shows as Primary. Any other slot name,
                    // including an empty one, shows as Secondary.
                    if( slotName.ToString() == "FullBody" )
                        return "Primary";

                    return "Secondary";
                }
                else
                {
                    // A missing slot property asserts and leaves the track name empty.
                    G2Debug.Fail( "EntityInstance does not have a m_sSlotName property" );
                    return "";
                }
            }
        }

        /// <summary>
        /// Get some text to appear in the gap between items. Null for no text.
        /// </summary>
        public override string GapText
        {
            get
            {
                if( this.RunAIInGaps )
                    return "AI";

                return null;
            }
        }

        /// <summary>
        /// Indicates if the item should run AI in the gaps.
        /// </summary>
        public bool RunAIInGaps
        {
            get
            {
                // The property must be present and boolean. A null or non-boolean value makes this
                // unboxing cast throw, and the same applies to the two properties below.
                return ( bool )this.EntityInstance.GetPropertyValue( RUN_AI_IN_GAPS_PROPERTY_NAME );
            }
        }

        /// <summary>
        /// Indicates if the animation is upper body only.
        /// </summary>
        public bool UpperBodyOnly
        {
            get
            {
                return ( bool )this.EntityInstance.GetPropertyValue( UPPER_BODY_ONLY_PROPERTY_NAME );
            }
        }

        /// <summary>
        /// Indicates if re-targeting of animations should be done.
        /// </summary>
        public bool AnimationScaling
        {
            get
            {
                return ( bool )this.EntityInstance.GetPropertyValue( ANIMATION_SCALING_PROPERTY_NAME );
            }
        }

        public override int DefaultHeight
        {
            get
            {
                return 21;
            }
        }

        #endregion Track properties

        /// <summary>
        /// Animations without bone track data are refused.
        /// </summary>
        protected override bool IsValidResourceDragItem(ResourceID r)
        {
            var anim = ResourceHelperManager.Instance.GetResourceInfo( r ) as AnimationResourceHelper;
            if( anim == null )
                return false;

            return anim.ContainsTrackData( AnimationResourceHelper.ContentType.Bones );
        }

        protected override ResourceID GetResourceItemEntityType(ResourceID resource)
        {
            return new ResourceID( "[modules:/runtime.morpheme.moduleinfo?ZMorphemeBoneSource.class].entitytype" );
        }

    }
}
