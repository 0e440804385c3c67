/*
 * Declares attributes that tag code with a G2 name: one pairs a Type with a name, the other names
 * an enum or field.
 */
using System;

namespace RENNOTIX.Tools.G2Utility
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum)]
    public class G2GenericCollectionTypeAttribute : G2TypeAttribute
    {
        public readonly Type type;
        public readonly string name;

        /// <summary>
        /// No base arguments are passed, so the protected base constructor runs and G2TypeName
        /// stays null.
        /// </summary>
        public G2GenericCollectionTypeAttribute(Type type, string name)
        {
            this.type = type;
            this.name = name;
        }
    }

    [AttributeUsage(AttributeTargets.Enum | AttributeTargets.Field)]
    public class G2NameAttribute : Attribute
    {
        public readonly string name;

        public G2NameAttribute(string name)
        {
            this.name = name;
        }
    }
}
