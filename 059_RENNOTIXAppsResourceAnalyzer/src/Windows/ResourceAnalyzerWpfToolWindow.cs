using RENNOTIX.Apps.Editor.View.WpfToolWindow;

namespace RENNOTIX.Apps.ResourceAnalyzer.Windows
{
    /// <summary>
    /// Represents the <see cref="WpfToolWindow"/> that is used to display the main
    /// resource analyzer window.
    /// </summary>
    public class ResourceAnalyzerWpfToolWindow : WpfToolWindow<ChunkViewControl>
    {
        /// <summary>
        /// Set once when the main tool window is built and never reset. It chooses docked or
        /// standalone detail windows.
        /// </summary>
        public static bool IsInEditor { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceAnalyzerWpfToolWindow"/> class.
        /// </summary>
        public ResourceAnalyzerWpfToolWindow()
            : base(new ChunkViewControl(),
                "RESOURCEANALYZER")
        {
            this.Tag = "ResourceAnalyzer";
            IsInEditor = true;
        }
    }

    /// <summary>
    /// Represents the <see cref="WpfToolWindow"/> that displays resources from a <see cref="Chunk"/>.
    /// </summary>
    public class ResourceDetailListWpfToolWindow : WpfToolWindow<ResourceDetailControl>
    {
        public ResourceDetailListWpfToolWindow()
            : base(new ResourceDetailControl(),
                "RESOURCEANALYZER_DETAIL")
        {
            this.Tag = "ResourceAnalyzerDetail";
        }
    }

    /// <summary>
    /// Represents the <see cref="WpfToolWindow"/> that displays a <see cref="ResourceNode"/> in a tree-structured manner.
    /// </summary>
    public class ResourceTreeWpfToolWindow : WpfToolWindow<ResourceTreeControl>
    {
        /// <summary>
        /// Docked host for the tree view, registered under its own panel id.
        /// </summary>
        public ResourceTreeWpfToolWindow()
            : base(new ResourceTreeControl(),
                "RESOURCEANALYZER_TREE")
        {
            this.Tag = "ResourceAnalyzerTree";
        }
    }
}
