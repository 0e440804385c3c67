namespace RENNOTIX.Editor.View.SequenceEditor
{
    using RENNOTIX.ToolsBase.Model.PluginServices;
    
    /// <summary>
    ///   Defines an interface for the sequence editor service meant to be used by other plugins
    ///   for the purposes sequence editor needs to integrate into the entity editor.
    ///   For example "game" module can use this to do its own playback for the sequences using
    ///   an engine.
    /// </summary>
    ///
    public interface ISequenceEditorService : IPlugin
    {
        #region Methods

        /// <summary>
        ///   Stop a sequence preview that is active in the view.
        /// </summary>
        void StopSequencePreview();

        #endregion
    }
}
