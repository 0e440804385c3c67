/*
 * Keeps the search as free text in a multiline box, and the pane serves as its own search logic.
 * Validate and CreateSearchExpression each run the text through ExpressionParser: the first turns
 * a parse error into a message, and the second lets it throw. SetExpression, Clear and the XML
 * methods only replace or copy the raw text.
 */
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using RENNOTIX.Tools.G2Utility.WikiHelp;
using RENNOTIX.Tools.SceneSearchEngine;
using RENNOTIX.Tools.SceneSearchEngine.Exceptions;

namespace RENNOTIX.Editor.SceneSearchService
{
    /// <summary>
    /// The expression pane: the search typed as text in the form ToExpressionText writes, e.g.
    /// <c>Type = "*Light*" and not Name = "test*"</c>.
    /// </summary>
    public class ExpressionPane : UserControl, ISearchWindowPane, IEntitySearchLogic
    {
        private readonly TextBox expressionBox;

        public ExpressionPane()
        {
            // Any whitespace, line breaks included, only separates tokens for the parser.
            expressionBox = new TextBox
            {
                Dock = DockStyle.Fill,
                Multiline = true,
                ScrollBars = ScrollBars.Vertical,
                AcceptsReturn = false
            };
            Controls.Add(expressionBox);
            Tag = new HelpTopic("Expression search");
        }

        public void SetExpression(IEntitySearchExpression expression)
        {
            expressionBox.Text = expression.ToExpressionText();
        }

        public string PaneName
        {
            get { return "Expression"; }
        }

        public void Clear()
        {
            expressionBox.Text = "";
        }

        public IEntitySearchLogic SearchLogic
        {
            get { return this; }
        }

        public void LogicUpdated()
        {
            // nothing: the text box holds the logic itself
        }

        /// <summary>
        /// Parses only to check the text, and the tree is dropped; CreateSearchExpression builds it
        /// again. Empty text fails with "Unexpected end of expression at position 1", so a cleared
        /// pane does not validate.
        /// </summary>
        public bool Validate(out string errorMessage)
        {
            try
            {
                ExpressionParser.Parse(expressionBox.Text);
                errorMessage = "";
                return true;
            }
            catch (InvalidExpressionException e)
            {
                errorMessage = e.Message;
                return false;
            }
        }

        public IEntitySearchExpression CreateSearchExpression()
        {
            // Unlike Validate, a parse error here reaches the caller as
            // InvalidExpressionException.
            return ExpressionParser.Parse(expressionBox.Text);
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Reads the text content of an Expression element, the same element WriteXml writes,
            // so saved text comes back verbatim.
            expressionBox.Text = reader.ReadElementString("Expression");
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("Expression", expressionBox.Text);
        }
    }
}
