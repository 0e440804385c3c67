/*
 * Holds one per-user source control setting, whether scenes may be checked out without a lock,
 * annotated with ComponentModel display metadata.
 */
using RENNOTIX.Tools.G2Utility;
using System.ComponentModel;
using System.Linq;

namespace RENNOTIX.Apps.Editor.Model.SourceControl
{
    public sealed class SourceControlUserOptions
    {
        /// <summary>
        /// Readonly, so a single instance lasts for the object's lifetime and subscribers never
        /// lose it.
        /// </summary>
        readonly ObservableProperty<bool> allowUnlockedCheckouts = new ObservableProperty<bool>();
        [Category("File")]
        [Description("Allow scenes to be checked out from Perforce in non-locked mode. ")]
        [DisplayName("Allow checkouts without locking")]
        public ObservableProperty<bool> AllowUnlockedCheckouts
        {
            get
            {
                return allowUnlockedCheckouts;
            }
        }
    }
}
