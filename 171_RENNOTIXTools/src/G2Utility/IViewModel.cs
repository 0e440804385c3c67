/*
 * Contract a view model implements to say whether it presents a given model.
 */
namespace RENNOTIX.Tools.G2Utility
{
    public interface IViewModel
    {
        bool IsViewModelFor<T_MODEL>(T_MODEL model);
    }
}
