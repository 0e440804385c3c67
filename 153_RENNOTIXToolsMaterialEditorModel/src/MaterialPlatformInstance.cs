/*
 * Holds one platform's attributes of a material instance, keyed by name, together with the
 * material class they should follow. AddMissingAttributes and RepairBrokenEnums reconcile the
 * attribute set with the class's common definitions, and both do nothing while Class or its
 * definitions are null. CopyAttributesFrom moves values in from another platform when the class
 * changes. New attributes take IDs above the highest one present, as found by GetNextID.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Tools.MaterialEditorModel
{
    public class MaterialPlatformInstance
    {
        /// <summary>
        /// Maps each attribute type's full name to the class string used in the definitions, so a
        /// stored attribute's type can be compared with a definition's Class.
        /// </summary>
        private static readonly Dictionary<string, string> attribue2MCDDict = new Dictionary<string, string>
        {
            {typeof(MaterialBoolAttribute).FullName, "ZMaterialBoolAttribute"},
            {typeof(MaterialEnumAttribute).FullName, "ZMaterialEnumAttribute"},
            {typeof(MaterialFloatAttribute).FullName, "ZMaterialFloatAttribute"},
            {typeof(MaterialIntAttribute).FullName, "ZMaterialIntAttribute"},
            {typeof(MaterialResourceAttribute).FullName, "ZMaterialResourceIdentifierAttribute"},
            {typeof(MaterialColorAttribute).FullName, "ZMaterialColorAttribute"},
            {typeof(MaterialColorRGBAAttribute).FullName, "ZMaterialColorRGBAAttribute"}
        };

        private string name;

        private string className;

        private string platformName;

        private MaterialClass materialClass;

        /// <summary>
        /// Top-level attributes only; an attribute attached to a DependsOn parent lives in that
        /// parent's ChildAttributes instead.
        /// </summary>
        private SortedList<string, MaterialAttribute> attributes;

        private readonly MaterialInstance materialInstance;

        public MaterialPlatformInstance(MaterialInstance materialInstance)
        {
            this.materialInstance = materialInstance;
            name = string.Empty;
            platformName = string.Empty;
            attributes = new SortedList<string, MaterialAttribute>();
        }

        public MaterialInstance MaterialInstance => materialInstance;

        public MaterialClass Class
        {
            get { return materialClass; }
            set { materialClass = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string ClassName
        {
            get { return className; }
            set { className = value; }
        }

        public string PlatformName
        {
            get { return platformName; }
            set { platformName = value; }
        }

        public IDictionary<string, MaterialAttribute> Attributes => attributes;

        /// <summary>
        /// The next ID is taken once and then incremented for each new attribute, so all IDs added
        /// in one call are distinct.
        /// </summary>
        internal void AddMissingAttributes()
        {
            if (materialClass == null || materialClass.MaterialCommonDefinitions == null)
                return;
            var nextId = GetNextID();
            foreach (var definition in materialClass.MaterialCommonDefinitions.AttributeDefinitions.Values)
            {
                // The attribute doesn't exist
                var missingAttribute = !attributes.ContainsKey(definition.Name);
                // Already stored as a child of its DependsOn parent
                if (missingAttribute && HasChildAttribute(definition.Name))
                    continue;
                // The attribute types differ
                var incompatibleTypes = false;
                // There is a different selection of values
                var enumMismatch = false;

                if (!missingAttribute)
                {
                    attributes.TryGetValue(definition.Name, out var matAttr);
                    var type = matAttr.GetType();
                    string attr;

                    // A type missing from the map leaves attr null, which never equals the
                    // definition's class, so such an attribute is treated as incompatible and
                    // replaced.
                    attribue2MCDDict.TryGetValue(type.ToString(), out attr);
                    if (!string.Equals(definition.Class, attr, StringComparison.CurrentCultureIgnoreCase))
                        incompatibleTypes = true;
                    var attribute = matAttr as MaterialEnumAttribute;
                    if (attribute != null)
                    {
                        var enumAttribute = attribute;
                        // Only checks that every defined value is present; extra values on the
                        // stored attribute do not count as a mismatch.
                        foreach (var value in definition.PossibleValues)
                            if (!enumAttribute.PossibleValues.Contains(value))
                            {
                                enumMismatch = true;
                                break;
                            }
                    }
                }
                if (missingAttribute || incompatibleTypes || enumMismatch)
                {
                    // Create attribute and add it to the collection
                    var newMaterialAttribute = MaterialInstance.CreateAttribute(definition);
                    newMaterialAttribute.ID = nextId++;
                    // SaveAs skips attributes added here unless this flag is later set.
                    newMaterialAttribute.ShouldSerialize = false;
                    // Remove the existing attribute if we need to update it
                    if (incompatibleTypes || enumMismatch)
                        attributes.Remove(newMaterialAttribute.Name);

                    // If a DependsOn parameter names an attribute already at top level, the new
                    // attribute becomes that attribute's child; otherwise it is added at top
                    // level. The order of the definitions therefore decides where a dependent
                    // attribute lands.
                    if (newMaterialAttribute.Parameters.TryGetValue("DependsOn", out var dependsOnName) &&
                        attributes.TryGetValue(dependsOnName, out var dependsOnAttribute))
                        dependsOnAttribute.ChildAttributes.Add(newMaterialAttribute);
                    else
                        attributes.Add(newMaterialAttribute.Name, newMaterialAttribute);
                }
            }
        }

        /// <summary>
        /// Values are copied only between attributes with the same name and the same runtime type;
        /// a same-name attribute of another type keeps its own value. Source attributes with no
        /// same-name counterpart are cloned in with fresh IDs, counted from above the IDs present
        /// after the first pass.
        /// </summary>
        internal void CopyAttributesFrom(MaterialPlatformInstance source)
        {
            foreach (var dest in attributes.Values)
                if (source.Attributes.TryGetValue(dest.Name, out var srcAttr) && dest.GetType() == srcAttr.GetType())
                    dest.CopyValue(srcAttr);
            var nextId = GetNextID();
            foreach (var srcAttr in source.Attributes.Values)
                if (!attributes.ContainsKey(srcAttr.Name))
                {
                    var newAttribute = srcAttr.Clone();
                    newAttribute.ID = nextId++;
                    attributes.Add(newAttribute.Name, newAttribute);
                }
        }

        /// <summary>
        /// For each enum attribute that has a definition of the same name, the value list is
        /// replaced by the definition's whenever the two, compared as Set&lt;string&gt;, differ. A
        /// warning then names the attribute, the instance and the class.
        /// </summary>
        internal void RepairBrokenEnums()
        {
            if (materialClass == null || materialClass.MaterialCommonDefinitions == null)
                return;
            foreach (var attr in attributes.Values)
                if (attr is MaterialEnumAttribute enumAttr &&
                    materialClass.MaterialCommonDefinitions.AttributeDefinitions.TryGetValue(enumAttr.Name, out var def))
                {
                    var attrWords = new Set<string>(enumAttr.PossibleValues);
                    var defWords = new Set<string>(def.PossibleValues);
                    if (!attrWords.Equals(defWords))
                    {
                        enumAttr.PossibleValues.Clear();
                        enumAttr.PossibleValues.AddRange(def.PossibleValues);
                        TraceSink.TraceWarning("editor", "{0} enum attribute in material {1} contained invalid possible values (MC = {2}).", enumAttr.Name,
                            materialInstance.ResourceID, materialClass.ResourceID);
                    }
                }
        }

        /// <summary>
        /// Searches only one level of ChildAttributes below each top-level attribute.
        /// </summary>
        private bool HasChildAttribute(string attributeName)
        {
            foreach (var attr in attributes.Values)
                if (attr.ChildAttributes != null)
                    foreach (var child in attr.ChildAttributes)
                        if (child.Name == attributeName)
                            return true;
            return false;
        }

        /// <summary>
        /// Returns one more than the highest ID, with 1 as the floor: IDs 2, 3 and 7 give 8, and an
        /// empty set gives 2.
        /// </summary>
        private int GetNextID()
        {
            var id = 1;
            foreach (var attr in attributes.Values)
                id = Math.Max(id, attr.ID);
            return id + 1;
        }
    }
}
