// Stand-in for Unity's AndroidJavaClass/AndroidJavaObject (calls into Java on an Android device):
// there is no device here, so calls do nothing and return default values (a Java object asked for is
// an empty one, whose calls again return defaults). Each call is noted in
// Calls ("class.method(args)") and printed, as Application.OpenURL prints its URL, so that a caller
// can see what would have reached Java. Like the game's
// activity plugin, it keeps the rewarded video's result that the game relays to it
// (UnityVideoAdFinished/Failed/Skipped) and answers WasVideoShown with it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public static readonly List<string> Calls = new List<string>();
		static bool videoShown;
		readonly string className;

		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
		}

		public void Call(string methodName, params object[] args)
		{
			if (methodName.StartsWith("UnityVideoAd") || methodName == "ShowVideoAd")
				videoShown = methodName == "UnityVideoAdFinished";
			Calls.Add(className + "." + methodName + "(" + string.Join(", ", args) + ")");
			Console.WriteLine("Android: " + Calls[Calls.Count - 1]);
		}

		public T Call<T>(string methodName, params object[] args)
		{
			Call(methodName, args);
			return Result<T>();
		}

		public void CallStatic(string methodName, params object[] args)
		{
			Call(methodName, args);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			Call(methodName, args);
			return methodName == "WasVideoShown" ? (T) (object) videoShown : Result<T>();
		}

		T Result<T>()
		{
			return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(className) : default(T);
		}

		public T GetStatic<T>(string fieldName)
		{
			return default(T);
		}

		public void Dispose()
		{
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}
