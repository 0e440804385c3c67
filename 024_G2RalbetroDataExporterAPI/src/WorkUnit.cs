using System;
using System.Collections.Generic;

namespace G2RalbetroDataExporterAPI
{
    /// <summary>
    /// One parsed work-unit file (.wwu): the objects it owns and the work units it references.
    /// A referenced work unit takes its virtual place and inherited conversion set from the
    /// work unit that references it.
    /// </summary>
    public class WorkUnit
    {
        private readonly RalbetroProject project;
        private readonly List<RalbetroObject> childObjects = new List<RalbetroObject>();
        private readonly List<WorkUnitRef> workUnitRefs = new List<WorkUnitRef>();
        private string virtualSubpath = string.Empty;
        private RalbetroObjectRef parentConversionRef;
        private RalbetroObjectRef parentObjectRef;

        public WorkUnit(Guid guid, string path, RalbetroProject project)
        {
            ID = guid;
            Path = path;
            this.project = project;
            PhysicalSubpath = string.Empty;
        }

        public Guid ID { get; private set; }

        public string Path { get; set; }

        public WorkUnit ParentWorkUnit { get; private set; }

        /// <summary>
        /// Place in the project's virtual hierarchy; below the referencing work unit's place when
        /// this one is referenced.
        /// </summary>
        public string VirtualSubpath
        {
            get
            {
                if (ParentWorkUnit != null && ParentWorkUnit != this)
                {
                    return System.IO.Path.Combine(ParentWorkUnit.VirtualSubpath, virtualSubpath);
                }
                return virtualSubpath;
            }
            set { virtualSubpath = value; }
        }

        public string PhysicalSubpath { get; set; }

        public string RelativeExportDirectory
        {
            get { return VirtualSubpath; }
        }

        public List<RalbetroObject> ChildObjects
        {
            get { return childObjects; }
        }

        public RalbetroObjectRef ParentConversionRef
        {
            get
            {
                if (parentConversionRef == null && ParentWorkUnit != null && ParentWorkUnit != this)
                {
                    return ParentWorkUnit.ParentConversionRef;
                }
                return parentConversionRef;
            }
        }

        public void AddChildObject(RalbetroObject obj)
        {
            childObjects.Add(obj);
        }

        public void AddWorkUnitRef(Guid guid, RalbetroObjectRef parentRef, string relativeDirectory, RalbetroObjectRef conversionRef)
        {
            workUnitRefs.RemoveAll(r => r.guid == guid);
            workUnitRefs.Add(new WorkUnitRef()
            {
                guid = guid,
                parentObjRef = parentRef,
                parentObjName = (parentRef != null) ? parentRef.name : string.Empty,
                virtualSubpath = relativeDirectory,
                conversionRef = conversionRef
            });
        }

        /// <summary>
        /// Links each referenced work unit to this one and hands it the object it hangs under.
        /// </summary>
        public void UpdateReferences()
        {
            foreach (var wuRef in workUnitRefs)
            {
                var child = project.TryGetWorkUnit(wuRef.guid);
                if (child == null || child == this)
                {
                    continue;
                }
                child.ParentWorkUnit = this;
                child.virtualSubpath = wuRef.virtualSubpath;
                child.parentObjectRef = wuRef.parentObjRef;
                child.PushParentObjectToChildren();
            }
        }

        public void UpdateConversionSets()
        {
            foreach (var wuRef in workUnitRefs)
            {
                var child = project.TryGetWorkUnit(wuRef.guid);
                if (child != null && child != this)
                {
                    child.parentConversionRef = wuRef.conversionRef;
                }
            }
        }

        /// <summary>
        /// The objects of a referenced work unit depend on the object that holds the reference.
        /// </summary>
        public void PushParentObjectToChildren()
        {
            if (parentObjectRef == null)
            {
                return;
            }
            foreach (var obj in childObjects)
            {
                if (obj.IsValidDependency && obj.guid != parentObjectRef.guid && !obj.ralbetroDependencies.Contains(parentObjectRef))
                {
                    obj.ralbetroDependencies.Insert(0, parentObjectRef);
                }
            }
        }
    }
}
