/*
 * Selects whether a null object converts to false or to true.
 */
namespace RENNOTIX.Tools.WPF.UIUtility
{
    public enum ObjectConversionMode
    {
        NULL_IS_FALSE,
        NULL_IS_TRUE,
    }
}
