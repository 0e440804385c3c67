using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Editor.Model
{
    /// <summary>
    /// A named group of entities shown with its own text color and icon.
    /// </summary>
    public class EntityCategory
    {
        public EntityCategory(string name)
        {
            Name = name;
            Color = Color.Empty;
        }

        public string Name { get; private set; }

        public Color Color { get; set; }

        /// <summary>
        /// Header colors of the category's entities in the graph view; Empty keeps the default.
        /// </summary>
        public Color GraphViewHeaderColor { get; set; }

        public Color GraphViewHeaderTextColor { get; set; }

        public Image Icon { get; set; }

        /// <summary>
        /// Null keeps the font of the view showing the entity.
        /// </summary>
        public FontStyle? FontStyle { get; set; }

        /// <summary>
        /// The key of the category's icon in EntityCategoryManager.CategoryIcons.
        /// </summary>
        public string IconName
        {
            get { return Name; }
        }
    }

    /// <summary>
    /// Gives each entity its category. The editor and its plug-ins register selectors that name the
    /// category of an entity; the first selector naming one decides.
    /// </summary>
    public class EntityCategoryManager : DisposableSingleton<EntityCategoryManager>
    {
        private readonly List<KeyValuePair<string, Func<Entity, string>>> selectors = new List<KeyValuePair<string, Func<Entity, string>>>();
        private readonly Dictionary<string, EntityCategory> categories = new Dictionary<string, EntityCategory>(StringComparer.OrdinalIgnoreCase);
        private readonly ImageList categoryIcons = new ImageList();

        /// <summary>
        /// The icons of the known categories, keyed by EntityCategory.IconName.
        /// </summary>
        public ImageList CategoryIcons
        {
            get
            {
                foreach (var category in categories.Values)
                    AddIcon(category);
                return categoryIcons;
            }
        }

        private void AddIcon(EntityCategory category)
        {
            if (category.Icon != null && !categoryIcons.Images.ContainsKey(category.IconName))
                categoryIcons.Images.Add(category.IconName, category.Icon);
        }

        public void RegisterEntityCategorySelector(string selectorName, Func<Entity, string> selector)
        {
            UnRegisterEntityCategorySelector(selectorName);
            selectors.Add(new KeyValuePair<string, Func<Entity, string>>(selectorName, selector));
        }

        public void UnRegisterEntityCategorySelector(string selectorName)
        {
            selectors.RemoveAll(entry => entry.Key == selectorName);
        }

        /// <summary>
        /// The category of the entity, or null when no selector names one.
        /// </summary>
        public EntityCategory GetCategory(Entity entity)
        {
            foreach (var entry in selectors)
            {
                string name = entry.Value(entity);
                if (!string.IsNullOrEmpty(name))
                {
                    EntityCategory category;
                    if (!categories.TryGetValue(name, out category))
                    {
                        category = new EntityCategory(name);
                        categories.Add(name, category);
                    }
                    AddIcon(category);
                    return category;
                }
            }
            return null;
        }

        /// <summary>
        /// The category of an asset by its resource ID. Selectors name categories of entities
        /// only, so an ID has none here; callers fall back to a category named by the asset.
        /// </summary>
        public EntityCategory GetCategory(ResourceID resourceID)
        {
            return null;
        }

        /// <summary>
        /// The known category of that name, or null.
        /// </summary>
        public EntityCategory FindCategory(string name)
        {
            EntityCategory category;
            return name != null && categories.TryGetValue(name, out category) ? category : null;
        }
    }
}
