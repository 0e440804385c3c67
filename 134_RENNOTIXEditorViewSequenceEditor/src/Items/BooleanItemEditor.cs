using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.CommandSystem;

namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
    /// <summary>
    /// The item editor for the boolean item.
    /// </summary>
    internal sealed class BooleanItemEditor : TrackItemEditorBase
    {
        /// <summary>
        /// The width of the splitter handles.
        /// </summary>
        private const int SPLITTER_WIDTH = 2;

        /// <summary>
        /// Size of the top and bottom part of the rectangle which does not get draw.
        /// </summary>
        private const int MARGIN_SIZE = 8;


        /// <summary>
        /// An event for when our data changes.
        /// </summary>
        public event GenericDelegates.VoidFunc DataChanged;

        /// <summary>
        /// Gets or sets the key frame data.  Note that when you set the
        /// key frame data it will make a copy of it, so don't expect
        /// to modify the passed in object when making changes because 
        /// they will not be reflected.
        /// </summary>
        public List<BooleanKeyFrame> KeyFrameData 
        {
            // The getter returns the live list, so callers that edit entries through it change
            // this editor's data directly.
            get { return keyFrameData; }
            set 
            {
                // Handles are rebuilt from the copy so each handle's index matches a keyframe
                // position.
                keyFrameData = new List<BooleanKeyFrame>( value );
                CreateHandles();
            }
        }


        //---------------------------------------------------------------------

        private List<BooleanKeyFrame> keyFrameData = new List<BooleanKeyFrame>();

        /// <summary>
        /// One block handle per keyframe, kept parallel to keyFrameData by CreateHandles.
        /// </summary>
        private List<BooleanItemEditorAreaHandle> blockHandles = new List<BooleanItemEditorAreaHandle>();

        /// <summary>
        /// One splitter handle per keyframe; index 0 exists but is never drawn because the first
        /// block has no left edge.
        /// </summary>
        private List<BooleanItemEditorSplitterHandle> splitterHandles = new List<BooleanItemEditorSplitterHandle>();


        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="item">The track item that this is editing.</param>
        public BooleanItemEditor( ITrackItem item ) : base(item)
        {
        }


        /// <summary>
        /// Called when the track item editor needs to draw itself.
        /// </summary>
        /// <param name="g">The graphics object to use for drawing.</param>
        /// <param name="loop">True if the sequence is set to loop or not.</param>
        public override void Paint( Graphics g, bool loop )
        {
            Rectangle editorRect = GetEditorRect();

            g.DrawLine( Pens.Black, editorRect.Left, editorRect.Top - 1, editorRect.Right - 1, editorRect.Top - 1 );
            g.DrawLine( Pens.Black, editorRect.Left, editorRect.Bottom, editorRect.Right - 1, editorRect.Bottom );

            // The loop reads blockHandles and splitterHandles at the same index, so both lists
            // must have at least as many entries as keyFrameData.
            int k = 0; 
            k = keyFrameData.Count;

            for( int i = 0; i < k; i++ )
            {
                Rectangle blockRect = GetBlockRectangle( i );

                // Blocks squeezed to zero or negative width by zoom or close keys are skipped
                // entirely, label included.
                if( blockRect.Width > 0 )
                {
                    bool value = keyFrameData[i].value;
                    Color dark = Color.Gray;
                    Color light = Color.LightGray;

                    if( value )
                    {
                        dark = Color.Green;
                        light = Color.Aquamarine;
                    }

                    using( LinearGradientBrush areaBrush = new LinearGradientBrush( blockRect, dark, light, LinearGradientMode.ForwardDiagonal ) )
                    {
                        g.FillRectangle( areaBrush, blockRect );

                        if( blockHandles[i].MouseOver )
                        {
                            using( Pen p = new Pen( Color.Orange ) )
                            {
                                g.DrawRectangle( p, new Rectangle( blockRect.X + 1, blockRect.Y, blockRect.Width-2, blockRect.Height-1  ) );
                            }
                        }
                    }

                    using( Font f = new Font( "Tahoma", 8.0f, FontStyle.Bold ) )
                    {

                        string text = value ? "True" : "False";
                        int h = f.Height;
                        int w = (int)Math.Ceiling( g.MeasureString( text, f ).Width );

                        // The label is drawn only when it fits with two pixels to spare, so narrow
                        // blocks stay unlabelled.
                        if( blockRect.Width > ( w + 2 ) )
                        {
                            Point center = new Point( blockRect.X + blockRect.Width / 2, editorRect.Top + editorRect.Height / 2 );
                            Rectangle textRect = new Rectangle( center.X - w / 2, center.Y - h / 2, w, h );

                            using( Brush textBrush = new SolidBrush( Color.Black ) )
                            {
                                using( StringFormat format = new StringFormat() )
                                {
                                    format.LineAlignment = StringAlignment.Center;
                                    format.Alignment = StringAlignment.Center;
                                    g.DrawString( text, f, textBrush, textRect, format );
                                }
                            }

                        }
                    }


                }

                // The first keyframe starts the item, so it gets no splitter.
                if( i != 0 )
                {
                    Rectangle splitterRect = GetSplitterRectangle( i );

                    Color dark = Color.Blue;
                    Color light = Color.LightSteelBlue;


                    if( splitterHandles[i].Selected )
                    {
                        dark = Color.Orange;
                        light = Color.Red;
                    }

                    // Mouse-over is checked after selection so the hover colours win when both
                    // apply.
                    if( splitterHandles[i].MouseOver )
                    {
                        dark = Color.Yellow;
                        light = Color.Orange;
                    }

                    using( LinearGradientBrush splitterBrush = new LinearGradientBrush( splitterRect, dark, light, LinearGradientMode.Vertical ) )
                    {
                        g.FillRectangle( splitterBrush, splitterRect );

                        using( Pen splitterPen = new Pen( dark ) )
                        {

                            g.DrawRectangle( 
                                splitterPen, 
                                new Rectangle( 
                                splitterRect.X, 
                                splitterRect.Y, 
                                splitterRect.Width, 
                                splitterRect.Height ) );
                        }
                    }
                }
            }                
        }

        /// <summary>
        /// Gets a rectangle for the splitter at the given index.
        /// </summary>
        /// <param name="index">The index of the splitter.</param>
        /// <returns>The rectangle for the splitter.</returns>
        /// <remarks>
        /// Note this is the rectangle in client space.  If you
        /// want to translate it to world space then use the
        /// TrackItemEditor.ClientToWorld function.
        /// </remarks>
        public Rectangle GetSplitterRectangle( int index )
        {
            Rectangle blockRect = GetBlockRectangle( index );

            // The splitter sits just left of the block, in the gap the block leaves. Example: a
            // key at pixel 40 gives a block from 41 and a splitter from 39 to 41.
            return new Rectangle( blockRect.X - SPLITTER_WIDTH, blockRect.Top, SPLITTER_WIDTH, blockRect.Height );
        }

        /// <summary>
        /// Gets the rectngle for the keyframe at the given index.
        /// </summary>
        /// <param name="index">The index of the keyframe.</param>
        /// <returns>The rectangle for the keyframe.</returns>
        public Rectangle GetBlockRectangle( int index )
        {
            double startTime = keyFrameData[index].time;
            int x1 = GetXLocation( startTime );

            // Every block but the first starts one pixel right of its key time and every block but
            // the last ends one pixel early. Together with the splitter this keeps neighbouring
            // blocks from touching.
            if( index != 0 )
            {
                ++x1;
            }

            double endTime = 0.0d;

            // The last block runs to the end of the item, since no later key bounds it.
            if( index == keyFrameData.Count - 1 )
            {
                endTime = Item.Length;
            }

            else
            {
                endTime = keyFrameData[index + 1].time;
            }

            int x2 = GetXLocation( endTime );

            if( index != keyFrameData.Count - 1 )
            {
                --x2;
            }

            int width = x2 - x1;

            Rectangle editorRect = GetEditorRect();

            Rectangle keyframeRect = new Rectangle( x1, editorRect.Top, width, editorRect.Height );

            return keyframeRect;
        }

        /// <summary>
        /// Called from the track editor when the user clicks on the client
        /// area of the track editor.
        /// </summary>
        /// <param name="pos">The position of the click in local space.</param>
        /// <returns>The item or null if nothing was hit.</returns>
        public override ITrackItemHandle HitTest( Point pos )
        {
            // Blocks are tested before splitters, so where they overlap the block wins. The
            // splitter at index 0 can still be hit even though it is not drawn.
            for( int i = 0; i < keyFrameData.Count; i++ )
            {
                Rectangle blockRect = GetBlockRectangle( i );

                if( blockRect.Contains( pos ) )
                {
                    return blockHandles[i];
                }

                Rectangle splitterRect = GetSplitterRectangle( i );

                if( splitterRect.Contains( pos ) )
                {
                    return splitterHandles[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Called when the specified rectangle should be selected (called during bandbox selection).
        /// </summary>
        /// <param name="selectionRect"></param>
        /// <returns></returns>
        public override IEnumerable<ITrackItemHandle> Select( Rectangle selectionRect )
        {
            for( int i = 0; i < keyFrameData.Count; i++ )
            {
                Rectangle blockRect = GetBlockRectangle( i );

                if( blockRect.IntersectsWith( selectionRect ) )
                {
                    yield return blockHandles[i];
                }

                Rectangle splitterRect = GetSplitterRectangle( i );

                if( splitterRect.IntersectsWith( selectionRect ) )
                {
                    yield return splitterHandles[i];
                }
            }

            // The sequence holds only the handles that were hit.
            yield break;
        }

        /// <summary>
        /// Called when the specified handle should be selected.
        /// </summary>
        /// <param name="handle">The handle to selec.</param>
        public override void Select( ITrackItemHandle handle )
        {
            // Block handles have no selection state, so only splitters react.
            if( handle is BooleanItemEditorSplitterHandle )
            {
                ( handle as BooleanItemEditorSplitterHandle ).Selected = true;
            }
        }

        /// <summary>
        /// Called when the specified handle should be unselected.
        /// </summary>
        /// <param name="handle">The handle to unselect.</param>
        public override void Unselect( ITrackItemHandle handle )
        {
            if( handle is BooleanItemEditorSplitterHandle )
            {
                ( handle as BooleanItemEditorSplitterHandle ).Selected = false;
            }
        }

        /// <summary>
        /// Called from the track editor when the user right clicks
        /// to get a chance to create a new control point.
        /// </summary>
        /// <param name="pos">The position in local space of the click.</param>
        /// <returns>The handle created or null if nothing was created.</returns>
        public override ITrackItemHandle CreateNewControlPointAt( Point pos )
        {
            using( CompositeCommandScope ccs = new CompositeCommandScope( "Sequence editor: Add boolean splitter" ) )
            {
                List<ITrackItemHandle> splitterHandleElements = new List<ITrackItemHandle>();

                foreach( ITrackItemHandle handle in splitterHandles )
                {
                    splitterHandleElements.Add( handle );
                }

                double time = LocalPixelXToTime( pos.X );
                // An index other than -1 means a key already exists in this frame, and nothing is
                // added.
                int index = GetNearestExistingKeyInSameFrame( time, splitterHandleElements );

                // Quantizing after the lookup means the duplicate check uses the raw click time.
                time = SeqEditor.Time.QuantizeTimeSeconds( time );

                if( index == -1 )
                {
                    // Keyframe times are relative to the item start, not absolute sequence time.
                    time = time - Item.Start;

                    int i = 1;

                    // The search starts at 1, so a new key never goes before the first key, and
                    // the keyframe list must not be empty. It takes the value of the key before
                    // it, so nothing changes visually until the user flips a value.
                    for( ; i < keyFrameData.Count; i++ )
                    {
                        if( keyFrameData[i].time > time )
                        {
                            break;
                        }
                    }

                    // Inserting shifts the following keys, and CreateHandles must run before the
                    // index is reused for the returned handle.
                    keyFrameData.Insert( i, new BooleanKeyFrame( time, keyFrameData[i-1].value ) );

                    CreateHandles();
                    RaiseDataChange();

                    ccs.Commit();

                    // If this scope is disposed without Commit, as on the early return below, the
                    // command is presumably discarded.
                    return splitterHandles[i];
                }


                return null;
            }
        }

        /// <summary>
        /// Called from the track editor when the user deletes the specified
        /// handles.
        /// </summary>
        /// <param name="handles">The handles to delete.</param>
        public override void DeleteHandles( IEnumerable<ITrackItemHandle> handles )
        {
            // Frames are collected first and removed afterwards, because removing by index would
            // shift the remaining indices.
            List<BooleanKeyFrame> frameList = new List<BooleanKeyFrame>();

            foreach( ITrackItemHandle handle in handles )
            {
                BooleanItemEditorSplitterHandle splitter = handle as BooleanItemEditorSplitterHandle;

                if( splitter != null )
                {
                    int index = splitterHandles.IndexOf( splitter );

                    if( index > 0 )
                    {
                        // The handle index equals the keyframe index; the splitter at index 0 never
                        // removes the first key.
                        frameList.Add( keyFrameData[index] );
                    }
                }
            }


            using( CompositeCommandScope ccs = new CompositeCommandScope( "Sequence editor: Delete boolean splitter(s)" ) )
            {
                foreach( BooleanKeyFrame frame in frameList )
                {
                    keyFrameData.Remove( frame );
                }

                CreateHandles();
                RaiseDataChange();

                ccs.Commit();
            }
        }


        /// <summary>
        /// This function will raise the DataChanged event.
        /// </summary>
        public void RaiseDataChange()
        {
            if( DataChanged != null )
            {
                DataChanged();
            }
        }


        //---------------------------------------------------------------------


        /// <summary>
        /// Creates the handles used for the keys.
        /// </summary>
        private void CreateHandles()
        {
            // Handles store their index, so every insert or remove must rebuild them all.
            blockHandles.Clear();
            splitterHandles.Clear();

            for( int i = 0; i < keyFrameData.Count; i++ )
            {
                // Create a block handle.

                blockHandles.Add( new BooleanItemEditorAreaHandle( this, i ) );

                // Create the splitter handle.

                splitterHandles.Add( new BooleanItemEditorSplitterHandle( this, i ) );
            }
        }

        /// <summary>
        /// Gets the local x location of the given time.
        /// </summary>
        /// <param name="time">The time to get a location for.</param>
        /// <returns>The location in local space (relative to our control).</returns>
        private int GetXLocation( double time )
        {
            // Both ends are floored and then subtracted so local positions line up with how the
            // item itself is placed.
            return SeqEditor.Time.SecondsToClientPixelXFloor( Item.Start + time ) - SeqEditor.Time.SecondsToClientPixelXFloor( Item.Start );
        }        

        /// <summary>
        /// Gets the editor rectangle.
        /// </summary>
        /// <returns>The editor rectangle.</returns>
        private Rectangle GetEditorRect()
        {
            Rectangle editorRect = new Rectangle( Point.Empty, Size );
            // Shrinks the rectangle vertically by MARGIN_SIZE at the top and the bottom.
            editorRect.Inflate( 0, -MARGIN_SIZE );

            return editorRect;
        }
    }
}
