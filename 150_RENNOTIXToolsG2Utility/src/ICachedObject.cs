/*
 * Marks a disposable object that reports whether it is still valid.
 */
using System;

namespace RENNOTIX.Tools.G2Utility
{
	public interface ICachedObject : IDisposable
	{
		bool IsValid { get; }
	}
}
