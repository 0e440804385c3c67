/*
 * Token kinds for search queries: literals, parentheses, comparison and match operators, logical
 * connectives, field keywords, and end of stream.
 */
using System;

namespace RENNOTIX.Editor.SceneSearchService
{
    enum Token
    {
        /// <summary>
        /// Error is zero, so a default Token value reads as Error.
        /// </summary>
        Error = 0,

        String,
        Integer,
        Double,
        Bool,

        LParen,
        RParen,

        Equals,
        NotEquals,

        Matches,
        NotMatches,

        Greater,
        GreaterOrEqual,
        Less,
        LessOrEqual,

        And,
        Or,
        Not,

        Name,
        Type,
        PropertyName,
        File,
        Where,

        Value,

        EndOfStream,
    }
}
