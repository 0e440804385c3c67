using System;
using System.Drawing;
using System.Collections.Generic;
using System.Drawing.Drawing2D;

namespace TelmeVex.Math2D
{

    /// <summary>
    /// Кубическая Кривая Безье
    /// </summary>
    public class NxBezier : NxDisposable
    {
        #region Construct\Destruct

        /// <summary>
        /// Конструктор
        /// </summary>
        public NxBezier(PointF p0, PointF p1, PointF p2, PointF p3)
        {
            // The fields must be set before ControlPoints is read for the control bounds.
            mP0 = p0;
            mP1 = p1;
            mP2 = p2;
            mP3 = p3;

            mControlBounds = (RectangleF)Math2D.GetBounds(ControlPoints);

            mPath = new GraphicsPath();
            mPath.AddBezier(p0, p1, p2, p3);
            // The path holds only line segments after flattening, which Points, PointCount, Bounds
            // and the hit tests see.
            mPath.Flatten();
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public NxBezier(PointF[] points)
            : this(points[0], points[1], points[2], points[3])
        {
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public NxBezier(PointF[] points, int startindex)
            : this(points[startindex + 0],
            points[startindex + 1],
            points[startindex + 2],
            points[startindex + 3])
        {
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public NxBezier(float[] coords)
            : this(NxCommon.Points(coords))
        {
        }

        /// <summary>
        /// Высвобождение неуправляемых ресурсов
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (mPath != null)
                    mPath.Dispose();

                // The path is cleared so a second Dispose does not dispose it again.
                mPath = null;
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Fields

        PointF mP0;
        PointF mP1;
        PointF mP2;
        PointF mP3;

        /// <summary>
        /// An empty rectangle here means the flattened bounds have not been computed yet.
        /// </summary>
        RectangleF mBounds = RectangleF.Empty;
        RectangleF mControlBounds = RectangleF.Empty;

        GraphicsPath mPath;

        #endregion

        #region Properties

        /// <summary>
        /// Точки, по которым определяется кривая
        /// </summary>
        public PointF[] ControlPoints
        {
            get
            {
                return new PointF[] { mP0, mP1, mP2, mP3 };
            }
            set
            {
                // The value needs at least four elements; any beyond the fourth are ignored.
                mP0 = value[0];
                mP1 = value[1];
                mP2 = value[2];
                mP3 = value[3];

                // The path is rebuilt from the new points, and the cached bounds are reset below
                // so Bounds recomputes from it.
                mPath.Dispose();
                mPath = new GraphicsPath();
                mPath.AddBezier(mP0, mP1, mP2, mP3);
                mPath.Flatten();

                mBounds = RectangleF.Empty;
                mControlBounds = (RectangleF)Math2D.GetBounds(ControlPoints);
            }
        }

        /// <summary>
        /// Общая граница контрольных точек
        /// </summary>
        public RectangleF ControlBounds
        {
            get { return mControlBounds; }
        }

        /// <summary>
        /// Точки, аппроксимированные по ControlPoints
        /// </summary>
        public PointF[] Points
        {
            get { return mPath.PathPoints; }
        }

        /// <summary>
        /// Количество аппроксимированных точек
        /// </summary>
        public int PointCount
        {
            get { return mPath.PointCount; }
        }

        /// <summary>
        /// Граница
        /// </summary>
        public RectangleF Bounds
        {
            get
            {
                // Bounds are computed lazily from the flattened path. A curve with zero width or
                // height reads as empty, so it is recomputed on every call.
                if (mBounds.IsEmpty)
                    mBounds = mPath.GetBounds();

                return mBounds;
            }
        }

        /// <summary>
        /// Контур
        /// </summary>
        public GraphicsPath Path
        {
            get { return mPath; }
        }

        #endregion

        #region Render

        /// <summary>
        /// Получить координату в зависимости от позиции
        /// </summary>
        /// <param name="t">Позиция</param>
        public PointF CalcAt(float t)
        {
            // Clamping keeps results on the curve's end points for t outside [0, 1].
            if (t <= 0) // если t меньше 0 - вернуть первую координату безье
                return mP0;

            if (t >= 1) // если t больше 1 - вернуть последнюю координату безье
                return mP3;

            float ti = 1 - t;
            // The weights always sum to 1. For t = 0.5 they are 0.125, 0.375, 0.375, 0.125.
            NxVector2F point = ti * ti * ti * (NxVector2F)mP0 +
                3f * t * ti * ti * (NxVector2F)mP1 +
                3f * t * t * ti * (NxVector2F)mP2 +
                t * t * t * (NxVector2F)mP3;

            return (PointF)point;
        }

        /// <summary>
        /// Аппроксимирует координаты безье
        /// </summary>
        /// <param name="threshold">Максимальная длина отрезка сегмента аппроксимации</param>
        public PointF[] Render(float threshold)
        {
            List<PointF> list = new List<PointF>();

            // The list starts as the single chord from the start point to the end point, which is
            // then subdivided.
            list.Add(CalcAt(0f));
            list.Add(CalcAt(1f));

            internalRender(list, 0, 0f, 1f, threshold);

            PointF[] result = new PointF[list.Count];
            list.CopyTo(result);
            return result;
        }

        /// <summary>
        /// Внутрення рендеринг
        /// </summary>
        private void internalRender(List<PointF> list, int index, float t1, float t2, float threshold)
        {
            NxVector2F P0 = list[index];
            NxVector2F P1 = list[index + 1];

            float dist = (P1 - P0).Length;

            // A chord is split at the midpoint in t until every chord is no longer than threshold.
            if (dist > threshold) // если дистанция больше отклонения - вставить новую точку где t - середина отрезка
            {
                float st = (t1 + t2) * 0.5f;
                list.Insert(index + 1, CalcAt(st));
                // The right half is processed first. Its insertions come after index, so the left
                // half's indices stay valid.
                internalRender(list, index + 1, st, t2, threshold);
                internalRender(list, index, t1, st, threshold);
            }
        }

        #endregion

        #region Draw

        /// <summary>
        /// Рисует указанным Pen
        /// </summary>
        public void DrawTo(Graphics g, Pen pen)
        {
            g.DrawPath(pen, mPath);
        }

        #endregion

        #region IsOver

        /// <summary>
        /// Проверяет, находится ли указанная точка над Path
        /// </summary>
        public bool IsOver(PointF pos, Pen pen)
        {
            // A cheap bounds test rejects far-away points before the costlier outline test.
            RectangleF zone = Bounds;
            // Inflating by the full pen width keeps every point the stroke can cover inside the
            // zone.
            if (pen != null)
                zone.Inflate(pen.Width, pen.Width);
            if (!zone.Contains(pos))
                return false;

            return mPath.IsOutlineVisible(pos, pen);
        }

        /// <summary>
        /// Проверяет, находится ли указанная точка над Path
        /// </summary>
        public bool IsOver(PointF pos, float overThreshold)
        {
            RectangleF zone = Bounds;
            zone.Inflate(overThreshold, overThreshold);
            if (!zone.Contains(pos))
                return false;

            // The temporary pen turns overThreshold into the stroke width used for the outline
            // test.
            using (Pen pen = new Pen(Color.Black, overThreshold))
                return mPath.IsOutlineVisible(pos, pen);
        }

        /// <summary>
        /// Находится ли указанная точка по контрольным точкам кривой Безье
        /// </summary>
        /// <param name="threshold">Растояние для контрольных пассивных точек</param>
        /// <returns>
        /// -1 - нет контрольной точкой
        /// 0 - p1
        /// 1 - p2
        /// 2 - p3
        /// 3 - p4
        /// </returns>
        public int IsOverControlPoint(PointF pos, float threshold)
        {
            RectangleF uZone = mControlBounds;
            uZone.Inflate(threshold, threshold);
            // Points outside the inflated control bounds cannot be within threshold of any control
            // point.
            if (!uZone.Contains(pos))  // следующее только если внутрии своей зоны
                return -1;

            // Squared distances are compared to avoid sqrt. For example, threshold 3 accepts a
            // squared distance of up to 9.
            float dist = threshold * threshold;

            // Points are tested in order, so when control points overlap the lowest index wins.
            if (PointDist2(mP0, pos) <= dist)
                return 0; // первая контрольная точка

            if (PointDist2(mP1, pos) <= dist)
                return 1; // вторая контрольная точка

            if (PointDist2(mP2, pos) <= dist)
                return 2; // третья контрольная точка

            if (PointDist2(mP3, pos) <= dist)
                return 3; // Четвёртая контрольная точка

            return -1;
        }

        /// <summary>
        /// Квадрат расстояния между двумя точками (без sqrt для производительности)
        /// </summary>
        private float PointDist2(PointF p1, PointF p2)
        {
            float x = p2.X - p1.X;
            float y = p2.Y - p1.Y;

            return x * x + y * y;
        }

        #endregion
    }

}
