using System;
using System.Collections.Generic;
using System.Reflection;

namespace RENNOTIX.Editor.AnimationDebugger.Model
{
	/// <summary>
	/// State shared by the two deserialization passes: the ID map and the node factory.
	/// </summary>
	public class SerializationContext
	{
		public const string UnknownTypeName = "NODE_UNKNOWN_TYPE_ID";

		public Dictionary<uint, Node> nodeIds = new Dictionary<uint, Node>();

		private static Dictionary<string, Type> _nodeTypes;

		/// <summary>
		/// Builds the model node class registered for the type name by [ModelNode]; unknown names
		/// get the class registered for NODE_UNKNOWN_TYPE_ID.
		/// </summary>
		public Node CreateNode(string typeName)
		{
			Dictionary<string, Type> nodeTypes = NodeTypes;
			Type type;
			if (!nodeTypes.TryGetValue(typeName, out type) && !nodeTypes.TryGetValue(UnknownTypeName, out type))
				return null;
			return (Node)Activator.CreateInstance(type);
		}

		private static Dictionary<string, Type> NodeTypes
		{
			get
			{
				if (_nodeTypes == null)
				{
					var nodeTypes = new Dictionary<string, Type>();
					foreach (Type type in typeof(Node).Assembly.GetTypes())
					{
						if (!typeof(Node).IsAssignableFrom(type))
							continue;
						foreach (ModelNodeAttribute attrib in type.GetCustomAttributes(typeof(ModelNodeAttribute), false))
							nodeTypes[attrib.TypeName] = type;
					}
					_nodeTypes = nodeTypes;
				}
				return _nodeTypes;
			}
		}
	}
}
