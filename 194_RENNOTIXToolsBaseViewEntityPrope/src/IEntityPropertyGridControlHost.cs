using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.ToolsBase.Model.PropertyGrid;

namespace RENNOTIX.ToolsBase.View.EntityPropertyGrid
{
	/// <summary>
	/// What the entity property grid asks of the service hosting it: the editor factory of a
	/// property (null for none) and the spinner factories used when auto spinners are on.
	/// </summary>
	public interface IEntityPropertyGridControlHost
	{
		IPropertyEditorFactory GetFactory(PropertyInfo propertyInfo);

		IPropertyEditorFactory SpinnerFactory { get; }

		IPropertyEditorFactory VectorSpinnersFactory { get; }

		/// <summary>
		/// Whether the host's shared grid starts with its selection frozen.
		/// </summary>
		bool DefaultManagerFrozen { get; }
	}
}
