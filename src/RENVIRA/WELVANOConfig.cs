/*
 * Holds settings shared as statics: CheckPath sets RootPath and the folders under it and creates
 * them, so it must run before the saved-IP file is read or written. The window rectangles are
 * fractions of the screen size, taken once.
 */
using UnityEngine;
using System.IO;

namespace RENVIRA
{
	// Paths, server IPs and window layout shared by the WELVANO GUI
	public static class WELVANOConfig
	{
		public static string LuaType;
		public static string WELVANOKey = "";
		public static string DllServerIp = "";
		public static string DataServerIp = "";
		public static string RootPath;
		public static string ScriptDataPath;
		public static string ProfileDataPath;

		public static Rect groupRect = new Rect(Screen.width * 0.1f, Screen.height * 0.1f, Screen.width * 0.8f, Screen.height * 0.3f);
		public static Rect groupCoreRect = new Rect(Screen.width * 0.1f, Screen.height * 0.1f, Screen.width * 0.8f, Screen.height * 0.6f);

		static string SavedIPFile
		{
			get { return RootPath + "/ServerIP.txt"; }
		}

		public static void CheckPath()
		{
			RootPath = Application.persistentDataPath + "/WELVANO";
			ScriptDataPath = RootPath + "/Script";
			ProfileDataPath = RootPath + "/ProfileData";
			Directory.CreateDirectory(ScriptDataPath);
			Directory.CreateDirectory(ProfileDataPath);
		}

		public static void CheckIP()
		{
			// A saved address sets both the core download and the data upload server; with no file
			// both stay empty.
			if (File.Exists(SavedIPFile))
				DllServerIp = DataServerIp = File.ReadAllText(SavedIPFile).Trim();
		}

		public static void SetSavedIP(string ip)
		{
			File.WriteAllText(SavedIPFile, ip);
		}

		public static GUILayoutOption[] GetSuitableOption(float width, float height)
		{
			// Sizes are fractions of groupRect: with a 1280-wide screen its width is 1024, so
			// width 0.5 gives 512.
			return new GUILayoutOption[] { GUILayout.Width(groupRect.width * width), GUILayout.Height(groupRect.height * height) };
		}
	}
}
