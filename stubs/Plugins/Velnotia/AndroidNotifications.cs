// Stand-in for the Android local-notifications plugin (Velnotia.Notifications: NotificationBuilder, AndroidNotifications): notifications are kept in a list and logged, no system tray is reached.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Velnotia.Notifications
{
	public class Notification
	{
		public int id;
		public string title, body, ticker, largeIcon;
		public int defaults;
		public bool alertOnlyOnce, repeating, autoCancel;
		public TimeSpan delay;
	}

	public class NotificationBuilder
	{
		readonly Notification n = new Notification();

		public NotificationBuilder(int id, string title, string body) { n.id = id; n.title = title; n.body = body; }

		public NotificationBuilder setTicker(string ticker) { n.ticker = ticker; return this; }
		public NotificationBuilder setDefaults(int defaults) { n.defaults = defaults; return this; }
		public NotificationBuilder setAlertOnlyOnce(bool flag) { n.alertOnlyOnce = flag; return this; }
		public NotificationBuilder setDelay(TimeSpan delay) { n.delay = delay; return this; }
		public NotificationBuilder setRepeating(bool isRepeating) { n.repeating = isRepeating; return this; }
		public NotificationBuilder setAutoCancel(bool autoCancel) { n.autoCancel = autoCancel; return this; }
		public NotificationBuilder setLargeIcon(string icon) { n.largeIcon = icon; return this; }

		public Notification build() { return n; }
	}

	public static class AndroidNotifications
	{
		internal static readonly List<Notification> scheduled = new List<Notification>();

		public static void scheduleNotification(Notification notification)
		{
			scheduled.Add(notification);
			Debug.Log("[Notifications] scheduled #" + notification.id + " in " + notification.delay + ": " + notification.title);
		}

		public static void cancelAll() { scheduled.Clear(); }

		/// <summary>Nothing is ever shown in a tray here, so there is nothing to clear.</summary>
		public static void clearAll() { }
	}
}
