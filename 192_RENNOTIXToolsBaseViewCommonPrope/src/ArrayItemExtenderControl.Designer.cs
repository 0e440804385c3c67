using System;
using System.Windows.Forms;
namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
  partial class ArrayItemExtenderControl
  {
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose( bool disposing )
    {
      if( disposing && ( components != null ) )
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ArrayItemExtenderControl));
      this.actionsButton = new TelmeVex.NxButton();
      this.deleteButton = new TelmeVex.NxButton();
      this.actionsMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.moveToTopMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.moveUpMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.moveDownMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.moveToBottomMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
      this.insertBeforeMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.insertAfterMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.actionsMenu.SuspendLayout();
      this.SuspendLayout();
      // 
      // actionsButton
      // 
      this.actionsButton.CustomColors = new TelmeVex.NxButtonColors(new TelmeVex.NxColorPair(System.Drawing.SystemColors.Control, System.Drawing.Color.Black), new TelmeVex.NxColorPair(System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255))))), System.Drawing.Color.Black), new TelmeVex.NxColorPair(System.Drawing.Color.FromArgb(((int)(((byte)(175)))), ((int)(((byte)(173)))), ((int)(((byte)(169))))), System.Drawing.Color.FromArgb(((int)(((byte)(80)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))))), new TelmeVex.NxColorPair(System.Drawing.Color.FromArgb(((int)(((byte)(176)))), ((int)(((byte)(165)))), ((int)(((byte)(146))))), System.Drawing.Color.Black), new TelmeVex.NxColorPair(System.Drawing.Color.FromArgb(((int)(((byte)(216)))), ((int)(((byte)(211)))), ((int)(((byte)(202))))), System.Drawing.Color.Black), new TelmeVex.NxColorPair(System.Drawing.Color.FromArgb(((int)(((byte)(164)))), ((int)(((byte)(161)))), ((int)(((byte)(155))))), System.Drawing.Color.FromArgb(((int)(((byte)(80)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))))));
      this.actionsButton.Dock = DockStyle.Right;
      this.actionsButton.Image.Image = ((System.Drawing.Image)(resources.GetObject("actionsButton.Image.Image")));
      this.actionsButton.Location = new System.Drawing.Point(3, 0);
      this.actionsButton.Name = "actionsButton";
      this.actionsButton.Rounding = 0;
      this.actionsButton.Size = new System.Drawing.Size(18, 18);
      this.actionsButton.Style = TelmeVex.TelmeVextyle.Flat;
      this.actionsButton.TabIndex = 3;
      this.actionsButton.TabStop = false;
      this.actionsButton.Click += new System.EventHandler(this.actionsButton_Click);
      // 
      // deleteButton
      // 
      this.deleteButton.CustomColors = new TelmeVex.NxButtonColors(new TelmeVex.NxColorPair(System.Drawing.SystemColors.Control, System.Drawing.Color.Black), new TelmeVex.NxColorPair(System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255))))), System.Drawing.Color.Black), new TelmeVex.NxColorPair(System.Drawing.Color.FromArgb(((int)(((byte)(175)))), ((int)(((byte)(173)))), ((int)(((byte)(169))))), System.Drawing.Color.FromArgb(((int)(((byte)(80)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))))), new TelmeVex.NxColorPair(System.Drawing.Color.FromArgb(((int)(((byte)(176)))), ((int)(((byte)(165)))), ((int)(((byte)(146))))), System.Drawing.Color.Black), new TelmeVex.NxColorPair(System.Drawing.Color.FromArgb(((int)(((byte)(216)))), ((int)(((byte)(211)))), ((int)(((byte)(202))))), System.Drawing.Color.Black), new TelmeVex.NxColorPair(System.Drawing.Color.FromArgb(((int)(((byte)(164)))), ((int)(((byte)(161)))), ((int)(((byte)(155))))), System.Drawing.Color.FromArgb(((int)(((byte)(80)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))))));
      this.deleteButton.Dock = DockStyle.Right;
      this.deleteButton.Image.Image = ((System.Drawing.Image)(resources.GetObject("deleteButton.Image.Image")));
      this.deleteButton.Location = new System.Drawing.Point(21, 0);
      this.deleteButton.Name = "deleteButton";
      this.deleteButton.Rounding = 0;
      this.deleteButton.Size = new System.Drawing.Size(18, 18);
      this.deleteButton.Style = TelmeVex.TelmeVextyle.Flat;
      this.deleteButton.TabIndex = 4;
      this.deleteButton.TabStop = false;
      this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
      // 
      // actionsMenu
      // 
      this.actionsMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
      this.moveToTopMenuItem,
      this.moveUpMenuItem,
      this.moveDownMenuItem,
      this.moveToBottomMenuItem,
      this.toolStripSeparator1,
      this.insertBeforeMenuItem,
      this.insertAfterMenuItem});
      this.actionsMenu.Name = "actionsMenu";
      this.actionsMenu.Size = new System.Drawing.Size(162, 164);
      this.actionsMenu.Opening += new System.ComponentModel.CancelEventHandler(this.actionsMenu_Opening);
      // 
      // moveToTopMenuItem
      // 
      this.moveToTopMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("moveToTopMenuItem.Image")));
      this.moveToTopMenuItem.Name = "moveToTopMenuItem";
      this.moveToTopMenuItem.Size = new System.Drawing.Size(161, 22);
      this.moveToTopMenuItem.Text = "Move to top";
      this.moveToTopMenuItem.Click += new System.EventHandler(this.moveToTopMenuItem_Click);
      // 
      // moveUpMenuItem
      // 
      this.moveUpMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("moveUpMenuItem.Image")));
      this.moveUpMenuItem.Name = "moveUpMenuItem";
      this.moveUpMenuItem.Size = new System.Drawing.Size(161, 22);
      this.moveUpMenuItem.Text = "Move up ";
      this.moveUpMenuItem.Click += new System.EventHandler(this.moveUpMenuItem_Click);
      // 
      // moveDownMenuItem
      // 
      this.moveDownMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("moveDownMenuItem.Image")));
      this.moveDownMenuItem.Name = "moveDownMenuItem";
      this.moveDownMenuItem.Size = new System.Drawing.Size(161, 22);
      this.moveDownMenuItem.Text = "Move down";
      this.moveDownMenuItem.Click += new System.EventHandler(this.moveDownMenuItem_Click);
      // 
      // moveToBottomMenuItem
      // 
      this.moveToBottomMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("moveToBottomMenuItem.Image")));
      this.moveToBottomMenuItem.Name = "moveToBottomMenuItem";
      this.moveToBottomMenuItem.Size = new System.Drawing.Size(161, 22);
      this.moveToBottomMenuItem.Text = "Move to bottom";
      this.moveToBottomMenuItem.Click += new System.EventHandler(this.moveToBottomMenuItem_Click);
      // 
      // toolStripSeparator1
      // 
      this.toolStripSeparator1.Name = "toolStripSeparator1";
      this.toolStripSeparator1.Size = new System.Drawing.Size(158, 6);
      // 
      // insertBeforeMenuItem
      // 
      this.insertBeforeMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("insertBeforeMenuItem.Image")));
      this.insertBeforeMenuItem.Name = "insertBeforeMenuItem";
      this.insertBeforeMenuItem.Size = new System.Drawing.Size(161, 22);
      this.insertBeforeMenuItem.Text = "Insert before";
      this.insertBeforeMenuItem.Click += new System.EventHandler(this.insertBeforeMenuItem_Click);
      // 
      // insertAfterMenuItem
      // 
      this.insertAfterMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("insertAfterMenuItem.Image")));
      this.insertAfterMenuItem.Name = "insertAfterMenuItem";
      this.insertAfterMenuItem.Size = new System.Drawing.Size(161, 22);
      this.insertAfterMenuItem.Text = "Insert after";
      this.insertAfterMenuItem.Click += new System.EventHandler(this.insertAfterMenuItem_Click);
      // 
      // ArrayItemExtenderControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
      this.Controls.Add(this.actionsButton);
      this.Controls.Add(this.deleteButton);
      this.Name = "ArrayItemExtenderControl";
      this.Size = new System.Drawing.Size(39, 18);
      this.actionsMenu.ResumeLayout(false);
      this.ResumeLayout(false);

    }

    #endregion

    private TelmeVex.NxButton actionsButton;
    private TelmeVex.NxButton deleteButton;
    private System.Windows.Forms.ContextMenuStrip actionsMenu;
    private System.Windows.Forms.ToolStripMenuItem moveToTopMenuItem;
    private System.Windows.Forms.ToolStripMenuItem moveUpMenuItem;
    private System.Windows.Forms.ToolStripMenuItem moveDownMenuItem;
    private System.Windows.Forms.ToolStripMenuItem moveToBottomMenuItem;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
    private System.Windows.Forms.ToolStripMenuItem insertBeforeMenuItem;
    private System.Windows.Forms.ToolStripMenuItem insertAfterMenuItem;
  }
}
