// Stand-in for the local notifications plugin (LocalNotification): records what is scheduled and cancelled.
using System.Collections.Generic;
using UnityEngine;

public static class LocalNotification
{
    public class Scheduled
    {
        public int Id;
        public long DelayMs;
        public string Title;
        public string Message;
        public bool Sound;
    }

    /// <summary>The notifications waiting to be shown, by id.</summary>
    public static readonly Dictionary<int, Scheduled> Pending = new Dictionary<int, Scheduled>();
    /// <summary>Every id cancelled, in order.</summary>
    public static readonly List<int> Cancelled = new List<int>();

    public static void SendNotification(int id, long delayMs, string title, string message, Color32 bgColor, bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "")
    {
        Pending[id] = new Scheduled
        {
            Id = id,
            DelayMs = delayMs,
            Title = title,
            Message = message,
            Sound = sound
        };
    }

    public static void CancelNotification(int id)
    {
        Pending.Remove(id);
        Cancelled.Add(id);
    }

    public static void Reset()
    {
        Pending.Clear();
        Cancelled.Clear();
    }
}
