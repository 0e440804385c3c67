/*
 * Shows a boolean grid cell as text, an image or both, picked from three preset pairs: one for
 * true, one for false, and one for null or DBNull. The shorter constructors all chain to the
 * six-argument form, which stores the pairs and sets the image layout. Values that are not bool
 * get a text naming their type and no image.
 */
using System.Drawing;
using Xceed.Grid;
using Xceed.Grid.Viewers;

namespace RENNOTIX.Apps.Editor.XceedGrid
{
	public sealed class BoolCellViewerManager : CellViewerManager
	{
		private readonly Image trueImage;
		private readonly Image falseImage;
		private readonly Image nullImage;
		private readonly string trueString;
		private readonly string falseString;
		private readonly string nullString;

		public BoolCellViewerManager( string trueString, string falseString )
			: this( null, trueString, null, falseString )
		{
		}

		public BoolCellViewerManager( string trueString, string falseString, string nullString )
			: this( null, trueString, null, falseString, null, nullString )
		{
		}

		public BoolCellViewerManager( Image trueImage, string trueString, Image falseImage, string falseString )
			: this( trueImage, trueString, falseImage, falseString, null, string.Empty )
		{
		}

		public BoolCellViewerManager(
			Image trueImage, string trueString,
			Image falseImage, string falseString,
			Image nullImage, string nullString )
		{
			this.trueImage = trueImage;
			this.trueString = trueString;
			this.falseImage = falseImage;
			this.falseString = falseString;
			this.nullImage = nullImage;
			this.nullString = nullString;

			// When no image is given at all, ImageArea keeps the base class default. When any
			// string is non-empty, the image sits left of the text; otherwise it is centered in
			// the cell.
			if( trueImage != null || falseImage != null || nullImage != null )
			{
				if( !string.IsNullOrEmpty( trueString ) || !string.IsNullOrEmpty( falseString ) ||
					!string.IsNullOrEmpty( nullString ) )
				{
					ImageArea = ImageArea.Left;
				}
				else
				{
					ImageArea = ImageArea.Center;
				}
			}
		}

		protected override string GetTextCore( object value, CellTextFormatInfo formatInfo, GridElement gridElement )
		{
			if( value == null || value is System.DBNull )
			{
				return nullString;
			}

			if( !( value is bool ) )
			{
				// This is reported in the cell text instead of throwing, so a mistyped column
				// still renders.
				return string.Format( "Unexpected type {0}", value.GetType().AssemblyQualifiedName );
			}

			if( !(bool)value )
			{
				return falseString;
			}

			return trueString;
		}

		protected override Image GetImageCore( object value, CellImageFormatInfo formatInfo, GridElement gridElement )
		{
			if( value == null || value is System.DBNull )
			{
				return nullImage;
			}

			if( !( value is bool ) )
			{
				return null;
			}

			if( !(bool)value )
			{
				return falseImage;
			}

			return trueImage;
		}
	}
}
