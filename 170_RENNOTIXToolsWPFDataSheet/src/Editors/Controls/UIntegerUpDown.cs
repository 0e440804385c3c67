/*
 * A numeric up/down control for 32-bit unsigned values, built on the toolkit's generic
 * CommonNumericUpDown. The static constructor registers per-type metadata through reflection. The
 * instance constructor gives the base the uint-specific parse, decimal-conversion and comparison
 * delegates.
 */
using System;
using Xceed.Wpf.Toolkit;

namespace RENNOTIX.Tools.WPF.DataSheet.Editors.Controls
{
    public class UIntegerUpDown : CommonNumericUpDown<UInt32>
    {
        static UIntegerUpDown()
        {
            // UpdateMetadata is non-public, so it is found by reflection and invoked with
            // increment 1 and the full range 0 to 4294967295. If the method is missing, the throw
            // fails type initialization.
            var updateMetdata = typeof(CommonNumericUpDown<UInt32>).GetMethod("UpdateMetadata", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            if (updateMetdata == null) { throw new InvalidOperationException("Upgraded version of toolkit does not contain UpdateMetadata."); }
            updateMetdata.Invoke(null, new object[] { typeof(UIntegerUpDown), 1U, UInt32.MinValue, UInt32.MaxValue });
        }
        /// <summary>
        /// The base uses these delegates to parse typed text, convert decimal values and compare
        /// against the limits.
        /// </summary>
        public UIntegerUpDown()
            : base(UInt32.Parse,
                  Decimal.ToUInt32,
                  (v1, v2) => v1 < v2,
                  (v1, v2) => v1 > v2)
        { }
        protected override uint IncrementValue(uint value, uint increment)
        {
            return value + increment;
        }
        protected override uint DecrementValue(uint value, uint increment)
        {
            return value - increment;
        }
    }
}
