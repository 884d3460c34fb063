/*
 * Declares local notifications: a receipt event, initialization, receiving, and sending with an
 * optional notifyTime that defaults to null.
 */
using System;

namespace lordaLix.RT
{
    public interface INotificationManager
    {
        event EventHandler NotificationReceived;
        void Initialize();
        void SendNotification(string title, string message, DateTime? notifyTime = null);
        void ReceiveNotification(string title, string message);
    }
}
