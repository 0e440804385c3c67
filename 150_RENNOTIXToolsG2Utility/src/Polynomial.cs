/*
 * Holds a polynomial in one variable with real coefficients, stored lowest power first. The
 * constructor drops trailing zero coefficients but keeps at least one, so equal polynomials always
 * have arrays of the same length. Degree, Equals and ToString rely on that trimmed form.
 * EvaluateAt, Derive and Clone read the private array, and Derive and Clone build their results
 * through the constructor. The equality operators handle null before delegating to Equals.
 */
using System;
using System.Text;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility
{
    public class Polynomial : ICloneable
    {
        // NOTE: coefficients as unsigned indexable array: p[0]+p[1].x+p[2].x^2+p[3].x^3+...
        private double[] coefficients;

        public Polynomial(params double[] coefficients)
        {
            G2Debug.Assert(coefficients.Length != 0, "G2Debug.Assert(coefficients.Length > 0);");

            // Scan down from the highest power past zeros. For example, (1, 2, 0, 0) stops at i =
            // 1 and stores [1, 2] with Degree 1. All zeros, such as (0, 0), stop at i = 0 and keep
            // [0].
            int i = coefficients.Length - 1;

            while ((i > 0) && (coefficients[i] == 0.0))
                i -= 1;

            // Copy into a fresh array, so later changes to the caller's array cannot alter this
            // instance.
            this.coefficients = new double[i + 1];
            for (int j = 0; j <= i; j++)
                this.coefficients[j] = coefficients[j];
        }

        /// <summary>
        /// Derive returns this shared instance for any constant polynomial.
        /// </summary>
        public static readonly Polynomial Zero = new Polynomial(new double[] { 0.0 });

        public int Degree
        {
            get { return coefficients.Length - 1; }
        }

        public double this[int index]
        {
            get { return coefficients[index]; }
        }

        public double GetCoefficient(int index)
        {
            return coefficients[index];
        }

        public double EvaluateAt(double x)
        {
            double result = coefficients[0];
            // At step i, xpwr holds x^i. For example, [1, 2, 3] at x = 2 gives 1 + 2·2 + 3·4 = 17.
            double xpwr = x;

            for (int i = 1; i < coefficients.Length; i++)
            {
                result += xpwr * coefficients[i];
                xpwr *= x;
            }

            return result;
        }


        public Polynomial Derive()
        {
            // A constant's derivative is zero.
            if (coefficients.Length == 1)
                return Zero;

            double[] r = new double[coefficients.Length - 1];

            // Each term c·x^i becomes i·c·x^(i-1), so [1, 2, 3] becomes [2, 6].
            for (int i = 1; i < coefficients.Length; i++)
                r[i - 1] = i * coefficients[i];

            return new Polynomial(r);
        }

        #region Overrides from object

        public override bool Equals(object obj)
        {
            if ((obj == null) | !(obj is Polynomial))
                return false;

            double[] cmp = ((Polynomial)obj).coefficients;

            // Because the constructor trims trailing zeros, arrays of different lengths mean
            // different polynomials.
            if (cmp.Length != coefficients.Length)
                return false;

            for (int i = 0; i < cmp.Length; i++)
            {
                if (cmp[i] != coefficients[i])
                    return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            Hasher h = new Hasher();
            h.Append(coefficients);
            return h.Value;
        }

        public override string ToString()
        {
            StringBuilder s = new StringBuilder();
            bool first = true;

            // Terms are written from the highest power down, and zero terms are still written.
            // Only the first coefficient keeps its own sign; later ones print " + " or " - "
            // followed by the absolute value. For example, [1, -2, 3] gives "3.00 X^2 - 2.00 X +
            // 1.00" under a culture that uses two decimals.
            for (int i = coefficients.Length - 1; i >= 0; i--)
            {
                double c = coefficients[i];
                if (first)
                {
                    s.Append(c.ToString("F"));
                    first = false;
                }
                else if (c < 0.0)
                    s.AppendFormat(" - {0:F}", -c);
                else
                    s.AppendFormat(" + {0:F}", c);

                if (i > 1)
                    s.AppendFormat(" X^{0}", i);
                else if (i == 1)
                    s.Append(" X");
            }

            return s.ToString();
        }

        #endregion

        #region Operator overrides

        public static bool operator ==(Polynomial p1, Polynomial p2)
        {
            // Two nulls compare equal and a null against an instance does not, without ever
            // calling Equals on null.
            if (ReferenceEquals(p1, null))
                return ReferenceEquals(p2, null);
            return p1.Equals(p2);
        }

        public static bool operator !=(Polynomial p1, Polynomial p2)
        {
            if (ReferenceEquals(p1, null))
                return !ReferenceEquals(p2, null);
            return !p1.Equals(p2);
        }
        #endregion

        #region Cloning

        public object Clone()
        {
            return new Polynomial(this.coefficients);
        }

        #endregion


    }
}
