/*
 * Code-behind for the animation set entry editor. It loads its XAML content and registers an
 * EntryDefinition dependency property of type ResourceID with a null default.
 */
using System.Windows;
using System.Windows.Controls;
using RENNOTIX.Apps.AnimationTool2.ViewModels;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.AnimationTool2.Views
{
  public partial class AnimationSetEntryEditor : UserControl
  {

    public AnimationSetEntryEditor()
    {
      InitializeComponent();
    }

    private static DependencyProperty EntryDefinitionProperty = 
      DependencyProperty.Register("EntryDefinition", typeof(ResourceID), typeof(AnimationSetEntryEditor), new PropertyMetadata(null));
  }
}
