/*
 * IOException raised when an entity file fails to load. It keeps the cause as inner exception and
 * prefixes the cause's message with the resource name according to the cause's kind.
 */
using System;
using System.Linq;
using System.Text;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Editor.Model.Files
{
	public class EntityFileLoadException : System.IO.IOException
	{
		public EntityFileLoadException( ResourceID resource, Exception exception )
			: base( CreateMessage( resource.ToString(), exception ), exception )
		{ }

		private static string CreateMessage( string filename, Exception exception )
		{
			StringBuilder textBuilder = new StringBuilder();
			Type exceptionType = exception.GetType();
			// Exact type comparison: subclasses such as FileNotFoundException, which derives from
			// IOException, fall through to the last branch and keep only their own message.
			if ( exceptionType == typeof( NotImplementedException ) )
			{
				textBuilder.AppendFormat( "'{0}' is not supported: {1}",
					filename, exception.Message );
			}
			else if ( exceptionType == typeof( System.IO.IOException ) )
			{
				textBuilder.AppendFormat( "'{0}' has IO error: {1}",
					filename, exception.Message );
			}
			else if ( exceptionType == typeof( System.Runtime.Serialization.SerializationException ) )
			{
				textBuilder.AppendFormat( "Deserialization of '{0}' failed: {1}",
					filename, exception.Message );
				if ( exception.InnerException != null )
				{
					textBuilder.AppendFormat( " - {0}",
						exception.InnerException.Message );
				}
			}
			else
			{
				textBuilder.Append( exception.Message );
			}
			return textBuilder.ToString();
		}
	}
}
