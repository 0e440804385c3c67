using System.Windows.Forms;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.ToolsBase.Model.EntityPropertyGrid;

namespace RENNOTIX.ToolsBase.View.EntityPropertyGrid
{
	/// <summary>
	/// Info panel below the grid: display name, name and type of the selected property and its
	/// help text.
	/// </summary>
	internal sealed class PropertyInfoPanel : UserControl
	{
		private readonly Label label = new Label { Dock = DockStyle.Fill, AutoEllipsis = true };

		public PropertyInfoPanel()
		{
			Controls.Add(label);
		}

		public void SetProperty(EntityPropertyWrapper property)
		{
			if (property == null)
			{
				label.Text = "";
				return;
			}
			var info = property.PropertyInfo;
			// The (Attributes) row has no data type to name.
			label.Text = string.Format("{0} ({1} : {2})\n{3}", property.DisplayName, info.Name, info.DataTypeID.IsEmpty ? "" : TypeInfoManager.GetTypeName(info.DataTypeID), info.HelpText);
		}
	}
}
