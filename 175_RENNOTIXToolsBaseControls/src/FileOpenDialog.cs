namespace RENNOTIX.ToolsBase.Controls
{
    using System.ComponentModel;

    /// <summary>
    /// This class represenets a file open dialog box. Use the 
    /// <see cref="FileOpenDialog.ShowDialog"/> method to display the dialog box. The 
    /// property for this class should be set before showing the dialog box.
    /// </summary>
    public sealed class FileOpenDialog : FileDialog
    {
        #region Constructors

        public FileOpenDialog()
        {
            // Matches the DefaultValue attribute below so designer serialization skips the
            // default.
            CheckFileExists = true;
        }

        #endregion

        #region Properties

        [DefaultValue(true)]
        [Category("Behavior")]
        public bool CheckFileExists
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Same as the longer overload with an empty default folder.
        /// </summary>
        public static FileOpenDialog Create(string title, params FilterSpec[] fileTypes)
        {
            return Create(title, string.Empty, fileTypes);
        }

        public static FileOpenDialog Create(string title, string defaultFolder, params FilterSpec[] fileTypes)
        {
            var result = new FileOpenDialog();
            result.Title = title;
            result.DefaultFolder = defaultFolder;

            // Filters are added in the given order, which sets their order in the dialog.
            foreach (FilterSpec spec in fileTypes)
            {
                result.FileTypes.Add(spec);
            }

            return result;
        }

        internal override FileDialogInternal.IFileDialog CreateDialog()
        {
            // The RCW creates the native open dialog; the cast ties it to the open-dialog
            // interface so unsupported hosts fail here.
            return (FileDialogInternal.IFileOpenDialog)new FileDialogInternal.FileOpenDialogRCW();
        }

        internal override void UpdateOptions(ref FileDialogInternal.FOS options)
        {
            base.UpdateOptions(ref options);

            // Set after the base options so this property alone decides the file-must-exist flag.
            SetOption(ref options, FileDialogInternal.FOS.FOS_FILEMUSTEXIST, CheckFileExists);
        }
    }
}
