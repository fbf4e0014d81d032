// Replacement of ToLua's LuaInterface and of the game's generated LuaBinder, handing on to NLua (Lua 5.4);
// with stand-ins of the classes that ToLua binds for the WELVANO core.
using UnityEngine;

namespace LuaInterface
{
	public class LuaState
	{
		public static LuaState mainState;
		public bool LogGC;
		internal readonly NLua.Lua lua = new NLua.Lua();

		public LuaState()
		{
			mainState ??= this;
		}

		public void Start()
		{
			lua.LoadCLRPackage();
			lua.RegisterFunction("print", typeof(Debug).GetMethod("Log"));
			lua.DoString("typeof = luanet.ctype");
		}

		public void DoString(string chunk, string chunkName)
		{
			lua.DoString(chunk, chunkName);
		}

		public LuaFunction GetFunction(string name, bool beLogMiss)
		{
			if (lua[name] is NLua.LuaFunction function) return new LuaFunction(function);
			if (beLogMiss) Debug.LogWarning("Lua function " + name + " not exists");
			return null;
		}
	}

	public class LuaFunction
	{
		readonly NLua.LuaFunction function;
		internal LuaFunction(NLua.LuaFunction function) { this.function = function; }

		public object[] Call(params object[] args)
		{
			return function.Call(args ?? new object[0]);
		}
	}
}

public static class LuaBinder
{
	public static void Bind(LuaInterface.LuaState L)
	{
		// Unlike ToLua's generated binder, which registers wrapper classes one by one, this
		// exposes whole namespaces through NLua's CLRPackage under three global names.
		L.lua.DoString("UnityEngine = CLRPackage('UnityEngine', 'UnityEngine') System = CLRPackage('System.Runtime', 'System') WELVANO = CLRPackage('ToLua', 'WELVANO')");
	}
}

namespace WELVANO
{
	public static class NativeProxy
	{
		public static string GetLuaType() { return "ToLua"; }
	}
	public static class Client { }
	public static class Profiler { }
	public static class Util { }
}
