/*
 * Game code calls the static front, which forwards each call to the IUWAAPI last passed to Set, so
 * a recording can be installed, swapped or, with Set(null), detached without touching game code.
 * The example brackets its Update with PushSample and PopSample, logs values between them, and
 * registers a static and an instance member for periodic reading.
 */
using UnityEngine;

namespace RENVIRA
{
	// What the recording offers to game code
	public interface IUWAAPI
	{
		void PushSample(string sampleName);
		void PopSample();
		void LogValue(string valueName, float value);
		void LogValue(string valueName, bool value);
		void LogValue(string valueName, int value);
		void LogValue(string valueName, Vector3 value);
		void Register(System.Type classType, string fieldName, float updateInterval);
		void Register(object classObj, string instanceName, string fieldName, float updateInterval);
	}

	// Public API for game code: each call reaches the recording, and does nothing while none is set
	public static class WELVANOEngine
	{
		/// <summary>
		/// Only the latest Set is kept; each forwarding method reads it when called, so calls
		/// before the first Set are lost.
		/// </summary>
		static IUWAAPI api;

		public static void Set(IUWAAPI recording)
		{
			api = recording;
		}

		public static void PushSample(string sampleName) { api?.PushSample(sampleName); }
		public static void PopSample() { api?.PopSample(); }
		public static void LogValue(string valueName, float value) { api?.LogValue(valueName, value); }
		public static void LogValue(string valueName, bool value) { api?.LogValue(valueName, value); }
		public static void LogValue(string valueName, int value) { api?.LogValue(valueName, value); }
		public static void LogValue(string valueName, Vector3 value) { api?.LogValue(valueName, value); }
		public static void Register(System.Type classType, string fieldName, float updateInterval) { api?.Register(classType, fieldName, updateInterval); }
		public static void Register(object classObj, string instanceName, string fieldName, float updateInterval) { api?.Register(classObj, instanceName, fieldName, updateInterval); }
	}
}
