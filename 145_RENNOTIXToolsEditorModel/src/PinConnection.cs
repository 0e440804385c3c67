using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Editor.Model
{
	public struct PinConnection
	{
		readonly EntityID fromEntity;
		readonly string fromPinName;
		readonly EntityID toEntity;
		readonly string toPinName;

		/// <summary>
		/// Determines whether this <see cref="PinConnection"/> is well-formed (i.e. exists) in the given <see cref="Scene"/>.
		/// </summary>
		/// <param name="pinConnection">this pin connection</param>
		/// <param name="scene">the level in which to look</param>
		/// <param name="allowMissingPins">if true, allow pin connections where one or both of the pins don't exist</param>
		public static bool IsWellFormed(PinConnection pinConnection, Scene scene, bool allowMissingPins)
		{
			var fromEntityModel = scene.FindEntity(pinConnection.FromEntity);
			var toEntityModel = scene.FindEntity(pinConnection.ToEntity);

			// A missing entity fails the check even when allowMissingPins is true; that flag only
			// relaxes the pin-name checks.
			if (fromEntityModel == null || toEntityModel == null)
				return false;

			if (allowMissingPins == false)
			{
				// A forward links pins of the same kind across a parent/child boundary, so both
				// ends are checked as inputs here, or both as outputs below, instead of
				// output-to-input.
				if (IsInputPinForward(pinConnection, scene))
				{
					// Make sure both pin names exist in the corresponding pin-info parts.
					return fromEntityModel.HasInputPinInfo(pinConnection.FromPinName) &&
					       toEntityModel.HasInputPinInfo(pinConnection.ToPinName);
				}
				if (IsOutputPinForward(pinConnection, scene))
				{
					// Make sure both pin names exist in the corresponding pin-info parts.
					return fromEntityModel.HasOutputPinInfo(pinConnection.FromPinName) &&
					       toEntityModel.HasOutputPinInfo(pinConnection.ToPinName);
				}

				// For non-pinfwds, the source must be output pins and targets must be input pins.
				return fromEntityModel.HasOutputPinInfo(pinConnection.FromPinName) &&
				       toEntityModel.HasInputPinInfo(pinConnection.ToPinName);
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Determines whether this <see cref="PinConnection"/> is forwarded from the parent/outer to the child/inner.
		/// </summary>
		/// <param name="pinConnection">this pin connection</param>
		/// <param name="scene">the level in which to look</param>
		public static bool IsInputPinForward(PinConnection pinConnection, Scene scene)
		{
			var toEntity = scene.FindEntity(pinConnection.ToEntity);
			if (toEntity == null)
				return false;
			// A connection counts as an input forward only when the source is the target's direct
			// parent.
			return toEntity.Parent.ID == pinConnection.FromEntity;
		}

		/// <summary>
		/// Determines whether this <see cref="PinConnection"/> is forwarded from the child/inner to the parent/outer.
		/// </summary>
		/// <param name="pinConnection">this pin connection</param>
		/// <param name="scene">the level in which to look</param>
		public static bool IsOutputPinForward(PinConnection pinConnection, Scene scene)
		{
			var fromEntity = scene.FindEntity(pinConnection.FromEntity);
			if (fromEntity == null)
				return false;
			// This is the mirror of IsInputPinForward: the target must be the source's direct
			// parent.
			return fromEntity.Parent.ID == pinConnection.ToEntity;
		}

		/// <summary>
		/// Determines whether this <see cref="PinConnection"/> is a pin forward.
		/// </summary>
		/// <param name="pinConnection">this pin connection</param>
		/// <param name="scene">the level in which to look</param>
		public static bool IsPinForward(PinConnection pinConnection, Scene scene)
		{
			return IsInputPinForward(pinConnection, scene) || IsOutputPinForward(pinConnection, scene);
		}

		public EntityID FromEntity { get { return fromEntity; } }
		public EntityID ToEntity { get { return toEntity; } }
		public string FromPinName { get { return fromPinName; } }
		public string ToPinName { get { return toPinName; } }

		/// <summary>
		/// Hashes the same four fields that == compares, so connections that are equal get equal
		/// hash codes.
		/// </summary>
		public override int GetHashCode()
		{
			Hasher hasher = new Hasher();
			hasher.AppendObject(fromEntity);
			hasher.Append(fromPinName);
			hasher.AppendObject(toEntity);
			hasher.Append(toPinName);
			return hasher.Value;
		}

		public override bool Equals(object obj)
		{
			// A boxed value of any other type, or null, is never equal.
			return (obj is PinConnection) && (this == (PinConnection)obj);
		}

		public static bool operator ==(PinConnection a, PinConnection b)
		{
			// Pin names use string ==, which is ordinal and case-sensitive, and two null names
			// count as equal.
			return (a.fromEntity == b.fromEntity) && (a.fromPinName == b.fromPinName) && // force line-wrap
				(a.toEntity == b.toEntity) && (a.toPinName == b.toPinName);
		}

		public static bool operator !=(PinConnection a, PinConnection b)
		{
			return !(a == b);
		}

		public PinConnection(EntityID fromEntity, string fromPinName, EntityID toEntity, string toPinName)
		{
			this.fromEntity = fromEntity;
			this.fromPinName = fromPinName;
			this.toEntity = toEntity;
			this.toPinName = toPinName;
		}

		internal PinConnection(PinConnectionData data)
		{
			this.fromEntity = data.FromEntity;
			this.fromPinName = data.FromPinName;
			this.toEntity = data.ToEntity;
			this.toPinName = data.ToPinName;
		}

		internal PinConnectionData PinConnectionData // force line-wrap
		{
			// Builds a new stored-form object on every access.
			get { return new PinConnectionData(FromEntity, fromPinName, ToEntity, toPinName); }
		}
	}
}
