/*
 * Plain data classes describing the controls of a material's editor panel. The base element is
 * bound to an attribute by name and carries a title, a category and a visibility condition.
 * Subclasses cover a single control, an enum radio option, a list of items, and a group that nests
 * further elements.
 */
using System.Collections.Generic;

namespace RENNOTIX.Tools.MaterialEditorModel
{
    public class MaterialGuiElement
    {
        /// <summary>
        /// Every string property starts empty except Description, which stays null.
        /// </summary>
        public MaterialGuiElement()
        {
            Name = string.Empty;
            Title = string.Empty;
            AttributeName = string.Empty;
            Category = string.Empty;
            RemoveIfUnused = false;
            VisibilityCondition = string.Empty;
        }

        public string Name { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string AttributeName { get; set; }

        public string Category { get; set; }

        public bool RemoveIfUnused { get; set; }

        public string VisibilityCondition { get; set; }
    }

    public class MaterialSimpleGuiElement : MaterialGuiElement
    {
        public MaterialSimpleGuiElement(string guiElementClass)
        {
            GuiElementClass = guiElementClass;
        }

        public string GuiElementClass { get; set; }
    }

    public class MaterialEnumGuiElement : MaterialGuiElement
    {
        public MaterialEnumGuiElement(string value)
        {
            Value = value;
        }

        public string Value { get; set; }

        /// <summary>
        /// Fixed and read-only: every enum option uses this same control class.
        /// </summary>
        public string GuiElementClass => "ZMaterialGuiRadioButton";
    }

    public class MaterialGuiList : MaterialGuiElement
    {
        public MaterialGuiList()
        {
            Items = new List<MaterialGuiListItem>();
        }

        /// <summary>
        /// Read-only reference; items are added to the list created by the constructor.
        /// </summary>
        public IList<MaterialGuiListItem> Items { get; }
    }

    public class MaterialGuiListItem : MaterialGuiElement
    {
        public MaterialGuiListItem(string value)
        {
            Value = value;
        }

        public string Value { get; set; }
    }

    public class MaterialGuiGroup : MaterialGuiElement
    {
        // ReSharper disable UnusedMember.Local
        public enum EGroupType
        {
            eGroupPanel,
            eTabController,
            eTabPage
        }

        // ReSharper restore UnusedMember.Local
        private EGroupType groupType;

        private int columnCount;

        /// <summary>
        /// Child elements of the group, which may themselves be groups, so groups form a tree.
        /// </summary>
        private readonly List<MaterialGuiElement> guiElements;

        /// <summary>
        /// Groups are framed unless HasFrame is set to false; ColumnCount starts at 0.
        /// </summary>
        private bool hasFrame = true;

        public MaterialGuiGroup()
        {
            guiElements = new List<MaterialGuiElement>();
        }

        public bool HasFrame
        {
            get { return hasFrame; }
            set { hasFrame = value; }
        }

        public int ColumnCount
        {
            get { return columnCount; }
            set { columnCount = value; }
        }

        public List<MaterialGuiElement> GuiElements => guiElements;

        public EGroupType GroupType
        {
            get { return groupType; }
            set { groupType = value; }
        }

        /// <summary>
        /// Maps the text form to a group type. "TabController" and "TabPage" are matched exactly,
        /// and any other value, including null, gives eGroupPanel.
        /// </summary>
        public static EGroupType GetGroupType(string values)
        {
            var groupType = EGroupType.eGroupPanel;
            switch (values)
            {
                case "TabController":
                    groupType = EGroupType.eTabController;
                    break;
                case "TabPage":
                    groupType = EGroupType.eTabPage;
                    break;
            }

            return groupType;
        }
    }
}
