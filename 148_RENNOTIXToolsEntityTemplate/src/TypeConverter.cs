/*
 * Builds an EntityType from a ClassInfo by walking the class and its base classes breadth-first
 * through a queue. The walk collects supported type names, properties tagged INIT, and input and
 * output pins, and each of these must have a type known to the collection. After the walk,
 * attribute overrides are computed separately: they follow only the first base whose name starts
 * with "Z" up the chain, and then the class's own attributes are merged in. The pin and property
 * overloads convert single members into TypeSystem forms, resolving each type to a ResourceID and
 * filling in default attributes.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Moduleinfo;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Tools.EntityTemplate
{
	public class TypeConverter
	{
		public static EntityType ConvertToEntityType(ClassInfo classInfo, Moduleinfo.TypeCollection collectedTypes)
		{
			// The EntityType is created from classInfo.entity and then filled in place by Convert.
			EntityType result = new EntityType(classInfo.entity);
			Convert(classInfo, result, collectedTypes);
			return result;
		}
		public static void Convert(ClassInfo classInfo, EntityType result, Moduleinfo.TypeCollection collectedTypes)
		{
			Queue<ClassInfo> classesToProcess = new Queue<ClassInfo>();
			classesToProcess.Enqueue(classInfo);
			// The Contains checks keep SupportedTypes free of duplicates; nothing else records
			// which classes were already queued.
			while (classesToProcess.Count > 0)
			{
				ClassInfo currentClass = classesToProcess.Dequeue();

				if (!result.SupportedTypes.Contains(currentClass.name))
					result.SupportedTypes.Add(currentClass.name);

				foreach (var baseClass in currentClass.baseClasses) {
					if (!result.SupportedTypes.Contains(baseClass.type))
						result.SupportedTypes.Add(baseClass.type);
					// A base missing from the collection is still listed as a supported type, but
					// its members are not walked.
					var subTree = collectedTypes.FindClassInfo(baseClass.type);
					if (subTree != null)
						classesToProcess.Enqueue(subTree);
				}

				foreach (var prop in currentClass.properties)
				{
					if (prop.attributes.FindIndex(a => a.Name == "INIT") != -1) //interested only in INIT attributes
					{
						// An unknown type throws and aborts the conversion, leaving result partly
						// filled.
						if (!collectedTypes.ContainsType(prop.Type))
						{
                            TraceSink.TraceError("struct tagging", prop.Type + " might need a REGISTERSTRUCT tag");
							throw new Moduleinfo.ConvertException(string.Format("Property '{0}' on '{1}' has invalid type '{2}'", prop.Name, result.TypeName, prop.Type));
						}
						result.PropertyInfos.Add(Convert(prop, collectedTypes));
					}
				}

				foreach (var pinInfo in currentClass.inputPins)
				{
					if (!collectedTypes.ContainsType(pinInfo.type))
					{
                        TraceSink.TraceError("struct tagging", pinInfo.type + " might need a REGISTERSTRUCT tag");
                        throw new Moduleinfo.ConvertException(string.Format("Input pin '{0}' on '{1}' has invalid type '{2}'", pinInfo.name, result.TypeName, pinInfo.type));
					}
					result.InputPinInfos.Add(Convert(pinInfo, collectedTypes));
				}

				foreach (var pinInfo in currentClass.outputPins)
				{
					if (!collectedTypes.ContainsType(pinInfo.type))
					{
                        TraceSink.TraceError("struct tagging", pinInfo.type + " might need a REGISTERSTRUCT tag");
                        throw new Moduleinfo.ConvertException(string.Format("Output pin '{0}' on '{1}' has invalid type '{2}'", pinInfo.name, result.TypeName, pinInfo.type));
					}
					result.OutputPinInfos.Add(Convert(pinInfo, collectedTypes));
				}
			}

			// Overrides come from the starting class only, independent of the queue walk.
			result.AttributeOverrides = ComputeAttributeOverrides(classInfo, collectedTypes);
		}

		private static MultiMap<string, string> ComputeAttributeOverrides(ClassInfo classInfo, Moduleinfo.TypeCollection collectedTypes) {
			var attributes = new MultiMap<string, string>();

			// Get inherited attributes.
			foreach (var type in classInfo.baseClasses) {
				// Only the first base whose name starts with "Z" is followed; both paths below end
				// the loop with break.
				if (!type.type.StartsWith("Z"))
					continue;

				var baseClass = collectedTypes.FindClassInfo(type.type);
				if (baseClass == null)
					break;

				// This recursion goes up the chain, so the inherited map already holds every
				// ancestor's merged overrides.
				attributes = ComputeAttributeOverrides(baseClass, collectedTypes);
				// ABSTRACT is special: Only the most derived class determines abstractness.
				attributes.Remove("ABSTRACT");
				break;
			}

			// Merge in our own overrides.
			var ownOverrides = TypeAttributesParser.ParseAttributes(classInfo.fullPropertyList ?? "");
			EntityType.MergeAttributeOverrides(attributes, ownOverrides);
			return attributes;
		}

		public static TypeSystem.PinInfo Convert(Moduleinfo.PinInfo pinInfo, Moduleinfo.TypeCollection collectedTypes)
		{
			ResourceID resourceID = collectedTypes.GetResourceID( pinInfo.type );
			string displayName = pinInfo.name;
			// The display name falls back to the pin name when it is null or empty.
			if (pinInfo.displayName != null && pinInfo.displayName.Length > 0)
				displayName = pinInfo.displayName;
			return new TypeSystem.PinInfo(pinInfo.name, displayName, resourceID, pinInfo.helptext);
		}

		public static TypeSystem.PropertyInfo Convert(Moduleinfo.PropertyInfo propertyInfo, Moduleinfo.TypeCollection collectedTypes)
		{
			ResourceID resourceID = collectedTypes.GetResourceID(propertyInfo.Type);
			if (resourceID == null)
				throw new G2Exception($"Unknown type: '{propertyInfo.Type}'");

			var attributes = new Dictionary<string, string>();
			foreach (var attribute in propertyInfo.attributes) {
				// Duplicate attribute names on one property throw instead of overwriting.
				if (attributes.ContainsKey(attribute.Name))
					throw new System.ApplicationException($"Duplicate attribute {attribute.Name} on property {propertyInfo.Name}");
				attributes.Add(attribute.Name, attribute.Value);
			}

			string name = propertyInfo.Type;

			// Expand "TArray<T>" into "T".
			const string TArrayPrefix = "TArray<";
			// Example: "TArray<TEntityRef<IFoo>>" cuts between the first '<' and the last '>' to
			// give "TEntityRef<IFoo>", which the next block then handles.
			if (name.StartsWith(TArrayPrefix)) {
				int start = name.IndexOf('<') + 1;
				int end = name.LastIndexOf('>');
				name = name.Substring(start, end - start);
				name = name.Trim();
			}

			// Expand entity ptrs into CppInterface constraints.
			const string TEntityRefPrefix = "TEntityRef<";
			if (name.StartsWith(TEntityRefPrefix)) {
				int start = name.IndexOf('<') + 1;
				int end = name.LastIndexOf('>');
				string intfcType = name.Substring(start, end - start).Trim();

				// References to plain IEntity add no constraint; for IFoo with an existing
				// CONSTRAINT "X", the result is "X, CppInterface(IFoo)".
				if (intfcType != "IEntity") {
					// Add "CppInterface(...)" to "CONSTRAINT" attribute.
					string constraint = "";
					// TryGetValue leaves constraint null when the key is absent; IsNullOrEmpty
					// covers that, and concatenating onto null yields just the appended text.
					attributes.TryGetValue("CONSTRAINT", out constraint);
					if (!string.IsNullOrEmpty(constraint))
						constraint += ", ";
					constraint += "CppInterface(" + intfcType + ")";
					attributes["CONSTRAINT"] = constraint;
				}
			}

			// Fall back to code-generated attributes.
			string dName = "";
			attributes.TryGetValue("DISPLAYNAME", out dName);
			if (string.IsNullOrEmpty(dName))
				attributes["DISPLAYNAME"] = propertyInfo.Name;

			// Add is used, so a property whose source attributes already contain READABLE or
			// INITTIME throws ArgumentException.
			attributes.Add("READABLE", "True");
			attributes.Add("INITTIME", "True");

			return new TypeSystem.PropertyInfo(propertyInfo.Name, resourceID, attributes);
		}
	}
}
