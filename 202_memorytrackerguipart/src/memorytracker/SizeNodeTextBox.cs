/*
 * Renders a tree cell's byte count, a boxed ulong, as text: megabytes with three decimals when the
 * processor's IsSizeInMB and this column's IsByteSize are both set, otherwise a digit-grouped
 * integer.
 */
using memorytrackerguipart;

namespace memorytracker
{
    sealed class SizeNodeTextBox : Aga.Controls.Tree.NodeControls.NodeTextBox
    {
        IProcessor processor;

        public SizeNodeTextBox(IProcessor processor)
        {
            this.processor = processor;
        }

        public bool IsByteSize { get; set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                processor = null;
        }

        protected override string FormatLabel(object obj)
        {
            ulong byteSizeInBytes = (ulong)obj;

            if (processor.IsSizeInMB && IsByteSize)
            {
                double byteSizeInMegaBytes = byteSizeInBytes / (1024.0 * 1024.0);
                // Zero is special-cased to read "0" rather than "0.000"; for example, 1,572,864
                // bytes gives 1.5, shown as "1.500".
                if (byteSizeInMegaBytes != 0.0)
                    return byteSizeInMegaBytes.ToString("N3");
                else
                    return "0";
            }
            else
            {
                // The "#,#" format yields an empty string for zero, hence the explicit "0".
                if (byteSizeInBytes != 0)
                    return byteSizeInBytes.ToString("#,#");
                else
                    return "0";
            }
        }
    }
}
