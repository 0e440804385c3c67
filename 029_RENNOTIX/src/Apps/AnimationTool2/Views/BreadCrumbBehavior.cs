using ActiproSoftware.Windows.Controls.Navigation;
using System.Collections;
using System.Windows;
using System.Windows.Input;

namespace RENNOTIX.Apps.AnimationTool2.Views
{
    /// <summary>
    /// Adds an optional attached property CovertTrailCommand to the breadcrumb,
    /// If defined and the breadcrumb is editing, will execute the command to get a new trail.
    /// The parameters of the command are the item that the user typed in, and the trail of that item.
    /// The upper levels of the trail are stored in the breadcrumb and do not need to be part
    /// of the returned value.
    /// for example: Typing 'D:\Some\Path' with CurrentPath = C:\Users\User1\Documents 
    /// yields the parameter (D:\Some\Path, { Breadcrumb, D:, Some })
    /// </summary>
    public static class BreadCrumbBehavior
    {
        /// <summary>
        /// Setting this attached ICommand on a Breadcrumb subscribes the ConvertItem handler, and
        /// clearing it unsubscribes it.
        /// </summary>
        public static readonly DependencyProperty ConvertTrailCommandProperty = 
            DependencyProperty.RegisterAttached("ConvertTrailCommand", typeof(ICommand), typeof(BreadCrumbBehavior),
            new FrameworkPropertyMetadata(default(ICommand), OnConvertTrailCommandChanged));

        public static ICommand GetConvertTrailCommand(Breadcrumb obj)
        {
            return (ICommand)obj.GetValue(ConvertTrailCommandProperty);
        }

        public static void SetConvertTrailCommand(Breadcrumb obj, ICommand command)
        {
            obj.SetValue(ConvertTrailCommandProperty, command);
        }

        private static void OnConvertTrailCommandChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Breadcrumb b = o as Breadcrumb;
            if (b == null)
                return;

            // The subscription changes only on null to non-null and back. Swapping one command for
            // another keeps the single handler, and the getter returns the new command.
            if (e.OldValue == null && e.NewValue != null)
                b.ConvertItem += OnConvertItem;
            else if (e.OldValue != null && e.NewValue == null)
                b.ConvertItem -= OnConvertItem;
        }

        private static void OnConvertItem(object sender, BreadcrumbConvertItemEventArgs e)
        {
            Breadcrumb b = sender as Breadcrumb;
            if (b == null)
                return;

            // Slot 0 carries the typed item. The command is expected to put the trail, as an
            // IList, into slot 1.
            object[] param = new object[2];
            param[0] = e.Item;

            // Other conversion target types fall through to the breadcrumb's default handling.
            if(e.TargetType == BreadcrumbConvertItemTargetType.Trail)
            {
                GetConvertTrailCommand(b).Execute(param);

                IList result;
                // If the command leaves slot 1 null or not an IList, e.Trail is left unchanged.
                if ((result = param[1] as IList) != null)
                    e.Trail = result;
            }
        }
    }
}
