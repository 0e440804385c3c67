/*
 * Pixel-space helpers that pick the handle nearest a point in an item editor.
 */
using System;
using System.Drawing;
using RENNOTIX.Tools.SequenceEditorControl;

namespace RENNOTIX.Editor.View.SequenceEditor.Items {

    internal static class ItemEditorUtils {

        public static double DistanceBetween(Point pos1, Point pos2) {
            // Plain Euclidean distance in pixels; (0,0) to (3,4) gives 5.
            var diff = pos2 - new Size(pos1);
            return Math.Sqrt(Math.Pow(diff.X, 2) + Math.Pow(diff.Y, 2));
        }

        // Returns the position with the closest distance from handle1 or handle2
        public static ITrackItemHandle GetClosestHandle(ITrackItemHandle handle1, ITrackItemHandle handle2, Point position) {
            // A null handle loses to the other, so two nulls return null.
            if (handle1 == null) {
                return handle2;
            }
            if (handle2 == null) {
                return handle1;
            }

            // The comparison is strict, so on a tie handle2 is returned.
            if (DistanceBetween(position, handle1.Location) < DistanceBetween(position, handle2.Location)) {
                return handle1;
            }

            return handle2;
        }
    }
}
