/*
 * Links Unity lifecycle events to a Lua script and exposes recording and profiling calls through
 * it. A static manager loads Behaviour.lua once and stores named Lua functions in a dictionary. A
 * single WelvanoLuaService forwards Awake, Start, Update, end-of-frame, level loads and log
 * messages to those functions and reads or writes core state through them. WELVANOEngineProxy, a
 * singleton, sends profiling samples, values and registrations to the same functions once it has
 * initialized. Enable installs it into WELVANOEngine, and Disable removes it.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System;
using System.Collections.Generic;
using WELVANO;
using RENVIRA;

namespace RENVIRA
{
    // internal class

    // welvano - lua manager
    internal static class WelvanoLuaManager
	{
		/// <summary>
		/// Filled only by Init; every caller indexes it directly, so a name that was never
		/// registered throws KeyNotFoundException at the call site.
		/// </summary>
		public static Dictionary<string, IWelvanoLuaFunc> LuaFunc = new Dictionary<string, IWelvanoLuaFunc>();
		public static WelvanoLuaMgrAdapter LuaMgr;
		public static void RegisterLuaFunc(string eventName)
		{
			var func = LuaMgr.GetLuaFunction(eventName);
			if(func != null)
			{
				// Dictionary.Add throws on a duplicate name; the Init guard keeps registration
				// from running twice.
				LuaFunc.Add (eventName, func);
			}
		}

		public static bool HasLuaArray()
		{
			return LuaMgr.HasLuaArray();
		}

		private static bool _inited = false;
		private static string ScriptName = "Behaviour.lua";

		public static void Init()
		{
			// Runs once per process, whichever of the service or the engine proxy calls it first.
			if(_inited) return;
			_inited = true;

			LuaMgr = WelvanoLuaMgrAdapter.Instance;
			LuaMgr.Init();
			// The script must be loaded and run before the function lookups, since they read
			// functions that the script defines.
			string lua = GetLuaCode(ScriptName);
			LuaMgr.DoString(lua);

			// register
			RegisterLuaFunc("BehaviourAwake");
			RegisterLuaFunc("BehaviourStart");
			RegisterLuaFunc("BehaviourUpdate");
			RegisterLuaFunc("BehaviourOnDestroy");
			RegisterLuaFunc("BehaviourOnLevelWasLoaded");
			RegisterLuaFunc("BehaviourEndOfFrame");
			RegisterLuaFunc("BehaviourDataPath");
			RegisterLuaFunc("BehaviourPrefix");
			RegisterLuaFunc("BehaviourLogCallback");
			
			RegisterLuaFunc("BehaviourInit");
			RegisterLuaFunc("BehaviourGetState");
			RegisterLuaFunc("BehaviourSetState");
			
			RegisterLuaFunc("WELVANOConfig_SetIP");
			RegisterLuaFunc("WELVANOConfig_SetKey");
			
			RegisterLuaFunc("APIInit");
			RegisterLuaFunc("APIPushSample");
			RegisterLuaFunc("APIPopSample");
			RegisterLuaFunc("APILogValue");
			RegisterLuaFunc("APILogValueV");
			RegisterLuaFunc("APIRegister");
			
			RegisterLuaFunc("HasLuaArray");
		}

		public static string GetLuaCode(string luaFile)
		{
			// Reads LuaFiles/<name> under the script data path; a missing file makes
			// File.ReadAllText throw.
			string bundlePath = WELVANOConfig.ScriptDataPath + "/LuaFiles/" + luaFile;
			return File.ReadAllText(bundlePath);
		}
	}

    // welvano - lua service
    internal class WelvanoLuaService : MonoBehaviour
	{
		/// <summary>
		/// Static, so a second service added anywhere destroys itself in Awake before touching Lua.
		/// </summary>
		private static bool instance = false;

		private bool Recording = false;

		public void SwitchRecording()
		{
			// Writes the new flag to Lua state index 0, which GUIWrapper reads back to decide
			// whether recording just stopped.
			Recording = !Recording;
			WelvanoLuaManager.LuaFunc["BehaviourSetState"].Call(0, Recording);
			if (Recording)
				WELVANOEngineProxy.Instance.Enable();
			else
				WELVANOEngineProxy.Instance.Disable();
		}

		public bool[] GetCoreState()
		{
			var states = WelvanoLuaManager.LuaFunc["BehaviourGetState"].Call();
			// Each of the first six Lua results is turned into a string and parsed, so every value
			// must print as true or false; fewer than six results throws.
			return new bool[]{bool.Parse(states[0].ToString()), bool.Parse(states[1].ToString()), bool.Parse(states[2].ToString()), bool.Parse(states[3].ToString()), bool.Parse(states[4].ToString()), bool.Parse(states[5].ToString())};
		}

		public void SetCoreState(int id, bool state)
		{
			WelvanoLuaManager.LuaFunc["BehaviourSetState"].Call(id, state);
		}

		public string GetPrefix()
		{
			var res = WelvanoLuaManager.LuaFunc["BehaviourPrefix"].Call();
			return (res[0] as string);
		}

		public bool TestInit(string[] cfg)
		{
			// Passes the config lines together with their count; the first Lua result decides
			// success.
			var res = WelvanoLuaManager.LuaFunc["BehaviourInit"].Call(cfg, cfg.Length);
			return bool.Parse (res [0].ToString());
		}

		void Awake()
		{
			if(instance)
			{
				Destroy(this);
				return;
			}
			DontDestroyOnLoad(gameObject);
			instance = true;

			WelvanoLuaManager.Init ();
			WelvanoLuaManager.LuaFunc["BehaviourAwake"].Call();
			// Tells Lua whether the manager has Lua array support; the shown adapter always
			// returns false.
			WelvanoLuaManager.LuaFunc["HasLuaArray"].Call(WelvanoLuaManager.HasLuaArray());

			// From here on, every Unity log message is also passed to the Lua script.
			Application.RegisterLogCallback(LogCallback);

			StartCoroutine(EndOfFrame());
		}

		void Start() {
			// The data path, IP and key are set in Lua before BehaviourStart runs.
			WelvanoLuaManager.LuaFunc["BehaviourDataPath"].Call(WELVANOConfig.ProfileDataPath);
			WelvanoLuaManager.LuaFunc["WELVANOConfig_SetIP"].Call(WELVANOConfig.DllServerIp);
			WelvanoLuaManager.LuaFunc["WELVANOConfig_SetKey"].Call(WELVANOConfig.WELVANOKey);
			WelvanoLuaManager.LuaFunc["BehaviourStart"].Call();
		}

		void Update()
		{
			WelvanoLuaManager.LuaFunc["BehaviourUpdate"].Call(Time.deltaTime);
		}

		void OnDestroy()
		{
			WelvanoLuaManager.LuaFunc["BehaviourOnDestroy"].Call();
		}

		void OnLevelWasLoaded(int levelIndex)
		{
			WelvanoLuaManager.LuaFunc["BehaviourOnLevelWasLoaded"].Call(levelIndex);
		}

		void LogCallback(string logString, string stackTrace, LogType type)
		{
			WelvanoLuaManager.LuaFunc["BehaviourLogCallback"].Call(logString, stackTrace, type);
		}

		IEnumerator EndOfFrame()
		{
			// Runs once per frame after rendering, for as long as the component keeps the
			// coroutine running.
			while(true)
			{
				yield return new WaitForEndOfFrame();
				WelvanoLuaManager.LuaFunc["BehaviourEndOfFrame"].Call();
			}
		}
	}

    // welvano - engine proxy
    class WELVANOEngineProxy : IUWAAPI
	{
		/// <summary>
		/// Singleton handed to WELVANOEngine by Enable.
		/// </summary>
		public static readonly WELVANOEngineProxy Instance = new WELVANOEngineProxy();
		private bool _inited = false;

		public void Init()
		{
			// APIInit receives the supported value types once; until _inited is set, every other
			// call does nothing.
			if(_inited) return;
	
			WelvanoLuaManager.Init ();
			WelvanoLuaManager.LuaFunc["APIInit"].Call (RegisterValue.SupportedTypes);
			_inited = true;
		}
		public void Enable()
		{
			if (!_inited)
				Init();
			// Checked again because Init may have failed to set the flag.
			if (_inited)
				WELVANOEngine.Set(Instance);
		}
		public void Disable()
		{
			if (_inited)
				WELVANOEngine.Set(null);
		}
		public void PushSample(string sampleName)
		{
			if (_inited)
				WelvanoLuaManager.LuaFunc["APIPushSample"].Call(sampleName);
		}
		public void PopSample()
		{
			if (_inited)
				WelvanoLuaManager.LuaFunc["APIPopSample"].Call();
		}
		public void LogValue(string valueName, float value)
		{
			// Values with a null or empty name are dropped; the value type is sent to Lua as an
			// int code.
			if (_inited)
				if (!string.IsNullOrEmpty(valueName))
					WelvanoLuaManager.LuaFunc["APILogValue"].Call(valueName, value, (int)RegisterValue.Type.FLOAT);
		}
		public void LogValue(string valueName, bool value)
		{
			if (_inited)
				if (!string.IsNullOrEmpty(valueName))
					WelvanoLuaManager.LuaFunc["APILogValue"].Call(valueName, value, (int)RegisterValue.Type.BOOL);
		}
		public void LogValue(string valueName, int value)
		{
			if (_inited)
				if (!string.IsNullOrEmpty(valueName))
					WelvanoLuaManager.LuaFunc["APILogValue"].Call(valueName, value, (int)RegisterValue.Type.INT);
		}
		public void LogValue(string valueName, Vector3 value)
		{
			// Vector3 values go to a separate Lua function as three float components.
			if (_inited)
				if (!string.IsNullOrEmpty(valueName))
					WelvanoLuaManager.LuaFunc["APILogValueV"].Call(valueName, value.x, value.y, value.z);
		}
		public void Register(Type classType, string fieldName, float updateInterval)
		{
			if (!_inited) return;
			var rv = new RegisterValue();
			// A registration is forwarded only if RegisterValue accepts it; this overload passes a
			// type and no instance.
			if (rv.Init(null, classType, fieldName, null, updateInterval))
				WelvanoLuaManager.LuaFunc["APIRegister"].Call(rv);
		}
		public void Register(object classObj, string instanceName, string fieldName, float updateInterval)
		{
			if (!_inited) return;
			var rv = new RegisterValue();
			// Instance overload: passes the object and its name instead of a type.
			if (rv.Init(classObj, null, fieldName, instanceName, updateInterval))
				WelvanoLuaManager.LuaFunc["APIRegister"].Call(rv);
		}
	}
}
