#region Imports

using System;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Editor.Services;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.Editor.Model;

#endregion

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler {
	/// <summary>
	/// An indication for the user of where a budget overflow occurred. This is used to sort lists
	/// of errors, etc.
	/// </summary>
	internal sealed class BudgetOrigin : IErrorMessageOrigin {
		/// <summary>
		/// The four fields together identify one budget and are the basis of Equals and
		/// GetHashCode.
		/// </summary>
		private readonly RuntimeResourceOwnerID ownerID;
		private readonly Partition partition;
		private readonly TargetPlatformID platformID;
		private readonly PoolID poolID;

		/// <summary>
		/// Gets a human-readable name describing this budget.
		/// </summary>
		public String Name {
			// Looks up the platform and owner names on each call, so both IDs must be known to
			// their factories.
			get {
				String targetPlatformName = Singleton<TargetPlatformFactory>.Instance[this.platformID].Name;
				String ownerName = Singleton<RuntimeResourceOwnerFactory>.Instance[this.ownerID].Name;
				// Entity IDs in the partition are named from the current scene where possible; see
				// GetEntityName.
				String partitionName = this.partition.GetFriendlyName(GetEntityName);
				return String.Format("{2}: {0} memory on {1} ({3}).", this.poolID, targetPlatformName, ownerName, partitionName);
			}
		}

		public RuntimeResourceOwnerID OwnerID {
			get { return this.ownerID; }
		}

		public Partition Partition {
			get { return this.partition; }
		}

		public TargetPlatformID PlatformID {
			get { return this.platformID; }
		}

		public PoolID PoolID {
			get { return this.poolID; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BudgetOrigin" /> class.
		/// </summary>
		public BudgetOrigin(RuntimeResourceOwnerID ownerID, Partition partition, TargetPlatformID platformID, PoolID poolID) {
			this.ownerID = ownerID;
			this.partition = partition;
			this.platformID = platformID;
			this.poolID = poolID;
		}

		/// <summary>
		/// Determines whether the specified <see cref="T:System.Object" /> is equal to the current
		/// <see cref="T:System.Object" />.
		/// </summary>
		/// <returns>
		/// <see langword="true" /> if the specified object is equal to the current object; otherwise,
		/// <see langword="false" />.
		/// </returns>
		/// <param name="obj">The object to compare with the current object.</param>
		public override bool Equals(object obj) {
		    // Two origins are equal when owner, partition, platform and pool all match, so equal
		    // origins can be grouped or sorted together.
		    var budget = obj as BudgetOrigin;
		    return (budget != null) && (this.ownerID == budget.OwnerID)
		        && (this.partition == budget.Partition)
		        && (this.platformID == budget.PlatformID)
		        && (this.poolID == budget.PoolID);
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="T:System.Object" />.
		/// </returns>
		public override int GetHashCode() {
			// Hashes the same four fields compared in Equals, keeping equal origins at equal hash
			// codes.
			Hasher h = new Hasher();
			h.Append((int)this.ownerID);
			h.AppendObject(this.partition);
			h.Append((int)this.platformID);
			h.Append(this.poolID);
			return h.Value;
		}

		/// <summary>
		/// Falls back to the ID text when no scene is open or the entity is not found in it.
		/// </summary>
		private static String GetEntityName(EntityID streamingStateID) {
			IDOMService domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
			if (domService.CurrentScene != null) {
				Entity streamingState = domService.CurrentScene.FindEntity(streamingStateID);
				if (streamingState != null) {
					return streamingState.Name;
				}
			}
			return streamingStateID.ToString();
		}
	}
}
