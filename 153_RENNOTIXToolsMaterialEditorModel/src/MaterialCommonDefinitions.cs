/*
 * Reads a common definitions XML file into two tables used by the material editor: a tree of GUI
 * rollup groups and a dictionary of attribute definitions keyed by name. The constructor creates
 * the rollup list and then calls Load, which fills both from the /Common/GuiRollups and
 * /Common/Attributes/Element nodes. GenerateGuiElements recurses through nested Elements blocks to
 * build groups, lists and leaf controls. SaveGuiGroup writes a group tree back out as XML
 * elements. Attribute definitions are later read by attribute classes through their
 * InitializeFromDefinition overrides.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Xml.Linq;

namespace RENNOTIX.Tools.MaterialEditorModel
{
	using G2Utility = RENNOTIX.Tools.G2Utility;
	using Base = RENNOTIX.Tools.Base;
	using Trace = RENNOTIX.Tools.Trace;
	using System.Linq;

	public sealed class MaterialCommonDefinitions
	{
		/// <summary>
		/// Immutable description of one attribute: its name, class and default value text, plus
		/// every other XML attribute collected in Params.
		/// </summary>
		public sealed class AttributeDefinition
		{
            /// <summary>
            /// This constructor always gives an empty PossibleValues list, whereas the XML
            /// constructor leaves it null when no values are listed.
            /// </summary>
            internal AttributeDefinition( string name, string aclass, string value )
            {
                Name = name;
                Class = aclass;
                Value = value;
                PossibleValues = new List<string>();
                Params = new Dictionary<string, string>();
            }

			/// <summary>
			/// Name, _class and Value must all be present on the node; a missing one makes the
			/// indexer return null and the read throws.
			/// </summary>
			internal AttributeDefinition( XmlNode node )
			{
                Name  = node.Attributes["Name"].Value; // aka. hud_normals_space
				Class = node.Attributes["_class"].Value; // aka. "ZMaterialColorRGBAAttribute"
				Value = node.Attributes["Value"].Value; // aka. "1.0 1.0 1.0 1.0"

				Params = new Dictionary<string, string>();
				foreach (XmlAttribute attr in node.Attributes)
				{
					// Every remaining attribute lands in Params by local name, for example
					// MinValue="0" becomes Params["MinValue"] = "0"; a repeated name would throw
					// from Add.
					if (attr.LocalName != "Name" && attr.LocalName != "_class" && attr.LocalName != "Value" )
					{
						Params.Add(attr.LocalName, attr.Value);
					}
				}

                System.Xml.XmlNodeList nodeList = node.SelectNodes( "PossibleValues/Element" );
				if ( nodeList.Count > 0 ) // aka. Specified "PossibleValues" (for "_class" with "ZMaterialEnumAttribute"?)
				{
					PossibleValues = new List<string>();

					foreach (XmlNode possibleValueNode in nodeList)
					{
						PossibleValues.Add(possibleValueNode.Attributes["Name"].Value);
					}
				}
				else
				{
					// Null rather than empty signals that the definition lists no choices.
					PossibleValues = null;
				}
			}

			public readonly string Name;
			public readonly string Class;
			public readonly string Value;
			public readonly List<string> PossibleValues;
			public readonly Dictionary<string, string> Params;
		}

		/// <summary>
		/// Holds the first definition seen for each name; later duplicates are only traced.
		/// </summary>
		private readonly Dictionary<string, AttributeDefinition> attributeDefinitions = new Dictionary<string, AttributeDefinition>();

		public MaterialCommonDefinitions(string filename)
		{			
			// Must exist before Load runs, since Load appends to it.
			GuiRollUps = new List<MaterialGuiGroup>();
			Load(filename);
		}


		/// <summary>
		/// Writes a group as an Element with _class ZMaterialGuiGroup and booleans as "1" or "0",
		/// then writes children inline. Nested groups recurse and simple elements become one
		/// Element each, while children of any other type are not written.
		/// </summary>
		private static void SaveGuiGroup(MaterialGuiGroup group, XmlWriter writer)
		{
			writer.WriteStartElement("Element");
			writer.WriteAttributeString("_class", "ZMaterialGuiGroup");
			writer.WriteAttributeString("Title", group.Title);
			writer.WriteAttributeString("RemoveIfUnused", group.RemoveIfUnused ? "1" : "0");
			writer.WriteAttributeString("ColumnCount", group.ColumnCount.ToString());
			foreach (var element in group.GuiElements)
			{
				if (element is MaterialGuiGroup)
				{
					SaveGuiGroup(element as MaterialGuiGroup, writer);
				}
				else if (element is MaterialSimpleGuiElement)
				{
					writer.WriteStartElement("Element");
					writer.WriteAttributeString("_class", (element as MaterialSimpleGuiElement).GuiElementClass);
					writer.WriteAttributeString("Name", element.Name);
					writer.WriteAttributeString("Title", element.Title);
					writer.WriteAttributeString("RemoveIfUnused", element.RemoveIfUnused ? "1" : "0");
					writer.WriteEndElement();
				}
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// A missing file leaves both tables empty without any error. An XmlException is traced,
		/// and whatever was added before it stays.
		/// </summary>
		private void Load(string filename)
		{
			try
			{
				if (!File.Exists(filename)) return;

				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;

				doc.Load(filename);

				XmlNode guiRollupsNode = doc.SelectSingleNode("/Common/GuiRollups");
				if (guiRollupsNode != null)
				{
					// Only top-level groups are kept; leaf controls or lists placed directly under
					// GuiRollups are dropped by the type filter.
					GuiRollUps.AddRange(GenerateGuiElements(guiRollupsNode).OfType<MaterialGuiGroup>());
				}

				XmlNodeList attrElements = doc.SelectNodes("/Common/Attributes/Element");
				for (int i = 0; i < attrElements.Count; i++)
				{
					XmlNode el = attrElements[i];
					var def = new AttributeDefinition(el);
					if (!attributeDefinitions.ContainsKey(def.Name))
					{
						attributeDefinitions.Add(def.Name, def);
					}
					else
					{
						Trace.TraceSink.TraceError("editor", "Duplicate key found in MaterialCommonDefinitions. File: {0}, Key: {1}", filename, def.Name);
					}
				}
			}
			catch (XmlException e)
			{
				Trace.TraceSink.TraceError("editor", "Error load MaterialCommonDefinitions file: {0}\nException: {1}", filename, e);
			}
		}

		public List<MaterialGuiGroup> GuiRollUps { get; private set; }

		public IDictionary<string, AttributeDefinition> AttributeDefinitions
		{
			// A new read-only wrapper is made on each access, so callers cannot add or remove
			// definitions.
			get { return new G2Utility.ReadOnlyDictionary<string, AttributeDefinition>( attributeDefinitions ); }
		}

		/// <summary>
		/// Converts each direct Element child of parentNode into a GUI object, in document order.
		/// Nodes with neither _class nor Title are skipped silently.
		/// </summary>
		private static IEnumerable<MaterialGuiElement> GenerateGuiElements(XmlNode parentNode)
		{
			var guiElements = new List<MaterialGuiElement>();

			foreach (XmlNode node in parentNode.SelectNodes("Element"))
			{
				string elementClass = node.GetAttributeString("_class");
				string title        = node.GetAttributeString("Title");
				if (elementClass != null || title != null)
				{
					// Defaults: RemoveIfUnused is false and HasFrame is true; HasFrame is only
					// applied to groups.
					bool removeIfUnused = node.GetAttributeBoolean("RemoveIfUnused", false);
					bool hasFrame = node.GetAttributeBoolean("HasFrame", true);
					string attributeName = node.GetAttributeString("AttributeName");	// Name of the attribute to associate with this GUI element (ZMaterialEnumAttribute).
					string value = node.GetAttributeString("Value");					// A value for the element to set (ZMaterialGuiListItem and ZMaterialGuiEnumCheckBox/ZMaterialGuiRadioButton)
					string description = node.GetAttributeOrElementString("Description");
					// Category takes attributeName as its fallback, so an element without Category
					// is grouped under its attribute name.
					string category = node.GetAttributeOrElementString("Category", attributeName);
                    string visibilityCondition = node.GetAttributeOrElementString( "VisibilityCondition", "" ).Trim();

					// A null class with a Title set falls to default and is traced as unknown,
					// then skipped.
					switch (elementClass)
					{
						case "ZMaterialGuiCheckBox":
						case "ZMaterialGuiColorEditGroup":
                        case "ZMaterialGuiColorRGBAEditGroup":
						case "ZMaterialGuiFloatEditGroup":
						case "ZMaterialGuiIntEditGroup":
						case "ZMaterialGuiEnumCheckBox":
						case "ZMaterialGuiResourceIdentifierEditGroup":
						case "ZMaterialGuiTitle":
						case "ZMaterialGuiRadioButton":
						case "ZMaterialGuiListItem":
						{
								MaterialGuiElement guiElement;

								// Radio buttons and list items carry their Value text; the other
								// leaf classes keep the class name, which SaveGuiGroup writes back
								// as _class.
								if (elementClass == "ZMaterialGuiRadioButton")
								{
									guiElement = new MaterialEnumGuiElement(value);
								}
								else if (elementClass == "ZMaterialGuiListItem")
								{
									guiElement = new MaterialGuiListItem(value);
								}
								else
									guiElement = new MaterialSimpleGuiElement( elementClass );

								// Leaf elements use the title as both Name and Title.
								guiElement.Name = title;
								guiElement.Title = title;
								guiElement.AttributeName = attributeName;
								guiElement.RemoveIfUnused = removeIfUnused;
								guiElement.Description = description;
								guiElement.Category = category;
								guiElement.VisibilityCondition = visibilityCondition;

								guiElements.Add(guiElement);
								continue;
							}
						case "ZMaterialGuiGroup":
							{
								  MaterialGuiGroup group = new MaterialGuiGroup
									{
                                        Title = title,
										AttributeName = attributeName,
										HasFrame = hasFrame,
										RemoveIfUnused = removeIfUnused,
										Description = description,
										GroupType = MaterialGuiGroup.GetGroupType(value),
										ColumnCount = node.GetAttributeInt("ColumnCount", 1),
                                        VisibilityCondition = visibilityCondition,
                                     };

								var groupChildren = node.SelectSingleNode("Elements");
								if (groupChildren != null)
								{
									group.GuiElements.AddRange(GenerateGuiElements(groupChildren));
								}

								guiElements.Add(group);
								continue;
							}
						case "ZMaterialGuiList":
							{
								MaterialGuiList list = new MaterialGuiList
                                {
                                    Name = title,
                                    Title = title,
									AttributeName = attributeName,
									RemoveIfUnused = removeIfUnused,
									Description = description,
                                    VisibilityCondition = visibilityCondition
								};

								var listChildren = node.SelectSingleNode("Elements");
								if (listChildren != null)
								{
									// Only list item children are kept in the list; other element
									// kinds under a list's Elements are discarded.
									G2Utility.CollectionUtil.AddRange(list.Items, GenerateGuiElements(listChildren).OfType<MaterialGuiListItem>());
								}

								guiElements.Add(list);
								continue;
							}
						default:
							Trace.TraceSink.TraceError("editor", "Unknown Gui element in .mcd file: " + elementClass);
							break;
					}
				}
			}

			return guiElements;

		}

	}
}
