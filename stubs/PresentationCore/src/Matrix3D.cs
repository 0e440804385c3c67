// Stands in for System.Windows.Media.Media3D.Matrix3D of WPF (PresentationCore), which Mono does
// not ship. Matrix43 (150) converts to it to multiply and invert transforms.
[assembly: System.Reflection.AssemblyVersion("4.0.0.0")]

namespace System.Windows.Media.Media3D
{
	/// <summary>
	/// A 4x4 matrix for row vectors: the fourth row holds the offsets, so a * b applies a first.
	/// </summary>
	public struct Matrix3D
	{
		// Replaced, never changed in place, so copies of the struct stay apart.
		private double[] m;

		/// <summary>
		/// An unset struct reads as all zeros here, unlike WPF, where default(Matrix3D) and new
		/// Matrix3D() are the identity matrix.
		/// </summary>
		private double Get(int i) { return m == null ? 0 : m[i]; }

		/// <summary>
		/// Setting one entry of an unset struct leaves the other fifteen at zero, whereas in WPF
		/// the untouched entries stay those of the identity.
		/// </summary>
		private void Set(int i, double value)
		{
			var values = m == null ? new double[16] : (double[])m.Clone();
			values[i] = value;
			m = values;
		}

		public double M11 { get { return Get(0); } set { Set(0, value); } }
		public double M12 { get { return Get(1); } set { Set(1, value); } }
		public double M13 { get { return Get(2); } set { Set(2, value); } }
		public double M14 { get { return Get(3); } set { Set(3, value); } }
		public double M21 { get { return Get(4); } set { Set(4, value); } }
		public double M22 { get { return Get(5); } set { Set(5, value); } }
		public double M23 { get { return Get(6); } set { Set(6, value); } }
		public double M24 { get { return Get(7); } set { Set(7, value); } }
		public double M31 { get { return Get(8); } set { Set(8, value); } }
		public double M32 { get { return Get(9); } set { Set(9, value); } }
		public double M33 { get { return Get(10); } set { Set(10, value); } }
		public double M34 { get { return Get(11); } set { Set(11, value); } }
		public double OffsetX { get { return Get(12); } set { Set(12, value); } }
		public double OffsetY { get { return Get(13); } set { Set(13, value); } }
		public double OffsetZ { get { return Get(14); } set { Set(14, value); } }
		public double M44 { get { return Get(15); } set { Set(15, value); } }

		public static Matrix3D operator *(Matrix3D a, Matrix3D b)
		{
			var values = new double[16];
			for (int row = 0; row < 4; row++)
				for (int column = 0; column < 4; column++)
				{
					double sum = 0;
					for (int k = 0; k < 4; k++)
						sum += a.Get(row * 4 + k) * b.Get(k * 4 + column);
					values[row * 4 + column] = sum;
				}
			return new Matrix3D { m = values };
		}

		/// <summary>Inverts in place (Gauss-Jordan); a singular matrix throws InvalidOperationException.</summary>
		public void Invert()
		{
			double[] a = m == null ? new double[16] : (double[])m.Clone();
			var inverse = new double[16];
			for (int i = 0; i < 4; i++)
				inverse[i * 5] = 1;
			for (int column = 0; column < 4; column++)
			{
				int pivot = column;
				for (int row = column + 1; row < 4; row++)
					if (Math.Abs(a[row * 4 + column]) > Math.Abs(a[pivot * 4 + column]))
						pivot = row;
				if (Math.Abs(a[pivot * 4 + column]) < 1e-12)
					throw new InvalidOperationException("The matrix is not invertible.");
				for (int k = 0; k < 4; k++)
				{
					double t = a[column * 4 + k]; a[column * 4 + k] = a[pivot * 4 + k]; a[pivot * 4 + k] = t;
					t = inverse[column * 4 + k]; inverse[column * 4 + k] = inverse[pivot * 4 + k]; inverse[pivot * 4 + k] = t;
				}
				double scale = a[column * 4 + column];
				for (int k = 0; k < 4; k++)
				{
					a[column * 4 + k] /= scale;
					inverse[column * 4 + k] /= scale;
				}
				for (int row = 0; row < 4; row++)
				{
					double factor = a[row * 4 + column];
					if (row == column || factor == 0)
						continue;
					for (int k = 0; k < 4; k++)
					{
						a[row * 4 + k] -= factor * a[column * 4 + k];
						inverse[row * 4 + k] -= factor * inverse[column * 4 + k];
					}
				}
			}
			m = inverse;
		}
	}
}
