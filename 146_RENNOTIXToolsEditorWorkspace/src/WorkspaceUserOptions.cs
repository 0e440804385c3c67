using System.ComponentModel;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Editor.Workspace
{
	/// <summary>
	/// Defines a collection of workspace user options.
	/// </summary>
	public class WorkspaceUserOptions
	{
		private RecoveryFeatureLevel recoveryFeatureLevel;
		
		/// <summary>
		/// Gets or sets whether recovery functions are enabled in the editor.
		/// </summary>
		[Category("File")]
		[Description("CAUTION: If set to 'Disabled', auto-backups are disabled and recovery of lost work is unavailable!")]
		[DisplayName("Recovery System")]
		public RecoveryFeatureLevel RecoveryFeatureLevel
		{
			get
			{
				return recoveryFeatureLevel;
			}
			set
			{
				recoveryFeatureLevel = value;
				// Only Disabled stops periodic saves; Normal and DoNotConfirmDelete both keep them
				// on. The setter reaches into the workspace singleton, so it must exist when this
				// property is assigned.
				DisposableSingleton<Workspace>.Instance.FileRecovery.PeriodicSaveEnabled = (value != RecoveryFeatureLevel.Disabled);
			}
		}
	}
}
