/*
 * Keeps one map from a specification's resource extension to a StandardAssemblyResourceEditor
 * built for it. Registering creates and stores the editor, and later lookups and removals go by
 * that same extension, so the specification object itself is never compared.
 */
using System.Collections.Generic;

namespace RENNOTIX.Tools.ResourceEditorHelpers
{
	public sealed class AssemblyResourceEditorManager : G2Utility.Singleton<AssemblyResourceEditorManager>
	{
		private readonly Dictionary<string, IAssemblyResourceEditor> editors = new Dictionary<string, IAssemblyResourceEditor>();

		public IAssemblyResourceEditor RegisterResourceType(IAssemblyResourceSpecification specification)
		{
			Base.G2Debug.Require(specification != null);
			IAssemblyResourceEditor editor = new StandardAssemblyResourceEditor(specification);
			// The indexer replaces any editor already stored under this extension, so a second
			// registration for the same extension keeps only the new editor.
			editors[specification.ResourceExtension] = editor;
			return editor;
		}

		public void UnregisterResourceType(IAssemblyResourceSpecification specification)
		{
			Base.G2Debug.Require(specification != null);
			Base.G2Debug.Require(editors.ContainsKey(specification.ResourceExtension));
			editors.Remove(specification.ResourceExtension);
		}

		public IAssemblyResourceEditor GetRegisteredResourceEditor(IAssemblyResourceSpecification specification)
		{
			Base.G2Debug.Require(specification != null);
			// The key check uses only the extension, so any specification with a registered
			// extension matches.
			Base.G2Debug.Require(editors.ContainsKey(specification.ResourceExtension));

			return editors[specification.ResourceExtension];
		}

		private AssemblyResourceEditorManager()
		{
		}
	}
}
