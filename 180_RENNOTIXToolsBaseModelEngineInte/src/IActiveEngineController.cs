using RENNOTIX.Tools.Editor.Model;
namespace RENNOTIX.ToolsBase.Model.EngineInterface
{
	/// <summary>
	/// Controlling interface for the "active engine" (the engine we are editing the environment of).
	/// </summary>
	public interface IActiveEngineController
	{
		#region public properties
		/// <summary>
		/// The edit mode.
		/// </summary>
		EditMode EditMode { get; set; }

		/// <summary>
		/// The Manipulator provider. Decides which manipulators to use for the editing modes
		/// that use them.
		/// </summary>
		IManipulatorProvider ManipulatorProvider { get; set; }
		#endregion

		#region public events
		/// <summary>
		/// Raised after EditMode changes; it carries no arguments, so handlers read EditMode again.
		/// </summary>
		event System.Action EditModeChanged;
		#endregion
	}

	/// <summary>
	/// Determines how the active engine can be manipulated when it's being viewed.
	/// </summary>
	public enum EditMode
	{
		Select,
		Move,
		Rotate,
		Align,
		Measure,
		Manipulate,
	}
}
