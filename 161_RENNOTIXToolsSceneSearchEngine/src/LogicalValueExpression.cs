/*
 * Builds the same and/or/not tree as LogicalExpression, but over value expressions that test a
 * single value instead of a search context. It evaluates, prints, dumps and serializes in the same
 * way, and Not leaves LHS null. Text output wraps only nested logical value expressions, because
 * comparisons are not considered here.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.SceneSearchEngine
{
    public sealed class LogicalValueExpression : IValueExpression, IXmlSerializable
    {
        private LogicalValueExpression() // for serialization
        {
        }
        
        public static LogicalValueExpression And(IValueExpression lhs, IValueExpression rhs)
        {
            G2Debug.Assert(lhs != null && rhs != null);

            return new LogicalValueExpression { Operator = LogicalOperator.And, LHS = lhs, RHS = rhs, };
        }

        public static LogicalValueExpression Or(IValueExpression lhs, IValueExpression rhs)
        {
            G2Debug.Assert(lhs != null && rhs != null);

            return new LogicalValueExpression { Operator = LogicalOperator.Or, LHS = lhs, RHS = rhs, };
        }

        public static LogicalValueExpression Not(IValueExpression rhs)
        {
            G2Debug.Assert(rhs != null);

            return new LogicalValueExpression { Operator = LogicalOperator.Not, LHS = null, RHS = rhs, };
        }

        public LogicalOperator Operator { get; private set; }
        public IValueExpression LHS { get; private set; }
        public IValueExpression RHS { get; private set; }

        /// <summary>
        /// Every operand receives the same value. And and Or short-circuit, so the right operand
        /// runs only when the left one does not decide the result.
        /// </summary>
        public bool Check(object value)
        {
            switch (Operator)
            {
                case LogicalOperator.And:
                    return LHS.Check(value) && RHS.Check(value);
                case LogicalOperator.Or:
                    return LHS.Check(value) || RHS.Check(value);
                case LogicalOperator.Not:
                    return !RHS.Check(value);
                default:
                    G2Debug.Fail("Unhandled LogicalOperator: " + Operator);
                    return false;
            }
        }

        /// <summary>
        /// Example: Or(And(x, y), z) gives "(x and y) or z", while Not(Or(x, y)) gives "not(x or
        /// y)" with no space before the parenthesis.
        /// </summary>
        public string ToExpressionText()
        {
            if (Operator == LogicalOperator.Not)
            {
                var needParens = RHS is LogicalValueExpression;
                return "not" + (needParens ? "(" : " ") + RHS.ToExpressionText() + (needParens ? ")" : "");
            }

            var lhsNeedParen = NeedParen(LHS);
            var rhsNeedParen = NeedParen(RHS);

            return (lhsNeedParen ? "(" : "") + LHS.ToExpressionText() + (lhsNeedParen ? ") " : " ")
                + Operator.ToString().ToLowerInvariant() + (rhsNeedParen ? " (" : " ") + RHS.ToExpressionText() + (rhsNeedParen ? ")" : "");
        }

        /// <summary>
        /// Parentheses are needed only for a nested logical value expression whose operator differs
        /// from this one and is not Not; chains of the same operator print flat.
        /// </summary>
        private bool NeedParen(IValueExpression expr)
        {
            var asLogicalExpr = expr as LogicalValueExpression;
            return asLogicalExpr != null && asLogicalExpr.Operator != Operator && asLogicalExpr.Operator != LogicalOperator.Not;
        }

        /// <summary>
        /// Indents each child four spaces more than its parent; a not node has no LHS to print.
        /// </summary>
        public void Dump(StringBuilder output, string indent)
        {
            output.AppendFormat("{0}[{1}]\n", indent, Operator);
            if (LHS != null)
            {
                LHS.Dump(output, indent + "    ");
            }
            RHS.Dump(output, indent + "    ");
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// The element order must match WriteXml: Operator, then LHS only for And and Or, then RHS.
        /// Each child is read through EntitySearchExpressionHelper.ReadValueExpressionXml.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            Operator = (LogicalOperator)Enum.Parse(typeof(LogicalOperator), reader.ReadElementString("Operator"));
            if (Operator != LogicalOperator.Not)
            {
                reader.ReadStartElement("LHS");
                LHS = EntitySearchExpressionHelper.ReadValueExpressionXml(reader);
                reader.ReadEndElement();
            }
            reader.ReadStartElement("RHS");
            RHS = EntitySearchExpressionHelper.ReadValueExpressionXml(reader);
            reader.ReadEndElement();
        }

        /// <summary>
        /// Omits the LHS element for Not, so ReadXml must skip it for that operator.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("Operator", Operator.ToString());
            if (Operator != LogicalOperator.Not)
            {
                writer.WriteStartElement("LHS");
                EntitySearchExpressionHelper.WriteValueExpressionXml(writer, LHS);
                writer.WriteEndElement();
            }
            writer.WriteStartElement("RHS");
            EntitySearchExpressionHelper.WriteValueExpressionXml(writer, RHS);
            writer.WriteEndElement();
        }
    }
}
