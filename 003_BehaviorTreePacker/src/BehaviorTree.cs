/*
 * Defines the in-memory behavior-tree model that the parser fills in: condition scopes, sequences,
 * match leaves and numbered variables. It also defines a packer that expands INCLUDE lines before
 * writing the source out as a resource. ConditionScope.Linkify turns each scope's nested Behaviors
 * list into first-child/next-sibling links. FindOrAddContextual and FindOrAddSceneReference give
 * each distinct name a stable index, and CompiledTree uses those indices to list scene-reference
 * names. BehaviorTreePacker reads a source resource line by line and replaces each INCLUDE line
 * with the body of the named packed resource. It writes a header plus the ASCII text and registers
 * the included resources as dependencies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;
using RENNOTIX;
using RENNOTIX.Tools.Exchange;

namespace BehaviorTreePacker
{
    public class BehaviorTree
    {
        public int Errors;

        #region Grammar Definition

        /// <summary>
        /// Each member is a separate bit, so modifiers combine with bitwise OR; for example Not |
        /// Weak is 5.
        /// </summary>
        public enum ConditionModifier
        {
            Not = 1 << 0,
            Abort = 1 << 1,
            Weak = 1 << 2
        };

        #region Classes

        [Serializable]
        [G2Type("ZCompiledBehaviorTree")]
        public class CompiledBehaviorTree
        {
            public ConditionScope Root;

            [RENNOTIX.Tools.Exchange.BinarySerializer.NeedRebase]
            public uint End;

            /// <summary>
            /// Position i holds the name whose scene-reference Variable has Index i.
            /// </summary>
            public List<String> SceneReferenceNames;
        }

        [Serializable]
        [G2Type("ZBehaviorTreeVariable")]
        public class Variable
        {
            /// <summary>
            /// 0xffffffff is none of the types assigned in this class (0, 1, 2), so an unassigned
            /// variable can be told apart.
            /// </summary>
            public Variable()
            {
                Type = 0xffffffff;
            }
            public void Dump(TextWriter w, string prefix)
            {
                // Scene references (Type 0) print '@' and every other type prints '$', followed by
                // the index; scene reference 3 prints "@3".
                w.WriteLine(prefix + ((Type == 0) ? '@' : '$') + Index);
            }
            public uint Type;
            public uint Index;
        };

        public class Invocation
        {
            public Invocation(String name, IList<object> args)
            {
                Name = name;
                // A null argument list becomes an empty array, so DumpArguments can iterate
                // without a null check.
                Arguments = (args == null) ? new object[0] : args;
            }

            public void DumpArguments(TextWriter w, string prefix)
            {
                foreach (object arg in Arguments)
                {
                    if (arg is Variable)
                    {
                        var var = (Variable) arg;
                        var.Dump(w, prefix);
                    }
                    else
                    {
                        w.WriteLine(prefix + arg.ToString());
                    }
                }
            }

            public String Name;
            public IList<object> Arguments;
            /// <summary>
            /// Line and CharOffset are not set by the constructor; callers fill them in after
            /// construction.
            /// </summary>
            public int Line;
            public int CharOffset;
        }

        [Serializable]
        public class Condition
        {
        }

        /// <summary>
        /// Every field here carries IgnoreField, so the only state that reaches the compiled tree
        /// is the reference from ConditionScope.Conditions.
        /// </summary>
        [Serializable]
        public class ConditionInfo
        {
            [RENNOTIX.Tools.Exchange.BinarySerializer.IgnoreField]
            public object Condition;

            [RENNOTIX.Tools.Exchange.BinarySerializer.IgnoreField]
            public ResourceID SourceFile;

            [RENNOTIX.Tools.Exchange.BinarySerializer.IgnoreField]
            public int Line;

            [RENNOTIX.Tools.Exchange.BinarySerializer.IgnoreField]
            public int CharOffset;

            [RENNOTIX.Tools.Exchange.BinarySerializer.IgnoreField]
            public int TextLength;
        }

        [Serializable]
        [G2Type("SConditionScope")]
        public class ConditionScope
        {
            /// <summary>
            /// BehaviorType distinguishes node kinds: 0 for a scope, 2 for Match, 3 for Sequence.
            /// </summary>
            public ConditionScope()
            {
                BehaviorType = 0;
            }

            /// <summary>
            /// Builds first-child/next-sibling links from Behaviors. Child is the first entry, and
            /// each nested scope or Match gets the next entry as its Sibling. The last entry
            /// instead gets this scope's own sibling. For example, Behaviors [A, B, C] under a
            /// scope with sibling S give Child = A, A→B, B→C, C→S. Sequence entries get no link,
            /// and an empty list leaves Child null.
            /// </summary>
            internal void Linkify(object sibling)
            {
                // Seen makes the assertion fire if the same scope is reached and linked twice.
                G2Debug.Assert(!Seen);
                Seen = true;
                Sibling = sibling;
                if (Behaviors.Count == 0)
                {
                    return;
                }
                object[] behs = Behaviors.ToArray();
                Child = behs[0];

                for (int i = 0; i < behs.Length; ++i)
                {
                    if (behs[i] is ConditionScope)
                    {
                        var selector = (ConditionScope)behs[i];
                        if (i < behs.Length - 1)
                            selector.Linkify(behs[i + 1]);
                        else
                            selector.Linkify(sibling);
                    }

                    if (behs[i] is Match)
                    {
                        var leaf = (Match)behs[i];
                        if (i < behs.Length - 1)
                            leaf.Sibling = behs[i + 1];
                        else
                            leaf.Sibling = sibling;
                    }
                }
            }

            /// <summary>
            /// Conditions and the Child/Sibling links are serialized, while Behaviors is ignored.
            /// The tree must therefore be linked before serialization to be reachable.
            /// </summary>
            public List<ConditionInfo> Conditions = new List<ConditionInfo>();

            [RENNOTIX.Tools.Exchange.BinarySerializer.IgnoreField]
            public List<object> Behaviors = new List<object>();

            public uint BehaviorType;

            public object Child;

            public object Sibling;

            [RENNOTIX.Tools.Exchange.BinarySerializer.IgnoreField]
            public bool Seen;
        }

        [Serializable]
        [G2Type("SBehaviorSequence")]
        public class Sequence
        {
            public Sequence()
            {
                BehaviorType = 3;
            }
            public List<object> Behaviors = new List<object>();

            /// <summary>
            /// Set only by the constructor to 3, the Sequence node kind.
            /// </summary>
            private uint BehaviorType;
        }

        [Serializable]
        [G2Type("SBehaviorMatch")]
        public class Match
        {
            public Match()
            {
                BehaviorType = 2;
            }
            public object Sibling;
            public String Name;

            private uint BehaviorType;
        }

        #endregion

        #endregion

        public ConditionScope Root = new ConditionScope();

        /// <summary>
        /// Builds a new object on every read. Names are ordered by their assigned Index: "a" added
        /// before "b" yields ["a", "b"].
        /// </summary>
        public CompiledBehaviorTree CompiledTree
        {
            get
            {
                return new CompiledBehaviorTree
                {
                    Root = this.Root,
                    SceneReferenceNames = (from pair in sceneReferences.ToArray() orderby pair.Value.Index select pair.Key).ToList()
                };
            }
        }

        /// <summary>
        /// Keyed by source name and shared by contextual (Type 1) and dynamic (Type 2) variables,
        /// so a name resolves to one kind only.
        /// </summary>
        Dictionary<string, Variable> contextualsAndDynamics = new Dictionary<string, Variable>();
        Dictionary<string, Variable> sceneReferences = new Dictionary<string, Variable>();
        /// <summary>
        /// Counts only Type 1 variables and supplies the next contextual index.
        /// </summary>
        uint numContextuals;
        public int RoleIndex;

        /// <summary>
        /// Repeated names return the same Variable. If the enum has an item "DV_" + name, the
        /// variable is dynamic (Type 2) and its index is that enum value. Otherwise it is
        /// contextual (Type 1) and takes the next counter value, so the first two such names get 0
        /// and 1.
        /// </summary>
        public Variable FindOrAddContextual(string name, AIBehaviorTreeAntlrParser parser)
        {
            Variable found;
            if (contextualsAndDynamics.TryGetValue(name, out found))
                return found;

            found = new Variable();

            var dvTypeEnum = BehaviorTreeParser.Instance.GetCachedHitman5Type("EDynamicVariableType", this) as EnumType;
            if (dvTypeEnum == null)
                parser.Error("The enum 'EDynamicVariableType' is not defined, or is not an enum.");

            string varName = "DV_" + name;
            if (dvTypeEnum.ItemNames.Contains(varName))
            {
                found.Type = 2;
                // The byte cast keeps only the low 8 bits, so an enum value of 256 becomes index
                // 0.
                found.Index = (byte)dvTypeEnum.ValueForName(varName);
            }
            else
            {
                found.Type = 1;
                found.Index = (byte)numContextuals++;
            }

            contextualsAndDynamics.Add(name, found);
            return found;
        }

        /// <summary>
        /// Scene references are numbered in first-use order: the third distinct name gets Index 2,
        /// the count before it was added.
        /// </summary>
        public Variable FindOrAddSceneReference(string name)
        {
            Variable found;
            if (sceneReferences.TryGetValue(name, out found))
                return found;

            found = new Variable();
            found.Type = 0;
            found.Index = (byte)sceneReferences.Count;

            sceneReferences.Add(name, found);
            return found;
        }

        public PropertyInfoHelper propertyInfoHelper;

        public Set<ResourceID> resourceDependencies = new Set<ResourceID>();

        public BehaviorTree()
        {
            // The helper is given the same set object that resourceDependencies holds.
            propertyInfoHelper = new PropertyInfoHelper(resourceDependencies);
        }
    }

    [Serializable]
    public class SerializedBehaviorTreeContainer
    {
        public byte[] SerializedBehaviorTree;
        public BehaviorTreeMap Map;
    }

    [Serializable]
    public class BehaviorTreeMap
    {
        public List<ResourceID> SourceFiles = new List<ResourceID>();
        public List<BehaviorTreeMapEntry> Entries = new List<BehaviorTreeMapEntry>();
    }

    public class BehaviorTreePacker : IResourcePacker
    {
        /// <summary>
        /// Lowercases both IDs. Option "t" is required as the platform, because the indexer throws
        /// if it is absent and that lookup is outside the try. Output is little-endian unless a
        /// "bigendian" key is present.
        /// </summary>
        public bool PackResource(IResourcePackerContext context, ResourceID source, ResourceID target, Dictionary<string, string> options)
        {
            source = new ResourceID(source.ToString().ToLowerInvariant());
            target = new ResourceID(target.ToString().ToLowerInvariant());
            
            string platform = options["t"];
            bool littleEndian = !options.ContainsKey("bigendian");

            var header = new ResourceHeader("AIBT", platform);
            var dependencies = new List<ResourceID>();

            var builder = new StringBuilder();

            try
            {
                using (var sourceStream = ResourceDatabase.Instance.LoadResource(source))
                {
                    if (sourceStream == null)
                    {
                        context.ReportError(string.Format("Failed to load input resource '{0}'.", source));
                        return false;
                    }

                    var reader = new StreamReader(sourceStream);
                    // Every line, whether copied or replaced by an included body, is followed by
                    // '\n'. A line with an INCLUDE is replaced entirely, including any text around
                    // the directive.
                    while (!reader.EndOfStream)
                    {
                        string line = reader.ReadLine();
                        var matches = include_regex.Matches(line);
                        if (matches.Count > 0)
                        {
                            var include = new ResourceID(matches[0].Groups[1].ToString());
                            // The included packed resource for this platform is recorded as a
                            // dependency before it is loaded.
                            var includedAIBT = include.CreateDerivedResourceID("aibt", "", platform);
                            dependencies.Add(includedAIBT);

                            using (var inc = ResourceDatabase.Instance.LoadResource(includedAIBT))
                            {
                                // The header is read off the included stream first; the remaining
                                // text is then appended.
                                var includedHeader = new ResourceHeader(inc, littleEndian);
                                G2Debug.Assert(includedHeader.Type == "AIBT");

                                var incReader = new StreamReader(inc);
                                builder.Append(incReader.ReadToEnd());
                            }
                        }
                        else
                        {
                            builder.Append(line);
                        }

                        builder.Append('\n');
                    }
                }

                var fullSource = builder.ToString();

                // DataSize is the encoded byte count, written in the header ahead of the bytes.
                var bytes = Encoding.ASCII.GetBytes(fullSource);
                header.DataSize = bytes.Length;

                using (var outstream = ResourceDatabase.Instance.CreateResource(target))
                {
                    header.WriteToStream(outstream, littleEndian);
                    outstream.Write(bytes, 0, bytes.Length);
                    outstream.Flush();
                }

                // Dependencies are registered only after the target has been written.
                ResourceDatabase.Instance.RegisterDynamicDependencies(dependencies);
            }
            catch (Exception e)
            {
                context.ReportError("An exception was thrown: " + e.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Group 1 captures the text between the quotes of INCLUDE("...") or INCLUDE('...'). Only
        /// the first match on a line is used.
        /// </summary>
        private static System.Text.RegularExpressions.Regex include_regex = new System.Text.RegularExpressions.Regex("INCLUDE\\([\"|'](.+)[\"|']\\)");
    }
}
