/*
 * Keeps released InlinePropertyEditorPanel instances grouped by editor factory so they can be
 * reused. GetPanel returns a pooled panel for the factory or creates a new one, and ReleasePanel
 * puts a panel back under its own Factory. The Font setter and Flush reach only pooled panels;
 * panels that are currently handed out are not tracked.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.EntityPropertyGrid;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.ToolsBase.Model.PropertyGrid;
using RENNOTIX.Tools.Services;
using System.Drawing;

namespace RENNOTIX.ToolsBase.View.EntityPropertyGrid
{
    public sealed class InlinePropertyEditorPanelPool : DisposableUtil.ManagedStrictDisposable
    {
        public Font Font
        {
            get { return this.font; }
            set { this.font = value; 
                foreach (InlinePropertyEditorPanel panel in panels.Values)
                {
                    panel.Font = this.font;
                }
            }
        }

        private readonly MultiMap<IPropertyEditorFactory, InlinePropertyEditorPanel> panels = new MultiMap<IPropertyEditorFactory, InlinePropertyEditorPanel>();
        private Font font;

        public InlinePropertyEditorPanelPool()
        {
            var panelService = ServiceManager.Instance.GetServiceInstance<IPanelService>();
            // Once panel initialization finishes, creates a developer DelegateAction for flushing
            // the cache, whose handler runs Flush.
            panelService.InitializationFinished += () => new DelegateAction(null, "Flush property editor control cache", "Developer", Condition.True, OnFlush);
        }

        internal InlinePropertyEditorPanel GetPanel(IPropertyEditorFactory factory)
        {
            // Takes the first pooled panel and removes the factory's key once its list is empty,
            // so no empty lists stay in the map.
            var pool = panels[factory];
            if (pool.Count == 0)
            {
                // No panel available. Create one.
                var panel = new InlinePropertyEditorPanel();
                // A new panel gets the pool's current font; a reused one has the font applied
                // while it was pooled.
                panel.Font = this.font;
                panel.Factory = factory;
                return panel;
            }
            else
            {
                // Get existing panel
                InlinePropertyEditorPanel panel = pool[0];
                pool.RemoveAt(0);
                if (pool.Count == 0)
                {
                    panels.Remove(factory);
                }

                return panel;
            }
        }

        internal void ReleasePanel(InlinePropertyEditorPanel panel)
        {
            // Keyed by the panel's own Factory, so GetPanel for that factory finds it again.
            panels.Add(panel.Factory, panel);
        }

        protected override void DisposeManagedResources()
        {
            Flush();
            this.font = null;
        }

        private void OnFlush(Action a)
        {
            this.Flush();
        }

        private void Flush()
        {
            // Disposes every pooled panel and empties the map.
            foreach (InlinePropertyEditorPanel item in panels.Values)
            {
                item.Dispose();
            }

            panels.Clear();
        }
    }
}
