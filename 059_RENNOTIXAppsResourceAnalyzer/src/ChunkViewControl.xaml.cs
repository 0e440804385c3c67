/*
 * Hosts a tool window that loads a resource graph, groups its resources into numbered chunks with
 * size totals, and shows them in a tree list. A graph comes either from a build XML file or,
 * inside the editor, from scenes, package definitions or the current document; each path hands the
 * result to DisplayResourceGraph through the dispatcher. DisplayResourceGraph stores the built
 * root in resourceRoot, which the explore windows read later. The context menu and buttons act on
 * the selected tree item through ExploreTree, ExploreList and CopySelected.
 */
namespace RENNOTIX.Apps.ResourceAnalyzer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;

    using RENNOTIX.Apps.CreateResourcePackages;
    using RENNOTIX.Apps.Editor.View.WpfToolWindow;
    using RENNOTIX.Apps.ResourceAnalyzer.Converters;
    using RENNOTIX.Apps.ResourceAnalyzer.TreeListView;
    using RENNOTIX.Apps.ResourceAnalyzer.Utility;

    using RENNOTIX.Tools.ActionSystem;
    using RENNOTIX.Tools.G2Utility;
    using RENNOTIX.Tools.Resource;
    using RENNOTIX.Tools.WPF.UIUtility;

    using RENNOTIX.Editor.Services;
    using RENNOTIX.ToolsBase.Model.PluginServices;

    using System.Windows;
    using System.Windows.Controls;
    using Condition = RENNOTIX.Tools.ActionSystem.Condition;

    /// <summary>
    /// View of resource tree.
    /// </summary>
    public partial class ChunkViewControl : UserControl, IWpfToolWindow
    {
        /// <summary>
        /// Stays null when the control is built outside the editor, where ServiceManager.Instance
        /// is null.
        /// </summary>
        private readonly ActionGroup actionGroup;
        /// <summary>
        /// Null outside the editor; the context menu handler checks it before it touches
        /// actionGroup.
        /// </summary>
        private readonly IResourceActionsService resourceActionsService;

        /// <summary>
        /// Holds the root node of the last displayed graph, and is passed to TreeWindow and
        /// DetailWindow so they can relate a selected node to the whole graph.
        /// </summary>
        private readonly ResourceRoot resourceRoot = new ResourceRoot();

        /// <summary>
        /// Initializes a new instance of the <see cref="ChunkViewControl"/> class.
        /// </summary>
        public ChunkViewControl()
        {
            this.InitializeComponent();

            this.Title = "Resource Analyzer";

            // A null service manager is taken to mean the control runs outside the editor, so no
            // actions are created and scene analysis is hidden.
            if (ServiceManager.Instance != null)
            {
                this.resourceActionsService = ServiceManager.Instance.GetServiceInstance<IResourceActionsService>();

                this.actionGroup = new ActionGroup("ResourceAnalyzer.ChunkView", "List Menu");

                // Each DelegateAction gets actionGroup as a constructor argument, and the new
                // instances are not kept in a field here.
                new DelegateAction("ResourceAnalyzer.ChunkOverview.TreeKids", "Explore Children", this.actionGroup, Condition.True, () => this.ExploreTree(ResourceTreeControl.TreeExpandDirection.Children));
                new DelegateAction("ResourceAnalyzer.ChunkOverview.TreeParents", "Explore Parents", this.actionGroup, Condition.True, () => this.ExploreTree(ResourceTreeControl.TreeExpandDirection.Parents));
                new DelegateAction("ResourceAnalyzer.ChunkOverview.ListView", "Explore As List", this.actionGroup, Condition.True, () => this.ExploreList());
                new DelegateAction("ResourceAnalyzer.ChunkView.Copy", "Copy Resource ID", this.actionGroup, Condition.True, () => this.CopySelected());
            }
            else
            {
                // The Analyze Scene path needs IDOMService from the service manager, so its button
                // is hidden when there is none.
                this.AnalyzeSceneButton.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Gets the title of this tool window.
        /// </summary>
        public string Title { get; private set; }

        #region IWpfToolWindow
        /// <summary>
        /// Dispose this.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Load settings from the sessions file.
        /// </summary>
        /// <param name="prefix">The prefix of settings entries to load.</param>
        /// <param name="settings">Provider to load IUserSetting values from.</param>
        public void LoadSettings(string prefix, IUserSettings settings)
        {
        }

        /// <summary>
        /// Save settings to the session's file.
        /// </summary>
        /// <param name="prefix">The prefix of settings entries to save.</param>
        /// <param name="settings">Provider to save IUserSetting values with.</param>
        public void SaveSettings(string prefix, IUserSettings settings)
        {
        }

        /// <summary>
        /// Show this tool window.
        /// </summary>
        public void Show()
        {
        }

        /// <summary>
        /// Hide this tool window.
        /// </summary>
        public void Hide()
        {
        }
        #endregion

        /// <summary>
        /// Picks the open dialog by host, because only the editor can resolve scene and package
        /// files to resource IDs.
        /// </summary>
        private void MenuItem_OpenFile_OnClick(object sender, RoutedEventArgs e)
        {
            if (ServiceManager.Instance != null)
            {
                this.InEditorOpenFile();
            }
            else
            {
                this.OutOfEditorOpenFile();
            }
        }

        private void OutOfEditorOpenFile()
        {
            WPFWindowOpener.OpenWindow(
                (OpenFileWindow window)
                    =>
                {
                    window.Filter = "Build (*.xml)|*.xml|All files (*.*)|*.*";
                    window.WindowTitle = "Open Packed Graph";

                    // LoadedFile builds the graph from the chosen paths, and FileOpened takes that
                    // result; only the first selected path is loaded here.
                    window.LoadedFile = paths => LoadGraphFromFile(paths.FirstOrDefault());
                    // The graph is passed as an object and cast back, then DisplayResourceGraph is
                    // queued on this control's dispatcher so the tree is changed on its own
                    // thread.
                    window.FileOpened += objGraph => this.Dispatcher.BeginDispatch(() => this.DisplayResourceGraph(objGraph as ResourceGraph));
                });
        }

        private void InEditorOpenFile()
        {
            WPFWindowOpener.OpenWindow(
                (OpenFileWindow window) =>
                {
                    window.Filter = "Supported (*.entity;*.brick;*.xml;*.packagedefinition)|*.entity;*.brick;*.xml;*.packagedefinition|Scenes (*.entity;*.brick)|*.entity;*.brick|Build (*.xml)|*.xml|Package (*.packagedefinition;*.txt)|*.packagedefinition;*.txt|All files (*.*)|*.*";
                    window.WindowTitle = "Open Package Definition";

                    window.LoadedFile = (filePaths) =>
                    {
                        // The platform is fixed to pc for every derived resource ID and graph
                        // built from this dialog.
                        const string platform = "pc";

                        string[] extensions = filePaths.Select(Path.GetExtension).ToArray();

                        // A selection made only of .entity and .brick files may hold several
                        // scenes. An empty selection also passes All and goes on with no IDs.
                        if (extensions.All(
                            s =>
                            s == ".entity"
                            || s == ".brick"))
                        {
                            return CreateGraphFromScenes(filePaths, platform);
                        }
                        else if (filePaths.Length == 1)
                        {
                            string extension = extensions.FirstOrDefault();
                            string filePath = filePaths.FirstOrDefault();

                            switch (extension)
                            {
                                case ".entity":
                                case ".brick":
                                    return CreateGraphFromScenes(filePaths, platform);
                                case ".xml":
                                    return LoadGraphFromFile(filePath);
                                case ".packagedefinition":
                                case ".txt":
                                    // Only a FormatException is turned into a null result; any
                                    // other exception from reading or building is not caught here.
                                    try
                                    {
                                        PackageDefinition packageDefinition
                                            = PackageDefinition.CreateFromFile(
                                                new FileInfo(filePath),
                                                platform);
                                        // Result blocks this callback until the graph has been
                                        // built from the package definition.
                                        return ResourceGraph.CreateAsync(packageDefinition, platform).Result;
                                    }
                                    catch (FormatException)
                                    {
                                        return null;
                                    }
                            }
                        }

                        return null;
                    };

                    window.FileOpened += graph => this.Dispatcher.BeginDispatch(() => this.DisplayResourceGraph(graph as ResourceGraph));
                });
        }

        /// <summary>
        /// Both the stream and the reader are disposed as soon as the constructor returns, so
        /// ResourceGraph has to read all it needs while it is constructed. FileMode.Open throws if
        /// the file does not exist.
        /// </summary>
        private static ResourceGraph LoadGraphFromFile(string filePath)
        {
            using (FileStream stream = new FileStream(filePath, FileMode.Open))
            {
                using (XmlReader reader = XmlReader.Create(stream))
                {
                    return new ResourceGraph(reader);
                }
            }
        }

        private static ResourceGraph CreateGraphFromScenes(string[] filePaths, string platform)
        {
            // Every scene path is mapped to its resource ID through the ResourceDatabase
            // singleton.
            IEnumerable<ResourceID> sceneIds = filePaths.Select(path => Singleton<ResourceDatabase>.Instance.ConvertFilePathToResourceID(path));

            List<ResourceID> sceneIdsAsTypes = new List<ResourceID>();
            foreach (ResourceID sceneId in sceneIds)
            {
                // Only an entity ID maps to an entitytemplate; any other extension, such as brick,
                // maps to an entitytype. For example, a brick scene yields the pc entitytype
                // derived from its ID.
                if (sceneId.Extension != "entity")
                {
                    sceneIdsAsTypes.Add(sceneId.CreateDerivedResourceID("entitytype", string.Empty, platform));
                }
                else
                {
                    sceneIdsAsTypes.Add(sceneId.CreateDerivedResourceID("entitytemplate", string.Empty, platform));
                }
            }


            // Blocks until the graph over all the derived IDs is built.
            return ResourceGraph.CreateAsync(sceneIdsAsTypes, platform).Result;
        }

        private void MenuItem_AnalyzeCurrentScene_OnClick(object sender, RoutedEventArgs e)
        {
            WPFWindowOpener.OpenWindow((OpenFileWindow window) =>
                {
                    // The dialog is used only for its load flow here; the graph comes from the
                    // open document and not from a chosen file, so the paths argument is ignored.
                    window.SelectFileButtonVisible = false;
                    window.LoadedFile += _ =>
                        {
                            const string platform = "pc";

                            IDOMService domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
                            ResourceID mainResource = domService.CurrentDocument.MainResource;

                            List<ResourceID> resourceToProcess = new List<ResourceID>();
                            if (mainResource.Extension == "entity")
                            {
                                resourceToProcess.Add(mainResource.CreateDerivedResourceID("entitytemplate", string.Empty, platform));
                            }
                            else if (mainResource.Extension == "template")
                            {
                                // For a template, the graph starts from the children of every root
                                // entity, each child's type resource with its extension replaced
                                // by pc_entitytype, and not from the template itself.
                                resourceToProcess.AddRange(domService.CurrentDocument.RootEntities.SelectMany(ent => ent.Children).Select(ent => ent.TypeResource.ReplaceExtension(platform + "_entitytype")));
                            }
                            else if (mainResource.Extension == "brick")
                            {
                                resourceToProcess.Add(mainResource.CreateDerivedResourceID("entitytype", string.Empty, platform));
                            }
                            else
                            {
                                // Any other scene type ends the load with an exception.
                                throw new Exception(string.Format("Scenes of type {0} is not supported in Resource Analyzer", mainResource.Extension));
                            }

                            return ResourceGraph.CreateAsync(resourceToProcess, platform).Result;
                        };

                    window.FileOpened += graph => this.Dispatcher.BeginDispatch(() => this.DisplayResourceGraph(graph as ResourceGraph));
                });
        }

        /// <summary>
        /// Rebuilds the tree from scratch as a root node, one node per partition named Chunk 1,
        /// Chunk 2 and so on in partition order, and the partition's root nodes under each chunk.
        /// </summary>
        private void DisplayResourceGraph(ResourceGraph graph)
        {
            this.TreeView.Items.Clear();

            // Shared across all partitions, so a resource reachable from several roots is counted
            // only under the first root, in partition order, that reaches it.
            HashSet<ResourceNode> chunkContains = new HashSet<ResourceNode>();
            List<ResourceNode> topNodes = new List<ResourceNode>();
            long totalSize = 0;

            int chunkPostfix = 1;
            foreach (Partition part in graph.Partitions)
            {
                long thisChunkSize = 0;
                foreach (ResourceNode node in part.RootNodes)
                {
                    // For example, if root A references C (10) and D (5) and a later root B
                    // references only C, A gets 15, B gets 0 and the chunk gets 15. A root's own
                    // MemoryUsage enters the sum only when the root is reachable from its own
                    // references.
                    HashSet<ResourceNode> references = this.GetReferences(node, chunkContains);
                    chunkContains.AddRange(references);

                    long tempSize = references.Sum(s => s.MemoryUsage);
                    // SizeSum is overwritten on the graph's own node, so it reflects the order of
                    // this pass.
                    node.SizeSum = tempSize;
                    thisChunkSize += tempSize;
                }

                // The chunk node's size is the sum of its roots' sums, and its references are the
                // partition's root nodes.
                ResourceNode chunkNode = new ResourceNode(new ResourceID("Chunk " + chunkPostfix), thisChunkSize, part.RootNodes);
                topNodes.Add(chunkNode);

                totalSize += thisChunkSize;
                chunkPostfix++;
            }

            // The root total is the sum of all chunk totals; it is stored in resourceRoot before
            // the tree items are built.
            ResourceNode root = new ResourceNode(new ResourceID("Root"), totalSize, topNodes);
            this.resourceRoot.SetData(root);

            TreeListViewItem item = TreeListViewItem.Create(root);
            item.IsExpanded = true;

            foreach (ResourceNode chunk in root.AllReferences)
            {
                // Chunk items are made directly with the chunk node as Header, so chunks can also
                // be selected and explored.
                TreeListViewItem chunkItem = new TreeListViewItem
                {
                    IsExpanded = true,
                    Header = chunk
                };
                item.Items.Add(chunkItem);

                foreach (ResourceNode res in chunk.AllReferences)
                {
                    TreeListViewItem resItem = TreeListViewItem.Create(res);
                    chunkItem.Items.Add(resItem);
                }
            }

            this.TreeView.Items.Add(item);
        }

        /// <summary>
        /// Collects every node reachable below node, leaving out any node already in notContaints;
        /// the caller's set is only read here.
        /// </summary>
        private HashSet<ResourceNode> GetReferences(ResourceNode node, HashSet<ResourceNode> notContaints)
        {
            HashSet<ResourceNode> ret = new HashSet<ResourceNode>();
            this.GetNodeReferences(node, ret, notContaints);

            return ret;
        }

        /// <summary>
        /// This is a depth-first walk. A node is added before its descendants are visited, and
        /// it is skipped if it is already in addTo or notContaints. That stops shared children from
        /// being visited twice and keeps cycles in the graph from recursing forever. The recursion
        /// depth grows with the depth of the graph.
        /// </summary>
        private void GetNodeReferences(ResourceNode node, HashSet<ResourceNode> addTo, HashSet<ResourceNode> notContaints)
        {
            // A null node yields an empty set.
            if (node == null)
            {
                return;
            }

            foreach (ResourceNode references in node.AllReferences)
            {
                // Without this check, a cycle would recurse without end. A node enters addTo
                // before its subtree is walked, so a cyclic node reached again through its own
                // descendants is skipped here.
                if (addTo.Contains(references) || notContaints.Contains(references))
                {
                    continue;
                }

                addTo.Add(references);
                this.GetNodeReferences(references, addTo, notContaints);
            }
        }

        /// <summary>
        /// Does nothing unless the selected item's Header is a ResourceNode. Sizes in the opened
        /// window are shown in MB.
        /// </summary>
        private void ExploreTree(ResourceTreeControl.TreeExpandDirection expandDirection)
        {
            TreeListViewItem item = this.TreeView.SelectedItem;

            if (item == null)
            {
                return;
            }

            ResourceNode selectedNode = item.Header as ResourceNode;

            if (selectedNode != null)
            {
                TreeWindow.OpenWindow(selectedNode, this.resourceRoot, expandDirection, SizeDisplayConverter.DisplayAs.MB);
            }
        }

        /// <summary>
        /// Uses the same selection rule as ExploreTree but opens a flat list window over
        /// resourceRoot.
        /// </summary>
        private void ExploreList()
        {
            TreeListViewItem item = this.TreeView.SelectedItem;

            if (item == null)
            {
                return;
            }

            ResourceNode selectedNode = item.Header as ResourceNode;

            if (selectedNode != null)
            {
                DetailWindow.OpenWindow(selectedNode, this.resourceRoot, SizeDisplayConverter.DisplayAs.MB);
            }
        }

        private void MenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            this.CopySelected();
        }

        /// <summary>
        /// For a chunk or the root item this copies the display ID made in DisplayResourceGraph,
        /// such as Chunk 1, and not a real resource.
        /// </summary>
        private void CopySelected()
        {
            TreeListViewItem item = this.TreeView.SelectedItem;
            if (item == null)
            {
                return;
            }

            ResourceNode toCopy = item.Header as ResourceNode;
            if (toCopy != null)
            {
                Clipboard.SetText(toCopy.ResourceID.ToString());
            }
        }

        /// <summary>
        /// The menu is rebuilt from actionGroup at every opening, and only when the service exists
        /// and a ResourceNode is selected.
        /// </summary>
        private void TreeView_OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            FrameworkElement element = e.Source as FrameworkElement;
            if (element == null || this.resourceActionsService == null)
            {
                return;
            }

            TreeListViewItem item = this.TreeView.SelectedItem;
            if (item == null)
            {
                return;
            }

            ResourceNode selectedNode = item.Header as ResourceNode;
            if (selectedNode != null)
            {
                // The service's selection is set to this single resource before the menu is
                // rebuilt from the group.
                this.resourceActionsService.SelectedResources = new List<ResourceID> { selectedNode.ResourceID };
                ActionsToWpfContextMenu.RebuildContextMenu(element, new[] { this.actionGroup });
            }
        }

        /// <summary>
        /// Follows the same path as the Explore Children action registered in the constructor, so
        /// it works even outside the editor where no actions exist.
        /// </summary>
        private void ExploreAsTreeChildren_OnClick(object sender, RoutedEventArgs e)
        {
            this.ExploreTree(ResourceTreeControl.TreeExpandDirection.Children);
        }

        /// <summary>
        /// Follows the same path as the Explore Parents action and shares its selection checks.
        /// </summary>
        private void ExploreAsTreeParents_OnClick(object sender, RoutedEventArgs e)
        {
            this.ExploreTree(ResourceTreeControl.TreeExpandDirection.Parents);
        }

        /// <summary>
        /// Follows the same path as the Explore As List action.
        /// </summary>
        private void ExploreAsList_OnClick(object sender, RoutedEventArgs e)
        {
            this.ExploreList();
        }
    }
}
