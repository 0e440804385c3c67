/*
 * Base for one live instance per derived type T, with its lifetime tied to Dispose; static fields
 * are separate for each closed generic type. The first instance constructed is stored. A second
 * construction while one lives raises a debug failure and is not stored. Disposing clears the
 * slot, so a new instance can be created. Reading Instance before creation also raises a debug
 * failure.
 */
using System.Threading;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility
{
    public abstract class DisposableSingleton<T> : DisposableUtil.StrictDisposable
        where T : DisposableSingleton<T>
    {
        private static T instance;
        private static int created;


        public static T Instance
        {
            get
            {
                if (instance == null)
                    G2Debug.Fail("Singleton " + typeof(T).Name + " must be created before accessing it.");
                return instance;
            }
        }

        #region Constructors

        protected DisposableSingleton()
        {
            // We have to use Interlocked, since we do not lock in multithreaded mode for perf reasons
            if (Interlocked.Exchange(ref created, 1) == 0)
                instance = (T) this;
            else
                G2Debug.Fail("Singleton " + typeof(T).Name + " is already created.");
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                created = 0;
                instance = null;
            }
        }
    }
}
