/*
 * Save-dialog variant of FileDialog: it creates the native save dialog object and adds three
 * save-specific option flags on top of those the base class sets. UpdateOptions reads the current
 * property values each time it is called.
 */
namespace RENNOTIX.ToolsBase.Controls
{
    using System.ComponentModel;

    /// <summary>
    /// This class represenets a file save dialog box. Use the 
    /// <see cref="FileSaveDialog.ShowDialog"/> method to display the dialog box. The 
    /// property for this class should be set before showing the dialog box.
    /// </summary>
    public sealed class FileSaveDialog : FileDialog
    {
        #region Constructors

        /// <summary>
        /// Initial values match the DefaultValue attributes below, so the designer treats them as
        /// unchanged.
        /// </summary>
        public FileSaveDialog()
        {
            CreatePrompt = false;
            OverwritePrompt = true;
            TestFileCreate = true;
        }

        #endregion

        #region Properties

        [DefaultValue(false)]
        [Category("Behavior")]
        public bool CreatePrompt
        {
            get;
            set;
        }

        [DefaultValue(true)]
        [Category("Behavior")]
        public bool OverwritePrompt
        {
            get;
            set;
        }

        /// <summary>
        /// True keeps the dialog's usual create test; the flag actually handed to the dialog is the
        /// inverse, FOS_NOTESTFILECREATE.
        /// </summary>
        [DefaultValue(true)]
        [Category("Behavior")]
        public bool TestFileCreate
        {
            get;
            set;
        }

        #endregion

        public static FileSaveDialog Create(string title, params FilterSpec[] fileTypes)
        {
            // An empty default folder is passed along as is.
            return Create(title, "", fileTypes);
        }

        public static FileSaveDialog Create(string title, string defaultFolder, params FilterSpec[] fileTypes)
        {
            var result = new FileSaveDialog();

            result.Title = title;
            result.DefaultFolder = defaultFolder;

            // Filters are added in array order; an empty array adds none.
            foreach (FilterSpec spec in fileTypes)
            {
                result.FileTypes.Add(spec);
            }

            return result;
        }

        internal override FileDialogInternal.IFileDialog CreateDialog()
        {
            return (FileDialogInternal.IFileSaveDialog)new FileDialogInternal.FileSaveDialogRCW();
        }

        internal override void UpdateOptions(ref FileDialogInternal.FOS options)
        {
            // Base options are applied first, then each save flag is passed to SetOption together
            // with its property value.
            base.UpdateOptions(ref options);

            SetOption(ref options, FileDialogInternal.FOS.FOS_CREATEPROMPT, CreatePrompt);
            SetOption(ref options, FileDialogInternal.FOS.FOS_OVERWRITEPROMPT, OverwritePrompt);
            // Inverted because the native flag disables the test while the property enables it;
            // TestFileCreate true passes false.
            SetOption(ref options, FileDialogInternal.FOS.FOS_NOTESTFILECREATE, (!TestFileCreate));
        }
    }
}
