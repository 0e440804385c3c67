#region Using Directives

using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;

#endregion

namespace RENNOTIX.Editor.EntityListWindows.Properties
{
    [DebuggerNonUserCode]
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (ReferenceEquals(resourceMan, null))
                {
                    ResourceManager manager = new ResourceManager("RENNOTIX.Editor.EntityListWindows.Properties.Resources",
                        typeof(Resources).Assembly);
                    resourceMan = manager;
                }

                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static Bitmap _086
        {
            get
            {
                object obj = ResourceManager.GetObject("086", resourceCulture);
                return (Bitmap) obj;
            }
        }

        internal static Bitmap arrow_090_medium
        {
            get
            {
                object obj = ResourceManager.GetObject("arrow-090-medium", resourceCulture);
                return (Bitmap) obj;
            }
        }

        internal static Bitmap arrow_270_medium
        {
            get
            {
                object obj = ResourceManager.GetObject("arrow-270-medium", resourceCulture);
                return (Bitmap) obj;
            }
        }

        internal static Bitmap bookmark__minus
        {
            get
            {
                object obj = ResourceManager.GetObject("bookmark--minus", resourceCulture);
                return (Bitmap) obj;
            }
        }

        internal static Bitmap cross
        {
            get
            {
                object obj = ResourceManager.GetObject("cross", resourceCulture);
                return (Bitmap) obj;
            }
        }

        internal static Bitmap GearPencil
        {
            get
            {
                object obj = ResourceManager.GetObject("GearPencil", resourceCulture);
                return (Bitmap) obj;
            }
        }

        internal static Bitmap node_select_child
        {
            get
            {
                object obj = ResourceManager.GetObject("node-select-child", resourceCulture);
                return (Bitmap) obj;
            }
        }
    }
}
