/*
 * Supplies the property grid with an inline fader editor for float values and declines the
 * external, viewer and fly-out editor kinds. Each call to CreateInlinePropertyEditor makes a new
 * editor that owns its own fader. Assigning Target loads the target's value into the fader and
 * enables the fader only for a writable target. Each move of the fader writes straight back
 * through that same target.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RENNOTIX.Editor.SoundControls;
using RENNOTIX.ToolsBase.Model.PropertyGrid;

namespace RENNOTIX.Editor.SoundServices.PropertyEditors
{
    /// <summary>
    /// Edits float volume properties (in dB) with a fader. Chosen by the name "Volume" in a
    /// property's "Editors" constraint.
    /// </summary>
    public sealed class VolumeEditorFactory : IPropertyEditorFactory
    {
        public IEnumerable<Type> SupportedTypes
        {
            get { return new Type[] { typeof(float) }; }
        }

        public string Name
        {
            get { return "Volume"; }
        }

        public bool SupportsExternalPropertyEditor
        {
            get { return false; }
        }

        public bool SupportsExternalPropertyViewer
        {
            get { return false; }
        }

        public bool SupportsFlyOutPropertyEditor
        {
            get { return false; }
        }

        public void InvokeExternalPropertyEditor(IPropertyWrapper target)
        {
            // The flags above report these kinds as unsupported, and calling them anyway throws.
            throw new InvalidOperationException("This factory does not support external property editor.");
        }

        public void InvokeExternalPropertyViewer(IPropertyWrapper target)
        {
            throw new InvalidOperationException("This factory does not support external property viewer.");
        }

        public IPropertyEditorControl CreateInlinePropertyEditor()
        {
            return new VolumeEditor();
        }

        public IFlyOutPropertyEditorControl CreateFlyOutPropertyEditor()
        {
            throw new InvalidOperationException("This factory does not support fly-out property editors.");
        }

        /// <summary>
        /// A fader showing the target's value; moving it writes the new value at once.
        /// </summary>
        private sealed class VolumeEditor : IPropertyEditorControl
        {
            private readonly FaderControl fader = new FaderControl();
            private IPropertyWrapper target;

            public VolumeEditor()
            {
                fader.CurrentAttenuationChanged += (sender, e) =>
                {
                    // Writes are skipped when there is no target or the target is read-only. The
                    // double attenuation is narrowed to the float that the property holds.
                    if (target != null && !target.ReadOnly)
                        target.Set((float)e.NewAttenuation);
                };
            }

            public IPropertyWrapper Target
            {
                get { return target; }
                set
                {
                    target = value;
                    object current = target == null ? null : target.Get();
                    if (current != null)
                        fader.CurrentAttenuation = Convert.ToDouble(current);
                    fader.Enabled = target != null && !target.ReadOnly;
                }
            }

            public Control Control
            {
                get { return fader; }
            }

            public void EndEdit()
            {
            }

            public void Dispose()
            {
                // This editor creates and owns the fader, so disposing the editor disposes the
                // fader too.
                fader.Dispose();
            }
        }
    }
}
