using System.IO;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Editor.Model
{
	/// <summary>
	/// Writes an entity tree as a DGML graph: one node per entity, a link from each parent to each
	/// child, and optionally a link per pin connection.
	/// </summary>
	public static class EntityGraph
	{
		public static void SerializeGraphDgml(Entity root, Stream stream, bool includePinConnections)
		{
			var dgml = new Dgml();
			EntityDataGraph.CreateGraph(root.EntityData, null,
				entityData => dgml.AddNode(new Dgml.Node(entityData.ID.ToString(), entityData.Name, entityData.TypeResource.ToString())),
				(from, to) => dgml.AddLink(new Dgml.Link(from.ID.ToString(), to.ID.ToString())));
			if (includePinConnections)
			{
				foreach (EntityData entityData in root.EntityData.AllEntitiesRecursive)
				{
					foreach (PinConnection connection in Entity.GetProxy(entityData).PinConnections)
						dgml.AddLink(new Dgml.Link(connection.FromEntity.ToString(), connection.ToEntity.ToString(), connection.FromPinName + " -> " + connection.ToPinName));
				}
			}
			dgml.Write(stream);
		}
	}
}
