/*
 * Identifies a passive engine as the origin of error messages. Equality and hashing use only the
 * PassiveEngineKey, so two origins with the same key but different names compare equal. Name
 * builds a display label from the key and the stored name.
 */
using System;

using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Model.EngineInterface
{
	public sealed class PassiveEngineOrigin : IErrorMessageOrigin
	{
		readonly PassiveEngineKey key;
		readonly string name = String.Empty;

		public override bool Equals(object obj)
		{
			// Compares keys with the == operator of PassiveEngineKey; any object that is not a
			// PassiveEngineOrigin, including null, gives false.
			return (obj is PassiveEngineOrigin) &&
				key == ((PassiveEngineOrigin)obj).key;
		}

		public override int GetHashCode()
		{
			return key.GetHashCode();
		}

		public PassiveEngineKey Key { get { return key; } }

		public string Name
		{
			get
			{
				if (name != null)
					return PassiveEngineInfo.GetLabel(key, name);
				else
					return key.ToString();
			}
		}

		public PassiveEngineOrigin(PassiveEngineInfo info)
		{
			// The ?? keeps name non-null even when the info carries no name.
			name = info.name ?? String.Empty;
			key = info.Key;
		}

		/// <summary>
		/// Leaves name at its String.Empty initializer, so Name still builds a label from the key
		/// and an empty name.
		/// </summary>
		public PassiveEngineOrigin(PassiveEngineKey key)
		{
			this.key = key;
		}
	}

	/// <summary>
	/// Encapsulates serialized settings for passive engine management.
	/// </summary>
	[Serializable]
	public class PassiveEnginesSettings
	{
		public readonly System.Collections.Generic.List<PassiveEngineInfo> passiveEngineInfos
			= new System.Collections.Generic.List<PassiveEngineInfo>();
	}
}
