/*
 * Thin wrapper over Xamarin.Forms MessagingCenter that subscribes, sends and unsubscribes string
 * messages by message type, with the sender typed as object; talrarelAppMessage is a separate type
 * and data pair that these methods do not use.
 */
using System;
using Xamarin.Forms;

namespace TALRAREL.Mobile.Utils
{
    public class talrarelAppMessage
    {
        public string MessageType { get; set; }
        public object MessageData { get; set; }

        public talrarelAppMessage(string messageType, object messageData)
        {
            MessageType = messageType;
            MessageData = messageData;
        }
    }

    public static class talrarelAppMessaging
    {
        public static void Unregister(object subscriber, string messageType)
        {
            MessagingCenter.Unsubscribe<object, string>(subscriber, messageType);
        }

        public static void Register(object subscriber, string messageType, Action<object, string> handler)
        {
            MessagingCenter.Subscribe<object, string>(subscriber, messageType, (sender, message) => { handler(sender, message); });
        }

        public static void Send(object sender, string messageType, string message)
        {
            // Sender and message are typed object and string, matching the object and string pair
            // that Register and Unregister use.
            MessagingCenter.Send(sender, messageType, message);
        }
    }
}
