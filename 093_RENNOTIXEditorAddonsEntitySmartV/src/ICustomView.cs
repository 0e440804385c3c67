/*
 * Contract for a custom entity editor: SetupView accepts or declines an entity, after which its
 * Control is hosted, refreshed, shown and hidden.
 */
using System.Windows.Forms;
using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Editor.Addons.EntitySmartView
{
	public interface ICustomView
	{
		bool SetupView(Scene scene, Entity entity);
		void RefreshControls(bool force = false);
		Control Control { get; }
		void OnShow();
		void OnHide();
	}
}
