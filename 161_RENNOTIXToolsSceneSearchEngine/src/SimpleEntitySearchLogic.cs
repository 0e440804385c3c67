/*
 * Turns a simple search form into an entity search expression tree. The form has two modes chosen
 * by SearchAnyWhere: one text matched against entity name, type, property name or property value,
 * or up to four separate fields that must all match. Callers set the fields, either through a
 * constructor, the properties or ReadXml, and Validate them before CreateSearchExpression, which
 * joins ComparisonExpression leaves with LogicalExpression nodes. WriteXml and ReadXml write and
 * read the same element sequence, so the two must change together.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.SceneSearchEngine
{
    /// <summary>
    ///     Simple entity search logic that adheres to the interface defined by IEntitySearchLogic.
    /// </summary>
    public sealed class SimpleEntitySearchLogic : IEntitySearchLogic
    {
        #region Constructors

        /// <summary>
        ///     Create a SimpleEntitySearchLogic object in an unspecified state.
        /// </summary>
        public SimpleEntitySearchLogic()
        {
        }

        /// <summary>
        ///     Create a SimpleEntitySearchLogic object to search anywhere for a specified value.
        /// </summary>
        public SimpleEntitySearchLogic(string anywhere)
        {
            // anywhere.Trim() throws NullReferenceException for a null argument, so callers must
            // pass a string.
            SearchAnyWhere = true;
            AnyWhere = anywhere.Trim();

            string errorMessage;
            // Validate runs inside the assertion and its message is discarded; an argument of "  "
            // trims to "" and fails it.
            G2Debug.Assert(Validate(out errorMessage));
        }

        /// <summary>
        ///     Create a SimpleEntitySearchLogic object to search by specified fields.
        /// </summary>
        public SimpleEntitySearchLogic(string entityName, string entityType, string hasPropertyNamed, string hasPropertyWithValue)
        {
            SearchAnyWhere = false;
            EntityName = entityName.Trim();
            EntityType = entityType.Trim();
            HasPropertyNamed = hasPropertyNamed.Trim();
            HasPropertyWithValue = hasPropertyWithValue.Trim();

            string errorMessage;
            // The assertion fails only when all four trimmed arguments are empty.
            G2Debug.Assert(Validate(out errorMessage));
        }

        #endregion

        #region Disable Methods

        /// <summary>
        ///     Clear this object to an unspecified state.
        /// </summary>
        public void Clear()
        {
            SearchAnyWhere = false;
            // Fields are reset to empty strings rather than null, which Validate treats as
            // missing.
            AnyWhere = EntityName = EntityType = HasPropertyNamed = HasPropertyWithValue = "";
        }

        /// <summary>
        ///     Validate this object.
        /// </summary>
        /// <param name="errorMessage">
        /// Gets validation error message; else returns empty string if validation succeeds.
        /// </param>
        /// <returns>True if valid, else false.</returns>
        public bool Validate(out string errorMessage)
        {
            // Success is signalled by an empty message, and the return value is derived from that
            // emptiness.
            errorMessage = "";
            if (SearchAnyWhere)
            {
                if (StringUtil.IsNullOrWhiteSpace(AnyWhere))
                {
                    errorMessage = "Missing AnyWhere field";
                }
            }
            else
            {
                // At least one field must be non-blank; any single field is enough.
                if (StringUtil.IsNullOrWhiteSpace(EntityName) &&
                    StringUtil.IsNullOrWhiteSpace(EntityType) &&
                    StringUtil.IsNullOrWhiteSpace(HasPropertyNamed) &&
                    StringUtil.IsNullOrWhiteSpace(HasPropertyWithValue))
                {
                    errorMessage = "Specify Entity name or Entity type or Has property with name or Has property with value";
                }
            }

            return string.IsNullOrEmpty(errorMessage);
        }

        #endregion

        #region Methods

        public IEntitySearchExpression CreateSearchExpression()
        {
            if (!SearchAnyWhere)
            {
                return CreateSearchInFieldsExpression();
            }
            else
            {
                return CreateSearchAnyWhereExpression();
            }
        }

        /// <summary>
        /// Each non-blank field adds one comparison, chained left to right with And. Example:
        /// EntityName "Box" and EntityType "Mesh" give And(Name("*Box*"), Type("*Mesh*")); adding a
        /// property name then wraps that in a further And.
        /// </summary>
        private IEntitySearchExpression CreateSearchInFieldsExpression()
        {
            IEntitySearchExpression searchExpression = null;

            if (!StringUtil.IsNullOrWhiteSpace(EntityName))
            {
                searchExpression = ComparisonExpression.Name(GetPattern(EntityName), EntitySearchOperator.Equals);
            }

            if (!StringUtil.IsNullOrWhiteSpace(EntityType))
            {
                ComparisonExpression typeExpression = ComparisonExpression.Type(GetPattern(EntityType), EntitySearchOperator.Equals);
                if (searchExpression == null)
                {
                    searchExpression = typeExpression;
                }
                else
                {
                    searchExpression = LogicalExpression.And(searchExpression, typeExpression);
                }
            }
            
            // With both property name and value given, they form one ComparisonExpression holding
            // the name pattern and a value expression, instead of two separate leaves joined by
            // And.
            if (!StringUtil.IsNullOrWhiteSpace(HasPropertyNamed)) 
            {
                ComparisonExpression propertyExpression;
                if (!StringUtil.IsNullOrWhiteSpace(HasPropertyWithValue))
                {
                    IValueExpression valueExpression = new ComparisonValueExpression(GetPattern(HasPropertyWithValue), EntitySearchOperator.Equals);
                    propertyExpression = new ComparisonExpression(GetPattern(HasPropertyNamed), EntitySearchOperator.Equals, valueExpression);
                }
                else
                {
                    propertyExpression = ComparisonExpression.PropertyName(GetPattern(HasPropertyNamed), EntitySearchOperator.Equals);
                }

                if (searchExpression == null)
                {
                    searchExpression = propertyExpression;
                }
                else
                {
                    searchExpression = LogicalExpression.And(searchExpression, propertyExpression);
                }
            }
            else if (!StringUtil.IsNullOrWhiteSpace(HasPropertyWithValue)) 
            {
                 ComparisonExpression propertyExpression = ComparisonExpression.PropertyValue(GetPattern(HasPropertyWithValue), EntitySearchOperator.Equals);

                if (searchExpression == null)
                {
                    searchExpression = propertyExpression;
                }
                else
                {
                    searchExpression = LogicalExpression.And(searchExpression, propertyExpression);
                }
           }

            // Holds only if Validate passed; with all four fields blank the method reaches here
            // with a null expression.
            G2Debug.Assert(searchExpression != null);
            return searchExpression;
        }

        /// <summary>
        /// Wraps the input in asterisks without altering it, so "lamp" becomes "*lamp*" and any
        /// asterisk in the input stays in the pattern.
        /// </summary>
        private static string GetPattern(string value)
        {
            return "*" + value + "*";
        }

        /// <summary>
        /// The single pattern is tested against four targets joined by Or, nested to the right:
        /// Or(name, Or(type, Or(property name, property value))).
        /// </summary>
        private IEntitySearchExpression CreateSearchAnyWhereExpression()
        {
            string pattern = GetPattern(AnyWhere);

            ComparisonExpression nameExpression = ComparisonExpression.Name(pattern, EntitySearchOperator.Equals);
            ComparisonExpression typeExpression = ComparisonExpression.Type(pattern, EntitySearchOperator.Equals);
            ComparisonExpression namedPropertyExpression = ComparisonExpression.PropertyName(pattern, EntitySearchOperator.Equals);
            ComparisonExpression valuedPropertyExpression = ComparisonExpression.PropertyValue(pattern, EntitySearchOperator.Equals);

            return LogicalExpression.Or(nameExpression, LogicalExpression.Or(typeExpression, LogicalExpression.Or(namedPropertyExpression, valuedPropertyExpression)));
        }

        #endregion

        #region IXmlSerializable implementation

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Clearing first keeps fields belonging to the other mode from surviving a read.
            Clear();
            // ReadElementString consumes elements in sequence, so the names and order here must
            // match WriteXml exactly.
            reader.ReadStartElement("SimpleSearchLogic");

            // bool.Parse accepts the "True" or "False" text written by WriteXml and throws
            // FormatException on anything else. The mode decides which child elements follow.
            SearchAnyWhere = bool.Parse(reader.ReadElementString("SearchAnywhere"));
            if (SearchAnyWhere)
            {
                AnyWhere = reader.ReadElementString("Anywhere");
            }
            else
            {
                EntityName = reader.ReadElementString("EntityName");
                EntityType = reader.ReadElementString("EntityType");
                HasPropertyNamed = reader.ReadElementString("HasPropertyNamed");
                HasPropertyWithValue = reader.ReadElementString("HasPropertyWithValue");
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes its own wrapper element, which ReadXml expects to read back.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("SimpleSearchLogic");

            writer.WriteElementString("SearchAnywhere", SearchAnyWhere.ToString());
            // Only the active mode's fields are written, so the inactive mode's values are lost in
            // a round trip.
            if (SearchAnyWhere)
            {
                writer.WriteElementString("Anywhere", AnyWhere);
            }
            else
            {
                writer.WriteElementString("EntityName", EntityName);
                writer.WriteElementString("EntityType", EntityType);
                writer.WriteElementString("HasPropertyNamed", HasPropertyNamed);
                writer.WriteElementString("HasPropertyWithValue", HasPropertyWithValue);
            }

            writer.WriteEndElement();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Values assigned here or read from XML are not trimmed, unlike those passed to the
        /// constructors.
        /// </summary>
        public bool SearchAnyWhere { get; set; }
        public string AnyWhere { get; set; }
        public string EntityName { get; set; }
        public string EntityType { get; set; }
        public string HasPropertyNamed { get; set; }
        public string HasPropertyWithValue { get; set; }

        #endregion
        
    }
}
