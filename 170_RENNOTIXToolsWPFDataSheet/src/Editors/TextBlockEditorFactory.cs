/*
 * Shows string properties in a borderless TextBox that is always read-only, for display only. The
 * value binds to Text.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using RENNOTIX.Tools.WPF.DataSheet.Editors.Base;
using RENNOTIX.Tools.WPF.DataSheet.ViewModels;

namespace RENNOTIX.Tools.WPF.DataSheet.Editors
{
    public class TextBlockEditorFactory : PropertyTypeEditorFactory<TextBox>
    {
        public override IEnumerable<Type> SupportedTypes { get { return new Type[] { typeof(string) }; } }
        public override string Name { get { return "TextBlock"; } }

        protected override void SetValueDependencyProperty()
        {
            ValueProperty = TextBox.TextProperty;
        }
        protected override void SetControlProperties()
        {
            Editor.BorderThickness = new System.Windows.Thickness(0);
            // Read-only is fixed at control setup. ResolveValueBinding isn't overridden, so the
            // data item's own flag has no effect here.
            Editor.IsReadOnly = true;
        }
    }
}
