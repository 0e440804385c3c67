using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.Controls
{
    public class PathControl : UserControl
    { 
        /// <summary>
        /// List of ContextInfo objects ordered by increasing date/time. This contains an exact history of which contexts are visited. If you browse back and forth (using the back/next buttons) this will not change.
        /// </summary>
        private List<Object> contextHistory = new List<Object>();

        /// <summary>
        /// Holds the index of the element in the List contextHistory that is the current one. Other entries in the list are previous/next contexts
        /// </summary>
        private int currentIndex = -1;

        /// <summary>
        /// Holds the first set of controlls that should be displayed - the rest is not visible as they don't fit next to the buttons that are constantly visible
        /// </summary>
        private int shownControls = 0;

        /// <summary>
        /// This flag is turned on while updating from navigation (when using Back or Forward) so that this does not present in the Context History.
        /// </summary>
        private bool updateFromNavigation = false;

        /// <summary>
        /// Implementation of the shell navigation item; this access methods of the shell to handle the command and to display current context.
        /// </summary>
        private IPathDescriptor descriptor;

        private IContainer components;

        public PathControl()
        {
           InitializeComponent();
        }

        /// <summary>
        /// Implementation of the shell navigation item; this access methods of the shell to handle the command and to display current context.
        /// </summary>
        /// <remarks>
        /// There currently is no unregister - it would need to be implemented in UIServices.
        /// </remarks>
        public IPathDescriptor Descriptor
        {
            // Only the first non-null assignment takes effect. Later assignments are ignored, and
            // the handlers attached here are never detached.
            get { return descriptor; }
            set
            {
                if (descriptor == null)
                {
                    descriptor = value;

                    if (descriptor != null)
                    {
                        descriptor.ContextChanged += OnDescriptorContextChanged;
                        descriptor.ItemsChanged += OnDescriptorItemsChanged;
                    }
                }
            }
        }

        private void OnDescriptorItemsChanged(object sender, EventArgs eventArgs)
        {
            UpdatePath();
        }

        /// <summary>
        /// Invoked whenever the context changes (i.e. a logical change has been made to the current context)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnDescriptorContextChanged(object sender, EventArgs e)
        {
            // Rebuilds the path before recording history, so the buttons reflect the new context
            // even when history is left untouched.
            UpdatePath();
            // While updateFromNavigation is set, the history and currentIndex stay as they are.
            if (!updateFromNavigation)
            {
                // Remove all history after the current item. We dont worry if the item does not exist, we just passe currentIndex+1
                currentIndex++;
                // Drops the forward entries. For example, history [A,B,C] with currentIndex 0
                // becomes [A], then [A,D] once the new context is added, leaving currentIndex 1.
                // Starting at -1 on an empty list gives RemoveRange(0, 0) and then [X]. After this
                // step currentIndex always points to the last entry.
                contextHistory.RemoveRange(currentIndex, contextHistory.Count - currentIndex);

                // alway add as the last item
                contextHistory.Add(Descriptor.Context);
            }
        }

        public void UpdatePath()
        {
            // From another thread the rebuild is queued to the UI thread and this call returns
            // before it runs.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new MethodInvoker(() => UpdatePath()));
                return;
            }

            this.SuspendLayout();

            // Removed buttons are replaced by new ones from BuildPath. Controls[0] is the first
            // path item.
            Control[] oldItems = new Control[this.Controls.Count];
            this.Controls.CopyTo(oldItems, 0);
            this.Controls.Clear();
            foreach (Control oldItem in oldItems)
            {
                oldItem.Dispose();
            }

            // add one button for each item in the path
            BuildPath();

            // apply a initial layout (views wont obey the layout on insertion)
            DoLayout(true);

            this.ResumeLayout();
        }


        /// <summary>
        /// Creates a button for each element of the path
        /// </summary>
        internal void BuildPath()
        {
            if (descriptor != null)
            {
                // add one button for each item in the path
                foreach (PathItem item in descriptor.Items)
                {
                    // Button height is taken from the control's client height when the path is
                    // built. A later resize does not change it.
                    PathControlItem btn = new PathControlItem(item)
                        {
                            Height = this.ClientRectangle.Height,
                        };

                    this.Controls.Add(btn);
                }
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            DoLayout(false);
            base.OnSizeChanged(e);
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            DoLayout(false);
            base.OnLayout(e);
        }

        /// <summary>
        /// Counts how many items, starting from Controls[0], fit in the client width, then
        /// positions only those. Nothing is moved unless that count changes or forceUpdate is set.
        /// UpdatePath forces a move because new buttons all start at Left 0.
        /// </summary>
        private void DoLayout(bool forceUpdate)
        {
            int totalWidth = 0;
            int availableWidth = this.ClientRectangle.Width;

            int numberOfItems = 0;
            if (this.Controls.Count > 0)
            {
                // The do-while always shows the first item, even if it is wider than the control.
                do
                {
                    totalWidth += this.Controls[numberOfItems].Width;
                    numberOfItems++;
                }
                while (numberOfItems < this.Controls.Count && totalWidth + this.Controls[numberOfItems].Width < availableWidth);       
            }

            // if the controls that should be displayed changed, we need to update the layout
            if (shownControls != numberOfItems || forceUpdate)
            {
                // remember what we are showing
                shownControls = numberOfItems;

                int i = 0;
                if (this.Controls.Count > 0)
                {
                    // position the shown controls from the right to the left, starting at the highest index we are showing, then hide the rest
                    for (int j = numberOfItems - 1; j >= 0; j--)
                    {
                        if (!this.Controls[j].Visible)
                        {
                            this.Controls[j].Visible = true;
                        }
                        this.Controls[j].Left = i;
                        i += this.Controls[j].Width;
                    }
                    // Items beyond the count are hidden, not removed, so a wider control can show
                    // them again without rebuilding.
                    for (int j = numberOfItems; j < this.Controls.Count; j++)
                    {
                        if (this.Controls[j].Visible)
                        {
                            this.Controls[j].Visible = false;
                        }
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // PathControl
            //
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = SystemColors.Window;
            this.BorderStyle = BorderStyle.FixedSingle;
            this.Name = "PathControl";
            this.Size = new Size(480, 23);
            this.ResumeLayout(false);
        }
    }
}
