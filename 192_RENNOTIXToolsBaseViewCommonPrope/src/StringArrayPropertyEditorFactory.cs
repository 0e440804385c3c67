using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

using RENNOTIX.ToolsBase.Model.PropertyGrid;
using RENNOTIX.ToolsBase.Model.PluginServices;

using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
	/// <summary>
	/// Edits List&lt;string&gt; properties in a modal dialog; the inline cell shows a read-only
	/// summary.
	/// </summary>
	public sealed class StringArrayPropertyEditorFactory : IPropertyEditorFactory
	{
		#region IPropertyEditorFactory

		/// <summary>
		/// Gets the property types this factory can support.
		/// </summary>
		public IEnumerable< Type > SupportedTypes
		{
			// Only the exact type List<string> is listed; other string collections are not matched
			// by this list.
			get { return new Type[] { typeof( List< string > ) }; }
		}

		/// <summary>
		/// Gets the name of this property editor factory.
		/// This is primarily used to make links in the attributes more readable.
		/// </summary>
		public string Name
		{
			get { return "StringArray"; }
		}

		/// <summary>
		/// Gets whether the factory supports an external fly out property editor.
		/// An external fly out editor is invoked whenever the user clicks on the
		/// inline editor of a property (if it has one).  Otherwise it shows the
		/// control inline always.
		/// </summary>
		public bool SupportsExternalPropertyEditor
		{
			get { return true; }
		}

		/// <summary>
		/// Gets whether the factory supports an external fly out property viewer.
		/// An external fly out viewer is invoked whenever the user clicks on the
		/// inline editor of a readonly property.
		/// </summary>
		public bool SupportsExternalPropertyViewer
		{
			// Read-only properties open the same dialog; any restriction on editing must come from
			// the dialog itself.
			get { return true; }
		}

		/// <summary>
		/// Gets whether or not the factory can create a fly out property editor
		/// control for direct use.
		/// </summary>
		public bool SupportsFlyOutPropertyEditor
		{
			get { return false; }
		}

		/// <summary>
		/// Invokes the external property editor for the given target.
		/// </summary>
		/// <param name="target">
		/// The target that will get the value resulting from the property editor.
		/// </param>
		public void InvokeExternalPropertyEditor( IPropertyWrapper target )
		{
			var panelService = ServiceManager.Instance.GetServiceInstance< IPanelService >();

			var editor = new StringArrayView( target );
			// The value is written only on OK; Cancel or closing the dialog leaves the property
			// untouched.
			DialogResult result = editor.ShowDialog( panelService.MainForm );
			if( result == DialogResult.OK )
				target.Set( editor.GetStrings() );
		}

		/// <summary>
		/// Invokes the external property viewer for the given target.
		/// </summary>
		/// <param name="target">The object that will be viewed/edited in the fly out property editor.</param>
		public void InvokeExternalPropertyViewer( IPropertyWrapper target )
		{
			InvokeExternalPropertyEditor( target );
		}

		/// <summary>
		/// Creates an instance of the inline property editor for this type.
		/// </summary>
		/// <returns>An instance of the inline control for auto attribute value editing.</returns>
		public IPropertyEditorControl CreateInlinePropertyEditor()
		{
			// The inline text cannot be edited; changes go only through the dialog.
			return new TextualPropertyEditor( TextualPropertyEditor.Editing.Readonly, ConvertStringArrayToString, null );
		}

		/// <summary>
		/// Creates an instance of the fly out property editor for this type.
		/// </summary>
		/// <returns>An instance of the fly out control for auto attribute value editing.</returns>
		public IFlyOutPropertyEditorControl CreateFlyOutPropertyEditor()
		{
			throw new InvalidOperationException();
		}

		#endregion

		#region Implementation

		private static string ConvertStringArrayToString( IPropertyWrapper target, object value, bool editing )
		{
			var strings = value as List< string >;
			// Null, a non-list value and an empty list all display as "[Empty array]".
			if( (strings != null) && (strings.Count > 0) )
			{
				var result = new StringBuilder();
				var separator = false;
				foreach( string str in strings )
				{
					if( separator ) result.Append( ", " );
					else separator = true;
					// Each item is quoted and joined with ", ", so ["a","b"] displays as "a", "b".
					result.AppendFormat( "\"{0}\"", RemoveControlChars( str ) );
				}

				return result.ToString();
			}

			return "[Empty array]";
		}

		private static string RemoveControlChars( string s )
		{
			// Tabs and line breaks become spaces so each item fits in the single-line grid cell.
			return s.Replace( '\t', ' ' ).Replace( '\n', ' ' ).Replace( '\r', ' ' );
		}

		#endregion
	}
}
