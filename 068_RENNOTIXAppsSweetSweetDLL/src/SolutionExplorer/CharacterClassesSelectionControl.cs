/*
 * Lets the user tick which character classes apply, drawing one check box per class inside a group
 * box. Setup rebuilds the boxes from the full class list and pre-ticks those in the selected list,
 * or shows a hint label when the list is empty. SelectedClasses then reads back the texts of the
 * ticked boxes, so it yields nothing until Setup has added boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.Sweet.SweetDLL.SolutionExplorer
{
  public class CharacterClassesSelectionControl : UserControl
  {
    //
    // IContainer
    //
    private System.ComponentModel.IContainer components = null;

    //
    // GroupBox
    //
    private GroupBox characterClassesGroupBox;

    //
    // Label
    //
    private Label noClassesLabel;

    protected override void Dispose (bool disposing)
    {
      if (disposing && (components != null))
        components.Dispose();

      base.Dispose(disposing);
    }

    // 
    // CharacterClassesSelectionControl
    //
    private void InitializeComponent()
    {
      characterClassesGroupBox = new GroupBox();
      noClassesLabel = new Label();
      characterClassesGroupBox.SuspendLayout();
      SuspendLayout();

      //
      // characterClassesGroupBox
      //
      characterClassesGroupBox.Anchor = 
        AnchorStyles.Top | AnchorStyles.Bottom | 
        AnchorStyles.Left | AnchorStyles.Right;
      characterClassesGroupBox.Controls.Add(noClassesLabel);
      characterClassesGroupBox.Location = new System.Drawing.Point(0, 0);
      characterClassesGroupBox.Name = "characterClassesGroupBox";
      characterClassesGroupBox.Size = new System.Drawing.Size(147, 147);
      characterClassesGroupBox.TabIndex = 0;
      characterClassesGroupBox.TabStop = false;
      characterClassesGroupBox.Text = "Valid for character classes";

      //
      // noClassesLabel
      //
      noClassesLabel.Anchor =
        AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      noClassesLabel.AutoSize = true;
      noClassesLabel.Location = new System.Drawing.Point(4, 20);
      noClassesLabel.MaximumSize = new System.Drawing.Size(150, 0);
      noClassesLabel.Name = "noClassesLabel";
      noClassesLabel.Size = new System.Drawing.Size(122, 39);
      noClassesLabel.TabIndex = 0;
      noClassesLabel.Text = "No character classes to select. Add some to the template root folder.";

      //
      // CharacterClassesSelectionControl
      //
      AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      Controls.Add(characterClassesGroupBox);
      Name = "CharacterClassesSelectionControl";

      characterClassesGroupBox.ResumeLayout(false);
      characterClassesGroupBox.PerformLayout();
      ResumeLayout(false);
    }

    public CharacterClassesSelectionControl()
    {
      InitializeComponent();
    }

    public void Setup(
      IEnumerable<string> allCharacterClasses,
      IEnumerable<string> selectedClasses)
    {
      // Boxes stack 20 pixels apart starting at y = 20, so the third class sits at 60.
      int currentTop = 20;

      // Controls left by an earlier Setup are dropped, keeping only the hint label.
      ListUtil.RemoveWhere(characterClassesGroupBox.Controls, 
        control => control != noClassesLabel);

      if (allCharacterClasses.IsEmpty())
      {
        noClassesLabel.Visible = true;
        return;
      }

      noClassesLabel.Visible = false;

      // A hash set makes each membership check quick, and duplicates in selectedClasses collapse
      // into one entry.
      var selectedHashSet = selectedClasses.ToHashSet();

      foreach (var characterClass in allCharacterClasses)
      {
        var checkbox    = new CheckBox();
        checkbox.Text   = characterClass;
        checkbox.Left   = 9;
        checkbox.Top    = currentTop;
        checkbox.Checked = selectedHashSet.Contains(characterClass);

        characterClassesGroupBox.Controls.Add(checkbox);

        currentTop += 20;
      }
    }

    public IEnumerable<string> SelectedClasses
    {
      get
      {
        // Lazy: the check boxes are read when the result is enumerated, not when the property is
        // read, so ticks made in between are counted.
        var checkboxes = characterClassesGroupBox.Controls.
          Cast<Control>().
          Where(control => control is CheckBox).
          Cast<CheckBox>();

        foreach (var checkbox in checkboxes.Where(
          checkbox=> checkbox.Checked))
        {
          yield return checkbox.Text;
        }
      }
    }

    public string SelectionGroupBoxTitle
    {
      get
      {
        return characterClassesGroupBox.Text;
      }
      set
      {
        characterClassesGroupBox.Text = value;
      }
    }
  }
}
