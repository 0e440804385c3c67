/*
 * Code-behind for the animation set document view; it only loads its XAML content through
 * InitializeComponent and has no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using RENNOTIX.Windows.MVVM;
using ActiproSoftware.Windows.Controls.Docking;
using RENNOTIX.Apps.AnimationTool2.ViewModels;
using RENNOTIX.ComponentModel.Composition;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.AnimationTool2.Views
{
  public partial class AnimationSetDocumentView : UserControl
  {
    public AnimationSetDocumentView()
    {
      InitializeComponent();
    }
  }
}
