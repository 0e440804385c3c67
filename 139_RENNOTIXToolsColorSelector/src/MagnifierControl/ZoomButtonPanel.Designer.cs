namespace MagnifierControl
{
    partial class ZoomButtonPanel
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
         // 
         // ZoomButtonPanel
         // 
         this.Name = "ZoomButtonPanel";
         this.Size = new System.Drawing.Size(27, 140);

        }
        #endregion
    }
}
