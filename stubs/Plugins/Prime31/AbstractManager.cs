// Stand-in for Prime31's AbstractManager: the object that hands native plugin callbacks to the game, here on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public class AbstractManager : MonoBehaviour
	{
		static readonly List<Action> pending = new List<Action>();
		static AbstractManager runner;

		/// <summary>Runs the callback on the main thread at the next frame, as a native plugin answer would arrive.</summary>
		internal static void Later(Action callback)
		{
			if (callback == null) return;
			lock (pending) pending.Add(callback);
			if (runner == null)
			{
				GameObject go = new GameObject("Prime31Manager");
				runner = go.AddComponent<AbstractManager>();
				DontDestroyOnLoad(go);
			}
		}

		void Update()
		{
			Action[] now;
			lock (pending) { now = pending.ToArray(); pending.Clear(); }
			foreach (Action a in now) a();
		}
	}

	public class P31Error
	{
		public string message;
		public string domain;
		public int code;
		public Dictionary<string, object> userInfo;

		public override string ToString() { return string.Format("[P31Error] message: {0}, domain: {1}, code: {2}", message, domain, code); }
	}
}

namespace P31RestKit
{
}

namespace P31RestKit.Util
{
}

namespace P31RestKit.UrlRequest
{
}
