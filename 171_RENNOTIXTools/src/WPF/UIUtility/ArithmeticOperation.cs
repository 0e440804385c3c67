/*
 * Names the four basic arithmetic operations as selectable values.
 */
namespace RENNOTIX.Tools.WPF.UIUtility
{
    public enum ArithmeticOperation
    {
        ADD,
        SUBTRACT,
        MULTIPLY,
        DIVIDE
    }
}
