/*
 * Keeps the editor's selected curve keys in a list sorted by time, which callers enumerate or
 * index in that order. The internal Set, Add, Remove and Switch methods change the list and then
 * re-sort it. Add and Switch never insert a key that is already present. Check drops keys whose
 * curve the editor no longer holds, so it belongs after curves are removed. Curve and Curves
 * report which curves the selected keys come from.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility.CurveModel;

namespace RENNOTIX.Tools.CurveEditor
{
	public class Selection : IEnumerable<CurveKey>
	{
		private CurveEditor mEditor;
		private List<CurveKey> mKeys = new List<CurveKey>();

		internal Selection(CurveEditor editor)
		{
			mEditor = editor;
		}

		internal void Check()
		{
			// Keys are gathered first and removed afterwards because removing from mKeys inside
			// its own foreach would throw.
			List<CurveKey> removeKeys = new List<CurveKey>();
			foreach(CurveKey key in mKeys)
			{
				if(!mEditor.Curves.Contains(key.Curve))
					removeKeys.Add(key);
			}
			foreach(CurveKey removeKey in removeKeys)
				mKeys.Remove(removeKey);
		}

        public bool IsEmpty { get { return mKeys.Count == 0; } }

        public int Count { get { return mKeys.Count; } }

        public CurveKey this[int index] { get { return mKeys[index]; } }

        public bool Contains(CurveKey key)
        {
            return mKeys.Contains(key);
        }

        public Curve Curve
        {
			get 
			{
				// This throws on an empty selection, since mKeys[0] is read before any count
				// check. It returns null as soon as a key from a second curve appears.
				Curve firstCurve = mKeys[0].Curve;
				for (int i = 1; i < mKeys.Count; i++)
				{
					if (mKeys[i].Curve != firstCurve)
						return null;
				}
				return firstCurve;
			}
        }

        public List<Curve> Curves
        {
            get
            {
                // Curves come out in the order their first key appears in the time-sorted list.
                List<Curve> curves = new List<Curve>();
                foreach (CurveKey key in mKeys)
                {
                    Curve curve = key.Curve;
                    if (!curves.Contains(curve))
                        curves.Add(curve);
                }
                return curves;
            }
        }

        internal void Clear()
        {
            mKeys.Clear();
        }

        private void Sort()
        {
            // List.Sort is not stable, so keys with equal times may swap places.
            mKeys.Sort((CurveKey k1, CurveKey k2) =>
                {
                    return k1.Time.CompareTo(k2.Time);
                });
        }

        internal void Set(CurveKey key)
        {
            // No sort is needed here, because a one-key list is already ordered.
            mKeys.Clear();
            mKeys.Add(key);
        }

        internal void Add(CurveKey key)
        {
            if (!mKeys.Contains(key))
            {
                mKeys.Add(key);
                Sort();
            }
        }

        internal void Remove(CurveKey key)
        {
            if (mKeys.Contains(key))
            {
                mKeys.Remove(key);
                Sort();
            }
        }

        internal void Switch(CurveKey key)
        {
            if (mKeys.Contains(key))
                mKeys.Remove(key);
            else
                mKeys.Add(key);
            Sort();
        }

        internal void Add(IEnumerable<CurveKey> keys)
        {
            foreach (CurveKey key in keys)
            {
                if(!mKeys.Contains(key))
                    mKeys.Add(key);
            }
            Sort();
        }       

        internal void Switch(IEnumerable<CurveKey> keys)
        {
            // Each key toggles once per appearance, so a key listed twice in the input ends up as
            // it started.
            foreach (CurveKey key in keys)
            {
                if (mKeys.Contains(key))
                    mKeys.Remove(key);
                else
                    mKeys.Add(key);
            }
            Sort();
        }

        internal void Set(IEnumerable<CurveKey> keys)
        {
            // The input is copied into a new list without the containment check that Add uses, so
            // any duplicates in it remain.
            mKeys = new List<CurveKey>(keys);
            Sort();
        }

        public IEnumerator<CurveKey> GetEnumerator()
        {
            return mKeys.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return mKeys.GetEnumerator();
        }

	}
}
