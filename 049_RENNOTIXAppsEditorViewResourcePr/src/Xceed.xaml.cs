/*
 * WPF dialog that exposes a build list and an old and a new snapshot selection as dependency
 * properties, so the window's markup can bind to them. The OK handler accepts the dialog only when
 * InfoFileSelector reports neither selection invalid. Otherwise it shows a warning and leaves the
 * dialog open so the user can correct the selection.
 */
namespace RENNOTIX.Apps.Editor.View.ResourceProfiler
{
  using System.Data;
  using System.Windows;
  using System.Windows.Controls;

  using RENNOTIX.Base.Model.Budgets;

  /// <summary>
  /// Interaction logic for BuildSelectDialog.xaml
  /// </summary>
  public sealed partial class BuildSelectDialog : Window
  {
    #region Constructors and Destructors

    public BuildSelectDialog ()
    {
      this.InitializeComponent();
    }

    #endregion

    #region Other Members

    /// <summary>
    /// Stored through BuildListProperty with GetValue and SetValue, so bindings and code read and
    /// write the same value.
    /// </summary>
    public BuildList BuildList
    {
      get
      {
        return (BuildList)this.GetValue( BuildListProperty );
      }

      set
      {
        this.SetValue( BuildListProperty, value );
      }
    }

    public ISnapshotSelection OldSnapshotSelection
    {
      get
      {
        return (ISnapshotSelection)this.GetValue( OldSnapshotSelectionProperty );
      }

      set
      {
        this.SetValue( OldSnapshotSelectionProperty, value );
      }
    }

    public ISnapshotSelection NewSnapshotSelection
    {
      get
      {
        return (ISnapshotSelection)this.GetValue( NewSnapshotSelectionProperty );
      }

      set
      {
        this.SetValue( NewSnapshotSelectionProperty, value );
      }
    }
    #endregion

    /// <summary>
    /// Registered without metadata, so each of these properties defaults to null and has no change
    /// callback.
    /// </summary>
    public static readonly DependencyProperty BuildListProperty = DependencyProperty.Register(
      "BuildList",
      typeof( BuildList ),
      typeof( BuildSelectDialog ) );

    public static readonly DependencyProperty OldSnapshotSelectionProperty = DependencyProperty.Register(
      "OldSnapshotSelection",
      typeof( ISnapshotSelection ),
      typeof( BuildSelectDialog ) );

    public static readonly DependencyProperty NewSnapshotSelectionProperty = DependencyProperty.Register(
      "NewSnapshotSelection",
      typeof( ISnapshotSelection ),
      typeof( BuildSelectDialog ) );

    private void okButton_Click(object sender, RoutedEventArgs e)
    {
      // Both selections are checked, and a single invalid one is enough to block acceptance.
      if (InfoFileSelector.IsInvalidSnapshotSelection(this.OldSnapshotSelection) || InfoFileSelector.IsInvalidSnapshotSelection(this.NewSnapshotSelection))
      {
        MessageBox.Show(this, "The current selection is not valid. Please correct any errors and try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
      }
      else
      {
        // A true DialogResult is what lets a caller of ShowDialog tell acceptance apart from
        // cancellation.
        this.DialogResult = true;
        this.Close();
      }
    }
  }
}
