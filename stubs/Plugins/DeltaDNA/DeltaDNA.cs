// Stand-in for the DeltaDNA analytics SDK: a MonoBehaviour singleton base, DDNA and the event/product builders; events are logged, nothing is sent.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace DeltaDNA
{
	/// <summary>MonoBehaviour singleton: Instance finds the live component of type T or creates one on a new persistent object.
	/// A type that a scene holds is never created: while the scene's one is gone (a restart destroyed it and the scene is
	/// not loaded again yet), Instance is null.</summary>
	public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		static T _instance;
		static bool _inScene;

		public static T Instance
		{
			get
			{
				if (_instance == null)
				{
					T found = (T)FindObjectOfType(typeof(T));
					if (found != null)
					{
						_instance = found;
						_inScene = true;
					}
					else if (!_inScene)
					{
						GameObject singleton = new GameObject("(singleton) " + typeof(T));
						_instance = singleton.AddComponent<T>();
						DontDestroyOnLoad(singleton);
					}
				}
				return _instance;
			}
		}
	}

	public class DDNA : Singleton<DDNA>
	{
		public class Configuration { public bool DebugMode; }

		public class Notifications
		{
			/// <summary>Push registration needs the store's messaging service, which is absent: nothing registers.</summary>
			public void RegisterForPushNotifications(string senderId) { Debug.Log("[DDNA] push registration unavailable (sender " + senderId + ")"); }
		}

		Func<DateTime> timestamp = () => DateTime.UtcNow;
		readonly Configuration settings = new Configuration();
		readonly Notifications notifications = new Notifications();

		public string ClientVersion { get; set; }
		public bool IsInitialised { get; private set; }
		public Configuration Settings { get { return settings; } }
		public Notifications AndroidNotifications { get { return notifications; } }

		public void SetTimestampFunc(Func<DateTime> func) { if (func != null) timestamp = func; }

		public void StartSDK(string envKey, string collectUrl, string engageUrl, string userId)
		{
			IsInitialised = true;
			Debug.Log("[DDNA] started for user " + userId + " (events are logged here, not sent)");
		}

		public void RecordEvent(string eventName, EventBuilder eventParams)
		{
			string body = eventParams == null ? "{}" : JsonConvert.SerializeObject(eventParams.ToDictionary());
			Debug.Log("[DDNA] " + timestamp().ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + eventName + " " + body);
		}
	}

	public class EventBuilder
	{
		readonly Dictionary<string, object> dict = new Dictionary<string, object>();

		public EventBuilder AddParam(string key, object value)
		{
			EventBuilder nested = value as EventBuilder;
			ProductBuilder products = value as ProductBuilder;
			dict[key] = nested != null ? nested.ToDictionary() : products != null ? products.ToDictionary() : value;
			return this;
		}

		public Dictionary<string, object> ToDictionary() { return dict; }
		public override string ToString() { return JsonConvert.SerializeObject(dict); }
	}

	public class ProductBuilder
	{
		readonly Dictionary<string, object> dict = new Dictionary<string, object>();

		public ProductBuilder AddRealCurrency(string currencyType, int currencyAmount)
		{
			dict["realCurrency"] = new Dictionary<string, object> { { "realCurrencyType", currencyType }, { "realCurrencyAmount", currencyAmount } };
			return this;
		}

		public ProductBuilder AddVirtualCurrency(string currencyName, string currencyType, int currencyAmount)
		{
			List<object> list = GetList("virtualCurrencies");
			list.Add(new Dictionary<string, object> { { "virtualCurrency", new Dictionary<string, object> { { "virtualCurrencyName", currencyName }, { "virtualCurrencyType", currencyType }, { "virtualCurrencyAmount", currencyAmount } } } });
			return this;
		}

		public ProductBuilder AddItem(string itemName, string itemType, int itemAmount)
		{
			List<object> list = GetList("items");
			list.Add(new Dictionary<string, object> { { "item", new Dictionary<string, object> { { "itemName", itemName }, { "itemType", itemType }, { "itemAmount", itemAmount } } } });
			return this;
		}

		List<object> GetList(string key)
		{
			object o;
			if (!dict.TryGetValue(key, out o)) dict[key] = o = new List<object>();
			return (List<object>)o;
		}

		public Dictionary<string, object> ToDictionary() { return dict; }
		public override string ToString() { return JsonConvert.SerializeObject(dict); }
	}
}
