/*
 * Breaks reference cycles in a resource graph with a depth-first search that runs from each root
 * while the constructor executes, so Errors is complete once construction returns. Nodes are
 * looked up via getNode. Visited IDs are never searched twice. IDs on the current path are held in
 * both a stack and a set. A reference back to a node still on the path is dropped from the
 * referring node's References, and an error describing the cycle is recorded.
 */
using System.Collections.Generic;
using System.Text;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Model.EngineResourceGraphFile {
    public sealed class DFSCycleFixer {

        private readonly GetNodeDelegate getNode;
        private readonly ICollection<ErrorMessage> errors = new List<ErrorMessage>();

        public DFSCycleFixer(IEnumerable<ResourceID> rootIDs, GetNodeDelegate getNode) {
            this.getNode = getNode;
            foreach(ResourceID rootID in rootIDs) {
                Visit(getNode(rootID));
            }
        }
        public IEnumerable<ErrorMessage> Errors { get { return errors; } }
        private readonly Set<ResourceID> visited = new Set<ResourceID>();
        private readonly Stack<ResourceID> stack = new Stack<ResourceID>();
        private readonly Set<ResourceID> stackSet = new Set<ResourceID>();
        /// <summary>
        /// Returns false only when the node is already on the current path, meaning the edge that
        /// reached it closes a cycle. References whose node cannot be found are kept unchanged.
        /// </summary>
        private bool Visit(ResourceNode node) {
            if(visited.Contains(node.ID)) return !stackSet.Contains(node.ID);
            visited.Add(node.ID);
            stack.Push(node.ID);
            stackSet.Add(node.ID);
            List<ResourceReference> newReferences = new List<ResourceReference>();
            foreach(ResourceReference reference in node.References) {
                ResourceNode referenceNode = getNode(reference.ID);
                if(referenceNode == null) {
                    newReferences.Add(reference);
                } else if(Visit(referenceNode)) {
                    newReferences.Add(reference);
                } else AddError(node.ID, reference.ID);
            }
            node.References = newReferences;
            stackSet.Remove(node.ID);
            stack.Pop();
            return true;
        }
        /// <summary>
        /// The stack enumerates from its top, so IDs are collected from the current node down to
        /// the referenced one, reversed, and closed with the referenced ID. Example: with path A,
        /// B, C and C referencing A, the message lists A -&gt; B -&gt; C -&gt; A.
        /// </summary>
        private void AddError(ResourceID nodeID, ResourceID referenceID) {
            StringBuilder builder = new StringBuilder();
            builder.Append("Reference ").Append(referenceID);
            builder.Append(" was removed because it would cause the following cycle:\r\n\t");
            List<ResourceID> list = new List<ResourceID>();
            foreach(ResourceID stackID in stack) {
                list.Add(stackID);
                if(stackID == referenceID) break;
            }
            list.Reverse();
            list.Add(referenceID);
            builder.Append(StringUtil.Join(" ->\r\n\t", list));
            errors.Add(new ErrorMessage(builder.ToString(), new ResourceOrigin(nodeID), Severity.Error));
        }
    }
}
