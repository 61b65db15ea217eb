// Stand-in for a device local-notification plugin (global namespace: LocalNotification). Nothing is
// shown: the notifications the game schedules are kept in memory, by id, until cancelled.
using System;
using System.Collections.Generic;

public static class LocalNotification
{
    /// <summary>One scheduled notification.</summary>
    public sealed class Scheduled
    {
        public int Id;
        /// <summary>When it was due, in UTC.</summary>
        public DateTime FireTime;
        public string Title;
        public string Message;
    }

    private static readonly List<Scheduled> s_pending = new List<Scheduled>();

    /// <summary>What is scheduled now.</summary>
    public static IList<Scheduled> Pending
    {
        get { return s_pending.AsReadOnly(); }
    }

    /// <summary>Schedules a notification after the delay; one with the same id is replaced.</summary>
    public static void SendNotification(int id, TimeSpan delay, string title, string message)
    {
        CancelNotification(id);
        s_pending.Add(new Scheduled { Id = id, FireTime = DateTime.UtcNow + delay, Title = title, Message = message });
    }

    public static void CancelNotification(int id)
    {
        s_pending.RemoveAll(x => x.Id == id);
    }

    public static void CancelAllNotifications()
    {
        s_pending.Clear();
    }
}
