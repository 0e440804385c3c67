/*
 * Carries an enum's name, item names and item values, which EnumTypePacker serializes as the
 * resource's data.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;

namespace EnumTypePacker
{
    [Serializable]
    [G2Type("SEnumType")]
    class CppEnumType
    {
        public string       Name;
        public List<string> ItemNames;
        public List<uint>   ItemValues;
    }
}
