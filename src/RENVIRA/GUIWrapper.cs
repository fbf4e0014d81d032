/*
 * Runs an in-game tool overlay on a persistent object: an IP window takes a server address and, in
 * debug builds, downloads and unzips a core package, then adds a WelvanoLuaService component and
 * switches to a second window that drives recording through it. Before the first recording start,
 * a config file from the same server is checked with TestInit. Stopping a recording packs the
 * data, sends it, deletes the profile folder and quits. After the core window closes, holding more
 * than two touches for over five seconds reopens it.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System;
using WELVANO;

namespace RENVIRA
{
	// Main script control for WELVANO GUI

	[ExecuteInEditMode]
	public class GUIWrapper: MonoBehaviour
	{
		/// <summary>
		/// Shared by every GUIWrapper instance, so only the first one started in a player build
		/// does the one-time setup; the IP window's Cancel button clears it again.
		/// </summary>
		private static bool _inited = false;
		/// <summary>
		/// Copied into WELVANOConfig.WELVANOKey on first start, and from there passed to Lua by
		/// WelvanoLuaService.Start.
		/// </summary>
		[HideInInspector]
		public string WELVANOKey = "";

		void Start() {
			// The object is kept across scene loads only in play mode; with ExecuteInEditMode,
			// Start also runs outside play mode, where this would not apply.
			if (Application.isPlaying)
				DontDestroyOnLoad(gameObject);
				
			WELVANOConfig.LuaType = WelvanoPluginInfoAdapter.Instance.LuaType();

			// In the editor the GUI uses a smaller font and returns before the path, IP and key
			// setup, so the _inited guard is never set there.
			if (Application.isEditor == true)
			{
				fontSize = 10;
				return;
			}
			if (_inited)
			{
				// A later wrapper in a player build removes its own component, so only the first
				// wrapper's GUI is drawn.
				UnityEngine.Object.Destroy(gameObject.GetComponent<GUIWrapper>());
			}
			else
			{
				_inited = true;
				WELVANOConfig.CheckPath();
				WELVANOConfig.CheckIP();
				WELVANOConfig.WELVANOKey = WELVANOKey;
			}
		}		

		void Update(){
			// Polled every frame so the multi-touch hold can reopen the core window.
			TouchCheck ();
		}

		/// <summary>
		/// The inited argument is coreState[1] read from Lua when the button was pressed; when it
		/// is false, the server config must load and pass TestInit before recording can be
		/// switched.
		/// </summary>
		IEnumerator SwitchRecording(bool inited)
		{
			if (!inited)
			{
				yield return StartCoroutine(DownloadAndInitConfig());

				// A null list means the config download failed or returned no bytes, and this also
				// aborts the switch.
				if (_config4Manager == null || !luaService.TestInit(_config4Manager.ToArray()))
				{
                    Debug.LogError("TestInit failed, so switch failed!");
					yield break;
				}

				// Cleared after a successful test so the parsed lines are not kept around.
				_config4Manager.Clear();
			}

			// Toggles the service's recording flag, which it also writes to Lua state index 0, so
			// re-reading the state below shows whether recording just stopped.
			luaService.SwitchRecording();

			// Pack data for save to share folder
			if (!luaService.GetCoreState()[0])
			{
				// After a stop, the two-second wait comes before packing, and sending then runs as
				// its own coroutine.
				yield return new WaitForSeconds(2.0f);
				WELVANOUtils.Pack();
				StartCoroutine(SendDeleteAndQuit());
			}
		}

		IEnumerator SendDeleteAndQuit()
		{
			// Sends using the prefix from Lua, waits two seconds, then deletes the whole profile
			// data folder recursively and quits; the folder is removed whether or not the send has
			// finished.
			WELVANOUtils.Send(luaService.GetPrefix());
			yield return new WaitForSeconds(2.0f);
			Directory.Delete(WELVANOConfig.ProfileDataPath, true);
			Application.Quit ();
		}
		
		void DoToolWindow(int windowID) {
			GUILayout.BeginVertical();
			
			GUILayout.BeginHorizontal();
			GUILayout.Label("WELVANO Server IP: ", WELVANOConfig.GetSuitableOption(0.3f, 0.2f));
			// Typed text replaces the DLL server IP on every GUI pass, and the data server IP is
			// copied from it so both stay equal while this window is shown.
			WELVANOConfig.DllServerIp = GUILayout.TextField(WELVANOConfig.DllServerIp, WELVANOConfig.GetSuitableOption(0.6f, 0.2f));
			WELVANOConfig.DataServerIp = WELVANOConfig.DllServerIp;
			GUILayout.EndHorizontal();
			
			GUILayout.BeginHorizontal();
			// The Test button appears only when the Lua type is not "Default"; it runs the LuaTest
			// script, which raises a Lua error naming the first missing binding or prints a
			// success line.
			if(WelvanoPluginInfoAdapter.Instance.LuaType().Equals("Default") == false && GUILayout.Button("Test", WELVANOConfig.GetSuitableOption(0.2f, 0.2f))) 
			{
				var LuaMgr = WelvanoLuaMgrAdapter.Instance;
				if(LuaMgr != null)
				{
					LuaMgr.Init();
					LuaMgr.DoString(LuaTest);
				}
			}
			if(UnityEngine.Debug.isDebugBuild)
			{
				var savecolor = GUI.backgroundColor;
				// Done turns green once the Lua main state exists and exposes "typeof"; otherwise
				// the current color is kept.
				GUI.backgroundColor = WelvanoLuaMgrAdapter.Instance.IsReady() ? Color.green : savecolor;
				if(GUILayout.Button("Done", WELVANOConfig.GetSuitableOption(0.3f, 0.2f)))
				{
					// Saves the typed IP before the download starts; a successful download
					// switches OnGUI to the core window.
					WELVANOConfig.SetSavedIP (WELVANOConfig.DllServerIp);
					StartCoroutine(DownLoadWELVANODll());
					UnityEngine.Debug.Log("WELVANO Server: " + WELVANOConfig.DllServerIp);
				}
				GUI.backgroundColor = savecolor;
			}
			else
			{
				var savecolor = GUI.backgroundColor;
				GUI.backgroundColor = Color.red;
				if(GUILayout.Button("Non-Dev", WELVANOConfig.GetSuitableOption(0.3f, 0.2f)))
				{
					UnityEngine.Debug.Log("This is not development build.");
				}
				GUI.backgroundColor = savecolor;
			}
			if(GUILayout.Button("Cancel", WELVANOConfig.GetSuitableOption(0.3f, 0.2f))) 
			{
				// Clears the static flag and removes this component, so the overlay stops drawing
				// until a new wrapper starts.
				_inited = false;
				UnityEngine.Object.Destroy (this);
			}
			GUILayout.EndHorizontal();
			
			GUILayout.EndVertical();
		}
		
		void DoCoreWindow(int windowID) {
			GUILayout.BeginVertical();

			GUILayout.BeginHorizontal();
			GUILayout.Label("Plugins version : " + WelvanoPluginInfoAdapter.Instance.Version(), WELVANOConfig.GetSuitableOption(0.8f, 0.1f));
			GUILayout.EndHorizontal();

			// GetCoreState expects at least six state values from Lua; indexes 2 and 3 are set by
			// the New and Continue buttons below.
			bool[] coreState = luaService.GetCoreState();
			
			// A leftover AppleAppData.zip in the root path is offered first, before New or
			// Continue; sending it also deletes the profile folder and quits.
			if(!coreState[2] && !coreState[3] && File.Exists(WELVANOConfig.RootPath+"/AppleAppData.zip"))
			{
				GUILayout.BeginHorizontal();
				GUI.backgroundColor = Color.green;
				if(GUILayout.Button("Send Last Data", WELVANOConfig.GetSuitableOption(0.4f, 0.4f)))
				{
					StartCoroutine(SendDeleteAndQuit());
				}
				GUI.backgroundColor = Color.red;
				if(GUILayout.Button("Delete Last Data", WELVANOConfig.GetSuitableOption(0.4f, 0.4f)))
				{
					File.Delete(WELVANOConfig.RootPath+"/AppleAppData.zip");
				}
				GUI.backgroundColor = Color.black;
				GUILayout.EndHorizontal();
			}
			else if (!coreState[2] && !coreState[3]) 
			{
				GUILayout.BeginHorizontal();
				if (GUILayout.Button ("Continue", WELVANOConfig.GetSuitableOption (0.4f, 0.4f)))
				{
					luaService.SetCoreState(3, true);
				}
				if (GUILayout.Button ("New", WELVANOConfig.GetSuitableOption (0.4f, 0.4f)))
				{
					luaService.SetCoreState(2, true);
				}
				GUILayout.EndHorizontal();
			}
			else 
			{
				if(coreState[0])
				{
					GUILayout.BeginHorizontal();	
					GUILayout.Label("Server IP: ", WELVANOConfig.GetSuitableOption(0.3f, 0.2f));
					// The data server IP can be edited separately only while state 0 is set, that
					// is, while recording.
					WELVANOConfig.DataServerIp = GUILayout.TextField(WELVANOConfig.DataServerIp, WELVANOConfig.GetSuitableOption(0.6f, 0.2f));
					GUILayout.EndHorizontal();
				}
				
				GUILayout.BeginHorizontal();
				GUI.backgroundColor = coreState[0] ? Color.red : Color.green;
				// The first button reads "Lite" while state 0 is set and "Start" otherwise; either
				// way it toggles recording and hides the window.
				if(GUILayout.Button(coreState[0] ? "Lite" : "Start", WELVANOConfig.GetSuitableOption(0.25f, 0.4f)))
				{
					StartCoroutine(SwitchRecording(coreState[1]));
					_coreGUIShow = false;
				}
				// Pro appears only while state 0 is set; it writes an empty "pro" file into the
				// profile folder before toggling recording.
				if (coreState[0] && GUILayout.Button("Pro", WELVANOConfig.GetSuitableOption(0.25f, 0.4f)))
				{
					//create a pro file in native data folder
					File.Create(WELVANOConfig.ProfileDataPath+"/pro").Close();
					StartCoroutine(SwitchRecording(coreState[1]));
					_coreGUIShow = false;
				}
				GUI.backgroundColor = Color.black;
				if(GUILayout.Button("Cancel", WELVANOConfig.GetSuitableOption(0.4f, 0.4f))) 
				{
					_coreGUIShow = false;
				}
				GUILayout.EndHorizontal();	
			}
			
			GUILayout.EndVertical();
		}
		
		IEnumerator DownloadAndInitConfig()
		{
			// The config comes from port 8081 of the typed DLL server IP.
			string configUrl = "http://" + WELVANOConfig.DllServerIp + ":8081/WELVANOServerConfig.ini";
			Debug.Log("Config URL: "+configUrl);
			using (WWW www = new WWW (configUrl)) 
			{
				yield return www;
				// On a request error or null bytes, _config4Manager keeps its previous value,
				// which starts as null.
				if (string.IsNullOrEmpty(www.error))
				{
					var info = www.bytes;
					if(info != null)
					{
						_config4Manager = WELVANOUtils.ParseConfig(info);
					}
				}
				www.Dispose();
			}
		}
		
		IEnumerator DownLoadWELVANODll()
		{
			// The package name ends with the plugin's zip postfix, which is "ToLua" with the shown
			// adapter.
			string coreUrl = "http://" + WELVANOConfig.DllServerIp + ":8081/WELVANOCore-" + WelvanoPluginInfoAdapter.Instance.ZipPostfix() + ".zip";
			Debug.Log("WELVANOCore URL: "+coreUrl);
			using (WWW www = new WWW (coreUrl)) 
			{
				yield return www;
				if (string.IsNullOrEmpty(www.error)) 
				{
					var info = www.bytes;
					if(info != null)
					{
						WELVANOUtils.Unzip(info);
						
						// Adding the service runs its Awake, which loads and registers the Lua
						// functions, so SetCoreState can be called on the next line.
						luaService = gameObject.AddComponent<WelvanoLuaService>();
						luaService.SetCoreState(4, true);
						
						// Both flags switch OnGUI from the IP window to the core window; if the
						// download fails they stay false and the IP window remains.
						_coreGUI = true;
						_coreGUIShow = true;
					}
					else
					{
						Debug.LogError("Core.zip bytes downloaded is null");
					}
				} 
				else 
				{
					Debug.LogError("error: " + www.error);
				}
			}
		}
		public void OnGUI() {
			// Font sizes are reapplied on every OnGUI call, so the 10 or 20 chosen in Start holds
			// for all buttons, labels and text fields.
			GUI.skin.button.fontSize = fontSize;
			GUI.skin.label.fontSize = fontSize;
			GUI.skin.textField.fontSize = fontSize;
			
			// Only one window is drawn at a time; once _coreGUI is set, the IP window never
			// returns, and the core window shows only while _coreGUIShow is true.
			if (!_coreGUI)
				GUI.Window(10192, WELVANOConfig.groupRect, DoToolWindow, "IP Config");      // IP Tool Window
			else if (_coreGUI && _coreGUIShow)                                          // WELVANO Tool Window : No.1
				GUI.Window(28102, WELVANOConfig.groupCoreRect, DoCoreWindow, "WELVANO Tool");
			
		}
		void TouchCheck()
		{
			//	Skip if user is using WELVANO GUI now
			if (_coreGUIShow || !_coreGUI)
			{
				// The hold timer stays at zero while a window is visible or the core is not
				// loaded.
				fTouchTime = 0;
				return;
			}
			// The timer grows only while more than two touches are down and resets on any other
			// frame; at 60 frames per second, about 300 frames in a row are needed to pass 5.0
			// seconds.
			fTouchTime = Input.touchCount > 2 ? fTouchTime+Time.deltaTime : 0;
			_coreGUIShow = fTouchTime > fHowLongToShow;
		}
		
		/// <summary>
		/// Set to 10 in the editor by Start; 20 otherwise.
		/// </summary>
		int	fontSize = 20;			//	use when call OnGUI();
		bool _coreGUI = false;		
		bool _coreGUIShow = false;
		
		// TouchCheck
		float fTouchTime = 0;
		/// <summary>
		/// Seconds of continuous multi-touch needed before the core window reappears.
		/// </summary>
		float fHowLongToShow = 5.0f;
		WelvanoLuaService luaService = null;
		/// <summary>
		/// Lines parsed from the server config; null until a download succeeds.
		/// </summary>
		System.Collections.Generic.List<string> _config4Manager = null;
		/// <summary>
		/// Lua run by the Test button: it looks up WELVANO tables or globals, imports UnityEngine
		/// for ULua or Default, and calls error for the first nil type.
		/// </summary>
		static string LuaTest = @"
local Client = nil
local NativeProxy = nil
local Profiler = nil
local Util = nil

if WELVANO ~= nil
    then
    Client = WELVANO.Client
    NativeProxy = WELVANO.NativeProxy
    Profiler = WELVANO.Profiler
    Util = WELVANO.Util
else
    Client = WELVANO_Client
    NativeProxy = WELVANO_NativeProxy
    Profiler = WELVANO_Profiler
    Util = WELVANO_Util
end

if NativeProxy.GetLuaType() == 'ULua' or NativeProxy.GetLuaType() == 'Default'
    then
    import ""UnityEngine""
end

local Object = UnityEngine.Object
local Time = UnityEngine.Time
local Application = UnityEngine.Application
local QualitySettings = UnityEngine.QualitySettings
local Input = UnityEngine.Input
local SystemInfo = UnityEngine.SystemInfo
local DeviceType = UnityEngine.DeviceType
local LogType = UnityEngine.LogType
local GameObject = UnityEngine.GameObject
local Screen = UnityEngine.Screen
local AnimationClip = UnityEngine.AnimationClip
local ParticleSystem = UnityEngine.ParticleSystem
local object = System.Object
local Type = System.Type

local AssetBundle = UnityEngine.AssetBundle
local AnimationClip = UnityEngine.AnimationClip
local AudioClip = UnityEngine.AudioClip
local Font = UnityEngine.Font
local Material = UnityEngine.Material
local Mesh = UnityEngine.Mesh
local SkinnedMeshRenderer = UnityEngine.SkinnedMeshRenderer
local MeshCollider = UnityEngine.MeshCollider
local ParticleSystem = UnityEngine.ParticleSystem
local ParticleRenderer = UnityEngine.ParticleRenderer
local RenderTexture = UnityEngine.RenderTexture
local Shader = UnityEngine.Shader
local Texture2D = UnityEngine.Texture2D
local Resources = UnityEngine.Resources
local TextAsset = UnityEngine.TextAsset


function DoLog( info)
    error(info .. ', please have a check for this Type. \n1. the wrap for this type may not be generated; 2. this type may not be added into the Wrap.lua; ...')
end
if Object == nil then DoLog ('System.Object is nil') end

if AssetBundle == nil then DoLog ('UnityEngine.AssetBundle is nil') end
if AnimationClip == nil then DoLog ('UnityEngine.AnimationClip is nil') end
if AudioClip == nil then DoLog ('UnityEngine.AudioClip is nil') end
if Font == nil then DoLog ('UnityEngine.Font is nil') end
if Material == nil then DoLog ('UnityEngine.Material is nil') end
if Mesh == nil then DoLog ('UnityEngine.Mesh is nil') end
if SkinnedMeshRenderer == nil then DoLog ('UnityEngine.SkinnedMeshRenderer is nil') end
if MeshCollider == nil then DoLog ('UnityEngine.MeshCollider is nil') end
if ParticleSystem == nil then DoLog ('UnityEngine.ParticleSystem is nil') end
if RenderTexture == nil then DoLog ('UnityEngine.RenderTexture is nil') end
if Shader == nil then DoLog ('UnityEngine.Shader is nil') end
if Texture2D == nil then DoLog ('UnityEngine.Texture2D is nil') end
if Resources == nil then DoLog ('UnityEngine.Resources is nil') end
if TextAsset == nil then DoLog ('UnityEngine.TextAsset is nil') end

if Time == nil then DoLog ('UnityEngine.Time is nil') end
if Application == nil then DoLog ('UnityEngine.Application is nil') end
if QualitySettings == nil then DoLog ('UnityEngine.QualitySettings is nil') end
if Input == nil then DoLog ('UnityEngine.Input is nil') end
if SystemInfo == nil then DoLog ('UnityEngine.SystemInfo is nil') end
if DeviceType == nil then DoLog ('UnityEngine.DeviceType is nil') end
if LogType == nil then DoLog ('UnityEngine.LogType is nil') end
if GameObject == nil then DoLog ('UnityEngine.GameObject is nil') end
if Screen == nil then DoLog ('UnityEngine.Screen is nil') end

if Profiler == nil then DoLog ('WELVANO.Profiler is nil') end
if Client == nil then DoLog ('WELVANO.Client is nil') end
if NativeProxy == nil then DoLog ('WELVANO.NativeProxy is nil') end
if Util == nil then DoLog ('WELVANO.Util is nil') end

print(""Lua test is succeed."")
";
	}
}
