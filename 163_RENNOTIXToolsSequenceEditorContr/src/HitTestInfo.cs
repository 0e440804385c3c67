namespace RENNOTIX.Tools.SequenceEditorControl
{
    using System.Drawing;

    /// <summary>
    /// Saves all information of an hittest
    /// </summary>
    public struct HitTestInfo
    {
        /// <summary>
        /// Coordinates of the hit
        /// </summary>
        public Point Pos;
        /// <summary>
        /// area the was hit. Enough for clicking, but if you drag you should also access
        /// the <see cref="Node"/>, <see cref="Item"/> and <see cref="Handle"/>
        /// </summary>
        public HitTestArea Area;
        /// <summary>
        /// the underlying node track that was hit. will be null, if area is not TrackTitleArea
        /// </summary>
        public ISequenceNode Node;
        /// <summary>
        /// the item track item that was hit. Will be null if the area is not TrackItemArea
        /// </summary>
        public ITrackItem Item;
        /// <summary>
        /// the track item handle that was hit. Will be null if the area is not TrackItemHandlerArea
        /// </summary>
        public ITrackItemHandle Handle;

        /// <summary>
        /// calculates the enclosing item of a hit.
        /// </summary>
        /// <returns>the enclosing <see cref="ITrackItem"/></returns>
        public ITrackItem EnclosingItem
        {
            get 
            {
                // A hit on a handle resolves to the item of the handle's editor. It is null if
                // that handle has no editor.
                if (Item != null) return Item;
                if (Handle != null && Handle.Editor != null) return Handle.Editor.Item;
                return null; 
            }
        }

        /// <summary>
        /// clears all area information of a hittest
        /// </summary>
        public void Clear()
        {
            // Pos is kept and only the hit targets are reset.
            Area = HitTestArea.Nothing;
            Node = null;
            Item = null;
            Handle = null;
        }

        /// <summary>
        /// Gets the underlying selectable UI object depending on the area that has been hit
        /// </summary>
        public ISelectionItem Object
        {
            get
            {
                // Checks Node first, then Item, then Handle; the result is null when nothing was
                // hit.
                if (Node != null) return Node;
                if (Item != null) return Item;
                return Handle;
            }
        }
    }
}
