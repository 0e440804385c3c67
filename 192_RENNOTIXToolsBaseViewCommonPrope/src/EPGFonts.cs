using System.Drawing;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
    /// <summary>
    /// This class holds the pre-created fonts used within the Common Property Editors.
    /// </summary>
    public sealed class EPGFonts
       : DisposableUtil.StrictDisposable
    {
        private Font normal;
        private Font changed;
        private Font special;

        /// <summary>
        /// Shared by every instance and set once through SetBaseFont; each constructor derives its
        /// own three styled copies from it.
        /// </summary>
        private static Font baseFont = null;

        /// <summary>
        /// Initializes a new instance using the font set via SetBaseFont as base font.
        /// </summary>
        public EPGFonts()
        {
            // SetBaseFont must run before the first instance is made; new Font(Font, FontStyle)
            // throws when the prototype is null.
            G2Debug.Assert(baseFont != null);
            // Each instance owns fresh copies, so disposing one instance never touches the shared
            // base font.
            normal = new Font(baseFont, FontStyle.Regular);
            changed = new Font(baseFont, FontStyle.Bold);
            special = new Font(baseFont, FontStyle.Italic);
        }

        /// <summary>
        /// Gets the font for normal writing.
        /// </summary>
        public Font Normal
        {
            get { return normal; }
        }

        /// <summary>
        /// Gets the font for changed values.
        /// </summary>
        public Font Changed
        {
            get { return changed; }
        }

        /// <summary>
        /// Gets the font for specially drawn content.
        /// </summary>
        public Font Special
        {
            get { return special; }
        }

        /// <summary>
        /// Sets the base font for all new instances of this class.
        /// </summary>
        /// <param name="font">Font to set as base.</param>
        public static void SetBaseFont(Font font)
        {
            // First call wins; later calls, even with a different font, leave the base unchanged,
            // so instances always share one base.
            if (baseFont == null)
                baseFont = font;
        }

        /// <summary>
        /// Disposes of the resources allocated by this editor.
        /// </summary>
        /// <param name="disposing">Flag indicating from which source
        /// this method is beeing called.</param>
        /// <remarks>This method will dispose all fonts allodated by this instance.
        /// This includes the fonts exposed via Normal, Changed and Special.</remarks>
        protected override void Dispose(bool disposing)
        {
            // Fonts are managed objects, so they are only released on an explicit Dispose, never
            // from a finalizer.
            if (disposing)
            {
                // Nulling the fields makes the properties return null after disposal rather than a
                // disposed font.
                DisposableUtil.DisposeAndNull(ref normal);
                DisposableUtil.DisposeAndNull(ref changed);
                DisposableUtil.DisposeAndNull(ref special);
            }
        }
    }
}
