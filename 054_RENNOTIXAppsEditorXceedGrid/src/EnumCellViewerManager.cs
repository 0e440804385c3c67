/*
 * Base for grid cell viewers that show values of T through the protected names and images
 * dictionaries, which subclasses fill. Null and DBNull show the null string, which defaults to the
 * single character built from code point 8212. Comparer orders values by their shown names,
 * ignoring case under the current culture, so sorting follows what the user sees rather than the
 * values themselves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Xceed.Grid;
using Xceed.Grid.Viewers;

namespace RENNOTIX.Apps.Editor.XceedGrid
{
	public abstract class EnumCellViewerManager<T> : CellViewerManager
	{
		private static readonly string DEFAULT_NULL_STRING = Char.ConvertFromUtf32( 8212 );
		protected Dictionary<T, Image> images = new Dictionary<T, Image>();
		protected Dictionary<T, string> names = new Dictionary<T, string>();
		private readonly string nullString;
		
		private readonly IComparer lexicalComparer;
		public IComparer Comparer { get { return lexicalComparer; } }
		
		private sealed class LexicalComparer : IComparer
		{
			private readonly EnumCellViewerManager<T> cellViewerManager;
			
			public LexicalComparer(EnumCellViewerManager<T> cellViewerManager)
			{
				this.cellViewerManager = cellViewerManager;
			}

			public int Compare(object x, object y)
			{
				// Both sides go through the same display conversion, so null values sort by the
				// null string and unmapped values sort by their fallback text.
				string xString = cellViewerManager.ToString(x);
				string yString = cellViewerManager.ToString(y);

				return string.Compare(xString, yString, StringComparison.CurrentCultureIgnoreCase );
			}
		}

		protected EnumCellViewerManager()
			: this( DEFAULT_NULL_STRING )
		{
		}

		protected EnumCellViewerManager( string nullString )
		{
			this.lexicalComparer = new LexicalComparer(this);
			this.nullString = nullString;

			//Default dimensions for image for each enumerated value
			ImageSize = new Size( 16, 16 );
		}
		
		protected override string GetTextCore( object value, CellTextFormatInfo formatInfo, GridElement gridElement )
		{	
			return ToString( value );
		}

		protected override Image GetImageCore( object value, CellImageFormatInfo formatInfo, GridElement gridElement )
		{
			if (value is DBNull)
			{
				return null;
			}

			if (value == null)
			{
				return null;
			}

			Image image;
			// A value with no entry in images gets no image; text still comes from names.
			if (images.TryGetValue((T)value, out image))
			{
				return image;
			}
			return null;
		}

		/// <summary>
		/// The bitmap is changed in place and returned, so subclasses can fill images inline.
		/// </summary>
		protected static Bitmap MakeTransparent(Bitmap bitmap, Color color)
		{
			bitmap.MakeTransparent(color);
			return bitmap;
		}

		private string ToString(object value)
		{
			if (value is DBNull)
			{
				return nullString;
			}

			if (value == null)
			{
				return nullString;
			}

			string name;
			if (names.TryGetValue((T)value, out name))
			{
				return name;
			}
			// An unmapped value falls back to this text rather than throwing, so it stays visible
			// in the grid.
			return "Unknown value " + value;
		}
	}
}
