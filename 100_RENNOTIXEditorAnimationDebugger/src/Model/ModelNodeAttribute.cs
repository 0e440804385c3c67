using System;

namespace RENNOTIX.Editor.AnimationDebugger.Model
{
	/// <summary>
	/// Ties a node type id of the graph XML ("TypeName") to the model class built for it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
	public class ModelNodeAttribute : Attribute
	{
		public string TypeName { get; private set; }

		public ModelNodeAttribute(string typeName)
		{
			TypeName = typeName;
		}
	}
}
