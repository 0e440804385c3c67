/*
 * Checks one value against a constant RHS under a chosen operator, and reads and writes itself as
 * XML. Check sends equality to IsEqual, regex matching to IsMatch and ordering to Compare; ToText
 * and TryGetNumber turn values into text or doubles for each of them. When the value or RHS is not
 * a number, Compare gives null, so the ordering operators yield false. RHS keeps its type code in
 * XML so a number read back is again a number.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.SceneSearchEngine
{
    /// <summary>
    /// Compares one field value with a constant (RHS). Equals and NotEquals take "*" and "?"
    /// wildcards when RHS is text, Match and NotMatch take a regular expression, and the ordering
    /// operators compare numbers; text is compared without regard to case.
    /// </summary>
    public sealed class ComparisonValueExpression : IValueExpression, IXmlSerializable
    {
        /// <summary>
        /// Looked up by the operator's integer value, so the entries must stay in the enum's order.
        /// </summary>
        private static readonly string[] operatorStrings = { " = ", " != ", " == ", " !== ", " > ", " >= ", " < ", " <= " };

        /// <summary>
        /// Reached through Activator.CreateInstance with non-public access while an expression is
        /// read back from XML.
        /// </summary>
        private ComparisonValueExpression() // for serialization
        {
        }

        public ComparisonValueExpression(object rhs, EntitySearchOperator op)
        {
            G2Debug.Assert(rhs != null);
            RHS = rhs;
            Operator = op;
        }

        public object RHS { get; private set; }
        public EntitySearchOperator Operator { get; private set; }

        public bool Check(object value)
        {
            switch (Operator)
            {
                case EntitySearchOperator.Equals:
                    return IsEqual(value);
                case EntitySearchOperator.NotEquals:
                    return !IsEqual(value);
                case EntitySearchOperator.Match:
                    return IsMatch(value);
                case EntitySearchOperator.NotMatch:
                    return !IsMatch(value);
                case EntitySearchOperator.Greater:
                    return Compare(value) > 0;
                case EntitySearchOperator.GreaterOrEqual:
                    return Compare(value) >= 0;
                case EntitySearchOperator.Less:
                    return Compare(value) < 0;
                case EntitySearchOperator.LessOrEqual:
                    return Compare(value) <= 0;
                // An operator not listed here never matches.
                default:
                    G2Debug.Fail("Unhandled EntitySearchOperator: " + Operator);
                    return false;
            }
        }

        private bool IsEqual(object value)
        {
            // A non-string RHS compares as numbers first: RHS 5 with value "5.0" parses the value
            // to 5.0 and is equal. Only when either side is no number do both sides compare as
            // invariant text.
            string pattern = RHS as string;
            if (pattern == null)
            {
                int? result = Compare(value);
                if (result.HasValue)
                    return result == 0;
                return string.Equals(ToText(value), ToText(RHS), StringComparison.OrdinalIgnoreCase);
            }
            if (pattern.Contains("*") || pattern.Contains("?"))
            {
                // The '^' and '$' anchors make the pattern cover the whole text, not only a part
                // of it.
                string regularExpression = StringUtil.SimplifyRegex("^" + StringUtil.SimpleRegexToExtended(pattern) + "$");
                return Regex.IsMatch(ToText(value), regularExpression, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            }
            return string.Equals(ToText(value), pattern, StringComparison.OrdinalIgnoreCase);
        }

        private bool IsMatch(object value)
        {
            // RHS is used as a regular expression as it stands, turned into text first if it is
            // not a string.
            return Regex.IsMatch(ToText(value), ToText(RHS), RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        /// <summary>
        /// Null when the value or RHS is not a number.
        /// </summary>
        private int? Compare(object value)
        {
            double lhsNumber, rhsNumber;
            // For a value of "abc", Compare gives null; a lifted comparison such as null > 0 is
            // false, so Greater and LessOrEqual both fail.
            if (TryGetNumber(value, out lhsNumber) && TryGetNumber(RHS, out rhsNumber))
                return lhsNumber.CompareTo(rhsNumber);
            return null;
        }

        private static bool TryGetNumber(object value, out double number)
        {
            number = 0;
            // Chars are refused because they would otherwise convert to their code numbers.
            if (value == null || value is char)
                return false;
            if (value is string)
                return double.TryParse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
            // Booleans and enums convert to 1, 0 or their underlying value, so they are refused so
            // that they are not compared as numbers.
            if (value is bool || value is Enum || !(value is IConvertible))
                return false;
            try
            {
                number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                return true;
            }
            catch (InvalidCastException)
            {
                // Some IConvertible types, DateTime among them, throw this instead of converting.
                return false;
            }
        }

        private static string ToText(object value)
        {
            if (value == null)
                return "";
            if (value is string)
                return (string)value;
            TypeConverter converter = TypeDescriptor.GetConverter(value);
            // Invariant conversion gives a double 1.5 as "1.5" in every culture, so text
            // comparison does not depend on locale.
            return converter != null ? converter.ConvertToInvariantString(value) : value.ToString();
        }

        public string ToExpressionText()
        {
            // A string RHS "Tree" is written quoted as "Tree"; a number 2.5 is written as 2.5.
            string rhsText = RHS is string ? "\"" + RHS + "\"" : ToText(RHS);
            return "Value" + operatorStrings[(int)Operator] + rhsText;
        }

        public void Dump(StringBuilder output, string indent)
        {
            output.AppendFormat("{0}Value {1} {2}\n", indent, Operator, RHS);
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// RHS is stored as text with its type code, so numbers and booleans come back as such.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // Expects the elements in the order WriteXml writes them, Operator first and then RHS.
            Operator = (EntitySearchOperator)Enum.Parse(typeof(EntitySearchOperator), reader.ReadElementString("Operator"));
            reader.MoveToContent();
            // A missing Type attribute reads RHS as a string.
            TypeCode typeCode = (TypeCode)Enum.Parse(typeof(TypeCode), reader.GetAttribute("Type") ?? TypeCode.String.ToString());
            // <RHS Type="Double">2.5</RHS> is changed back into the double 2.5.
            RHS = Convert.ChangeType(reader.ReadElementString("RHS"), typeCode, CultureInfo.InvariantCulture);
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("Operator", Operator.ToString());
            writer.WriteStartElement("RHS");
            writer.WriteAttributeString("Type", Convert.GetTypeCode(RHS).ToString());
            writer.WriteString(Convert.ToString(RHS, CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }
    }
}
