/*
 * Defines 2D, 3D and 4D float vectors as mutable value types. Each carries an engine type name
 * attribute, a StructConverter and a static ResourceID typeID. Equality compares components with
 * float.Equals, hashes mix the component hashes with multipliers, and ToString writes
 * invariant-culture values separated by ", ". Only Vector3 implements IVector and adds indexing,
 * arithmetic, normalization, dot and cross products.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using RENNOTIX.Tools.G2Utility.Design;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// A 2D vector of floats (engine type SVector2).
	/// </summary>
	[Serializable]
	[G2Type("SVector2")]
	[TypeConverter(typeof(StructConverter<Vector2>))]
	public struct Vector2 : IEquatable<Vector2>
	{
		public static ResourceID typeID = new ResourceID("[modules:/base.moduleinfo?SVector2.class].pc_typeinfo");
		public static readonly Vector2 Zero = new Vector2(0, 0);

		public float x;
		public float y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public object Clone()
		{
			// Returning a struct as object boxes a copy, so the clone does not change when the
			// original does.
			return this;
		}

		public bool Equals(Vector2 other)
		{
			// float.Equals treats NaN as equal to NaN, unlike ==, so a vector with a NaN component
			// still equals itself and can be found in hash sets.
			return x.Equals(other.x) && y.Equals(other.y);
		}

		public override bool Equals(object obj)
		{
			return obj is Vector2 && Equals((Vector2)obj);
		}

		public override int GetHashCode()
		{
			// Multiplying y's hash makes (1,2) and (2,1) hash differently; a plain XOR would make
			// them collide.
			return x.GetHashCode() ^ (y.GetHashCode() * 397);
		}

		public static bool operator ==(Vector2 a, Vector2 b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(Vector2 a, Vector2 b)
		{
			return !a.Equals(b);
		}

		public override string ToString()
		{
			// e.g. (1.5, 2) gives "1.5, 2" in every culture.
			return string.Format(CultureInfo.InvariantCulture, "{0}, {1}", x, y);
		}
	}

	/// <summary>
	/// A 3D vector of floats (engine type SVector3).
	/// </summary>
	[Serializable]
	[G2Type("SVector3")]
	[TypeConverter(typeof(StructConverter<Vector3>))]
	public struct Vector3 : IEquatable<Vector3>, IVector
	{
		public static ResourceID typeID = new ResourceID("[modules:/base.moduleinfo?SVector3.class].pc_typeinfo");
		public static readonly Vector3 Zero = new Vector3(0, 0, 0);

		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		/// <summary>
		/// Component 0, 1 or 2: x, y or z.
		/// </summary>
		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return x;
					case 1: return y;
					case 2: return z;
					// Any other index, e.g. 3 or -1, throws.
					default: throw new IndexOutOfRangeException();
				}
			}
			set
			{
				switch (index)
				{
					case 0: x = value; break;
					case 1: y = value; break;
					case 2: z = value; break;
					default: throw new IndexOutOfRangeException();
				}
			}
		}

		public int DimensionCount
		{
			get { return 3; }
		}

		public float[] Values
		{
			// Each get returns a new array, so writing into it leaves the vector unchanged. The
			// setter reads indices 0 to 2, ignores extra entries and throws on a shorter array.
			get { return new[] { x, y, z }; }
			set
			{
				x = value[0];
				y = value[1];
				z = value[2];
			}
		}

		public float Length
		{
			// e.g. (3,4,0) gives 5.
			get { return (float)Math.Sqrt(x * x + y * y + z * z); }
		}

		/// <summary>
		/// Scales the vector to length 1; the zero vector stays as it is.
		/// </summary>
		public void Normalize()
		{
			// e.g. (3,4,0) becomes (0.6,0.8,0). The guard keeps the zero vector from turning into
			// NaN, and a NaN length also fails it. Because this mutates a struct, calling it on a
			// returned copy changes only that copy.
			float length = Length;
			if (length > 0)
			{
				x /= length;
				y /= length;
				z /= length;
			}
		}

		public float DotProduct(Vector3 v)
		{
			return x * v.x + y * v.y + z * v.z;
		}

		public Vector3 CrossProduct(Vector3 v)
		{
			// e.g. (1,0,0) × (0,1,0) gives (0,0,1).
			return new Vector3(y * v.z - z * v.y, z * v.x - x * v.z, x * v.y - y * v.x);
		}

		/// <summary>
		/// True when no component differs by more than the threshold.
		/// </summary>
		public bool CloseTo(Vector3 v, float threshold)
		{
			// The comparison is inclusive, so threshold 0 demands exact equality, and a NaN
			// component is never close.
			return Math.Abs(x - v.x) <= threshold && Math.Abs(y - v.y) <= threshold && Math.Abs(z - v.z) <= threshold;
		}

		public bool IsNaN()
		{
			return float.IsNaN(x) || float.IsNaN(y) || float.IsNaN(z);
		}

		public object Clone()
		{
			return this;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static Vector3 operator -(Vector3 a)
		{
			return new Vector3(-a.x, -a.y, -a.z);
		}

		public static Vector3 operator *(Vector3 a, float f)
		{
			return new Vector3(a.x * f, a.y * f, a.z * f);
		}

		public static Vector3 operator *(float f, Vector3 a)
		{
			return a * f;
		}

		public static Vector3 operator /(Vector3 a, float f)
		{
			// Float division never throws: (1,0,0)/0 gives (∞, NaN, NaN).
			return new Vector3(a.x / f, a.y / f, a.z / f);
		}

		public bool Equals(Vector3 other)
		{
			return x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z);
		}

		public override bool Equals(object obj)
		{
			return obj is Vector3 && Equals((Vector3)obj);
		}

		public override int GetHashCode()
		{
			// Different multipliers for y and z keep permuted components from hashing alike.
			return x.GetHashCode() ^ (y.GetHashCode() * 397) ^ (z.GetHashCode() * 17);
		}

		public static bool operator ==(Vector3 a, Vector3 b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(Vector3 a, Vector3 b)
		{
			return !a.Equals(b);
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}", x, y, z);
		}
	}

	/// <summary>
	/// A 4D vector of floats (engine type SVector4).
	/// </summary>
	[Serializable]
	[G2Type("SVector4")]
	[TypeConverter(typeof(StructConverter<Vector4>))]
	public struct Vector4 : IEquatable<Vector4>
	{
		public static ResourceID typeID = new ResourceID("[modules:/base.moduleinfo?SVector4.class].pc_typeinfo");
		public static readonly Vector4 Zero = new Vector4(0, 0, 0, 0);

		public float x;
		public float y;
		public float z;
		public float w;

		public Vector4(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public object Clone()
		{
			return this;
		}

		public bool Equals(Vector4 other)
		{
			return x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w);
		}

		public override bool Equals(object obj)
		{
			return obj is Vector4 && Equals((Vector4)obj);
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ (y.GetHashCode() * 397) ^ (z.GetHashCode() * 17) ^ (w.GetHashCode() * 31);
		}

		public static bool operator ==(Vector4 a, Vector4 b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(Vector4 a, Vector4 b)
		{
			return !a.Equals(b);
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}, {3}", x, y, z, w);
		}
	}
}
