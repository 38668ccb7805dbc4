// Stand-in for the local notifications plugin (LocalNotification): records what is scheduled and cancelled,
// and prints each, as the device would show it.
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
        Scheduled reminder = new Scheduled
        {
            Id = id,
            DelayMs = delayMs,
            Title = title,
            Message = message,
            Sound = sound
        };
        Pending[id] = reminder;
        Debug.Log("REMINDER: " + Describe(reminder));
    }

    public static void CancelNotification(int id)
    {
        Scheduled cancelled;
        if (Pending.TryGetValue(id, out cancelled))
        {
            Debug.Log("REMINDER CANCELLED: " + Describe(cancelled));
        }
        Pending.Remove(id);
        Cancelled.Add(id);
    }

    private static string Describe(Scheduled reminder)
    {
        return "#" + reminder.Id + " in " + System.TimeSpan.FromMilliseconds(reminder.DelayMs) + ": " + reminder.Title + " - " + reminder.Message;
    }

    public static void Reset()
    {
        Pending.Clear();
        Cancelled.Clear();
    }
}
