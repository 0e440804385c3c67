using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Media.Media3D;
using System.Linq;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility
{
	// <summary>
	// 3x4 matrix, typical used for representing affine transformations.  Mearly data / Convenience class
	// </summary>
	[Serializable]
	[G2Type("SMatrix43")]
    [TypeConverter(typeof(Matrix43Converter))]
	public struct Matrix43
	{
		private const int FORMATTED_DECIMALPLACES = 3;
		private const float TO_DEGREES_FACTOR = 57.29578f;
		private const float TO_RADIANS_FACTOR = 0.017453292f;

		public Vector3 XAxis;
		public Vector3 YAxis;
		public Vector3 ZAxis;
		public Vector3 Trans;
		/// <summary>
		/// Resource identifier for the SMatrix43 type; it matches the G2Type name above.
		/// </summary>
		public static ResourceID typeID = new ResourceID("[modules:/base.moduleinfo?SMatrix43.class].pc_typeinfo");

        public Matrix43(float x, float y, float z)
        {
            this.XAxis = new Vector3(1, 0, 0);
            this.YAxis = new Vector3(0, 1, 0);
            this.ZAxis = new Vector3(0, 0, 1);
            this.Trans.x = x;
            this.Trans.y = y;
            this.Trans.z = z;
        }

        public Matrix43(Vector3 xAxis, Vector3 yAxis, Vector3 zAxis, Vector3 trans)
		{
			this.XAxis = xAxis;
			this.YAxis = yAxis;
			this.ZAxis = zAxis;
			this.Trans = trans;
		}

		/// <summary>Access basis vector by index</summary>
        public Vector3 this [int r]
        {
            get
            {
                switch (r)
                {
                    case 0:
                        return this.XAxis;
                    case 1:
                        return this.YAxis;
                    case 2:
						return this.ZAxis;
                    case 3:
						return this.Trans;
					default:
                        G2Debug.Fail("Invalid axis index {0}", r);
                        return Vector3.Zero;
                }
             }

             set
             {
                switch (r)
                {
                    case 0:
                        this.XAxis = value;
                        break;
                    case 1:
                        this.YAxis = value;
                        break;
                    case 2:
                        this.ZAxis = value;
                        break;
                    case 3:
                        this.Trans = value;
                        break;
                     default:
                        G2Debug.Fail("Invalid axis index {0}", r);
                        break;
                }
             }
        }

		/// <summary>Access an element of the matrix by axis and component.</summary>
        public float this [int r, int c]
        {
            get
            {
                return this[r][c];
            }
            set
            {
                switch (r)
                {
                    case 0:
                        this.XAxis[c] = (float)value;
                        break;
                    case 1:
                        this.YAxis[c] = (float)value;
                        break;
                    case 2:
						this.ZAxis[c] = (float)value;
						break;
                    case 3:
						this.Trans[c] = (float)value;
						break;
                    default:
                        G2Debug.Fail("Invalid axis index {0}", r);
                        break;
                }
            }
        }

		/// <summary>Converter</summary>
		public static Matrix43 FromMatrix3D(Matrix3D m)
		{
			Vector3 xAxis  = new Vector3((float)m.M11, (float)m.M12, (float)m.M13);
			Vector3 yAxis  = new Vector3((float)m.M21, (float)m.M22, (float)m.M23);
			Vector3 zAxis  = new Vector3((float)m.M31, (float)m.M32, (float)m.M33);
			Vector3 trans  = new Vector3((float)m.OffsetX, (float)m.OffsetY, (float)m.OffsetZ);
			return new Matrix43(xAxis, yAxis, zAxis, trans);
		}

		/// <summary>Converter</summary>
		public Matrix3D ToMatrix3D()
		{
			Matrix3D m = new Matrix3D();
			m.M11 = XAxis.x;  m.M12 = XAxis.y;  m.M13 = XAxis.z;  m.M14 = 0;
			m.M21 = YAxis.x;  m.M22 = YAxis.y;  m.M23 = YAxis.z;  m.M24 = 0;		
			m.M31 = ZAxis.x;  m.M32 = ZAxis.y;  m.M33 = ZAxis.z;  m.M34 = 0;
			m.OffsetX = Trans.x;  m.OffsetY = Trans.y;  m.OffsetZ = Trans.z;  m.M44 = 1;
			return m;
		}

		/// <summary>Return identity matrix.</summary>
		public static Matrix43 Identity
		{
			// The position constructor builds unit axes, so a zero position gives the identity.
			get { return new Matrix43(0, 0, 0); }
		}
		
		/// <summary>Return zero matrix.</summary>
		public static Matrix43 Zero
		{
			get { return new Matrix43(Vector3.Zero, Vector3.Zero, Vector3.Zero, Vector3.Zero); }
		}
		
		/// <summary>Return matrix inverse.</summary>
		public Matrix43 Inverse
		{
			get
			{
				Matrix3D m = this.ToMatrix3D();
				// Matrix3D.Invert throws InvalidOperationException when the matrix cannot be
				// inverted.
				m.Invert();
				return Matrix43.FromMatrix3D(m);
			}
		}

		/// <summary>Return an orthonormal version of this matrix.</summary>
		public Matrix43 Orthonormalized
		{
			get
			{
				Vector3[] normalized = new Vector3[3];
				for (int i = 0; i < 3; i++)
				{
					float length = this[i].Length;
					// Any zero-length axis makes the whole result fall back to identity axes,
					// keeping the translation.
					if (length == 0)
					{
                        return new Matrix43(new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 1), this.Trans);					
					}
					normalized[i] = this[i] * (1.0f / length);
				}
				// Only the X direction is kept; Z is rebuilt from X and Y, and Y from Z and X, so
				// the three axes come out at right angles. Z is normalized, as the cross product of
				// unit axes that are not at right angles is shorter than unit length.
				normalized[2] = normalized[0].CrossProduct(normalized[1]);
				normalized[2].Normalize();
				normalized[1] = normalized[2].CrossProduct(normalized[0]);
                return new Matrix43(normalized[0], normalized[1], normalized[2], this.Trans);			
			}
		}

		/// <summary>Decompose matrix into nonuniform scale in 3d, then shear.</summary>
		public Matrix43 MatrixUnScale33(out Vector3 scale, out Vector3 shear)
		{
			Matrix43 modified = new Matrix43(XAxis, YAxis, ZAxis, Trans);
			// Compute actual scale of rows of the matrix.
			float prescaleX = modified.XAxis.Length;
			// A zero-length XAxis gives infinite factors and NaN components, since nothing guards
			// the division.
			modified.XAxis *= (1.0f / prescaleX);
			// Shear out XAxis from YAxis.
			float xyShear = modified.XAxis.DotProduct(modified.YAxis);
			modified.YAxis = modified.YAxis - modified.XAxis*xyShear;
			// Compute actual scale of YAxis.
			float prescaleY = modified.YAxis.Length;
			modified.YAxis *= (1.0f / prescaleY);
			// Shear is stored relative to the scaled Y so it can be reapplied after scaling.
			xyShear /= prescaleY;
			// Shear out XAxis and YAxis from ZAxis.
			float xzShear = modified.XAxis.DotProduct(modified.ZAxis);
			modified.ZAxis = modified.ZAxis - modified.XAxis*xzShear;
			float yzShear = modified.YAxis.DotProduct(modified.ZAxis);
			modified.ZAxis = modified.ZAxis - modified.YAxis*yzShear;
			// Compute actual scale of ZAxis.
			float prescaleZ = modified.ZAxis.Length;
			modified.ZAxis *= (1.0f / prescaleZ);
			xzShear /= prescaleZ;
			yzShear /= prescaleZ;
			// Detect negative scale.
			if( modified.XAxis.DotProduct(modified.YAxis.CrossProduct(modified.ZAxis)) < 0 )
			{
				modified.Scale(-1, -1, -1);
				prescaleX *= -1;
				prescaleY *= -1;
				prescaleZ *= -1;
			}
			scale = new Vector3(prescaleX, prescaleY, prescaleZ);
			shear = new Vector3(xyShear, xzShear, yzShear);
			return modified;
		}

		/// <summary>Set translation.</summary>
        public void SetTranslation(float x, float y, float z)
		{
			this.Trans.x = x;
			this.Trans.y = y;
			this.Trans.z = z;
		}

		/// <summary>Scale by vector</summary>
        public void Scale(float x, float y, float z)
		{
			this.XAxis *= x;
			this.YAxis *= y;
			this.ZAxis *= z;
       }

		/// <summary>Scale by vector</summary>
		public void Scale(Vector3 v)
		{
			Scale(v.x, v.y, v.z);
		}

		/// <summary>Operator matrix multiply a * b.</summary>
		public static Matrix43 operator * (Matrix43 lhs, Matrix43 rhs) 
		{
			return Matrix43.FromMatrix3D(lhs.ToMatrix3D() * rhs.ToMatrix3D());
		}
		
		/// <summary>Apply rotation part of this matrix, exclude translation.</summary>
		public Vector3 Rotate(Vector3 v)
		{
			return this.XAxis*v.x + this.YAxis*v.y + this.ZAxis*v.z;
		}
		
		/// <summary>Apply transformation part of this matrix, including translation.</summary>
		public Vector3 Transform(Vector3 v)
		{
			return this.Rotate(v) + this.Trans;
		}
		
		/// <summary>Align ZAxis with zAxis and YAxis with yAxis.</summary>
		public void AlignZ(Vector3 zAxis, Vector3 yAxis)
		{
			G2Debug.Assert(zAxis.Length > .00001, "G2Debug.Assert(zAxis.Length > 0.00001);");
			G2Debug.Assert(yAxis.Length > .00001, "G2Debug.Assert(yAxis.Length > 0.00001);");
			zAxis.Normalize();
			yAxis.Normalize();
			// When the requested Y is nearly parallel or opposite to Z the cross product is
			// unreliable, so the current YAxis or XAxis is used as the hint instead.
			if (Math.Abs(zAxis.DotProduct(yAxis)) > 0.9999)
			{
				if (Math.Abs(zAxis.DotProduct(this.YAxis)) > 0.999)
				{
					AlignZ(zAxis, this.XAxis);
				}
				else
				{
					AlignZ(zAxis, this.YAxis);
				}
				return;
			}
			this.ZAxis = zAxis;
			// Cross products of unit vectors that are not perpendicular are not unit length, so
			// XAxis is normalized; YAxis, built from the perpendicular unit Z and X, is unit length.
			this.XAxis = yAxis.CrossProduct(this.ZAxis);
			this.XAxis.Normalize();
			this.YAxis = this.ZAxis.CrossProduct(this.XAxis);
		}

		#region Public Methods

		#region Parsing and Serialization

		private static void ParseImpl(string[] array, out Matrix43 matrix)
		{
			// The caller must pass at least twelve items, read with the invariant culture as
			// ToString writes them.
			Vector3 xAxis = new Vector3(float.Parse(array[0], CultureInfo.InvariantCulture), float.Parse(array[1], CultureInfo.InvariantCulture), float.Parse(array[2], CultureInfo.InvariantCulture));
			Vector3 yAxis = new Vector3(float.Parse(array[3], CultureInfo.InvariantCulture), float.Parse(array[4], CultureInfo.InvariantCulture), float.Parse(array[5], CultureInfo.InvariantCulture));
			Vector3 zAxis = new Vector3(float.Parse(array[6], CultureInfo.InvariantCulture), float.Parse(array[7], CultureInfo.InvariantCulture), float.Parse(array[8], CultureInfo.InvariantCulture));
			Vector3 trans = new Vector3(float.Parse(array[9], CultureInfo.InvariantCulture), float.Parse(array[10], CultureInfo.InvariantCulture), float.Parse(array[11], CultureInfo.InvariantCulture));

			matrix = new Matrix43(xAxis, yAxis, zAxis, trans);
		}
		private static bool TryParseImpl(string[] array, out Matrix43 matrix)
		{
			// On failure the out value is identity, not a partly filled matrix.
			matrix = Matrix43.Identity;
			Vector3 xAxis;
			if (!TryGetVector(array[0], array[1], array[2], out xAxis))
				return false;

			Vector3 yAxis;
			if (!TryGetVector(array[3], array[4], array[5], out yAxis))
				return false;

			Vector3 zAxis;
			if (!TryGetVector(array[6], array[7], array[8], out zAxis))
				return false;

			Vector3 trans;
			if (!TryGetVector(array[9], array[10], array[11], out trans))
				return false;

			matrix = new Matrix43(xAxis, yAxis, zAxis, trans);
			return true;
		}

		private static bool TryGetVector(string x, string y, string z, out Vector3 result)
		{
			result = Vector3.Zero;
			float fx;
			if (!float.TryParse(x, NumberStyles.Float, CultureInfo.InvariantCulture, out fx))
				return false;

			float fy;
			if (!float.TryParse(y, NumberStyles.Float, CultureInfo.InvariantCulture, out fy))
				return false;

			float fz;
			if (!float.TryParse(z, NumberStyles.Float, CultureInfo.InvariantCulture, out fz))
				return false;

			result = new Vector3(fx, fy, fz);
			return true;
		}

		/// <summary>
		/// Parses a culture invariant string into a Matrix43
		/// </summary>
		/// <param name="s">Culture invariant string</param>
		/// <returns>The parsed matrix43</returns>
		public static Matrix43 Parse(string s)
		{
			if (s.IsNullOrEmpty())
				throw new ArgumentException("Invalid string");

			// Exactly twelve comma-separated numbers are needed, three per row in XAxis, YAxis,
			// ZAxis, Trans order.
			string[] array = s.Split(',');
			if (array.Length != 12)
				throw new ArgumentException("Invalid string");

			Matrix43 result;
			ParseImpl(array, out result);
			return result;
		}

		/// <summary>
		/// Try parse a culture invariant matrix string
		/// </summary>
		/// <param name="s">Culture invariant string</param>
		/// <param name="matrix">Parsed matrix</param>
		/// <returns>True if the string was a valid culture invariant matrix.</returns>
		public static bool TryParse(string s, out Matrix43 matrix)
		{
			matrix = Matrix43.Identity;
			if (s.IsNullOrEmpty())
				return false;

			string[] array = s.Split(',');
			if (array.Length != 12)
				return false;

			return TryParseImpl(array, out matrix);
		}

		/// <summary>
		/// Low tolerance version of CloseTo 
		/// </summary>
		/// <param name="other">Matrix to compare.</param>
		/// <returns>Returns true if this matrix is close to other.</returns>
		public bool VeryCloseTo(Matrix43 other)
		{
			// This tolerance is at or below float precision for values above about 1, so in
			// practice it is close to exact equality.
			return this.CloseTo(other, 0.0000001f);
		}
	
		/// <summary>
		/// Checks if the matrices are approximately equal element wise.  Epsilon defines closeness.
		/// </summary>
		/// <param name="other">Matrix to compare.</param>
		/// <param name="threshold">Epsilon to use for approximate equal.</param>
		/// <returns>Returns true if this matrix is close to other.</returns>
		public bool CloseTo(Matrix43 other, float threshold)
		{
			return Trans.CloseTo(other.Trans, threshold) &&
				XAxis.CloseTo(other.XAxis, threshold) &&
				YAxis.CloseTo(other.YAxis, threshold) &&
				ZAxis.CloseTo(other.ZAxis, threshold);
		}

		/// <summary>
		/// Converts the matrix to its culture invariant string.
		/// </summary>
		public override string ToString()
		{
			Matrix43Converter converter = new Matrix43Converter();
			return converter.ConvertToInvariantString(this);
		}

		/// <summary>
		/// Converts the orientation (and NOT the position) of the transform to its equivalent euler angle.
		/// </summary>
		/// <returns>The euler angle representation of the orientation of this transform.</returns>
		public Vector3 GetToEulerAngles()
		{
			// Rounding or scale can push this component past ±1, where Asin returns NaN; it is
			// clamped in a local, so the matrix itself is left unchanged.
			float yAxisZ = G2Math.Clamp(this.YAxis.z, -1.0f, 1.0f);

			float rX = (float)Math.Asin(-yAxisZ);
			float rY;
			float rZ;

			// Near ±90° pitch, cos(rX) is close to zero and yaw and roll cannot be told apart, so
			// yaw is set to zero and all rotation goes into roll.
			if ( Math.Abs((float)Math.Cos(rX)) > 0.005 )
			{
				rY = (float)Math.Atan2(this.XAxis.z, this.ZAxis.z);
				rZ = (float)Math.Atan2(this.YAxis.x, this.YAxis.y);
			}
			else
			{
				rY = 0;
				rZ = (float)Math.Atan2(-this.XAxis.y, this.XAxis.x);
			}

			return new Vector3(rX * TO_DEGREES_FACTOR, rY * TO_DEGREES_FACTOR, rZ * TO_DEGREES_FACTOR);
		}


		/// <summary>
		/// Converts the euler angle rotation specified into an equivalent transform.
		/// </summary>
		/// <param name="v">The euler angle representation of the orientation of this transform.</param>
		/// <returns>Returns a Matrix43 equivalent to the euler angles specified.</returns>
		/// <remarks>
		///  This does NOT touch the translation (trans) of this transform.  It takes care of
		/// setting it to the identity, however.  The reason this is done is because Matrix43 does not
		/// know how you wish to set the translation from an Euler perspective.      
		/// </remarks>
		public static Matrix43 FromEulerAngles(Vector3 v)
		{
			float sx = (float)Math.Sin(v.x * TO_RADIANS_FACTOR);
			float sy = (float)Math.Sin(v.y * TO_RADIANS_FACTOR);
			float sz = (float)Math.Sin(v.z * TO_RADIANS_FACTOR);
			float cx = (float)Math.Cos(v.x * TO_RADIANS_FACTOR);
			float cy = (float)Math.Cos(v.y * TO_RADIANS_FACTOR);
			float cz = (float)Math.Cos(v.z * TO_RADIANS_FACTOR);

			Matrix43 m = Matrix43.Identity;

			// This uses the same axis order that GetToEulerAngles reads back, so the two calls
			// round-trip away from the ±90° pitch case.
			m.XAxis.x = (cy * cz) + (sx * sy * sz);
			m.XAxis.y = (cz * sx * sy) - (cy * sz);
			m.XAxis.z = (cx * sy);

			m.YAxis.x = (cx * sz);
			m.YAxis.y = (cz * cx);
			// Sets YAxis.z to −sin of the X angle, which GetToEulerAngles inverts with Asin.
			m.YAxis.z = -sx;

			m.ZAxis.x = (-cz * sy) + (cy * sx * sz);
			m.ZAxis.y = (cy * cz * sx) + (sy * sz);
			m.ZAxis.z = (cx * cy);

			return m;
		}

		/// <summary>
		/// Converts the translation (NOT orientation) of this transform to its equivalent euler angle.
		/// </summary>
		/// <returns>Returns a string "x y z x y z" equivalent to the euler angle of the translation of this transform and its orientation.</returns>
		public string ToEulerFormat()
		{
			return ToEulerFormat(false);
		}

		/// <summary>
		/// Converts the translation (NOT orientation) of this transform to its equivalent euler angle.
		/// </summary>
		/// <param name="useTab">If true, use tabs to separate the two lines, otherwise use spaces.</param>
		/// <returns>Returns a string "x y z x y z" equivalent to the euler angle of the translation of this transform and its orientation.</returns>
		public string ToEulerFormat(bool useTab)
		{
			IFormatProvider iCult = System.Globalization.CultureInfo.InvariantCulture;

			string result;
			string semiSeperator = useTab ? ";\t" : "; ";
			Vector3 euler = GetToEulerAngles();
			// An exactly zero rotation leaves out the "R:" part; TryParseFromEulerFormat then
			// keeps identity axes.
			if (!euler.Equals(Vector3.Zero))
			{
				result = string.Format(iCult, "P: {0}, {1}, {2}{3}", FormatFloat(Trans.x), FormatFloat(Trans.y), FormatFloat(Trans.z), semiSeperator);
				// Uses the current culture's format, not iCult, unlike the line above.
				result += string.Format("R: {0}, {1}, {2}", FormatFloat(euler.x), FormatFloat(euler.y), FormatFloat(euler.z));
			}
			else
			{
				result = string.Format(iCult, "P: {0}, {1}, {2}", FormatFloat(Trans.x), FormatFloat(Trans.y), FormatFloat(Trans.z));
			}

			return result;
		}

		/// <summary>
		/// Parses an Euler format string to a Matrix 43.
		/// </summary>
		/// <param name="value">Euler format string to parse.</param>
		/// <param name="m">Parsed Matrix43.</param>
		/// <returns>True if parse was successful, other wise false.</returns>
		/// <remarks>It is assumed the value string's format is "P: {0}, {1}, {2}; \t R: {0}, {1}, {2}" and that only one of the two
		/// parts exists (both are optional).
		/// </remarks>
		public static bool TryParseFromEulerFormat(string value, out Matrix43 m)
		{
			m = Matrix43.Identity;
			// Either part may be missing and the order does not matter, but a repeated or unknown
			// part causes failure.
			string[] parts = value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length < 1 || parts.Length > 2)
			{
				return false;
			}
			Vector3 position = Vector3.Zero;
			Vector3 euler = Vector3.Zero;
			bool gotPos = false;
			bool gotEuler = false;
			foreach (string s in parts)
			{
				string trimedPart = s.Trim();
				if (trimedPart.StartsWith("P:", StringComparison.InvariantCultureIgnoreCase))
				{
					if (!gotPos && TryParsePart(trimedPart, "P:", out position))
						gotPos = true;
					else
						return false;
				}
				else if (trimedPart.StartsWith("R:", StringComparison.InvariantCultureIgnoreCase))
				{
					if (!gotEuler && TryParsePart(trimedPart, "R:", out euler))
						gotEuler = true;
					else
						return false;
				}
				else
					return false;
			}
			// Rotation is applied first because FromEulerAngles returns a zero translation that
			// the position must overwrite.
			if (gotEuler)
				m = FromEulerAngles(euler);
			if (gotPos)
				m.Trans = position;
			return true;

		}

		private static string FormatFloat(float f)
		{
			return StringUtil.FormatFloat(f, FORMATTED_DECIMALPLACES);
		}

        private static bool TryParsePart(string part, string start, out Vector3 v)
		{
			v = new Vector3();
			// The prefix is cut off and the rest must be exactly three comma-separated floats;
			// float.TryParse allows surrounding spaces.
			string[] strings = part.Substring(start.Length).Split(new char[] { ',' });
			if (strings.Length == 3
				&& float.TryParse(strings[0], out v.x)
				&& float.TryParse(strings[1], out v.y)
				&& float.TryParse(strings[2], out v.z))
			{
				return true;
			}
			return false;
		}
		#endregion

        /// <summary>
        /// Tests for equality between two objects.
        /// </summary>
        /// <param name="obj">The second object.</param>
        /// <returns>True if obj is equal to this, false otherwise.</returns>
        public override System.Boolean Equals(object obj)
        {
            if (obj is Matrix43)
            {
                Matrix43 transform = (Matrix43)obj;
				// This is exact per-axis equality with no tolerance; use CloseTo for approximate
				// comparison.
				return XAxis.Equals(transform.XAxis)
					&& YAxis.Equals(transform.YAxis)
					&& ZAxis.Equals(transform.ZAxis)
					&& Trans.Equals(transform.Trans);
            }

            return false;
        }

        /// <summary>
        /// Taken from http://broadcast.oreilly.com/2009/04/pos2-gethashcode-and-iequalityr.html.
        /// </summary>
        public override int GetHashCode()
        {
			// Hashes the same four vectors Equals compares, so matrices that compare equal get
			// equal hashes.
			Hasher hasher = new Hasher();

            hasher.Append(XAxis.GetHashCode());
            hasher.Append(YAxis.GetHashCode());
            hasher.Append(ZAxis.GetHashCode());
            hasher.Append(Trans.GetHashCode());

            return hasher.Value;
        }

        /// <summary>
        /// Check if any of the Matrix components aren't a real number
        /// </summary>
        /// <returns>true if any value is NaN</returns>
        public bool IsNaN()
        {
            return (XAxis.IsNaN() || YAxis.IsNaN() || ZAxis.IsNaN() || Trans.IsNaN());
        }

		#endregion // Public Methods
    }
}
