/*
 * The nesting of GUI groups and elements is recorded as a tree of Entries keyed by attribute name
 * and later replayed onto a model. ApplyToModel works in two passes. The first walks the whole
 * model and records, for each element, the Entry that should be its parent and its current parent.
 * The second moves the elements, so the tree is never changed while it is being walked. Matching
 * uses AttributeName alone, and when names repeat, the first hit in depth-first order wins. The
 * temporary dictionaries exist only during one ApplyToModel call and are not serialized.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Tools.MaterialEditorModel
{
    [Serializable]
    public class MaterialAttributeReorderingSpecification
    {
        [Serializable]
        public class Entry
        {
            private List<Entry> m_Children;
            private Entry m_Parent;
            private String m_AttributeName;

            public Entry(Entry parent)
            {
                m_Children = new List<Entry>();
                m_Parent = parent;
            }

            public List<Entry> Children { get { return m_Children; } }
            public Entry Parent { get{ return m_Parent; } set { m_Parent = value; } }
            public string AttributeName { get { return m_AttributeName; } set { m_AttributeName = value; } }
        }

        public MaterialAttributeReorderingSpecification()
        {
            m_RootEntries = new List<Entry>();
        }

        /// <summary>
        /// Entries are appended, not replaced. Reading twice doubles the tree, and the earlier copy
        /// wins every lookup.
        /// </summary>
        public void ReadOrderingFromModel(List<MaterialGuiGroup> rootEntries)
        {
            foreach (MaterialGuiGroup elem in rootEntries)
            {
                m_RootEntries.Add(CreateEntry(elem, null));
            }
        }
        public void ApplyToModel(ref MaterialCommonDefinitions mcd)
        {
            m_TempReassignment = new Dictionary<Entry, List<MaterialGuiElement>>();
            m_TempOldParents = new Dictionary<MaterialGuiElement, MaterialGuiGroup>();

            // The roll-ups are copied into a list of the base element type because ApplyRecur
            // takes List<MaterialGuiElement>.
            List<MaterialGuiElement> iWorkAroundThis = new List<MaterialGuiElement>();
            foreach (MaterialGuiGroup elem in mcd.GuiRollUps) iWorkAroundThis.Add(elem);
            // A null oldParent marks the top-level roll-ups.
            ApplyRecur(iWorkAroundThis, null);

            foreach (Entry entry in m_TempReassignment.Keys)
            {
                foreach(MaterialGuiElement elem in m_TempReassignment[entry])
                {
                    // A null old parent means the element was a top-level roll-up, and every
                    // top-level roll-up is a group.
                    var oldParent = m_TempOldParents[elem];
                    if (oldParent != null)
                    {
                        oldParent.GuiElements.Remove(elem);
                    }
                    else
                    {
                        mcd.GuiRollUps.Remove(elem as MaterialGuiGroup);
                    }
                    // Groups not found in the specification, or found at its top level, go to
                    // the root list.
                    if (entry == m_RootDummy)
                    {
                        mcd.GuiRollUps.Add(elem as MaterialGuiGroup);
                    }
                    else
                    {
                        // The parent group is searched for in the model as it stands after the
                        // earlier moves. Each element is removed and then appended, so within a
                        // parent the order follows the model walk, not the order of the children
                        // in the specification.
                        FindNewParent(entry, mcd.GuiRollUps).GuiElements.Add(elem);
                    }
                }
            }
            // m_TempOldParents is not cleared here, but both dictionaries are created fresh on
            // every call.
            m_TempReassignment.Clear();
        }

        // ---------------------------------------
        // Internals
        // ---------------------------------------
        private MaterialGuiGroup FindNewParent(Entry newParent, List<MaterialGuiGroup> searchThis)
        {
            foreach(MaterialGuiGroup elem in searchThis)
            {
                if (elem.AttributeName == newParent.AttributeName)
                {
                    return elem;
                }
                foreach(MaterialGuiElement elem2 in elem.GuiElements)
                {
                    if (elem2 is MaterialGuiGroup)
                    {
                        if (elem2.AttributeName == newParent.AttributeName)
                        {
                            return elem2 as MaterialGuiGroup;
                        }
                        MaterialGuiGroup result = FindNewParentRecur(newParent, elem2 as MaterialGuiGroup);
                        if (result != null) return result;
                    }
                }
            }
            return null;
        }
        private MaterialGuiGroup FindNewParentRecur(Entry newParent, MaterialGuiGroup searchThis)
        {
            foreach (MaterialGuiElement elem2 in searchThis.GuiElements)
            {
                if (elem2 is MaterialGuiGroup)
                {
                    if (elem2.AttributeName == newParent.AttributeName)
                    {
                        return elem2 as MaterialGuiGroup;
                    }
                    MaterialGuiGroup result = FindNewParentRecur(newParent, elem2 as MaterialGuiGroup);
                    if (result != null) return result;
                }
            }
            return null;
        }
        private void ApplyRecur(List<MaterialGuiElement> elems, MaterialGuiGroup oldParent)
        {
            foreach (MaterialGuiElement elem in elems)
            {
                ApplyImpl(elem, oldParent);

                if (elem is MaterialGuiGroup)
                {
                    MaterialGuiGroup group = elem as MaterialGuiGroup;
                    ApplyRecur(group.GuiElements, group);
                }
            }
        }
        /// <summary>
        /// Every group, and every element that has an entry, is queued, even when it already sits
        /// under the right parent. It is later removed and added back.
        /// </summary>
        private void ApplyImpl(MaterialGuiElement elem, MaterialGuiGroup oldParent)
        {
            // A top-level entry has a null Parent, so it also ends up under the root dummy.
            // Attributes that are not groups and not found in the specification stay where they are.
            Entry entryParent = FindParent(elem);
            if (entryParent == null)
            {
                if (!(elem is MaterialGuiGroup)) return;
                entryParent = m_RootDummy;
            }
            if (!m_TempReassignment.ContainsKey(entryParent))
            {
                m_TempReassignment.Add(entryParent, new List<MaterialGuiElement>());
            }
            m_TempReassignment[entryParent].Add(elem);
            m_TempOldParents.Add(elem, oldParent);
        }
        /// <summary>
        /// Null is returned both when the element is not in the specification and when its entry is
        /// top-level, so callers cannot tell these two cases apart.
        /// </summary>
        public Entry FindParent(MaterialGuiElement elem)
        {
            Entry entry = FindRecur(elem, m_RootEntries);
            if (entry == null) return null;
            
            return entry.Parent;
        }
        /// <summary>
        /// Pre-order depth-first search, so an entry is matched before any of its descendants.
        /// </summary>
        private Entry FindRecur(MaterialGuiElement elem, List<Entry> list)
        {
            foreach (Entry entry in list)
            {
                if (entry.AttributeName == elem.AttributeName)
                {
                    return entry;
                }
                Entry e = FindRecur(elem, entry.Children);
                if (e != null)
                {
                    return e;
                }
            }
            return null;
        }
        /// <summary>
        /// Builds the subtree for one element recursively, with each child entry pointing back to
        /// e.
        /// </summary>
        private Entry CreateEntry(MaterialGuiElement elem, Entry parent)
        {
            var e = new Entry(parent);
            e.AttributeName = elem.AttributeName;

            if (elem is MaterialGuiGroup)
            {
                var group = elem as MaterialGuiGroup;
                foreach (MaterialGuiElement elem2 in group.GuiElements)
                {
                    var e2 = CreateEntry(elem2, e);
                    e2.AttributeName = elem2.AttributeName;
                    e.Children.Add(e2);
                }
            }
            return e;
        }
        /// <summary>
        /// Shared by all instances. It is used only as the dictionary key that means "move to the
        /// top level", and its AttributeName is null.
        /// </summary>
        private static Entry m_RootDummy = new Entry(null);

        [NonSerialized]
        private Dictionary<Entry, List<MaterialGuiElement>> m_TempReassignment;
        [NonSerialized]
        private Dictionary<MaterialGuiElement, MaterialGuiGroup> m_TempOldParents;

        /// <summary>
        /// The recorded tree is the only state kept between calls, and it is serialized with the
        /// instance.
        /// </summary>
        private List<Entry> m_RootEntries;
    }
}
