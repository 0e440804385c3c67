/*
 * Inline text editor for entity names: it trims the input and returns it only if it is non-empty
 * and passes EntityNaming.IsValidName.
 */
using System;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.ToolsBase.View.CommonPropertyEditors;

namespace RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors
{
    internal sealed class NamePropertyEditor : TextualPropertyEditor
    {
        public NamePropertyEditor()
        {
        }

        protected override object ConvertStringToValue(string text)
        {
            string name = text.Trim();
            Scene scene = Target.FirstTargetEntity.Scene;

            // Whitespace-only input trims to an empty string and is rejected as well.
            if (name == "" || !EntityNaming.IsValidName(name))
            {
                throw new FormatException();
            }

            return name;
        }
    }
}
