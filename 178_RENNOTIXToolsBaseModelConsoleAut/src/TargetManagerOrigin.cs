/*
 * Names a target manager, keyed by its TargetType, as the origin of an error message. Its display
 * text comes from the TargetManager instance reached through DisposableSingleton, while equality
 * and hashing use only the stored type.
 */
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Model.ConsoleAutomation
{
	public sealed class TargetManagerOrigin : IErrorMessageOrigin
	{
		private readonly TargetType targetManagerType;

		public TargetManagerOrigin(TargetType targetType)
		{
			targetManagerType = targetType;
		}

		#region IErrorMessageOrigin Members

		public string Name
		{
			// Not cached: each read of Name calls into the singleton, so the text is whatever the
			// description lookup returns at that moment.
			get { return RENNOTIX.Tools.G2Utility.DisposableSingleton<TargetManager>.Instance.GetTargetManagerDescription(targetManagerType); }
		}

		#endregion

		#region Equality Members

		public bool Equals(TargetManagerOrigin other)
		{
			return other != null && targetManagerType == other.targetManagerType;
		}

		#endregion

		#region override object Members

		public override bool Equals(object obj)
		{
			return Equals(obj as TargetManagerOrigin);
		}

		public override int GetHashCode()
		{
			return targetManagerType.GetHashCode();
		}

		#endregion
	}
}
