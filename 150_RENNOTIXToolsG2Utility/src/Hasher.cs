using System.Collections;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// Builds a hash code step by step: each Append mixes one value into Value, so equal
	/// sequences of values give equal codes. Sequences (other than strings) are hashed by their
	/// items.
	/// </summary>
	public sealed class Hasher
	{
		private int value = 17;

		public int Value
		{
			get { return value; }
		}

		/// <summary>
		/// Starts a new hash.
		/// </summary>
		public void Reset()
		{
			value = 17;
		}

		public void Append(int hash)
		{
			unchecked
			{
				value = value * 31 + hash;
			}
		}

		public void Append<T>(T item)
		{
			AppendObject(item);
		}

		public void AppendObject(object item)
		{
			if (item == null)
			{
				Append(0);
			}
			else if (item is int)
			{
				Append((int)item);
			}
			else if (item is ISupportsHasher)
			{
				Append(((ISupportsHasher)item).GetHashCode(new Hasher()));
			}
			else if (item is IEnumerable && !(item is string))
			{
				AppendObjects((IEnumerable)item);
			}
			else
			{
				Append(item.GetHashCode());
			}
		}

		public void AppendObjects(IEnumerable items)
		{
			if (items == null)
			{
				Append(0);
				return;
			}
			int count = 0;
			foreach (object item in items)
			{
				AppendObject(item);
				count++;
			}
			Append(count);
		}
	}
}
