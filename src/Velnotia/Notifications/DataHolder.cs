/*
 * Asset holding a list of notification entries and an Android activity class name; print has each
 * entry print itself in list order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Velnotia.Notifications
{
    [Serializable]
    public class DataHolder : ScriptableObject
    {
        public List<NotificationInstance> notifications = new List<NotificationInstance>();
        public string unityClass = "com.unity3d.player.UnityPlayerNativeActivity";
        public void print()
        {
            foreach (NotificationInstance t in notifications)
            {
                t.Print();
            }
        }
    }
}
