// Stands in for the LuaInterface library (Lua scripting for .NET), which is not served. The
// editor creates a Lua state only when PROCESSOR_ARCHITECTURE is "x86"; this stand-in keeps the
// functions and numbers handed to it, but runs no Lua code: DoString and DoFile throw.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace LuaInterface
{
	public class LuaException : Exception
	{
		public LuaException(string message) : base(message)
		{
		}
	}

	/// <summary>A C# method registered as a global Lua function.</summary>
	public class LuaFunction
	{
		private readonly object target;
		private readonly MethodBase method;

		internal LuaFunction(object target, MethodBase method)
		{
			this.target = target;
			this.method = method;
		}

		public object[] Call(params object[] args)
		{
			return new[] { method.Invoke(target, args) };
		}
	}

	/// <summary>A Lua table: enumerates its entries as DictionaryEntry (key, value).</summary>
	public class LuaTable : IEnumerable
	{
		private readonly Dictionary<object, object> entries = new Dictionary<object, object>();

		public object this[object key]
		{
			get { object value; return entries.TryGetValue(key, out value) ? value : null; }
			set { entries[key] = value; }
		}

		public IDictionaryEnumerator GetEnumerator()
		{
			return ((IDictionary)entries).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public class Lua : IDisposable
	{
		private readonly Dictionary<string, object> globals = new Dictionary<string, object>();

		public object this[string fullPath]
		{
			get { object value; return globals.TryGetValue(fullPath, out value) ? value : null; }
			set { globals[fullPath] = value; }
		}

		public object[] DoString(string chunk)
		{
			throw new LuaException("Lua scripting is not available: no Lua runtime is installed.");
		}

		public object[] DoFile(string fileName)
		{
			throw new LuaException("Lua scripting is not available: no Lua runtime is installed.");
		}

		public LuaFunction RegisterFunction(string path, object target, MethodBase function)
		{
			var luaFunction = new LuaFunction(target, function);
			globals[path] = luaFunction;
			return luaFunction;
		}

		public double GetNumber(string fullPath)
		{
			return Convert.ToDouble(this[fullPath]);
		}

		public void Dispose()
		{
			globals.Clear();
		}
	}
}
