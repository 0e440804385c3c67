/*
 * States an element or pin can be painted in, from normal to selected.
 */
namespace RENNOTIX.Tools.GraphControl
{
    enum DrawState
    {
        Normal,
        EntitySelected,
        IndirectHover,
        Hover,
        Selected,
    }
}
