/*
 * Closes EnumValueConverter over bool; all behavior comes from the base.
 */
using RENNOTIX.Tools.WPF.UIUtility;

namespace RENNOTIX.Editor.Addons.ContractEditor
{
	public class EnumToBoolConverter : EnumValueConverter<bool>
	{
		public EnumToBoolConverter() { }
	}
}
