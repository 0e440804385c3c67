/*
 * Turns an IssueSeverity into one of three system icons for data binding in the issues grid. The
 * icons are loaded once, in static fields. They are also exposed as static properties, which the
 * issues view uses for its filter checkboxes. The converter works in one direction only, and
 * ConvertBack returns null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using RENNOTIX.Tools.WPF.UIUtility;
using RENNOTIX.Tools.Editor.Model.Issues;

namespace RENNOTIX.Apps.Editor.View.SceneIssues
{
   public class SeverityIconConverter : IValueConverter
   {
      /// <summary>
      /// Loaded once when the type initializes and shared by every converter instance and by the
      /// view's filter icons.
      /// </summary>
      private static readonly ImageSource infoIconSource = Util.GetSystemInfoImageSource();
      private static readonly ImageSource warningIconSource = Util.GetSystemWarningImageSource();
      private static readonly ImageSource errorIconSource = Util.GetSystemErrorImageSource();

      public static ImageSource InfoIconSource
      {
         get { return infoIconSource; }
      }

      public static ImageSource WarningIconSource
      {
         get { return warningIconSource; }
      }

      public static ImageSource ErrorIconSource
      {
         get { return errorIconSource; }
      }

      #region IValueConverter Members

      public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
      {
         // The bound value must be an IssueSeverity, since the direct cast throws on any other
         // boxed type.
         var severity = (IssueSeverity)value;
         switch ( severity )
         {
            case IssueSeverity.INFO:
               return InfoIconSource;
            case IssueSeverity.WARNING:
               return WarningIconSource;
            case IssueSeverity.ERROR:
               return ErrorIconSource;
         }

         // Severity values other than INFO, WARNING and ERROR get no icon.
         return null;
      }

      public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
      {
         // No reverse mapping exists, so bindings must not write back through this converter.
         return null;
      }

      #endregion
   }
}
