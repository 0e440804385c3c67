/*
 * Replaces each BehaviorTree.ConditionInfo during binary serialization with a Ptr holding the
 * offset at which its Condition was written. It also records a map entry tying that offset to the
 * condition's source file, line, character offset and text length. OnInit registers the type,
 * CustomOverrideType swaps in Ptr, and CustomInject does the writing. The caller's BehaviorTreeMap
 * is shared, so entries and source files pile up across every condition this instance serializes.
 */
using System;
using System.Reflection;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Exchange;

namespace BehaviorTreePacker
{
    public class BehaviorTreeConditionSerializer : ICustomSerializer
    {
        /// <summary>
        /// Shared with the caller; each entry's SourceFileIndex points into Map.SourceFiles.
        /// </summary>
        BehaviorTreeMap Map;
        public BehaviorTreeConditionSerializer(BehaviorTreeMap map)
        {
            Map = map;
        }

        protected override void OnInit()
        {
            RegisterForTypeOverriding(typeof(BehaviorTree.ConditionInfo));
        }

        protected override Type CustomOverrideType(Type type)
        {
            // Ptr is returned whatever type is passed.
            return typeof(Ptr);
        }

        [Serializable]
        struct Ptr
        {
            [BinarySerializer.NeedRebase]
            public long Offset;
        }

        protected override int CustomInject(object reference, int offset, FieldInfo fieldInfo)
        {
            G2Debug.Assert(reference.GetType() == typeof(BehaviorTree.ConditionInfo));
            var info = reference as BehaviorTree.ConditionInfo;
            var ptr = new Ptr();
            // The condition is written first, and the offset Inject returns becomes both the
            // pointer value and the entry's key.
            ptr.Offset = Inject(info.Condition);

            var entry = new BehaviorTreeMapEntry();
            entry.SerializedOffset = (uint)ptr.Offset;
            int fileIndex;
            // Source files are deduplicated. With SourceFiles [a, b], a new c gets index 2 and is
            // appended, and a later b gets index 1.
            if (Map.SourceFiles.Contains(info.SourceFile))
            {
                fileIndex = Map.SourceFiles.FindIndex(x => x == info.SourceFile);
            }
            else
            {
                fileIndex = Map.SourceFiles.Count;
                Map.SourceFiles.Add(info.SourceFile);
            }

            entry.SourceFileIndex = (uint)fileIndex;
            entry.Line = info.Line;
            entry.CharOffset = info.CharOffset;
            entry.Length = info.TextLength;
            Map.Entries.Add(entry);

            // The Ptr, not the condition, lands at the field's offset.
            return InjectAt(ptr, offset);
        }
    }
}
