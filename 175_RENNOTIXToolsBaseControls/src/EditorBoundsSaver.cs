using System.Drawing;
using System.Collections.Generic;

using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Controls
{
	/// <summary>
	/// Saves a rectangle per type name to store a location for an editor, etcetera.
	/// </summary>
	public sealed class EditorBoundsSaver : Singleton<EditorBoundsSaver>
	{
		private readonly Dictionary<string, Rectangle> savedBounds = new Dictionary<string, Rectangle>();
		public Rectangle this[string index]
		{
			get
			{
				// Reading an unknown key stores and returns Rectangle.Empty, so an empty rectangle
				// means no bounds were saved.
				if (!savedBounds.ContainsKey(index))
					savedBounds[index] = Rectangle.Empty;
				return savedBounds[index];
			}
			set { savedBounds[index] = value; }
		}
		public Rectangle this[System.Type type]
		{
			// Type keys use FullName, so a type and its full-name string share one entry.
			get { return this[type.FullName]; }
			set { savedBounds[type.FullName] = value; }
		}
		private EditorBoundsSaver() { }
	}
}
