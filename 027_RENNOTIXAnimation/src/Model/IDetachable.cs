/*
 * Declares attach and detach operations; detach receives a dependency list.
 */
using System.Collections.Generic;

namespace RENNOTIX.Animation.Model
{
    public interface IDetachable
    {
        bool Attach();

        void Detach(IList<IDetachable> dependencies);
    }
}
