/*
 * Maps CLR types and type-info resource IDs to parsed DynamicType descriptions, caching the parsed
 * types in a static dictionary guarded by one lock. The static constructor seeds a fixed table
 * from CLR and engine types to their type-info IDs. Types are loaded singly and synchronously
 * through GetDynamicType, or in batches through LoadTypes, which starts asynchronous monitored
 * loads and blocks on a semaphore that the load callback releases once per resource. Each loaded
 * resource is then monitored, and on reload its cached entry is dropped and the type is parsed
 * again.
 */
using RENNOTIX.Base.Model.Progress;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.TypeSystem;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;

namespace RENNOTIX.Tools.Editor.Model
{
    [CLSCompliant(false)]
    public static class TypeInfoManager 
    {
        /// <summary>
        /// Type-info IDs of built-in types; the static constructor maps each of them to a CLR type.
        /// </summary>
        public static ResourceID int8TypeID = new ResourceID("[modules:/base.moduleinfo?int8.class].pc_typeinfo");
        public static ResourceID uint8TypeID = new ResourceID("[modules:/base.moduleinfo?uint8.class].pc_typeinfo");
        public static ResourceID int16TypeID = new ResourceID("[modules:/base.moduleinfo?int16.class].pc_typeinfo");
        public static ResourceID uint16TypeID = new ResourceID("[modules:/base.moduleinfo?uint16.class].pc_typeinfo");
        public static ResourceID int32TypeID = new ResourceID("[modules:/base.moduleinfo?int32.class].pc_typeinfo");
        public static ResourceID uint32TypeID = new ResourceID("[modules:/base.moduleinfo?uint32.class].pc_typeinfo");
        public static ResourceID int64TypeID = new ResourceID("[modules:/base.moduleinfo?int64.class].pc_typeinfo");
        public static ResourceID uint64TypeID = new ResourceID("[modules:/base.moduleinfo?uint64.class].pc_typeinfo");
        public static ResourceID float32TypeID = new ResourceID("[modules:/base.moduleinfo?float32.class].pc_typeinfo");
        public static ResourceID float64TypeID = new ResourceID("[modules:/base.moduleinfo?float64.class].pc_typeinfo");
        public static ResourceID boolTypeID = new ResourceID("[modules:/base.moduleinfo?bool.class].pc_typeinfo");
        public static ResourceID charTypeID = new ResourceID("[modules:/base.moduleinfo?char.class].pc_typeinfo");
        public static ResourceID stringTypeID = new ResourceID("[modules:/base.moduleinfo?ZString.class].pc_typeinfo");
        public static ResourceID variantTypeID = new ResourceID("[modules:/base.moduleinfo?ZVariant.class].pc_typeinfo");
        public static ResourceID voidTypeID = new ResourceID("[modules:/base.moduleinfo?void.class].pc_typeinfo");
        public static ResourceID dateTimeTypeID = new ResourceID("[modules:/base.moduleinfo?ZTime.class].pc_typeinfo");
        public static ResourceID curveTypeID = new ResourceID("[modules:/system._shared.moduleinfo?ZCurve.class].pc_typeinfo");

        /// <summary>
        /// Filled only through Add from the static constructor and read without the lock
        /// afterwards.
        /// </summary>
        static Dictionary<Type, ResourceID> typeToResourceID = new Dictionary<Type, ResourceID>();

        /// <summary>
        /// Guards dynamicTypes and monitorToResourceMap; loadSemaphore is not covered by it.
        /// </summary>
        static object lockObject = new object();
        /// <summary>
        /// Non-null only while LoadTypes is waiting on a batch; TypeLoadedCallback releases it once
        /// per loaded resource.
        /// </summary>
        static Semaphore loadSemaphore = null;
        static Dictionary<ResourceID, DynamicType> dynamicTypes = new Dictionary<ResourceID, DynamicType>();
        static Dictionary<int, ResourceID> monitorToResourceMap = new Dictionary<int, ResourceID>();

        /// <summary>
        /// Add overwrites, so a CLR type listed twice keeps its last ID; object maps to the variant
        /// type.
        /// </summary>
        static TypeInfoManager()
        {
            Add(typeof(byte), uint8TypeID);
            Add(typeof(sbyte), int8TypeID);
            Add(typeof(short), int16TypeID);
            Add(typeof(ushort), uint16TypeID);
            Add(typeof(int), int32TypeID);
            Add(typeof(uint), uint32TypeID);
            Add(typeof(long), int64TypeID);
            Add(typeof(ulong), uint64TypeID);
            Add(typeof(float), float32TypeID);
            Add(typeof(double), float64TypeID);
            Add(typeof(bool), boolTypeID);
            Add(typeof(char), charTypeID);
            Add(typeof(string), stringTypeID);
            Add(typeof(object), variantTypeID);
            Add(typeof(void), voidTypeID);
            Add(typeof(DateTime), dateTimeTypeID);
            Add(typeof(Vector2), Vector2.typeID);
            Add(typeof(Vector3), Vector3.typeID);
            Add(typeof(Vector4), Vector4.typeID);
            Add(typeof(Matrix43), Matrix43.typeID);
            Add(typeof(ResourceID), ResourceID.TypeID);
            Add(typeof(EntityReference), EntityReference.resourceID);
            Add(typeof(ColorRGB), ColorRGB.typeID);
            Add(typeof(ColorRGBA), ColorRGBA.typeID);
            Add(typeof(RENNOTIX.Tools.G2Utility.CurveModel.Curve), curveTypeID);
        }

        /// <summary>
        /// Throws KeyNotFoundException for a type not seeded in the constructor; IsKnownType checks
        /// this first.
        /// </summary>
        public static ResourceID GetResourceID(Type type)
        {
            return typeToResourceID[type];
        }

        public static bool IsKnownType(Type type)
        {
            return typeToResourceID.ContainsKey(type);
        }

        /// <summary>
        /// Accepts either a full resource ID or a bare type name resolved inside the module of
        /// baseTypeID, and returns a derived "pc" "typeinfo" ID like the fields above.
        /// </summary>
        public static ResourceID ResolveRelativeTypeName(ResourceID baseTypeID, string typeNameOrID)
        {
            ResourceID typeID;

            if (ResourceID.IsValidResourceID(typeNameOrID, true))
            {
                typeID = typeNameOrID.AsResourceID();
            }
            else
            {
                // A bare name such as "Foo" becomes "<root of the base type's source>?Foo.class"
                // before derivation.
                typeID = string.Format("{0}?{1}.class", baseTypeID.SourceResourceID.Root, typeNameOrID).AsResourceID();
            }

            // A full ID that already names a derived resource is returned unchanged.
            if (!typeID.IsDerived)
            {
                typeID = typeID.CreateDerivedResourceID("typeinfo", null, "pc");
            }
            return typeID;
        }

        private static void Add(Type type, ResourceID resourceID)
        {
            typeToResourceID[type] = resourceID;
        }

        /// <summary>
        /// Returns one entry per requested ID, with null for any type that failed to load, reusing
        /// cached types and loading the rest in one waited batch.
        /// </summary>
        public static Dictionary<ResourceID, DynamicType> LoadTypes(Set<ResourceID> ids)
        {
            var types = new Dictionary<ResourceID, DynamicType>();

            var missingIDs = new Set<ResourceID>();

            // First pass splits the request into cached types and IDs that still have to be
            // loaded.
            lock (lockObject)
            {
                foreach (var id in ids)
                {
                    DynamicType dynamicType;

                    if (dynamicTypes.TryGetValue(id, out dynamicType))
                    {
                        types.Add(id, dynamicType);
                    }
                    else
                    {
                        missingIDs.Add(id);
                    }
                }
            }

            if (missingIDs.Count > 0)
            {
                // Reports progress about ten times for big batches but at least every 50 types: 30
                // missing gives max(3, 50) = 50, 1000 missing gives max(100, 50) = 100.
                var updateStep = Math.Max(missingIDs.Count / 10, 50);

                using (var progress = Progress.Start("Loading types", missingIDs.Count, updateStep))
                {
                    // Only one batch may be in flight, since the callback releases whichever
                    // semaphore is current.
                    G2Debug.Assert(loadSemaphore == null);

                    // Starts at zero so each WaitOne below blocks until a callback releases; the
                    // maximum equals the number of loads started.
                    loadSemaphore = new Semaphore(0, missingIDs.Count);
                    foreach (var id in missingIDs)
                    {
                        // Each load completes through TypeLoadedCallback, which caches the parsed
                        // type and releases the semaphore.
                        Singleton<ResourceDatabase>.Instance.BeginLoadMonitoredResource(id, TypeLoadedCallback, 255);
                    }
                    // Waits once per started load without regard to which ID finished, so
                    // completion order does not matter.
                    foreach (var id in missingIDs)
                    {
                        loadSemaphore.WaitOne();
                        progress.Advance(1);
                    }

                    // Cleared so the assert above holds for the next batch.
                    loadSemaphore = null;
                }

                // Second pass reads the results the callbacks stored; IDs that failed to parse or
                // were not found get null.
                lock (lockObject)
                {
                    foreach (var id in missingIDs)
                    {
                        DynamicType dynamicType;

                        if (dynamicTypes.TryGetValue(id, out dynamicType))
                        {
                            types.Add(id, dynamicType);
                        }
                        else
                        {
                            types.Add(id, null);
                        }   
                    }
                }
            }

            // Holds because ids is a Set, so no ID is added twice; a duplicate would make
            // Dictionary.Add throw.
            G2Debug.Assert(ids.Count == types.Count);
            return types;
        }

        /// <summary>
        /// Returns null when the type-info cannot be loaded or parsed.
        /// </summary>
        public static Type GetType(ResourceID resourceID)
        {
            var dynamicType = GetDynamicType(resourceID);
            if (dynamicType == null)
            {
                return null;
            }
            return dynamicType.CLRType;
        }

        /// <summary>
        /// Checks the cache under the lock but loads outside it, so two threads asking for the same
        /// missing ID may both load it, and the later store replaces the earlier one.
        /// </summary>
        public static DynamicType GetDynamicType(ResourceID resourceID)
        {
            lock (lockObject)
            {
                DynamicType dynamicType;

                if (dynamicTypes.TryGetValue(resourceID, out dynamicType))
                {
                    return dynamicType;
                }
            }

            return LoadDynamicType(resourceID);
        }

        public static DynamicType GetDynamicType(Type type)
        {
            return GetDynamicType(GetResourceID(type));
        }

        /// <summary>
        /// Strips the last extension from the source's root parameters, e.g. "int8.class" has its
        /// last dot at index 4, so Substring(0, 4) gives "int8".
        /// </summary>
        public static string GetTypeName(ResourceID resourceID)
        {
            var rootParameters = resourceID.SourceResourceID.RootParameters;

            int endIndex = rootParameters.LastIndexOf('.');

            G2Debug.Assert(endIndex >= 0);

            return rootParameters.Substring(0, endIndex);      // chop off ".class"
        }

        /// <summary>
        /// Runs once per load started by LoadTypes; parse failures leave the cache untouched, so
        /// LoadTypes reports null for that ID.
        /// </summary>
        private static void TypeLoadedCallback(ResourceLoadedCallbackInfo info)
        {
            try
            {
                DynamicType type = null;

                try
                {
                    Stream stream;

                    // A stream that cannot be opened leaves type null instead of throwing.
                    StreamUtil.TryOpen(info.path, out stream);
                    if (stream != null)
                    {
                        using (stream)
                        {
                            type = DynamicType.LoadTypeInfo(stream);
                        }
                    }
                }
                catch (System.Xml.XmlException e)
                {
                    // Malformed XML is logged and the type treated as missing; a missing file is
                    // ignored silently.
                    TraceSink.TraceError("TypeInfoManager", string.Format("Type defined by {0} is not valid xml ({1})", info.id, e.Message));
                }
                catch (FileNotFoundException)
                {
                }

                if (type != null)
                {
                    lock (lockObject)
                    {
                        dynamicTypes[info.id] = type;
                    }
                }
            }
            finally
            {
                // Released in finally so an unexpected exception cannot leave LoadTypes waiting
                // forever.
                loadSemaphore.Release();
            }

            // A monitor ID of -1 means the resource has no monitor to start; otherwise later
            // changes trigger ResourceReloadHandler.
            if (info.monitorID != -1)
            {
                Singleton<ResourceDatabase>.Instance.BeginMonitoring(info.monitorID, ResourceReloadHandler);
            }
        }

        /// <summary>
        /// Synchronous counterpart of TypeLoadedCallback: loads, parses, caches and starts
        /// monitoring, returning null when the file is missing or invalid.
        /// </summary>
        private static DynamicType LoadDynamicType(ResourceID resourceID)
        {
            DynamicType type = null;
            int monitorID = -1;

            try
            {
                Stream stream;

                monitorID = Singleton<ResourceDatabase>.Instance.LoadMonitoredResource(resourceID, out stream);
                if (stream != null)
                {
                    try
                    {
                        type = DynamicType.LoadTypeInfo(stream);
                    }
                    finally
                    {
                        // Disposed in finally so a parse exception does not leak the stream.
                        stream.Dispose();
                    }
                }
            }
            catch (System.Xml.XmlException e)
            {
                TraceSink.TraceError("TypeInfoManager", string.Format("Type defined by {0} is not valid xml ({1})", resourceID, e.Message));
            }
            catch (FileNotFoundException)
            {
            }

            if (type != null)
            {
                lock (lockObject)
                {
                    dynamicTypes[resourceID] = type;
                }
            }

            if (monitorID != -1)
            {
                Singleton<ResourceDatabase>.Instance.BeginMonitoring(monitorID, ResourceReloadHandler);
            }

            return type;
        }
        /// <summary>
        /// Called when a monitored type-info changes: drops the old monitor and cached type, then
        /// loads again, which caches the new type and starts a fresh monitor.
        /// </summary>
        private static void ResourceReloadHandler(ResourceID resourceID, int monitorID)
        {
            Singleton<ResourceDatabase>.Instance.ReleaseMonitoredResource(monitorID);

            lock (lockObject)
            {
                monitorToResourceMap.Remove(monitorID);
                dynamicTypes.Remove(resourceID);
            }

            LoadDynamicType(resourceID);
        }
    }
}
