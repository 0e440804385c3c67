/*
 * Counts nested entries into a scope, which counts as set while the depth is above zero.
 * ScopeEntered fires on the step up from zero and ScopeExited on the step back to zero.
 * Enter/Exit, or disposing the object returned by Set, must be paired.
 */
using System;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility
{
    public sealed class ScopeFlag
    {
        public event Action ScopeEntered;
        public event Action ScopeExited;

        public static implicit operator bool(ScopeFlag flag)
            => flag.IsSet;

        public bool IsSet => depth > 0;
        public int RecursionDepth => depth;

        private int depth;
        internal int Depth
        {
            get => depth;
            set
            {
                // Each change must be exactly one step.
                G2Debug.Assert(Math.Abs(depth - value) == 1);

                // ScopeEntered fires before the depth leaves 0, so handlers still see IsSet as
                // false. ScopeExited fires after the depth is back at 0.
                if (depth == 0) ScopeEntered?.Invoke();
                depth = value;
                G2Debug.Assert(depth >= 0);
                if (depth == 0) ScopeExited?.Invoke();
            }
        }

        private sealed class Activator : IDisposable
        {
            private readonly ScopeFlag scope;
            public Activator(ScopeFlag scope)
            {
                this.scope = scope;
                ++scope.Depth;
            }

            public void Dispose()
            {
                --scope.Depth;
            }
        }

        public IDisposable Set() => new Activator(this);
        public void Enter() => ++Depth;
        public void Exit() => --Depth;
    }
}
