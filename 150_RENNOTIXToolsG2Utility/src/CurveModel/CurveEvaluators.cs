/*
 * Evaluates one curve segment, running from a key to the next key. The abstract evaluator maps the
 * segment's time span [x0, x1] onto a frame [apx0, apx1] of the shape function F and rescales F's
 * rise to match the two key values. It then fits a piecewise polynomial through
 * FunctionApproximator, and those pieces can be written out as eight-number rows. Initialize must
 * run before Update, and until Update produces an approximation, Evaluate returns the key's value.
 * The constant evaluator holds the key's value and uses the same row layout.
 */
using System;
using System.Collections.Generic;

namespace RENNOTIX.Tools.G2Utility.CurveModel
{
    public abstract class ApproximatedCurveEvaluator : IDerivableFunction, ICurveEvaluator
    {
        private CurveKey key;
        private double x0, x1, scalex;
        private double y0, y1, scaley;
        private double apx0, apx1, apy0, apy1;
        private List<FunctionApproximator.Approximation> approximation;

        protected ApproximatedCurveEvaluator()
        {
        }

        protected abstract double F(double x);
        protected abstract double Fd(double x);

        public virtual double EvaluateAt(double x)
        {
            // With the flip, time is mirrored, so x1 reads F at apx0. At x = x1 the result is y1,
            // and at x = x0 it is y1 - scaley*(apy1 - apy0) = y0. Without the flip, x0 gives y0
            // and x1 gives y1.
            if (y1 < y0 && FlipForDescendingCurve)
                return y1 - scaley*(F(apx0 + (x1 - x)*scalex) - apy0);
            else
                return y0 + scaley*(F(apx0 + (x - x0)*scalex) - apy0);
        }
        public virtual double EvaluateDerivativeAt(double x)
        {
            // Chain rule: F' is multiplied by the inner slope, which is scalex, or -scalex on the
            // mirrored path, and then by scaley. The outer minus comes from the flipped value
            // formula.
            if (y1 < y0 && FlipForDescendingCurve)
                return -scaley*(Fd(apx0 + (x1 - x)*scalex)*-scalex);
            else     
                return scaley * (Fd(apx0 + (x - x0) * scalex) * scalex);
        }

        public void Initialize(CurveKey key)
        {
            this.key = key;
            this.approximation = null;
        }

        private CurvePosition[] controlPoints = new CurvePosition[0];
        public CurvePosition[] ControlPoints
        {
            get { return controlPoints; }
        }

        public void Update(CurveKey nextKey)
        {
            // Without a next key, or for spans of 0.0001 or less, the approximation is dropped so
            // that Evaluate and serialization fall back to the key's constant value.
            if (nextKey != null && nextKey.Time > key.Time + 0.0001)
            {
                this.x0 = key.Time;
                this.x1 = nextKey.Time;
                this.y0 = key.Value;
                this.y1 = nextKey.Value;
                // The scales have to be set before GetMaxApproximationError, because its default
                // calls EvaluateAt, which depends on scalex and scaley.
                this.UpdateInternal(nextKey);

                double maxError = GetMaxApproximationError(x0, x1);
                double approximationTime = GetApproximationDelta(x0, x1);
                this.approximation = FunctionApproximator.Approximate(this, x0, x1, approximationTime, maxError);
            }
            else
            {
                this.approximation = null;
            }
        }

        public void MoveControlPoint(int index, CurvePosition newPos)
        {
            throw new InvalidOperationException("Evaluator has no controlpoints");
        }
        public void NotifyKeyContinuityChanged(CurveContinuityKind oldValue, CurveContinuityKind newValue)
        {
            // do nothing
        }
        public double Evaluate(double time)
        {
            if (this.approximation != null)
                return this.EvaluateAt(time);
            else
                return key.Value;
        }
        public double EvaluateApproximation(double time)
        {
            if (this.approximation != null)
            {
                // The pieces are scanned in order, and the piece before the first one whose StartX
                // exceeds time is used. Times earlier than the second piece's start therefore use
                // the first piece.
                for (int i = 1; i < approximation.Count; i++)
                {
                    var ap = approximation[i];
                    if (time < ap.StartX)
                    {
                        return approximation[i-1].EvaluateAt(time);
                    }
                }
                // Times at or past the last piece's StartX use the last piece.
                return approximation[approximation.Count - 1].EvaluateAt(time);
            }
            else
            {
                return key.Value;
            }
        }
        public double ApproximationDeltaT
        {
            get
            {
                // This is the whole segment duration, not the sampling step.
                if (this.approximation != null)
                    return this.x1 - this.x0;
                else
                    return 0.0;
            }
        }
        public List<double[]> GenerateSerializationData()
        {
            var list = new List<double[]>();
            if (this.approximation != null)
            {
                foreach (var app in approximation)
                {
                    // Row layout: start x, value at start, two zeros, then coefficients from
                    // degree 3 down to degree 0, with zero for any degree the polynomial lacks.
                    var coeff = new double[8];
                    var poly = app.Poly;
                    coeff[0] = app.StartX;
                    coeff[1] = app.EvaluateAt(app.StartX);
                    coeff[2] = 0.0;
                    coeff[3] = 0.0;
                    coeff[4] = (poly.Degree >= 3) ? poly.GetCoefficient(3) : 0.0;
                    coeff[5] = (poly.Degree >= 2) ? poly.GetCoefficient(2) : 0.0;
                    coeff[6] = (poly.Degree >= 1) ? poly.GetCoefficient(1) : 0.0;
                    coeff[7] = poly.GetCoefficient(0);
                    list.Add(coeff);
                }
            }
            else
            {
                // This fallback row encodes a flat segment: the key's time, and the key's value as
                // both the start value and the constant term.
                var coeff = new double[8];
                coeff[0] = key.Time;
                coeff[1] = key.Value;
                coeff[2] = coeff[3] = coeff[4] = coeff[5] = coeff[6] = 0.0;
                coeff[7] = key.Value;
                list.Add(coeff);
            }
            return list;
        }
        public bool ParamEquals(ICurveEvaluator other)
        {
            // Parameters count as equal whenever the runtime types match, since instances carry no
            // extra settings.
            return other != null && other.GetType() == GetType();
        }

        /// <summary>
        /// F is sampled at both ends so that UpdateInternal can scale F's rise across the frame.
        /// </summary>
        protected void SetApproximationFrame(double apx0, double apx1)
        {
            this.apx0 = apx0;
            this.apx1 = apx1;
            this.apy0 = F(apx0);
            this.apy1 = F(apx1);
        }
        protected virtual void UpdateInternal(CurveKey nextKey)
        {
            // Example: times 0 to 2 with frame 0 to 1 give scalex = 0.5. If F(apx1) equals
            // F(apx0), scaley divides by zero.
            this.scalex = (apx1 - apx0)/(x1 - x0);
            this.scaley = (y1 - y0)/(apy1 - apy0);
        }
        protected CurvePosition StartPosition
        {
            get { return key.Position; }
        }
        protected CurvePosition EndPosition
        {
            get { return new CurvePosition(x1, y1); }
        }

        protected virtual double GetMaxApproximationError(double x0, double x1)
        {
            // The error is 1% of the value span, with a floor of 0.001. Values from 0 to 5 give
            // 0.05.
            return Math.Max(0.001, 0.01 * Math.Abs(this.EvaluateAt(x0) - this.EvaluateAt(x1)));
        }
        protected virtual double GetApproximationDelta(double x0, double x1)
        {
            // The step is 1% of the duration, with a floor of 0.0001. A duration of 2 gives 0.02.
            return Math.Max(0.0001, (x1-x0) * 0.01);
        }

        protected virtual bool FlipForDescendingCurve { get { return false; } }
    }

    public class ConstantCurveEvaluator : ICurveEvaluator
    {
        private CurveKey key;
        private double[] data;

        public void Initialize(CurveKey key)
        {
            this.key = key;
            this.data = new double[8];
        }

        private static readonly CurvePosition[] controlPoints=new CurvePosition[0];
        public CurvePosition[] ControlPoints
        {
            get { return controlPoints; }
        }

        /// <summary>
        /// nextKey is ignored, and the row is rebuilt from the key alone, in the same flat layout
        /// as the approximated fallback.
        /// </summary>
        public void Update(CurveKey nextKey)
        {
            data[0] = key.Time;
            data[1] = key.Value;
            data[2] = data[3] = data[4] = data[5] = data[6] = 0.0;
            data[7] = key.Value;
        }

        public void NotifyKeyContinuityChanged(CurveContinuityKind oldValue, CurveContinuityKind newValue)
        {
            // do nothing
        }
        public void MoveControlPoint(int index, CurvePosition newPos)
        {
            throw new InvalidOperationException("Constant keys have no control points");
        }
        public double Evaluate(double time)
        {
            // The value is constant for any time, so no row or approximation is consulted.
            return key.Value;
        }
        public List<double[]> GenerateSerializationData()
        {
            return new List<double[]>() { data };
        }
        public bool ParamEquals(ICurveEvaluator other)
        {
            return other is ConstantCurveEvaluator;
        }
    }
}
