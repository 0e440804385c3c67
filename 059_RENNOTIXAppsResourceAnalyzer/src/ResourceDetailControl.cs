/*
 * Fills a WPF grid list with the resources reachable from one node and their sizes. SetData does
 * all the work: it picks the size unit, sorts by size and sets the title. The other IWpfToolWindow
 * members keep no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using RENNOTIX.Apps.CreateResourcePackages;
using RENNOTIX.Apps.Editor.View.WpfToolWindow;
using RENNOTIX.Apps.ResourceAnalyzer.Converters;
using RENNOTIX.Editor.Services;

namespace RENNOTIX.Apps.ResourceAnalyzer
{
    /// <summary>
    /// "Explore As List": every resource reachable from one node, each once, largest first, with
    /// how many resources reference it.
    /// </summary>
    public class ResourceDetailControl : UserControl, IWpfToolWindow
    {
        private readonly ListView listView = new ListView();
        /// <summary>
        /// One converter instance backs the Size column's binding, so SetData changes the unit of
        /// every row by changing this object.
        /// </summary>
        private readonly SizeDisplayConverter sizeConverter = new SizeDisplayConverter();

        public ResourceDetailControl()
        {
            Title = "Resource List";

            GridView view = new GridView();
            view.Columns.Add(new GridViewColumn { Header = "Resource", DisplayMemberBinding = new Binding("ResourceID") });
            // This is column index 1, and SetData renames it by that index, so it must stay
            // second.
            view.Columns.Add(new GridViewColumn { Header = "Size", DisplayMemberBinding = new Binding("MemoryUsage") { Converter = sizeConverter } });
            view.Columns.Add(new GridViewColumn { Header = "Referenced By", DisplayMemberBinding = new Binding("ReferencesTo") });
            listView.View = view;
            Content = listView;
        }

        public string Title { get; set; }

        /// <summary>
        /// Called with the new title when SetData runs; a window sets its caption through it.
        /// </summary>
        public Action<string> SetWindowTitle { get; set; }

        public void SetData(string name, ResourceNode node, ResourceRoot root, SizeDisplayConverter.DisplayAs displayAs)
        {
            // Set before the new ItemsSource is assigned, so the rows generated for it are
            // formatted in the chosen unit.
            sizeConverter.DisplaySizeAs = displayAs;
            ((GridView)listView.View).Columns[1].Header = $"Size ({displayAs})";

            List<ResourceNode> resources = node.GetRecursiveReferences().ToList();
            // Comparing b to a sorts by size, largest first: sizes 10, 300, 40 become 300, 40, 10.
            // List.Sort is not stable, so equal sizes may come in any order.
            resources.Sort((a, b) => b.MemoryUsage.CompareTo(a.MemoryUsage));
            listView.ItemsSource = resources;

            Title = $"Resource List - {name}";
            // The callback is optional; without it only Title changes.
            if (SetWindowTitle != null)
            {
                SetWindowTitle(Title);
            }
        }

        public void Dispose()
        {
        }

        public void LoadSettings(string prefix, IUserSettings settings)
        {
        }

        public void SaveSettings(string prefix, IUserSettings settings)
        {
        }

        public void Show()
        {
        }

        public void Hide()
        {
        }
    }
}
