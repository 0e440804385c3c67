/*
 * Makes a Windows Forms host for WPF content pass the host's BackColor on to the hosted WPF
 * control's background. It rejects background images and transparency through debug failures and
 * ignores image layout. The constructor sets the host's PropertyMap entries, so each static
 * translator runs when its named Forms property changes on the host.
 */
using System.Drawing;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Forms.Integration;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility
{
	public class G2ElementHost : ElementHost
	{
		public G2ElementHost()
		{
			PropertyMap["BackColor"] = new PropertyTranslator(G2BackColorPropertyTranslator);
			PropertyMap["BackgroundImage"] = new PropertyTranslator(G2InvalidBackgroundImageTranslator);
			PropertyMap["BackColorTransparent"] = new PropertyTranslator(G2InvalidBackColorTransparentTranslator);
			PropertyMap["BackgroundImageLayout"] = new PropertyTranslator(G2IgnoreBackgroundImageLayoutTranslator);
		}


		private static void G2BackColorPropertyTranslator(object host, string propertyName, object value)
		{
			ElementHost hostInstance = (ElementHost)host;

			// Only a child deriving from the WPF Control type has a Background; if the child is
			// some other element, or there is none, the color is not applied.
			Control wpfControl = hostInstance.Child as Control;

			if (wpfControl == null)
			{
				return;
			}

			System.Drawing.Color formsColor = (System.Drawing.Color)value;
			// The conversion keeps only R, G and B, so the assertion flags non-opaque colors that
			// would otherwise show fully opaque.
			G2Debug.Assert(formsColor.A == 255);

			wpfControl.Background = new SolidColorBrush(
				System.Windows.Media.Color.FromRgb(formsColor.R, formsColor.G, formsColor.B));
		}


		private static void G2InvalidBackgroundImageTranslator(object host, string propertyName, object value)
		{
			if (value != null)
			{
				// Only a non-null image is reported; clearing it to null passes silently.
				G2Debug.Fail("G2ElementHost does not support the {0} property", propertyName);
			}
		}

		private static void G2InvalidBackColorTransparentTranslator(object host, string propertyName, object value)
		{
			// Only turning transparency on is reported; false is accepted.
			if ((bool)value)
			{
				G2Debug.Fail("G2ElementHost does not support the {0} property", propertyName);
			}
		}


		/// <summary>
		/// Left empty, so layout changes are accepted and nothing is applied.
		/// </summary>
		private static void G2IgnoreBackgroundImageLayoutTranslator(object host, string propertyName, object value)
		{
		}
	}
}
