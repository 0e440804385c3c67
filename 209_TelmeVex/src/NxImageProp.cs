/*
 * Holds one image choice for a control: either a direct Image, or an index or key into an
 * ImageList that an INxImageListSource supplies for a stored list number. Assigning a direct
 * image, a non-negative index or a non-empty key clears the other two. ActualImage then resolves
 * the choice in the order image, index, key. Every setter, Clear and ResetImageSize raise Changed
 * so the owner can react; ImageIndex and ImageKey raise it only when the value differs.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Security.Permissions;
using System.Windows.Forms;
using TelmeVex.Design;

namespace TelmeVex
{
    [Serializable]
    [TypeConverter( typeof( ExpandableObjectConverter ) )]
    [Browsable( true )]
    public class NxImageProp
    {
        /// <summary>
        /// Supplies the ImageList; when null, ImageList is null and ActualImage can only return a
        /// direct image.
        /// </summary>
        INxImageListSource mImageListSource;

        /// <summary>
        /// Which of the source's lists to ask for; set at construction, 0 when not given.
        /// </summary>
        int mImageListIndex;
        /// <summary>
        /// -1 means no index is selected; the setter never lets it go lower.
        /// </summary>
        int mImageIndex = -1;
        string mImageKey = "";
        Image mImage;
        Size mImageSize = Size.Empty;

        public NxImageProp( INxImageListSource source, int index )
        {
            mImageListSource = source;
            mImageListIndex = index;
        }

        public NxImageProp( INxImageListSource source )
        {
            mImageListSource = source;
            mImageListIndex = 0;
        }

        [Browsable( false )]
        public event EventHandler Changed;

        void OnChanged()
        {
            if ( Changed != null )
                Changed( this, EventArgs.Empty );
        }

        [Browsable( false )]
        public Image ActualImage
        {
            get
            {
                // A direct image wins; otherwise the index is looked up before the key.
                if ( mImage != null ) return mImage;
                var tList = ImageList;
                if ( tList != null )
                {
                    if ( mImageIndex >= 0 )
                        return tList.Images[mImageIndex];
                    if ( mImageKey != "" )
                        return tList.Images[mImageKey];
                }
                // No list, or nothing selected, yields null.
                return null;
            }
        }

        [DefaultValue(null)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public Image Image
        {
            get { return mImage; }
            set
            {
                mImage = value;
                // Setting null leaves index and key untouched, so an earlier list selection stays
                // in effect; Changed fires even when the same image is assigned again.
                if ( mImage != null )
                {
                    mImageIndex = -1;
                    mImageKey = "";
                }
                OnChanged();
            }
        }

        [Browsable(false)]
        public ImageList ImageList
        {
            get
            {
                if ( mImageListSource == null ) return null;
                return mImageListSource.GetImageList( mImageListIndex );
            }
        }

        [Browsable( false )]
        public INxImageListSource Source
        {
            get { return mImageListSource; }
        }

        [NxImageIndexSource("ImageList")]
        [RefreshProperties(RefreshProperties.Repaint)]
        [DefaultValue(-1)]
        [TypeConverter( typeof( ImageIndexConverter ) )]
        [Editor( typeof( NxImageIndexEditor ), typeof( System.Drawing.Design.UITypeEditor ) )]
        public int ImageIndex
        {
            get { return mImageIndex; }
            set
            {
                // Anything below -1 is clamped, e.g. -5 becomes -1, so -1 is the single "no index"
                // value that IsEmpty and ActualImage test for.
                value = Math.Max( -1, value );
                if ( value != mImageIndex )
                {
                    mImageIndex = value;
                    // Only a real index displaces the key and direct image; setting -1 just drops
                    // the index.
                    if ( mImageIndex >= 0 )
                    {
                        mImageKey = "";
                        mImage = null;
                    }
                    OnChanged();
                }
            }
        }

        [NxImageIndexSource("ImageList")]
        [RefreshProperties(RefreshProperties.Repaint)]
        [DefaultValue("")]
        [TypeConverter(typeof(ImageKeyConverter))]
        [Editor( typeof( NxImageKeyEditor ), typeof( System.Drawing.Design.UITypeEditor ) )]
        public string ImageKey
        {
            get { return mImageKey; }
            set
            {
                if ( value != mImageKey )
                {
                    mImageKey = value;
                    // An empty key clears only the key; a non-empty one displaces the index and
                    // the direct image.
                    if ( mImageKey != "" )
                    {
                        mImageIndex = -1;
                        mImage = null;
                    }
                    OnChanged();
                }
            }
        }

        /// <summary>
        /// Stored and counted by IsEmpty, but not used by ActualImage; Changed fires on every
        /// assignment.
        /// </summary>
        public Size ImageSize
        {
            get
            {
                return mImageSize;
            }
            set 
            { 
                mImageSize = value; 
                OnChanged();
            }
        }

        /// <summary>
        /// Designer serialization hooks in the ShouldSerialize/Reset naming pattern: Size.Empty is
        /// the default, so it is not written out.
        /// </summary>
        public bool ShouldSerializeImageSize()
        {
            return mImageSize != Size.Empty;
        }

        public void ResetImageSize()
        {
            mImageSize = Size.Empty;
            OnChanged();
        }

        [Browsable(false)]
        public bool IsEmpty
        {
            get
            {
                // The list source and list number play no part in emptiness.
                return mImage == null && mImageIndex == -1 && mImageKey == "" && mImageSize == Size.Empty;
            }
        }

        /// <summary>
        /// Returns every choice to its default and raises Changed once.
        /// </summary>
        public void Clear()
        {
            mImage = null;
            mImageIndex = -1;
            mImageKey = "";
            mImageSize = Size.Empty;
            OnChanged();
        }
    }
}
