using System.ComponentModel;
using System.Windows.Forms;

namespace RENNOTIX.Base.SourceControl.Tests
{
  partial class TestSourceControlForm
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private IContainer components = null;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TestSourceControlForm));
      this.label1 = new System.Windows.Forms.Label();
      this.fileTextBox = new System.Windows.Forms.TextBox();
      this.browseButton = new System.Windows.Forms.Button();
      this.getStatusButton = new System.Windows.Forms.Button();
      this.addButton = new System.Windows.Forms.Button();
      this.checkOutButton = new System.Windows.Forms.Button();
      this.checkOutLatestButton = new System.Windows.Forms.Button();
      this.getLatestButton = new System.Windows.Forms.Button();
      this.revertButton = new System.Windows.Forms.Button();
      this.lockButton = new System.Windows.Forms.Button();
      this.unlockButton = new System.Windows.Forms.Button();
      this.deleteButton = new System.Windows.Forms.Button();
      this.logTextBox = new System.Windows.Forms.TextBox();
      this.listCheckedOutFilesButton = new System.Windows.Forms.Button();
      this.exUnlockButton = new System.Windows.Forms.Button();
      this.exLockButton = new System.Windows.Forms.Button();
      this.getResolveRevisionsButton = new System.Windows.Forms.Button();
      this.getChangeListsButton = new System.Windows.Forms.Button();
      this.getClientPathsButton = new System.Windows.Forms.Button();
      this.getDepotPathsButton = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.label1.Location = new System.Drawing.Point(12, 9);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(31, 13);
      this.label1.TabIndex = 0;
      this.label1.Text = "File:";
      // 
      // fileTextBox
      // 
      this.fileTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.fileTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.fileTextBox.Location = new System.Drawing.Point(44, 6);
      this.fileTextBox.Name = "fileTextBox";
      this.fileTextBox.Size = new System.Drawing.Size(537, 20);
      this.fileTextBox.TabIndex = 0;
      // 
      // browseButton
      // 
      this.browseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.browseButton.Location = new System.Drawing.Point(587, 4);
      this.browseButton.Name = "browseButton";
      this.browseButton.Size = new System.Drawing.Size(75, 23);
      this.browseButton.TabIndex = 1;
      this.browseButton.Text = "Browse";
      this.browseButton.UseVisualStyleBackColor = true;
      this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
      // 
      // getStatusButton
      // 
      this.getStatusButton.Location = new System.Drawing.Point(12, 43);
      this.getStatusButton.Name = "getStatusButton";
      this.getStatusButton.Size = new System.Drawing.Size(100, 23);
      this.getStatusButton.TabIndex = 2;
      this.getStatusButton.Text = "Get Status";
      this.getStatusButton.UseVisualStyleBackColor = true;
      this.getStatusButton.Click += new System.EventHandler(this.getStatusButton_Click);
      // 
      // addButton
      // 
      this.addButton.Location = new System.Drawing.Point(210, 43);
      this.addButton.Name = "addButton";
      this.addButton.Size = new System.Drawing.Size(79, 23);
      this.addButton.TabIndex = 3;
      this.addButton.Text = "Add to P4";
      this.addButton.UseVisualStyleBackColor = true;
      this.addButton.Click += new System.EventHandler(this.addButton_Click);
      // 
      // checkOutButton
      // 
      this.checkOutButton.Location = new System.Drawing.Point(295, 43);
      this.checkOutButton.Name = "checkOutButton";
      this.checkOutButton.Size = new System.Drawing.Size(100, 23);
      this.checkOutButton.TabIndex = 4;
      this.checkOutButton.Text = "Check Out";
      this.checkOutButton.UseVisualStyleBackColor = true;
      this.checkOutButton.Click += new System.EventHandler(this.checkOutButton_Click);
      // 
      // checkOutLatestButton
      // 
      this.checkOutLatestButton.Location = new System.Drawing.Point(295, 72);
      this.checkOutLatestButton.Name = "checkOutLatestButton";
      this.checkOutLatestButton.Size = new System.Drawing.Size(100, 23);
      this.checkOutLatestButton.TabIndex = 5;
      this.checkOutLatestButton.Text = "Check Out Latest";
      this.checkOutLatestButton.UseVisualStyleBackColor = true;
      this.checkOutLatestButton.Click += new System.EventHandler(this.checkOutLatestButton_Click);
      // 
      // getLatestButton
      // 
      this.getLatestButton.Location = new System.Drawing.Point(401, 43);
      this.getLatestButton.Name = "getLatestButton";
      this.getLatestButton.Size = new System.Drawing.Size(75, 23);
      this.getLatestButton.TabIndex = 6;
      this.getLatestButton.Text = "Get Latest";
      this.getLatestButton.UseVisualStyleBackColor = true;
      this.getLatestButton.Click += new System.EventHandler(this.getLatestButton_Click);
      // 
      // revertButton
      // 
      this.revertButton.Location = new System.Drawing.Point(401, 72);
      this.revertButton.Name = "revertButton";
      this.revertButton.Size = new System.Drawing.Size(75, 23);
      this.revertButton.TabIndex = 7;
      this.revertButton.Text = "Revert";
      this.revertButton.UseVisualStyleBackColor = true;
      this.revertButton.Click += new System.EventHandler(this.revertButton_Click);
      // 
      // lockButton
      // 
      this.lockButton.Location = new System.Drawing.Point(562, 43);
      this.lockButton.Name = "lockButton";
      this.lockButton.Size = new System.Drawing.Size(100, 23);
      this.lockButton.TabIndex = 9;
      this.lockButton.Text = "Lock";
      this.lockButton.UseVisualStyleBackColor = true;
      this.lockButton.Click += new System.EventHandler(this.lockButton_Click);
      // 
      // unlockButton
      // 
      this.unlockButton.Location = new System.Drawing.Point(562, 72);
      this.unlockButton.Name = "unlockButton";
      this.unlockButton.Size = new System.Drawing.Size(100, 23);
      this.unlockButton.TabIndex = 10;
      this.unlockButton.Text = "Unlock";
      this.unlockButton.UseVisualStyleBackColor = true;
      this.unlockButton.Click += new System.EventHandler(this.unlockButton_Click);
      // 
      // deleteButton
      // 
      this.deleteButton.Location = new System.Drawing.Point(210, 72);
      this.deleteButton.Name = "deleteButton";
      this.deleteButton.Size = new System.Drawing.Size(79, 23);
      this.deleteButton.TabIndex = 11;
      this.deleteButton.Text = "Delete";
      this.deleteButton.UseVisualStyleBackColor = true;
      this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
      // 
      // logTextBox
      // 
      this.logTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                  | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.logTextBox.Location = new System.Drawing.Point(12, 130);
      this.logTextBox.Multiline = true;
      this.logTextBox.Name = "logTextBox";
      this.logTextBox.ReadOnly = true;
      this.logTextBox.Size = new System.Drawing.Size(650, 204);
      this.logTextBox.TabIndex = 12;
      // 
      // listCheckedOutFilesButton
      // 
      this.listCheckedOutFilesButton.Location = new System.Drawing.Point(12, 72);
      this.listCheckedOutFilesButton.Name = "listCheckedOutFilesButton";
      this.listCheckedOutFilesButton.Size = new System.Drawing.Size(100, 23);
      this.listCheckedOutFilesButton.TabIndex = 13;
      this.listCheckedOutFilesButton.Text = "Get C.O. Files";
      this.listCheckedOutFilesButton.UseVisualStyleBackColor = true;
      this.listCheckedOutFilesButton.Click += new System.EventHandler(this.listCheckedOutFilesButton_Click);
      // 
      // exUnlockButton
      // 
      this.exUnlockButton.Location = new System.Drawing.Point(482, 72);
      this.exUnlockButton.Name = "exUnlockButton";
      this.exUnlockButton.Size = new System.Drawing.Size(74, 23);
      this.exUnlockButton.TabIndex = 15;
      this.exUnlockButton.Text = "ExUnlock";
      this.exUnlockButton.UseVisualStyleBackColor = true;
      this.exUnlockButton.Click += new System.EventHandler(this.exUnlockButton_Click);
      // 
      // exLockButton
      // 
      this.exLockButton.Location = new System.Drawing.Point(482, 43);
      this.exLockButton.Name = "exLockButton";
      this.exLockButton.Size = new System.Drawing.Size(74, 23);
      this.exLockButton.TabIndex = 14;
      this.exLockButton.Text = "ExLock";
      this.exLockButton.UseVisualStyleBackColor = true;
      this.exLockButton.Click += new System.EventHandler(this.exLockButton_Click);
      // 
      // getResolveRevisionsButton
      // 
      this.getResolveRevisionsButton.Location = new System.Drawing.Point(118, 43);
      this.getResolveRevisionsButton.Name = "getResolveRevisionsButton";
      this.getResolveRevisionsButton.Size = new System.Drawing.Size(86, 23);
      this.getResolveRevisionsButton.TabIndex = 16;
      this.getResolveRevisionsButton.Text = "Get Resolve";
      this.getResolveRevisionsButton.UseVisualStyleBackColor = true;
      this.getResolveRevisionsButton.Click += new System.EventHandler(this.getResolveRevisionsButton_Click);
      // 
      // getChangeListsButton
      // 
      this.getChangeListsButton.Location = new System.Drawing.Point(118, 72);
      this.getChangeListsButton.Name = "getChangeListsButton";
      this.getChangeListsButton.Size = new System.Drawing.Size(86, 23);
      this.getChangeListsButton.TabIndex = 17;
      this.getChangeListsButton.Text = "Get CLs";
      this.getChangeListsButton.UseVisualStyleBackColor = true;
      this.getChangeListsButton.Click += new System.EventHandler(this.getChangeListsButton_Click);
      // 
      // getClientPathsButton
      // 
      this.getClientPathsButton.Location = new System.Drawing.Point(12, 101);
      this.getClientPathsButton.Name = "getClientPathsButton";
      this.getClientPathsButton.Size = new System.Drawing.Size(100, 23);
      this.getClientPathsButton.TabIndex = 18;
      this.getClientPathsButton.Text = "Get Client Paths";
      this.getClientPathsButton.UseVisualStyleBackColor = true;
      this.getClientPathsButton.Click += new System.EventHandler(this.getClientPathsButton_Click);
      // 
      // getDepotPathsButton
      // 
      this.getDepotPathsButton.Location = new System.Drawing.Point(118, 101);
      this.getDepotPathsButton.Name = "getDepotPathsButton";
      this.getDepotPathsButton.Size = new System.Drawing.Size(105, 23);
      this.getDepotPathsButton.TabIndex = 19;
      this.getDepotPathsButton.Text = "Get Depot Paths";
      this.getDepotPathsButton.UseVisualStyleBackColor = true;
      this.getDepotPathsButton.Click += new System.EventHandler(this.getDepotPathsButton_Click);
      // 
      // TestSourceControlForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(674, 346);
      this.Controls.Add(this.getDepotPathsButton);
      this.Controls.Add(this.getClientPathsButton);
      this.Controls.Add(this.getChangeListsButton);
      this.Controls.Add(this.getResolveRevisionsButton);
      this.Controls.Add(this.exUnlockButton);
      this.Controls.Add(this.exLockButton);
      this.Controls.Add(this.listCheckedOutFilesButton);
      this.Controls.Add(this.logTextBox);
      this.Controls.Add(this.deleteButton);
      this.Controls.Add(this.unlockButton);
      this.Controls.Add(this.lockButton);
      this.Controls.Add(this.revertButton);
      this.Controls.Add(this.getLatestButton);
      this.Controls.Add(this.checkOutLatestButton);
      this.Controls.Add(this.checkOutButton);
      this.Controls.Add(this.addButton);
      this.Controls.Add(this.getStatusButton);
      this.Controls.Add(this.browseButton);
      this.Controls.Add(this.fileTextBox);
      this.Controls.Add(this.label1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.MinimumSize = new System.Drawing.Size(680, 220);
      this.Name = "TestSourceControlForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Test P4Lib";
      this.ResumeLayout(false);
      this.PerformLayout();

    }    

    #endregion

    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.TextBox fileTextBox;
    private System.Windows.Forms.Button browseButton;
    private System.Windows.Forms.Button getStatusButton;
    private System.Windows.Forms.Button addButton;
    private System.Windows.Forms.Button checkOutButton;
    private System.Windows.Forms.Button checkOutLatestButton;
    private System.Windows.Forms.Button getLatestButton;
    private System.Windows.Forms.Button revertButton;
    private System.Windows.Forms.Button lockButton;
    private System.Windows.Forms.Button unlockButton;
    private System.Windows.Forms.Button deleteButton;
    private System.Windows.Forms.TextBox logTextBox;
    private System.Windows.Forms.Button listCheckedOutFilesButton;
    private System.Windows.Forms.Button exUnlockButton;
    private System.Windows.Forms.Button exLockButton;
    private System.Windows.Forms.Button getResolveRevisionsButton;
    private System.Windows.Forms.Button getChangeListsButton;
    private System.Windows.Forms.Button getClientPathsButton;
    private System.Windows.Forms.Button getDepotPathsButton;
  }
}
