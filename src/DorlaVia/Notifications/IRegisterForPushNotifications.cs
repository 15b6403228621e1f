/*
 * Extends the server login interface with registering a push notification token.
 */
using DorlaVia.Server;

namespace DorlaVia.Notifications
{
    public interface IRegisterForPushNotifications : IServerLoginInterface
    {
        void RegisterForPushNotifications(string tokenID);
    }
}
