/*
 * Enumerations for which filter changed and how a refresh should run.
 */
namespace RENNOTIX.Tools.WPF.UIUtility
{
	public enum RefreshHint
	{
		MODEL_FILTER_CHANGED,
		VIEWMODEL_FILTER_CHANGED
	}

	public enum RefreshMode
	{
		FORCE_SYNCHRONOUS,
		FORCE_ASYNCHRONOUS,
		NOT_SPECIFIED
	}
}
