namespace RENNOTIX.Tools.EntityModel
{
	/// <summary>
	/// Provides the numeric reference for the entity file format version.
	/// </summary>
	public class FileFormatVersion
	{
		/// <summary>
		/// Current version
		/// </summary>
		public static readonly uint version = 127;
	}
}
