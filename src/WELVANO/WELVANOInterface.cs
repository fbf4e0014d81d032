/*
 * Adapts the ToLua runtime to the small interfaces the tool uses. The plugin info adapter returns
 * fixed version, Lua type and package postfix strings. The manager adapter uses an existing main
 * LuaState found through reflection, or else creates, starts and binds its own, and wraps Lua
 * functions so they can be called with object arrays. Init must run before GetLuaFunction, Start
 * or DoString, because those use the state that Init sets.
 */
using System;
using UnityEngine;
using LuaInterface;
using System.Reflection;

namespace WELVANO
{
	public class WelvanoPluginInfoAdapter : IWelvanoPluginInfo
	{
		public static readonly WelvanoPluginInfoAdapter Instance = new WelvanoPluginInfoAdapter();
		
		public string Version()
		{
			return "1.3.0";
		}
		
		public string LuaType ()
		{
			return "ToLua";
		}
		
		public string ZipPostfix()
		{
			return "ToLua";
		}
	}
	
	public class WelvanoLuaFuncAdapter : IWelvanoLuaFunc
	{
		private LuaFunction function;
		public WelvanoLuaFuncAdapter(LuaFunction func)
		{
			function = func;
		}
		public object[] Call()
		{
			// Calls the Lua function with a null argument array.
			return function.Call (null);
		}
		
		public object[] Call(params object[] args)
		{
			return function.Call(args);
		}
	}
	
	public class WelvanoLuaMgrAdapter : IWelvanoLuaMgr
	{
		public static readonly WelvanoLuaMgrAdapter Instance = new WelvanoLuaMgrAdapter();
		private LuaState LuaMgr;
		private FieldInfo _mainState = null;
		
		public bool IsReady()
		{
			// Ready means a main state exists and it defines a "typeof" function.
			var ls = MainState.GetValue (null) as LuaState;
			if(ls != null && ls.GetFunction("typeof", false) != null)
				return true;
			return false;
		}
		
		public void Init()
		{
			LuaMgr = MainState.GetValue (null) as LuaState;
			// A new state is created only when there is no main state; either way GC logging is
			// turned off.
			if(LuaMgr == null)
			{
				LuaMgr = new LuaState ();
				LuaMgr.LogGC = false;
				LuaMgr.Start ();
				LuaBinder.Bind (LuaMgr);
			}
			LuaMgr.LogGC = false;
		}
		
		public IWelvanoLuaFunc GetLuaFunction(string funcName)
		{
			return new WelvanoLuaFuncAdapter(LuaMgr.GetFunction (funcName, true));
		}

		public void Start()
		{
			LuaMgr.Start ();
		}
		
		public bool HasLuaArray()
		{
			return false;
		}
		
		public void DoString(string content)
		{
			LuaMgr.DoString (content, "LuaState.DoString");
		}
		
		FieldInfo MainState
		{
			get {
				if(_mainState == null)
				{
					// The private or public static "mainState" field is looked up by reflection
					// once, then cached.
					_mainState = typeof(LuaState).GetField ("mainState", System.Reflection.BindingFlags.Static | 
					                                                     System.Reflection.BindingFlags.NonPublic | 
					                                                     System.Reflection.BindingFlags.Public);
				}
				return _mainState;
			}
		}
	}

	public interface IWelvanoLuaFunc
	{
		object[] Call();
		object[] Call(params object[] args);
	}

	public interface IWelvanoLuaMgr
	{
		bool IsReady();
		void Init();
		void Start();
		bool HasLuaArray();
		void DoString(string content);
		IWelvanoLuaFunc GetLuaFunction(string funcName);
	}

	public interface IWelvanoPluginInfo
	{
		string Version();
		string LuaType();
		string ZipPostfix();
	}
}
