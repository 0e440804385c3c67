using System;
using System.Linq;
using System.Reflection;

namespace RENNOTIX.Editor.AnimationDebugger.GraphView
{
	internal static class ReflectionUtils
	{
		/// <summary>
		/// Types of the assembly; when some cannot be loaded, the ones that could.
		/// </summary>
		public static Type[] GetLoadedTypes(Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				return e.Types.Where(type => type != null).ToArray();
			}
		}
	}
}
