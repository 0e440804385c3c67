/*
 * Declares the vocabulary for searching scene entities: comparison and logical operator kinds,
 * expressions that test a search context or a single value, search logic that validates its
 * settings and then builds an expression, and the context an expression is checked against. Both
 * expression kinds can render themselves as expression text, dump into a StringBuilder with an
 * indent, and serialize to XML.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using RENNOTIX.Base.Model.EntityDataAccess;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.SceneSearchEngine
{
    /// <summary>
    /// The search logic in this document uses only Equals, each time with a pattern wrapped in
    /// asterisks.
    /// </summary>
    public enum EntitySearchOperator
    {
        Equals,
        NotEquals,
        Match,
        NotMatch,
        Greater,
        GreaterOrEqual,
        Less,
        LessOrEqual,
    };
    public enum LogicalOperator
    {
        And,
        Or,
        Not
    };
    public interface IEntitySearchExpression : IXmlSerializable
    {
        bool Check(ISearchContext context);
        string ToExpressionText();
        void Dump(System.Text.StringBuilder output, string indent);
    }

    public interface IValueExpression : IXmlSerializable
    {
        bool Check(object value);
        string ToExpressionText();
        void Dump(System.Text.StringBuilder output, string indent);
    }

    /// <summary>
    /// SimpleEntitySearchLogic implements this; its CreateSearchExpression asserts a non-null
    /// result, which holds only after Validate would return true.
    /// </summary>
    public interface IEntitySearchLogic : IXmlSerializable
    {
        /// <summary>
        ///     Clear this object to an unspecified state.
        /// </summary>
        void Clear();

        /// <summary>
        ///     Validate this object.
        /// </summary>
        /// <param name="errorMessage">
        /// Gets validation error message; else returns empty string if validation succeeds.
        /// </param>
        /// <returns>True if valid; false if invalid.</returns>
        bool Validate(out string errorMessage);

        IEntitySearchExpression CreateSearchExpression();
    }

    public interface ISearchContext
    {
        string Errors { get; }

        IList<FieldInfo> ExtractedValues { get; }
        DocumentStore DocumentStore { get; }
        EntityData EntityData { get; }
        void AddError(string errorMessage);
        void AddError(string format, params object[] args);
    }
}
