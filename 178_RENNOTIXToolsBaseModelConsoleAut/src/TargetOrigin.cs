/*
 * Describes one target as the origin of an error message, through its type, its ID and an optional
 * display name. Equality and hashing ignore the name, so the same target counts as one origin
 * whether or not its name is known.
 */
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Model.ConsoleAutomation
{
	public sealed class TargetOrigin : IErrorMessageOrigin
	{
		private readonly TargetType targetType;
		private readonly string targetID;
		private readonly string targetName;

		#region construction

		/// <summary>
		/// Leaves the name null, so Name reports the target as unknown.
		/// </summary>
		public TargetOrigin(TargetType targetType, string targetID) : this(targetType, targetID, null)
		{
		}

		public TargetOrigin(TargetType targetType, string targetID, string targetName)
		{
			this.targetType = targetType;
			this.targetID = targetID;
			this.targetName = targetName;
		}

		#endregion

		public TargetType TargetType
		{
			get { return targetType; }
		}

		public string TargetID
		{
			get { return targetID; }
		}

		public string TargetName
		{
			get { return targetName; }
		}

		#region IErrorMessageOrigin Members

		public string Name
		{
			get
			{
				// With no name only the ID is shown, so an ID of 7 gives Unknown, then the type,
				// then "7".
				if (targetName == null)
					return string.Format("Unknown {0} \"{1}\"", targetType, targetID);

				return string.Format("{0} \"{1}\" (\"{2}\")", targetType, targetName, targetID);
			}
		}

		#endregion

		#region Equality Members

		public bool Equals(TargetOrigin other)
		{
			return other != null && targetType == other.targetType && targetID == other.targetID;
		}

		#endregion

		#region override object Members

		public override bool Equals(object obj)
		{
			return Equals(obj as TargetOrigin);
		}

		public override int GetHashCode()
		{
			// Hashes the same two fields that Equals compares, so equal origins get equal hash
			// codes.
			Hasher hasher = new Hasher();
			hasher.Append(targetType);
			hasher.Append(targetID);
			return hasher.Value;
		}

		#endregion
	}
}
