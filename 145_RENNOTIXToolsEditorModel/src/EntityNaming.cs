using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using StringComparer = System.StringComparer;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Resource;
using MetaDB;

namespace RENNOTIX.Tools.Editor.Model
{
    /// <summary>
    /// This utility class collects methods related to naming entities.
    /// </summary>
    public static class EntityNaming
    {
        /// <summary>
        /// Returns if the proposed name is valid to use as the name for an entity.
        /// </summary>
        public static bool IsValidName(string name)
        {
            // don't allow empty strings
            if (name.Length == 0)
                return false;

            // check for invalid characters
            if (!HasValidChars(name))
                return false;

            // the name is valid
            return true;
        }

        /// <summary>
        /// Return a name valid name according to naming rules.
        /// </summary>
        public static string GetValidEntityName(string name)
        {
            // Only names that already pass the character rules are length-checked. One longer than
            // 250 characters is cut to 240, ten under the limit.
            if (IsValidName(name))
            {
                const int cMaxNameLength = 250;

                if (name.Length > cMaxNameLength)
                    name = name.Substring(0, cMaxNameLength - 10);

                return name;
            }

            // An empty name fails IsValidName and gets the fixed placeholder. Any other invalid
            // name keeps its length and has its bad characters replaced.
            if (name == "")
                return "Invalid Name";
            else
                return GetValidCharsName(name);
        }

        /// <summary>
        /// Returns name based on ResourceID, to be used when creating new Entities.
        /// </summary>
        public static string GetInitialEntityName(ResourceID entityTypeResourceID)
        {
            // Properties come from the live resource database. GetCachedEntityName reads the same
            // properties from MetaData2 instead.
            return GetEntityName(entityTypeResourceID, Singleton<ResourceDatabase>.Instance.GetResourceProperties);
        }

        /// <summary>
        /// Returns name based on ResourceID, to be used when just reading from the cache (i.e. caching is disabled).
        /// </summary>
        public static string GetCachedEntityName(ResourceID entityTypeResourceID)
        {
            return GetEntityName(entityTypeResourceID, DisposableSingleton<MetaData2>.Instance.GetResourceProperties);
        }
        
        /// <summary>
        /// Ensures that the given entities have unique names as children of the given parent.
        /// </summary>
        /// <returns>Returns a dictionary of the entities and their new names.</returns>
        public static Dictionary<Entity, string> GetUniqueEntityNames(IEnumerable<Entity> entities, Entity parent)
        {
            // create a set of names that must be unique
            var names = new HashSet<string>(
                parent.Children.Select(child => child.Name));

            // add the names from the entities being created
            var newNames = new Dictionary<Entity, string>();
            // Each chosen name is added to the set before the next entity is handled, so two
            // entities in the same batch never get the same name. The set also starts with every
            // existing child name.
            foreach (Entity entity in entities)
            {
                // An entity listed twice overwrites its earlier entry, but the earlier name stays
                // reserved in the set.
                newNames[entity] = GetUniqueEntityName(entity.TypeResource, names, entity.Name);
                names.Add(newNames[entity]);
            }

            return newNames;
        }

        /// <summary>
        /// Returns a unique name by adding suffix or incrementing the entity number.
        /// </summary>
        public static string GetUniqueEntityName(ResourceID entityTypeResourceID, HashSet<string> existingNames, string newName)
        {
            // The lookup ignores case, so "Lamp01" collides with "lamp01".
            if (existingNames.Contains(newName, StringComparer.InvariantCultureIgnoreCase))
            {
                int startingNumber;
                int minimumDigits;
                // startingNumber is the trailing number plus one less than nothing: it is the
                // number already on the name, or 1 if there is none. minimumDigits is the width of
                // that number, or 2 if there is none.
                string baseEntityName = GetBaseName(entityTypeResourceID, newName, out startingNumber, out minimumDigits);

                // Determine the format to use when creating names
                // If the base name already ends in a number, separate it with an underscore
                string format = baseEntityName.EmptyIfNull().LastOrDefault() != '\0' && char.IsDigit(baseEntityName.EmptyIfNull().Last())
                    ? "_{0:D" + minimumDigits + "}"        // name number will look like Name_04
                    : "{0:D" + minimumDigits + "}";        // name number will look like Name04

                // The generated name may not equal the bare base name, even if no sibling uses it.
                // That check is case-sensitive, unlike the sibling check.
                return UniqueStringGenerator.Generate(baseEntityName, startingNumber, format,
                    // callback to see if the name is unique
                    (s) => !existingNames.Contains(s, StringComparer.InvariantCultureIgnoreCase) && s != baseEntityName);
            }

            return newName;
        }

        /// <summary>
        /// Returns a unique name by adding suffix or incrementing the entity number.
        /// </summary>
        public static string GetUniqueEntityName(ResourceID entityTypeResourceID, Entity parent, string name)
        {
            // The name is cleaned first, so both the collision check and the numbering work on the
            // valid form.
            string finalName = GetValidEntityName(name);

            // see if this name is unique
            if (IsNameInUse(null, parent, finalName))
            {
                int index, digits;
                string baseEntityName = GetBaseName(entityTypeResourceID, finalName, out index, out digits);
                // The startingNumber found by GetBaseName is not used here; only the digit width
                // carries over.
                return UniqueStringGenerator.Generate(baseEntityName, string.Empty, digits, GetSiblingNames(null, parent));
            }
            else
            {
                return finalName;
            }
        }

        /// <summary>
        /// Returns a unique name by adding suffix or incrementing the entity number.
        /// </summary>
        public static string GetUniqueEntityName(Entity entity, Entity parent, string name)
        {
            // In this overload the entity itself is left out of the collision check. Keeping its
            // current name therefore does not count as a clash.
            G2Debug.Assert(entity != null);

            string finalName = GetValidEntityName(name);

            // see if this name is unique
            if (IsNameInUse(entity, parent, finalName))
            {
                int index, digits;
                string baseEntityName = GetBaseName(entity.TypeResource, finalName, out index, out digits);
                // Generation still looks at every sibling, including the entity itself, so its
                // current name is never handed back as the new one.
                return UniqueStringGenerator.Generate(baseEntityName, string.Empty, digits, GetSiblingNames(null, parent));
            }
            else
            {
                return finalName;
            }
        }

        public static string GetUniqueEntityName(Entity parent, string name)
        {
            string finalName = GetValidEntityName(name);

            // see if this name is unique
            if (IsNameInUse(null, parent, finalName))
            {
                // No type-based base name here: the whole cleaned name is the stem, numbered with
                // at least two digits.
                return UniqueStringGenerator.Generate(finalName, string.Empty, 2, GetSiblingNames(null, parent));
            }
            else
            {
                return finalName;
            }
        }

        /// <summary>
        /// Returns true if the name is already used by a sibling under the given parent.
        /// </summary>
        public static bool IsNameInUse(Entity currentEntity, Entity parentEntity, string name)
        {
            // An entity with no parent has no siblings, so any name is free.
            if (parentEntity == null)
                return false;

            return GetSiblingNames(currentEntity, parentEntity).Contains(name, StringComparer.InvariantCultureIgnoreCase);
        }

        #region Private Methods
        private static string GetEntityName(ResourceID entityTypeResourceID, Func<ResourceID, Dictionary<string, string>> propertiesProvider)
        {
            // A derived type takes its name from the root of its derivation chain.
            while (entityTypeResourceID.IsDerived)
            {
                entityTypeResourceID = entityTypeResourceID.SourceResourceID;
            }

            // without an extension there are no resource properties to look up; just return the resource ID as a string.
            if (StringUtil.IsNullOrWhiteSpace(entityTypeResourceID.Extension))
                return entityTypeResourceID.ToString();

            Dictionary<string, string> propertyList = propertiesProvider(entityTypeResourceID);
            string logicalType;
            // Only the part after the last dot is kept, e.g. "Game.Props.Light" gives "Light".
            if (propertyList.TryGetValue("LogicalEntityType", out logicalType))
            {
                // most entity types define this resource property. just use it.
                return logicalType.Substring(logicalType.LastIndexOf('.') + 1);
            }
            else
            {
                // if the resource doesn't define its logical type, fall back to the resource name
                string entityName = entityTypeResourceID.ToString();
                // Without the property, the text after the last '/' or '?' and before the next '.'
                // is used, e.g. "props/Lamp.ent" gives "Lamp". If no '.' follows, the whole ID
                // string is returned.
                int start = entityName.LastIndexOfAny(new[] { '/', '?' }) + 1;
                int end = entityName.IndexOf('.', start);
                if (start < end)
                    entityName = entityName.Substring(start, end - start);
                return entityName;
            }
        }

        private static bool IsEnglishLetterOrDigit(char iChar)
        {
            // char.IsNumber accepts any Unicode numeric character, not only 0-9. Letters are
            // limited to ASCII, and the underscore counts as valid.
            if (char.IsNumber(iChar) || (iChar >= 'a' && iChar <= 'z') || (iChar >= 'A' && iChar <= 'Z') || (iChar == '_'))
                return true;
            else
                return false;
        }

        private static bool HasValidChars(string evalName)
        {
            // Trailing spaces make a name invalid. Leading and inner spaces are allowed.
            string trimName = evalName.TrimEnd(new char[] { ' ' });
            if (trimName != evalName)
                return false;

            // check that every character is allowed in a name
            for (int i = 0; i < evalName.Length; ++i)
            {
                char ch = evalName[i];
                if (!IsEnglishLetterOrDigit(ch) && evalName[i] != ' ')
                {
                    return false;
                }
            }
            return true;
        }

        private static string GetValidCharsName(string evalName)
        {
            // Trailing spaces are dropped. A name made only of spaces becomes the placeholder.
            evalName = evalName.TrimEnd(new char[]{' '});
            if (evalName == "")
            {
                evalName = "Invalid Name";
            }

            char[] chars = evalName.ToCharArray();

            for (int i = 0; i < evalName.Length; ++i)
            {
                char ch = chars[i];
                // Every other disallowed character becomes '_' and spaces are kept, so the length
                // is unchanged, e.g. "Door#1 " gives "Door_1".
                if (!IsEnglishLetterOrDigit(ch) && chars[i] != ' ')
                    chars[i] = '_';
            }

            evalName = new string(chars);

            return evalName;
        }

        private static string GetBaseName(Entity entity, out int index, out int digits)
        {
            return GetBaseName(entity.TypeResource, entity.Name, out index, out digits);
        }

        /// <summary>
        /// This function assumes that the initial default name of the entity is EntityType0
        /// </summary>
        private static string GetBaseName(ResourceID entityTypeResourceID, string name, out int index, out int digits)
        {
            // get base name from entity type name

            string baseName = GetInitialEntityName(entityTypeResourceID);

            // get the num prefix of the entity name
            int numIndex = 0;

            // The numeric suffix is searched only after the type's default name. For a type named
            // "Tank2", the name "Tank2" therefore has no suffix, and its 2 stays part of the base.
            if (name.StartsWith(baseName))
                numIndex = baseName.Length;


            // a. look for the number at the end of the name,

            int startNumber = name.Length;
            // Digits are counted backwards from the end. For "Light007" with base "Light", digits
            // = 3, index = 7 and the base is "Light".
            while (startNumber>numIndex && char.IsDigit(name[startNumber - 1]))
                --startNumber;

            // A1. There is no number at the end
            if (startNumber == name.Length)
            {
                // When there is no trailing number, the result means "start at 1, two digits", and
                // the whole name is the base.
                index = 1;
                digits = 2;
                return name;
            }

            // A2. There is a number at the end
            digits = (name.Length - startNumber);
            if (!int.TryParse(name.Substring(startNumber, digits), out index))
            {
                // The trailing digits cannot be read as a number, so treat the whole name as the base.
                index = 1;
                digits = 2;
                return name;
            }

            return name.Substring(0, startNumber);
        }

        private static IEnumerable<string> GetSiblingNames(Entity currentEntity, Entity parentEntity)
        {
            // currentEntity, if given, must be a child of parentEntity. It is left out of the
            // result.
            G2Debug.Assert(currentEntity == null || currentEntity.Parent == parentEntity);

            return from child in parentEntity.Children
                   where child != currentEntity
                   select child.Name;
        }
        #endregion
    }
}
