/*
 * Folder-picking variant of FileDialog built on the native open dialog object. UpdateOptions
 * passes FOS_PICKFOLDERS as true on every call, so the dialog lists and returns folders, while
 * CheckFileExists feeds FOS_FILEMUSTEXIST.
 */
namespace RENNOTIX.ToolsBase.Controls
{
    using System.ComponentModel;

    public sealed class FolderOpenDialog : FileDialog
    {
        #region Constructors

        public FolderOpenDialog()
        {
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

        #region Methods

       public static FolderOpenDialog Create(string title)
        {
            return Create(title, string.Empty);
        }

        public static FolderOpenDialog Create(string title, string defaultFolder)
        {
            // Only the static Create overloads set this OK button label; a dialog built with the
            // constructor keeps whatever OkButtonLabel the base gives it.
            return new FolderOpenDialog
            {
                Title = title,
                DefaultFolder = defaultFolder,
                OkButtonLabel = "Select Folder"
            };
        }

        internal override FileDialogInternal.IFileDialog CreateDialog()
        {
            return (FileDialogInternal.IFileOpenDialog)new FileDialogInternal.FileOpenDialogRCW();
        }

        internal override void UpdateOptions(ref FileDialogInternal.FOS options)
        {
            base.UpdateOptions(ref options);

            SetOption(ref options, FileDialogInternal.FOS.FOS_FILEMUSTEXIST, CheckFileExists);
            // Passed as true regardless of any property, so folder picking cannot be turned off.
            SetOption(ref options, FileDialogInternal.FOS.FOS_PICKFOLDERS, true);
        }

        #endregion
    }
}
