/*
 * Exception type for scene validation failures; each constructor passes its arguments unchanged to
 * System.Exception.
 */
using RENNOTIX.Tools.Base;
using System;

namespace RENNOTIX.Tools.EntityTemplate
{
	public class SceneValidationException : Exception
	{
		public SceneValidationException ()
		{
		}

		public SceneValidationException ( String message )
			: base ( message )
		{
		}

		/// <summary>
		/// Keeps the wrapped error as InnerException.
		/// </summary>
		public SceneValidationException ( String message, Exception innerException )
			: base ( message, innerException )
		{
		}
	}
}
