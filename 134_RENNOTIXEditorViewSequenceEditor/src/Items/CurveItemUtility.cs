/*
 * Adjusts the keys of a curve stored in relative time from 0 to 1 when its item's length changes.
 * Each relative time t maps to t·rescale + moveDistance. Keys that land at or beyond 0 or 1 are
 * dropped, except one edge key on each side, and the surviving keys are remapped with their ends
 * pinned to 0 and 1. TrimCurve and TrimColorCurve run the same steps on a Curve and a ColorCurve
 * through the shared ICurveKey helpers.
 */
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.CurveModel;
using RENNOTIX.Tools.SequenceEditorControl;
using System.Collections.Generic;
using System.Linq;

namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
  /// <summary>
  /// Utility class for manipulating curves.
  /// </summary>
  /// 
  internal class CurveItemUtility
  {
    #region public
    /// <summary>
    /// Trims a curve when changing the length of an item.
    /// </summary>
    /// 
    internal static void TrimCurve(Curve curve, double oldLength, double newLength, ItemResizeMode mode)
    {
      // Shrinking from length 4 to 2 gives rescale 2, so a key at 0.25 lands at 0.5.
      var rescale = oldLength / newLength;
      var moveDistance = 0.0;

      if (mode == ItemResizeMode.TrimLeft)
      {
        // In TrimLeft mode keys keep their absolute offset from the item end. With lengths 2 to 4,
        // moveDistance is 0.5, so relative time t becomes 0.5·t + 0.5.
        moveDistance = (newLength - oldLength) / newLength;
      }

      var keysToRemove = GetKeysToRemove(curve.Cast<ICurveKey>().ToList(), rescale, moveDistance);
      var pairOfKeys = GetEdgePair(curve.Cast<ICurveKey>().ToList(), rescale, moveDistance);

      // Going from the highest index down keeps the lower indices in keysToRemove valid. Example:
      // keys 0, 0.25, 0.5, 0.75, 1 with rescale 2 list indices 0, 2, 3 and 4; indices 0 and 2 are
      // the edges, so 4 and 3 are removed, leaving 0, 0.5, 1.
      for (int i = keysToRemove.Count - 1; i >= 0; --i)
      {
        var index = keysToRemove[i];
        if (index != pairOfKeys.rightEdgeIndex && index != pairOfKeys.leftEdgeIndex)
        {
          curve.RemoveKeyAt(index);
        }
      }

      curve.RescaleAndMoveKeys(rescale, moveDistance);
      // The kept edge keys may map past the ends, so the first and last keys are set back to 0 and
      // 1 to keep the curve starting at zero with length one.
      curve[0].Time = 0.0;
      curve[curve.Count - 1].Time = 1.0;
    }

    /// <summary>
    /// Trims a curve when changing the length of an item.
    /// </summary>
    /// 
    internal static void TrimColorCurve(ColorCurve curve, double oldLength, double newLength, ItemResizeMode mode)
    {
      var rescale = oldLength / newLength;
      var moveDistance = 0.0;

      if (mode == ItemResizeMode.TrimLeft)
      {
        moveDistance = (newLength - oldLength) / newLength;
      }

      // The list is built once and shared by both helpers, so they see the same key indices.
      var curveList = curve.Cast<ICurveKey>().ToList();
      var keysToRemove = GetKeysToRemove(curveList, rescale, moveDistance);
      var pairOfKeys = GetEdgePair(curveList, rescale, moveDistance);

      for (int i = keysToRemove.Count - 1; i >= 0; --i)
      {
        var index = keysToRemove[i];
        if (index != pairOfKeys.rightEdgeIndex && index != pairOfKeys.leftEdgeIndex)
        {
          curve.RemoveAt(index);
        }
      }

      curve.RescaleAndMoveKeys(rescale, moveDistance);
      curve[0] = new ColorKey(0.0, curve[0].Color);
      curve[curve.Count - 1] = new ColorKey(1.0, curve[curve.Count - 1].Color);
    }

    private struct EdgePair
    {
      public int leftEdgeIndex;
      public int rightEdgeIndex;
    }

    /// <summary>
    /// Both edges start at the outer keys. When keys are in time order, the right edge becomes the
    /// earliest interior key that maps to 1 or beyond. The left edge becomes the latest interior
    /// key that maps to 0 or below.
    /// </summary>
    static private EdgePair GetEdgePair(List<ICurveKey> curve, double rescale, double moveDistance)
    {
      EdgePair pair;
      pair.leftEdgeIndex = 0;
      pair.rightEdgeIndex = curve.Count - 1;

      for (int i = 1; i < curve.Count - 1; ++i)
      {
        var checkTime = curve[i].Time * rescale + moveDistance;
        if (checkTime >= 1.0 && curve[i].Time <= curve[pair.rightEdgeIndex].Time)
        {
          pair.rightEdgeIndex = i;
        }
        if (checkTime <= 0.0 && curve[i].Time >= curve[pair.leftEdgeIndex].Time)
        {
          pair.leftEdgeIndex = i;
        }
      }
      return pair;
    }

    static private List<int> GetKeysToRemove(List<ICurveKey> colorCurve, double rescale, double moveDistance)
    {
      var keysToRemove = new List<int>();

      for (int i = 0; i < colorCurve.Count; ++i)
      {
        var checkTime = colorCurve[i].Time * rescale + moveDistance;
        // The bounds are inclusive, so a key landing exactly on 0 or 1 is listed as well. Key 0
        // with no move maps to 0 and is listed, but it stays because it is the default left edge.
        if (checkTime >= 1.0 || checkTime <= 0.0)
        {
          keysToRemove.Add(i);
        }
      }
      return keysToRemove;
    }
    #endregion
  }
}
