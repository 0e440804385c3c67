/*
 * Builds readable text explaining why a resource graph node is or is not streamable, appending
 * lines to a caller's StringBuilder. The extension method checks the node's flags in order:
 * media-streamable first, otherwise ambiguity and on-demand flags, then, for nodes with a
 * non-on-demand path, a streamable or non-streamable verdict with reasons. For non-streamable
 * non-entity nodes, three recursive searches walk Users toward the sources. Each search uses its
 * own visited set and a cap one above maxListLength. Callers supply formatting delegates and a
 * tracker lookup, and entity nodes end with an indented tree of where their streaming states come
 * from.
 */
using RENNOTIX.Base.Model.EngineResourceGraph;
using RENNOTIX.Tools.G2Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler {
	public static class StreamabilityDiagnostics {
		/// <summary>
		/// Only appends to buf; nothing already in it is cleared. The maxListLength value caps each
		/// printed list, and the three delegates turn IDs into text and entity IDs into tracker
		/// nodes.
		/// </summary>
		public static void PrintStreamabilityDiagnostics(this IRuntimeResourceGraphNode node, Func<RuntimeResourceGraphNodeID, string> formatNodeID, Func<EntityID, string> formatStreamingStateID, Func<EntityID, IStreamingStateTrackerNode> getStreamingStateTrackerNode, int maxListLength, StringBuilder buf)
		{
			// A media-streamable node skips every classification line below, but the note block
			// and the entity section still run.
			if (node.IsMediaStreamable) {
				buf.AppendLine("Media-streamable: Referenced only through media-streamable references.");
			} else {
				if (node.IsAmbiguouslyMediaStreamable) {
					buf.AppendLine("Ambiguously media-streamable: Referenced through both media-streamable and non-streamable references.");
				}
				if (node.IsOnDemandStreamable) {
					buf.AppendLine("On-demand-streamable: Referenced at some point through a media-streamable reference to a resourcelib.");
				}
				if (node.IsAmbiguouslyOnDemandStreamable) {
					buf.AppendLine("Ambiguously on-demand-streamable: Referenced at some point through a media-streamable reference to a resourcelib, as well as directly from the scene.");
				}
				// Only here does the node get a streamable or non-streamable verdict; a node
				// without such a path gets only the flag lines above.
				if (node.HasNonOnDemandStreamablePath) {
					if (node.IsStateStreamable) {
						buf.AppendLine("Streamable.");
						buf.AppendLine("- Belongs to the following streaming states:");
						foreach (var streamingStateID in node.StreamingStates.Keys) {
							buf.Append("  ").Append(formatStreamingStateID(streamingStateID)).AppendLine();
						}
					} else {
						buf.AppendLine("Non-streamable");
						// Entity nodes get only the streaming-root reason; other nodes get the
						// user and path reasons.
						if (node is EntityNode) {
							if (((EntityNode)node).StreamingRootID == null) {
								buf.AppendLine("- Has no streaming root or the streaming root is not referenced by any streaming state.");
							}
						} else {
							if (node.IsRootReferenceGeneratingUser) {
								buf.AppendLine("- Is a first-class entity type resource.");
							}
							if (node.IsAmbiguouslyInitValue) {
								buf.AppendLine("- Is ambiguously init-value: Referenced both as init-value and non-init-value.");
							}
							if (node.HasNonStreamableUser) {
								buf.AppendLine("- Used by the following, non-streamable modules and entities:");
								var visitedNodes = new Set<ResourceID>();
								var nonStreamableRootNodes = new List<IRuntimeResourceGraphNode>();
								// The search stops after about maxListLength + 1 hits, one more
								// than the limit passed to TakeWithEllipsis.
								FindNonStreamableRootNodes(node, nonStreamableRootNodes, visitedNodes, maxListLength + 1);
								var nonStreamableRootNodeStrings = nonStreamableRootNodes.Select(rootNode => GetNodeName(rootNode, formatNodeID));
								foreach (var str in nonStreamableRootNodeStrings.TakeWithEllipsis(maxListLength, "...")) {
									buf.Append("  ").Append(str).AppendLine();
								}
							}
							if (node.HasNonStreamablePath) {
								var visitedNodes = new Set<ResourceID>();
								var nonStreamablePathReferences = new List<ResourceReference>();
								FindNonStreamablePathReferences(node, nonStreamablePathReferences, visitedNodes, maxListLength + 1);
								var nonStreamablePathReferenceStrings = nonStreamablePathReferences.Select((r) => string.Format("{0} ({1})", formatNodeID(r.Source.NodeID), r.StreamingPolicy));
								// Unlike the user list above, this heading is printed only when at
								// least one reference was found.
								if (!nonStreamablePathReferenceStrings.IsNullOrEmpty()) {
									buf.AppendLine("- Referenced through the following non-streamable root references:");
									foreach (var str in nonStreamablePathReferenceStrings.TakeWithEllipsis(maxListLength, "...")) {
										buf.Append("  ").Append(str).AppendLine();
									}
								}
							}
							if (node.HasOnDemandStreamablePath) {
								var visitedNodes = new Set<ResourceID>();
								var onDemandStreamableReferences = new List<ResourceReference>();
								FindOnDemandStreamableReferences(node, onDemandStreamableReferences, visitedNodes, maxListLength + 1);
								var onDemandStreamableReferenceStrings = onDemandStreamableReferences.Select((r) => string.Format("{0} ({1})", formatNodeID(r.Source.NodeID), r.StreamingPolicy));
								if (!onDemandStreamableReferenceStrings.IsNullOrEmpty()) {
									buf.AppendLine("- Referenced through the following on-demand-streamable references:");
									foreach (var str in onDemandStreamableReferenceStrings.TakeWithEllipsis(maxListLength, "...")) {
										buf.Append("  ").Append(str).AppendLine();
									}
								}
							}
						}
						// If the graph has no streaming states at all, both this line and the next
						// are printed.
						if (node.StreamingStates.Keys.Count == 0) {
							buf.AppendLine("- Belongs to no streaming states.");
						}
						if (node.StreamingStates.Keys.Count == node.GlobalResourceGraphState.StreamingStateCount) {
							buf.AppendLine("- Belongs to all streaming states.");
						}
					}
				}
			}
			{
				// This block runs for every node kind, including media-streamable ones, and
				// explains why a potential first-class entity type resource did not qualify.
				var runtimeResourceNode = node as IRuntimeResourceNode;
				if ((runtimeResourceNode != null) &&
					(!runtimeResourceNode.IsRootReferenceGeneratingUser) &&
					runtimeResourceNode.IsPotentialRootReferenceGeneratingUser
				) {
					if (!runtimeResourceNode.HasEntityTypePathToScene) {
						buf.AppendLine("- Note: Is NOT a first-class entity type resource, as does not have a path to the scene through entity-type references.");
					} else if (runtimeResourceNode.HasNonEntityTypePathToScene) {
						buf.AppendLine("- Note: Is NOT a first-class entity type resource, as also has a path to the scene through non-entity-type references.");
					}
				}
			}
			if (node is EntityNode) {
				var entityStreamingStateTrackerNode = getStreamingStateTrackerNode(((EntityNode)node).ID);
				// A null lookup result skips the whole section.
				if (entityStreamingStateTrackerNode != null) {
					buf.AppendLine("- Entity: Streaming states are received from:");
					AppendStreamingStateSources(buf, entityStreamingStateTrackerNode.IncomingNodes, 1);
				}
			}
		}

		/// <summary>
		/// Depth-first listing, indented two spaces per level. Each line holds the entity name and
		/// its comma-joined properties in parentheses. A managed state is labeled "state" and takes
		/// precedence over "disconnected state".
		/// </summary>
		static void AppendStreamingStateSources(StringBuilder buf, IEnumerable<IStreamingStateTrackerNode> incomingNodes, int level)
		{
			var prefix = StringUtil.Repeat("  ", level);
			foreach (var incomingNode in incomingNodes) {
				var properties = new List<string>();
				if (incomingNode.IsStreamableEntity) {
					properties.Add("streamable");
				}
				if (incomingNode.IsStreamingRoot) {
					properties.Add("root");
				}
				if (incomingNode.IsManagedStreamingState) {
					properties.Add("state");
				} else if (incomingNode.IsStreamingState) {
					properties.Add("disconnected state");
				}
				if (incomingNode.HasNonStreamableAncestor) {
					properties.Add("with non-streamable ancestor");
				}
				if (incomingNode.StreamingStates.Any()) {
					properties.Add(string.Format("member of {0}", StringUtil.Join(", ", incomingNode.StreamingStates.Select((s) => s.Name))));
				}
				// Uses an explicit "\n" rather than AppendLine, unlike the main method.
				buf.AppendFormat("{0}{1} ({2})\n", prefix, incomingNode.Entity.Name, StringUtil.Join(", ", properties));
				AppendStreamingStateSources(buf, incomingNode.IncomingNodes, level + 1);
			}
		}
		/// <summary>
		/// Entities are named by their Path; other nodes by the caller's formatNodeID.
		/// </summary>
		static string GetNodeName(IRuntimeResourceGraphNode node, Func<RuntimeResourceGraphNodeID, string> formatNodeID)
		{
			if (node is EntityNode) {
				return ((EntityNode)node).Path;
			} else {
				return formatNodeID(node.NodeID);
			}
		}

		/// <summary>
		/// Walks from a node up through its Users. A user source that is a root with a
		/// non-streamable user is recorded and not descended into; any other source is searched
		/// recursively. A node that is not an IRuntimeResourceNode ends that branch. The visited
		/// set keyed by ResourceID keeps shared or cyclic users from being searched twice.
		/// </summary>
		static void FindNonStreamableRootNodes(IRuntimeResourceGraphNode node, List<IRuntimeResourceGraphNode> nonStreamableRootNodes, Set<ResourceID> visitedNodes, int maxCount)
		{
			var runtimeResourceNode = node as IRuntimeResourceNode;
			if (runtimeResourceNode == null) {
				return;
			}
			if (visitedNodes.Contains(runtimeResourceNode.ID)) {
				return;
			}
			visitedNodes.Add(runtimeResourceNode.ID);
			foreach (var user in runtimeResourceNode.Users) {
				if (user.Source.HasNonStreamableUser && user.Source.IsRoot) {
					nonStreamableRootNodes.Add(user.Source);
					// This return leaves only the current level; the caller's loop carries on with
					// its next user.
					if (nonStreamableRootNodes.Count >= maxCount) {
						return;
					}
				} else {
					FindNonStreamableRootNodes(user.Source, nonStreamableRootNodes, visitedNodes, maxCount);
				}
			}
		}

		/// <summary>
		/// Same upward walk, but it records references, not nodes. A reference from a
		/// root-reference-generating source ends the branch and is recorded only when its policy is
		/// NonStreamable. A reference from an ambiguously init-value source is recorded when
		/// NonStreamable, and otherwise its source is searched.
		/// </summary>
		static void FindNonStreamablePathReferences(IRuntimeResourceGraphNode node, List<ResourceReference> nonStreamablePathReferences, Set<ResourceID> visitedNodes, int maxCount)
		{
			var runtimeResourceNode = node as IRuntimeResourceNode;
			if (runtimeResourceNode == null) {
				return;
			}
			if (visitedNodes.Contains(runtimeResourceNode.ID)) {
				return;
			}
			visitedNodes.Add(runtimeResourceNode.ID);
			foreach (var user in runtimeResourceNode.Users) {
				if (user.Source.IsRootReferenceGeneratingUser) {
					if (user.StreamingPolicy == StreamingPolicy.NonStreamable) {
						nonStreamablePathReferences.Add(user);
						if (nonStreamablePathReferences.Count >= maxCount) {
							return;
						}
					}
				} else if (user.Source.IsAmbiguouslyInitValue && user.StreamingPolicy == StreamingPolicy.NonStreamable) {
					nonStreamablePathReferences.Add(user);
					if (nonStreamablePathReferences.Count >= maxCount) {
						return;
					}
				} else {
					FindNonStreamablePathReferences(user.Source, nonStreamablePathReferences, visitedNodes, maxCount);
				}
			}
		}

		/// <summary>
		/// Records every OnDemandStreamable reference and does not search beyond it; references
		/// with any other policy are followed to their source.
		/// </summary>
		static void FindOnDemandStreamableReferences(IRuntimeResourceGraphNode node, List<ResourceReference> onDemandStreamableReferences, Set<ResourceID> visitedNodes, int maxCount)
		{
			var runtimeResourceNode = node as IRuntimeResourceNode;
			if (runtimeResourceNode == null) {
				return;
			}
			if (visitedNodes.Contains(runtimeResourceNode.ID)) {
				return;
			}
			visitedNodes.Add(runtimeResourceNode.ID);
			foreach (var user in runtimeResourceNode.Users) {
				if (user.StreamingPolicy == StreamingPolicy.OnDemandStreamable) {
					onDemandStreamableReferences.Add(user);
					if (onDemandStreamableReferences.Count >= maxCount) {
						return;
					}
				} else {
					FindOnDemandStreamableReferences(user.Source, onDemandStreamableReferences, visitedNodes, maxCount);
				}
			}
		}
	}
}
