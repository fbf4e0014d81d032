/*
 * Finds a float, bool or int field or property by name through reflection, looking at static
 * members when no object is given, and reads its current value on each Value read; Init must
 * return true first.
 */
using System;
using System.Reflection;

namespace RENVIRA
{
	// A game value that the core logs again every updateInterval seconds
	public class RegisterValue
	{
		public enum Type { FLOAT, BOOL, INT }
		public static readonly string[] SupportedTypes = Enum.GetNames(typeof(Type));
		/// <summary>
		/// Kept in the order of Type, so an index found here is also the enum value and the
		/// position in SupportedTypes.
		/// </summary>
		static readonly System.Type[] ClrTypes = { typeof(float), typeof(bool), typeof(int) };

		public string Name;
		public int TypeId;
		public float Interval;
		object target;
		FieldInfo fieldInfo;
		PropertyInfo propertyInfo;

		public bool Init(object classObj, System.Type classType, string fieldName, string instanceName, float updateInterval)
		{
			var type = classType ?? classObj.GetType();
			var flags = BindingFlags.Public | BindingFlags.NonPublic | (classObj == null ? BindingFlags.Static : BindingFlags.Instance);
			fieldInfo = type.GetField(fieldName, flags);
			propertyInfo = type.GetProperty(fieldName, flags);
			// A field beats a property of the same name; any other type, or no member at all,
			// gives -1 and Init fails.
			TypeId = Array.IndexOf(ClrTypes, fieldInfo != null ? fieldInfo.FieldType : propertyInfo?.PropertyType);
			if (TypeId < 0) return false;
			target = classObj;
			Name = (instanceName ?? type.Name) + "." + fieldName;
			Interval = updateInterval;
			return true;
		}

		public object Value
		{
			get { return fieldInfo != null ? fieldInfo.GetValue(target) : propertyInfo.GetValue(target); }
		}
	}
}
