// Namespaces of the tool that files import but whose types are not needed by any caller.
namespace RENNOTIX.Apps.Sweet.SweetDLL.Models
{
}

namespace RENNOTIX.Apps.Sweet.SweetDLL.Helpers
{
}
