using System;
using System.Globalization;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// A time of the game in seconds, e.g. a sequence start or duration.
	/// </summary>
	[Serializable]
	public class GameTime : IEquatable<GameTime>
	{
		public GameTime()
		{
		}

		public GameTime(double seconds)
		{
			Time = seconds;
		}

		/// <summary>
		/// The time in seconds.
		/// </summary>
		public double Time { get; set; }

		public TimeSpan TimeSpan
		{
			get { return TimeSpan.FromSeconds(Time); }
			set { Time = value.TotalSeconds; }
		}

		public bool Equals(GameTime other)
		{
			return !ReferenceEquals(other, null) && Time.Equals(other.Time);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as GameTime);
		}

		public override int GetHashCode()
		{
			return Time.GetHashCode();
		}

		public override string ToString()
		{
			return Time.ToString(CultureInfo.InvariantCulture);
		}
	}
}
