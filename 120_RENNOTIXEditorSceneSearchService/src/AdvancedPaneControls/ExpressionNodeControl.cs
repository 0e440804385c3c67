/*
 * Edits one node of a search expression tree as a row of controls: a kind drop-down, a field box
 * for property comparisons, an operator drop-down and a value box. And, Or and Not nodes own child
 * nodes as operands, drawn indented beneath them. GenerateSearchExpression builds an
 * IEntitySearchExpression recursively, and UpdateFromSearchExpression rebuilds the controls from
 * one, emptying nodes for comparisons it can't show. Changes bubble through parentNode to the
 * root, which alone raises TreeChanged. The enclosing AdvancedPane, found by walking up Parent,
 * hears of mouse-over, focus, edited nodes and value errors.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using RENNOTIX.Tools.SceneSearchEngine;

namespace RENNOTIX.Editor.SceneSearchService.AdvancedPaneControls
{
    /// <summary>
    /// One node of the advanced pane's expression tree: an and/or/not operator with its operands
    /// below it, or a comparison of the entity name, the type, a property name or property values.
    /// An invalid node is colored red.
    /// </summary>
    internal sealed class ExpressionNodeControl : UserControl
    {
        /// <summary>
        /// Each node's own row is 26 pixels high; operands start below it, shifted right by INDENT
        /// per level.
        /// </summary>
        private const int ROW_HEIGHT = 26;
        private const int INDENT = 24;

        /// <summary>
        /// NodeKind casts the kind drop-down's index to this enum, so its order must match
        /// kindTexts entry for entry.
        /// </summary>
        private enum Kind { None, And, Or, Not, Name, Type, PropertyName, PropertyValue, Property }

        private static readonly string[] kindTexts = { "(choose)", "And", "Or", "Not", "Name", "Type", "Property name", "Property value", "Property" };
        // Indexed by EntitySearchOperator; names and types take the first four only.
        private static readonly string[] operatorTexts = { "=", "!=", "==", "!==", ">", ">=", "<", "<=" };
        private static readonly Color invalidColor = Color.FromArgb(255, 192, 192);

        private readonly ExpressionNodeControl parentNode;
        private readonly List<ExpressionNodeControl> childNodes = new List<ExpressionNodeControl>();
        private readonly ComboBox kindCombo;
        private readonly TextBox fieldBox;
        private readonly ComboBox operatorCombo;
        private readonly TextBox valueBox;
        private string unsupportedMessage;
        /// <summary>
        /// Set while code writes to the controls, so their change handlers return early instead of
        /// re-entering SetKind or reporting edits the user didn't make.
        /// </summary>
        private bool updating;

        public event EventHandler TreeChanged;

        public ExpressionNodeControl(ExpressionNodeControl parentNode)
        {
            this.parentNode = parentNode;

            kindCombo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 110 };
            kindCombo.Items.AddRange(kindTexts);
            fieldBox = new TextBox { Width = 120 };
            operatorCombo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 50 };
            valueBox = new TextBox { Width = 150 };
            Controls.AddRange(new Control[] { kindCombo, fieldBox, operatorCombo, valueBox });

            kindCombo.SelectedIndexChanged += KindComboSelectedIndexChanged;
            fieldBox.TextChanged += FieldChanged;
            operatorCombo.SelectedIndexChanged += FieldChanged;
            valueBox.TextChanged += FieldChanged;
            foreach (Control c in new Control[] { this, kindCombo, fieldBox, operatorCombo, valueBox })
            {
                // Attached to the node and to each of its controls, so moving the mouse between
                // them keeps the pane's mouse-over node current.
                c.MouseEnter += (s, e) => { if (Pane != null) Pane.SetMouseOverNode(this); };
                c.MouseLeave += (s, e) => { if (Pane != null) Pane.SetMouseOverNode(null); };
            }
            Enter += (s, e) => { if (Pane != null) Pane.SetFocusedNode(this); };

            // Selects (choose) and fills the operator list for the first time, so NodeKind and
            // Operator have a selection from the start.
            SetKind(Kind.None);
        }

        private AdvancedPane Pane
        {
            get
            {
                // Walks up until an AdvancedPane is found; the result is null while the node is
                // not placed in one, which is why every use checks it.
                Control c = Parent;
                while (c != null && !(c is AdvancedPane))
                    c = c.Parent;
                return (AdvancedPane)c;
            }
        }

        private Kind NodeKind
        {
            get { return (Kind)kindCombo.SelectedIndex; }
        }

        private ExpressionNodeType NodeType
        {
            get
            {
                switch (NodeKind)
                {
                    case Kind.None: return ExpressionNodeType.Unknown;
                    case Kind.And:
                    case Kind.Or:
                    case Kind.Not: return ExpressionNodeType.LogicalOperator;
                    default: return ExpressionNodeType.Comparison;
                }
            }
        }

        private EntitySearchOperator Operator
        {
            // No selection (-1) reads as the first operator.
            get { return (EntitySearchOperator)Math.Max(0, operatorCombo.SelectedIndex); }
        }

        /// <summary>
        /// Why this node (not its operands) is invalid; null when it is valid.
        /// </summary>
        public string ValidationErrorMessage
        {
            get
            {
                // Checks run in order and the first failure wins; And, Or and Not nodes are valid
                // in themselves, because IsTreeValid checks their operands separately.
                if (NodeType == ExpressionNodeType.Unknown)
                    return unsupportedMessage ?? "Choose an operator or a comparison.";
                if (NodeType == ExpressionNodeType.LogicalOperator)
                    return null;
                if (NodeKind == Kind.Property && fieldBox.Text.Trim().Length == 0)
                    return "Enter the name of the property.";
                if (valueBox.Text.Length == 0)
                    return "Enter a value to compare with.";
                return GetValueError();
            }
        }

        private string GetValueError()
        {
            if (NodeType != ExpressionNodeType.Comparison)
                return null;
            // A regular expression is compiled to test it, using ValueText so a quoted property
            // value is tested without its quotes. Operators ordered after NotMatch are numeric:
            // 3.5 passes as a double, while abc or a quoted 5 parse to strings and fail.
            if (Operator == EntitySearchOperator.Match || Operator == EntitySearchOperator.NotMatch)
            {
                try
                {
                    new Regex(ValueText);
                }
                catch (ArgumentException e)
                {
                    return "Invalid regular expression: " + e.Message;
                }
            }
            else if (Operator > EntitySearchOperator.NotMatch && !(ParseValue(valueBox.Text) is int || ParseValue(valueBox.Text) is double))
            {
                return "Enter a number to compare with.";
            }
            return null;
        }

        private string ValueText
        {
            get
            {
                // Property values are parsed and written back invariantly, so a quoted a+ becomes
                // a+ and 12 stays 12; names and types are used exactly as typed.
                if (NodeKind == Kind.PropertyValue || NodeKind == Kind.Property)
                    return Convert.ToString(ParseValue(valueBox.Text), CultureInfo.InvariantCulture);
                return valueBox.Text;
            }
        }

        #region Tree

        public void RecalcBounds(Point location)
        {
            // Lays the tree out recursively. A leaf's height is ROW_HEIGHT and each operand is
            // stacked below at INDENT, so a Not over one leaf is 52 high. Its width is the wider
            // of its own row and 24 plus the operand's width.
            Location = location;
            int width = LayoutRow();
            int y = ROW_HEIGHT;
            foreach (ExpressionNodeControl child in childNodes)
            {
                child.RecalcBounds(new Point(INDENT, y));
                y += child.Height;
                width = Math.Max(width, INDENT + child.Width);
            }
            Size = new Size(width, y);
        }

        private int LayoutRow()
        {
            // Only the controls shown for the kind are placed, left to right with 4-pixel gaps,
            // and the returned width includes the last gap: a Property row is 110 + 120 + 50 + 150
            // + 4 * 4 = 446 pixels, an And row 114.
            var row = new List<Control> { kindCombo };
            if (NodeKind == Kind.Property)
                row.Add(fieldBox);
            if (NodeType == ExpressionNodeType.Comparison)
                row.AddRange(new Control[] { operatorCombo, valueBox });
            int x = 0;
            foreach (Control c in row)
            {
                c.Location = new Point(x, 2);
                x += c.Width + 4;
            }
            return x;
        }

        private void OnTreeChanged()
        {
            // Only the root raises TreeChanged; handlers attached to an operand node are never
            // called.
            if (parentNode != null)
                parentNode.OnTreeChanged();
            else if (TreeChanged != null)
                TreeChanged(this, EventArgs.Empty);
        }

        public bool IsTreeValid()
        {
            return string.IsNullOrEmpty(ValidationErrorMessage) && childNodes.All(child => child.IsTreeValid());
        }

        /// <summary>
        /// Empties the node. Operators keep a fixed number of operands, so an operand is emptied
        /// rather than taken out of the tree.
        /// </summary>
        public void Remove()
        {
            // Texts are cleared under updating, so no value error or NodeChanged is reported;
            // SetKind(None) then disposes any operands.
            updating = true;
            fieldBox.Text = valueBox.Text = "";
            updating = false;
            unsupportedMessage = null;
            SetKind(Kind.None);
            OnTreeChanged();
        }

        private void SetKind(Kind kind)
        {
            updating = true;
            try
            {
                kindCombo.SelectedIndex = (int)kind;

                // And and Or take two operands, Not one, comparisons none. Extra operands are
                // removed from the end and disposed, and missing ones are created with this node
                // as parent. Switching And to Or therefore keeps both operands, and Not to And
                // keeps the first.
                int operandCount = kind == Kind.And || kind == Kind.Or ? 2 : kind == Kind.Not ? 1 : 0;
                while (childNodes.Count > operandCount)
                {
                    ExpressionNodeControl child = childNodes[childNodes.Count - 1];
                    childNodes.Remove(child);
                    Controls.Remove(child);
                    child.Dispose();
                }
                while (childNodes.Count < operandCount)
                {
                    var child = new ExpressionNodeControl(this);
                    childNodes.Add(child);
                    Controls.Add(child);
                }

                // Value and property comparisons offer all eight operators, the other kinds the
                // first four. The previous operator stays if the new list has it, otherwise the
                // first is taken, so >= on a Property node becomes = when the kind changes to
                // Name. The items are rebuilt only when their count changes.
                int operatorCount = kind == Kind.PropertyValue || kind == Kind.Property ? operatorTexts.Length : 4;
                int selected = Math.Max(0, operatorCombo.SelectedIndex);
                if (operatorCombo.Items.Count != operatorCount)
                {
                    operatorCombo.Items.Clear();
                    operatorCombo.Items.AddRange(operatorTexts.Take(operatorCount).ToArray());
                }
                operatorCombo.SelectedIndex = selected < operatorCount ? selected : 0;

                bool comparison = NodeType == ExpressionNodeType.Comparison;
                fieldBox.Visible = kind == Kind.Property;
                operatorCombo.Visible = valueBox.Visible = comparison;
            }
            finally
            {
                updating = false;
            }
            // Runs after updating is cleared and colours only this node, not its operands.
            UpdateValidity();
        }

        private void UpdateValidity()
        {
            BackColor = string.IsNullOrEmpty(ValidationErrorMessage) ? SystemColors.Window : invalidColor;
        }

        private void KindComboSelectedIndexChanged(object sender, EventArgs e)
        {
            // Only user changes get here; a message about an unsupported comparison no longer
            // applies once a kind is picked by hand.
            if (updating) return;
            unsupportedMessage = null;
            SetKind(NodeKind);
            OnTreeChanged();
            if (Pane != null) Pane.NodeChanged(this);
        }

        private void FieldChanged(object sender, EventArgs e)
        {
            if (updating) return;
            UpdateValidity();
            if (Pane == null) return;

            // A value that can not be used is reported at the value box while it is typed.
            string valueError = sender == valueBox && valueBox.Text.Length > 0 ? GetValueError() : null;
            // An emptied value box hides the error instead of checking it, and value-box edits
            // never reach NodeChanged; only field and operator edits do.
            if (valueError != null)
                Pane.ShowValueError(valueBox, valueError);
            else if (sender == valueBox)
                Pane.HideValueError();
            else
                Pane.NodeChanged(this);
        }

        #endregion

        #region Expressions

        public IEntitySearchExpression GenerateSearchExpression()
        {
            switch (NodeKind)
            {
                case Kind.And:
                    // Operands are built recursively; an operand left at (choose) yields null,
                    // which IsTreeValid already reports as invalid.
                    return LogicalExpression.And(childNodes[0].GenerateSearchExpression(), childNodes[1].GenerateSearchExpression());
                case Kind.Or:
                    return LogicalExpression.Or(childNodes[0].GenerateSearchExpression(), childNodes[1].GenerateSearchExpression());
                case Kind.Not:
                    return LogicalExpression.Not(childNodes[0].GenerateSearchExpression());
                case Kind.Name:
                    // Name, type and property name take the value text as typed, quotes included;
                    // only value comparisons go through ParseValue.
                    return ComparisonExpression.Name(valueBox.Text, Operator);
                case Kind.Type:
                    return ComparisonExpression.Type(valueBox.Text, Operator);
                case Kind.PropertyName:
                    return ComparisonExpression.PropertyName(valueBox.Text, Operator);
                case Kind.PropertyValue:
                    return ComparisonExpression.PropertyValue(ParseValue(valueBox.Text), Operator);
                case Kind.Property:
                    // The property's name is matched exactly with Equals, and the user's operator
                    // applies to its value.
                    return new ComparisonExpression(fieldBox.Text.Trim(), EntitySearchOperator.Equals,
                        new ComparisonValueExpression(ParseValue(valueBox.Text), Operator));
                default:
                    return null;
            }
        }

        public void UpdateFromSearchExpression(IEntitySearchExpression expression)
        {
            unsupportedMessage = null;
            var logical = expression as LogicalExpression;
            var comparison = expression as ComparisonExpression;
            if (logical != null)
            {
                // The kind is set first so the operand nodes exist before they are filled; Not
                // keeps its single operand in RHS.
                SetKind(logical.Operator == LogicalOperator.And ? Kind.And : logical.Operator == LogicalOperator.Or ? Kind.Or : Kind.Not);
                if (logical.Operator == LogicalOperator.Not)
                {
                    childNodes[0].UpdateFromSearchExpression(logical.RHS);
                }
                else
                {
                    childNodes[0].UpdateFromSearchExpression(logical.LHS);
                    childNodes[1].UpdateFromSearchExpression(logical.RHS);
                }
            }
            else if (comparison == null || !UpdateFromComparison(comparison))
            {
                // Reached for null, for an expression that is neither logical nor a comparison,
                // and for a comparison UpdateFromComparison rejects. The node is emptied to
                // (choose), and only the rejected comparison records a message.
                updating = true;
                fieldBox.Text = valueBox.Text = "";
                updating = false;
                if (comparison != null)
                    unsupportedMessage = "Value checks joined by and/or/not can only be edited in the Expression pane.";
                SetKind(Kind.None);
            }
            // Every node in the tree calls this, so loading a tree of n nodes raises the root's
            // TreeChanged n times.
            OnTreeChanged();
        }

        private bool UpdateFromComparison(ComparisonExpression comparison)
        {
            var value = comparison.ValueExpression as ComparisonValueExpression;
            Kind kind;
            EntitySearchOperator op;
            string field = "", text;
            // No value expression means a test on the property name alone, read from FieldName
            // with FieldNameOperator.
            if (comparison.ValueExpression == null)
            {
                kind = Kind.PropertyName;
                op = comparison.FieldNameOperator;
                text = comparison.FieldName;
            }
            else if (value == null)
            {
                // Any other value expression type is rejected, which the caller turns into its
                // unsupported-comparison message.
                return false;
            }
            else
            {
                // Only string comparisons with a text operator on an exactly matched field can
                // become Name or Type rows, whose value box then gets the raw string without
                // quotes.
                bool textOnly = value.RHS is string && value.Operator <= EntitySearchOperator.NotMatch
                    && comparison.FieldNameOperator == EntitySearchOperator.Equals;
                op = value.Operator;
                text = FormatValue(value.RHS);
                // The field names of name and type comparisons come from throwaway expressions
                // built by ComparisonExpression, so this test follows whatever names it uses.
                if (textOnly && comparison.FieldName == ComparisonExpression.Name("", EntitySearchOperator.Equals).FieldName)
                {
                    kind = Kind.Name;
                    text = (string)value.RHS;
                }
                else if (textOnly && comparison.FieldName == ComparisonExpression.Type("", EntitySearchOperator.Equals).FieldName)
                {
                    kind = Kind.Type;
                    text = (string)value.RHS;
                }
                else if (comparison.FieldName == ComparisonExpression.ANY_PROPERTY_REGEXP && comparison.FieldNameOperator == EntitySearchOperator.Match)
                {
                    // The any-property form is ANY_PROPERTY_REGEXP matched with Match. After it,
                    // any other field matched with Equals becomes a Property row, and every
                    // remaining form is rejected.
                    kind = Kind.PropertyValue;
                }
                else if (comparison.FieldNameOperator == EntitySearchOperator.Equals)
                {
                    kind = Kind.Property;
                    field = comparison.FieldName;
                }
                else
                {
                    return false;
                }
            }

            // SetKind resets the operator, so the real one is selected afterwards, with updating
            // set so these writes raise no edit reports.
            SetKind(kind);
            updating = true;
            fieldBox.Text = field;
            operatorCombo.SelectedIndex = (int)op;
            valueBox.Text = text;
            updating = false;
            UpdateValidity();
            return true;
        }

        /// <summary>
        /// A value box holds quoted text, a whole number, a decimal number or true/false; any other
        /// input is text.
        /// </summary>
        private static object ParseValue(string text)
        {
            int i;
            double d;
            bool b;
            // Tried in order: quoted text gives its inside, so a quoted 42 stays the string 42;
            // then int (sign only, no spaces), double, bool. Thus 42 gives an int, 1e3 the double
            // 1000, a space before 5 the double 5, TRUE a bool, and a lone quote or abc the text
            // itself.
            if (text.Length >= 2 && text.StartsWith("\"") && text.EndsWith("\""))
                return text.Substring(1, text.Length - 2);
            if (int.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out i))
                return i;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return d;
            if (bool.TryParse(text, out b))
                return b;
            return text;
        }

        private static string FormatValue(object value)
        {
            // The inverse of ParseValue: a string is shown bare only when it parses back as a
            // string and doesn't start with a quote, else it is wrapped in quotes. So abc stays
            // abc and the string 42 shows quoted, and text starting with a quote gets outer quotes
            // that ParseValue strips again. Other values use invariant text, such as 4.5 or True.
            string text = value as string;
            if (text != null)
                return ParseValue(text) is string && !text.StartsWith("\"") ? text : "\"" + text + "\"";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
