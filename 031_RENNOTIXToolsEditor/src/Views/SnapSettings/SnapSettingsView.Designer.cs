namespace RENNOTIX.Tools.Editor.Views.SnapSettings
{
	partial class SnapSettingsView
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if(!this.IsDisposed)
				{
					this.changeList.Clear();
				}

				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.cbEdgeMidPoints = new System.Windows.Forms.CheckBox();
			this.snapSettingsViewBindingSource = new System.Windows.Forms.BindingSource(this.components);
			this.cnVertex = new System.Windows.Forms.CheckBox();
			this.cbPivot = new System.Windows.Forms.CheckBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.cbGridPlaneType = new System.Windows.Forms.CheckBox();
			this.cbTriangleType = new System.Windows.Forms.CheckBox();
			this.cbEdgeMidPointsType = new System.Windows.Forms.CheckBox();
			this.cbVertexType = new System.Windows.Forms.CheckBox();
			this.cbEdgeType = new System.Windows.Forms.CheckBox();
			this.cbPivotType = new System.Windows.Forms.CheckBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.cbUseAxisContraints = new System.Windows.Forms.CheckBox();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.snapSettingsViewBindingSource)).BeginInit();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.cbEdgeMidPoints);
			this.groupBox1.Controls.Add(this.cnVertex);
			this.groupBox1.Controls.Add(this.cbPivot);
			this.groupBox1.Location = new System.Drawing.Point(12, 12);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(122, 157);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Source types";
			// 
			// cbEdgeMidPoints
			// 
			this.cbEdgeMidPoints.AutoSize = true;
			this.cbEdgeMidPoints.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.snapSettingsViewBindingSource, "SourceEdgeMidpoint", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.cbEdgeMidPoints.Location = new System.Drawing.Point(6, 65);
			this.cbEdgeMidPoints.Name = "cbEdgeMidPoints";
			this.cbEdgeMidPoints.Size = new System.Drawing.Size(101, 17);
			this.cbEdgeMidPoints.TabIndex = 2;
			this.cbEdgeMidPoints.Text = "Edge mid-points";
			this.cbEdgeMidPoints.UseVisualStyleBackColor = true;
			// 
			// snapSettingsViewBindingSource
			// 
			this.snapSettingsViewBindingSource.DataSource = typeof(RENNOTIX.Tools.Editor.Views.SnapSettings.SnapSettingsView);
			// 
			// cnVertex
			// 
			this.cnVertex.AutoSize = true;
			this.cnVertex.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.snapSettingsViewBindingSource, "SourceVertex", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.cnVertex.Location = new System.Drawing.Point(6, 42);
			this.cnVertex.Name = "cnVertex";
			this.cnVertex.Size = new System.Drawing.Size(56, 17);
			this.cnVertex.TabIndex = 1;
			this.cnVertex.Text = "Vertex";
			this.cnVertex.UseVisualStyleBackColor = true;
			// 
			// cbPivot
			// 
			this.cbPivot.AutoSize = true;
			this.cbPivot.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.snapSettingsViewBindingSource, "SourcePivot", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.cbPivot.Location = new System.Drawing.Point(6, 19);
			this.cbPivot.Name = "cbPivot";
			this.cbPivot.Size = new System.Drawing.Size(50, 17);
			this.cbPivot.TabIndex = 0;
			this.cbPivot.Text = "Pivot";
			this.cbPivot.UseVisualStyleBackColor = true;
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.cbGridPlaneType);
			this.groupBox2.Controls.Add(this.cbTriangleType);
			this.groupBox2.Controls.Add(this.cbEdgeMidPointsType);
			this.groupBox2.Controls.Add(this.cbVertexType);
			this.groupBox2.Controls.Add(this.cbEdgeType);
			this.groupBox2.Controls.Add(this.cbPivotType);
			this.groupBox2.Location = new System.Drawing.Point(140, 12);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(122, 157);
			this.groupBox2.TabIndex = 1;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Target types";
			// 
			// cbGridPlaneType
			// 
			this.cbGridPlaneType.AutoSize = true;
			this.cbGridPlaneType.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.snapSettingsViewBindingSource, "TargetGridPlane", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.cbGridPlaneType.Location = new System.Drawing.Point(7, 134);
			this.cbGridPlaneType.Name = "cbGridPlaneType";
			this.cbGridPlaneType.Size = new System.Drawing.Size(45, 17);
			this.cbGridPlaneType.TabIndex = 5;
			this.cbGridPlaneType.Tag = "";
			this.cbGridPlaneType.Text = "Grid";
			this.cbGridPlaneType.UseVisualStyleBackColor = true;
			// 
			// cbTriangleType
			// 
			this.cbTriangleType.AutoSize = true;
			this.cbTriangleType.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.snapSettingsViewBindingSource, "TargetTriangle", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.cbTriangleType.Location = new System.Drawing.Point(7, 111);
			this.cbTriangleType.Name = "cbTriangleType";
			this.cbTriangleType.Size = new System.Drawing.Size(64, 17);
			this.cbTriangleType.TabIndex = 4;
			this.cbTriangleType.Text = "Triangle";
			this.cbTriangleType.UseVisualStyleBackColor = true;
			// 
			// cbEdgeMidPointsType
			// 
			this.cbEdgeMidPointsType.AutoSize = true;
			this.cbEdgeMidPointsType.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.snapSettingsViewBindingSource, "TargetEdgeMidpoint", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.cbEdgeMidPointsType.Location = new System.Drawing.Point(7, 88);
			this.cbEdgeMidPointsType.Name = "cbEdgeMidPointsType";
			this.cbEdgeMidPointsType.Size = new System.Drawing.Size(101, 17);
			this.cbEdgeMidPointsType.TabIndex = 3;
			this.cbEdgeMidPointsType.Text = "Edge mid-points";
			this.cbEdgeMidPointsType.UseVisualStyleBackColor = true;
			// 
			// cbVertexType
			// 
			this.cbVertexType.AutoSize = true;
			this.cbVertexType.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.snapSettingsViewBindingSource, "TargetVertex", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.cbVertexType.Location = new System.Drawing.Point(7, 42);
			this.cbVertexType.Name = "cbVertexType";
			this.cbVertexType.Size = new System.Drawing.Size(56, 17);
			this.cbVertexType.TabIndex = 2;
			this.cbVertexType.Text = "Vertex";
			this.cbVertexType.UseVisualStyleBackColor = true;
			// 
			// cbEdgeType
			// 
			this.cbEdgeType.AutoSize = true;
			this.cbEdgeType.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.snapSettingsViewBindingSource, "TargetEdge", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.cbEdgeType.Location = new System.Drawing.Point(7, 65);
			this.cbEdgeType.Name = "cbEdgeType";
			this.cbEdgeType.Size = new System.Drawing.Size(51, 17);
			this.cbEdgeType.TabIndex = 1;
			this.cbEdgeType.Text = "Edge";
			this.cbEdgeType.UseVisualStyleBackColor = true;
			// 
			// cbPivotType
			// 
			this.cbPivotType.AutoSize = true;
			this.cbPivotType.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.snapSettingsViewBindingSource, "TargetPivot", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.cbPivotType.Location = new System.Drawing.Point(7, 19);
			this.cbPivotType.Name = "cbPivotType";
			this.cbPivotType.Size = new System.Drawing.Size(50, 17);
			this.cbPivotType.TabIndex = 0;
			this.cbPivotType.Text = "Pivot";
			this.cbPivotType.UseVisualStyleBackColor = true;
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.cbUseAxisContraints);
			this.groupBox3.Location = new System.Drawing.Point(12, 175);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(250, 44);
			this.groupBox3.TabIndex = 2;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Options";
			// 
			// cbUseAxisContraints
			// 
			this.cbUseAxisContraints.AutoSize = true;
			this.cbUseAxisContraints.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.snapSettingsViewBindingSource, "UseAxisConstraints", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.cbUseAxisContraints.Location = new System.Drawing.Point(6, 19);
			this.cbUseAxisContraints.Name = "cbUseAxisContraints";
			this.cbUseAxisContraints.Size = new System.Drawing.Size(120, 17);
			this.cbUseAxisContraints.TabIndex = 0;
			this.cbUseAxisContraints.Text = "Use axis constraints";
			this.cbUseAxisContraints.UseVisualStyleBackColor = true;
			// 
			// SnapSettingsView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.MaximumSize = new System.Drawing.Size(274, 230);
			this.MinimumSize = new System.Drawing.Size(274, 230);
			this.Name = "SnapSettingsView";
			this.Size = new System.Drawing.Size(274, 230);
			this.Tag = "Help: Snap Settings";
			this.Text = "Snap Settings";
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.snapSettingsViewBindingSource)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.CheckBox cbEdgeMidPoints;
		private System.Windows.Forms.CheckBox cnVertex;
		private System.Windows.Forms.CheckBox cbPivot;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.CheckBox cbTriangleType;
		private System.Windows.Forms.CheckBox cbEdgeMidPointsType;
		private System.Windows.Forms.CheckBox cbVertexType;
		private System.Windows.Forms.CheckBox cbEdgeType;
		private System.Windows.Forms.CheckBox cbPivotType;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.CheckBox cbUseAxisContraints;
		private System.Windows.Forms.BindingSource snapSettingsViewBindingSource;
		private System.Windows.Forms.CheckBox cbGridPlaneType;
	}
}
