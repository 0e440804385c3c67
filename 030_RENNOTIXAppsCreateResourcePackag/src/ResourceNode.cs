namespace RENNOTIX.Apps.CreateResourcePackages
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization.Json;
    using System.Threading.Tasks;
    using System.Xml;

    using RENNOTIX.Tools.G2Utility;
    using RENNOTIX.Tools.Resource;

    using Console = System.Console;

    [DebuggerDisplay("{ResourceID}")]
    public class ResourceNode
    {
        /// <summary>
        /// A cache of ResourceNodes.
        /// </summary>
        /// <remarks>
        /// <para>Note that the client may remove resources from the database, but the nodes corresponding
        /// to these resources will use the original from the database. This allows graceful handling of
        /// missing resources, since the node is typically only needed to determine size information.</para>
        /// <para>Also, note that the cache caches Tasks, so all resources are asynchronously added to the
        /// cache.</para>
        /// </remarks>
        public static readonly ConcurrentDictionary<ResourceID, Task<ResourceNode>> NodeCache =
            new ConcurrentDictionary<ResourceID, Task<ResourceNode>>();

        /// <summary>
        /// Creates a ResourceNode from an XML read.
        /// </summary>
        /// <param name="reader">The XML reader.</param>
        /// <param name="nodeDictionary">A dictionary of ResourceIDs to ResourceNodes that have already
        /// been loaded.  Can be used to resolve references when loading ResourceNodes that point to
        /// other ResourceNodes.</param>
        /// <returns>The created ResourceNode.</returns>
        public static ResourceNode CreateFromXml(XmlReader reader, Dictionary<string, ResourceNode> nodeDictionary)
        {
            // The reader must be on the ResourceNode start element. Attributes are read first
            // because ReadStartElement moves past them.
            ResourceID rid = new ResourceID(reader.GetAttribute("ResourceID"));
            bool isBrick = bool.Parse(reader.GetAttribute("IsBrick"));
            long memoryUsage = long.Parse(reader.GetAttribute("MemoryUsage"));

            reader.MoveToContent();
            reader.ReadStartElement("ResourceNode");
            reader.MoveToContent();
            // References are '*'-terminated, so "A*B*" gives ["A", "B"]. RemoveEmptyEntries drops
            // the trailing empty entry, and an empty element gives an empty list.
            string[] installTimeStrings = reader.ReadElementContentAsString("InstallTimeReferences", "").Split(new[] { '*' }, StringSplitOptions.RemoveEmptyEntries);
            reader.MoveToContent();
            string[] nonInstallTimeStrings = reader.ReadElementContentAsString("NonInstallTimeReferences", "").Split(new[] { '*' }, StringSplitOptions.RemoveEmptyEntries);
            reader.MoveToContent();
            reader.ReadEndElement();
            // This leaves the reader on the next node, so the caller can read the following
            // ResourceNode directly.
            reader.MoveToContent();

            // Every referenced ID must already be in nodeDictionary under its string form, or the
            // lookup throws KeyNotFoundException, so referenced nodes must be read first.
            // IsSuccessful, ResourceHeader and SizeSum are not restored and keep their defaults.
            ResourceNode result = new ResourceNode
                                      {
                                          ResourceID = rid,
                                          IsBrick = isBrick,
                                          MemoryUsage = memoryUsage,
                                          InstallTimeReferences =
                                              installTimeStrings.Select(refString => nodeDictionary[refString])
                                              .ToList(),
                                          NonInstallTimeReferences =
                                              nonInstallTimeStrings.Select(refString => nodeDictionary[refString])
                                              .ToList()
                                      };
            return result;
        }

        /// <summary>Creates a ResourceNode from the given ResourceID.</summary>
        /// <param name="rid">The ResourceID to use.</param>
        /// <returns>A Task that will create a ResourceNode for the given ResourceID.</returns>
        public static async Task<ResourceNode> CreateAsync(ResourceID rid)
        {
            // The cache stores the Task rather than the node, so concurrent requests for the same
            // ID share one load. GetOrAdd may still call the factory more than once under a race,
            // but only one Task is kept and returned to every caller.
            ResourceNode result = await NodeCache.GetOrAdd(rid, CreateAsyncInternal).ConfigureAwait(false);
            return result;
        }

        private static async Task<ResourceNode> CreateAsyncInternal(ResourceID rid)
        {
            // HACK: give priority to load resource calls
            using (Stream stream = await ResourceDatabase.Instance.LoadResourceAsync(rid, 100).ConfigureAwait(false))
            {
                // A resource the database cannot supply gets a node with no header and size 0. The
                // header-less constructor branch drops the passed references and marks it
                // unsuccessful.
                if (stream == null)
                {
                    return new ResourceNode(rid, null, 0, new List<ResourceNode>());
                }

                try
                {
                    // This is the full stream length, taken before the header is parsed.
                    long size = stream.Length;
                    ResourceHeader header = new ResourceHeader(stream, true);
                    // Each referenced resource goes through CreateAsync, so it is loaded once
                    // through the shared cache and its node is reused by every referrer.
                    List<Task<ResourceNode>> refTasks =
                        header.GetReferencedResources().Select(CreateAsync).ToList();
                    ResourceNode[] refNodes = await Task.WhenAll(refTasks).ConfigureAwait(false);
                    return new ResourceNode(rid, header, size, refNodes.ToList());
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Failed to create ResourceNode {0} - error: {1}", rid.ToString(), ex);
                    // A failed load completes with null, and that null stays cached, so every
                    // later CreateAsync for this ID also yields null.
                    return null;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the ResourceNode class.
        /// </summary>
        public ResourceNode()
        {
        }

        /// <summary>
        /// Initializes a new instance of the ResourceNode class for a resource not in the database.
        /// </summary>
        /// <param name="rid">The resource's unique ID.</param>
        /// <param name="size">Size of the resource, in bytes.</param>
        /// <param name="references">Resources referenced by this resource.</param>
        public ResourceNode(ResourceID rid, long size, IList<ResourceNode> references)
        {
            // Everything passed in becomes a non-install-time reference. MemoryUsage stays 0 and
            // the node is never successful.
            this.ResourceID = rid;
            this.IsBrick = false;
            this.SizeSum = size;
            this.InstallTimeReferences = new List<ResourceNode>();
            this.NonInstallTimeReferences = new List<ResourceNode>(references);
            this.IsSuccessful = false;
        }

        /// <summary>
        /// Initializes a new instance of the ResourceNode class.
        /// </summary>
        /// <param name="rid">The resource's unique ID.</param>
        /// <param name="header">The resource's header.</param>
        /// <param name="size">Size of the resource, in bytes.</param>
        /// <param name="references">Resources referenced by this resource.</param>
        public ResourceNode(ResourceID rid, ResourceHeader header, long size, IList<ResourceNode> references)
        {
            this.ResourceID = rid;
            this.ResourceHeader = header;
            // A brick needs both a "brick" source extension and an "entitytype" platform-neutral
            // extension; either one alone is not enough.
            this.IsBrick = rid.SourceResourceID.Extension.Equals("brick", StringComparison.InvariantCultureIgnoreCase) &&
                          rid.PlatformNeutralExtension.Equals("entitytype", StringComparison.InvariantCultureIgnoreCase);
            if (this.ResourceHeader != null)
            {
                this.InstallTimeReferences =
                    references.Where(r => this.ResourceHeader.IsInstallTimeReference(r.ResourceID)).ToList();
                this.NonInstallTimeReferences =
                    references.Where(r => !this.ResourceHeader.IsInstallTimeReference(r.ResourceID)).ToList();
                // Only install-time references decide success; a failed non-install-time reference
                // leaves this node successful.
                this.IsSuccessful = this.ResourceHeader != null
                                    && this.InstallTimeReferences.All(n => n.IsSuccessful);

                // Replace all failed (size=0) dependencies with null resource ID
                this.MemoryUsage = size;
                this.SizeSum = size;
                // Every failed reference, install-time or not, has its ID replaced by
                // ResourceID.Empty in this node's header, but it stays in the reference lists and
                // in AllReferences. This must run after IsSuccessful is set.
                foreach (var nullDep in this.AllReferences.Where(r => !r.IsSuccessful))
                {
                    this.ResourceHeader.ReplaceReferencedResourceID(nullDep.ResourceID, ResourceID.Empty);
                }
            }
            else
            {
                this.InstallTimeReferences = new List<ResourceNode>();
                this.NonInstallTimeReferences = new List<ResourceNode>();
                this.IsSuccessful = false;
            }
        }

        /// <summary>
        /// Get the number of resources referenced by this ResourceNode.
        /// </summary>
        public int ReferenceCount
        {
            // Duplicate entries are counted each time they appear.
            get { return this.InstallTimeReferences.Count + this.NonInstallTimeReferences.Count; }
        }

        /// <summary>
        /// Gets the unique ID to this resource.
        /// </summary>
        public ResourceID ResourceID { get; private set; }

        /// <summary>
        /// Gets all the resources referenced by this ResourceNode.
        /// </summary>
        public IEnumerable<ResourceNode> AllReferences
        {
            get { return this.InstallTimeReferences.Concat(this.NonInstallTimeReferences); }
        }

        /// <summary>
        /// Gets the resources linked directly to this resource that need to be present when the resource is first used.
        /// </summary>
        public IReadOnlyList<ResourceNode> InstallTimeReferences { get; private set; }

        /// <summary>
        /// Gets the resources linked directly to this resource that need not be present when the resource is first used
        /// (only before the actual reference is needed).
        /// </summary>
        public IReadOnlyList<ResourceNode> NonInstallTimeReferences { get; private set; }

        /// <summary>
        /// Gets the resource's header.
        /// </summary>
        public ResourceHeader ResourceHeader { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the resource is an entity type.
        /// </summary>
        public bool IsBrick { get; private set; }

        /// <summary>
        /// Gets the amount of memory used by the resource.
        /// </summary>
        public long MemoryUsage { get; private set; }

        /// <summary>
        /// Gets the sum of the sizes of this resource and all resources referenced by this one.  Serves a similar purpose
        /// as MemoryUsage, but is often more useful.
        /// </summary>
        public long SizeSum { get; set; }

        /// <summary>
        /// Gets the total number of ResourceNodes referencing this one directly (AllReferences contains this (if not null)).
        /// </summary>
        public int ReferencesTo { get; set; }

        /// <summary>
        /// Gets a value indicating whether the resource was fully loaded & parsed without errors.
        /// </summary>
        public bool IsSuccessful { get; private set; }

        /// <summary>
        /// Creates a deep enumeration of all the ResourceNodes referenced, directly or indirectly, by this one.
        /// </summary>
        /// <returns>The references.</returns>
        public HashSet<ResourceNode> GetRecursiveReferences()
        {
            // The result includes this node itself. The set removes duplicates by ResourceID, so
            // shared references and cycles are visited once.
            var references = new HashSet<ResourceNode>();
            var nodesToParse = new Queue<ResourceNode>();
            nodesToParse.Enqueue(this);
            while (nodesToParse.Count > 0)
            {
                ResourceNode node = nodesToParse.Dequeue();
                if (references.Add(node))
                {
                    nodesToParse.EnqueueRange(node.AllReferences);
                }
            }

            return references;
        }

        /// <summary>Returns a hash code for this instance.</summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
        public override int GetHashCode()
        {
            // Equality and hashing use ResourceID alone, so two node instances for the same
            // resource count as one in sets and dictionaries.
            return this.ResourceID.GetHashCode();
        }

        /// <summary>
        /// Compares the provided ResourceNodes to determine whether they are equal.
        /// </summary>
        /// <param name="obj">The other ResourceNode to compare against.</param>
        /// <returns>True if they are equal, false if not.</returns>
        public override bool Equals(object obj)
        {
            ResourceNode node = obj as ResourceNode;
            return node != null && this.ResourceID.Equals(node.ResourceID);
        }

        /// <summary>
        /// Compares two ResourceNodes to determine whether they are equal.
        /// </summary>
        /// <param name="a">The first ResourceNode to compare.</param>
        /// <param name="b">The second ResourceNode to compare.</param>
        /// <returns>True if they are the same, false if they are not.</returns>
        public static bool operator ==(ResourceNode a, ResourceNode b)
        {
            // The casts to object make these null checks skip this operator and avoid infinite
            // recursion.
            if ((object)a == null)
            {
                return (object)b == null;
            }

            return a.Equals(b);
        }

        /// <summary>
        /// Compares two ResourceNodes to determine whether they are unequal.
        /// </summary>
        /// <param name="a">The first ResourceNode to compare.</param>
        /// <param name="b">The second ResourceNode to compare.</param>
        /// <returns>False if they are the same, true if they are not.</returns>
        public static bool operator !=(ResourceNode a, ResourceNode b)
        {
            return !(a == b);
        }

        /// <summary>Returns a String that represents the current Object.</summary>
        /// <returns>A String that represents the current Object.</returns>
        public override string ToString()
        {
            // ResourceID is null only on a node made by the parameterless constructor and not yet
            // filled in.
            return this.ResourceID != null ? this.ResourceID.ToString() : base.ToString();
        }

        /// <summary>
        /// Writes this instance as Xml.
        /// </summary>
        /// <param name="writer">The Xml writer.</param>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("ResourceNode");
            // This layout mirrors CreateFromXml. ResourceID.ToString must round-trip through the
            // ResourceID string constructor and must not contain '*'.
            writer.WriteAttributeString("ResourceID", this.ResourceID.ToString());
            // bool.ToString writes "True" or "False", which bool.Parse reads back.
            writer.WriteAttributeString("IsBrick", this.IsBrick.ToString());
            writer.WriteAttributeString(
                "MemoryUsage",
                this.MemoryUsage.ToString(CultureInfo.InvariantCulture));

            writer.WriteStartElement("InstallTimeReferences");
            foreach (ResourceNode refNode in this.InstallTimeReferences)
            {
                writer.WriteString(refNode.ResourceID.ToString());
                writer.WriteString("*");
            }

            writer.WriteEndElement();
            writer.WriteStartElement("NonInstallTimeReferences");
            foreach (ResourceNode refNode in this.NonInstallTimeReferences)
            {
                writer.WriteString(refNode.ResourceID.ToString());
                writer.WriteString("*");
            }

            writer.WriteEndElement();
            writer.WriteEndElement();
        }
    }
}
