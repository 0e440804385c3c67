/*
 * Disposes the object behind a reference and sets the caller's variable to null; a null reference
 * is left alone.
 */
using System;
namespace TraceSink
{
    public static class DisposableUtil
    {
        public static void DisposeAndNull<T>(ref T disposable) where T : class, IDisposable
        {
            if (null != disposable)
            {
                {
                    disposable.Dispose();
                    disposable = null;
                }
            }
        }
    }
}
