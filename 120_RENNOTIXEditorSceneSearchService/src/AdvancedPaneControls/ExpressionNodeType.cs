/*
 * Classifies expression nodes as logical operators, comparisons, or unknown.
 */
namespace RENNOTIX.Editor.SceneSearchService.AdvancedPaneControls
{
    public enum ExpressionNodeType
    {
        Unknown,
        LogicalOperator,
        Comparison
    }
}
