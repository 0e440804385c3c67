/*
 * Singleton lookup from each Severity to its resource image, filled once when the single instance
 * is built.
 */
using System.Collections.Generic;
using System.Drawing;
using RENNOTIX.Base.Model.Errors.Properties;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.Errors
{
	/// <summary>
	/// Provides a mapping from <see cref="Severity"/> to <see cref="Image"/>.
	/// </summary>
	public sealed class ErrorMessageIconMap : Singleton<ErrorMessageIconMap>
	{
		private readonly IDictionary<Severity, Image> severityImages = new Dictionary<Severity, Image>
		{
			{ Severity.Error, Resources.Severity_Error },
			{ Severity.Warning, Resources.Severity_Warning },
			{ Severity.Information, Resources.Severity_Information }
		};
		
		private ErrorMessageIconMap()
		{
		}
		
		public Image this[Severity severity]
        {
        	// All three severities have entries, so only a value cast from an undefined integer
        	// raises KeyNotFoundException.
        	get { return severityImages[severity]; }
        }
	}
}
