using System.ComponentModel;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler {
    partial class RuntimeResourceGrid {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && !IsDisposed) {
                Unbind();

                DisposableUtil.DisposeAndNull(ref emptyDetailGridDataSource);
                
                if (rootGrid != null) {
                    rootGrid.FixedFooterRows.Clear();
                    DisposableUtil.DisposeAndNull(ref viewTotalsRow);
                    DisposableUtil.DisposeAndNull(ref selectionTotalsRow);
                }
                DisposableUtil.DisposeAndNull(ref viewTotalsFont);
                DisposableUtil.DisposeAndNull(ref selectionTotalsFont);

                foreach (var node in rootDrillDownNodes.Values) {
                    node.Dispose();
                }
                rootDrillDownNodes.Clear();

                foreach (Xceed.Grid.Column column in rootGrid.Columns) {
                    column.Font = System.Drawing.SystemFonts.DefaultFont;
                }

                DisposableUtil.DisposeAndNull(ref oldFieldFont);
                DisposableUtil.DisposeAndNull(ref diffFieldFont);

                resourceActionsService = null;
                domService = null;

                DisposableUtil.DisposeAndNull(ref components);
            }
            
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.gridToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.rootGrid = new RENNOTIX.Apps.Editor.XceedGrid.GridControlEx();
            this.gridContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.dataRowTemplate1 = new Xceed.Grid.DataRow();
            this.groupByRow1 = new Xceed.Grid.GroupByRow();
            this.columnManagerRow1 = new Xceed.Grid.ColumnManagerRow();
            ((System.ComponentModel.ISupportInitialize)(this.rootGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataRowTemplate1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.columnManagerRow1)).BeginInit();
            this.SuspendLayout();
            // 
            // gridToolTip
            // 
            this.gridToolTip.AutoPopDelay = 20000;
            this.gridToolTip.InitialDelay = 500;
            this.gridToolTip.ReshowDelay = 100;
            // 
            // rootGrid
            // 
            this.rootGrid.AllowCellNavigation = false;
            this.rootGrid.AutoToolTips = false;
            this.rootGrid.ContextMenuStrip = this.gridContextMenuStrip;
            this.rootGrid.DataRowTemplate = this.dataRowTemplate1;
            this.rootGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rootGrid.FixedHeaderRows.Add(this.groupByRow1);
            this.rootGrid.FixedHeaderRows.Add(this.columnManagerRow1);
            this.rootGrid.Location = new System.Drawing.Point(0, 0);
            this.rootGrid.Name = "rootGrid";
            this.rootGrid.RowSelectorPane.Visible = false;
            this.rootGrid.Size = new System.Drawing.Size(888, 340);
            this.rootGrid.TabIndex = 0;
            this.rootGrid.Trimming = System.Drawing.StringTrimming.EllipsisCharacter;
            this.rootGrid.UIStyle = Xceed.UI.UIStyle.WindowsXP;
            this.rootGrid.KeyDown += new System.Windows.Forms.KeyEventHandler(this.rootGrid_KeyDown);
            this.rootGrid.CurrentRowChanged += new System.EventHandler(this.rootGrid_CurrentRowChanged);
            // 
            // gridContextMenuStrip
            // 
            this.gridContextMenuStrip.Name = "gridContextMenuStrip";
            this.gridContextMenuStrip.Size = new System.Drawing.Size(61, 4);
            this.gridContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.gridContextMenuStrip_Opening);
            // 
            // RuntimeResourceGrid
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.rootGrid);
            ((System.ComponentModel.ISupportInitialize)(this.rootGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataRowTemplate1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.columnManagerRow1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private RENNOTIX.Apps.Editor.XceedGrid.GridControlEx rootGrid;
        private Xceed.Grid.DataRow dataRowTemplate1;
        private Xceed.Grid.GroupByRow groupByRow1;
        private Xceed.Grid.ColumnManagerRow columnManagerRow1;
        private System.Windows.Forms.ToolTip gridToolTip;
        private System.Windows.Forms.ContextMenuStrip gridContextMenuStrip;
    }
}
