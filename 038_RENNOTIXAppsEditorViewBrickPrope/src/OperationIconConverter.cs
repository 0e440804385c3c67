/*
 * Maps a brick property operation to its icon for WPF bindings: Convert unboxes the value as
 * BrickPropertyViewModel.Op and returns one of four preloaded bitmaps, while ConvertBack always
 * yields null, so data only flows from source to target.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

using RENNOTIX.Apps.Editor.View.BrickProperties.ViewModels;

namespace RENNOTIX.Apps.Editor.View.BrickProperties
{
  public class OperationIconConverter : IValueConverter
  {

    /// <summary>
    /// Each converter instance loads its own bitmaps when it is constructed, from pack URIs into
    /// the Resources folder of this assembly.
    /// </summary>
    private BitmapImage addroot = new BitmapImage(new Uri("pack://application:,,,/RENNOTIX.Apps.Editor.View.BrickProperties;component/Resources/addroot.png"));
    private BitmapImage addentity = new BitmapImage(new Uri("pack://application:,,,/RENNOTIX.Apps.Editor.View.BrickProperties;component/Resources/addentity.png"));

    private BitmapImage remove = new BitmapImage(new Uri("pack://application:,,,/RENNOTIX.Apps.Editor.View.BrickProperties;component/Resources/remove.png"));
    private BitmapImage override_ = new BitmapImage(new Uri("pack://application:,,,/RENNOTIX.Apps.Editor.View.BrickProperties;component/Resources/override.png"));
    
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // A value that is not a boxed Op throws InvalidCastException, and a null value throws
      // NullReferenceException.
      BrickPropertyViewModel.Op operation_ = (BrickPropertyViewModel.Op)value;
      switch (operation_)
      {
        case BrickPropertyViewModel.Op.AddedRoot: return addroot;
        case BrickPropertyViewModel.Op.AddedEntity: return addentity;
        case BrickPropertyViewModel.Op.Deleted: return remove;
        case BrickPropertyViewModel.Op.PropertyOverridden: return override_;
      }
      // Only single flags match a case, so combined values such as All (0x01 + 0x04 + 0x08 = 0x0D)
      // fall through to null.
      return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return null;
    }

  }

}
