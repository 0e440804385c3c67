using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;

namespace RENNOTIX.Apps.Editor.View.ProgressUnlock
{
	/// <summary>
	/// One row of the progress unlock view: an entity of the scene and its state as the service
	/// holds it. The state columns are read from the service each time the grid asks.
	/// </summary>
	public sealed class ProgressUnlockInfo
	{
		private readonly ProgressUnlockGUIService service;
		private readonly Entity entity;

		public ProgressUnlockInfo(ProgressUnlockGUIService service, EntityReference entityReference, Entity entity)
		{
			this.service = service;
			this.entity = entity;
			EntityReference = entityReference;
		}

		public EntityReference EntityReference { get; private set; }

		public string Name
		{
			get { return entity != null ? entity.Name : EntityReference.ToString(); }
		}

		public string OnlineOverride
		{
			get { return service.IsOnlineOverrideAsString(EntityReference); }
		}

		public string Unlocked
		{
			get { return service.IsUnlockedAsString(EntityReference); }
		}
	}
}
