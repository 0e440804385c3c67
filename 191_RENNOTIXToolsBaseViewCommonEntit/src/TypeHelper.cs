using RENNOTIX.Tools.G2Utility;
using System;
namespace RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors
{
    /// <summary>
    /// Represents an entry in the typelist containing an ResourceID for a type and an additional name.
    /// The additional name can be used when different types have the same source filename (e.g. float[] 
    /// has the same filename as float because it might also have a .entitytype).
    /// </summary>
    internal class TypeHelper
    {
        RENNOTIX.Tools.G2Utility.ResourceID m_typeResource;
        /// <summary>
        /// Construcor
        /// </summary>
        /// <param name="typeResource"> the type source resource</param>
        public TypeHelper(RENNOTIX.Tools.G2Utility.ResourceID typeResource)
        {
            m_typeResource = typeResource;
        }
        /// <summary>
        /// Resource ID representing the type
        /// </summary>
        public RENNOTIX.Tools.G2Utility.ResourceID TypeResource { get { return m_typeResource; } }
        /// <summary>
        /// G2Name part of the type resourceID, without the extension
        /// </summary>
        public string G2Name
        {
            get
            {

                string name = TypeResource.SourceResourceID.RootParameters;
                // Only the last extension is cut: "a.b.c" gives "a.b", and a name without a dot is
                // returned unchanged.
                int idx = name.LastIndexOf('.');
                if (idx >= 0)
                {
                    name = name.Substring(0, idx);
                }
                return name;

            }
        }
        /// <summary>
        /// Comparison of objects, required by BindingSource.Contains method
        /// </summary>
        /// <param name="obj"> object to compare with </param>
        /// <returns>true, if the objects are equal</returns>
        public override bool Equals(object obj)
        {
            // A null or an object of another type gives null here, so the result is false.
            TypeHelper entry = obj as TypeHelper;

            // Only the ResourceID is compared. Two entries for the same resource are equal however
            // they are displayed.
            if (entry != null && entry.m_typeResource == m_typeResource)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Comparison of objects
        /// </summary>
        /// <param name="typeEntry">object to compare with</param>
        /// <returns>true, if the objects are equal</returns>
        public bool Equals(TypeHelper typeEntry)
        {
            if (typeEntry != null && typeEntry.m_typeResource == m_typeResource)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Generate hash code, required from BindingSource.Contains
        /// </summary>
        /// <returns>hash code</returns>
        public override int GetHashCode()
        {
            // The hash is taken from the same field that Equals compares, so equal entries hash
            // alike.
            return m_typeResource.GetHashCode();
        }
        /// <summary>
        /// Returns true, when both objects have the same ResourceID and Name
        /// </summary>
        /// <param name="obj1">first object</param>
        /// <param name="obj2">second object</param>
        /// <returns>true when objects are identical</returns>
        public static bool operator ==(TypeHelper obj1, TypeHelper obj2)
        {
            // If both are null, or both are same instance, return true.
            if (System.Object.ReferenceEquals(obj1, obj2))
            {
                // This also covers the case where both are null. The checks below cast to object
                // so this operator does not call itself recursively.
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)obj1 == null) || ((object)obj2 == null))
            {
                return false;
            }

            // Return true if the fields match:
            return obj1.m_typeResource == obj2.m_typeResource;
        }
        /// <summary>
        /// Returns true if one of both parameters is different;
        /// </summary>
        /// <param name="id1">first ID</param>
        /// <param name="id2">second ID</param>
        /// <returns></returns>
        public static bool operator !=(TypeHelper id1, TypeHelper id2)
        {
            // Defined through == so the two operators always give opposite results.
            return !(id1 == id2);
        }
    }
}
