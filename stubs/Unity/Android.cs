// Stands in for the Unity engine: the Android bridge. There is no Android runtime here: calls log that and give default values;
// only the device's own id (Settings.Secure "android_id") is answered, with SystemInfo.deviceUniqueIdentifier.

namespace UnityEngine
{
	using System;
	using System.Collections.Generic;

	public class AndroidJavaObject : IDisposable
	{
		static readonly HashSet<string> s_Reported = new HashSet<string>();
		internal readonly string m_ClassName;

		internal AndroidJavaObject(string className, bool isClass) { m_ClassName = className; }

		internal static T NoRuntime<T>(string className, string member)
		{
			string key = className + "." + member;
			lock (s_Reported)
				if (s_Reported.Add(key)) Debug.LogWarning("AndroidJavaObject: no Android runtime, " + key + " gives " + (typeof(T) == typeof(object) ? "nothing" : "default(" + typeof(T).Name + ")"));
			// a Java object asked for comes back as an empty stand-in, so call chains reach their end
			if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(key, false);
			return default(T);
		}

		public void Call(string methodName, params object[] args) { NoRuntime<object>(m_ClassName, methodName); }
		public T Call<T>(string methodName, params object[] args) { return NoRuntime<T>(m_ClassName, methodName); }
		public void CallStatic(string methodName, params object[] args) { NoRuntime<object>(m_ClassName, methodName); }
		public T CallStatic<T>(string methodName, params object[] args)
		{
			if (m_ClassName == "android.provider.Settings$Secure" && methodName == "getString" && args.Length == 2 && "android_id".Equals(args[1]) && typeof(T) == typeof(string))
				return (T)(object)SystemInfo.deviceUniqueIdentifier;
			return NoRuntime<T>(m_ClassName, methodName);
		}
		public T GetStatic<T>(string fieldName) { return NoRuntime<T>(m_ClassName, fieldName); }
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className, true) { }
	}

	public static class AndroidJNI
	{
		public static int AttachCurrentThread() { return AndroidJavaObject.NoRuntime<int>("AndroidJNI", "AttachCurrentThread"); }
		public static IntPtr FindClass(string name) { return AndroidJavaObject.NoRuntime<IntPtr>("AndroidJNI", "FindClass"); }
		public static IntPtr GetStaticFieldID(IntPtr clazz, string name, string sig) { return IntPtr.Zero; }
		public static int GetStaticIntField(IntPtr clazz, IntPtr fieldID) { return 0; }
	}

	public static class Profiler
	{
		public static int maxNumberOfSamplesPerFrame { get; set; }
		public static uint usedHeapSize { get { return (uint)Math.Min(uint.MaxValue, GC.GetTotalMemory(false)); } }
	}
}
