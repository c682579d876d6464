using System;
using UnityEngine;

namespace Velnotia.Notifications
{
    /// <summary>
    /// One notification kept in the DataHolder asset: its id, texts and delay.
    /// </summary>
    [Serializable]
    public class NotificationInstance
    {
        public int id;
        public string title = string.Empty;
        public string body = string.Empty;
        public int delaySeconds;

        public void Print()
        {
            Debug.Log("Notification " + id + ": " + title + " / " + body + " in " + delaySeconds + " s");
        }
    }
}
