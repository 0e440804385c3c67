/*
 * Describes one metric column: a key name, a display name, a value type, an optional description
 * and group, a hidden flag, and an optional description it derives from. Every shorter constructor
 * chains into the seven-argument one. Equality and hashing use only Name, so descriptions used as
 * dictionary keys by PoolMetrics and RuntimeResourceDiffUtil collide whenever their names match,
 * even if other fields differ.
 */
using System;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.EngineResourceGraph
{
	public sealed class MetricDescription
	{
		private readonly string name;

		private readonly string displayName;

		private readonly string description;

		private readonly string groupName;

		private readonly Type type;

		private readonly bool hidden;

		private readonly RENNOTIX.Base.Model.EngineResourceGraph.MetricDescription basedOn;

		public RENNOTIX.Base.Model.EngineResourceGraph.MetricDescription BasedOn
		{
			get
			{
				return this.basedOn;
			}
		}

		public string DisplayName
		{
			get
			{
				return this.displayName;
			}
		}

		public string Name
		{
			get
			{
				return this.name;
			}
		}

		public string Description
		{
			get
			{
				return this.description;
			}
		}

		public string GroupName
		{
			get
			{
				return this.groupName;
			}
		}

		public Type Type
		{
			get
			{
				return this.type;
			}
		}

		public bool Hidden
		{
			get
			{
				return this.hidden;
			}
		}

		/// <summary>
		/// With no group given, the display name doubles as the group name. For example, ("x", "X",
		/// typeof(int)) gets group "X", no description and hidden false.
		/// </summary>
		public MetricDescription(string name, string displayName, Type type) : this(name, displayName, type, null, displayName, false, null)
		{
		}

		public MetricDescription(string name, string displayName, Type type, bool hidden) : this(name, displayName, type, null, displayName, hidden, null)
		{
		}

		public MetricDescription(string name, string displayName, Type type, string description) : this(name, displayName, type, description, displayName, false, null)
		{
		}

		public MetricDescription(string name, string displayName, Type type, string description, string groupName) : this(name, displayName, type, description, groupName, false, null)
		{
		}

		/// <summary>
		/// Copies type, description, group and hidden from basedOn and keeps a reference to it.
		/// basedOn is dereferenced here, so it must not be null.
		/// </summary>
		public MetricDescription(string name, string displayName, RENNOTIX.Base.Model.EngineResourceGraph.MetricDescription basedOn) : this(name, displayName, basedOn.Type, basedOn.Description, basedOn.GroupName, basedOn.Hidden, basedOn)
		{
		}

		public MetricDescription(string name, string displayName, Type type, string description, string groupName, bool hidden, RENNOTIX.Base.Model.EngineResourceGraph.MetricDescription basedOn)
		{
			this.name = name;
			this.groupName = groupName;
			this.description = description;
			this.hidden = hidden;
			this.displayName = displayName;
			this.type = type;
			this.basedOn = basedOn;
		}

		public override bool Equals(object obj)
		{
			MetricDescription metricDescription = obj as MetricDescription;
			// Only the key name is compared, so display name, type and group play no part in
			// equality.
			return metricDescription != null && this.name == metricDescription.name;
		}

		public override int GetHashCode()
		{
			return this.name.GetHashCode();
		}

		public override string ToString()
		{
			return this.displayName;
		}

		public static bool operator ==(MetricDescription a, MetricDescription b)
		{
			return ObjectUtil.SafeEquals(a, b);
		}

		public static bool operator !=(MetricDescription a, MetricDescription b)
		{
			return !ObjectUtil.SafeEquals(a, b);
		}
	}
}
