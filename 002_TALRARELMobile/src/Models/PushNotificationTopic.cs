/*
 * A push notification topic record that adds nothing to the inherited talrarelBaseModel members.
 */
using SQLite;

namespace TALRAREL.Mobile.Models
{
    public class PushNotificationTopic : talrarelBaseModel
    {
        public PushNotificationTopic() : base()
        {
        }
    }
}
