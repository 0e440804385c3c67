using System;
using System.Threading;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;

namespace RENNOTIX.Base.SourceControl
{
	/// <summary>
	/// Static interface to source control. Create once before using any other member.
	/// </summary>
	public class SourceControl : ManagedStrictDisposable
	{
		private static int created; // To deal with multiple threads
		private static ISourceControl instance;

		public SourceControl()
		{
			// Interlocked.Exchange lets exactly one constructor call create the instance even
			// under concurrent construction.
			if (0 == Interlocked.Exchange(ref created, 1))
			{
				instance = new SourceControlP4();
			}
			else
			{
				// A second construction only raises a debug failure, and later calls still see the
				// first instance.
				G2Debug.Fail("SourceControl is already created.");
			}
		}

		/// <summary>
		/// Must be created before using the box, either statically or as a member.
		/// </summary>
		public static ISourceControl Instance
		{
			get
			{
				G2Debug.Assert(instance != null, "SourceControl must be created before using it.");
				return instance;
			}
		}

		/// <summary>
		/// Disposing clears the shared instance, but created stays 1, so no new SourceControl can
		/// create another one afterwards.
		/// </summary>
		protected override void DisposeManagedResources()
		{
			var instanceAsDisposable = instance as IDisposable;
			if (instanceAsDisposable != null)
			{
				instanceAsDisposable.Dispose();
			}
			instance = null;
		}
	}
}
