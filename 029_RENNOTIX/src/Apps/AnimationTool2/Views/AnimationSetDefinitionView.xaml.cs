/*
 * Code-behind for the animation set definition view; it only loads its XAML content through
 * InitializeComponent and has no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.Docking;
using RENNOTIX.Apps.AnimationTool2.ViewModels;
using RENNOTIX.Windows.MVVM;
using RENNOTIX.ComponentModel.Composition;
using RENNOTIX.Windows;

namespace RENNOTIX.Apps.AnimationTool2.Views
{
  public partial class AnimationSetDefinitionView : UserControl
  {
    public AnimationSetDefinitionView()
    {
      InitializeComponent();
    }
  }
}
