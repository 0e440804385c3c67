namespace RENNOTIX.Tools.Editor.Views.SceneTree
{
	/// <summary>
	///   <para>Kind of a node in the scene tree, as <see cref="SceneNode.GetNodeType" /> reports it.</para>
	/// </summary>
	public enum SceneNodeType
	{
		None,
		Normal,
		Spatial
	}

	/// <summary>
	///   <para>Signature of <see cref="SceneEntityNode.Changed" />.</para>
	/// </summary>
	public delegate void SceneEntityNodeChanged(SceneEntityNode node);
}
