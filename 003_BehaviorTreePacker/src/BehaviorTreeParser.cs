/*
 * Collects entity references and input-pin conditions from behavior-tree source text, parses tree
 * resources with an ANTLR-generated lexer and parser, and turns behavior and condition invocations
 * into objects of CLR types built at runtime from module type info. Parse calls ParseInTree, which
 * records the resource as a dependency and runs the generated parser with the tree attached.
 * ResolveBehavior, ResolveCondition and ResolveEnumValue take that parser as an argument and
 * report problems through its Error method. They share the singleton's state: the loaded type-info
 * cache, the concrete-type cache and dynamic module, the Missing* sets, and Source, which is
 * swapped for the length of each ParseInTree call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Antlr.Runtime;
using RENNOTIX;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.TypeSystem;
using System.Reflection;
using System.Reflection.Emit;

namespace BehaviorTreePacker
{
    class BehaviorTreeParser
    {
        /*
         * Parser stuff
         */
        public IResourcePackerContext Context;
        private ResourceID Source;
        private AssemblyBuilder assemblyBuilder;
        private ModuleBuilder moduleBuilder;

        /// <summary>
        /// Each regex captures, in group 1, the word after a sigil: '$' marks a single entity
        /// reference, '%' a list reference and '?' an input-pin condition, so "$Target" yields
        /// "Target".
        /// </summary>
        private static Regex reference_regex = new Regex(@"\$([\w\d]+)");
        private static Regex list_regex = new Regex(@"\%([\w\d]+)");
        private static Regex condition_regex = new Regex(@"\?([\w\d]+)");

        /// <summary>
        /// Reads the whole stream line by line and applies all three regexes to each line. Matches
        /// go into sets first and are copied into the result lists at the end. For example, the
        /// line "$a %a ?a" yields a non-list reference "a", a list reference "a" and a condition
        /// "a".
        /// </summary>
        public static BehaviorTreeInfo CreateInfo(StreamReader reader)
        {
            BehaviorTreeInfo result = new BehaviorTreeInfo();
            result.m_references = new List<BehaviorTreeEntityReference>();
            result.m_inputPinConditions = new List<BehaviorTreeInputPinCondition>();
            Set<BehaviorTreeEntityReference> references = new Set<BehaviorTreeEntityReference>();
            Set<BehaviorTreeInputPinCondition> conditions = new Set<BehaviorTreeInputPinCondition>();

            string sLine;
            while ((sLine = reader.ReadLine()) != null)
            {
                foreach (Match match in reference_regex.Matches(sLine))
                {
                    BehaviorTreeEntityReference reference = new BehaviorTreeEntityReference();
                    // m_bList is the only field that separates a '$' reference from a '%'
                    // reference of the same name.
                    reference.m_bList = false;
                    reference.m_sName = match.Groups[1].ToString();
                    references.Add(reference);
                }

                foreach (Match match in list_regex.Matches(sLine))
                {
                    BehaviorTreeEntityReference reference = new BehaviorTreeEntityReference();
                    reference.m_bList = true;
                    reference.m_sName = match.Groups[1].ToString();
                    references.Add(reference);
                }

                foreach (Match match in condition_regex.Matches(sLine))
                {
                    BehaviorTreeInputPinCondition condition = new BehaviorTreeInputPinCondition();
                    condition.m_sName = match.Groups[1].ToString();
                    conditions.Add(condition);
                }
            }

            foreach (BehaviorTreeEntityReference reference in references)
            {
                result.m_references.Add(reference);
            }

            foreach (BehaviorTreeInputPinCondition condition in conditions)
            {
                result.m_inputPinConditions.Add(condition);
            }

            return result;
        }

        /// <summary>
        /// Created on first read of Instance, so every caller shares the same dynamic module and
        /// caches.
        /// </summary>
        private static BehaviorTreeParser instance = null;

        /// <summary>
        /// Holds only type info that loaded successfully; a name that failed to load is looked up
        /// in the resource database again on each request.
        /// </summary>
        Dictionary<string, DynamicType> cachedTypes = new Dictionary<string, DynamicType>();

        /// <summary>
        /// Missing*Definitions hold guessed struct source text from GuessStructDefinition;
        /// Missing*Types hold enum entry names such as "BT_Walk" that the compiled-type enums lack.
        /// </summary>
        public Set<string> MissingBehaviorTypes = new Set<string>();
        public Set<string> MissingBehaviorDefinitions = new Set<string>();

        public Set<string> MissingConditionTypes = new Set<string>();
        public Set<string> MissingConditionDefinitions = new Set<string>();

        private BehaviorTreeParser()
        {
            // RunAndSave lets the generated types be used right away. The module hosts every type
            // GetConcreteTypeFor defines, and typesCache keeps a name from being defined twice in
            // it.
            this.assemblyBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("RuntimeGeneratedTypes"), AssemblyBuilderAccess.RunAndSave);
            this.moduleBuilder = assemblyBuilder.DefineDynamicModule("RuntimeGeneratedTypesSingleModule");
        }

        public static BehaviorTreeParser Instance
        {
            get
            {
                  if (instance == null)
                  {
                    instance = new BehaviorTreeParser();
                  }
                  return instance;
            }
        }

        /// <summary>
        /// Root is null when the resource cannot be loaded, and Linkify is then skipped; otherwise
        /// linking starts from the root with a null parent.
        /// </summary>
        public BehaviorTree Parse(ResourceID source)
        {
            BehaviorTree tree = new BehaviorTree();
            tree.Root = ParseInTree(source, tree);

            if (tree.Root != null)
                tree.Root.Linkify(null);
            return tree;
        }

        public BehaviorTree.ConditionScope ParseInTree(ResourceID source, BehaviorTree tree)
        {
            using (Stream stream = Singleton<ResourceDatabase>.Instance.LoadResource(source, 100))
            {
                if (stream == null)
                {
                    Context.ReportError(String.Format("Failed to load input resource '{0}'.", source));
                    return null;
                }

                // The dependency is added before parsing, so it is recorded even when parsing
                // later fails.
                tree.resourceDependencies.Add(source);
                // The outer Source is saved here and restored in finally, so a reentrant
                // ParseInTree call leaves the outer file current again; ResolveCondition reads
                // Source for ConditionInfo.SourceFile.
                ResourceID previousSource = this.Source;
                this.Source = source;

                int errors = 0;

                try
                {
                    BehaviorTree.ConditionScope rootScope;

                    AIBehaviorTreeAntlrLexer lex = new AIBehaviorTreeAntlrLexer(new ANTLRInputStream(stream));
                    CommonTokenStream tokens = new CommonTokenStream(lex);
                    AIBehaviorTreeAntlrParser parser = new AIBehaviorTreeAntlrParser(tokens);

                    parser.SourceName = this.Source.DisplayName;
                    parser.Tree = tree;

                    rootScope = parser.root();
                    // Syntax errors that ANTLR recovered from do not throw; they are counted here,
                    // the root scope is still returned, and finally prints the summary.
                    errors = parser.NumberOfSyntaxErrors;

                    return rootScope;
                }
                catch (RecognitionException e)
                {
                    // A recognition failure is counted both in the tree and locally, and the
                    // exception is rethrown; finally still runs, so the summary includes this
                    // error and Source is restored.
                    Console.Error.WriteLine(e.StackTrace);

                    tree.Errors++;
                    errors++;

                    throw;
                }
                finally
                {
                    // Argument {2} is the plural suffix: one error prints "1 error while parsing",
                    // three print "3 errors".
                    if (errors > 0)
                        Console.Error.WriteLine("  ==>  {0} error{2} while parsing '{1}'.",
                            errors, this.Source.DisplayName, errors == 1 ? "" : "s");

                    this.Source = previousSource;
                }
            }
        }

        /// <summary>
        /// Returns cached type info when present; otherwise it builds a resource ID with the type
        /// name placed before the ".class].pc_typeinfo" suffix and loads it. The tree gains the
        /// dependency and the cache gains the type only on a successful load; a failed load returns
        /// null.
        /// </summary>
        public DynamicType GetCachedHitman5Type(string typeName, BehaviorTree tree)
        {
            DynamicType type;
            if (cachedTypes.TryGetValue(typeName, out type))
                return type;

            ResourceID moduleResID = new ResourceID("[modules:/hitman5.moduleinfo?" + typeName + ".class].pc_typeinfo");
            Stream typeStream = Singleton<ResourceDatabase>.Instance.LoadResource(moduleResID, 100);

            if (typeStream != null)
            {
                tree.resourceDependencies.Add(moduleResID);

                using (typeStream)
                {
                    type = DynamicType.LoadTypeInfo(typeStream);
                    cachedTypes[typeName] = type;
                }
                return type;
            }
            return null;
        }

        /// <summary>
        /// Checks that the enum exists, is tagged for full parsing and has the entry, reporting
        /// each failure through the parser. It then creates an instance of the concrete type; for a
        /// generated enum type this carries one public uint field "value", which is set to the
        /// entry's numeric value.
        /// </summary>
        public object ResolveEnumValue(string typeName, string entryName, AIBehaviorTreeAntlrParser parser)
        {
            var enumType = GetCachedHitman5Type(typeName, parser.Tree) as EnumType;

            if (enumType == null)
                parser.Error("The enum type '{0}' is not defined in the Hitman 5 module.", typeName);

            if (!enumType.IsTaggedForFullParsing)
                parser.Error("The enum type '{0}' is not tagger for full parsing using 'PARSE'. Unable to index '{1}'.", typeName, entryName);

            if (!enumType.ItemNames.Contains(entryName))
                parser.Error("The enum type '{0}' does not contain an entry named '{1}'.", typeName, entryName);

            var saveType = GetConcreteTypeFor(enumType, null, parser.Tree.propertyInfoHelper);
            object result = Activator.CreateInstance(saveType);

            FieldInfo value = saveType.GetField("value");

            value.SetValue(result, enumType.ValueForName(entryName));

            return result;
        }

        /*
         * Returns a guessed struct definition for a type that's missing from the module.
         */
        string GuessStructDefinition(string name, string baseName, IEnumerable<object> members, string extra)
        {
            // Produces C-style struct source text: a header naming the base, one member per
            // argument named a0, a1 and so on in argument order, an optional extra line, then
            // "};".
            string cs = "struct " + name + " : " + baseName + "\n{\n";

            // The lambda captures counter and increments it once per member; ToArray runs the
            // Select right away, so the names are numbered in argument order.
            uint counter = 0;
            Func<object, string> argGetDecl = x => {
                string typeName = TypeManager.Instance.GetTypeName(x.GetType());

                // When TypeManager has no name for an argument's runtime type, typesCache is
                // searched in reverse, so an object of a generated type is declared under its
                // module type name.
                if (typeName == "unknown")
                { // try to resolve the type as one of ours
                    foreach (var kvp in typesCache)
                    {
                        if (kvp.Value == x.GetType())
                        {
                            typeName = kvp.Key;
                            break;
                        }
                    }
                }

                string decl = typeName + " a" + counter + ";";

                counter += 1;
                return decl;
            };
            Func<object, string> argDecl = x => "\t" + argGetDecl(x) + "\n";
            string[] memberDecls = members.Select(argDecl).ToArray();

            cs += string.Join("", memberDecls);

            if (extra != null)
                cs += "\t" + extra + "\n";

            cs += "};";
            return cs;
        }

        public object ResolveBehavior(BehaviorTree.Invocation invocation, AIBehaviorTreeAntlrParser parser)
        {
            // Invocation "Walk" maps to struct "SBehavior_Walk" and to entry "BT_Walk" of
            // ECompiledBehaviorType.
            string structName = "SBehavior_" + invocation.Name;
            var structType = GetCachedHitman5Type(structName, parser.Tree) as StructureType;

            if (structType == null) { 
                // The guessed definition, with a stub Initialize method, is recorded before the
                // error is reported so it can be gathered for the missing-definitions output.
                MissingBehaviorDefinitions.Add(GuessStructDefinition(structName, "SBehaviorBase", invocation.Arguments,
                    "ZActiveBehavior* Initialize(const SBehaviorTreeContext& context) { ZBREAK(); return NULL; /* STUB */}"));
                parser.Error("The struct type '{0}' is not defined in the Hitman 5 module.", structName);
            }
            var behaviorEnum = GetCachedHitman5Type("ECompiledBehaviorType", parser.Tree) as EnumType;

            if (behaviorEnum == null)
                parser.Error("The enum type 'ECompiledBehaviorType' is not defined in the Hitman 5 module, but is necessary to serialize behaviors.");
            string entryName = "BT_" + invocation.Name;

            if (!behaviorEnum.ItemNames.Contains(entryName))
            {
                MissingBehaviorTypes.Add(entryName);
                parser.Error("The entry '{0}' was not found in the enum 'ECompiledBehaviorType'. Behavior cannot be serialized.", entryName);
            }

            var saveType = GetConcreteTypeFor(structType, null, parser.Tree.propertyInfoHelper);
            object result = Activator.CreateInstance(saveType);

            // Arguments are assigned first. The "Type" field is not among the struct's member
            // names, so AssignValuesOrDefaults skips it without using up an argument, and it is
            // set here to the enum entry's numeric value.
            AssignValuesOrDefaults(result, structType, saveType, invocation.Arguments, parser);

            FieldInfo Type = saveType.GetField("Type");
            Type.SetValue(result, behaviorEnum.ValueForName(entryName));

            return result;
        }

        /// <summary>
        /// Follows the same steps as ResolveBehavior using "SCondition_" and "CT_". The concrete
        /// type derives from BehaviorTree.Condition, so the cast succeeds for generated types. The
        /// "Modifiers" and "AssignTo" fields exist because GetConcreteTypeFor adds them to any
        /// struct whose name starts with "SCondition_".
        /// </summary>
        public BehaviorTree.ConditionInfo ResolveCondition(BehaviorTree.Invocation invocation, uint conditionModifiers, BehaviorTree.Variable contextual, AIBehaviorTreeAntlrParser parser)
        {            
            string structName = "SCondition_" + invocation.Name;
            var structType = GetCachedHitman5Type(structName, parser.Tree) as StructureType;

            if (structType == null)
            {
                MissingConditionDefinitions.Add(GuessStructDefinition(structName, "SConditionBase", invocation.Arguments,
                    "bool Eval(SBehaviorTreeContext& context) { ZBREAK(); return false; /* STUB */ }"));
                parser.Error("The struct type '{0}' is not defined in the Hitman 5 module.", structName);
            }
            var conditionEnum = GetCachedHitman5Type("ECompiledConditionType", parser.Tree) as EnumType;

            if (conditionEnum == null)
                parser.Error("The enum type 'ECompiledConditionType' is not defined in the Hitman 5 module, but is necessary to serialize conditions.");
            string entryName = "CT_" + invocation.Name;

            if (!conditionEnum.ItemNames.Contains(entryName))
            {
                MissingConditionTypes.Add(entryName);
                parser.Error("The entry '{0}' was not found in the enum 'ECompiledConditionType'. Condition cannot be serialized.", entryName);
            }

            var saveType = GetConcreteTypeFor(structType, typeof(BehaviorTree.Condition), parser.Tree.propertyInfoHelper);
            var result = Activator.CreateInstance(saveType) as BehaviorTree.Condition;

            AssignValuesOrDefaults(result, structType, saveType, invocation.Arguments, parser);

            FieldInfo Type = saveType.GetField("Type");
            Type.SetValue(result, conditionEnum.ValueForName(entryName));

            FieldInfo Modifiers = saveType.GetField("Modifiers");
            Modifiers.SetValue(result, conditionModifiers);

            FieldInfo AssignTo = saveType.GetField("AssignTo");
            // A missing contextual variable is stored as a new, empty Variable.
            AssignTo.SetValue(result, contextual ?? new BehaviorTree.Variable());

            // Source is the file that ParseInTree is currently parsing; Line, CharOffset and
            // TextLength mark where the invocation name appears in it.
            return new BehaviorTree.ConditionInfo
            {
                Condition = result,
                SourceFile = Source,
                Line = invocation.Line,
                CharOffset = invocation.CharOffset,
                TextLength = invocation.Name.Length
            };
        }

        /// <summary>
        /// Walks the concrete type's fields and assigns arguments positionally, only to fields that
        /// are struct members. Extra fields such as Type, Modifiers and AssignTo are skipped
        /// without using an argument. A missing or null argument falls back to the member's DEFAULT
        /// attribute, and enum defaults go through ResolveEnumValue.
        /// </summary>
        private void AssignValuesOrDefaults(object result, StructureType structType, Type concreteType, IList<object> arguments, AIBehaviorTreeAntlrParser parser)
        {
            var fields = concreteType.GetFields();

            if (arguments.Count > fields.Length)
                parser.Error("Too many arguments for {0}; expected {1}, got {2}.", structType.Name, fields.Length, arguments.Count);

            int argument = 0;

            foreach (var field in fields)
            {
                if (structType.MemberNames.Contains(field.Name))
                {
                    var propertyInfo = structType.GetMemberPropertyInfo(field.Name);
                    object value = null;

                    if (argument >= arguments.Count || arguments[argument] == null)
                    {
                        // For example, a float member with DEFAULT "1" and no argument gets
                        // FromString("1"); a member without DEFAULT is reported as mandatory.
                        if (propertyInfo.Attributes.TryGetValue("DEFAULT", out string defaultValue))
                        {
                            DynamicType pDataType = parser.Tree.propertyInfoHelper.GetDataDynamicType(propertyInfo);

                            if (pDataType is EnumType)
                                value = ResolveEnumValue(pDataType.Name, defaultValue, parser);
                            else
                                value = pDataType.FromString(defaultValue);

                        }

                        if (value == null)
                            parser.Error("Parameter {0} ({1}::{2}) is mandatory, but no argument was provided.", argument + 1, structType.Name, propertyInfo.Name);
                    }
                    else value = arguments[argument];

                    if (value != null)
                    {
                        var valueType = GetConcreteTypeFor(parser.Tree.propertyInfoHelper.GetDataDynamicType(propertyInfo), null, parser.Tree.propertyInfoHelper);

                        // Numeric arguments may arrive as float; integer fields take them
                        // truncated, so 3.7f becomes 3.
                        if (valueType == typeof(int) && value.GetType() == typeof(float))
                            value = (int)(float)value;

                        if (valueType == typeof(uint) && value.GetType() == typeof(float))
                            value = (uint)(float)value;

                        // After that conversion the argument's runtime type must match the field's
                        // concrete type exactly.
                        if (valueType != value.GetType())
                            parser.Error("Parameter {0} ({1}::{2}) expects argument of type '{3}', but argument of type '{4}' was provided.", argument + 1, structType.Name, propertyInfo.Name, valueType.Name, value.GetType().Name);

                        field.SetValue(result, value);
                    }

                    // The index advances for every member field, whether it was filled from an
                    // argument, filled from a default, or left unset.
                    argument += 1;
                }
            }
        }

        /// <summary>
        /// Maps a module type name to its CLR type, whether registered with TypeManager or
        /// generated here; GuessStructDefinition also searches it in reverse.
        /// </summary>
        private Dictionary<string, Type> typesCache = new Dictionary<string, Type>();

        public Type GetConcreteTypeFor(DynamicType dynType, Type baseType, PropertyInfoHelper propertyInfoHelper)
        {
            // Built-in types map straight to their CLR type and are never cached.
            if (dynType is BuiltinType)
                return dynType.CLRType;

            Type result;

            // The lock is held while nested struct types are built; the recursive call runs on the
            // same thread and can take the lock again.
            lock (typesCache)
            {
                if (!typesCache.TryGetValue(dynType.Name, out result))
                {
                    // A type already registered with TypeManager is used in preference to
                    // generating one.
                    result = TypeManager.Instance.GetTypeInfo(dynType.Name)?.Type;

                    if (result == null)
                    {
                        // Generated types are public, sealed and serializable, and carry a
                        // G2TypeAttribute with the module type name.
                        TypeBuilder type = moduleBuilder.DefineType(dynType.Name, TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.Serializable);
                        type.SetCustomAttribute(new CustomAttributeBuilder(typeof(G2TypeAttribute).GetConstructor(new Type[] { typeof(string) }), new[] { dynType.Name }));

                        if (dynType is EnumType)
                        {
                            // An enum becomes a holder for one uint "value" field, which
                            // ResolveEnumValue sets.
                            type.DefineField("value", typeof(uint), FieldAttributes.Public);
                        }
                        else if (dynType is StructureType)
                        {
                            var structType = dynType as StructureType;

                            // baseType is passed only for conditions, giving the generated type
                            // BehaviorTree.Condition as its parent.
                            if (baseType != null)
                                type.SetParent(baseType);
                            type.DefineField("Type", typeof(uint), FieldAttributes.Public);

                            if (dynType.Name.StartsWith("SCondition_"))
                            {
                                type.DefineField("Modifiers", typeof(uint), FieldAttributes.Public);
                                type.DefineField("AssignTo", typeof(BehaviorTree.Variable), FieldAttributes.Public);
                            }

                            foreach (string field in structType.MemberNames)
                            {
                                var propertyInfo = structType.GetMemberPropertyInfo(field);

                                Type saveType = propertyInfoHelper.GetDataType(propertyInfo);

                                // SerializedValue means the helper has no concrete type for this
                                // member; the recursion builds and caches one before this outer
                                // type is finished.
                                if (saveType == typeof(SerializedValue))
                                {
                                    // unknown struct type, build a concrete type for it instead
                                    saveType = GetConcreteTypeFor(propertyInfoHelper.GetDataDynamicType(propertyInfo), null, propertyInfoHelper);
                                }

                                type.DefineField(field, saveType, FieldAttributes.Public);
                            }
                        }
                        else
                        {
                            throw new SerializationException(String.Format("unexpected DynamicType {0}", dynType));
                        }
                        // The type is finalized and added to the cache only after every field has
                        // been defined.
                        result = type.CreateType();
                    }
                    typesCache.Add(dynType.Name, result);
                }
            }

            return result;
        }
    }
}
