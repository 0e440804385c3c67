/*
 * Joins two entity search expressions with and or or, or negates one with not, building a tree
 * that can be evaluated, printed as query text, dumped for debugging and round-tripped through
 * XML. The factory methods build every node. For Not, LHS stays null and only RHS is used. Text
 * output adds parentheses only where mixing operators, or a comparison, requires them.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.SceneSearchEngine
{
    public sealed class LogicalExpression : IEntitySearchExpression, IXmlSerializable
    {
        // Keep parameterless constructor and accessible fields for serialization purposes.
        private LogicalExpression()
        {
        }
        public static LogicalExpression And(IEntitySearchExpression lhs, IEntitySearchExpression rhs)
        {
            G2Debug.Assert(lhs != null && rhs != null);

            return new LogicalExpression { Operator = LogicalOperator.And, LHS = lhs, RHS = rhs, };
        }

        public static LogicalExpression Or(IEntitySearchExpression lhs, IEntitySearchExpression rhs)
        {
            G2Debug.Assert(lhs != null && rhs != null);

            return new LogicalExpression { Operator = LogicalOperator.Or, LHS = lhs, RHS = rhs, };
        }

        public static LogicalExpression Not(IEntitySearchExpression rhs)
        {
            G2Debug.Assert(rhs != null);

            return new LogicalExpression { Operator = LogicalOperator.Not, LHS = null, RHS = rhs, };
        }

        public LogicalOperator Operator { get; private set; }
        public IEntitySearchExpression LHS { get; private set; }
        public IEntitySearchExpression RHS { get; private set; }

        /// <summary>
        /// Uses C# short-circuiting: when the left side of And is false, or the left side of Or is
        /// true, the right side is never checked against the context.
        /// </summary>
        public bool Check(ISearchContext context)
        {
            switch (Operator)
            {
                case LogicalOperator.And:
                    return LHS.Check(context) && RHS.Check(context);
                case LogicalOperator.Or:
                    return LHS.Check(context) || RHS.Check(context);
                case LogicalOperator.Not:
                    return !RHS.Check(context);
                default:
                    G2Debug.Fail("Unhandled LogicalOperator: " + Operator);
                    return false;
            }
        }

        /// <summary>
        /// Example: And(Or(a, b), c) gives "(a or b) and c", Or(Or(a, b), c) gives "a or b or c",
        /// and Not(And(a, b)) gives "not (a and b)".
        /// </summary>
        public string ToExpressionText()
        {
            if (Operator == LogicalOperator.Not)
            {
                // Under not, any nested logical expression is wrapped, and so is a comparison that
                // asks for parentheses; any other operand follows after a single space.
                var needParens = NeedParensForComparison(this.RHS as ComparisonExpression) ||
                                 (RHS is LogicalExpression);

                return "not" + (needParens ? " (" : " ") + RHS.ToExpressionText() + (needParens ? ")" : "");
            }

            var lhsNeedParen = NeedParen(LHS);
            var rhsNeedParen = NeedParen(RHS);

            return (lhsNeedParen ? "(" : "") + LHS.ToExpressionText() + (lhsNeedParen ? ") " : " ")
                + Operator.ToString().ToLowerInvariant() + (rhsNeedParen ? " (" : " ") + RHS.ToExpressionText() + (rhsNeedParen ? ")" : "");
        }

        /// <summary>
        /// a ComparisonExpression between a BinaryOperator and a parenthesis are parsed differently.
        /// use this method to decide whether parenthesis is needed.
        /// </summary>
        private static bool NeedParensForComparison(ComparisonExpression expr)
        {
            return expr != null && expr.NeedParenthesisForText;
        }

        /// <summary>
        /// A child needs parentheses if it is a comparison that asks for them, or a logical
        /// expression whose operator differs from this one and is not Not. Chains of the same
        /// operator stay flat, and not children are never wrapped here.
        /// </summary>
        private bool NeedParen(IEntitySearchExpression expr)
        {
            var asLogicalExpr = expr as LogicalExpression;
            var asComparison = expr as ComparisonExpression;
            
            return NeedParensForComparison(asComparison) || (asLogicalExpr != null
                && asLogicalExpr.Operator != Operator
                && asLogicalExpr.Operator != LogicalOperator.Not);
        }

        /// <summary>
        /// Writes the operator in brackets on one line, then each child four spaces deeper; the
        /// null LHS of a not node is skipped.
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
        /// Reads elements in the order WriteXml writes them: Operator, then LHS unless the operator
        /// is Not, then RHS. An operator name that is not a LogicalOperator member makes Enum.Parse
        /// throw.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            Operator = (LogicalOperator)Enum.Parse(typeof (LogicalOperator), reader.ReadElementString("Operator"));
            if (Operator != LogicalOperator.Not)
            {
                reader.ReadStartElement("LHS");
                LHS = EntitySearchExpressionHelper.ReadExpressionXml(reader);
                reader.ReadEndElement();
            }
            reader.ReadStartElement("RHS");
            RHS = EntitySearchExpressionHelper.ReadExpressionXml(reader);
            reader.ReadEndElement();
        }

        /// <summary>
        /// Leaves out the LHS element for Not, which ReadXml relies on when it skips LHS for that
        /// operator.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("Operator", Operator.ToString());
            if (Operator != LogicalOperator.Not)
            {
                writer.WriteStartElement("LHS");
                EntitySearchExpressionHelper.WriteExpressionXml(writer, LHS);
                writer.WriteEndElement();
            }
            writer.WriteStartElement("RHS");
            EntitySearchExpressionHelper.WriteExpressionXml(writer, RHS);
            writer.WriteEndElement();
        }
    }
}
