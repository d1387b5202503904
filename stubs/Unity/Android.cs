// Stands in for the Unity engine's Android JNI bridge (UnityEngine.AndroidJavaClass, AndroidJavaObject,
// AndroidJNI). There is no JVM here: every Java object or class fails to construct with an
// AndroidJavaException, as a missing class would on a device.
using System;

namespace UnityEngine
{
	public sealed class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message) : base(message) { }
	}

	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args)
		{
			throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className + " (no JVM here)");
		}

		public T GetStatic<T>(string fieldName) { throw new AndroidJavaException("no JVM here"); }
		public T Call<T>(string methodName, params object[] args) { throw new AndroidJavaException("no JVM here"); }
		public void CallStatic(string methodName, params object[] args) { throw new AndroidJavaException("no JVM here"); }
		public T CallStatic<T>(string methodName, params object[] args) { throw new AndroidJavaException("no JVM here"); }
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}

	public static class AndroidJNI
	{
		public static int AttachCurrentThread() { return 0; }
		public static int DetachCurrentThread() { return 0; }
	}
}
