/*
 * Message that carries one Notification to messenger receivers, in an internal field set by the
 * constructor.
 */
using WelralinFndWPF.Notifications;

namespace Dorvalin.DocMan.GUI.DocManTaskPane.Messages
{
    internal class NotificationServiceInitializedMessage
    {
        internal Notification Notification;

        public NotificationServiceInitializedMessage(Notification notification)
        {
            Notification = notification;
        }
    }
}
