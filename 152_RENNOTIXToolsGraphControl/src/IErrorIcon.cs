namespace RENNOTIX.Tools.GraphControl
{
	/// <summary>
	/// Represents an error icon. 
	/// </summary>
	public interface IErrorIcon
	{
		/// <summary>
		/// Gets the element the error icon belongs to.
		/// </summary>
		IElement Element { get; }
	}
}
