using System;

namespace RENNOTIX.Tools.Exchange
{
	/// <summary>
	/// A value of a type-system type kept as its type name and its content string.
	/// </summary>
	[Serializable]
	public class SerializedValue
	{
		public SerializedValue(string typeName, string content)
		{
			TypeName = typeName;
			Content = content;
		}

		public string TypeName { get; private set; }

		public string Content { get; private set; }

		public override bool Equals(object obj)
		{
			var other = obj as SerializedValue;
			return other != null && other.TypeName == TypeName && other.Content == Content;
		}

		public override int GetHashCode()
		{
			return (TypeName ?? "").GetHashCode() ^ (Content ?? "").GetHashCode();
		}
	}
}
