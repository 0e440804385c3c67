/*
 * Pairs a string with a hash of type T and round-trips the pair through JSON with
 * DataContractJsonSerializer. Derived classes decide how the hash is computed. Equality and the
 * hash code use both the string and the hash.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace RENNOTIX.Tools.Base
{
	[DataContract]
	public abstract class HashedResource<T>
	{
		[DataMember]
		public string StringValue
		{
			get;
			private set;
		}

		[DataMember]
		public T Hash
		{
			get;
			private set;
		}

		public abstract T ComputeHash(string input);

		public HashedResource(string str)
		{
			this.StringValue = str;
			// ComputeHash is virtual and runs here before the derived constructor body, so an
			// override must not read the derived class's own fields.
			this.Hash = this.ComputeHash(str);
		}

		public HashedResource(string str, T hash)
		{
			this.StringValue = str;
			this.Hash = hash;
		}

		/// <summary>
		/// desiredType must name a concrete derived type because this class is abstract; the
		/// deserialized object is then cast back to the base.
		/// </summary>
		public static HashedResource<T> FromJSON(byte[] data, System.Type desiredType)
		{
			MemoryStream memoryStream = new MemoryStream(data);
			return (HashedResource<T>)new DataContractJsonSerializer(desiredType).ReadObject(memoryStream);
		}

		public byte[] ToJSON(System.Type desiredType)
		{
			MemoryStream memoryStream = new MemoryStream();
			new DataContractJsonSerializer(desiredType).WriteObject(memoryStream, this);
			return memoryStream.ToArray();
		}

		public override bool Equals(object obj)
		{
			HashedResource<T> hashedResource = obj as HashedResource<T>;
			return hashedResource != null && hashedResource.Hash.Equals(this.Hash) && hashedResource.StringValue == this.StringValue;
		}

		public override int GetHashCode()
		{
			return this.Hash.GetHashCode() ^ this.StringValue.GetHashCode();
		}
	}
}
