/*
 * Decides whether one entity matches a search condition on field names and, optionally, field
 * values, and renders, dumps and XML-serializes that condition. SetFieldNameChecking turns the
 * field-name pattern into either an exact name or an anchored, case-insensitive regex. Check asks
 * FindFields for candidate fields, wraps each in a FieldAccessor, tests its value against
 * ValueExpression and records hits in the search context. For entity data without a proxy entity,
 * the search walks the data itself, its template root, then its chain of type resources, loading
 * entity types or template data as it goes. Exposed properties are resolved through child
 * entities, and each child's search context is cached in the document store's Results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.EntityModel.Serialization;
using RENNOTIX.Tools.EntityTemplate;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Base.Model.EntityDataAccess;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Editor.EntityAccess;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Tools.SceneSearchEngine
{
    /// <summary>
    /// An expression for checking entities by name, type or property values.
    /// </summary>
    public sealed class ComparisonExpression : IEntitySearchExpression, IXmlSerializable
    {
        /// <summary>
        /// Lists exactly the operators that operatorStrings can print. HasSimpleValueExpression
        /// checks membership here so that the Name/Type shorthand in ToExpressionText only uses
        /// operators the dictionary has keys for.
        /// </summary>
        static private readonly EntitySearchOperator[] validSimpleOps = { EntitySearchOperator.Equals, EntitySearchOperator.NotEquals, EntitySearchOperator.Match, EntitySearchOperator.NotMatch };
        /// <summary>
        /// Accessors applied, in this order, to each entity data examined in the first phase of
        /// FindInEntityData. Exposed properties are handled separately there because they may need
        /// alias resolution.
        /// </summary>
        static private List<IEntityDataAccessor> entityDataAccessors = new List<IEntityDataAccessor>()
            { 
                Singleton<EntityDataNameAccessor>.Instance
                , Singleton<EntityDataTypeAccessor>.Instance
                , Singleton<EntityDataPropertiesAccessor>.Instance
            };

        /// <summary>
        /// Anchored pattern that matches any name containing no parentheses, so "Position" matches
        /// but "(Position)" does not. Paired with the Match operator it marks an expression that
        /// tests the values of any property; ToExpressionText and NeedParenthesisForText recognise
        /// that case by comparing against this exact string.
        /// </summary>
        public const string ANY_PROPERTY_REGEXP = @"^[^\(\)]*$";

        #region Displaying Support
        /// <summary>
        /// Maps each operator to its display text. ToExpressionText indexes this dictionary
        /// directly, so it relies on the operator being one of these four keys.
        /// </summary>
        static private readonly Dictionary<EntitySearchOperator, string> operatorStrings = new Dictionary<EntitySearchOperator, string>()
        {
            { EntitySearchOperator.Equals, " = " },
            { EntitySearchOperator.NotEquals, " != " },
            { EntitySearchOperator.Match, " == " },
            { EntitySearchOperator.NotMatch, " !== " },
        };
        #endregion // Displaying Support

        #region FieldAccessor

        /// <summary>
        /// Binds one found field name to a way of reading its value, so Check can read the value
        /// and report the accessor's Name without knowing where the field came from. Check passes
        /// FieldName.Name as the argument to GetValue.
        /// </summary>
        abstract class FieldAccessor
        {
            public abstract object GetValue(string fieldName);
            public abstract string Name { get; }

            public FieldName FieldName { get; private set; }

            public FieldAccessor(FieldName fieldName) { FieldName = fieldName; }
        }

        /// <summary>
        /// Reads a field from raw EntityData through an IEntityDataAccessor; used on the path where
        /// no proxy Entity exists.
        /// </summary>
        class DataFieldAccessor : FieldAccessor
        {
            IEntityDataAccessor accessor;
            EntityData data;

            public DataFieldAccessor(IEntityDataAccessor accessor, EntityData data, FieldName fieldName) : base(fieldName) { this.accessor = accessor; this.data = data; }

            public override object GetValue(string fieldName) { return accessor.GetValue(data, fieldName); }

            public override string Name { get { return accessor.Name; } }
        }

        /// <summary>
        /// Holds a value already extracted from another search context, so GetValue ignores its
        /// argument and returns the stored value. FindProperties creates these for aliased exposed
        /// properties.
        /// </summary>
        class DirectValueAccessor : FieldAccessor
        {
            object value;
            string name;

            public DirectValueAccessor(FieldName fieldName, object value, string name) : base(fieldName) { this.value = value; this.name = name; }

            public override object GetValue(string fieldName) { return value; }

            public override string Name { get { return name; } }
        }

        /// <summary>
        /// Reads a field from a proxy Entity through an IEntityAccessor; used by FindInEntity.
        /// </summary>
        class EntityFieldAccessor : FieldAccessor
        {
            IEntityAccessor accessor;
            Entity entity;

            public EntityFieldAccessor(IEntityAccessor accessor, Entity entity, FieldName fieldName) : base(fieldName) { this.accessor = accessor; this.entity = entity; }

            public override object GetValue(string fieldName) { return accessor.GetValue(entity, fieldName); }

            public override string Name { get { return accessor.Name; } }
        }

        /// <summary>
        /// Reads from a loaded entity type definition rather than from instance data. The value is
        /// the property's default, or null if the type has no property of that name, and every
        /// instance reports the fixed name "(Properties)".
        /// </summary>
        class TypeFieldPropertiesAccessor : FieldAccessor
        {
            EntityType entityType;

            public TypeFieldPropertiesAccessor(EntityType entityType, FieldName fieldName) : base(fieldName) { this.entityType = entityType; }

            public override object GetValue(string fieldName)
            {
                PropertyInfo info;
                if (entityType.TryGetPropertyInfo(fieldName, out info))
                    return Editor.Model.Util.GetDefaultValue(info);
                return null;
            }

            public override string Name { get { return "(Properties)"; } }
        }
        #endregion

        #region Construction
        /// <summary>
        /// Construct an entity ComparisonExpression based on the name of a desired field
        /// or properties/functions to check against all found fields.
        /// </summary>
        /// <param name="fieldName">The property name to check against</param>
        public ComparisonExpression(string fieldName, EntitySearchOperator fieldNameOperator)
        {
            // ValueExpression stays null here, so Check accepts every field whose name matches,
            // whatever its value.
            G2Debug.Assert(fieldName != null);
            SetFieldNameChecking(fieldName, fieldNameOperator);
        }

        /// <summary>
        /// Construct an entity ComparisonExpression.
        /// 
        /// fieldName - The field name to check against
        /// valueExpression - The value to compare against.
        /// </summary>
        public ComparisonExpression(string fieldName, EntitySearchOperator fieldNameOperator, object valueExpression, EntitySearchOperator valueOperator)
        {
            G2Debug.Assert(!string.IsNullOrEmpty(fieldName));
            G2Debug.Assert(valueExpression != null);

            SetFieldNameChecking(fieldName, fieldNameOperator);
            // The raw value and its operator are wrapped in a ComparisonValueExpression, which
            // ToExpressionText can later recognise as a simple comparison.
            ValueExpression = new ComparisonValueExpression(valueExpression, valueOperator);
        }

        /// <summary>
        /// Construct an entity ComparisonExpression with an IValueExpression as the rhs operation to compare against
        /// </summary>
        /// <param name="fieldName">The field name to operator upon</param>
        /// <param name="fieldNameOperator">The operation we want to do upon our field name (i.e Property == "dest" (where Property is the FieldName)</param>
        /// <param name="valueExpression">The rhs operation we want to compare against.</param>
        public ComparisonExpression(string fieldName, EntitySearchOperator fieldNameOperator, IValueExpression valueExpression)
        {
            G2Debug.Assert(!string.IsNullOrEmpty(fieldName));
            G2Debug.Assert(valueExpression != null);

            SetFieldNameChecking(fieldName, fieldNameOperator);
            ValueExpression = valueExpression;
        }

        /// <summary>
        /// Create a comparison expression based on an entity name and an optional comparison operator
        /// </summary>
        static public ComparisonExpression Name(string nameExpression, EntitySearchOperator op)
        {
            // Uses the name accessor's own Name as the field name with Equals. As long as that
            // name has no '*' or '?', no regex is built, so the fast path in FindInEntity and
            // FindInEntityData picks that accessor directly. Example: Name("door", Match) renders
            // as Name == "door".
            return new ComparisonExpression(
                Singleton<EntityNameAccessor>.Instance.Name, EntitySearchOperator.Equals, nameExpression, op);
        }

        /// <summary>
        /// Create a comparison expression based on an entity type and an optional comaparison operator
        /// </summary>
        static public ComparisonExpression Type(string typeExpression, EntitySearchOperator op)
        {
            // Works like Name but uses the type accessor's name. For example,
            // Type("entities.class", Equals) renders as Type = "entities.class".
            return new ComparisonExpression(
                Singleton<EntityTypeAccessor>.Instance.Name, EntitySearchOperator.Equals, typeExpression, op);
        }

        static public ComparisonExpression PropertyName(string propertyNameExpression, EntitySearchOperator op)
        {
            // Name-only test: the operator applies to the property name, and no value test is set.
            return new ComparisonExpression(propertyNameExpression, op);
        }

        static public ComparisonExpression PropertyValue(object valueExpression, EntitySearchOperator op)
        {
            // Tests the value of every property whose name has no parentheses. ToExpressionText
            // prints only the value part for this form.
            return new ComparisonExpression(ANY_PROPERTY_REGEXP, EntitySearchOperator.Match,
                valueExpression, op);
        }

        static public ComparisonExpression PropertyValue(IValueExpression valueExpression)
        {
            return new ComparisonExpression(ANY_PROPERTY_REGEXP, EntitySearchOperator.Match,
                valueExpression);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Compiled, anchored, case-insensitive pattern for field names, or null when FieldName is
        /// compared by plain equality. A null value also enables the direct accessor lookup in
        /// FindInEntity and FindInEntityData. It is not serialized; ReadXml rebuilds it.
        /// </summary>
        private Regex fieldNameExpression;
        /// <summary>
        /// A string name of the field we want to receive a comparison of
        /// </summary>
        public string FieldName { get; private set; }
        /// <summary>
        /// A way to compare property names to the Field name.  Used to specify what kind of comparison type to
        /// use between the property name and the field name
        /// </summary>
        public EntitySearchOperator FieldNameOperator { get; private set; }
        /// <summary>
        /// A field that stores the rhs we want to check against (an object type where each sub-class compares the rhs in a different way)
        /// </summary>
        public IValueExpression ValueExpression { get; private set; }
        #endregion

        #region IEntitySearchExpression Implentation
        /// <summary>
        /// Check to see if an expression passes
        /// </summary>
        /// <returns>True if the expression passes, false if it doesn't</returns>
        public bool Check(ISearchContext context)
        {
            // Every found field is visited without stopping at the first hit, so all matching
            // fields end up in ExtractedValues. The result is true if at least one field matched,
            // and false when no fields were found.
            bool pass = false;
            EntityData e = context.EntityData;
            foreach (FieldAccessor accessor in FindFields(e, context.DocumentStore))
            {
                if (ValueExpression == null)
                {
                    // Name-only search: the field's presence is the match, so it is recorded with
                    // a null value.
                    context.ExtractedValues.Add(new FieldInfo(accessor.Name, accessor.FieldName, null));
                    pass = true;
                }
                else
                {
                    // The value is read only when a value test exists, and the field's name is
                    // passed to the accessor.
                    object value = accessor.GetValue(accessor.FieldName.Name);
                    if (ValueExpression.Check(value))
                    {
                        context.ExtractedValues.Add(new FieldInfo(accessor.Name, accessor.FieldName, value));
                        pass = true;
                    }
                }
            }

            return pass;
        }

        /// <summary>
        /// Converts an entity search expression into a textual form for users to use and edit.
        /// Here's some examples...
        /// Name = "search string"
        /// Type = "entities.class"
        /// PropertyName = "Coordinates"
        /// PropertyName = "Rotate" where (Rotate <= "90")
        /// PropertyName = "Coordinates" where (X >= "20" && X <= "50") || (Y >= "20" && Y <= "50")
        /// </summary>
        /// <returns></returns>
        public string ToExpressionText()
        {
            // The checks run in this order: Name/Type shorthand, name-only, value on any property,
            // then the general "PropertyName ... where (...)" form. The shorthand requires
            // HasSimpleValueExpression, which guarantees that both the cast to
            // ComparisonValueExpression and the string cast of RHS succeed.
            if (FieldName == Singleton<EntityNameAccessor>.Instance.Name && HasSimpleValueExpression())
            {
                ComparisonValueExpression cve = (ComparisonValueExpression)ValueExpression;
                return "Name" + operatorStrings[cve.Operator] + "\"" + (string)cve.RHS + "\"";
            }

            if (FieldName == Singleton<EntityTypeAccessor>.Instance.Name && HasSimpleValueExpression())
            {
                ComparisonValueExpression cve = (ComparisonValueExpression)ValueExpression;
                return "Type" + operatorStrings[cve.Operator] + "\"" + (string)cve.RHS + "\"";
            }

            // With no value test, only the property-name condition is printed, e.g. PropertyName =
            // "Coordinates".
            if (ValueExpression == null)
            {
                return "PropertyName" + operatorStrings[FieldNameOperator] + "\"" + FieldName + "\"";
            }

            // The any-property form, as built by PropertyValue, prints just the value expression's
            // own text.
            if (FieldName == ANY_PROPERTY_REGEXP && FieldNameOperator == EntitySearchOperator.Match)
            {
                return ValueExpression.ToExpressionText();
            }

            // General form. For example, a Match on "Rot.*" with a value test prints PropertyName
            // == "Rot.*" where (...), with the value text inside the parentheses.
            return string.Format("PropertyName{0}\"{1}\" where ({2})",
                operatorStrings[FieldNameOperator], FieldName, ValueExpression.ToExpressionText());
        }

        internal bool NeedParenthesisForText
        {
            get
            {
                // True in the any-property case with a value test, where ToExpressionText emits
                // the value expression's text with no PropertyName wrapper around it.
                return (FieldName == ANY_PROPERTY_REGEXP && FieldNameOperator == EntitySearchOperator.Match
                            && ValueExpression != null);
            }
        }

        bool HasSimpleValueExpression()
        {
            ComparisonValueExpression cve = ValueExpression as ComparisonValueExpression;
            // An expression counts as simple when the field-name operator is Equals, the value
            // side is a ComparisonValueExpression using one of the four printable operators, and
            // the RHS is a string that can be quoted directly.
            return (FieldNameOperator == EntitySearchOperator.Equals &&
                cve != null &&
                validSimpleOps.Contains(cve.Operator) &&
                cve.RHS is string);
        }

        public void Dump(StringBuilder output, string indent)
        {
            // Writes one line with the indent, the operator and the field name; the value
            // expression is nested beneath it with four extra spaces of indent.
            output.AppendFormat("{0}Field {1} {2}\n", indent, FieldNameOperator, FieldName);
            if (ValueExpression != null)
            {
                ValueExpression.Dump(output, indent + "    ");
            }
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Elements must come in the order WriteXml writes them: FieldName, then
            // FieldNameOperator, then an optional Value. Enum.Parse throws on an operator name it
            // does not recognise.
            string fieldName = reader.ReadElementString("FieldName");
            EntitySearchOperator fnop = (EntitySearchOperator)Enum.Parse(typeof(EntitySearchOperator), reader.ReadElementString("FieldNameOperator"));
            // Rebuilds fieldNameExpression, which is not stored in the XML.
            SetFieldNameChecking(fieldName, fnop);
            // A missing Value element leaves ValueExpression null, which makes this a name-only
            // expression.
            if (reader.IsStartElement("Value"))
            {
                reader.ReadStartElement("Value");
                ValueExpression = EntitySearchExpressionHelper.ReadValueExpressionXml(reader);
                reader.ReadEndElement();
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // Only the pattern text and the operator are written; the compiled regex is derived
            // again on reading.
            writer.WriteElementString("FieldName", FieldName);
            writer.WriteElementString("FieldNameOperator", FieldNameOperator.ToString());
            if (ValueExpression != null)
            {
                writer.WriteStartElement("Value");
                EntitySearchExpressionHelper.WriteValueExpressionXml(writer, ValueExpression);
                writer.WriteEndElement();
            }
        }
        #endregion

        /// <summary>
        /// For XML Serialization's sake ...
        /// </summary>
        private ComparisonExpression()
        {
        }

        #region Field Reading

        /// <summary>
        /// Search for matching field values in the source EntityData.
        /// </summary>
        /// <param name="sourceEntityData">Entity data to search.</param>
        /// <param name="documentStore"></param>
        /// <returns>Returns accessors for the fields whose names match the field name expression.</returns>
        private IEnumerable<FieldAccessor> FindFields(
            EntityData sourceEntityData, DocumentStore documentStore)
        {
            Entity entity;
            // When a proxy Entity exists for the data, it is searched through entity accessors;
            // otherwise the raw data and its type chain are walked. Both branches are lazy
            // iterators, so no search runs until Check enumerates them.
            entity = Entity.TryGetProxy(sourceEntityData);
            if (entity == null)
            {
                foreach (FieldAccessor accessor in FindInEntityData(sourceEntityData, documentStore))
                    yield return accessor;
            }
            else
            {
                foreach (FieldAccessor accessor in FindInEntity(entity))
                    yield return accessor;
            }
        }

        private IEnumerable<FieldAccessor> FindInEntity(Entity entity)
        {
            FieldAccessor last;
            IEntityAccessor accessor;

            // Fast path: when FieldName is an exact name that is also an accessor's name, that
            // accessor is selected and all of its fields are returned without filtering.
            if (fieldNameExpression == null && Singleton<EntityAccessorManager>.Instance.TryGetAccessor(FieldName, out accessor))
            {
                foreach (FieldName fname in accessor.GetFields(entity))
                {
                    last = new EntityFieldAccessor(accessor, entity, fname);
                    yield return last;
                }
                yield break;
            }

            // Otherwise every registered accessor is scanned, and each of its fields is kept only
            // if its name or display name passes CheckFieldName.
            foreach (IEntityAccessor acc in Singleton<EntityAccessorManager>.Instance.Accessors)
            {
                foreach (FieldName fname in acc.GetFields(entity))
                {
                    if (CheckFieldName(fname))
                    {
                        last = new EntityFieldAccessor(acc, entity, fname);
                        yield return last;
                    }
                }
            }
        }

        private IEnumerable<FieldAccessor> FindInEntityData(
            EntityData sourceEntityData, DocumentStore documentStore)
        {
            FieldAccessor last;
            IEntityDataAccessor dataSourceType;

            // Same fast path as in FindInEntity, using entity data accessors; it skips both the
            // template and type-chain phases.
            if (fieldNameExpression == null &&
                Singleton<EntityDataAccessorManager>.Instance.TryGetAccessor(FieldName, out dataSourceType))
            {
                foreach (FieldName fname in dataSourceType.GetFields(sourceEntityData))
                {
                    last = new DataFieldAccessor(dataSourceType, sourceEntityData, fname);
                    yield return last;
                }
                yield break;
            }

            // Type resources already expanded in the second phase. This keeps the same type from
            // being loaded and reported more than once.
            List<ResourceID> processedResources = new List<ResourceID>();
            // Holds the data still to visit. The first phase only enumerates the stack; the second
            // phase pops from it and may push more.
            Stack<EntityData> toCheckData = new Stack<EntityData>(1);
            // add source entity data...
            toCheckData.Push(sourceEntityData);
            // if source entity data is an instance we'll add the template entity data...
            if (sourceEntityData.TypeResource != null && IsTemplate(sourceEntityData.TypeResource))
            {
                // For an instance of a template, the template's root data is searched as well.
                // Because it is pushed second, it is enumerated first, since a stack enumerates
                // from the top.
                EntityData templateEntityDataRoot = GetTemplateEntityDataRoot(documentStore, sourceEntityData.TypeResource);
                if (templateEntityDataRoot != null)
                    toCheckData.Push(templateEntityDataRoot);
            }

            // First phase: fields found directly on the instance and on its template root.
            foreach (EntityData data in toCheckData)
            {
                foreach (IEntityDataAccessor accessor in entityDataAccessors)
                {
                    foreach (FieldName fname in accessor.GetFields(data))
                    {
                        if (!CheckFieldName(fname))
                            continue;

                        last = new DataFieldAccessor(accessor, data, fname);
                        yield return last;
                    }
                }
                // For exposed properties with a value test, the value comes from the aliased
                // child's own search; a name-only search just reports the exposed field itself.
                foreach (FieldName fname in Singleton<EntityDataExposedPropertiesAccessor>.Instance.GetFields(data))
                {
                    if (!CheckFieldName(fname))
                        continue;
                    if (ValueExpression != null)
                    {
                        foreach (FieldAccessor acc in FindProperties(data, fname, documentStore))
                            yield return acc;
                    }
                    else
                    {
                        last = new DataFieldAccessor(Singleton<EntityDataExposedPropertiesAccessor>.Instance, data, fname);
                        yield return last;
                    }
                }
            }

            // Second phase: follow the type resource of each popped data. GetFieldAccessors may
            // push newly loaded entity data, which carries the walk further up the type chain. The
            // walk stops at a class type, an unloadable type, an already processed type, or data
            // with no type resource.
            while (toCheckData.Count > 0)
            {
                EntityData nextData = toCheckData.Pop();
                
                // Data without a type resource, or whose type was already processed, adds nothing.
                if (nextData.TypeResource == null || processedResources.Contains(nextData.TypeResource))
                    continue;

                // A template type resource is replaced by its template root data, so the type
                // checked below becomes that root's own type.
                if (IsTemplate(nextData.TypeResource))
                {
                    EntityData templateEntityDataRoot = GetTemplateEntityDataRoot(documentStore, nextData.TypeResource);
                    if (templateEntityDataRoot != null)
                        nextData = templateEntityDataRoot;
                }

                ResourceID nextCheck = nextData.TypeResource;
                // An aspect type stands for a list of types; each non-null type from GetTypeList
                // is searched in turn.
                if (AspectUtil.IsAspectTypeResource(nextCheck))
                {
                    List<ResourceID> derivedResourceTypes = AspectUtil.GetTypeList(nextCheck, /*includeNulls=*/ false);
                    foreach (ResourceID subType in derivedResourceTypes)
                        foreach (FieldAccessor fieldAccess in GetFieldAccessors(documentStore, subType, toCheckData))
                            yield return fieldAccess;
                }
                else
                {
                    ResourceID nextResource = nextCheck.InnermostSourceResourceID;
                    // Types whose innermost source is null or empty, or whose characteristic name
                    // starts with "$Scene", are skipped. Because continue bypasses the Add below,
                    // they are not recorded as processed.
                    if (nextResource.IsNullOrEmpty() || nextResource.CharacteristicName.StartsWith("$Scene"))
                        continue;

                    foreach (FieldAccessor fieldAccess in GetFieldAccessors(documentStore, nextCheck, toCheckData))
                        yield return fieldAccess;
                }
                // The type is recorded after its fields have been yielded. The key is the possibly
                // template-replaced type, which is not necessarily the one tested at the top of
                // the loop.
                processedResources.Add(nextCheck);
            }
        }

        private IEnumerable<FieldAccessor> FindProperties(EntityData entityData, FieldName fn, DocumentStore store)
        {
            // Each alias names a child entity by ID. First throws InvalidOperationException if no
            // direct child has that ID.
            foreach (PropertyReferenceData refData in entityData.GetPropertyAliases(fn.Name))
            {
                EntityData dataRoot = entityData.Children.First(c => c.ID == refData.entityID);
                ISearchContext otherContext;
                // A child that has already been searched is reused from the store's Results cache
                // instead of being searched again.
                if (store.Results.TryGetValue(dataRoot.ID, out otherContext))
                {
                    foreach (FieldInfo info in otherContext.ExtractedValues)
                    {
                        // Only values extracted under the exposed property's own name are
                        // forwarded, each wrapped so that GetValue returns it unchanged.
                        if (info.Key.FieldName.Name.Equals(fn.Name))
                            yield return new DirectValueAccessor(fn, info.Value, info.Key.FieldName.Name);
                    }
                }
                else
                {
                    // Builds a sub-search for the child: the value test applied to any property,
                    // or failing that, the name test alone.
                    ComparisonExpression exp = null;
                    if (ValueExpression != null)
                    {
                        exp = ComparisonExpression.PropertyValue(ValueExpression);
                    }
                    else if (fieldNameExpression != null)
                    {
                        exp = ComparisonExpression.PropertyName(FieldName, FieldNameOperator);
                    }
                    G2Debug.Assert(exp != null);

                    ISearchContext context = new EntityDataSearchContext(dataRoot, store);
                    // The context is cached before Check runs. Later aliases to the same child
                    // read this context, even when its search fails, and it then holds only the
                    // values that passed.
                    store.Results.Add(dataRoot.ID, context);
                    // If the child's search fails, nothing is yielded for this alias.
                    if (exp.Check(context))
                    {
                        foreach (FieldInfo info in context.ExtractedValues)
                        {
                            if (info.Key.FieldName.Name.Equals(fn.Name))
                                yield return new DirectValueAccessor(fn, info.Value, info.Key.FieldName.Name);
                        }
                    }
                }
            }
            yield break;
        }

        private static bool IsTemplate(ResourceID resourceID)
        {
            // A resource counts as a template when the root of its innermost source has the
            // extension "template", compared case-insensitively.
            ResourceID sceneResourceID = resourceID.InnermostSourceResourceID.Root;
            if (string.Equals(sceneResourceID.Extension, "template", StringComparison.OrdinalIgnoreCase))
                return true;
            return false;
        }

        private static EntityData GetTemplateEntityDataRoot(DocumentStore documentStore, ResourceID resourceID)
        {
            // Retrieves the scene reading context for that root, then finds the sub-entity named
            // by the resource's template sub-path. Returns null when no scene reading context is
            // available.
            SceneReadingContext sceneReadingContext = documentStore.RetrieveReadingContext(resourceID.InnermostSourceResourceID.Root) as SceneReadingContext;
            if (sceneReadingContext != null)
            {
                var templateEntityDataRoot = EntityTemplateUtil.FindTemplateRoot(sceneReadingContext.SceneRoot, EntityTemplateUtil.GetTemplateSubPath(resourceID));
                return templateEntityDataRoot;
            }
            return null;
        }

        private IEnumerable<FieldAccessor> GetFieldAccessors(DocumentStore documentStore, ResourceID toCheck, Stack<EntityData> toCheckData)
        {
            FieldAccessor last;

            // Null and prim resources yield nothing and push nothing, which ends the walk along
            // that branch.
            if (Loadable(toCheck))
            {
                // Load the type definition to find field names...
                if (IsClass(toCheck))
                {
                    // Class types are read from their entity type definition: the resource itself
                    // if it already ends in .entitytype, otherwise its derived entitytype
                    // resource.
                    ResourceID typeDefinition;
                    if (toCheck.DerivedSuffix != ".entitytype")
                        typeDefinition = toCheck.CreateDerivedResourceID("entitytype");
                    else
                        typeDefinition = toCheck;

                    // Loads only that one definition and takes the first entry. Its properties are
                    // matched by name or display name and read as type default values. Nothing is
                    // pushed afterwards, so the walk stops at a class.
                    Dictionary<ResourceID, EntityType> entityTypes = Singleton<EntityTypeManager>.Instance.LoadEntityTypes(new Set<ResourceID>(new ResourceID[] { typeDefinition }));
                    EntityType entityType = entityTypes.First().Value;
                    if (entityType != null)
                        foreach (PropertyInfo info in entityType.PropertyInfos)
                        {
                            FieldName fieldName = new FieldName(info.Name, info.DisplayName);
                            if (!CheckFieldName(fieldName))
                                continue;
                            last = new TypeFieldPropertiesAccessor(entityType, fieldName);
                            yield return last;
                        }
                }
                else
                {
                    // Non-class types are loaded as template entity data, and both its properties
                    // and its exposed properties are searched.
                    EntityData entityData = GetEntityData(toCheck, documentStore);
                    if (entityData != null)
                    {
                        foreach (FieldName fname in Singleton<EntityDataPropertiesAccessor>.Instance.GetFields(entityData))
                        {
                            if (!CheckFieldName(fname))
                                continue;

                            last = new DataFieldAccessor(Singleton<EntityDataPropertiesAccessor>.Instance, entityData, fname);
                            yield return last;
                        }
                        foreach (FieldName fname in Singleton<EntityDataExposedPropertiesAccessor>.Instance.GetFields(entityData))
                        {
                            if (!CheckFieldName(fname))
                                continue;
                            if (ValueExpression != null)
                            {
                                foreach (FieldAccessor acc in FindProperties(entityData, fname, documentStore))
                                    yield return acc;
                            }
                            else
                            {
                                last = new DataFieldAccessor(Singleton<EntityDataExposedPropertiesAccessor>.Instance, entityData, fname);
                                yield return last;
                            }
                        }
                        // finally, we must add the entity data instance
                        toCheckData.Push(entityData);
                    }
                }
            }
        }

        private static bool IsClass(ResourceID toCheck)
        {
            // A plain substring test on the resource's text form.
            return toCheck.ToString().Contains(".class");
        }

        private static EntityData GetEntityData(ResourceID toLoad, DocumentStore documentStore)
        {
            // Unlike GetTemplateEntityDataRoot, this retrieves the reading context for the
            // resource itself rather than for the root of its innermost source.
            SceneReadingContext readingContext = documentStore.RetrieveReadingContext(toLoad) as SceneReadingContext;
            if (readingContext == null)
                return null;

            var entityData = EntityTemplateUtil.FindTemplateRoot(readingContext.SceneRoot, EntityTemplateUtil.GetTemplateSubPath(toLoad));
            return entityData;
        }

        private bool CheckFieldName(FieldName fn)
        {
            // A field matches if either its name or its non-empty display name passes. For
            // example, internal name "Rot" with display name "Rotation" matches FieldName
            // "rotation".
            return CheckFieldName(fn.Name) || (!string.IsNullOrEmpty(fn.DisplayName) && CheckFieldName(fn.DisplayName));
        }

        private bool CheckFieldName(string fn)
        {
            // Uses the pattern when one was built; otherwise uses culture-invariant,
            // case-insensitive equality, so "coordinates" matches "Coordinates".
            if (fieldNameExpression != null)
                return fieldNameExpression.IsMatch(fn);
            else
                return FieldName.Equals(fn, StringComparison.InvariantCultureIgnoreCase);
        }

        private void SetFieldNameChecking(string fieldName, EntitySearchOperator op)
        {
            FieldName = fieldName;
            FieldNameOperator = op;

            string regularExpression = null;
            // Equals and NotEquals build a regex only when the name contains '*' or '?' wildcards,
            // converting it with SimpleRegexToExtended. Match and NotMatch use the name as a regex
            // directly.
            switch (op)
            {
                case EntitySearchOperator.Equals:
                case EntitySearchOperator.NotEquals:
                    // If field has no wild cards, don't bother including it in expression
                    // since a simple comparison, viz. fieldName.Equals(...), will do.
                    if (fieldName.Contains("*") || fieldName.Contains("?"))
                        regularExpression = StringUtil.SimpleRegexToExtended(fieldName);
                    break;

                case EntitySearchOperator.Match:
                case EntitySearchOperator.NotMatch:
                    regularExpression = fieldName;
                    break;

                // Any other operator triggers a debug failure. Because no regex is set, plain
                // equality is used for that operator.
                default:
                    G2Debug.Fail("Invalid operator used for Field name in ComparisonExpression: " + op);
                    break;
            }

            // Anchoring makes the pattern match whole names only: "Coord.*" becomes "^Coord.*$",
            // which matches "Coordinates" but not "MyCoordinates". An already anchored pattern
            // such as ANY_PROPERTY_REGEXP is left unchanged, and an empty pattern builds nothing.
            if (!string.IsNullOrEmpty(regularExpression))
            {
                if (!regularExpression.StartsWith("^"))
                    regularExpression = "^" + regularExpression;
                if (!regularExpression.EndsWith("$"))
                    regularExpression += "$";
                fieldNameExpression = new Regex(StringUtil.SimplifyRegex(regularExpression),
                    RegexOptions.IgnoreCase | RegexOptions.Singleline);
            }
        }

        /// <summary>
        /// The extension comparison is case-sensitive, so only the exact lowercase "prim" is
        /// rejected.
        /// </summary>
        private bool Loadable(ResourceID nextCheck)
        {
            // A null resource ID or a prim resource can't be loaded.
            if (nextCheck == null || nextCheck.Extension.Equals("prim"))
                return false;

            return true;
        }
        #endregion
    }
}
