/*
 * Describes modules as XML documents and indexes their types by name. ModuleInfoTypeCollection
 * reads a module's XML file, then the file of each dependency listed in it, through a static cache
 * that checks file write times. It hands every ModuleInfo to TypeCollection.Add, which keys each
 * class and enum by its lowercased name and gives it a derived resource ID. Plain names map
 * straight to stored IDs, while names with template arguments such as "list<foo>" get an ID
 * rebuilt from the base type's ID plus the IDs of the arguments. ClassInfo.Instantiate takes
 * argument resource IDs and builds a closed CLR generic type name for a class's editor type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.Moduleinfo
{
    /// <summary>
    /// Common base of ClassInfo and EnumInfo; TypeCollection lowercases Name to key both kinds in
    /// one dictionary, so a class and an enum cannot share a name even when they differ only in
    /// case.
    /// </summary>
    public abstract class TypeInfo
    {
        public abstract string Name { get; }
    }

    /// <summary>
    /// Root element of a module file. The list fields carry no array attributes, so XmlSerializer
    /// reads each from an element named after the field (dependencies, classes, enums,
    /// runtimeresourcedeclarations) holding items named by their XmlType: module, class, enum,
    /// resource.
    /// </summary>
    [Serializable]
    [XmlType(TypeName="moduleinfo")] 
    public class ModuleInfo
    {
        [XmlAttribute(AttributeName="name")]
        public string moduleName;

        /// <summary>
        /// ModuleInfoTypeCollection loads only the entries listed here by the root module;
        /// dependencies listed inside a dependency's own file are not loaded.
        /// </summary>
        public List<ModuleInfoDependency> dependencies = new List<ModuleInfoDependency>();

        public List<ClassInfo> classes = new List<ClassInfo>();
        public List<EnumInfo> enums = new List<EnumInfo>();
        public List<RuntimeResourceDeclaration> runtimeresourcedeclarations = new List<RuntimeResourceDeclaration>();
    }


    [Serializable]
    [XmlType(TypeName="module")]
    public class ModuleInfoDependency
    {
        /// <summary>
        /// Passed to new ResourceID(id) and used as the key of another module file to read.
        /// </summary>
        [XmlAttribute]
        public string id;
    }


    [Serializable]
    [XmlType(TypeName="baseclass")]
    public class BaseClass
    {
        [XmlAttribute]
        public string type;
    }


    [Serializable]
    [XmlType(TypeName="class")]
    public class ClassInfo : TypeInfo
    {
        [XmlAttribute]
        public string entity;
        [XmlAttribute]
        public string name;
        [XmlAttribute]
        public string editortype;
        [XmlAttribute]
        public string fullPropertyList;

        [XmlArray(ElementName="baseclasses")]
        public List<BaseClass> baseClasses;
        public List<PropertyInfo> properties;
        [XmlArray(ElementName="inputpins")]
        public List<PinInfo> inputPins;
        [XmlArray(ElementName="outputpins")]
        public List<PinInfo> outputPins;

        public override string Name { get { return name; } }

        /// <summary>
        /// Returns a shallow copy, so the lists stay shared with this instance and with the cached
        /// ModuleInfo; only editortype may be replaced. When editortype is set but Type.GetType
        /// cannot resolve it, it is taken as the open List name and closed over parameters. The
        /// result is null if any parameter does not load as a BuiltinType, and a parameter printing
        /// as "unknown" throws.
        /// </summary>
        public TypeInfo Instantiate(List<ResourceID> parameters, Set<ResourceID> loadedTypes)
        {
            // Clone classInfo
            ClassInfo instantiatedClassInfo = (ClassInfo)this.MemberwiseClone();

            // Type.GetType returns null rather than throwing for a name it cannot resolve, such as
            // a generic name without arity or arguments, which is what selects this branch.
            if (instantiatedClassInfo.editortype != null && Type.GetType(instantiatedClassInfo.editortype) == null)
            {
                // Sanity
                G2Debug.Assert(instantiatedClassInfo.editortype == "System.Collections.Generic.List");

                // Compute new editor type name
                string newEditorTypeName = GetGenericEditorTypeName(this.name, instantiatedClassInfo.editortype, parameters, loadedTypes);

                if (newEditorTypeName == null)
                {
                    return null;
                }

                instantiatedClassInfo.editortype = newEditorTypeName;
            }

            return instantiatedClassInfo;
        }

        /// <summary>
        /// Builds CLR syntax for a closed generic: the open name, a backtick and the argument
        /// count, then each argument's assembly-qualified name in its own brackets inside an outer
        /// pair. For one parameter that loads as int the result is
        /// System.Collections.Generic.List`1[[&lt;assembly-qualified name of System.Int32&gt;]].
        /// </summary>
        static string GetGenericEditorTypeName(string name, string genericEditorType, List<ResourceID> parameters, Set<ResourceID> loadedTypes)
        {
            StringBuilder sb = new StringBuilder(genericEditorType, 1024);

            sb.Append('`');
            sb.Append(parameters.Count.ToString());

            sb.Append('[');
            // Despite its name, first is false only before the first argument and turns true after
            // it, so ", " goes before every later argument.
            bool first = false;
            foreach (ResourceID gParam in parameters)
            {
                if (first)
                {
                    sb.Append(", ");
                }
                else
                {
                    first = true;
                }

                sb.Append('[');
                // "unknown" is the same text TypeCollection.CreateTemplateParameterResourceIDList
                // writes for an argument it could not resolve.
                if (gParam.ToString() == "unknown")
                {
                    throw new G2Exception(string.Format("Failed to instantiate {0} because it has an unknown template parameter.", name));
                }
                // Recorded before loading, so if this or a later parameter makes the method return
                // null, the parameters handled so far stay in loadedTypes.
                loadedTypes.Add(gParam);
                BuiltinType t = DynamicType.LoadTypeInfo(gParam) as BuiltinType;

                if (t == null)
                {
                    return null;
                }
                sb.Append(t.CLRType.AssemblyQualifiedName);
                sb.Append(']');
            }
            sb.Append(']');

            return sb.ToString();
        }
    }


    [Serializable]
    [XmlType(TypeName="pin")]
    public class PinInfo
    {
        [XmlAttribute]
        public string type;
        [XmlAttribute]
        public string name;
        [XmlAttribute]
        public string displayName;
        [XmlAttribute]
        public string helptext;
    }


    [Serializable]
    [XmlType(TypeName="resource")]
    public class RuntimeResourceDeclaration
    {
        [XmlAttribute]
        public string name;
        [XmlAttribute]
        public string id;
    }


    [Serializable]
    [XmlType(TypeName="enum")]
    public class EnumInfo : TypeInfo
    {
        [XmlAttribute]
        public string name;
        [XmlAttribute]
        public bool taggedForFullParsing;

        public List<Item> items;

        public override string Name { get { return name; } }

        [Serializable]
        [XmlType(TypeName = "item")]
        public class Item
        {
            [XmlAttribute]
            public string name;
            /// <summary>
            /// Typed uint, so a negative or non-numeric attribute makes deserialization of the
            /// whole module fail.
            /// </summary>
            [XmlAttribute]
            public uint value;
            [XmlAttribute]
            public string displayname;
        }
    }


    [Serializable]
    [XmlType(TypeName="property")]
    public class PropertyInfo
    {
        [XmlAttribute]
        public string Type;
        [XmlAttribute]
        public string Name;

        public List<PropertyAttribute> attributes;
    }


    [Serializable]
    [XmlType(TypeName="attribute")]
    public class PropertyAttribute
    {
        [XmlAttribute]
        public string Name;
        [XmlAttribute]
        public string Value;
    }


    /// <summary>
    /// Three dictionaries filled together by Add: collectedTypes and typeNameToResourceID share
    /// lowercased type names as keys, and moduleInfoName maps each added module's resource ID to
    /// its declared name. Every lookup lowercases its input first, so names match without regard to
    /// case.
    /// </summary>
    public class TypeCollection
    {
        
        private Dictionary<string, TypeInfo> collectedTypes = new Dictionary<string,TypeInfo>();
        private Dictionary<string, ResourceID> typeNameToResourceID = new Dictionary<string,ResourceID>();
        private Dictionary<ResourceID, string> moduleInfoName = new Dictionary<ResourceID, string>();

        public TypeInfo this[string typeName]
        {
            get
            {
                typeName = typeName.ToLower();
                TypeInfo ti;

                collectedTypes.TryGetValue(typeName, out ti);
                return ti;
            }
        }

        /// <summary>
        /// Maps a type's resource ID back to its TypeInfo by taking the root parameters,
        /// lowercasing and cutting at the last dot, so "Foo.class" becomes "foo". Root parameters
        /// without a dot give null, and derived IDs are ruled out by the assertion.
        /// </summary>
        public TypeInfo this[ResourceID resourceID]
        {
            get
            {
                G2Debug.Assert(!resourceID.IsDerived);

                string typeName = resourceID.RootParameters;
                typeName = typeName.ToLower();

                int lastDotIndex = typeName.LastIndexOf('.');

                if (lastDotIndex < 0)
                {
                    return null;
                }
                typeName = typeName.Substring(0, lastDotIndex);

                return this[typeName];
            }
        }

        /// <summary>
        /// For template names only the trimmed part before '&lt;' is checked, so
        /// "List&lt;Missing&gt;" counts as contained whenever "list" is registered; the arguments
        /// are never looked at.
        /// </summary>
        public bool ContainsType(string typeName)
        {
            typeName = typeName.ToLower();

            int templateParameterStartIndex = typeName.IndexOf('<');

            if (templateParameterStartIndex < 0)
            {
                return typeNameToResourceID.ContainsKey(typeName);
            }
            else
            {
                string baseTypeName = typeName.Substring(0, templateParameterStartIndex);
                baseTypeName = baseTypeName.Trim();

                return typeNameToResourceID.ContainsKey(baseTypeName);
            }
        }

        /// <summary>
        /// Returns null both when the name is not registered and when GetResourceID throws for any
        /// reason while building a template ID.
        /// </summary>
        public ResourceID FindResourceID(string typeName)
        {
            try
            {
                return GetResourceID(typeName);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// A plain name returns the ID stored by Add. A template name such as "List&lt;Foo&gt;"
        /// keeps the base ID's extension, steps back to its source ID, replaces the root parameters
        /// with the whole lowercased name plus ".class" ("list&lt;foo&gt;.class"), and derives a
        /// new ID whose parameters are the comma-separated IDs of the arguments.
        /// </summary>
        public ResourceID GetResourceID(string typeName)
        {
            typeName = typeName.ToLower();

            int templateParameterStartIndex = typeName.IndexOf('<');

            if (templateParameterStartIndex < 0)
            {
                ResourceID tResourceID;
                
                if (!typeNameToResourceID.TryGetValue(typeName, out tResourceID))
                {
                    return null;
                }
                return tResourceID;
            }
            else
            {
                string baseTypeName = typeName.Substring(0, templateParameterStartIndex);
                baseTypeName = baseTypeName.Trim();

                ResourceID baseResourceID;
                if (!typeNameToResourceID.TryGetValue(baseTypeName, out baseResourceID))
                {
                    return null;
                }

                string extension = baseResourceID.Extension;
                ResourceID newResID = baseResourceID.SourceResourceID;

                newResID = newResID.ReplaceRootParameters(typeName + ".class");
                string templateParamList = CreateTemplateParameterResourceIDList(typeName);

                newResID = newResID.CreateDerivedResourceID(extension, templateParamList);

                return newResID;
            }
        }

        /// <summary>
        /// Resolves each argument through FindResourceID, which recurses into GetResourceID for
        /// nested template names, and writes "unknown" for an argument that cannot be resolved
        /// instead of throwing.
        /// </summary>
        private string CreateTemplateParameterResourceIDList(string typeName)
        {
            List<string> params_notused;
            DecomposeTypeName(typeName, out params_notused);

            return string.Join(", ",
                params_notused
                    .Select(param =>
                        {
                            ResourceID tparamID = this.FindResourceID(param);
                            if (tparamID != null)
                            {
                                return tparamID.ToString();
                            }
                            else
                            {
                                return "unknown";
                            }
                        }
                    )
                    .ToArray()
            );
        }

        /// <summary>
        /// Returns the text before the first '&lt;' as the base and fills parameters with the
        /// trimmed pieces between it and the last '&gt;'. Without '&lt;', or when the last '&gt;'
        /// does not come after it, the whole name is returned with an empty list. The base is not
        /// trimmed, and any text after the last '&gt;' is dropped.
        /// </summary>
        public static string DecomposeTypeName(string typeName, out List<string> parameters)
        {
            parameters = new List<string>();

            int templateParameterStartIndex = typeName.IndexOf('<');

            if (templateParameterStartIndex == -1)
            {
                return typeName;
            }

            int templateParameterEndIndex = typeName.LastIndexOf('>');
            if (templateParameterEndIndex <= templateParameterStartIndex)
            {
                return typeName;
            }

            string baseTypeName = typeName.Substring(0, templateParameterStartIndex);
            string templateParameterList = typeName.Substring(templateParameterStartIndex + 1, templateParameterEndIndex - templateParameterStartIndex - 1);

            // The piece list is split at ',' by StringUtil.SplitWithParentheses with "<>" passed
            // as the bracket pair, then each piece is trimmed.
            parameters.AddRange(StringUtil.SplitWithParentheses(templateParameterList, 0, ',', "<>"));
            parameters = parameters.ConvertAll<string>(s => s.Trim());

            return baseTypeName;
        }

        public ClassInfo FindClassInfo(string typeName)
        {
            typeName = typeName.ToLower();

            TypeInfo ti;
            collectedTypes.TryGetValue(typeName, out ti);

            return (ti as ClassInfo);
        }

        /// <summary>
        /// Yields only classes; enums stored in the same dictionary are skipped.
        /// </summary>
        public IEnumerable<ClassInfo> CollectedTypes
        {
            get
            {
                foreach (TypeInfo ti in collectedTypes.Values)
                {
                    if (ti is ClassInfo)
                    {
                        yield return ti as ClassInfo;
                    }
                }

            }
        }

        /// <summary>
        /// Uses the dictionary indexer, so an ID never passed to Add throws KeyNotFoundException
        /// rather than returning null.
        /// </summary>
        public string FindModuleName(ResourceID moduleInfoID)
        {
            return moduleInfoName[moduleInfoID];
        }

        /// <summary>
        /// Records the module name, then adds classes before enums. A duplicate throws partway
        /// through the loops and leaves the types added before it in place. Adding the same module
        /// twice throws on its first type, if it has any, while its name entry is just overwritten.
        /// </summary>
        protected void Add(ModuleInfo moduleInfo, ResourceID moduleInfoID)
        {
            moduleInfoName[moduleInfoID] = moduleInfo.moduleName;

            foreach (ClassInfo classInfo in moduleInfo.classes)
            {
                Add((TypeInfo)classInfo, moduleInfoID);
            }

            foreach (EnumInfo enumInfo in moduleInfo.enums)
            {
                Add(enumInfo, moduleInfoID);
            }
        }

        private void Add(TypeInfo typeInfo, ResourceID moduleInfoID)
        {
            string typename = typeInfo.Name;
            typename = typename.ToLower();

            if (collectedTypes.ContainsKey(typename))
            {
                throw new ApplicationException(string.Format("Duplicate type found : {0} (one of them is in module {1})", typename, moduleInfoID));
            }

            collectedTypes[typename] = typeInfo;
            // Derived from the module's own ID: root parameters become "<name>.class" and the
            // extension is pc_typeinfo. GetResourceID later reuses that extension when it builds
            // template IDs.
            typeNameToResourceID[typename] = moduleInfoID.ReplaceRootParameters(typename + ".class").CreateDerivedResourceID("pc_typeinfo");

        }
        

        public IEnumerable<ResourceID> ModuleInfoList { get { return moduleInfoName.Keys; } }
    }


    public class ModuleInfoTypeCollection : TypeCollection
    {
        /// <summary>
        /// Loads the given module and then each dependency it lists, all through the shared cache.
        /// A dependency listed twice, or one defining a type already added, makes Add throw here.
        /// </summary>
        public ModuleInfoTypeCollection(ResourceID moduleInfoID)
        {

            ModuleInfo info = GetModuleInfo(moduleInfoID);
            this.Add(info, moduleInfoID);


            foreach (ModuleInfoDependency dependency in info.dependencies)
            {
                ResourceID id = new ResourceID(dependency.id);
                this.Add(GetModuleInfo(id), id);

            }
        }

        /// <summary>
        /// Static, so shared by every instance and guarded by lockObject; each entry pairs a parsed
        /// ModuleInfo with the write time the file had when it was read. Callers receive the cached
        /// object itself, so a change made to it is seen by every collection built from it until
        /// the file is parsed again.
        /// </summary>
        private static Dictionary<ResourceID, ModuleInfoCache> moduleInfoCache = new Dictionary<ResourceID, ModuleInfoCache>();
        private static object lockObject = new object();
        private class ModuleInfoCache
        {
            public DateTime timeStamp;
            public ModuleInfo moduleInfo;
        }

        
        private static ModuleInfo GetModuleInfo(ResourceID moduleInfoID)
        {
            lock (lockObject)
            {
                if (!moduleInfoCache.ContainsKey(moduleInfoID))
                {
                    // A new entry's timeStamp is DateTime.MinValue, so the comparison below makes
                    // the first call parse the file.
                    ModuleInfoCache cacheEntity = new ModuleInfoCache();
                    moduleInfoCache.Add(moduleInfoID, cacheEntity);
                }

                string moduleInfoLocatorName = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(moduleInfoID);

                // Checked on every call, so a file written after the cached time is parsed again;
                // an unchanged file returns the cached object without opening it.
                DateTime resourceTimestamp = new FileInfo(moduleInfoLocatorName).LastWriteTime;

                if (resourceTimestamp > moduleInfoCache[moduleInfoID].timeStamp)
                {
                    // The timestamp is stored after parsing. If opening or deserialization throws,
                    // the entry keeps the old timestamp and moduleInfo, and the next call parses
                    // the file again.
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(ModuleInfo));
	                Stream moduleInfoStream = new FileStream(moduleInfoLocatorName,FileMode.Open,FileAccess.Read);
	                try
	                {		
                        // DTDs are ignored and no resolver is set, so the reader fetches no
                        // external resources while parsing.
                        XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                        moduleInfoCache[moduleInfoID].moduleInfo = xmlSerializer.Deserialize(XmlReader.Create(moduleInfoStream, readerSettings)) as ModuleInfo;
                        moduleInfoCache[moduleInfoID].timeStamp = resourceTimestamp;
	                }
	                finally
	                {
		                if (moduleInfoStream != null)
			                moduleInfoStream.Dispose();
	                }
                }
                return moduleInfoCache[moduleInfoID].moduleInfo;
            }
        }
    }
}
