/*
 * Declares serializable value types for packed behavior tree data: one holds lists of entity
 * references and input-pin conditions under a G2 type name, and one pairs a serialized offset with
 * a source file index, line, character offset and length.
 */
using System;
using System.Collections.Generic;

using RENNOTIX;
using RENNOTIX.Tools.G2Utility;
using System.Diagnostics.CodeAnalysis;

namespace BehaviorTreePacker
{
    [Serializable]
    [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
    [G2Type("SBehaviorTreeInfo")]
    struct BehaviorTreeInfo
    {
        public List<BehaviorTreeEntityReference> m_references;

        public List<BehaviorTreeInputPinCondition> m_inputPinConditions;
    }

    [Serializable]
    [SuppressMessage("Microsoft.Performance", "CA1814:PreferJaggedArraysOverMultidimensional", MessageId = "Body")]
    [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
    [SuppressMessage("Microsoft.Design", "CA1819:PropertiesShouldNotReturnArrays")]
    [SuppressMessage("Microsoft.Design", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "This structure mirrors the structure of the data in the original file.")]
    public struct BehaviorTreeMapEntry
    {
        public uint SerializedOffset;

        public uint SourceFileIndex;

        public int Line;

        public int CharOffset;

        public int Length;
    }
}
