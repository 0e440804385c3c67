/*
 * Adapts a scene's entity hierarchy to the Aga tree control's ITreeModel, creating one
 * SceneEntityNode per entity ID on demand as the control asks for children and paths. Setting
 * Document swaps the scene, which disposes every cached node, clears the visibility cache and
 * raises a full StructureChanged before hooking the new scene's events. Scene, document and DOM
 * service events remove stale "has visible descendant" answers and raise StructureChanged or
 * NodesChanged so the control re-queries. Search walks the EntityData tree with a wildcard regex
 * and hands back visible matches as name-sorted paths.
 */
using System.Threading.Tasks;
using Util = RENNOTIX.Tools.Editor.Model.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Aga.Controls.Tree;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Tools.Editor.Views.SceneTree
{
	public class SceneTreeModel : ITreeModel, ISearchTreeModel, IDisposable
	{
		/// <summary>
		/// Memo of HasVisibleDescendant, stored for false results too; an entry goes stale when
		/// anything below that entity changes visibility, so invalidation removes the entity and
		/// all its ancestors.
		/// </summary>
		Dictionary<Entity, bool> entityVisibilityCache = new Dictionary<Entity, bool>();
		private Scene scene;
		/// <summary>
		/// Keyed by EntityID so the control gets the same node object for an entity on every query;
		/// the model owns these nodes and disposes them when they are removed or the scene is
		/// replaced.
		/// </summary>
		private Dictionary<EntityID, SceneEntityNode> nodeList = new Dictionary<EntityID, SceneEntityNode>();

		EntityDocument document;

		/// <summary>
		/// With disposing false, as from the finalizer, nothing is released.
		/// </summary>
		protected void Dispose(bool disposing)
		{
			if (disposing)
			{
				domService.EntityVisibilityChanged -= OnEntityVisibilityChanged;
				foreach (SceneEntityNode node in nodeList.Values)
				{
					node.Dispose();
				}
			}
		}

		~SceneTreeModel()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public EntityDocument Document
		{
			get
			{
				return document;
			}

			set
			{
				// Reassigning the same document would otherwise tear down and rebuild the whole
				// node cache.
				if (document == value)
					return;

				if (document != null)
				{
					document.EntityFileChanged -= OnEntityFileChanges;
				}

				document = value;

				if (document != null)
				{
					Scene = document.SceneEntity;
					document.EntityFileChanged += OnEntityFileChanges;
				}
				else
				{
					Scene = null;
				}
			}
		}

		public Scene Scene
		{
			get
			{
				return scene;
			}

			// Order matters: unhook the old scene, dispose and clear the nodes and memo, then
			// raise a full refresh so the control re-queries GetChildren and gets fresh nodes for
			// the new scene.
			private set
			{
				if (scene != null)
				{
					scene.EntityEditorHiddenStateChanged -= OnEditorHiddenStateChanged;
					scene.EntityEditorFrozenStateChanged -= OnEditorFrozenStateChanged;
					scene.EntityExtraDataChanged -= OnEntityExtraDataChanged;
					scene.HierarchyChanged -= OnHierarchyChanged;
					scene.EntityRenamed -= OnEntitiesRenamed;
				}

				scene = value;
				foreach (KeyValuePair<EntityID, SceneEntityNode> pair in nodeList)
				{
					pair.Value.Dispose();
				}

				nodeList.Clear();
				entityVisibilityCache.Clear();
				RaiseStructureChanged();

				if (scene != null)
				{
					scene.EntityEditorHiddenStateChanged += OnEditorHiddenStateChanged;
					scene.EntityEditorFrozenStateChanged += OnEditorFrozenStateChanged;
					scene.EntityExtraDataChanged += OnEntityExtraDataChanged;
					scene.HierarchyChanged += OnHierarchyChanged;
					scene.EntityRenamed += OnEntitiesRenamed;
				}
			}
		}

		private IDOMService domService;

		public SceneTreeModel(Scene scene)
		{
			domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
			// The field is set directly, so the scene's events are only hooked once the Scene
			// setter runs through Document.
			this.scene = scene;
			domService.EntityVisibilityChanged += OnEntityVisibilityChanged;
		}

		/// <summary>
		/// Creates and caches a node on a miss and subscribes to its Changed event so node changes
		/// turn into NodesChanged.
		/// </summary>
		private SceneNode GetNode(Entity entity)
		{
			SceneEntityNode node;
			if (!nodeList.TryGetValue(entity.ID, out node))
			{
				node = new SceneEntityNode(entity);
				node.Tag = entity.ID;
				node.Changed += OnNodeChanged;
				nodeList.Add(entity.ID, node);
			}

			return node;
		}

		/// <summary>
		/// Unlike GetNode, never creates a node; returns null for an entity the control has not yet
		/// been given.
		/// </summary>
		public SceneNode FindNode(Entity entity)
		{
			SceneEntityNode node;
			nodeList.TryGetValue(entity.ID, out node);
			return node;
		}

		protected virtual void RaiseStructureChanged()
		{
			if (StructureChanged != null)
				StructureChanged(this, new TreePathEventArgs());
		}

		/// <summary>
		/// Raises nothing when the root has no node yet, since the control cannot be showing that
		/// subtree.
		/// </summary>
		protected virtual void RaiseStructureChanged(Entity root)
		{
			if (StructureChanged != null)
			{
				SceneNode node = FindNode(root);
				if (null != node)
				{
					TreePath path = GetPath(node);
					StructureChanged(this, new TreePathEventArgs(path));
				}
			}
		}

		/// <summary>
		/// The scene node sits at the top level, so its parent path is empty; other nodes are
		/// reported under their parent's path.
		/// </summary>
		protected virtual void RaiseNodeChanged(SceneNode node)
		{
			TreePath path;
			if (node.Entity is Scene)
			{
				path = new TreePath();
			}
			else
			{
				SceneNode parent = GetNodeParent(node);
				G2Debug.Assert(parent != null);
				path = GetPath(parent);
			}

			RaiseNodesChanged(path, new SceneNode[] {node});
		}

		private void RaiseNodesChanged(TreePath parentPath, object[] children)
		{
			if (NodesChanged != null)
				NodesChanged(this, new TreeModelEventArgs(parentPath, children));
		}

		public TreePath GetPath(Entity e)
		{
			G2Debug.Assert(scene != null);
			SceneNode node = GetNode(e);
			return GetPath(node);
		}

		/// <summary>
		/// Climbs parents up to the Scene entity, pushing each node; the stack's ToArray yields the
		/// last pushed first, so for C under B under scene S it pushes C, B, S and the path is [S,
		/// B, C].
		/// </summary>
		private TreePath GetPath(SceneNode node)
		{
			G2Debug.Assert(node != null);
			Stack<SceneNode> nodePath = new Stack<SceneNode>();

			SceneNode currentNode = node;
			while (!(currentNode.Entity is Scene))
			{
				nodePath.Push(currentNode);
				currentNode = GetNodeParent(currentNode);
				G2Debug.Assert(currentNode != null);
			}

			nodePath.Push(currentNode);
			return new TreePath(nodePath.ToArray());
		}

		/// <summary>
		/// Goes through GetNode, so ancestors get nodes created as the path is built.
		/// </summary>
		private SceneNode GetNodeParent(SceneNode currentNode)
		{
			return GetNode(currentNode.Entity.Parent);
		}

		public IEnumerable GetChildren(TreePath treePath)
		{
			List<SceneNode> childList = new List<SceneNode>();

			// An empty path is the root request; only the scene node appears at top level.
			if (treePath.IsEmpty())
			{
				if (scene != null)
				{
					childList.Add(GetNode(scene));
				}
			}
			else
			{
				SceneNode node = treePath.LastNode as SceneNode;

				if (node.Entity != null)
				{
					foreach (var child in node.Entity.Children)
					{
						// A hidden entity is still listed when something below it is visible, so
						// visible descendants stay reachable.
						if (domService.IsEntityVisible(child) || HasVisibleDescendant(child))
						{
							SceneNode childNode = GetNode(child);
							childNode.Parent = node;
							childList.Add(childNode);
						}
					}
				}
			}

			return childList;
		}

		/// <summary>
		/// Depth-first scan that stops at the first visible child or child with a visible
		/// descendant; every entity it examines gets its answer memoized.
		/// </summary>
		private bool HasVisibleDescendant(Entity entity)
		{
			bool result;
			if (entityVisibilityCache.TryGetValue(entity, out result))
				return result;

			result = false;
			foreach (var child in entity.Children)
			{
				if (domService.IsEntityVisible(child))
				{
					result = true;
					break;
				}

				if (HasVisibleDescendant(child))
				{
					result = true;
					break;
				}
			}

			entityVisibilityCache[entity] = result;
			return result;
		}

		/// <summary>
		/// Starts at the given entity and walks up until Parent is null, because each ancestor's
		/// cached answer depends on its subtree.
		/// </summary>
		private void InvalidateEntityVisibilityCache(Entity entity)
		{
			do
			{
				entityVisibilityCache.Remove(entity);
				entity = entity.Parent;
			} while (entity != null);
		}

		public bool IsLeaf(TreePath treePath)
		{
			var node = treePath.LastNode as SceneNode;

			if (node == null)
				return true;

			return node.IsLeaf;
		}

		/// <summary>
		/// The search runs synchronously and returns an already completed task.
		/// </summary>
		Task ISearchTreeModel.Search(string searchPattern, SearchCallback callback)
		{
			Search(searchPattern, new SeachCallback(callback));
			return Task.FromResult(0);
		}

		public int GetCustomSortValue(TreePath path)
		{
			return 0;
		}

		private void Search(string searchPattern, SeachCallback callback)
		{
			if (scene == null)
				return;

			List<TreePath> result = new List<TreePath>();
			// Spaces become wildcards and every "*" becomes ".*" after escaping, so "big tree"
			// gives "big\*tree" and then "big.*tree"; the regex is unanchored and
			// case-insensitive, so it matches anywhere in the text.
			string escapedSearch = Regex.Escape(searchPattern.Replace(" ", "*"));
			escapedSearch = escapedSearch.Replace(Regex.Escape("*"), ".*");
			Regex s = new Regex(escapedSearch, RegexOptions.IgnoreCase);
			DoNodeSearch(s, scene.EntityData, ref result);
			// Results are ordered by entity name ignoring case; paths whose last node is not a
			// SceneNode compare as equal.
			result.Sort(delegate (TreePath path1, TreePath path2)
			{
				SceneNode node1 = path1.LastNode as SceneNode;
				SceneNode node2 = path2.LastNode as SceneNode;

				if (node1 == null || node2 == null)
					return 0;

				return string.Compare(node1.Entity.Name, node2.Entity.Name, StringComparison.OrdinalIgnoreCase);
			});

			bool stop;
			// The callback's stop flag is not read.
			callback(searchPattern, result, out stop);
		}

		public string GetNodeText(TreePath path)
		{
			return (path.LastNode as SceneNode).Text;
		}

		public string GetNodeString(TreePath path)
		{
			return path.ToString();
		}

		/// <summary>
		/// Tests name or type resource text, skips children that cannot be wrapped or are not
		/// visible, and always recurses, so matches nested under other matches are found too; the
		/// scene itself is never tested.
		/// </summary>
		private void DoNodeSearch(Regex searchPattern, EntityData parent, ref List<TreePath> result)
		{
			foreach (EntityData child in parent.Children)
			{
				if (searchPattern.IsMatch(child.Name) ||
						searchPattern.IsMatch(child.TypeResource.ToString()))
				{
					Entity e = Util.TryWrap(child);
					if (e != null && domService.IsEntityVisible(e))
					{
						SceneNode node = GetNode(e);
						result.Add(GetPath(node));
					}
				}

				DoNodeSearch(searchPattern, child, ref result);
			}
		}

        public event EventHandler<TreeModelEventArgs> NodesChanged;
		public event EventHandler<TreeModelEventArgs> NodesInserted;
		public event EventHandler<TreeModelEventArgs> NodesRemoved;
		public event EventHandler<TreePathEventArgs> StructureChanged;

		/// <summary>
		/// An entity's own hidden state changes its parent's answer, so invalidation starts at the
		/// parent.
		/// </summary>
		void OnEditorHiddenStateChanged(IEnumerable<Entity> entities)
		{
			foreach (Entity entity in entities)
			{
				InvalidateEntityVisibilityCache(entity.Parent);
			}

			RaiseStructureChanged();
		}

		void OnEditorFrozenStateChanged(IEnumerable<Entity> entities)
		{
			RaiseStructureChanged();
		}

		/// <summary>
		/// Remove refreshes the old parent, then disposes the nodes of removed entities and all
		/// their descendants; Move is handled as Remove followed by Add.
		/// </summary>
		void OnHierarchyChanged(EntitySceneData.HierarchyChangeType changeType, Entity oldParent, Entity newParent, IEnumerable<Entity> entities)
		{
			switch (changeType)
			{
				case EntitySceneData.HierarchyChangeType.Add:
					foreach (Entity entity in entities)
					{
						InvalidateEntityVisibilityCache(entity.Parent);
						RaiseStructureChanged(entity.Parent);
					}
					break;

				case EntitySceneData.HierarchyChangeType.Remove:
					InvalidateEntityVisibilityCache(oldParent);
					RaiseStructureChanged(oldParent);
					foreach (Entity entity in entities)
					{
						RemoveAndDisposeNode(entity);
						foreach (Entity child in entity.ChildrenRecursive)
						{
							RemoveAndDisposeNode(child);
						}
					}
					break;

				case EntitySceneData.HierarchyChangeType.Move:
					OnHierarchyChanged(EntitySceneData.HierarchyChangeType.Remove, oldParent, null, entities);
					OnHierarchyChanged(EntitySceneData.HierarchyChangeType.Add, null, newParent, entities);
					break;
			}
		}

		/// <summary>
		/// Does nothing for an entity that never got a node.
		/// </summary>
		void RemoveAndDisposeNode(Entity entity)
		{
			if (nodeList.ContainsKey(entity.ID))
			{
				SceneEntityNode node = nodeList[entity.ID];
				nodeList.Remove(entity.ID);
				node.Dispose();
			}
		}

		void OnEntitiesRenamed(Entity entity, string name, string oldName)
		{
			RaiseStructureChanged();
		}

		void OnEntityFileChanges(EntityDocument sender, Model.Files.EntityFile file, string propertyName)
		{
			if (propertyName == "RootEntities" ||
				propertyName == "RootEntity")
			{
				RaiseStructureChanged();
			}
		}

		/// <summary>
		/// Display-only keys refresh just that node if it exists; the system extra data key affects
		/// visibility, so it invalidates the memo upward and refreshes everything.
		/// </summary>
		void OnEntityExtraDataChanged(Entity entity, string key)
		{
			if (key == "ExposeInGraph" ||
				key == RENNOTIX.Tools.EntityModel.EntityData.StickyIncludeRootExtraDataKey)
			{
				SceneNode node = FindNode(entity);
				if (node != null)
					RaiseNodeChanged(node);
			}
			else if (key == "SystemEntityExtraData")
			{
				InvalidateEntityVisibilityCache(entity.Parent);
				RaiseStructureChanged();
			}
		}

		private void OnNodeChanged(SceneNode source)
		{
			RaiseNodeChanged(source);
		}

		/// <summary>
		/// Any visibility change may affect every subtree, so the whole memo is dropped.
		/// </summary>
		private void OnEntityVisibilityChanged(object sender, EventArgs e)
		{
			entityVisibilityCache.Clear();
			RaiseStructureChanged();
		}
	}
}
