// Stands in for the LuaInterface library (Lua scripting for .NET), which is not served: it hands
// on to the served NLua (Lua 5.4), keeping only the members the editor calls. The editor creates
// a Lua state only when PROCESSOR_ARCHITECTURE is "x86".
using System;
using System.Collections;
using System.Reflection;

namespace LuaInterface
{
	/// <summary>A Lua error, or a .NET exception thrown by a function the script called.</summary>
	public class LuaException : Exception
	{
		public LuaException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	/// <summary>A function registered in Lua.</summary>
	public class LuaFunction
	{
		private readonly NLua.LuaFunction function;

		internal LuaFunction(NLua.LuaFunction function)
		{
			this.function = function;
		}

		public object[] Call(params object[] args)
		{
			return function.Call(args);
		}
	}

	/// <summary>A Lua table: enumerates its entries as DictionaryEntry (key, value).</summary>
	public class LuaTable : IEnumerable
	{
		private readonly NLua.LuaTable table;

		internal LuaTable(NLua.LuaTable table)
		{
			this.table = table;
		}

		public object this[object key]
		{
			get { return table[key]; }
			set { table[key] = value; }
		}

		public IDictionaryEnumerator GetEnumerator()
		{
			var entries = new Hashtable();
			foreach (object key in table.Keys)
				entries[key] = table[key];
			return entries.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public class Lua : IDisposable
	{
		private readonly NLua.Lua lua = new NLua.Lua();

		public Lua()
		{
			// luanet.load_assembly and the other luanet functions.
			lua.LoadCLRPackage();
		}

		public object[] DoString(string chunk)
		{
			return Run(() => lua.DoString(chunk));
		}

		public object[] DoFile(string fileName)
		{
			return Run(() => lua.DoFile(fileName));
		}

		private static object[] Run(Func<object[]> chunk)
		{
			try
			{
				return chunk();
			}
			catch (NLua.Exceptions.LuaException e)
			{
				string message = e.InnerException == null ? e.Message : e.Message + ": " + e.InnerException.Message;
				throw new LuaException(message, e);
			}
		}

		/// <summary>
		/// Makes the method a global Lua function. NLua hands a table over as its own LuaTable and a
		/// whole number as a long, so a method that takes this library's LuaTable or an object (which
		/// gets every number as a double here) is called through a TableForwarder.
		/// </summary>
		public LuaFunction RegisterFunction(string path, object target, MethodBase function)
		{
			if (Array.Exists(function.GetParameters(), p => p.ParameterType == typeof(LuaTable) || p.ParameterType == typeof(object)))
				return new LuaFunction(lua.RegisterFunction(path, new TableForwarder(target, function), typeof(TableForwarder).GetMethod("Call")));
			return new LuaFunction(lua.RegisterFunction(path, target, function));
		}

		public double GetNumber(string fullPath)
		{
			return lua.GetNumber(fullPath);
		}

		public void Dispose()
		{
			lua.Dispose();
		}

		private sealed class TableForwarder
		{
			private readonly object target;
			private readonly MethodBase method;

			public TableForwarder(object target, MethodBase method)
			{
				this.target = target;
				this.method = method;
			}

			/// <summary>Wraps each table and converts each number to the parameter's type (a double for an object).</summary>
			public object Call(params object[] args)
			{
				ParameterInfo[] parameters = method.GetParameters();
				var values = new object[parameters.Length];
				for (int i = 0; i < values.Length && i < args.Length; i++)
				{
					Type type = args[i] is long && parameters[i].ParameterType == typeof(object) ? typeof(double) : parameters[i].ParameterType;
					if (args[i] is NLua.LuaTable)
						values[i] = new LuaTable((NLua.LuaTable)args[i]);
					else if (args[i] is IConvertible && !type.IsInstanceOfType(args[i]))
						values[i] = Convert.ChangeType(args[i], type);
					else
						values[i] = args[i];
				}
				return method.Invoke(target, values);
			}
		}
	}
}
