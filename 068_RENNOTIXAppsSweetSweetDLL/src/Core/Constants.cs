/*
 * Shared literals for the library: file extension and folder name, line status markers, grid
 * column titles and fixed column positions, custom column names, types and checkbox values, and
 * the keys for layout parts and colours.
 */
using System;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Core
{
    internal static class Constants
    {
        public const string SweetSolutionFileExtension = ".sweet";
        /// <summary>
        /// Carries backslashes on both sides, so it is joined directly between a folder path and a
        /// file name without further separators.
        /// </summary>
        public const string ConversationFolder = "\\conversations\\";

        public const string ConversationIconSet = "default";

        /// <summary>
        /// Status markers for a line; an unchanged line is marked with the empty string rather than
        /// its own word.
        /// </summary>
        public const string LineStatusNew = "new";
        public const string LineStatusModified = "modified";
        public const string LineStatusUnchanged = "";

        /// <summary>
        /// Header texts for the grid columns; the display texts can differ from the custom column
        /// names defined further down.
        /// </summary>
        public const string StatusColumnTitle = "Status";
        public const string ConversationColumnTitle = "Conversation";
        public const string LineColumnTitle = "Line";
        public const string ActionColumnTitle = "Action";
        public const string CharacterColumnTitle = "Character";
        public const string ParentheticalColumnTitle = "Parenthetical";
        public const string SoundFileNameColumnTitle = "Sound Filename";

        /// <summary>
        /// Zero-based positions of the fixed columns, numbered 0 to 7 in this order; code that
        /// reads cells by position depends on this exact order.
        /// </summary>
        public const int ConversationIdColumnIndex = 0;
        public const int LineIdColumnIndex = 1;
        public const int ActionColumnIndex = 2;
        public const int CharacterNameColumnIndex = 3;
        public const int ParentheticalColumnIndex = 4;
        public const int SoundFileNameColumnIndex = 5;
        public const int LastModifiedNameColumnIndex = 6;
        public const int TranslatedDialogColumnIndex = 7;

        /// <summary>
        /// ActorName is the stored name of the actor column, while Actor is the text shown for it.
        /// </summary>
        public const string ActorCustomColumnName = "ActorName";
        public const string ActorCustomColumnDisplayName = "Actor";
        public const string IsRecordedCustomColumnName = "IsRecorded";
        /// <summary>
        /// Checkbox columns store their state as text, matching the strings bool.ToString produces,
        /// so an unset cell reads as False.
        /// </summary>
        public const string CheckBoxCustomColumnDefaultValue = "False";
        public const string CheckBoxCustomColumnCheckedValue = "True";
        public const string IsExcludedFromSubtitlesCustomColumnName = "IsExcludedFromSubtitles";

        /// <summary>
        /// The three kinds of custom column, stored by name in column definitions.
        /// </summary>
        public const string TextBoxCustomColumnType = "TextBox";
        public const string CheckBoxCustomColumnType = "CheckBox";
        public const string ComboBoxCustomColumnType = "ComboBox";

        /// <summary>
        /// Keys for the parts of a script line whose layout can be set separately.
        /// </summary>
        public const string LayoutAction = "Action";
        public const string LayoutCharacter = "Character";
        public const string LayoutSoundFile = "SoundFile";
        public const string LayoutParenthetical = "Parenthetical";
        public const string LayoutDialogue = "Dialogue";
		
		/// <summary>
		/// Keys for the colours used for selected, unselected, highlighted, edited and outdated
		/// items.
		/// </summary>
		public const string LayoutSelectedColor = "SelectedColor";
        public const string LayoutUnselectedColor = "UnselectedColor";
        public const string LayoutHighlightedColor = "HighlightedColor";
        public const string LayoutEditedColor = "EditedColor";
        public const string LayoutOutdatedColor = "OutdatedColor";

        public const string SoundTagCustomColumnName = "SoundTag";
        /// <summary>
        /// Upper limit on how many sound tag entries are visible at once.
        /// </summary>
        public const int MaxVisibleSoundTagItems = 10;
        public static readonly Guid InvalidId = Guid.Empty;
    }
}
